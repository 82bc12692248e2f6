/*
 * Reads a stored dataset back from the device over its first serial handle, using eight-byte
 * command frames whose last byte is the low byte of the sum of the first seven. RetrieveOpenCommon
 * must run first: it fetches the description and the dataset header, works out the retrieve type,
 * and fills shared fields (channel mask, counts, interval, start time, calibration tables, buffer
 * indexes) that the info and sample getters only read back. The analogue and timing sample getters
 * are called once per sample; each refills a block buffer from the device when its buffer index
 * reaches the block size, then hands out one entry and advances its indexes. m_buf serves as both
 * command and reply buffer for every exchange, so each reply is decoded before the next Serial
 * call overwrites it. In Streaming fast mode the analogue getters pass the call on to m_isl.
 */
using System;
using System.Windows.Forms;
using JalreNex;

namespace CalroVan
{
    public partial class InterfaceEasySense : InterfaceBase
    {
        #region Internal

        // For asking which channels to retrieve.
        private bool RetrieveOpenCommon(ref RetrieveDataType nRetrieveType, bool bAskWhichChannels)
        {
            m_strRetrieveDescription = "";

            // Get some information..
            bool bRetVal = RetrieveDataSetDescription(m_nRetrieveSetNumber, out m_strRetrieveDescription);
            // A failed description exchange aborts the open; an unsupported feature or a NACK
            // still returns true, leaving the description empty.
            if (!bRetVal) return false;

            m_nRetrieveData_Index = 0;

            // Request Dataset Information..
            m_buf[0] = 0x42;
            m_buf[1] = 0x41;
            // Only the low byte of the set number goes into the frame, because of the byte cast.
            m_buf[2] = (byte)m_nRetrieveSetNumber;
            // Byte 3 selects what is asked for: 0 here gives the dataset header, 1 in
            // RetrieveDataSetDescription gives the description and 2 gives the extended timing
            // header. The frame is otherwise the same.
            m_buf[3] = 0x00;
            m_buf[4] = 0x00;
            m_buf[5] = 0x00;
            m_buf[6] = 0x00;
            // The checksum byte starts at zero and the loop below adds bytes 0 to 6 with byte
            // wraparound. For set 3 that is 0x42 + 0x41 + 0x03 = 0x86.
            m_buf[7] = 0x00;

            // add up bytes for checksum
            for (int i = 0; i < 7; i++)  m_buf[7] += m_buf[i];

            // Serial is given 8 bytes to send and 26 to read back. The header is then decoded
            // straight from the m_buf indexes of that reply, because the command bytes have been
            // overwritten.
            bRetVal = Serial(m_ahSerial[0], m_buf, 8, 26);
            if (!bRetVal) return false;

            // Check the bits that leave us with the retrieve type..
            if ((m_buf[13] & 0x30) == 0x00) nRetrieveType = RetrieveDataType.Continuous;
            else if ((m_buf[13] & 0x30) == 0x10)
            {
                // Within the 0x10 group, a byte 14 equal to 8 marks a pictogram and any other
                // value a snapshot.
                if (m_buf[14] == 0x08) nRetrieveType = RetrieveDataType.Pictogram;
                else nRetrieveType = RetrieveDataType.Snapshot;
            }
            else if ((m_buf[13] & 0x30) == 0x20) nRetrieveType = RetrieveDataType.Timing;
            else if ((m_buf[13] & 0x30) == 0x30) nRetrieveType = RetrieveDataType.Counting;

            // Bits 4 and 5 of byte 13 have only the four values tested above, so nRetrieveType is
            // always assigned before this check.
            if (nRetrieveType == RetrieveDataType.Continuous ||
                nRetrieveType == RetrieveDataType.Snapshot ||
                nRetrieveType == RetrieveDataType.Pictogram)
            {

                // How many channels are there..
                m_cRetrieveDataSetChannels = m_buf[20];

                // Counts the set bits of the channel mask in byte 20. For example, 0x05 has bits 0
                // and 2 set, which gives 2 channels.
                int nNumChannels = 0;
                byte cWhichChannel = 0x01;
                for (int i = 0; i < 8; i++)
                {
                    if ((m_buf[20] & cWhichChannel) > 0) nNumChannels++;
                    cWhichChannel <<= 1;
                }
                m_nRetrieveDataSetNumChannels = nNumChannels;

                // Big-endian 16-bit value. For example, bytes 0x01 and 0x2C give 300.
                m_nRetrieveDataSetPreTriggerSample = m_buf[11] * 256 + m_buf[12];

                // Calculate the sampling rate based on top 4 bits..
                int wSamplingRate = (int)m_buf[16] * 256 + m_buf[17];
                // The top nibble picks the unit and the low 12 bits give the count. Nibble 0 means
                // count × 10 ticks of 100 ns, which is count microseconds. Nibble 1 means
                // milliseconds, nibble 2 means seconds, and any other nibble gives a fixed one
                // second. For example, 0x1064 gives 100 ms.
                if ((wSamplingRate & 0xF000) == 0x0000) m_tsRetrieveDataSetTimeSpan = new TimeSpan((long)((wSamplingRate & 0x0FFF) * 10));
                else if ((wSamplingRate & 0xF000) == 0x1000) m_tsRetrieveDataSetTimeSpan = new TimeSpan(0, 0, 0, 0, (int)(wSamplingRate & 0x0FFF));
                else if ((wSamplingRate & 0xF000) == 0x2000) m_tsRetrieveDataSetTimeSpan = new TimeSpan(0, 0, 0, (int)(wSamplingRate & 0x0FFF));
                else m_tsRetrieveDataSetTimeSpan = new TimeSpan(0, 0, 0, 1, 0);

                // Date time -  and need to convert from bcd coding..
                for (int i = 1; i < 7; i++)  m_buf[i] = (byte)FromBcd(m_buf[i]);

                // Catch incase unit has corrupt date information..
                try
                {
                    // After the conversion, bytes 1 to 6 are taken as years after 2000, month,
                    // day, hour, minute and second. If the combination is invalid, the DateTime
                    // constructor throws and the start time falls back to midnight on 1 January
                    // 2000.
                    m_dtRetrieveDataSetStartTime = new DateTime((int)m_buf[1] + 2000, (int)m_buf[2], (int)m_buf[3], (int)m_buf[4], (int)m_buf[5], (int)m_buf[6]);
                }
                catch { m_dtRetrieveDataSetStartTime = new DateTime(2000, 1, 1, 0, 0, 0); }

                // Num readings per channel..
                 m_nRetrieveDataSetNumReadings = (int)m_buf[23] * 256 + (int)m_buf[24];

                // get calibration data for each channel this read contains..
                cWhichChannel = 0x01;
                // One calibration table is read for each set mask bit and stored at that physical
                // channel's index i. The getters later look up m_aSensorCalInfo by physical
                // channel, not by position in the mask. Any failed read aborts the whole open.
                for (int i = 0; i < 8; i++)
                {
                    if ((m_cRetrieveDataSetChannels & cWhichChannel) > 0)
                    {
                        if (!ReadCalTable(i, (int)m_nRetrieveSetNumber, ref m_aSensorCalInfo[i])) return false;
                    }
                    cWhichChannel <<= 1;
                }

                // The channel dialog is shown only when the caller asks for it and the device's
                // AskToModRetrieve capability equals 1.
                if (bAskWhichChannels && GetInternalCapabilities(IntCapabilities.AskToModRetrieve) == 1)
                {
                    // The dialog arrays are sized to the device's channel count rather than to the
                    // eight mask bits. A channel that is not in the recorded mask is shown with an
                    // empty name and unticked.
                    int nNumChannelsOnDevice = GetCapabilities().nNumChannels;

                    string[] astrChannelNames = new string[nNumChannelsOnDevice];
                    bool[] abUsed = new bool[nNumChannelsOnDevice];

                    cWhichChannel = 0x01;
                    for (int i = 0; i < nNumChannelsOnDevice; ++i)
                    {
                        if ((m_cRetrieveDataSetChannels & cWhichChannel) > 0)
                        {
                            abUsed[i] = true;
                            astrChannelNames[i] = m_aSensorCalInfo[i].strName;
                        }
                        else
                        {
                            abUsed[i] = false;
                            astrChannelNames[i] = "";
                        }
                        cWhichChannel <<= 1;
                    }

                    // If the dialog is cancelled or closed, the recorded mask and channel count
                    // are kept unchanged.
                    DialogChooseChannels dcc = new DialogChooseChannels(astrChannelNames, abUsed);
                    if (dcc.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        dcc.GetChannelSelection(out bool[] bChannels);

                        nNumChannels = 0;

                        cWhichChannel = 0x01;
                        // The mask is rebuilt from scratch, so a channel unticked in the dialog
                        // drops out of every later sample request and channel lookup.
                        m_cRetrieveDataSetChannels = 0x00;
                        for (int i = 0; i < nNumChannelsOnDevice; ++i)
                        {
                            if (bChannels[i])
                            {
                                nNumChannels++;
                                m_cRetrieveDataSetChannels |= cWhichChannel;
                            }
                            cWhichChannel <<= 1;
                        }
                        // The count is recomputed from the same selection, so it stays equal to
                        // the number of bits in the new mask.
                        m_nRetrieveDataSetNumChannels = nNumChannels;
                    }
                }

                // clear buffer
                m_nRetrieveData_BufIndex = nBufSizeAnalogue;
                // m_nRetrieveData_BufIndex was just set to the full block size, so the first
                // RetrieveDataSet_GetAnalogueSamples call sees an exhausted buffer and fetches the
                // first block. The sample and snapshot indexes both start from zero.
                m_nRetrieveData_Index = 0;
                m_nRetrieveData_SnapshotIndex = 0;
            }
            else if (nRetrieveType == RetrieveDataType.Timing || nRetrieveType == RetrieveDataType.Counting)
            {
                // Date time -  and need to convert from bcd coding..
                for (int i = 1; i < 7; i++)  m_buf[i] = (byte)((m_buf[i] & 0xF0) * 10 / 16 + (m_buf[i] & 0x0F));

                // Catch incase unit has corrupt date information..
                try
                {
                    // The loop above decodes BCD inline. For example, 0x25 becomes 0x20 × 10 / 16
                    // + 5 = 25.
                    m_dtRetrieveDataSetStartTime = new DateTime((int)m_buf[1] + 2000, (int)m_buf[2], (int)m_buf[3], (int)m_buf[4], (int)m_buf[5], (int)m_buf[6]);
                }
                catch { m_dtRetrieveDataSetStartTime = new DateTime(2000, 1, 1, 0, 0, 0); }

                // Num readings per channel..
                m_nRetrieveDataSetNumReadings = (int)m_buf[23] * 256 + (int)m_buf[24];
                // The timing and counting path takes the mask from the same byte 20. It leaves the
                // channel count, interval and pre-trigger fields as they were.
                m_cRetrieveDataSetChannels = m_buf[20];

                // get calibration data for each channel this read contains..
                byte cWhichChannel = 0x01;
                for (int i = 0; i < 8; i++)
                {
                    if ((m_cRetrieveDataSetChannels & cWhichChannel) > 0)
                    {
                        if (!ReadCalTable(i, m_nRetrieveSetNumber, ref m_aSensorCalInfo[i])) return false;
                    }
                    cWhichChannel <<= 1;
                }

                // Clear buffers..
                m_nRetrieveData_BufIndex = nBufSizeTimingCounting;
                // m_nRetrieveData_BufIndex was just set to the timing block size, so the first
                // RetrieveDataSet_GetTimingSample call fetches a fresh block starting at sample
                // zero.
                m_nRetrieveData_Index = 0;
            }

            return true;
        }

        // Retrieve dataset description..
        bool RetrieveDataSetDescription(int nSet, out string strDescription)
        {
            strDescription = "";

            // Devices without the extended description capability report success with an empty
            // description, and no frame is sent.
            if (GetInternalCapabilities(IntCapabilities.SupportsExtendedHeaderDescription) == 0) return true; // supported?

            // Build Command..
            m_buf[0] = 0x42;
            m_buf[1] = 0x41;
            m_buf[2] = (byte)nSet;
            m_buf[3] = 1;
            m_buf[4] = 0;
            m_buf[5] = 0;
            m_buf[6] = 0;
            m_buf[7] = 0;

            // add up bytes for checksum..
            for (int i = 0; i < 7; ++i) m_buf[7] += m_buf[i];

            // Only 4 bytes are read first. They are either the NACK pattern or the start of a
            // reply whose byte 2 holds the length and byte 3 the first character.
            if (!Serial(m_ahSerial[0], m_buf, 8, 4))
                return false;

            // Did we get NACK..
            if (m_buf[0] == 0x53 && m_buf[1] == 0x4E && m_buf[2] == 0x41 && m_buf[3] == 0x4B)
            {
                // Clear buffer..
                if (!Serial(m_ahSerial[0], m_buf, 0, 1))
                    return false;

                // After a NACK, one further byte is read and dropped before returning. A missing
                // description is treated as success.
                return true; // Not finding description is acceptable..
            }


            // Byte 2 counts the whole reply, including the command and checksum. For a value of
            // 10, nNumBytes is 7: all 7 bytes are read, indexes 0 to 5 are appended, and the last
            // byte is left out. A value of exactly 3 returns an empty string.
            int nNumBytes = (int)m_buf[2] - 3;  // Don't incl command or checksum..
            if (nNumBytes == 0) return true;  // Not finding description is acceptable..

            // Get ASCII response..
            var sb = new System.Text.StringBuilder();
            // The first character arrived in the 4-byte reply. It is saved before the next Serial
            // call overwrites m_buf.
            sb.Append((char)m_buf[3]);

            if (!Serial(m_ahSerial[0], m_buf, 0, nNumBytes))
                return false;

            for (int i = 0; i < nNumBytes - 1; ++i)
                sb.Append((char)m_buf[i]);
            strDescription = sb.ToString();

            return true;
        }

        // Timing retrieve mode trailing header..
        public override bool RetrieveDataSet_GetTimingHeader(out TimingRetrieveAction nDataAction, out RetrieveTimingMode rtm, out float fP1, out float fP2, out float fP3, out int nP4, out int nP5, out int nP6)
        {
            string strFriendlyName;
            // The public call drops the friendly name and returns only the mode and its
            // parameters.
            return RetrieveDataSetInternalGetTimingHeader(m_nRetrieveSetNumber, out nDataAction, out rtm, out strFriendlyName, out fP1, out fP2, out fP3, out nP4, out nP5, out nP6);
        }

        bool RetrieveDataSetInternalGetTimingHeader(int nSet, out TimingRetrieveAction nDataAction, out RetrieveTimingMode rtm,  out string strFriendlyName, out float fP1, out float fP2, out float fP3, out int nP4, out int nP5, out int nP6)
        {
            // Every out value gets a default first, so the early return and an unknown timing type
            // both hand back defined values.
            rtm = RetrieveTimingMode.Time_atA;  // so it doesn't get complainged about
            fP1 = fP2 = fP3 = 0.0f;
            nP4 = nP5 = nP6 = 0;
            strFriendlyName = "";
            // The action comes from the device capability table. Only devices whose action is
            // NoDataAndWizard are asked for the extended header; the rest return true with the
            // defaults.
            nDataAction = (TimingRetrieveAction)GetInternalCapabilities(IntCapabilities.TimingExtendedHeaderAction);
            if (nDataAction != TimingRetrieveAction.NoDataAndWizard) return true; // Not applicable to this device..

            // Get extended header info..
            m_buf[0] = 0x42;
            m_buf[1] = 0x41;
            m_buf[2] = (byte)nSet;
            // Byte 3 equal to 2 asks for the extended timing header, which comes back as a 24-byte
            // reply.
            m_buf[3] = 0x02;
            m_buf[4] = 0x00;
            m_buf[5] = 0x00;
            m_buf[6] = 0x00;
            m_buf[7] = 0x00;

            // add up bytes for checksum..
            for (int i = 0; i < 7; ++i) m_buf[7] += m_buf[i];

            if (!Serial(m_ahSerial[0], m_buf, 8, 24))
                return false;

            // The timing type is read big-endian from bytes 1 and 2. The case comments group the
            // types into families by their low byte: 0x0_ raw, 0x1_ time, 0x2_ distance, 0x3_
            // speed, 0x4_ acceleration and 0xF_ counting. An unmatched type falls through to
            // default, keeping Time_atA and an empty name, and still returns true.
            int nTimingType = (int)m_buf[1] * 256 + (int)m_buf[2];

            switch (nTimingType)
            {
                case 0x0000:        // Raw_atA
                    rtm = RetrieveTimingMode.Raw_atA;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_RAA");
                    break;
                case 0x0001:        // Raw_atAorB
                    rtm = RetrieveTimingMode.Raw_atAorB;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_RAAOB");
                    break;
                case 0x0010:        // Time_AT_A
                    rtm = RetrieveTimingMode.Time_atA;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_TAA");
                    break;
                case 0x0011:        // Time_AT_AorB
                    rtm = RetrieveTimingMode.Time_atAorB;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_TAATAB");
                    break;
                case 0x0012:        // Time_from_A_to_B
                    rtm = RetrieveTimingMode.Time_fromAtoB;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_TFATB");
                    break;
                case 0x0013:        // Time_from_A_to_A
                    rtm = RetrieveTimingMode.Time_fromAtoA;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_TFATA");
                    break;
                case 0x0014:        // Time_from_A_to_EveryOtherA
                    rtm = RetrieveTimingMode.Time_fromAtoEveryOtherA;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_TFATEOA");
                    break;
                case 0x0020:        // Distance_PF		
                    rtm = RetrieveTimingMode.Distance_PF;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_DPF");
                    // The mode parameters sit at fixed reply offsets: a float in bytes 3 to 6, a
                    // first integer in bytes 7 and 8, and a second integer in bytes 9 and 10. A
                    // mode copies only the ones it uses, and the rest stay zero.
                    CopyFloat(ref fP1, 3);  // Wheel diameter										   
                    CopyInt(ref nP4, 7); // PPR
                    break;
                case 0x0021:        // Distance_Pulley				
                    rtm = RetrieveTimingMode.Distance_Pulley;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_DP");
                    CopyFloat(ref fP1, 3);  // Diameter of Wheel		
                    CopyInt(ref nP4, 7); // PPR of Wheel Sensor
                    CopyInt(ref nP5, 9); // PPR of Pulley Sensor
                    break;
                case 0x0030:        // Speed_AT_A_SIC
                    rtm = RetrieveTimingMode.Speed_AtA_SIC;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_SAASIC");
                    CopyFloat(ref fP1, 3);  // Reference Length										   
                    break;
                case 0x0031:        // Speed_AT_A_DIC
                    rtm = RetrieveTimingMode.Speed_atA_DIC;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_SAADIC");
                    CopyFloat(ref fP1, 3);  // Reference Length
                    break;
                case 0x0032:        // Speed_AT_A_PF
                    rtm = RetrieveTimingMode.Speed_atA_PF;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_SAAPF");
                    CopyFloat(ref fP1, 3);  // Wheel Diameter										   
                    CopyInt(ref nP4, 7); // PPR
                    break;
                case 0x0033:        // Speed_AT_A_Pulley
                    rtm = RetrieveTimingMode.Speed_atA_Pulley;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_SAAP");
                    CopyFloat(ref fP1, 3);  // Wheel Diameter			
                    CopyInt(ref nP4, 7); // PPR of Wheel Sensor
                    CopyInt(ref nP5, 9); // PPR of Pulley Sensor
                    break;
                case 0x0034:        // Speed_AT_AorB_SIC
                    rtm = RetrieveTimingMode.Speed_atAorB_SIC;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_SAAOBSIC");
                    CopyFloat(ref fP1, 3);  // Reference length										   
                    break;
                case 0x0035:        // Speed_AT_AorB_SIC_Three
                    rtm = RetrieveTimingMode.Speed_atAorB_SIC_Three;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_3SAAOBSIC");
                    CopyFloat(ref fP1, 3);  // Reference length	
                    break;
                case 0x0036:        // Speed_from_A_to_B
                    rtm = RetrieveTimingMode.Speed_fromAtoB;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_SAB");
                    CopyFloat(ref fP1, 3);  // Reference length										   
                    break;
                case 0x0040:        // Acceleration_AT_A_DIC
                    rtm = RetrieveTimingMode.Accel_atA_DIC;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_AAADIC");
                    CopyFloat(ref fP1, 3);  // Reference length
                    break;
                case 0x0041:        //  Acceleration_AT_A_PF
                    rtm = RetrieveTimingMode.Accel_atA_PF;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_AAAPF");
                    CopyFloat(ref fP1, 3);  // Reference length										   
                    CopyInt(ref nP4, 7); // PPR
                    break;
                case 0x0042:        //  Acceleration_AT_A_Pulley
                    rtm = RetrieveTimingMode.Accel_atA_Pulley;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_AAAP");
                    CopyFloat(ref fP1, 3);  // Reference length										   
                    CopyInt(ref nP4, 7); // PPR of Wheel Sensor
                    CopyInt(ref nP5, 9); // PPR of Pulley Sensor
                    break;
                case 0x0043:        // Acceleration_from_A_to_B_SIC
                    rtm = RetrieveTimingMode.Accel_fromAtoB_SIC;
                    strFriendlyName = MT.LU("DLG_I_RET_TM_AATBSIC");
                    CopyFloat(ref fP1, 3);  // Reference length										   
                    break;
                case 0x00f0:        // Counting_Count_AT_A
                    rtm = RetrieveTimingMode.CountAtA;
                    strFriendlyName = MT.LU("DLG_I_RET_CNTA");
                    break;
                case 0x00f1:        // Counting_Count_AT_B
                    rtm = RetrieveTimingMode.CountAtB;
                    strFriendlyName = MT.LU("DLG_I_RET_CNTB");
                    break;
                case 0x00f2:        // Counting_Count_AT_A_or_B
                    rtm = RetrieveTimingMode.CountAandB;
                    strFriendlyName = MT.LU("DLG_I_RET_CNTAANDB");
                    break;
                default:
                    break;

            }

            return true;
        }

        /// <summary>
        /// Writes four reply bytes into the float's own storage in reverse order, so m_buf[nIndex]
        /// lands in the highest-addressed byte. On a little-endian machine this reads a big-endian
        /// IEEE 754 value. For example, bytes 3F 80 00 00 give 1.0f.
        /// </summary>
        private unsafe void CopyFloat(ref float fP, int nIndex)
        {
            fixed (float* ptr = &fP)
            {
                byte* pfP = (byte*)ptr;
                pfP[3] = m_buf[nIndex];
                pfP[2] = m_buf[nIndex + 1];
                pfP[1] = m_buf[nIndex + 2];
                pfP[0] = m_buf[nIndex + 3];
            }
        }

        private void CopyInt(ref int nP, int nIndex)
        {
            // Big-endian unsigned 16-bit value in the range 0 to 65535. For example, bytes 0x01
            // and 0x90 give 400.
            nP = (int)m_buf[nIndex] * 256 + (int)m_buf[nIndex + 1];
        }

        public override bool RetrieveDataSet_GetAnalogueInfo(out int nNumChannels, out int nNumSamples, out bool bPreTriggerExists, out int nPreTriggerSample, out TimeSpan tsInterval, out DateTime dtStartTime, out string strDescription)
        {
            // In Streaming mode every value comes from m_isl, and the fields filled by
            // RetrieveOpenCommon are not used.
            if (m_nCurrentFastMode == FastMode.Streaming) return m_isl.RetrieveDataSet_GetAnalogueInfo(out nNumChannels, out nNumSamples, out bPreTriggerExists, out nPreTriggerSample, out tsInterval, out dtStartTime, out strDescription);

            nNumChannels = m_nRetrieveDataSetNumChannels;
            nNumSamples = m_nRetrieveDataSetNumReadings;
            // This path always reports a pre-trigger as present. The sample number comes from
            // header bytes 11 and 12.
            bPreTriggerExists = true;
            nPreTriggerSample = m_nRetrieveDataSetPreTriggerSample;
            tsInterval = m_tsRetrieveDataSetTimeSpan;
            dtStartTime = m_dtRetrieveDataSetStartTime;
            strDescription = m_strRetrieveDescription;

            return true;
        }

        public override bool RetrieveDataSet_GetTimingInfo(out int nNumSamples, out DateTime dtStartTime)
        {
            // Unlike the analogue getters, this one has no Streaming branch and always returns the
            // fields set by RetrieveOpenCommon.
            nNumSamples = m_nRetrieveDataSetNumReadings;
            dtStartTime = m_dtRetrieveDataSetStartTime;
            return true;
        }

        public override bool RetrieveDataSet_GetAnalogueChannelInfo(int nChannel, out string strName, out string strUnits, out float fMin, out float fMax, out int nDps, out SensorClass nSensorClass, out int nSensorId)
        {
            nSensorId = -1;
            // nSensorId was set to -1 before this point because the streaming call does not return
            // a sensor id.
            if (m_nCurrentFastMode == FastMode.Streaming) return m_isl.RetrieveDataSet_GetAnalogueChannelInfo(nChannel, out strName, out strUnits, out fMin, out fMax, out nDps, out nSensorClass);

            // nChannel is a position among the active channels, and the loop maps it to a physical
            // channel i. With mask 0x0A (bits 1 and 3), nChannel 1 stops at i = 3. The break
            // happens before i is incremented, so i is the matching channel.
            int nCounter = -1;
            byte cWhichChannel = 0x01;
            bool bFound = false;
            byte i = 0;
            for (; i < 8; ++i)
            {
                if ((m_cRetrieveDataSetChannels & cWhichChannel) > 0) ++nCounter;
                cWhichChannel <<= 1;
                if (nCounter == nChannel)
                {
                    bFound = true;
                    break;
                }
            }

            // A position past the last active channel gives empty strings, zero ranges, no sensor
            // class and false.
            if (!bFound)
            {
                strName = "";
                strUnits = "";
                fMin = 0.0f;
                fMax = 0.0f;
                nDps = 0;
                nSensorClass = SensorClass.SC00_NoSensor;
                nSensorId = -1;
                return false;
            }

            strName = m_aSensorCalInfo[i].strName;
            strUnits = m_aSensorCalInfo[i].strUnits;

            // fFirst and fLast may be stored in either order, so they are sorted here so that fMin
            // never exceeds fMax.
            if (m_aSensorCalInfo[i].fFirst < m_aSensorCalInfo[i].fLast)
            {
                fMin = m_aSensorCalInfo[i].fFirst;
                fMax = m_aSensorCalInfo[i].fLast;
            }
            else
            {
                fMin = m_aSensorCalInfo[i].fLast;
                fMax = m_aSensorCalInfo[i].fFirst;
            }

            nDps = m_aSensorCalInfo[i].nDps;
            nSensorClass = m_aSensorCalInfo[i].nSensorClass;
            nSensorId = m_aSensorCalInfo[i].nSensorID;

            return true;
        }

        /// <summary>
        /// Each call returns one sample row. It writes one calibrated value per active channel into
        /// consecutive slots of fAnalogueData, in physical channel order, so the array must hold at
        /// least that many entries.
        /// </summary>
        public override bool RetrieveDataSet_GetAnalogueSamples(ref float[] fAnalogueData)
        {
            if (m_nCurrentFastMode == FastMode.Streaming) return m_isl.RetrieveDataSet_GetAnalogueSamples(ref fAnalogueData);

            if (m_nRetrieveData_BufIndex == nBufSizeAnalogue)
            {
                int nActualRequestSize;

                // Only the final block, when it is partial, asks for fewer samples. For example,
                // with a block size of 100 and 250 readings, the block starting at index 200
                // requests 250 % 100 = 50.
                if (m_nRetrieveData_Index + nBufSizeAnalogue > m_nRetrieveDataSetNumReadings)
                    nActualRequestSize = m_nRetrieveDataSetNumReadings % nBufSizeAnalogue;
                else
                    nActualRequestSize = nBufSizeAnalogue;

                byte cWhichChannel = 0x01;
                for (byte i = 0; i < 8; ++i)
                {
                    if ((m_cRetrieveDataSetChannels & cWhichChannel) > 0)
                    {
                        // Get n samples for ith active channel
                        m_buf[0] = 0x43;
                        // One request is sent per active channel. The first and last sample
                        // numbers are both inclusive and are sent big-endian.
                        m_buf[1] = (byte)(0x41 + i);    // Channel, 'A' onwards
                        m_buf[2] = (byte)m_nRetrieveSetNumber;       // Set number
                        m_buf[3] = (byte)(m_nRetrieveData_Index / 256);    // Sample number MSB
                        m_buf[4] = (byte)(m_nRetrieveData_Index % 256);    // Sample number LSB
                        m_buf[5] = (byte)((m_nRetrieveData_Index + nActualRequestSize - 1) / 256);    // End sample number MSB
                        m_buf[6] = (byte)((m_nRetrieveData_Index + nActualRequestSize - 1) % 256);    // End sample number LSB
                        m_buf[7] = 0x00;
                        // add up bytes for checksum
                        for (int k = 0; k < 7; ++k)
                            m_buf[7] += m_buf[k];

                        // The expected reply is one leading byte, two bytes per sample and one
                        // trailing byte.
                        if (!Serial(m_ahSerial[0], m_buf, 8, 1 + (nActualRequestSize * 2) + 1))
                            return false;

                        // Samples are decoded big-endian and kept as raw counts in row i, the
                        // physical channel. Calibration is applied only when a sample is handed
                        // out.
                        for (int k = 0; k < nActualRequestSize; ++k)
                            m_nRetrieveData_Buffers[i, k] = (int)m_buf[1 + k * 2] * 256 + (int)m_buf[1 + k * 2 + 1];

                    }
                    cWhichChannel <<= 1; // for next sensor channel
                }

                // From here, calls take samples from the buffer until the index reaches the block
                // size again and triggers the next fetch.
                m_nRetrieveData_BufIndex = 0; // Reset pointer..
            }

            int a = 0x01, j = 0;
            for (int i = 0; i < 8; i++)
            {
                if ((m_cRetrieveDataSetChannels & a) > 0)
                {
                    // The raw count is converted with the calibration table of its own physical
                    // channel i, while j packs the outputs with no gaps.
                    fAnalogueData[j] = Calibrate(m_nRetrieveData_Buffers[i, m_nRetrieveData_BufIndex], ref m_aSensorCalInfo[i]);
                    j++;
                }
                a <<= 1;
            }

            m_nRetrieveData_BufIndex++;
            // m_nRetrieveData_BufIndex drives the refill check, while m_nRetrieveData_Index stays
            // the absolute sample number used as the start of the next request.
            m_nRetrieveData_Index++;

            return true;
        }

        public override bool RetrieveDataSet_GetSnapshotTime(ref TimeSpan ts)
        {
            // Get time/date for snapshot at index (m_nRetrieveData_SnapshotIndex)..
            m_buf[0] = 0x43;
            // The start and end fields both carry the snapshot index, so the device returns one
            // timestamp in an 8-byte reply with BCD date fields at bytes 1 to 6.
            m_buf[1] = 0x55;    // Start time..
            m_buf[2] = (byte)m_nRetrieveSetNumber;       // Set number
            m_buf[3] = (byte)(m_nRetrieveData_SnapshotIndex / 256);    // Snapshot number MSB
            m_buf[4] = (byte)(m_nRetrieveData_SnapshotIndex % 256);    // Snapshot number LSB
            m_buf[5] = (byte)(m_nRetrieveData_SnapshotIndex / 256);    // End sample number MSB
            m_buf[6] = (byte)(m_nRetrieveData_SnapshotIndex % 256);    // End sample number LSB
            m_buf[7] = 0x00;
            // add up bytes for checksum
            for (int i = 0; i < 7; ++i) m_buf[7] += m_buf[i];

            if (!Serial(m_ahSerial[0], m_buf, 8, 8))
                return false;

            // Decode it..
            for (int i = 1; i < 7; ++i) m_buf[i] = (byte)FromBcd(m_buf[i]);

            // Catch incase unit has corrupt date information..
            DateTime dtTemp;
            try
            {
                dtTemp = new DateTime((int)m_buf[1] + 2000, (int)m_buf[2], (int)m_buf[3], (int)m_buf[4], (int)m_buf[5], (int)m_buf[6]);
            }
            catch { dtTemp = new DateTime(2000, 1, 1, 0, 0, 0); }

            // The result is an offset from the dataset start time read in RetrieveOpenCommon. A
            // corrupt date falls back to midnight on 1 January 2000 before the subtraction.
            ts = dtTemp - m_dtRetrieveDataSetStartTime;

            // Only this method advances the snapshot index. To pair a comment with the same
            // snapshot, RetrieveDataSet_GetSnapshotComment has to be called before this method.
            m_nRetrieveData_SnapshotIndex++; // move on to next snapshot..

            return true;
        }

        public override bool RetrieveDataSet_GetSnapshotComment(out string str)
        {
            str = "";

            // Get comment for snapshot at index (m_nRetrieveData_SnapshotIndex)..
            m_buf[0] = 0x43;
            // The comment for the current snapshot index is requested without changing the index.
            m_buf[1] = 0x56;    // Comment..
            m_buf[2] = (byte)m_nRetrieveSetNumber;       // Set number
            m_buf[3] = (byte)(m_nRetrieveData_SnapshotIndex / 256);    // Snapshot number MSB
            m_buf[4] = (byte)(m_nRetrieveData_SnapshotIndex % 256);    // Snapshot number LSB
            m_buf[5] = 0x00;
            m_buf[6] = 0x00;
            m_buf[7] = 0x00;
            // add up bytes for checksum
            for (int i = 0; i < 7; ++i) m_buf[7] += m_buf[i];

            // The same length-prefixed reply is used as for the dataset description. It starts
            // with a 4-byte read that is either the NACK pattern or a header with the length in
            // byte 2.
            if (!Serial(m_ahSerial[0], m_buf, 8, 4))
                return false;

            // Did we get NACK..
            if (m_buf[0] == 0x53 && m_buf[1] == 0x4E && m_buf[2] == 0x41 && m_buf[3] == 0x4B)
            {
                // Clear buffer..
                if (!Serial(m_ahSerial[0], m_buf, 0, 1))
                    return false;

                // After a NACK, one further byte is read and dropped, and the comment is returned
                // empty with success.
                return true; // Not finding description is acceptable..
            }

            // For example, a byte 2 of 8 gives 5 bytes to read. The character in m_buf[3] plus
            // indexes 0 to 3 of the new read make the comment, and the fifth byte is left out.
            int nNumBytes = (int)m_buf[2] - 3;  // Don't incl type or checksum
            if (nNumBytes == 0) return true;  // Not finding description is acceptable..

            // Get ASCII response..
            var sb = new System.Text.StringBuilder();
            sb.Append((char)m_buf[3]);

            if (!Serial(m_ahSerial[0], m_buf, 0, nNumBytes))
                return false;

            for (int i = 0; i < nNumBytes - 1; ++i)
                sb.Append((char)m_buf[i]);
            str = sb.ToString();

            return true;
        }

        public override bool RetrieveDataSet_GetTimingSample(ref double fTime, ref byte cData)
        {
            // The refill logic mirrors the analogue path but sends one request for the whole set,
            // since timing records are not split by channel.
            if (m_nRetrieveData_BufIndex == nBufSizeTimingCounting)
            {
                int nActualRequestSize;

                // The last partial block requests only the remainder. For example, with a block
                // size of 50 and 120 readings, the block at index 100 asks for 20.
                if (m_nRetrieveData_Index + nBufSizeTimingCounting > m_nRetrieveDataSetNumReadings)
                    nActualRequestSize = m_nRetrieveDataSetNumReadings % nBufSizeTimingCounting;
                else
                    nActualRequestSize = nBufSizeTimingCounting;

                m_buf[0] = 0x43;
                m_buf[1] = 0x53;    // Timing samples..(Stamps)
                m_buf[2] = (byte)m_nRetrieveSetNumber;       // Set number
                m_buf[3] = (byte)(m_nRetrieveData_Index / 256);    // Sample number MSB
                m_buf[4] = (byte)(m_nRetrieveData_Index % 256);    // Sample number LSB
                m_buf[5] = (byte)((m_nRetrieveData_Index + nActualRequestSize - 1) / 256);    // End sample number MSB
                m_buf[6] = (byte)((m_nRetrieveData_Index + nActualRequestSize - 1) % 256);    // End sample number LSB
                m_buf[7] = 0x00;
                // add up bytes for checksum
                for (int i = 0; i < 7; ++i) m_buf[7] += m_buf[i];

                // T goes in 5 byte blocks..
                if (!Serial(m_ahSerial[0], m_buf, 8, 1 + nActualRequestSize * 5 + 1))
                    return false;

                for (int i = 0; i < nActualRequestSize; ++i)
                {
                    // Bytes 1 to 4 of each record form a big-endian 32-bit count. For example, 00
                    // 00 01 00 gives 256, which is then scaled by GetTimingResolution().
                    long lTime = (long)(
                        ((long)m_buf[1 + 5 * i + 1] << 24) +
                        ((long)m_buf[1 + 5 * i + 2] << 16) +
                        ((long)m_buf[1 + 5 * i + 3] << 8) +
                        ((long)m_buf[1 + 5 * i + 4])
                        );

                    m_fRetrieveData_Buffer[i] = (double)lTime * GetTimingResolution();
                    // The first byte of each record is returned unchanged as the data byte that
                    // goes with the time.
                    m_cRetrieveData_Buffer[i] = (byte)m_buf[1 + 5 * i];

                }
                m_nRetrieveData_BufIndex = 0; // Reset pointer..
            }

            // return data..
            fTime = m_fRetrieveData_Buffer[m_nRetrieveData_BufIndex];
            cData = m_cRetrieveData_Buffer[m_nRetrieveData_BufIndex];

            m_nRetrieveData_BufIndex++;
            // As in the analogue path, the buffer index triggers the next refill and the absolute
            // index gives the start of the next device request.
            m_nRetrieveData_Index++;
            return true;
        }
        #endregion

    }
}
