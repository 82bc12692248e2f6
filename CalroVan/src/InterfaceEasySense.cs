using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using JalreNex;

namespace CalroVan
{
	/// <summary>
	/// Interface code to manage the EasySense and related products.
	/// </summary>
	public partial class InterfaceEasySense : InterfaceBase
	{
		// Process constants.
		private const int OPEN_PORT_RETRY_MAX = 5;
		/// <summary>
		/// Static, so this count is shared by every instance in the process rather than kept per
		/// device.
		/// </summary>
		private static int m_nNumUSBOpen = 0;
		private static uint m_nNumDevicesConnected = 0;
		/// <summary>
		/// Static and null until ReadInOverrideStrings runs; every instance then sees the same
		/// override set.
		/// </summary>
		private static EasySenseSensorOverride m_eso = null;

		// Control variables.
		private string m_strComPort = null;									// For COM port.
		private InterfaceHandler.PortType m_nPortType = InterfaceHandler.PortType.undefined;		// COM or USB.
		private IntPtr [] m_ahSerial = null;								// Device handle.
		private InterfaceEasySense.Model m_nModel;
		private int m_nFirmwareVersion;
		private int m_nNumLoggersConnectedAtLastOpen = 1;

		// Workspaces.
		private byte [] m_buf;

		// Sensor calibration data.
		public SensorCalInfo [] m_aSensorCalInfo;							// Correction factors for all 8 channels.

		// Retrieval variables.
		public bool _CancelRetrieve = false;
		private int [] m_nRawData;
		private int nBufSizeAnalogue = 128;
		private int nBufSizeTimingCounting = 64;
		private int m_nRetrieveSetNumber;
		private bool m_bDeleteAfterDownload;
		private int m_nRetrieveDataSetNumChannels;
		private int m_nRetrieveDataSetPreTriggerSample;
		private TimeSpan m_tsRetrieveDataSetTimeSpan;
		private byte m_cRetrieveDataSetChannels;
		private int m_nRetrieveDataSetNumReadings;
		private DateTime m_dtRetrieveDataSetStartTime;
		private int m_nRetrieveData_Index;
		private int [,] m_nRetrieveData_Buffers;
		private int m_nRetrieveData_BufIndex;
		private double [] m_fRetrieveData_Buffer;
		private byte [] m_cRetrieveData_Buffer;
		private int m_nRetrieveData_SnapshotIndex;
		private string m_strRetrieveDescription;

		// Fast mode controls.
		private InterfaceEasySense.FastMode m_nCurrentFastMode = FastMode.undefined;
		private InterfaceEasySenseStreamLogger m_isl = null;

		// General purpose workspace variables.
		private int _Retry;
		private int _RetryLimit = 2;
		private int _Index;
		private uint _dwResult;
		private int _CommsRetry = 0;
		private uint _dwOffset;
		private uint _dwStillToRead;
		private int _CsIndex;
		private byte _CsByte;
		private int _OpenRetry = 0;

		// Logger scope modes.
		private int m_nScopeStartNumDataSets = 0;
		private ArrayList m_alSciwh = new ArrayList();

		// Capabilities definitions.
		private static Capabilities m_caps_Interface = new Capabilities(
			"EasySense_Interface",
			4,										// # channels (analogue). (Hidden channel used for net in and digital).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			false,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			0,										// Slowest reading period in mS.
			0,										// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		/// <summary>
		/// Each model shares one static table across all instances, so callers must not change the
		/// returned object.
		/// </summary>
		private static Capabilities m_caps_RealTime = new Capabilities(
			"EasySense_RealTime",
			6,										// # channels (analogue). (Hidden channel used for net in and digital).
			false,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			0,										// Slowest reading period in mS.
			0,										// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		/// <summary>
		/// The two period values use the same ordering in every logging model here. Keep new tables
		/// in the same order.
		/// </summary>
		private static Capabilities m_caps_Logger = new Capabilities(
			"EasySense_Logger",
			7,										// # channels (analogue). (Hidden channel used for net in and digital).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Advanced = new Capabilities(
			"EasySense_Advanced",
			7,										// # channels. (Analogue, digital and net in).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Fast = new Capabilities(
			"EasySense_Fast",
			6,										// # channels (analogue). (Hidden channel used for net in and digital).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			true,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Professional = new Capabilities(
			"EasySense_Professional",
			7,										// # channels. (Analogue, digital and net in).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Flash = new Capabilities(
			"EasySense_Flash",
			3,										// # channels (analogue).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			0,										// Slowest reading period in mS.
			0,										// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_QAdvanced = new Capabilities(
			"EasySense_QAdvanced",
			7,										// # channels. (Analogue, digital and net in).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		/// <summary>
		/// The Q models differ from Advanced and Professional by a 1001 period limit and by
		/// supporting download comments.
		/// </summary>
		private static Capabilities m_caps_Q3 = new Capabilities(
			"EasySense_Q3",
			5,										// # channels. (Analogue and digital).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			true,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			1001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Q5 = new Capabilities(
			"EasySense_Q5",
			7,										// # channels. (Analogue and digital).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			true,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			1001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Link = new Capabilities(
			"EasySense_Link",
			3,										// # channels (analogue).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			true,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_QTimer = new Capabilities(
			"EasySense_QTimer",
			2,										// # channels (analogue).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			false,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Q3p = new Capabilities(
			"EasySense_Q3p",
			5,										// # channels. (Analogue and digital).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			true,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			1001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_Q5p = new Capabilities(
			"EasySense_Q5p",
			7,										// # channels. (Analogue and digital).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			true,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			1001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		/// <summary>
		/// Linked single-channel loggers have no start delay and only one timing and counting
		/// channel.
		/// </summary>
		private static Capabilities m_caps_E1L = new Capabilities(
			"EasySense_E1L",
			1,										// # channels (analogue).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			false,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			1);										// # channels (timing and counting).

		private static Capabilities m_caps_E3L = new Capabilities(
			"EasySense_E3L",
			3,										// # channels (analogue).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			false,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_E4L = new Capabilities(
			"EasySense_E4L",
			4,										// # channels (analogue).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			false,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_VisionCE = new Capabilities(
			"EasySense_VisionCE",
			4,										// # channels (analogue).
			false,									// Supports snapshot mode.
			false,									// Supports member stop.
			false,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			false,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		private static Capabilities m_caps_VisionPC = new Capabilities(
			"EasySense_VisionPC",
			4,										// # channels (analogue).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			false,									// Supports start delay.
			true,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			false,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			4001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		/// <summary>
		/// A hidden extra channel is counted in the five. OpenBody also shrinks the buffer sizes
		/// for this model.
		/// </summary>
		private static Capabilities m_caps_PrimaryLogger = new Capabilities(
			"EasySense_PrimaryLogger",
			5,										// # channels (analogue). (Hidden channel used for net in).
			true,									// Supports snapshot mode.
			true,									// Supports member stop.
			true,									// Supports start delay.
			false,									// Supports retrieve all (member and/or snapshot).
			true,									// Supports get time and date.
			true,									// Supports add m_comment to downloads.
			true,									// Supports programming logger from download dialogue.
			true,									// Supports timing details.
			20,										// Slowest reading period in mS.
			1001,									// Fastest reading period in mS.
			2);										// # channels (timing and counting).

		/// <summary>
		/// The system can allow the EasySense to use a non-standard calibration values file.
		/// </summary>
		/// <param name="strFileName"></param>
		public static void ReadInOverrideStrings(string strFileName)
		{
			// Each call replaces any earlier override object, so only the most recently read file
			// applies.
			m_eso = new EasySenseSensorOverride(((InterfaceBase.m_bDebugMode == true) ? true : false));
			m_eso.ReadInOverrideStrings(strFileName);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="strComPort">Com port string. Usually COM1.</param>
		/// <param name="pt">Port type.</param>
		public InterfaceEasySense(string strComPort, InterfaceHandler.PortType pt)
		{
			m_ahSerial = null;
			m_strComPort = strComPort;
			m_nPortType = pt;
			// Eight calibration slots and raw readings, one per channel, whatever the connected
			// model reports.
			m_aSensorCalInfo = new InterfaceBase.SensorCalInfo[8];
			m_nRawData = new int[8];
			m_buf = new byte[1024];
			// Sized from the initial 128, before any model is known.
			m_nRetrieveData_Buffers = new int[8, nBufSizeAnalogue];
			m_fRetrieveData_Buffer = new double[nBufSizeAnalogue];
			m_cRetrieveData_Buffer = new byte[nBufSizeAnalogue];
			m_alSciwh = new ArrayList();
		}

		/// <summary>
		/// InterfaceBase call to open the device.
		/// </summary>
		/// <returns>Success.</returns>
		public override bool Open()
		{
			// A normal open checks the type, sets the clock for logging models, and raises the
			// speed.
			return OpenBody(false, InterfaceEasySense.OpenChoice.LoggingProducts, InterfaceEasySense.OpenFinish.GenProtOpen);
		}

		/// <summary>
		/// InterfaceBase call to open the device for production use.
		/// </summary>
		/// <returns>Success.</returns>
		public bool OpenProduction()
		{
			// Same path as Open, but chooses the production device set.
			return OpenBody(false, InterfaceEasySense.OpenChoice.DHT338, InterfaceEasySense.OpenFinish.GenProtOpen);
		}

		/// <summary>
		/// InterfaceBase call to open the device without knowing the type in advance.
		/// </summary>
		/// <returns>Success.</returns>
		public bool OpenNoTypeCheck()
		{
			// Skips the model check by passing NoTypeCheckOpen as the finish mode.
			return OpenBody(false, InterfaceEasySense.OpenChoice.LoggingProducts, InterfaceEasySense.OpenFinish.NoTypeCheckOpen);
		}

		/// <summary>
		/// InterfaceBase call to open the device in bootloader mode.
		/// </summary>
		/// <returns>Success.</returns>
		public bool OpenBootloader()
		{
			// MinimalOpen returns straight after the handshake line is cleared, without sending
			// the identify request.
			return OpenBody(false, InterfaceEasySense.OpenChoice.LoggingProducts, InterfaceEasySense.OpenFinish.MinimalOpen);
		}

		/// <summary>
		/// InterfaceBase call to open the device.
		/// </summary>
		/// <returns>Success.</returns>
		public override bool OpenInitial()
		{
			// The same as Open, except failures use the enhanced-dialogue branch.
			return OpenBody(true, InterfaceEasySense.OpenChoice.LoggingProducts, InterfaceEasySense.OpenFinish.GenProtOpen);
		}

		/// <summary>
		/// Returns true only when the port opened and, for the listed models, both clock frames
		/// were sent.
		/// </summary>
		private bool OpenBody(bool bShowEnhancedDialogue, InterfaceEasySense.OpenChoice nOpenChoice, InterfaceEasySense.OpenFinish nQuitType)
		{
			// Reset on every open, so a count from an earlier connection never carries over.
			m_nNumLoggersConnectedAtLastOpen = 1;

			// Open the port.
			bool bRes;
			if(m_nPortType == InterfaceHandler.PortType.ComPort)
				bRes = OpenCOM(bShowEnhancedDialogue, nQuitType);
			else if(m_nPortType == InterfaceHandler.PortType.USBPort)
			{
				// USB devices are not opened through this path; only COM and the default Flash
				// route reach a handle.
				throw new Exception("This should not be called");
			}
			else
				bRes = OpenFlash(bShowEnhancedDialogue);
			if(bRes == true)
			{ 
			  // A few all models checks.

			  // Check calibration data present/absent status.
			  if(m_nModel == InterfaceEasySense.Model.Q3 ||
				 m_nModel == InterfaceEasySense.Model.Q5 ||
				 m_nModel == InterfaceEasySense.Model.QAdvanced ||
				 m_nModel == InterfaceEasySense.Model.Advanced ||
				 m_nModel == InterfaceEasySense.Model.Logger ||
				 m_nModel == InterfaceEasySense.Model.Professional ||
				 m_nModel == InterfaceEasySense.Model.QTimer ||
				 m_nModel == InterfaceEasySense.Model.Q3p ||
				 m_nModel == InterfaceEasySense.Model.Q5p ||
				 m_nModel == InterfaceEasySense.Model.VisionPC ||
				 m_nModel == InterfaceEasySense.Model.PrimaryLogger)
			  {
				// Get time/date.
				DateTime dt = new DateTime(0);
				// Read the time once, so the date frame and the time frame come from the same
				// instant even if midnight passes between sends.
				dt = System.DateTime.Now;
				m_buf[0] = (byte)('B');
				m_buf[1] = (byte)('F');
				// The date frame carries only the last two digits of the year, e.g. 2024 gives 24
				// before conversion.
				m_buf[2] = (byte)(ToBcd(dt.Year % 100));
				m_buf[3] = (byte)(ToBcd(dt.Month));
				m_buf[4] = (byte)(ToBcd(dt.Day));
				m_buf[5] = 0;		// Set BlackBox external trigger flag clean (not set = default).
				m_buf[6] = 0;		// Placeholder.
				m_buf[7] = 0;
				// The checksum is the byte sum of positions 0 to 6, kept modulo 256. If those
				// bytes add up to 300, m_buf[7] becomes 44.
				for(int i=0; i<7; i++)
					m_buf[7] = (byte)(m_buf[7] + m_buf[i]);
				// Serial sends the 8-byte frame and reads a 5-byte reply back into m_buf, so the
				// request bytes are overwritten.
				if(Serial(m_ahSerial[0], m_buf, 8, 5) == false)
					return(false);
				// The buffer holds the reply now, so the whole second frame must be rebuilt,
				// including a fresh checksum.
				m_buf[0] = (byte)('B');
				m_buf[1] = (byte)('G');
				m_buf[2] = (byte)(ToBcd(dt.Hour));
				m_buf[3] = (byte)(ToBcd(dt.Minute));
				m_buf[4] = (byte)(ToBcd(dt.Second));
				m_buf[5] = 0;		// Set BlackBox trigger mode 'not pressed'.
				m_buf[6] = 0;		// Placeholder.
				m_buf[7] = 0;
				for(int i=0; i<7; i++)
					m_buf[7] = (byte)(m_buf[7] + m_buf[i]);
				if(Serial(m_ahSerial[0], m_buf, 8, 5) == false)
					return(false);
			  }

			  // Set small values for PrimaryLogger buffers.
			  if(m_nModel == Model.PrimaryLogger)
			  {
				// Only these size fields change here. The arrays made in the constructor keep the
				// length they had at construction time.
				nBufSizeAnalogue = 24;
				nBufSizeTimingCounting = 10;
			  }
			  else
			  {
				nBufSizeAnalogue = 128;
				nBufSizeTimingCounting = 64;
			  }

			  return(true);
			}
			return(false);
		}

		private bool OpenCOM(bool bShowEnhancedDialogue, InterfaceEasySense.OpenFinish nQuitType)
		{
			bool bNewPort = true;
			bool bFound = false;
			_OpenRetry = 0;

			// Open serial port.
			JalreNex.Win32.DCB dcb = new JalreNex.Win32.DCB();
			// DCBlength must hold the structure size before GetCommState, or the call will not
			// fill the structure.
			dcb.DCBlength = Marshal.SizeOf(typeof(JalreNex.Win32.DCB));
			while(true)
			{
				bool bSkipCheck = false;
				// On the first pass the handle is created and configured. A later pass finds it
				// already open and runs the recovery branch instead.
				if(m_ahSerial == null)
				{
					m_ahSerial = new IntPtr [1];
					m_ahSerial[0] = JalreNex.Win32.CreateFile(m_strComPort, (uint)(JalreNex.Win32.GENERIC_READ | JalreNex.Win32.GENERIC_WRITE), 0, 0, JalreNex.Win32.OPEN_EXISTING, 0, 0);
					// Read the error straight after CreateFile, before any other call can
					// overwrite it.
					int nLastErr = Marshal.GetLastWin32Error();
					// A value of -1 is INVALID_HANDLE_VALUE, meaning the port could not be opened.
					if(m_ahSerial[0].ToInt32() == -1)
					{
						// Close sets m_ahSerial to null, so the next loop pass tries CreateFile
						// again.
						Close();
						// Allows up to five CreateFile attempts in all, 10 ms apart. The message
						// appears only after the fifth failure.
						if(++_OpenRetry < OPEN_PORT_RETRY_MAX) 
						{
							Thread.Sleep(10);
							continue;
						}
						else
						{
							if(bShowEnhancedDialogue == false)
							{
								JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E8_B"), JalreNex.MT.LU("IES_E8_H"), System.Windows.Forms.MessageBoxButtons.OK);
								JalreNex.Vision.lpReset();
							}
							else
							{
								JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E8_B"), JalreNex.MT.LU("IES_E8_H"), System.Windows.Forms.MessageBoxButtons.OK);
								JalreNex.Vision.lpReset();
							}
							return(false);
						}
					}

					JalreNex.Win32.COMMTIMEOUTS ct = new JalreNex.Win32.COMMTIMEOUTS();
					ct.ReadIntervalTimeout = 0;
					ct.ReadTotalTimeoutMultiplier = 0;
					// With interval and multiplier at zero, a read waits at most 100 ms in total,
					// whatever its length. A short reply shows up as fewer bytes, not as a hang.
					ct.ReadTotalTimeoutConstant = 100;
					ct.WriteTotalTimeoutMultiplier = 0;
					ct.WriteTotalTimeoutConstant = 100;
					JalreNex.Win32.SetCommTimeouts(m_ahSerial[0], ref ct);

					// Set device comms mode and parameters.
					JalreNex.Win32.GetCommState(m_ahSerial[0], ref dcb);
					// The link starts at 9600 baud, 8 data bits, no parity and two stop bits. The
					// speed rises to 38400 only after the device is identified.
					dcb.BaudRate = 9600;
					dcb.fBinary = 1;
					dcb.fParity = 0;
					dcb.fOutxCtsFlow = 0;
					dcb.fOutxDsrFlow = 0;
					dcb.fDtrControl = JalreNex.Win32.DTR_CONTROL_ENABLE;
					dcb.fDsrSensitivity = 0;
					dcb.fTXContinueOnXoff = 1;
					dcb.fOutX = 0;
					dcb.fInX = 0;
					dcb.fErrorChar = 0;
					dcb.fNull = 0;
					dcb.fRtsControl = JalreNex.Win32.RTS_CONTROL_ENABLE;
					dcb.fAbortOnError = 0;
					dcb.ByteSize = 8;
					dcb.Parity = 0;		// No parity.
					dcb.StopBits = JalreNex.Win32.TWOSTOPBITS;
					JalreNex.Win32.SetCommState(m_ahSerial[0], ref dcb);

					// Drops DTR for 10 ms and raises it again, giving the device a control-line
					// pulse before any traffic.
					JalreNex.Win32.EscapeCommFunction(m_ahSerial[0], JalreNex.Win32.CLRDTR);
					Thread.Sleep(10);
					JalreNex.Win32.EscapeCommFunction(m_ahSerial[0], JalreNex.Win32.SETDTR);

					// Clear buffers.
					JalreNex.Win32.PurgeComm(m_ahSerial[0], JalreNex.Win32.PURGE_RXCLEAR);
					// Discards anything left in either direction so the first reply is not mixed
					// with stale bytes.
					JalreNex.Win32.PurgeComm(m_ahSerial[0], JalreNex.Win32.PURGE_TXCLEAR);
					Thread.Sleep(10);
				}
				else
				{
					// Attempt recovery.
					JalreNex.Win32.EscapeCommFunction(m_ahSerial[0], JalreNex.Win32.CLRDTR);
					Thread.Sleep(10);
					JalreNex.Win32.EscapeCommFunction(m_ahSerial[0], JalreNex.Win32.SETDTR);
					// bNewPort is still true only when Open ran with a handle already open. On the
					// retry pass it is false, and the longer 400 ms settle is used.
					if(bNewPort == true) Thread.Sleep(10);
					else Thread.Sleep(400);

					// Clear buffers.
					JalreNex.Win32.PurgeComm(m_ahSerial[0], JalreNex.Win32.PURGE_RXCLEAR);
					JalreNex.Win32.PurgeComm(m_ahSerial[0], JalreNex.Win32.PURGE_TXCLEAR);

					// A1 - SV.
					m_buf[0] = (byte)('A');
					m_buf[1] = (byte)(((byte)'A'));
					m_buf[2] = 0;
					m_buf[3] = 0;
					m_buf[4] = 0;
					m_buf[5] = 0;
					m_buf[6] = 0;
					// 0x82 is the fixed checksum for this frame: 'A' (65) plus 'A' (65) is 130. If
					// bytes 1 to 6 change, this value must change too.
					m_buf[7] = 0x82;
					// A failed send sets bSkipCheck, so the second handshake below is not tried on
					// this pass.
					if(Serial(m_ahSerial[0], m_buf, 8, 5) == false)
						bSkipCheck = true;
					else if(m_buf[0] == 'S' && m_buf[1] == 'V')
					{
						bFound = true;
						break;
					}
					else
					{
						// Clean msgs from device.
						JalreNex.Win32.COMSTAT cs = new JalreNex.Win32.COMSTAT();
						uint dwErrors = 0;
						// Sends single zero bytes, up to ten times and 100 ms apart, until the
						// device has queued some output. That output is then read away and
						// ignored.
						for(int i=0; i<10; i++)
						{
							m_buf[0] = 0;
							Serial(m_ahSerial[0], m_buf, 1, 0);
							Thread.Sleep(100);
							JalreNex.Win32.ClearCommError(m_ahSerial[0], ref dwErrors, ref cs);
							if(cs.cbInQue != 0)
							{
								// A send count of 0 with a receive count of cbInQue only reads,
								// which empties the input queue.
								Serial(m_ahSerial[0], m_buf, 0, (int)cs.cbInQue);
								break;
							}
						}
					}
				}

				// After a port is created or the line is drained, the identify request is tried
				// once more on clean buffers.
				if(bSkipCheck == false)
				{
					JalreNex.Win32.PurgeComm(m_ahSerial[0], JalreNex.Win32.PURGE_RXCLEAR);
					JalreNex.Win32.PurgeComm(m_ahSerial[0], JalreNex.Win32.PURGE_TXCLEAR);
					// Bootloader opens stop here. The model and firmware are not read, and the
					// port stays at 9600.
					if(nQuitType == InterfaceEasySense.OpenFinish.MinimalOpen) 
						return true;

					// A1 - SV.
					m_buf[0] = (byte)('A');
					m_buf[1] = (byte)(((byte)'A'));
					m_buf[2] = 0;
					m_buf[3] = 0;
					m_buf[4] = 0;
					m_buf[5] = 0;
					m_buf[6] = 0;
					m_buf[7] = 0x82;
					if(Serial(m_ahSerial[0], m_buf, 8, 5) == true && m_buf[0] == 'S' && m_buf[1] == 'V')
					{
						bFound = true;
						break;
					}
				}

				// The loop runs at most two passes: the first with the short settle time, the
				// second with the longer one.
				if(bNewPort == false)
					break;

				// Retry once on the same port with a longer settle time.
				bNewPort = false;
			}

			// When no device replies, the error is shown and the port is closed without reading
			// a model.
			if(bFound == false)
			{
				if(bShowEnhancedDialogue == false)
				{
					JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E8_B"), JalreNex.MT.LU("IES_E8_H"), MessageBoxButtons.OK);
					JalreNex.Vision.lpReset();
				}
				else
				{
					JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E8_B"), JalreNex.MT.LU("IES_E8_H"), MessageBoxButtons.OK);
					JalreNex.Vision.lpReset();
				}
				Close();
				return(false);
			}

			// Establish comms.
			m_nModel = (InterfaceEasySense.Model)m_buf[2];
			m_nFirmwareVersion = m_buf[3];

			// Validate device and get information.
			if(Enum.IsDefined(typeof(InterfaceEasySense.Model), m_nModel) == false)
			{
				JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E4_B"), JalreNex.MT.LU("IES_E4_H"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
				return(false);
			}
			// The Interface model is left at 9600 baud; it never gets the AF command or the speed
			// change.
			if(m_nModel == InterfaceEasySense.Model.Interface) return(true);

			m_buf[0] = (byte)('A');
			m_buf[1] = (byte)(((byte)'F'));
			// The AF frame with argument 2 is sent before the host changes speed. Its checksum is
			// summed like the clock frames, 65 + 70 + 2 = 137.
			m_buf[2] = 2;
			m_buf[3] = 0;
			m_buf[4] = 0;
			m_buf[5] = 0;
			m_buf[6] = 0;
			m_buf[7] = 0;
			for(int i=0; i<7; i++)
				m_buf[7] = (byte)(m_buf[7] + m_buf[i]);
			if(Serial(m_ahSerial[0], m_buf, 8, 5) == false)
			{
				JalreNex.RTLHelp.RTLMessageBoxShow(JalreNex.MT.LU("IES_E8_B"), JalreNex.MT.LU("IES_E8_H"), MessageBoxButtons.OK);
				JalreNex.Vision.lpReset();
				Close();
				return(false);
			}

			// Leaves time for the command exchange to finish before the port is reconfigured.
			Thread.Sleep(100);

			// Switch speeds.
			JalreNex.Win32.GetCommState(m_ahSerial[0], ref dcb);
			dcb.BaudRate = 38400;
			JalreNex.Win32.SetCommState(m_ahSerial[0], ref dcb);
			// Drops any bytes received around the rate change, since they were framed at the old
			// speed.
			JalreNex.Win32.PurgeComm(m_ahSerial[0], JalreNex.Win32.PURGE_RXCLEAR);

			return(true);
		}

		/// <summary>
		/// Can be called more than once. The handle is released only while m_ahSerial is non-null.
		/// </summary>
		public override void Close()
		{
			// Close.
			if(m_ahSerial != null)
			{
				JalreNex.Win32.CloseHandle(m_ahSerial[0]);
			}
			m_ahSerial = null;
		}

		public override string GetTempFile()
		{
			return("");
		}

	        public override Capabilities GetCapabilities()
	        {
		    // Linker is a special case since it can be mixed.
		    if(m_ahSerial != null && m_ahSerial.Length>1)
			{
				// Linker.
				Capabilities caps_Link = new Capabilities(
					"EasySense_E1L",
					m_ahSerial.Length,						// # channels (analogue).
					false,									// Supports snapshot mode.
					false,									// Supports member stop.
					false,									// Supports start delay.
					true,									// Supports retrieve all (member and/or snapshot).
					true,									// Supports get time and date.
					false,									// Supports add m_comment to downloads.
					false,									// Supports programming logger from download dialogue.
					true,									// Supports timing details.
					20,										// Slowest reading period in mS.
					4001,									// Fastest reading period in mS.
					1);										// # channels (timing and counting).
				return caps_Link;
			}

		    // The model comes from the last successful identification. Before any open it holds
		    // the enum's default value.
		    switch(m_nModel)
		    {
				case InterfaceEasySense.Model.Interface:
					return m_caps_Interface;
				case InterfaceEasySense.Model.RealTime:
					return m_caps_RealTime;
				case InterfaceEasySense.Model.Logger:
					return m_caps_Logger;
				case InterfaceEasySense.Model.Advanced:
					return m_caps_Advanced;
				case InterfaceEasySense.Model.Fast:
					return m_caps_Fast;
				case InterfaceEasySense.Model.Professional:
					return m_caps_Professional;
				case InterfaceEasySense.Model.Flash:
					return m_caps_Flash;
				case InterfaceEasySense.Model.QAdvanced:
					return m_caps_QAdvanced;
				case InterfaceEasySense.Model.Q3:
					return m_caps_Q3;
				case InterfaceEasySense.Model.Q5:
					return m_caps_Q5;
				case InterfaceEasySense.Model.Link:
					return m_caps_Link;
				case InterfaceEasySense.Model.QTimer:
					return m_caps_QTimer;
				case InterfaceEasySense.Model.Q3p:
					return m_caps_Q3p;
				case InterfaceEasySense.Model.Q5p:
					return m_caps_Q5p;
				case InterfaceEasySense.Model.E1L:
					return m_caps_E1L;
				case InterfaceEasySense.Model.E3L:
					return m_caps_E3L;
				case InterfaceEasySense.Model.E4L:
					return m_caps_E4L;
				case InterfaceEasySense.Model.VisionCE:
					return m_caps_VisionCE;
				case InterfaceEasySense.Model.VisionPC:
					return m_caps_VisionPC;
				case InterfaceEasySense.Model.PrimaryLogger:
					return m_caps_PrimaryLogger;
				}
				// No match so use the Interface caps.
				return(m_caps_Interface);
		}

		public override int GetSpecialCaseTest(InterfaceBase.SpecialCaseTests nTest)
		{
			switch(nTest)
			{
				case SpecialCaseTests.Multiple1LinkAtLastOpen: 
				{
					// Returns 1 only for an E1L with more than one logger counted. OpenBody resets
					// the count to 1 at each open.
					if(m_nModel == InterfaceEasySense.Model.E1L && m_nNumLoggersConnectedAtLastOpen > 1)
						return(1);
					return(0);
				}
				// catch all cases.
				default: return(0);
			}
		}
	}
}
