/*
 * Holds the program's shared state as static fields of one struct: the current data set (channel
 * headers and readings in alChannelInfo, plus per-sample timestamps, comments and selection
 * flags), display settings, unit tables and buffers used by other modes. NewData sizes the
 * per-sample arrays and resets state, and AppendChannel then adds channels whose data buffers take
 * that capacity; CheckExistingBigEnough grows the shared arrays later. Time labels come from
 * ResetTimeFormat, which caches format strings that TimeString and InternalTimeString reuse, so
 * the text reflects the settings as they were at its last call. UseSelectionStack and
 * UseSelectionUnstack swap the data set for a packed copy of the selected samples and back. The
 * file also picks axis tick intervals, keeps per-channel name and range overrides with their
 * save-file lines, and fits a least-squares line.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Drawing;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	/// <summary>
	/// Summary description for DataStore.
	/// </summary>
	public struct DS
	{
		#region misc global variables
		public enum DataModeType			{Timestamp, Discrete, Continuous};
		public enum ProgramModeType			{Init, NoData, Workroom, Meters,  Timing, Graph_DisplayOnly, Graph_EasyLog, Graph_Timebase, Graph_Snapshot, Graph_Scope, Pictogram, Counting};
		public enum AnalysisModeType		{None, Values, Difference, Gradient, Interval, Area};
		public enum GraphAxisType			{Time, Reading, Sensor};
		public enum GraphLineType			{Line, Bar};
		public enum GraphGridType			{None, Coarse, Fine};
		/// <summary>
		/// Private display kinds chosen by ResetTimeFormat and read by InternalTimeString: Full is
		/// an optional day, hour and minute prefix plus seconds, the others a single number in
		/// seconds, milliseconds or microseconds.
		/// </summary>
		private enum TimeDisplayFormat		{Full, Secs, Ms, Us};
		public enum TimeFormat				{Elapsed_Formatted, Absolute, Elapsed_InSeconds, NotSet};

        public static DataModeType			nDataMode;
		/// <summary>
		/// Starts at Init; ResetTimeFormat reads it to force six second decimals in Timing mode.
		/// </summary>
		public static ProgramModeType		nProgMode = ProgramModeType.Init;
		public static bool					bDirty = false;

		/// <summary>
		/// Capacity of the per-sample arrays and of each new channel's data buffer, not the number
		/// of readings held; GetMaxChannelSize gives that.
		/// </summary>
		public static int					m_nMaxChannelSize;

		public static AnalysisModeType		nAnalysisMode;		// corresponds to rbAnalysisNone through rbAnalysisArea.
		public static int					nLastAnalysisSelection;
		public static int					nDifferenceIndex;	// the index against which we're performing
								// the difference in difference analysis mode.
		public static bool					bShowStatistics;

		public static DateTime				dtStartTime;
		public static string				strComment;
		public static ArrayList				alChannelInfo = new ArrayList();
		/// <summary>
		/// Per-sample times relative to dtStartTime; CalculateAutoBestFit reads them unless the
		/// data mode is Continuous, where sample i sits at i times tsInterval.
		/// </summary>
		public static TimeSpan[]			atsTimeStamps;
		public static TimeSpan				tsInterval;

		public static string[]				astrComments;
		/// <summary>
		/// Per-sample selection flags, read by UseSelectionStack and by CalculateAutoBestFit when
		/// it is asked to use the selection.
		/// </summary>
		public static bool[]				abSelections;

		public static int					nPreTriggerSample;	// the sample index that we made the pre-selection. -1 if none was made.
		public static bool					bPreTriggerExists;	// could perhaps tie in with nPreTriggerSample.


		public static GraphLineType			nGraphLine;
		public static int					nGraphLineThickness;
		public static int					nGraphCrossSize;
		public static GraphAxisType			nGraphAxis;
		public static GraphGridType			nGraphGrid;
		public static TimeFormat			nTimeFormat;
		public static int					nMaxDisplayReading;
		public static TimeSpan				tsMaxDisplayTime;

		public static int					nScopeTriggerChannel;
		public static float					fScopeTriggerLevel;
		public static bool					bScopeInRollMode;

		/// <summary>
		/// Number of preset entries the static constructor fills; the slots after it start black.
		/// </summary>
		const int							nMaxColours = 20;
		static Color[]						m_Colours;

		public static bool					bRunning = false;

		public static ArrayList				alPreFunctions = new ArrayList();
		public static int					nPreFunctionBase;

		public static bool					bShowDecimals = false;
		#endregion


		#region load-save
		public static string				strOpenFilename;
		public static string				strOpenDefaultFilename = "Untitled1.SSL";
		#endregion

		public static ArrayList				alBestFits = new ArrayList();
		/// <summary>
		/// OverrideData entries searched by channel number, with the first match used.
		/// </summary>
		public static ArrayList				alOverrides = new ArrayList();

		#region Meters Mode global variables

		/// <summary>
		/// Plain holder for one meter's name, position, channel and size flag; amseSave holds an
		/// array of them.
		/// </summary>
		public class MetersStackEntry
		{
			public string							m_strName;
			public int								m_nPosition;
			public int								m_nChannel;
			public bool								m_bFullSize;
			
			public MetersStackEntry(string strName, int nPosition, int nChannel, bool bFullSize)
			{
				m_strName = strName;
				m_nPosition = nPosition;
				m_nChannel = nChannel;
				m_bFullSize = bFullSize;
			}
		}

		/// <summary>
		/// Set by ResetTimeFormat to the number of second decimals it chose.
		/// </summary>
		public static int							nSecsNdpForArea;
		public static DateTime						dtMetersStartTime;
		public static ArrayList						alMetersChannelInfo = new ArrayList();
		public static TimeSpan						tsMetersInterval;
		public static Size							sizePrinterDpi;

		public static MetersStackEntry[]			amseSave;
		public static ArrayList						alMeterSaveOverrides;
		#endregion


		#region lcd global variables
		/// <summary>
		/// Allocated in the static constructor at 1024 rows by 8 columns.
		/// </summary>
		public static float[,]						afLogData;
		public static int							nLogIn;
		public static int							nLogOut;
		public static bool							bCommsErrorInLogThread;
		public static bool							bLoggingTriggered;
		public static float[,]						afTopData;
		public static int							nTopDataLastest;

		/// <summary>
		/// Allocated with eight entries in the static constructor.
		/// </summary>
		public static int[]							anChannelMap;
		public static int							nNumberInterfaceSensorsPossible;
		#endregion


		#region GraphMode selection stack
		/// <summary>
		/// Each entry is a UseSelectionInfo holding the data set that was live before a
		/// UseSelectionStack call; UseSelectionUnstack pops it back and NewData clears the stack.
		/// </summary>
		private static Stack m_stackUseSelections = new Stack();
		#endregion

		#region Units Stuff

		public static int nTimeIndex;
		public static int nTimeNDP;
		public static int nDistanceIndex;
		public static int nDistanceNDP;
		public static int nVelocityIndex;
		public static int nVelocityNDP;
		public static int nAccelerationIndex;
		public static int nAccelerationNDP;
		public static int nMomentumIndex;
		public static int nMomentumNDP;
		public static int nKEIndex;
		public static int nKENDP;

		public static string[]						strTimeUnit;
		public static float[]						fTimeConv;

		public static string[]						strDistanceUnit;
		public static float[]						fDistanceConv;

		public static string[]						strVelocityUnit;
		public static float[]						fVelocityConv;

		public static string[]						strAccelerationUnit;
		public static float[]						fAccelerationConv;
		
		public static string[]						strMomentumUnit;
		public static float[]						fMomentumConv;
		
		public static string[]						strKEUnit;
		public static float[]						fKEConv;

		// Entered-by-user length units:
		public static int							nSmallLengthEnteredIndex;
		public static int							nLargeLengthEnteredIndex;
		public static int							nMassEnteredIndex;

		public static string[]						astrSmallLengthEnteredUnit;
		public static float[]						afSmallLengthEnteredConv;

		public static string[]						astrLargeLengthEnteredUnit;
		public static float[]						afLargeLengthEnteredConv;
		
		public static string[]						astrMassEnteredUnit;
		public static float[]						afMassEnteredConv;


		#endregion

		#region Timing mode data & conversions
		public static float[,]						afTimingFullData;	// data

		#endregion

		#region time formatting state
		/// <summary>
		/// Cached by ResetTimeFormat: m_strBasicFormat serves the Secs, Ms and Us displays, while
		/// the two TimeSpan formats and m_nTimeNumParameters serve Full.
		/// </summary>
		private static TimeDisplayFormat			m_tdf;
		private static string						m_strBasicFormat;
		private static string						m_strTimeSpanFormatNoSecs;
		private static string						m_strTimeSpanFormatOnlySecs;
		private static string						m_strTimeUnit;
		private static int							m_nTimeNumParameters;
		#endregion

		/// <summary>
		/// Runs once before DS is first used. It fills 24 colour slots, the first nMaxColours from
		/// preset values and the rest black, and allocates the fixed-size log, top-data and
		/// channel-map buffers.
		/// </summary>
		static DS()
		{
			m_Colours = new Color[24];
			m_Colours[0] = Color.FromArgb(255, 0, 0);
			m_Colours[1] = Color.FromArgb(0, 0, 255);
			m_Colours[2] = Color.FromArgb(0, 232, 0);
			m_Colours[3] = Color.FromArgb(255, 0, 255);
			m_Colours[4] = Color.FromArgb(192, 192, 0);
			m_Colours[5] = Color.FromArgb(255, 128, 0);
			m_Colours[6] = Color.FromArgb(176, 98, 255);
			m_Colours[7] = Color.FromArgb(64, 0, 0);
			m_Colours[8] = Color.FromArgb(128, 128, 128);
			m_Colours[9] = Color.FromArgb(198, 255, 0);
			m_Colours[10] = Color.FromArgb(255, 128, 128);
			m_Colours[11] = Color.FromArgb(128, 0, 128);
			m_Colours[12] = Color.FromArgb(0, 128, 255);
			m_Colours[13] = Color.FromArgb(128, 64, 0);
			m_Colours[14] = Color.FromArgb(255, 255, 0);
			m_Colours[15] = Color.FromArgb(0, 0, 128);
			m_Colours[16] = Color.FromArgb(117, 117, 117);
			m_Colours[17] = Color.FromArgb(62, 123, 123);
			m_Colours[18] = Color.FromArgb(255, 196, 255);
			m_Colours[19] = Color.FromArgb(136, 224, 120);
			for (int i = nMaxColours; i < m_Colours.Length; i++)
				m_Colours[i] = Color.FromArgb(0, 0, 0);

			afLogData = new float[1024, 8];
			afTopData = new float[16, 8];
			anChannelMap = new int[8];
		}

		/// <summary>
		/// Starts an empty data set with room for nMaxChannelSize samples: per-sample arrays are
		/// reallocated, channels, best fits and the selection stack are cleared, and the filename
		/// returns to the default. Overrides, colours and nTimeFormat are left as they are.
		/// Channels added afterwards through AppendChannel get buffers of this size.
		/// </summary>
		public static void NewData(DataModeType ndm, int nMaxChannelSize)
		{
			m_nMaxChannelSize = nMaxChannelSize;

			nDataMode = ndm;

			astrComments = new string[nMaxChannelSize];
			abSelections = new bool[nMaxChannelSize];
			atsTimeStamps = new TimeSpan[nMaxChannelSize];
			strComment = null;

			dtStartTime = new DateTime();
			alChannelInfo.Clear();

			nPreTriggerSample = 0;
			bPreTriggerExists = false;
			tsInterval = new TimeSpan();

			// Set before ResetTimeFormat, which derives its decimals and layout from these two
			// values; with these defaults and an elapsed formatted setting, times show as seconds
			// with three decimals and no minute field.
			nMaxDisplayReading = 1000;
			tsMaxDisplayTime = new TimeSpan(0,0,0,30,0);
			ResetTimeFormat();

			nAnalysisMode = AnalysisModeType.None;
			bShowStatistics = false;
			
			m_stackUseSelections.Clear();

			bDirty = false;
			strOpenFilename = strOpenDefaultFilename;

			alBestFits.Clear();

		}
		/// <summary>
		/// Empties every channel by zeroing its reading count while keeping its name, units, range
		/// and buffer; the per-sample arrays keep their contents.
		/// </summary>
		public static void ClearDataButKeepHeaders()
		{
			for (int i = 0; i < alChannelInfo.Count; i++)
			{
				ChannelInfo ci = (ChannelInfo)alChannelInfo[i];
				ci.nDataSize = 0;
				// The changed entry is written back into the list so later reads see the new
				// count.
				alChannelInfo[i] = ci;
			}

		}
		/// <summary>
		/// Grows the shared per-sample arrays to nNewMax entries, copying existing contents, and
		/// returns the resulting capacity. With capacity 100, a request for 150 reallocates to 150
		/// and returns 150; a request for 80 changes nothing and returns 100. Channel data buffers
		/// are not resized here.
		/// </summary>
		public static int CheckExistingBigEnough(int nNewMax)
		{
			if (nNewMax > m_nMaxChannelSize)
			{
				string[] astrNew = new string[nNewMax];
				bool[] abNew = new bool[nNewMax];
				TimeSpan[] atsNew = new TimeSpan[nNewMax];

				System.Array.Copy(astrComments, 0, astrNew, 0, astrComments.Length);
				System.Array.Copy(abSelections, 0, abNew, 0, abSelections.Length);
				System.Array.Copy(atsTimeStamps, 0, atsNew, 0, atsTimeStamps.Length);

				astrComments = astrNew;
				abSelections = abNew;
				atsTimeStamps = atsNew;

				m_nMaxChannelSize = nNewMax;

				return nNewMax;
			}
			else
				return m_nMaxChannelSize;
		}
		#region Colour Management
		/// <summary>
		/// Growing the array first means any non-negative index is accepted; an index past the
		/// presets reads black until it is set.
		/// </summary>
		public static Color GetChannelColour(int nIndex)
		{
			CheckExpandColourArray(nIndex);

			return m_Colours[nIndex];
		}
		public static void SetChannelColour(int nIndex, Color col)
		{
			CheckExpandColourArray(nIndex);

			m_Colours[nIndex] = col;
		}
		/// <summary>
		/// Grows m_Colours to the next multiple of eight above nIndex, keeping old entries and
		/// filling new ones black. For nIndex 30: 30/8 = 3.75, plus 1 is 4.75, cast to 4, times 8
		/// gives 32 slots.
		/// </summary>
		static void CheckExpandColourArray(int nIndex)
		{
			if (nIndex >= m_Colours.Length)
			{
				int i;

				int nOld = m_Colours.Length;
				int nNew = (int) (((float)nIndex / 8)+1) * 8;		// this will extend the array by 8 chunks.

				Color[] col2 = m_Colours;
	
				m_Colours = new Color[nNew];
				for (i = 0; i < nOld; i++)
					m_Colours[i] = col2[i];
				for (i = nOld; i < nNew; i++)
					m_Colours[i] = Color.FromArgb(0, 0, 0);
			}
		}
		#endregion
		/// <summary>
		/// Returns the largest reading count over all channels, or 0 with no channels; this is the
		/// number of samples in use, unlike the capacity m_nMaxChannelSize.
		/// </summary>
		public static int GetMaxChannelSize()
		{
			int nMax = 0;

			for (int i = 0; i < alChannelInfo.Count; i++)
			{
				nMax = Math.Max(nMax, ((ChannelInfo)alChannelInfo[i]).nDataSize);
			}

			return nMax;
		}
		public static int NumChannels
		{
			get
			{
				return alChannelInfo.Count;
			}
		}
		/// <summary>
		/// The channel getters index alChannelInfo directly, so a channel number outside 0 to
		/// NumChannels-1 throws from the ArrayList indexer.
		/// </summary>
		public static string GetChannelName(int nChannel)
		{
			ChannelInfo ci = (ChannelInfo)alChannelInfo[nChannel];
			return ci.strName;
		}
		public static string GetChannelUnit(int nChannel)
		{
			ChannelInfo ci = (ChannelInfo)alChannelInfo[nChannel];
			return ci.strUnits;
		}
		public static float GetChannelMin(int nChannel)
		{
			ChannelInfo ci = (ChannelInfo)alChannelInfo[nChannel];
			return ci.fMin;
		}
		public static float GetChannelMax(int nChannel)
		{
			ChannelInfo ci = (ChannelInfo)alChannelInfo[nChannel];
			return ci.fMax;
		}
		public static int GetChannelDecimals(int nChannel)
		{
			ChannelInfo ci = (ChannelInfo)alChannelInfo[nChannel];
			return ci.nDps;
		}
		public static float GetChannelData(int nChannel, int nIndex)
		{
			ChannelInfo ci = (ChannelInfo)alChannelInfo[nChannel];
			return ci.fData[nIndex];
		}
		/// <summary>
		/// Rounds to the channel's decimal places by scaling with 10 to the power nDps, adding 0.5
		/// and truncating through the int cast. With 2.346 and two places: 234.6 + 0.5 = 235.1,
		/// truncated to 235, divided back to 2.35. With nDps of 0 or less the scale stays 1.
		/// </summary>
		public static float GetChannelDataRounded(int nChannel, int nIndex)
		{
			ChannelInfo ci = (ChannelInfo)alChannelInfo[nChannel];
			float f = ci.fData[nIndex];
			int nDps = ci.nDps;

			float fMul10 = 1;
			while (nDps > 0)
			{
				fMul10 *= 10;
				nDps--;
			}
		
			f *= fMul10;
			f += 0.5F;
			f = (int)f;
			f /= fMul10;
		
			return f;
		}

		/// <summary>
		/// Adds a channel whose default name, minimum and maximum equal the given ones.
		/// </summary>
		public static void AppendChannel(string strName, string strUnits, float fMin, float fMax, int nDps, CalroVan.InterfaceBase.SensorClass nSensorClass)
		{
			AppendChannelFull(strName, strName, strUnits, fMin, fMax, fMin, fMax, nDps, nSensorClass);
		}

		/// <summary>
		/// Appends a new, empty channel whose data buffer has the current m_nMaxChannelSize
		/// capacity, so that capacity must be set first. Smoothing, hidden data and gradient start
		/// cleared, and bUpdating starts set.
		/// </summary>
		public static void AppendChannelFull(string strName, string strDefaultName, string strUnits, float fMin, float fMax, float fDefaultMin, float fDefaultMax, int nDps, CalroVan.InterfaceBase.SensorClass nSensorClass)
		{
			ChannelInfo ci = new ChannelInfo();
			ci.strName = strName;
			ci.strDefaultName = strDefaultName;
			ci.strUnits = strUnits;
			ci.fMin = fMin;
			ci.fMax = fMax;
			ci.fDefaultMin = fDefaultMin;
			ci.fDefaultMax = fDefaultMax;
			ci.nDps = nDps;
			ci.nSensorClass = nSensorClass;
			ci.fData = new float[m_nMaxChannelSize];
			ci.nDataSize = 0;
			ci.bUpdating = true;
			ci.nSmooth = 0;
			ci.fHiddenData = null;
			ci.fGradient = 0;
			alChannelInfo.Add(ci);
		}
		public static TimeSpan GetTimeStamp(int nIndex)
		{
			return atsTimeStamps[nIndex];
		}
		/// <summary>
		/// Reads the number after a case-insensitive INTCHAN prefix, so INTCHAN3 gives 3 and
		/// intchan12 gives 12. Strings shorter than eight characters, another prefix, a null
		/// argument or a number that does not parse all give 0, the same as INTCHAN0.
		/// </summary>
		public static int GetINTCHAN(string strOriginal)
		{
			try
			{
				if (strOriginal.Length < 8)
					return 0;

				if (strOriginal.Substring(0,7).ToUpper() != "INTCHAN")
					return 0;

				string str = strOriginal.Substring(7);

				return int.Parse(str, CultureInfo.InvariantCulture);
			}
			catch
			{
				return 0;
			}
		}
		/// <summary>
		/// Formats a value with nNDP decimals when bShowDecimals is set, otherwise with none. The
		/// first Format builds a pattern such as {0:f2}, passing the braces as arguments; the
		/// second applies it in the current culture, so 3.14159 with two decimals reads 3.14.
		/// </summary>
		public static string fToS(float fInput, int nNDP)
		{
			string	strFormat;
			int		nDecimals;

			if (bShowDecimals)
				nDecimals = nNDP;
			else
				nDecimals = 0;

			strFormat = string.Format(CultureInfo.InvariantCulture,"{0}0:f{1:d}{2}",'{',nDecimals,'}');

			return string.Format(strFormat, fInput);
		}
		/// <summary>
		/// Rounds half away from zero: 2.5 gives 3 and -2.5 gives -3, where a plain cast would
		/// truncate both toward zero.
		/// </summary>
		public static int ToInt(float fNum)
		{
			if (fNum >= 0)
				return (int) (fNum + 0.5F);
			else
				return (int) (fNum - 0.5F);
		}
		/// <summary>
		/// Recomputes the cached time format from nProgMode, nTimeFormat, tsMaxDisplayTime and
		/// nMaxDisplayReading, and sets nSecsNdpForArea. Second decimals depend on the time per
		/// reading, the day, hour and minute prefix on the whole display span, and the display kind
		/// on nTimeFormat and then on the span.
		/// </summary>
		public static void ResetTimeFormat()
		{
			int nSecNdp;
			bool bDays, bHours, bMins;

			if (nProgMode == DS.ProgramModeType.Timing)
			{
				nSecNdp = 6;
			}
			else
			{
				// Time per reading decides the decimals: at least 1 s gives 0, at least 1 ms gives
				// 3, smaller gives 6. A 30 s span over 1000 readings is 0.03 s per reading, so 3.
				double dTimeInterval = tsMaxDisplayTime.TotalSeconds / nMaxDisplayReading;

				if (dTimeInterval >= 1.0)
					nSecNdp = 0;
				else if (dTimeInterval * 1000 >= 1.0)
					nSecNdp = 3;
				else
					nSecNdp = 6;
			}

			nSecsNdpForArea = nSecNdp;

			// Each larger field shown implies the smaller ones, so a two-hour span shows hours and
			// minutes but not days.
			if (tsMaxDisplayTime.TotalDays >= 1)
			{
				bDays = true;
				bHours = true;
				bMins = true;
			}
			else if (tsMaxDisplayTime.TotalHours >= 1)
			{
				bDays = false;
				bHours= true;
				bMins = true;
			}
			else if (tsMaxDisplayTime.TotalMinutes >= 1)
			{
				bDays = false;
				bHours = false;
				bMins = true;
			}
			else
			{
				bDays = false;
				bHours = false;
				bMins = false;
			}

			if (nTimeFormat == TimeFormat.Absolute)
			{
				// Absolute times are clock times of day, so hours and minutes are shown whatever
				// the span.
				m_tdf = TimeDisplayFormat.Full;
				bHours = true;
				bMins = true;
				m_strTimeUnit = MT.LU("MISC_S3");
			}
			else if (nTimeFormat == TimeFormat.Elapsed_InSeconds)
			{
				m_tdf = TimeDisplayFormat.Secs;
				m_strBasicFormat = string.Format(CultureInfo.InvariantCulture, "{0}0:f{1:d}{2}",'{',nSecNdp,'}');
				m_strTimeUnit = MT.LU("MISC_S4");
			}
			else if (tsMaxDisplayTime.TotalSeconds >= 10)
			{
				m_tdf = TimeDisplayFormat.Full;
		
				m_strTimeUnit = MT.LU("MISC_S5");
			}
			else if (tsMaxDisplayTime.TotalMilliseconds >= 10)
			{
				m_tdf = TimeDisplayFormat.Ms;
				// The unit is a thousand times finer, so three fewer decimals keep the same
				// resolution: a 5 s span over 1000 readings is 5 ms per reading, giving 3 second
				// decimals and so 0 millisecond decimals.
				if (nSecNdp == 3 || nSecNdp == 6)
					nSecNdp -= 3;

				m_strBasicFormat = string.Format(CultureInfo.InvariantCulture, "{0}0:f{1:d}{2}",'{',nSecNdp,'}');
		
				m_strTimeUnit = MT.LU("MISC_S6");
			}
			else
			{
				m_tdf = TimeDisplayFormat.Us;
				m_strBasicFormat = string.Format(CultureInfo.InvariantCulture, "{0}0:f{1:d}{2}",'{',0,'}');
		
				m_strTimeUnit = MT.LU("MISC_S7");
			}

			// Builds the optional day, hour and minute pattern with numbered placeholders,
			// counting them in m_nTimeNumParameters so InternalTimeString passes the same number
			// of values. With hours and minutes this gives {0:d2}:{1:d2}: and a unit suffix of
			// (hh:mm:ss).
			if (m_tdf == TimeDisplayFormat.Full)
			{
				m_strTimeUnit += " (";

				m_strTimeSpanFormatNoSecs = "";
				m_strTimeSpanFormatOnlySecs = "";
				m_nTimeNumParameters = 0;
				if (bDays)
				{
					m_strTimeSpanFormatNoSecs += string.Format(CultureInfo.InvariantCulture, "{0}{1}:d{2}.",'{',m_nTimeNumParameters++,'}');
					m_strTimeUnit += "d.";
				}

				if (bHours)
				{
					m_strTimeSpanFormatNoSecs += string.Format(CultureInfo.InvariantCulture, "{0}{1}:d2{2}:",'{',m_nTimeNumParameters++,'}');
					m_strTimeUnit += "hh:";
				}

				if (bMins)
				{
					m_strTimeSpanFormatNoSecs += string.Format(CultureInfo.InvariantCulture, "{0}{1}:d2{2}:",'{',m_nTimeNumParameters++,'}');
					m_strTimeUnit += "mm:";
				}

				// Seconds carry the decimals chosen above; InternalTimeString adds the leading
				// zero.
				m_strTimeSpanFormatOnlySecs = string.Format(CultureInfo.InvariantCulture, "{0}0:f{1}{2}",'{',nSecNdp,'}');
				m_strTimeUnit += "ss)";
			}
		}
		/// <summary>
		/// Heading for the first table column: the cached time unit text for Time and Sensor axes,
		/// and a separate label for the Reading axis.
		/// </summary>
		public static string GetCol0Text()
		{
			if (nGraphAxis == GraphAxisType.Time || nGraphAxis == GraphAxisType.Sensor)
				return m_strTimeUnit;
			else
				return MT.LU("MISC_S2");
		}
		/// <summary>
		/// In Absolute mode the start time of day is added so the text is a clock time; other modes
		/// show the span as given.
		/// </summary>
		public static string TimeString(TimeSpan ts)
		{
			if (nTimeFormat == TimeFormat.Absolute)
				ts += dtStartTime.TimeOfDay;

			return InternalTimeString(ts);
		}
		/// <summary>
		/// Formats without adding the start time, so even in Absolute mode it shows the span
		/// itself.
		/// </summary>
		public static string TimeStringRelative(TimeSpan ts)
		{
			return InternalTimeString(ts);
		}
		/// <summary>
		/// Turns a span into text using the formats cached by ResetTimeFormat for the current
		/// display kind.
		/// </summary>
		private static string InternalTimeString(TimeSpan ts)
		{
			string str = "";

			switch (m_tdf)
			{
				case TimeDisplayFormat.Full:
					switch (m_nTimeNumParameters)
					{
						case 3: str = string.Format(m_strTimeSpanFormatNoSecs, ts.Days, ts.Hours, ts.Minutes); break;
						case 2: str = string.Format(m_strTimeSpanFormatNoSecs, ts.Hours, ts.Minutes); break;
						case 1: str = string.Format(m_strTimeSpanFormatNoSecs, ts.Minutes); break;
					}

					// Seconds within the current minute, with fraction: ticks are 100 ns, so the
					// remainder by TicksPerMinute divided by 10,000,000 gives seconds. A span of 1
					// h 2 min 5.25 s with hours, minutes and three decimals becomes 01:02: plus 0
					// plus 5.250, that is 01:02:05.250.
					double dSecs = (ts.Ticks % TimeSpan.TicksPerMinute) / 10000000.0;

					string str3;
					// Pads to two integer digits, since the f format sets no width.
					if (dSecs < 10)
						str3 = "0";
					else
						str3 = "";
					str3 += string.Format(m_strTimeSpanFormatOnlySecs, dSecs);

					str += str3;
					break;

				case TimeDisplayFormat.Secs:
					str = string.Format(m_strBasicFormat, ts.TotalSeconds);
					break;

				case TimeDisplayFormat.Ms:
					// Milliseconds and microseconds are scaled from TotalSeconds so fractions
					// survive; 0.0123 s reads 12 in Ms with no decimals.
					str = string.Format(m_strBasicFormat, ts.TotalSeconds*1000);
					break;

				case TimeDisplayFormat.Us:
					str = string.Format(m_strBasicFormat, ts.TotalSeconds*1000000);
					break;
			}

			return str;
		}
		/// <summary>
		/// Snapshot of the live data set's references, kept on m_stackUseSelections.
		/// </summary>
		private class UseSelectionInfo
		{
			public ArrayList			Saved_alChannelInfo;
			public TimeSpan[]			Saved_atsTimeStamps;
			public string[] 			Saved_astrComments;
			public bool[]				Saved_abSelections;
			public float[,]				Saved_afTimingFullData;
		}
		/// <summary>
		/// Replaces the live data set with one holding only the selected samples, packed from index
		/// 0 in their original order, and pushes the previous set so UseSelectionUnstack can
		/// restore it. Selected samples at 2, 5 and 7 land at 0, 1 and 2, each still marked
		/// selected.
		/// </summary>
		public static void UseSelectionStack()
		{
			// Taken before the channel list is swapped, since afterwards the rebuilt channels are
			// all empty.
			int nSize = GetMaxChannelSize();

			// The way we are using time is not the same now as it will be when we come back.
			// so strategy:  We clone the whole structure 
			// then we remove non selected items from the end of the arrays
			// then we save the origional data away on a stack.
			// data will be made smaller as suits selections, but will keep its storage buffers.

			UseSelectionInfo usi = new UseSelectionInfo();
			// Only references are saved; fresh arrays are allocated below, so the saved set stays
			// intact while the new one is filled.
			usi.Saved_alChannelInfo = alChannelInfo;
			usi.Saved_atsTimeStamps = atsTimeStamps;
			usi.Saved_astrComments = astrComments;
			usi.Saved_abSelections = abSelections;
			usi.Saved_afTimingFullData = afTimingFullData;
			
			m_stackUseSelections.Push(usi);

			astrComments = new string[m_nMaxChannelSize];
			abSelections = new bool[m_nMaxChannelSize];
			atsTimeStamps = new TimeSpan[m_nMaxChannelSize];
			
			if (usi.Saved_afTimingFullData == null)
				afTimingFullData = null;
			else
				afTimingFullData = new float[m_nMaxChannelSize,usi.Saved_afTimingFullData.GetLength(1)];

			// alChannelInfo must point to the new list before AppendChannelFull runs, because that
			// method adds to whatever list alChannelInfo holds. Each channel is rebuilt from its
			// header with an empty buffer of m_nMaxChannelSize, so smoothing and hidden data start
			// cleared.
			alChannelInfo = new ArrayList();
			alChannelInfo.Clear();

			int i;
			ChannelInfo ci;
			for (i = 0; i < usi.Saved_alChannelInfo.Count; i++)
			{
				ci = (ChannelInfo)usi.Saved_alChannelInfo[i];
				AppendChannelFull(ci.strName, ci.strDefaultName, ci.strUnits, ci.fMin, ci.fMax, ci.fDefaultMin, ci.fDefaultMax, ci.nDps, ci.nSensorClass);
			}
			// With no readings the pushed snapshot and the empty channels remain, so a later
			// unstack still restores the original.
			if (nSize == 0)
				return;

			int nActual = 0;
			for (int nPrev = 0; nPrev < nSize; nPrev++)
			{
				if (usi.Saved_abSelections[nPrev])
				{
					abSelections[nActual] = usi.Saved_abSelections[nPrev];
					astrComments[nActual] = usi.Saved_astrComments[nPrev];
					atsTimeStamps[nActual] = usi.Saved_atsTimeStamps[nPrev];

					if (afTimingFullData != null)
					{
						for (int j = 0; j < afTimingFullData.GetLength(1); j++)
							afTimingFullData[nActual,j] = usi.Saved_afTimingFullData[nPrev,j];
					}

					for (i = 0; i < usi.Saved_alChannelInfo.Count; i++)
					{
						ChannelInfo ciOld = (ChannelInfo)usi.Saved_alChannelInfo[i];
						// A channel shorter than nPrev gets no value for this sample, so its count
						// can end lower than other channels': a channel of 6 readings with
						// selections at 2, 5 and 7 ends with 2.
						if (nPrev < ciOld.nDataSize)
						{
							ChannelInfo ciNew = (ChannelInfo)alChannelInfo[i];

							ciNew.fData[nActual] = ciOld.fData[nPrev];
							ciNew.nDataSize++;
							alChannelInfo[i] = ciNew;
						}
					}
					nActual++;
				}
			}
		}
		public static bool UseSelectionAvailable
		{
			get
			{
				return !(m_stackUseSelections.Count == 0);
			}
		}
		/// <summary>
		/// Restores the newest snapshot, dropping the reduced set and any edits made to it; with an
		/// empty stack it does nothing. Nested calls unwind one level each.
		/// </summary>
		public static void UseSelectionUnstack()
		{
			if (m_stackUseSelections.Count == 0)
				return;

			UseSelectionInfo usi = (UseSelectionInfo)m_stackUseSelections.Pop();

			// The way we are using time is not the same now as it will be when we claim back, so delete everything we have already, and claim back the origionals.

			alChannelInfo = usi.Saved_alChannelInfo;
			atsTimeStamps = usi.Saved_atsTimeStamps;
			astrComments = usi.Saved_astrComments;
			abSelections = usi.Saved_abSelections;
			afTimingFullData = usi.Saved_afTimingFullData;

		}
		/// <summary>
		/// Widens fMin and fMax outward to multiples of the tick interval GetInterval picks for
		/// their range, then checks whether the new range asks for another interval, stopping after
		/// at most two adjustments. A zero range leaves both unchanged. For 0.3 to 9.7 the range
		/// 9.4 gives interval 1; fMax becomes (int)10.7 = 10 and fMin (int)-0.7 = 0, and the range
		/// 10 still gives 1, so the result is 0 to 10.
		/// </summary>
		public static void ApplySensibleMinMax(ref float fMin, ref float fMax)
		{
			int nMe = 0;
			float fInterval = 0;
			int nMinNdp;
			float fLastInterval;
			float fRange;
			do
			{
				fInterval = 0;
				fRange = fMax-fMin;
				if (fRange != 0)
				{
					GetInterval(fRange, out fInterval, out nMinNdp);
					// The small tolerance keeps values already on a multiple, apart from float
					// error, from being moved.
					if (fMax % fInterval > 0.00001)
					{
						fMax = (int) ((fMax + fInterval)/fInterval) * fInterval;
					}
					if (Math.Abs(fMin % fInterval) > 0.00001)
					{
						fMin = (int) ((fMin - fInterval)/fInterval) * fInterval;
					}
				}
				else
					return;

				nMe++;
				if (nMe == 2)
					// bah ... just give up,
					return;

				fLastInterval = fInterval;
				fRange = fMax-fMin;
				GetInterval(fRange, out fInterval, out nMinNdp);
			}
			while (fInterval != fLastInterval);
		}
		/// <summary>
		/// Picks a tick step for a range from a fixed 1, 2, 5 ladder, plus the decimal places that
		/// step needs. Each step serves ranges up to ten times itself, except steps 1 through 500,
		/// which reach thirteen times, so a range of 12 still uses step 1. A range of 9.4 gives 1
		/// with 0 decimals and 0.15 gives 0.02 with 2; ranges over 50,000,000 give 10,000,000, and
		/// anything up to 0.01, zero or negative included, gives 0.001.
		/// </summary>
		public static void GetInterval(float fRange, out float fInterval, out int nMinNdp)
		{
			if (fRange <= 0.01)
			{
				fInterval = 0.001F;
				nMinNdp = 3;
				return;
			}
			if (fRange <= 0.02)
			{
				fInterval = 0.002F;
				nMinNdp = 3;
				return;
			}
			if (fRange <= 0.05)
			{
				fInterval = 0.005F;
				nMinNdp = 3;
				return;
			}
			if (fRange <= 0.1)
			{
				fInterval = 0.01F;
				nMinNdp = 2;
				return;
			}
			if (fRange <= 0.2)
			{
				fInterval = 0.02F;
				nMinNdp = 2;
				return;
			}
			if (fRange <= 0.5)
			{
				fInterval = 0.05F;
				nMinNdp = 2;
				return;
			}
			if (fRange <= 1)
			{
				fInterval = 0.1F;
				nMinNdp = 1;
				return;
			}
			if (fRange <= 2)
			{
				fInterval = 0.2F;
				nMinNdp = 1;
				return;
			}
			if (fRange <= 5)
			{
				fInterval = 0.5F;
				nMinNdp = 1;
				return;
			}
			if (fRange <= 13)
			{
				fInterval = 1;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 26)
			{
				fInterval = 2;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 65)
			{
				fInterval = 5;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 130)
			{
				fInterval = 10;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 260)
			{
				fInterval = 20;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 650)
			{
				fInterval = 50;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 1300)
			{
				fInterval = 100;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 2600)
			{
				fInterval = 200;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 6500)
			{
				fInterval = 500;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 10000)
			{
				fInterval = 1000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 20000)
			{
				fInterval = 2000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 50000)
			{
				fInterval = 5000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 100000)
			{
				fInterval = 10000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 200000)
			{
				fInterval = 20000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 500000)
			{
				fInterval = 50000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 1000000)
			{
				fInterval = 100000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 2000000)
			{
				fInterval = 200000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 5000000)
			{
				fInterval = 500000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 10000000)
			{
				fInterval = 1000000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 20000000)
			{
				fInterval = 2000000;
				nMinNdp = 0;
				return;
			}
			if (fRange <= 50000000)
			{
				fInterval = 5000000;
				nMinNdp = 0;
				return;
			}

			fInterval = 10000000;
			nMinNdp = 0;
		}
		#region Overrides:
		/// <summary>
		/// Per-channel replacement of a name and display range; a null name or NaN limit means that
		/// part is not overridden, and the constructor starts with nothing overridden.
		/// </summary>
		public struct OverrideData
		{
			public int							nChannel;
			public string						strName;
			public float						fMin;
			public float						fMax;
		
			public OverrideData(int nChan)
			{
				nChannel = nChan;
				strName = null;
				fMin = float.NaN;
				fMax = float.NaN;
			}
		}
		public static void Override_Clear()
		{
			alOverrides.Clear();
		}
		/// <summary>
		/// Finds or first creates the entry and then removes it, so a channel with no entry ends as
		/// it began.
		/// </summary>
		public static void Override_Clear(int nChan)
		{
			int nIndex = Override_FindOrMakeChannel(nChan);
			alOverrides.RemoveAt(nIndex);
		}
		/// <summary>
		/// OverrideData is a struct, so the set methods change a copy and store it back at the same
		/// index; without the store the change would be lost.
		/// </summary>
		public static void Override_SetString(int nChan, string strNew)
		{
			int nIndex = Override_FindOrMakeChannel(nChan);
			OverrideData od = (OverrideData)alOverrides[nIndex];
			od.strName = strNew;
			alOverrides[nIndex] = od;
		}
		public static void Override_SetMin(int nChan, float fMin)
		{
			int nIndex = Override_FindOrMakeChannel(nChan);
			OverrideData od = (OverrideData)alOverrides[nIndex];
			od.fMin = fMin;
			alOverrides[nIndex] = od;
		}
		public static void Override_SetMax(int nChan, float fMax)
		{
			int nIndex = Override_FindOrMakeChannel(nChan);
			OverrideData od = (OverrideData)alOverrides[nIndex];
			od.fMax = fMax;
			alOverrides[nIndex] = od;
		}
		/// <summary>
		/// Linear search by channel, where the first match wins. When none is found a blank entry
		/// is appended and its index returned, so callers always get a valid index.
		/// </summary>
		static int Override_FindOrMakeChannel(int nChan)
		{
			bool bFound = false;
			int nIndex = 0;
			foreach (OverrideData od in alOverrides)
			{
				if (od.nChannel == nChan)
				{
					bFound = true;
					break;
				}
				nIndex++;
			}
			if (!bFound)
			{
				OverrideData od = new OverrideData(nChan);
				alOverrides.Add(od);
				nIndex = alOverrides.Count-1;
			}
			return nIndex;
		}
		/// <summary>
		/// Replaces only the overridden parts of the caller's name and range; a channel without an
		/// entry leaves all three values as passed.
		/// </summary>
		public static void Override_Override(int nChan, ref string str, ref float fMin, ref float fMax)
		{
			bool bFound = false;
			int nIndex = 0;
			foreach (OverrideData od in alOverrides)
			{
				if (od.nChannel == nChan)
				{
					bFound = true;
					break;
				}
				nIndex++;
			}
			if (!bFound)
				return;

			OverrideData odG = (OverrideData)alOverrides[nIndex];
			if (odG.strName != null)
				str = odG.strName;
			if (!float.IsNaN(odG.fMin))
				fMin = odG.fMin;
			if (!float.IsNaN(odG.fMax))
				fMax = odG.fMax;
		}
		/// <summary>
		/// Gives nNewDest the whole override of nSource, replacing any it had, including parts
		/// nSource leaves unset, while nSource keeps its own. nIndex stays valid because a new
		/// destination entry is appended at the end.
		/// </summary>
		public static void Override_CopyIfOverridden(int nSource, int nNewDest)
		{
			bool bFound = false;
			int nIndex = 0;
			foreach (OverrideData od in alOverrides)
			{
				if (od.nChannel == nSource)
				{
					bFound = true;
					break;
				}
				nIndex++;
			}
			if (!bFound)
				return;

			OverrideData odG = (OverrideData)alOverrides[nIndex];

			int nSecondIndex = Override_FindOrMakeChannel(nNewDest);
			odG.nChannel = nNewDest;
			alOverrides[nSecondIndex] = odG;
		}
		/// <summary>
		/// Fills the caller's array, indexed by channel, first resetting every channel to no
		/// override and then copying in the overridden parts; entries for channels at or past the
		/// array length are skipped.
		/// </summary>
		public static void Override_GetOverrideArray(ref OverrideData[] aod)
		{
			int i;
			for (i = 0; i < aod.Length; i++)
			{
				aod[i].nChannel = i;
				aod[i].strName = null;
				aod[i].fMin = float.NaN;
				aod[i].fMax = float.NaN;
			}

			int nC;
			foreach (OverrideData od in alOverrides)
			{
				nC = od.nChannel;
				if (nC < aod.Length)
				{
					if (od.strName != null)
						aod[nC].strName = od.strName;
					if (!float.IsNaN(od.fMin))
						aod[nC].fMin = od.fMin;
					if (!float.IsNaN(od.fMax))
						aod[nC].fMax = od.fMax;
				}
			}
		}
		/// <summary>
		/// Writes one text line per entry, with null or NaN parts as empty fields and numbers in
		/// invariant culture, so a channel 2 entry with only a maximum of 50 gives
		/// Override=INTCHAN2,,,50. Override_PassLoadString reads the fields back.
		/// </summary>
		public static void Override_GetSaveArray(out ArrayList alLines)
		{
			alLines = new ArrayList();

			if (alOverrides == null)
				return;

			string strTemp;
			string strMin;
			string strMax;
			string strLineItem;

			foreach (OverrideData od in alOverrides)
			{
				if (od.strName == null)
					strTemp = "";
				else
					strTemp = od.strName;

				if (float.IsNaN(od.fMin))
					strMin = "";
				else
					strMin = od.fMin.ToString(CultureInfo.InvariantCulture);

				if (float.IsNaN(od.fMax))
					strMax = "";
				else
					strMax = od.fMax.ToString(CultureInfo.InvariantCulture);

				strLineItem = string.Format(CultureInfo.InvariantCulture, "Override=INTCHAN{0},{1},{2},{3}",od.nChannel,strTemp, strMin, strMax);
				alLines.Add(strLineItem);
			}
		}
		// from the loadsave file we do all the commands for us,
		public static void Override_PassLoadString(string[] strP)
		{
			// GetINTCHAN reads the characters after the prefix. Anything that does not parse
			// gives channel 0.
			int nChan = DS.GetINTCHAN(strP[0]);

			string str;
			// Empty fields become null or NaN, the same as a part never overridden; a non-empty
			// number that does not parse throws from float.Parse.
			if (strP[1] == "")
				str = null;
			else
				str = strP[1];

			float fMin;
			if (strP[2] == "")
				fMin = float.NaN;
			else
				fMin = float.Parse(strP[2], CultureInfo.InvariantCulture);

			float fMax;
			if (strP[3] == "")
				fMax = float.NaN;
			else
				fMax = float.Parse(strP[3], CultureInfo.InvariantCulture);

			OverrideData odG = new OverrideData(nChan);
			odG.strName = str;
			odG.fMin = fMin;
			odG.fMax = fMax;

			// Appended without searching for an existing entry, so a repeated channel leaves two
			// entries and lookups use the first.
			alOverrides.Add(odG);
		}
		#endregion
		/// <summary>
		/// Fits y = fM x + fC by least squares to the Y channel against time, reading index or
		/// another channel, over all readings or over the selected span, and stores the line's ends
		/// at the first and last reading in bf. Returns false when fewer than two readings are
		/// available.
		/// </summary>
		public static bool CalculateAutoBestFit(int nYAxisChannel, GraphAxisType nGraphAxis, int nXChannel, bool bUseSelection, out BestFitInfo bf)
		{
			bf = new BestFitInfo();
			bf.bManual = false;
			bf.nYChannel = nYAxisChannel;
			bf.nGraphAxis = nGraphAxis;
			bf.nXChannel = nXChannel;

			ChannelInfo ci = (ChannelInfo)alChannelInfo[bf.nYChannel];

			int nReadings = ci.nDataSize;

			if (bf.nGraphAxis == GraphAxisType.Sensor)
			{
				ci = (ChannelInfo)alChannelInfo[bf.nXChannel];
				// A sensor-against-sensor fit only uses indexes that both channels hold.
				nReadings = Math.Min(nReadings, ci.nDataSize);
			}
		
			bf.nFirstReading = 0;
			bf.nLastReading = nReadings-1;
			// A single reading has its last index at 0, and no readings gives -1. Either is too few
			// points for a line, so the fit is refused.
			if (bf.nLastReading <= 0)
				return false;

			// Uses the span from the first to the last selected reading; unselected readings
			// inside that span still count.
			if (bUseSelection)
			{
				int i;
				bf.nFirstReading = -1;
				for (i = 0; i < nReadings; i++)
				{
					if (abSelections[i])
					{
						bf.nFirstReading = i;
						break;
					}
				}

				bf.nLastReading = -1;
				for (i = nReadings-1; i >= 0; i--)
				{
					if (abSelections[i])
					{
						bf.nLastReading = i;
						break;
					}
				}

				if (bf.nFirstReading == -1 || (bf.nLastReading - bf.nFirstReading) < 2)
				{
					// if less than, say 3 points selected then, select the rest of them.
					bf.nFirstReading = 0;
					bf.nLastReading = nReadings-1;
				}
			}

			int n = 0;
			float fSum1, fSum2, fSum3, fSum4;
			float fXVal, fYVal;

			fSum1 = 0;
			fSum2 = 0;
			fSum3 = 0;
			fSum4 = 0;

			for (int i = bf.nFirstReading; i <= bf.nLastReading; i++)
			{
				fYVal = GetChannelData(bf.nYChannel, i);
				// NaN readings are skipped and not counted in n.
				if (!float.IsNaN(fYVal))
				{
					switch (bf.nGraphAxis)
					{
						case GraphAxisType.Time:

							long lTicks;
							// Continuous data has fixed spacing, so reading i sits at i times
							// tsInterval; other modes use each reading's own timestamp. Ticks are
							// then converted to seconds.
							if (nDataMode == DataModeType.Continuous)
							{
								lTicks = tsInterval.Ticks * i;
							}
							else
							{
								lTicks = atsTimeStamps[i].Ticks;
							}
							fXVal = ((float)lTicks) / TimeSpan.TicksPerSecond;
							break;

						case GraphAxisType.Reading:
							fXVal = i;
							break;

						case GraphAxisType.Sensor:
							fXVal = GetChannelData(bf.nXChannel, i);
							break;

						default:
							fXVal = 0;
							break;
					}

					n++;
					fSum1 += fXVal;
					fSum2 += fYVal;
					fSum3 += fXVal*fYVal;
					fSum4 += fXVal*fXVal;
				}
			}

			// Sums of x, y, xy and x squared give the least-squares slope and intercept. Points
			// (0,1), (1,3) and (2,5) give sums 3, 9, 13 and 5 with n of 3, so fM = (13 - 27/3)/(5
			// - 9/3) = 2 and fC = 9/3 - 2*3/3 = 1.
			bf.fM = (fSum3 - fSum1*fSum2/n)/(fSum4 - fSum1*fSum1/n);

			bf.fC = fSum2/n - bf.fM*fSum1/n;

			// figure out X1,X2
			switch (bf.nGraphAxis)
			{
				case GraphAxisType.Time:
					long lTicks;
					if (nDataMode == DataModeType.Continuous)
					{
						lTicks = tsInterval.Ticks * bf.nFirstReading;
						bf.fX1 = ((float)lTicks) / TimeSpan.TicksPerSecond;
						lTicks = tsInterval.Ticks * bf.nLastReading;
						bf.fX2 = ((float)lTicks) / TimeSpan.TicksPerSecond;
					}
					else
					{
						lTicks = atsTimeStamps[bf.nFirstReading].Ticks;
						bf.fX1 = ((float)lTicks) / TimeSpan.TicksPerSecond;
						lTicks = atsTimeStamps[bf.nLastReading].Ticks;
						bf.fX2 = ((float)lTicks) / TimeSpan.TicksPerSecond;
					}
					break;

				case GraphAxisType.Reading:
					bf.fX1 = bf.nFirstReading;
					bf.fX2 = bf.nLastReading;
					break;

				case GraphAxisType.Sensor:
					bf.fX1 = GetChannelData(bf.nXChannel, bf.nFirstReading);
					bf.fX2 = GetChannelData(bf.nXChannel, bf.nLastReading);
					break;

				default:
					fXVal = 0;
					break;
			}

			// The ends lie on the fitted line, not on the measured values.
			bf.fY1 = bf.fM*bf.fX1 + bf.fC;
			bf.fY2 = bf.fM*bf.fX2 + bf.fC;

			return true;
		}
	}
}
