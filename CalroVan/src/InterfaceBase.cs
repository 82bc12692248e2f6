using System;
using System.Threading;
using JalreNex;

namespace CalroVan
{
	/// <summary>
	/// Calibrate keeps its working values in instance fields, so two Calibrate calls on the same
	/// instance must not overlap.
	/// </summary>
	public abstract class InterfaceBase
	{
        /// <summary>
        /// Static, so one flag is shared by every interface instance.
        /// </summary>
        public static bool m_bDebugMode = false;
        /// <summary>
        /// Scratch values for Calibrate only. Each call resets them before use, so nothing carries
        /// over between calls.
        /// </summary>
        private float _IncValue = 0;
        private int _Total = 0;
        private int _LastTotal = 0;
        private float _Answer = 0;
        private bool _Found = false;
        private int _Index = 0;

        public struct Capabilities
		{
			public string strName;
			public int nNumChannels;
			public bool bHasTriggerOnEnter;
			public bool bHasTriggerOnTime;
			public bool bHasTriggerOnDigital;
			public bool bSupportsPreTrigger;
			public bool bSupportsSensorConfig;
			public bool bShowEasyLogWizard;
			public bool bSupportsRemote;
			public bool bDoesLogging;
			public int nMinIntersampleTimeForRealTimeInMs;
			public int nMaxNumSamples;
			public int nNumTimingChannels;
			/// <summary>
			/// True for a logger whose real-time readings come only as a stream (RealTimeStream*).
			/// The serial loggers answer each AS request, so the constructor sets it false.
			/// </summary>
			public bool bNeedsStreamingForRealTime;
			/// <summary>
			/// Arguments map to the fields in declaration order. bP4a is trigger-on-time and bP4b
			/// is trigger-on-digital.
			/// </summary>
			public Capabilities(string strP1, int nP2, bool bP3, bool bP4a, bool bP4b, bool bP5, bool bP6, 
				bool bP7, bool bP8, bool bP9, int nP10, int nP11, int nP12)
			{
				strName = strP1;
				nNumChannels = nP2;
				bHasTriggerOnEnter = bP3;
				bHasTriggerOnTime = bP4a;
				bHasTriggerOnDigital = bP4b;
				bSupportsPreTrigger = bP5;
				bSupportsSensorConfig = bP6;
				bShowEasyLogWizard = bP7;
				bSupportsRemote = bP8;
				bDoesLogging = bP9;
				nMinIntersampleTimeForRealTimeInMs = nP10;
				nMaxNumSamples = nP11;
				nNumTimingChannels = nP12;
				bNeedsStreamingForRealTime = false;
			}
		}

		public struct BasicRTI
		{
			public string strDuration;
			public TimeSpan tsDuration;
			public TimeSpan tsIntersample;
			public int nNumSamples;
			public int nMaxChannels;
			public BasicRTI(string strP1, TimeSpan tsP2, TimeSpan tsP3, int nP4, int nP5)
			{
				strDuration = strP1;
				tsDuration = tsP2;
				tsIntersample = tsP3;
				nNumSamples = nP4;
				nMaxChannels = nP5;
			}
		}
		public struct AdvancedII
		{
			public string strIntersample;
			public TimeSpan tsIntersample;
			public int nMaxChannels;
			public AdvancedII(string strP1, TimeSpan tsP2, int nP3)
			{
				strIntersample = strP1;
				tsIntersample = tsP2;
				nMaxChannels = nP3;
			}
		}

		public struct ScopeInfo
		{
			public TimeSpan tsIntersample;
			public int nMaxChannels;
			public ScopeInfo(TimeSpan tsP1, int nP2)
			{
				tsIntersample = tsP1;
				nMaxChannels = nP2;
			}
		}

		// Program Mode = Used to tell the interface what this program is doing - motion processors may need to know, for example
		public enum ProgramMode {NoControl, RealTime, Meters, Scope, Timing, EasyLog, SnapShot, RealTimeRemote, Busy, Pictogram,
			// The names the program's modes use for the same modes.
			Idle = NoControl, ProgramIdle = NoControl, IPM_OFF = NoControl, NotInUse = NoControl, ProgramModeNormal = NoControl,
			EasySenseViewing = NoControl, Pause = NoControl, Logging = RealTime, ProgramModeLogging = RealTime, IPM_METER = Meters,
			GraphicalRecording = Scope, ProgramModeEasyLog = EasyLog, SensorEasyLog = SnapShot, RemoteOperations = RealTimeRemote,
			ProgramPictogram = Pictogram};

		// RetrieveDataType = the type of data that is loaded in memory - its used to setup the correct screen layout when data is returned to the UI
		public enum RetrieveDataType {Continuous=0, Snapshot, Timing, Vision, Pictogram, Counting,
			// NoData: the interface holds the data in a file (GetTempFile) instead.
			NoData,
			RealTimeOrScopeMode = Continuous, Real_Time_Timebase = Continuous, Trigger_Timebase = Continuous,
			ScopeMode = Snapshot, FastMode = Snapshot, Pictograph = Pictogram};

		// RetrieveTimingMode = the mode for timing - allows radius or diameter etc.
		public enum RetrieveTimingMode
		{
			Raw_atA = 0,
			Raw_atAorB,
			Time_atA,
			Time_atAorB,
			Time_fromAtoB,
			Time_fromAtoA,
			Time_fromAtoEveryOtherA,
			Distance_PF,
			Distance_Pulley,
			Speed_AtA_SIC,
			Speed_atA_DIC,
			Speed_atA_PF,
			Speed_atA_Pulley,
			Speed_atAorB_SIC,
			Speed_atAorB_SIC_Three,
			Speed_fromAtoB,
			Accel_atA_DIC,
			Accel_atA_PF,
			Accel_atA_Pulley,
			Accel_fromAtoB_SIC,
			CountAtA,
			CountAtB,
			CountAandB,
			// The names the timing and pictogram modes use.
			TIMING_MODE_RAW_A = Raw_atA, TIMING_MODE_RAW_A_OR_B = Raw_atAorB, TIMING_MODE_TIME_A = Time_atA,
			TIMING_MODE_TIME_A_OR_B = Time_atAorB, TIMING_MODE_TIME_A_TO_B = Time_fromAtoB,
			TIMING_MODE_TIME_EDGE_A_TO_A = Time_fromAtoA, TIMING_MODE_TIME_EDGE_A_TO_A_DIV2 = Time_fromAtoEveryOtherA,
			TIMING_MODE_DISTANCE_A_PICKET_FENCE = Distance_PF, TIMING_MODE_DISTANCE_A_PULLY = Distance_Pulley,
			TIMING_MODE_SPEED_A_SINGLE_INTERVAL = Speed_AtA_SIC, TIMING_MODE_SPEED_A_DUAL_INTERVAL = Speed_atA_DIC,
			TIMING_MODE_SPEED_A_PICKET_FENCE = Speed_atA_PF, TIMING_MODE_SPEED_A_PULLY = Speed_atA_Pulley,
			TIMING_MODE_SPEED_A_OR_B_SINGLE_INTERVAL = Speed_atAorB_SIC,
			TIMING_MODE_SPEED_A_OR_B_AUTO_SINGLE_INTERVAL = Speed_atAorB_SIC_Three, TIMING_MODE_SPEED_A_TO_B_GAP = Speed_fromAtoB,
			TIMING_MODE_ACCEL_A_DUAL_INTERVAL = Accel_atA_DIC, TIMING_MODE_ACCEL_A_PICKET_FENCE = Accel_atA_PF,
			TIMING_MODE_ACCEL_A_PULLY = Accel_atA_Pulley, TIMING_MODE_ACCEL_A_TO_B_SINGLE_INTERVAL = Accel_fromAtoB_SIC,
			A = CountAtA, B = CountAtB, AB = CountAandB
		};
		public enum ScanCommsAction {None, Abort, Scan, AttemptCommsClose = Abort, BreakAllPatterns = Scan, OnlyBreakTheFirst = Scan};
		/// <summary>
		/// Calibration points are evenly spaced in calibrated units from fFirst to fLast. nCalData
		/// holds the ADC width of each step between consecutive points, so it needs at least
		/// nNumCalPoints-1 entries.
		/// </summary>
		public struct SensorCalInfo
		{
			// sensor ID
			public int nSensorID;
			/// <summary>
			/// Because NotSet is -1, SC00_NoSensor is 0 and each SCnn member has the value nn.
			/// Inserting a member shifts every later value.
			/// </summary>
			public SensorClass nSensorClass;
			public string strName;
			public string strUnits;
			public int nDps;
			public int nNumCalPoints;
			public float fFirst;
			public float fLast;
			public int nFirstADC;
			public int [] nCalData;
			public bool bIsNoSensor;
			public SensorType nSensorType;
			public int nSettleTime;
		}
		// Sensor Class
		public enum SensorClass { NotSet=-1, SC00_NoSensor, SC01_Temperature, SC02_Light, SC03_pH, SC04_Position_Displacement, SC05_Angle, SC06_Sound, SC07_Force, SC08_Rotation_Spin, SC09_Thermaflow, SC10_Heatloss, SC11_Conductivity, SC12_Humidity, SC13_Oxygen, SC14_Pressure, SC15_InfraRed, SC16_UltraViolet, SC17_Pendulum, SC18_Voltage, SC19_Current, SC20_Magnetism, SC21_Digital, SC22_Pulse, SC23_Count, SC24_Manual, SC25_Speed, SC26_UnusedA, SC27_Acceleration, SC28_UnusedB, SC29_Output, SC30_Time, SC31_Mass, SC32_Geiger, SC33_Sonic, SC34_Resistance, SC35_Heart,
			// Virtual: a calculated channel, not a sensor.
			Virtual,
			NULL = NotSet, Undefined = NotSet, Unknown = NotSet, InternalMath = Virtual, InterfaceBase_SensorClass_TempC = SC01_Temperature,
			ClassPushSwitch = SC21_Digital, ClassCounter = SC23_Count };
		public enum SensorType {None, Analogue, Digital, Serial };
		public enum SpecialCaseTests {Multiple1LinkAtLastOpen, TimingAttached, Dummy};
		public enum TimingRetrieveAction {NoDataAndWizard, DataAndWizard, DataNoWizard,
			// FAST takes the data without the wizard, SLOW shows the wizard with it.
			RETRIEVE_TIMING_ACTION_FAST = DataNoWizard, RETRIEVE_TIMING_ACTION_SLOW = DataAndWizard};
		public enum TriggerComparisonType {Higher, Lower, RisingEdge, FallingEdge,
			// Any_value is the comparison before a choice is made. The "After" and Max/Min names
			// first wait for the other side of the level, so they are the edges.
			Any_value = Higher, Above = Higher, GreaterOrEquals = Higher, HigherThanConstant = Higher, TriggerHigherThanValue = Higher,
			Below = Lower, LessOrEquals = Lower, LowerThanConstant = Lower, TriggerLowerThanValue = Lower,
			Through_Up = RisingEdge, TriggerAfterHigherThanValue = RisingEdge, HigherThanMax = RisingEdge,
			Through_Down = FallingEdge, TriggerAfterLowerThanValue = FallingEdge, LowerThanMin = FallingEdge};
		public enum TriggerDigitalChannelType {A, B, StateLow = A, DigitalAPressedOnly = A};
		public enum TriggerOnType {None, EnterPressed, Time, Analogue, Digital, Enter = EnterPressed,
			AnalogueAbove = Analogue, AnalogueChange = Analogue, OnAnalogueChannelValue = Analogue, TriggerOnAnalogue = Analogue,
			TriggerOnChannel = Analogue};
		public enum TriggerPrePositionType {N_0PC, N_25PC, N_50PC, N_75PC, N_100PC,
			N_0_Pc = N_0PC, N_25_Pc = N_25PC, N_50_Pc = N_50PC, N_75_Pc = N_75PC, N_100_Pc = N_100PC};
		/// <summary>
		/// Unit types of the USB loggers, compared with GetUnitType. Their codes lie in the gap
		/// of the Model numbering (15 to 18) that no serial logger answers with.
		/// </summary>
		public static class UnitSerialType
		{
			public const int Moster_2 = 15;
			public const int EasyLog_USB = 16;
		}
        //-------------------------------------------------------------------------------
		public InterfaceBase()
		{
		}

		public abstract bool Open();
		public abstract bool OpenInitial();
		public abstract void Close();

		//------------------------
		// CheckPicForData will query the MCU to find out what mode it's in then return true if the mode
		// is 'not normal' or invalid.  Used to check if data has just been received
		public abstract uint CheckPicForData();
		
		//------------------------
		public abstract int GetUnitType();

		//------------------------
		public abstract string GetTempFile();

		//------------------------
		public abstract Capabilities GetCapabilities();

		//------------------------
		public abstract void GetBasicRealTimeChoices(out BasicRTI [] aRti);
		public abstract void GetAdvancedRealTimeIntersamples(out AdvancedII [] aAii);
		public abstract void GetAdvancedDurations(out BasicRTI [] aRti);

		//------------------------
		public abstract void GetScopeIntersamples(out ScopeInfo[] aSi);

		/*-------------------------	
			Item: GetSpecialCaseTest

			Details:
			Called from the APP code to test for special cases that need special behaviour
			Presently there is only one situation that saves particular behaviour,
			where the link is opened but nothing happens with its logger list.

			Inputs: 
			nTest 	The test to perform

			Returns:
			>0	The special behaviour is required
			=0	The special behaviour is not required
		  -------------------------*/
		public abstract int GetSpecialCaseTest(SpecialCaseTests nTest);

		//------------------------
		public abstract bool IndicateProgramMode(ProgramMode pm);

		//------------------------
		/*-------------------------	
			Item: SetupRemote

			Details:
			This function sets up the interface in readiness for logging to 
			begin remotely.
			If the remote control is performed by way of a Dune Gold
			logger then the Dune Gold will be configured to set up its sensors
			and configure logging.
			If the remote control is performed by way of a PC program then 
			the PC program will configure itself to start logging.

			Inputs:
			nTriggerOn - the mode of triggering this item uses
			dtStart - the recorded time of the start of the log
			nTriggerComparison - the mode of analogue triggering
			nAnalogueTriggerChannel - the channel NO that the trigger compares to
			fAnalogueValue - the value the trigger compares at
			nDigitalTriggerChannel - the channel that digital triggering relates to
			nPreTriggerPos - the mode of pre-triggering
			tsInterval - the intersample time of the run number of samples captured
			nChannelsToLog - the channel selection to be logged
			nLogsToTake - the log number sequence (multiple links only)

			Returns TRUE if the operation completes without error.
		  -------------------------*/
		public abstract bool SetupRemote(TriggerOnType nTriggerOn, DateTime dtStart, 
			TriggerComparisonType nTriggerComparison, int nAnalogueTriggerChannel, 
			float fAnalogueValue, TriggerDigitalChannelType nDigitalTriggerChannel, 
			TriggerPrePositionType nPreTriggerPos, TimeSpan tsInterval, int nChannelsToLog, 
			int nLogsToTake);

		//-------------------------
		// Set up based on an intersample that is accurate to the ms level
		public abstract bool SetupFastScopeScan(TriggerOnType nTriggerOn, DateTime dtStart,
			TriggerComparisonType nTriggerComparison, int nAnalogueTriggerChannel,
			float fAnalogueValue, TriggerDigitalChannelType nDigitalTriggerChannel,
			TriggerPrePositionType nPreTriggerPos, TimeSpan tsInterval, int nChannelsToLog,
			int nLogsToTake, ScanCommsAction nScanCommsAction, AutoResetEvent areLogFinished);

		//-------------------------
		public abstract bool RetrieveDataSet_Open(out RetrieveDataType nRetrieveType);

		//------------------------
		public abstract bool RetrieveLastDataSetWithDelete_Open(out RetrieveDataType nRetrieveType);

		//-------------------------
		// This return option is only valid for analogue - timing and count (including maybe vision) have their own structures
		public abstract bool RetrieveDataSet_GetAnalogueInfo(out int nNumChannels, out int nNumSamples, out bool bPreTriggerExists, out int nPreTriggerSample, out TimeSpan tsInterval, out DateTime dtStartTime, out string strDescription);

		//------------------------
		public abstract bool RetrieveDataSet_GetAnalogueChannelInfo(int nChannel, out string strName, out string strUnits, out float fMin, out float fMax, out int nDps, out SensorClass nSensorClass, out int nSensorId);

		//------------------------
		public abstract bool RetrieveDataSet_GetAnalogueSamples(ref float[] fAnalogueData);

		//------------------------
		public abstract bool RetrieveDataSet_GetSnapshotTime(ref TimeSpan ts);

		//------------------------
		public abstract bool RetrieveDataSet_GetSnapshotComment(out string str);

		//------------------------
		public abstract bool RetrieveDataSet_GetTimingInfo(out int nNumSamples, out DateTime dtStartTime);

		//------------------------
		//		Data coming in is just time numbers (ticks) and the count data
		//		The start time is given in RetrieveDataSet_GetTimingInfo above
		public abstract bool RetrieveDataSet_GetTimingSample(ref double fTime, ref byte cData);
		//------------------------
		public abstract bool RetrieveDataSet_GetCountingSample(ref double fTime, ref byte cData);

		//-------------------------
		// Timing & Count both use this for initialisation purposes
		public abstract bool RetrieveDataSet_GetTimingHeader(out TimingRetrieveAction nDataAction, out RetrieveTimingMode rtm, out float fP1, out float fP2, out float fP3, out int nP4, out int nP5, out int nP6);

		//-------------------------
		public abstract bool RetrieveDataSet_Close();

		//------------------------
		public abstract bool FastAndScopeIsScanFinished(out bool bResult);

		//------------------------
		public abstract bool FastAndScopeAbortScan();

		//------------------------
		public abstract bool ReadAllChannels();

		//------------------------
		public abstract bool GetAnalogueChannelInfo(int nChannel, out string strName, out string strUnits, out float fMin, out float fMax, out int nDps, out SensorClass nSensorClass, out int nSensorID, out bool bIsNoSensor);

		//------------------------
		public abstract bool GetAnalogueCalibratedValue(int nChannel, out float fCalVal);

		//------------------------
		public abstract bool GetReverseCalibratedValue(int nChannel, float fCalVal, out int nRawADC);

		//------------------------
		public abstract int GetSettleTime(int nChannel);

		//------------------------
		public float Calibrate(int nRawValue, ref SensorCalInfo sci)
		{
			// Readings below the first calibration point clamp to fFirst.
			if (nRawValue < sci.nFirstADC)
				return sci.fFirst;
			// Calibrated units per step, which needs at least two calibration points. Example:
			// fFirst 0, fLast 100 and 5 points give 25 per step.
			_IncValue = (float)(sci.fLast-sci.fFirst)/(sci.nNumCalPoints-1);
			_Total = sci.nFirstADC;
			_Found = false;
			// Builds the running ADC total step by step and stops at the first step whose upper
			// bound reaches the reading. _LastTotal keeps that step's lower bound.
			for (_Index = 0; _Index < sci.nNumCalPoints-1; _Index++)
			{
				_LastTotal = _Total;
				_Total += sci.nCalData[_Index];
				if (nRawValue <= _Total)
				{
					_Found = true;
					break;
				}
			}
			// A reading beyond the last cumulative total clamps to fLast.
			if (_Found)
			{
				// Linear interpolation inside the found step. Example: nFirstADC 100, nCalData
				// {50, 100, ...}, fFirst 0, step 25. A raw value of 175 lands in step 1 (150 to
				// 250), giving 25*25/100 + 1*25 + 0 = 31.25.
				_Answer = ((nRawValue-_LastTotal)*_IncValue/(_Total-_LastTotal))+_Index*_IncValue+sci.fFirst;
			} else _Answer = sci.fLast;
			return _Answer;
		}

		//------------------------
		public abstract bool SensorRailsOff();

		//------------------------
		public abstract bool SensorRailsOn();

		//------------------------
		public abstract int GetChannelANo();
		public abstract int GetChannelBNo();

		//------------------------
		public abstract bool Timing_Start();

		//------------------------
		public abstract bool Timing_Stop();

		//------------------------
		public abstract bool Timing_ReadEdge(out bool bValue, out byte cData, out double fTime);

		//------------------------
		// UI ACCESS 
		//------------------------
		public abstract bool SensorIsConfigurable(int nSensor, out bool bConfigurable);

		//------------------------
		public abstract bool SensorIsInternal(int nSensor, out bool bInternalSensor);

		//------------------------
		public abstract bool SensorIsInternalEnabled(int nSensor, out bool bInternalEnabled);

		//------------------------
		public abstract bool SensorGetNumRanges(int nSensor, out int nNumRanges);

		//------------------------
		public abstract bool SensorGetCurrentRange(int nSensor, out int nCurrentRange);

		//------------------------
		public abstract bool SensorSetCurrentRange(int nSensor, int nNewRange);

		//------------------------
		public abstract bool SensorGetGeneralString(int nSensor, out string strGenStr);

		//------------------------
		// Get a range specific string
		public abstract bool SensorGetRangeString(int nSensor, int nIndex, out string strRangeStr);

		//------------------------
		public abstract bool StartRangeOverrideStrings(int nSensorID);

		//------------------------
		public abstract bool StopRangeOverrideStrings();

		//------------------------
		// Used to read sensor strings for debugging mode
		public abstract bool ReadSerialString(out string str);

		//------------------------
		// Get the type for a configurable sensor
		public abstract bool SensorGetUserCalibrationType(int nSensor, int nRange, out int nCalbrationType);

		//------------------------
		public abstract bool SensorGetFirmwareVersionNumber(int nSensor, out int nVersion);

		//------------------------
		// Get the model name and firmware version of a logger
		public abstract bool ReadLoggerString(out string strModel, out string strFirmware);


		//------------------------
		// Read calibration into memory
		public abstract bool SensorLoadCalTableToStorage(int nChannel, out int nHandle);

		//------------------------
		public abstract void SensorDeleteCalTableFromStorage(int nHandle);

		//------------------------
		public abstract bool SensorReadRawADC(int nChannel, out int nRawAdc);

		//------------------------
		//------------------------
		public abstract bool SensorGetDetailsOfStorage(int nHandle, out string strName, 
			out string strUnits, out float fMin, out float fMax, out int nDps, out SensorClass nSensorClass, 
			out int nSensorID, out bool bIsNoSensor, out int nFirstADC, out int [] anCalPoints);

		//------------------------
		public abstract bool SensorCalibrateAdcAgainstStorage(int nRawAdc, int nHandle, out float fResult);

		//------------------------
		public abstract bool SensorProgramEEPROM(int nSensor, int nAddress, byte cData);
		public abstract bool SensorReadEEPROM(int nSensor, int nAddress, out byte cData);

		//------------------------
		public abstract bool RAW_Serial(byte[] buf, int nWriteLen, int nReadLen);

		//------------------------
		// Network sharing: whether the logger is this interface's own (local) one, whether this
		// program controls it, and the port or share it is reached by.
		public abstract void GetLocalConnectState(out bool bIsLocal, out bool bControlling, out string strPort);

		//------------------------
		// The connection to a shared logger chosen on the network, or null for none.
		public abstract void GiveValidIp(System.Net.Sockets.TcpClient tcpLogger);

		//------------------------
		public abstract bool DisableWiFiDiscovery(bool bDisable);

		//------------------------
		// Streamed real-time readings: the latest sample of the stream into the raw readings that
		// GetAnalogueCalibratedValue calibrates.
		public abstract bool HidReadAllChannels(InterfaceEasySenseHidStream hidStream);

		//------------------------
		public abstract void RealTimeStreamStart(TimeSpan tsInterval);
		public abstract void RealTimeStreamStop();
		// afValues gets one calibrated value per channel of the next streamed sample; bNewData is
		// false when no sample has come since the last call.
		public abstract bool RealTimeStreamGetData(ref float[] afValues, ref bool bNewData);

		//------------------------
		public int ReverseCalibValue(float fCal, ref SensorCalInfo sci)
		{
			int nValue;
			// Position of fCal within the calibrated range, 0 at fFirst and 1 at fLast.
			float ratio = (fCal - sci.fFirst) / (sci.fLast - sci.fFirst);
			int nInRange;
			float fPercentBase;
			float fPercentTop;
			int nPercentBase;
			int nPercentTop;
			int i;
			
			// Values below fFirst map to the first ADC point. Values at or above fLast map to the
			// sum of all steps, which is the ADC of the last point.
			if (ratio < 0)
				return sci.nFirstADC;
			else if (ratio >= 1)
			{
				nValue = sci.nFirstADC;
				for (i = 0; i < sci.nNumCalPoints-1; i++)
					nValue += sci.nCalData[i];
				return nValue;
			}
			else
			{
				// Selects the step containing fCal by truncation. Since ratio is below 1, the
				// index is at most nNumCalPoints-2, so nCalData[nInRange] stays inside the step
				// table.
				nInRange = (int)(ratio * (sci.nNumCalPoints-1));
				nValue = sci.nFirstADC;
				for (i = 0; i < nInRange; i++)
					nValue += sci.nCalData[i];
				nPercentBase = nValue;
				nPercentTop = nPercentBase + sci.nCalData[nInRange];
				// Calibrated values at the lower and upper ends of the chosen step.
				fPercentBase = (nInRange * (sci.fLast - sci.fFirst) / (sci.nNumCalPoints-1)) + sci.fFirst;
				fPercentTop = ((nInRange + 1) * (sci.fLast - sci.fFirst) / (sci.nNumCalPoints-1)) + sci.fFirst;
				// Linear interpolation back to ADC, truncated toward zero. This is the inverse of
				// Calibrate. Example with the data above: 31.25 gives ratio 0.3125 and step 1, and
				// (31.25-25)*100/25 + 150 = 175.
				nValue = (int)(((fCal - fPercentBase) * (nPercentTop - nPercentBase) / (fPercentTop - fPercentBase)) + nPercentBase);
				return nValue;
			}
		}

		//------------------------
		public void GetNoSensorChannelInfo(out string strName, out string strUnits, out float fMin, out float fMax, out int nDps, out SensorClass nSensorClass)
		{
			// A channel with no sensor is reported as 0 to 100 % with one decimal place. The title
			// comes from the message table.
			strName = MT.LU("IG_NS_TITLE");
			strUnits = "%";
			fMin = 0.0F;
			fMax = 100.0F;
			nDps = 1;
			nSensorClass = SensorClass.SC00_NoSensor;
		}

		//------------------------
		protected int ToBcd(int x)
		{
			// Packs the tens digit into the high nibble and the units digit into the low nibble,
			// so 45 becomes 0x45 (69). Only 0 to 99 fit this way.
			return (x/10)*16+(x%10);
		}

		//------------------------
		protected int FromBcd(int bcd)
		{
			// Reads only the low byte, so higher bits are ignored. 0x45 gives 45.
			return ((bcd&0xF0)/16)*10  + (bcd&0x0F);
		}
	}
}
