/*
 * Builds the per-model table of scope sample intervals and runs the serial command exchanges that
 * put the device into a program mode, arm a remote log or fast scope scan, and open a stored data
 * set for retrieval. Each command is assembled in the shared m_buf, ending with a byte that holds
 * the wrapping 8-bit sum of the bytes before it, and is sent on m_ahSerial[0]. The reply is then
 * checked in that same buffer, so it must be read before the next command is built.
 * SetupFastScopeScan records its choice of stream logger or standard setup in m_nCurrentFastMode,
 * and RetrieveLastDataSetWithDelete_Open reads that field back to decide whether to delegate to
 * the stored stream logger.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using JalreNex;

namespace CalroVan
{
	public partial class InterfaceEasySense : InterfaceBase
	{
        /// <summary>
        /// Each array is sized so that it is filled exactly: a model-specific prefix comes first,
        /// then the five entries shared by every model at the end. Fourteen slots take nine prefix
        /// entries plus five, nine slots take four plus five, and five slots take only the shared
        /// tail. Changing any count without changing its array size causes an out-of-range write or
        /// leaves null slots. TimeSpan(long) counts 100 ns ticks, so TimeSpan(200) is 20 µs and
        /// TimeSpan(5000) is 500 µs.
        /// </summary>
        public override void GetScopeIntersamples(out ScopeInfo[] aSi)
        {
            // The same index runs through the model prefix and then the shared tail, so the tail
            // always starts right after the last prefix entry.
            int nIdx = 0;
            switch (m_nModel)
            {
                case Model.Interface:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.RealTime:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Logger:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Advanced:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Fast:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Professional:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.QAdvanced:
                    // The sub-millisecond and 1–10 ms entries are offered only on a USB port; on
                    // other ports this model gets just the shared tail.
                    if (m_nPortType == InterfaceHandler.PortType.USBPort)
                    {
                        aSi = new ScopeInfo[14];
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(200), 1);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(500), 2);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(1000), 4);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(2000), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(5000), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 1), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 2), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 5), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 10), 8);
                    }
                    else
                        aSi = new ScopeInfo[5];
                    break;
                case Model.Flash:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Link:
                    aSi = new ScopeInfo[14];
                    // This prefix starts at 250 ticks (25 µs) rather than the 200 ticks used by
                    // the other fourteen-entry lists.
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(250), 1);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(500), 2);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(1000), 4);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(2000), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(5000), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 1), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 2), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 5), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 10), 8);
                    break;
                case Model.Q3:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Q5:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.QTimer:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Q3p:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.Q5p:
                    if (m_nPortType == InterfaceHandler.PortType.USBPort)
                    {
                        aSi = new ScopeInfo[9];
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 1), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 2), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 5), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 10), 8);
                    }
                    else
                        aSi = new ScopeInfo[5];
                    break;
                case Model.E1L:
                    // The fast list applies when fewer than two loggers were connected at the last
                    // open, including zero; with two or more, only the shared tail is offered.
                    if (m_nNumLoggersConnectedAtLastOpen < 2)
                    {
                        aSi = new ScopeInfo[14];
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(200), 1);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(500), 2);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(1000), 4);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(2000), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(5000), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 1), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 2), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 5), 8);
                        aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 10), 8);
                    }
                    else
                        aSi = new ScopeInfo[5];
                    break;
                case Model.E3L:
                case Model.E4L:
                case Model.VisionCE:
                    aSi = new ScopeInfo[14];
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(200), 1);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(500), 2);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(1000), 4);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(2000), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(5000), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 1), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 2), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 5), 8);
                    aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 10), 8);
                    break;
                case Model.VisionPC:
                    aSi = new ScopeInfo[5];
                    break;
                case Model.PrimaryLogger:
                    aSi = new ScopeInfo[5];
                    break;
                default:
					aSi = new ScopeInfo[5];
					break;
            }
            // The shared tail of 20, 50, 100, 200 and 500 ms fills the last five slots of every
            // array.
            aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 20), 8);
            aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 50), 8);
            aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 100), 8);
            aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 200), 8);
            aSi[nIdx++] = new ScopeInfo(new TimeSpan(0, 0, 0, 0, 500), 8);
        }

        #region InterfaceBase Methods - Common Commands - Forced Stop, SelfTestTime etc.

		/// <summary>
		/// Returns true without any exchange when the device lacks the AT-command capability.
		/// Otherwise it makes at most two attempts. A send failure triggers ReSync, and a failed
		/// ReSync ends with false. A reply that fails CheckCS(4) uses up an attempt. Any reply with
		/// a valid checksum returns true, whether it is SACK or not.
		/// </summary>
		public override bool IndicateProgramMode(ProgramMode pm)
		{
			// Send AT Command
			// RX: AT Mode
			// TX: SAC K
			if (GetInternalCapabilities(IntCapabilities.SupportsATCommand) == 0)
				return true;

			for (int nRetries = 0; nRetries < 2; nRetries++)
			{
				// Send AT Command
				m_buf[0] = 0x41;	// A
				m_buf[1] = 0x54;	// T
				m_buf[2] = (byte) pm;
				m_buf[3] = 0;
				m_buf[4] = 0;
				m_buf[5] = 0;
				m_buf[6] = 0;
				m_buf[7] = 0;
				// This loop sums bytes 0–6 into byte 7, keeping only the low 8 bits. For example,
				// 0x41 + 0x54 + a mode value of 2 gives 0x97.
				for (int i = 0; i < 7; i++)
					m_buf[7] += m_buf[i];
				if (!Serial(m_ahSerial[0], m_buf, 8, 5))
				{
					// Only a successful resync allows the second attempt; its result is not itself
					// retried.
					if (!ReSync())
						return false;
					continue;
				}
				if ((!CheckCS(4)))
					continue;
				if ((m_buf[0] == 0x53) && (m_buf[1] == 0x41) && (m_buf[2] == 0x43) && (m_buf[3] == 0x4B))		// S A C K
				{
					// After a SACK, a further exchange is made with zero bytes sent. If it fails,
					// the whole call fails even though the device acknowledged.
					if (!Serial(m_ahSerial[0], m_buf, 0, 5))
						return false;
				}
				// Out of "for" loop with successful completion
				return true;
			}

			return false;
		}

        public override bool SetupRemote(TriggerOnType nTriggerOn, DateTime dtStart, TriggerComparisonType nTriggerComparison,
                int nAnalogueTriggerChannel, float fAnalogueValue, TriggerDigitalChannelType nDigitalTriggerChannel,
                TriggerPrePositionType nPreTriggerPos, TimeSpan tsInterval, int nChannelsToLog, int nLogsToTake)
        {
            // A plain remote log always sends a trigger action byte of 0.
            return SetupRemoteLog(nTriggerOn, dtStart, nTriggerComparison, nAnalogueTriggerChannel, fAnalogueValue, nDigitalTriggerChannel,
                    nPreTriggerPos, tsInterval, nChannelsToLog, nLogsToTake, 0);
        }

        /// <summary>
        /// If the device supports the stream command, a new stream logger is created on every call
        /// and kept in m_isl for later retrieval calls. Otherwise, the scan action is turned into
        /// the trigger action byte: None gives 0, Abort gives 5, and any other value gives 3.
        /// </summary>
        public override bool SetupFastScopeScan(TriggerOnType nTriggerOn, DateTime dtStart, TriggerComparisonType nTriggerComparison,
                int nAnalogueTriggerChannel, float fAnalogueValue, TriggerDigitalChannelType nDigitalTriggerChannel,
                TriggerPrePositionType nPreTriggerPos, TimeSpan tsInterval, int nChannelsToLog, int nLogsToTake,
                ScanCommsAction nScanCommsAction, AutoResetEvent areLogFinished)
        {
            byte cByte9;

            // Decide whether to use Stream or Scan Mode

            if (GetInternalCapabilities(IntCapabilities.SupportsStreamCommand) == 1)
            {
                //
                // Stream
                //

                m_nCurrentFastMode = FastMode.Streaming;
                m_isl = new InterfaceEasySenseStreamLogger(this, m_ahSerial[0]);
                return m_isl.SetupStreamLog(nTriggerOn, dtStart, nTriggerComparison, nAnalogueTriggerChannel, fAnalogueValue, nDigitalTriggerChannel,
                        nPreTriggerPos, tsInterval, nChannelsToLog, nLogsToTake, areLogFinished);
            }
            else
            {
                //
                // Fast Scope
                //

                m_nCurrentFastMode = FastMode.Standard;

                if (nScanCommsAction == ScanCommsAction.None)
                    cByte9 = 0;
                else if (nScanCommsAction == ScanCommsAction.Abort)
                    cByte9 = 5;
                else
                    cByte9 = 3;

                return SetupRemoteLog(nTriggerOn, dtStart, nTriggerComparison, nAnalogueTriggerChannel, fAnalogueValue, nDigitalTriggerChannel,
                        nPreTriggerPos, tsInterval, nChannelsToLog, nLogsToTake, cByte9);
            }
        }

        /// <summary>
        /// Sends two commands in order. The first is an 8-byte BD command, which must be answered
        /// with S W D N. The second is a 23-byte setup block carrying the start time, trigger,
        /// pre-trigger position, interval, channel count and log count, which must be answered with
        /// S A C K. Any send failure or unexpected reply returns false.
        /// </summary>
        private bool SetupRemoteLog(TriggerOnType nTriggerOn, DateTime dtStart, TriggerComparisonType nTriggerComparison,
                int nAnalogueTriggerChannel, float fAnalogueValue, TriggerDigitalChannelType nDigitalTriggerChannel,
                TriggerPrePositionType nPreTriggerPos, TimeSpan tsInterval, int nChannelsToLog, int nLogsToTake, byte cByte9)
        {
            int nBitValueA, nBitValueB;
            long lngPacket;
            int ii;

            // This is set even when the call comes through SetupRemote, so a later
            // retrieve-with-delete uses the standard path rather than an earlier stream logger.
            m_nCurrentFastMode = FastMode.Standard;

            // Prepare a BD command
            m_buf[0] = 0x42;	// B
            m_buf[1] = 0x44;	// D
            m_buf[2] = 0;
            m_buf[3] = 0;
            m_buf[4] = 0;
            m_buf[5] = 0;
            m_buf[6] = 0;
            m_buf[7] = 0;
            for (int i = 0; i < 7; i++)
                m_buf[7] += m_buf[i];
            if (!Serial(m_ahSerial[0], m_buf, 8, 5))
                return false;

            if ((m_buf[0] != 0x53) || (m_buf[1] != 0x57) || (m_buf[2] != 0x44) || (m_buf[3] != 0x4E))	 // S W D N
                return false;

            // Prepare a BH command
            m_buf[0] = (byte)ToBcd(dtStart.Year % 100); // Year
            m_buf[1] = (byte)ToBcd(dtStart.Month);		// Month
            m_buf[2] = (byte)ToBcd(dtStart.Day);		// Day
            m_buf[3] = (byte)ToBcd(dtStart.Hour);		// Hour
            m_buf[4] = (byte)ToBcd(dtStart.Minute);		// Minute
            m_buf[5] = (byte)ToBcd(dtStart.Second);		// Second

            // The trigger kind goes in the high nibble: 0x10 for time, 0x20 for Enter, and
            // 0x40–0x70 for the analogue and digital comparisons. For example, an analogue rising
            // edge on channel 2 gives 0x50 | 2 = 0x52.
            m_buf[6] = 0;

            switch (nTriggerOn)
            {
                case TriggerOnType.None:
                    // No bits to be set in my device
                    break;

                case TriggerOnType.Time:
                    // Trigger: Time
                    m_buf[6] |= 0x10;
                    break;

                case TriggerOnType.EnterPressed:
                    // Trigger: Enter
                    m_buf[6] |= 0x20;
                    break;

                case TriggerOnType.Analogue:

                    // Trigger is: Analogue
                    switch (nTriggerComparison)
                    {
                        case TriggerComparisonType.Higher:
                            m_buf[6] |= 0x40;
                            break;
                        case TriggerComparisonType.Lower:
                            m_buf[6] |= 0x60;
                            break;
                        case TriggerComparisonType.RisingEdge:
                            m_buf[6] |= 0x50;
                            break;
                        case TriggerComparisonType.FallingEdge:
                            m_buf[6] |= 0x70;
                            break;
                    }
                    // Channel number is in low 4 bits
                    m_buf[6] |= (byte)(nAnalogueTriggerChannel % 8);

                    // The trigger threshold is converted to a raw reading and sent high byte
                    // first; for example, 1000 becomes 0x03 and 0xE8.
                    nBitValueA = ReverseCalibValue(fAnalogueValue, ref m_aSensorCalInfo[nAnalogueTriggerChannel]);
                    m_buf[7] = (byte)(nBitValueA / 256);
                    m_buf[8] = (byte)(nBitValueA % 256);
                    break;

                case TriggerOnType.Digital:

					// Trigger is: Digital
					switch (nTriggerComparison)
					{
						case TriggerComparisonType.Higher:		// "High"
							m_buf[6] |= 0x40;
							break;
						case TriggerComparisonType.Lower:		// "Low"
							m_buf[6] |= 0x60;
							break;
						case TriggerComparisonType.RisingEdge:	// "Rising Edge"
							m_buf[6] |= 0x50;
							break;
						case TriggerComparisonType.FallingEdge:	// "Falling Edge"
							m_buf[6] |= 0x70;
							break;
					}
                    // Bit 0x08 marks the trigger as digital; the comparison bits above are the
                    // same as in the analogue case.
                    m_buf[6] |= 0x08;

					// Determine the interface's internal value for the selected "channel"
					nBitValueA = 0;
					switch (nDigitalTriggerChannel)
					{
						case TriggerDigitalChannelType.A:	// "Digital A"
							nBitValueA = GetInternalCapabilities(IntCapabilities.DigitalAChannel);
							break;

						case TriggerDigitalChannelType.B:	// "Digital B"
							nBitValueA = GetInternalCapabilities(IntCapabilities.DigitalBChannel);
							break;
					}

					// Channel type in low 4 bits
					m_buf[6] |= (byte) nBitValueA;
					break;
            }

			m_buf[9] = cByte9;	// TrigActn

            m_buf[10] = m_buf[11] = 0;

            m_buf[12] = 0;
            // Pre-trigger positions of 0, 25, 50, 75 and 100 percent are sent as the codes 0, 3,
            // 5, 7 and 9.
            switch (nPreTriggerPos)
            {
                case TriggerPrePositionType.N_0PC:
                    break;

                case TriggerPrePositionType.N_25PC:
                    m_buf[12] |= 0x3;
                    break;

                case TriggerPrePositionType.N_50PC:
                    m_buf[12] |= 0x5;
                    break;

                case TriggerPrePositionType.N_75PC:
                    m_buf[12] |= 0x7;
                    break;

                case TriggerPrePositionType.N_100PC:
                    m_buf[12] |= 0x9;
                    break;
            }

            m_buf[13] = 0;
            m_buf[14] = 0;

            // Ticks divided by 10 gives microseconds. Below 1000 µs the value is sent as is. Below
            // one second it is sent in milliseconds with flag 0x1000, and from one second up in
            // seconds with flag 0x2000. Integer division drops any remainder, so 1.5 ms is sent as
            // 1 ms. For example, 50 ms gives 50 | 0x1000 = 0x1032, and 2 s gives 0x2002.
            lngPacket = tsInterval.Ticks;
            lngPacket /= 10;    // Convert to microseconds

            if (lngPacket < 1000)        // less than 1 ms
            {
                // microseconds
            }
            else
            {
                if (lngPacket < (1000 * 1000)) // microseconds
                {
                    // Milliseconds
                    lngPacket /= 1000;
                    lngPacket |= 0x1000;
                }
                else
                {
                    // Seconds
                    lngPacket /= (1000 * 1000);
                    lngPacket |= 0x2000;
                }
            }

            // The encoded interval is sent high byte first; 0x1032 becomes 0x10 and 0x32.
            m_buf[15] = (byte)(lngPacket / 0x100);
            m_buf[16] = (byte)(lngPacket % 0x100);
            m_buf[17] = 0;
            m_buf[18] = 0;
            // The channel count fits one byte.
            m_buf[19] = (byte)nChannelsToLog; // Number of channels
            // The log count is sent high byte first; only values up to 65535 survive the byte
            // casts intact.
            m_buf[20] = (byte)(nLogsToTake / 256);
            m_buf[21] = (byte)(nLogsToTake % 256);
            m_buf[22] = 0;

            // This checksum covers bytes 0–21 and is stored in byte 22, matching the 23 bytes
            // sent.
            for (ii = 0; ii < 22; ii++)
                m_buf[22] += m_buf[ii];

            if (!Serial(m_ahSerial[0], m_buf, 23, 5))
                return false;

            if ((m_buf[0] != 'S') || (m_buf[1] != 'A') || (m_buf[2] != 'C') || (m_buf[3] != 'K'))
                return false;

            return true;
        }

        // Retrieve

        public override bool RetrieveDataSet_Open(out RetrieveDataType nRetrieveType)
        {
            nRetrieveType = RetrieveDataType.Continuous;

            // VisionPC models take their own path; every other model uses the BH/BA listing and
            // the selection dialog.
            if (m_nModel == Model.VisionPC)
            {
                if (!RetrieveDataSetVision(out nRetrieveType))
                    return false;
            }
            else
            {
                if (!RetrieveDataSetNormal(out nRetrieveType))
                    return false;
            }
            return true;
        }

        private bool RetrieveDataSetVision(out RetrieveDataType nRetrieveType)
        {
            nRetrieveType = RetrieveDataType.Continuous;

    		return false;
        }

        /// <summary>
        /// Sends BH and reads the number of stored sets from reply byte 2. For each set index it
        /// sends BA with that index and decodes the BCD timestamp. It then works out a type label
        /// and reads the set's description. The lists are shown in reverse index order in a dialog,
        /// and the chosen row is mapped back to a set number before the common open is run. If
        /// there are zero sets, the arrays are empty and the dialog is shown with no entries.
        /// </summary>
        private bool RetrieveDataSetNormal(out RetrieveDataType nRetrieveType)
        {
            nRetrieveType = RetrieveDataType.Continuous;

            string strUnitType;

            DialogRetrieve diaR = new DialogRetrieve();

            // Get highest set number in logger
            m_buf[0] = 0x42;    // B
            m_buf[1] = 0x48;    // H
            m_buf[2] = 0;
            m_buf[3] = 0;
            m_buf[4] = 0;
            m_buf[5] = 0;
            m_buf[6] = 0;
            m_buf[7] = 0;
            for (int i = 0; i < 7; i++)
                m_buf[7] += m_buf[i];
            if (!Serial(m_ahSerial[0], m_buf, 8, 5))
            {
                return false;
            }

            // This count sizes the arrays and the loop that follows.
            int nMaxDataSetNumber = m_buf[2];

            DateTime[] adt = new DateTime[nMaxDataSetNumber];
            string[] aStrUnitType = new string[nMaxDataSetNumber];
            string[] aStrDescription = new string[nMaxDataSetNumber];
            for (int ii = 0; ii < nMaxDataSetNumber; ii++)
            {
                // Get timestamp by listing in reverse descending order (can't sequentially access in ascending order)
                m_buf[0] = 0x42;    // B
                m_buf[1] = 0x41;    // A
                m_buf[2] = (byte)ii;
                m_buf[3] = 0;
                m_buf[4] = 0;
                m_buf[5] = 0;
                m_buf[6] = 0;
                m_buf[7] = 0;
                for (int i = 0; i < 7; i++)
                    m_buf[7] += m_buf[i];
                if (!Serial(m_ahSerial[0], m_buf, 8, 26))
                {
                    return false;
                }

                // Bytes 1–6 are decoded in place, so later reads of these bytes see plain numbers
                // instead of BCD.
                for (int i = 1; i < 7; i++)
                {
                    m_buf[i] = (byte)FromBcd(m_buf[i]);
                }

                DateTime dt;
                // A decoded timestamp that is not a valid date, such as month 0, makes the
                // constructor throw; the set is then shown as 1 January 2000 at midnight.
                try
                {
                    dt = new DateTime(m_buf[1] + 2000, m_buf[2],
                        m_buf[3], m_buf[4], m_buf[5], m_buf[6]);
                }
                catch
                {
                    dt = new DateTime(2000, 1, 1, 0, 0, 0);
                }
                // Bits 4–5 of byte 13 select among four label rules. In the first two, byte 14
                // picks a fixed text. In the last two, the timing header's description replaces
                // the default text unless the header reports NoDataAndWizard.
                if ((m_buf[13] & 0x30) == 0)
                {
                    if (m_buf[14] == 1)
                        strUnitType = MT.LU("DLG_I_RET_TYP1");
                    else if (m_buf[14] == 2)
                        strUnitType = MT.LU("DLG_I_RET_TYP2");
                    else if (m_buf[14] == 3)
                        strUnitType = MT.LU("DLG_I_RET_TYP3");
                    else if (m_buf[14] == 7)
                        strUnitType = MT.LU("DLG_I_RET_TYP4");
                    else
                        strUnitType = MT.LU("DLG_I_RET_TYP5");
                }
                else if ((m_buf[13] & 0x30) == 0x10)       // Before Sep 2007 (Logger)
                {
                    if (m_buf[14] == 4)
                        strUnitType = MT.LU("DLG_I_RET_TYP6");
                    else if (m_buf[14] == 8)
                        strUnitType = MT.LU("DLG_I_RET_TYP9");
                    else
                        strUnitType = "";
                }
                else if ((m_buf[13] & 0x30) == 0x20)       // Before Sep 2007 (Q5p)
                {
                    strUnitType = MT.LU("DLG_I_RET_TYP7");
                    if (!RetrieveDataSetInternalGetTimingHeader(ii, out TimingRetrieveAction nTimingRetrieveAction, out RetrieveTimingMode nTimingMode, out string strTxtDescription,
                            out float lclTransferRate, out float lclSampleTime, out float lclBatteryState, out int nTotalSetsInLogger, out int nChannelIndex, out int nNumChannelsInSegment))
                        return false;
                    if (nTimingRetrieveAction != TimingRetrieveAction.NoDataAndWizard)
                        strUnitType = strTxtDescription;
                }
                else					// Interface type
                {
                    strUnitType = MT.LU("DLG_I_RET_TYP10");
                    if (!RetrieveDataSetInternalGetTimingHeader(ii, out TimingRetrieveAction nTimingRetrieveAction, out RetrieveTimingMode nTimingMode, out string strTxtDescription,
                            out float lclTransferRate, out float lclSampleTime, out float lclBatteryState, out int nTotalSetsInLogger, out int nChannelIndex, out int nNumChannelsInSegment))
                        return false;
                    if (nTimingRetrieveAction != TimingRetrieveAction.NoDataAndWizard)
                        strUnitType = strTxtDescription;
                }

                string strDescription;
                // A failure to read any one set's description aborts the whole listing.
                if (!RetrieveDataSetDescription(ii, out strDescription))
                    return false;

                // Set ii is stored at position n-1-ii, so the highest set number appears first;
                // with 3 sets, set 2 goes in row 0.
                adt[nMaxDataSetNumber - 1 - ii] = dt;
                aStrUnitType[nMaxDataSetNumber - 1 - ii] = strUnitType;
                aStrDescription[nMaxDataSetNumber - 1 - ii] = strDescription;
            }

            // Show a dialog with the list && let the user choose
            diaR.AddEntry(adt, aStrUnitType, aStrDescription);
            if (diaR.ShowDialog() != DialogResult.OK)
                return false;

            // This reverses the row mapping; with 3 sets, row 0 gives set 2. A result of -1, which
            // means Selection equals the entry count, shows a message and fails. The delete flag
            // has already been stored by then.
            m_nRetrieveSetNumber = nMaxDataSetNumber - 1 - diaR.Selection;
            m_bDeleteAfterDownload = diaR.EraseAfterDownLoad;
            if (m_nRetrieveSetNumber == -1)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("DLG_I_RET_S8"));
                return false;
            }

			return RetrieveOpenCommon(ref nRetrieveType, true);
        }

        public override bool RetrieveLastDataSetWithDelete_Open(out RetrieveDataType nRetrieveType)
        {
            // After a streaming setup, the stream logger created in SetupFastScopeScan handles the
            // whole retrieval.
            if (m_nCurrentFastMode == FastMode.Streaming)
                return m_isl.RetrieveLastDataSetWithDelete_Open(out nRetrieveType);

            nRetrieveType = RetrieveDataType.Continuous;

            // Get highest set number in logger
            m_buf[0] = 0x42;    // B
            m_buf[1] = 0x48;    // H
            m_buf[2] = 0;
            m_buf[3] = 0;
            m_buf[4] = 0;
            m_buf[5] = 0;
            m_buf[6] = 0;
            m_buf[7] = 0;
            for (int i = 0; i < 7; i++)
                m_buf[7] += m_buf[i];
            if (!Serial(m_ahSerial[0], m_buf, 8, 5))
            {
                return false;
            }

            // Reply byte 2 holds the number of stored sets. The newest set is number n-1, and an
            // empty logger makes the open fail before any set is chosen.
            int nMaxDataSetNumber = m_buf[2];
            if (nMaxDataSetNumber == 0x00)
                return false;		// No data

            m_nRetrieveSetNumber = nMaxDataSetNumber - 1;
            // This path always erases the set after download, with no dialog for the user to
            // decline.
            m_bDeleteAfterDownload = true;

			return RetrieveOpenCommon(ref nRetrieveType, false);
        }


        #endregion
    }
}
