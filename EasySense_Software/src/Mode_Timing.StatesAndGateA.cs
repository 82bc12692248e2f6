/*
 * Loads the timing mode's measurement units, conversion factors and apparatus constants from
 * configuration strings into the shared DS store and static fields, throwing if any setting is
 * missing or out of range. For the selected timing mode it then picks a state machine, builds one
 * DS channel per chosen column with its unit label and decimal places, and records which source
 * column feeds each channel. During a run, AddStateInfo rebases each gate event's time so the run
 * starts at zero and passes it to the selected state machine. ResetStateSystem returns that
 * machine to its first-call state. The ShowCalc methods fill a calculation dialog from
 * DS.afTimingFullData rows.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using JalreNex;

namespace EasySense_Software
{
	public partial class Mode_Timing : Mode_GraphBase
	{
		/// <summary>
		/// Reads six unit families (time, distance, velocity, acceleration, momentum, kinetic
		/// energy) from keys such as "TimeUnit0", "TimeUnit1" and so on, plus one default index per
		/// family, decimal places from LevelOptions, three single-entry input units and the
		/// apparatus constants. Any missing key, an entry with no comma, unparsable text or an
		/// out-of-range default ends in an exception, so the method either completes or throws.
		/// </summary>
		public static void ReadUnitsFile()
		{
			// Since it is a static function, the data can't be in member variables
			//  that have already been setup.  It has to be local to this function.
			ArrayList alTime = new ArrayList();
			ArrayList alTimeConv = new ArrayList();
			ArrayList alDistance = new ArrayList();
			ArrayList alDistanceConv = new ArrayList();
			ArrayList alVelocity = new ArrayList();
			ArrayList alVelocityConv = new ArrayList();
			ArrayList alAcceleration = new ArrayList();
			ArrayList alAccelerationConv = new ArrayList();
			ArrayList alMomentum = new ArrayList();
			ArrayList alMomentumConv = new ArrayList();
			ArrayList alKE = new ArrayList();
			ArrayList alKEConv = new ArrayList();

			// Every index and decimal-place count starts at -1 so that the checks further down can
			// tell whether a value was never set.
			DS.nTimeIndex = -1;
			DS.nTimeNDP = -1;
			DS.nDistanceIndex = -1;
			DS.nDistanceNDP = -1;
			DS.nVelocityIndex = -1;
			DS.nVelocityNDP = -1;
			DS.nAccelerationIndex = -1;
			DS.nAccelerationNDP = -1;
			DS.nMomentumIndex = -1;
			DS.nMomentumNDP = -1;
			DS.nKEIndex = -1;
			DS.nKENDP = -1;

			// The static fields start as NaN or -1, which the final check treats as unset.
			m_fSICLength = float.NaN;
			m_fSegLength = float.NaN;
			m_fDistanceAtoB = float.NaN;
			m_fMassA = float.NaN;
			m_fMassB = float.NaN;
			m_fPicketPitch = float.NaN;
			m_nPicketIncrement = -1;
			m_fPullyDiameter = float.NaN;
			m_nPullyNumSpokes = -1;
			m_nPullyIncrement = -1;
				
			// The loop has no end condition and stops at the first missing or empty key, so units
			// must be numbered from 0 without gaps: if TimeUnit0 and TimeUnit1 exist and TimeUnit2
			// does not, TimeUnit3 is never read and the family has two units.
			for( int i = 0; ; ++i)
			{
				string strName = "TimeUnit" + i.ToString( System.Globalization.CultureInfo.InvariantCulture);
				string strValue = ApplicationConfigStrings.Get( strName);
				if( strValue == null || strValue == "")
					break;

				// Each entry is "label,factor"; "ms,1000" gives label "ms" and factor 1000. With
				// no comma IndexOf returns -1 and Substring(0, -1) throws
				// ArgumentOutOfRangeException.
				int nComma = strValue.IndexOf( ',');
				string strData = strValue.Substring( 0, nComma);
				alTime.Add( strData);
				string strConv = strValue.Substring( nComma + 1);
				// The invariant culture is used so a factor written with a dot parses the same
				// under every regional setting.
				alTimeConv.Add( float.Parse( strConv, System.Globalization.CultureInfo.InvariantCulture));
			}
			// The default key must exist: int.Parse throws on null or non-numeric text.
			string strTemp = ApplicationConfigStrings.Get( "TimeUnitDefault");
			DS.nTimeIndex = int.Parse( strTemp, System.Globalization.CultureInfo.InvariantCulture);

			// Distance units are read the same way as the time units.
			for( int i = 0; ; ++i)
			{
				string strName = "DistanceUnit" + i.ToString( System.Globalization.CultureInfo.InvariantCulture);
				string strValue = ApplicationConfigStrings.Get( strName);
				if( strValue == null || strValue == "")
					break;

				int nComma = strValue.IndexOf( ',');
				string strData = strValue.Substring( 0, nComma);
				alDistance.Add( strData);
				string strConv = strValue.Substring( nComma + 1);
				alDistanceConv.Add( float.Parse( strConv, System.Globalization.CultureInfo.InvariantCulture));
			}
			strTemp = ApplicationConfigStrings.Get( "DistanceUnitDefault");
			DS.nDistanceIndex = int.Parse( strTemp, System.Globalization.CultureInfo.InvariantCulture);

			// Velocity units are read the same way as the time units.
			for( int i = 0; ; ++i)
			{
				string strName = "VelocityUnit" + i.ToString( System.Globalization.CultureInfo.InvariantCulture);
				string strValue = ApplicationConfigStrings.Get( strName);
				if( strValue == null || strValue == "")
					break;

				int nComma = strValue.IndexOf( ',');
				string strData = strValue.Substring( 0, nComma);
				alVelocity.Add( strData);
				string strConv = strValue.Substring( nComma + 1);
				alVelocityConv.Add( float.Parse( strConv, System.Globalization.CultureInfo.InvariantCulture));
			}
			strTemp = ApplicationConfigStrings.Get( "VelocityUnitDefault");
			DS.nVelocityIndex = int.Parse( strTemp, System.Globalization.CultureInfo.InvariantCulture);

			// Acceleration units are read the same way as the time units.
			for( int i = 0; ; ++i)
			{
				string strName = "AccelerationUnit" + i.ToString( System.Globalization.CultureInfo.InvariantCulture);
				string strValue = ApplicationConfigStrings.Get( strName);
				if( strValue == null || strValue == "")
					break;

				int nComma = strValue.IndexOf( ',');
				string strData = strValue.Substring( 0, nComma);
				alAcceleration.Add( strData);
				string strConv = strValue.Substring( nComma + 1);
				alAccelerationConv.Add( float.Parse( strConv, System.Globalization.CultureInfo.InvariantCulture));
			}
			strTemp = ApplicationConfigStrings.Get( "AccelerationUnitDefault");
			DS.nAccelerationIndex = int.Parse( strTemp, System.Globalization.CultureInfo.InvariantCulture);

			// Momentum units are read the same way as the time units.
			for( int i = 0; ; ++i)
			{
				string strName = "MomentumUnit" + i.ToString( System.Globalization.CultureInfo.InvariantCulture);
				string strValue = ApplicationConfigStrings.Get( strName);
				if( strValue == null || strValue == "")
					break;

				int nComma = strValue.IndexOf( ',');
				string strData = strValue.Substring( 0, nComma);
				alMomentum.Add( strData);
				string strConv = strValue.Substring( nComma + 1);
				alMomentumConv.Add( float.Parse( strConv, System.Globalization.CultureInfo.InvariantCulture));
			}
			strTemp = ApplicationConfigStrings.Get( "MomentumUnitDefault");
			DS.nMomentumIndex = int.Parse( strTemp, System.Globalization.CultureInfo.InvariantCulture);

			// Kinetic energy units are read the same way as the time units.
			for( int i = 0; ; ++i)
			{
				string strName = "KEUnit" + i.ToString( System.Globalization.CultureInfo.InvariantCulture);
				string strValue = ApplicationConfigStrings.Get( strName);
				if( strValue == null || strValue == "")
					break;

				int nComma = strValue.IndexOf( ',');
				string strData = strValue.Substring( 0, nComma);
				alKE.Add( strData);
				string strConv = strValue.Substring( nComma + 1);
				alKEConv.Add( float.Parse( strConv, System.Globalization.CultureInfo.InvariantCulture));
			}
			strTemp = ApplicationConfigStrings.Get( "KEUnitDefault");
			DS.nKEIndex = int.Parse( strTemp, System.Globalization.CultureInfo.InvariantCulture);

			// Decimal places per family come from the level options, not the unit file.
			DS.nTimeNDP = LevelOptions.n( LevelOptions.IndexInt.Timing_TimeNDP);
			DS.nDistanceNDP = LevelOptions.n( LevelOptions.IndexInt.Timing_DistanceNDP);
			DS.nVelocityNDP = LevelOptions.n( LevelOptions.IndexInt.Timing_VelocityNDP);
			DS.nAccelerationNDP = LevelOptions.n( LevelOptions.IndexInt.Timing_AccelerationNDP);
			DS.nMomentumNDP = LevelOptions.n( LevelOptions.IndexInt.Timing_MomentumNDP);
			DS.nKENDP = LevelOptions.n( LevelOptions.IndexInt.Timing_KENDP);

			// Each default must index into its own list: with two time units, TimeUnitDefault of 2
			// or -1 throws. An empty list also fails, because no index satisfies 0 <= index < 0.
			if( DS.nTimeIndex < 0 || DS.nTimeIndex >= alTime.Count
				|| DS.nDistanceIndex < 0 || DS.nDistanceIndex >= alDistance.Count
				|| DS.nVelocityIndex < 0 || DS.nVelocityIndex >= alVelocity.Count
				|| DS.nAccelerationIndex < 0 || DS.nAccelerationIndex >= alAcceleration.Count
				|| DS.nMomentumIndex < 0 || DS.nMomentumIndex >= alMomentum.Count
				|| DS.nKEIndex < 0 || DS.nKEIndex >= alKE.Count)
				throw new ApplicationException( "Invalid Units file");

			// Decimal-place counts are not range-checked above, so this check rejects any of them
			// still equal to -1.
			if( DS.nTimeIndex == -1 || DS.nTimeNDP == -1
				|| DS.nDistanceIndex == -1 || DS.nDistanceNDP == -1
				|| DS.nVelocityIndex == -1 || DS.nVelocityNDP == -1
				|| DS.nAccelerationIndex == -1 || DS.nAccelerationNDP == -1
				|| DS.nMomentumIndex == -1 || DS.nMomentumNDP == -1
				|| DS.nKEIndex == -1 || DS.nKENDP == -1)
				throw new ApplicationException( "Invalid Units file");

			// The ArrayLists are copied into typed arrays in DS. Each name array and its factor
			// array have equal length and share indexes, so strTimeUnit[k] is shown with
			// fTimeConv[k].
			DS.strTimeUnit = new string[alTime.Count];
			DS.fTimeConv = new float[alTime.Count];
			for( int i = 0; i < alTime.Count; ++i)
			{
				DS.strTimeUnit[i] = (string)alTime[i];
				DS.fTimeConv[i] = (float)alTimeConv[i];
			}
			DS.strDistanceUnit = new string[alDistance.Count];
			DS.fDistanceConv = new float[alDistance.Count];
			for( int i = 0; i < alDistance.Count; ++i)
			{
				DS.strDistanceUnit[i] = (string)alDistance[i];
				DS.fDistanceConv[i] = (float)alDistanceConv[i];
			}
			DS.strVelocityUnit = new string[alVelocity.Count];
			DS.fVelocityConv = new float[alVelocity.Count];
			for( int i = 0; i < alVelocity.Count; ++i)
			{
				DS.strVelocityUnit[i] = (string)alVelocity[i];
				DS.fVelocityConv[i] = (float)alVelocityConv[i];
			}
			DS.strAccelerationUnit = new string[alAcceleration.Count];
			DS.fAccelerationConv = new float[alAcceleration.Count];
			for( int i = 0; i < alAcceleration.Count; ++i)
			{
				DS.strAccelerationUnit[i] = (string)alAcceleration[i];
				DS.fAccelerationConv[i] = (float)alAccelerationConv[i];
			}
			DS.strMomentumUnit = new string[alMomentum.Count];
			DS.fMomentumConv = new float[alMomentum.Count];
			for( int i = 0; i < alMomentum.Count; ++i)
			{
				DS.strMomentumUnit[i] = (string)alMomentum[i];
				DS.fMomentumConv[i] = (float)alMomentumConv[i];
			}
			DS.strKEUnit = new string[alKE.Count];
			DS.fKEConv = new float[alKE.Count];
			for( int i = 0; i < alKE.Count; ++i)
			{
				DS.strKEUnit[i] = (string)alKE[i];
				DS.fKEConv[i] = (float)alKEConv[i];
			}

			// The entry units for small lengths, large lengths and mass each hold a single choice,
			// so their selected index is fixed at 0.
			DS.nSmallLengthEnteredIndex = 0;
			DS.nLargeLengthEnteredIndex = 0;
			DS.nMassEnteredIndex = 0;
			DS.astrSmallLengthEnteredUnit = new string[1];
			DS.afSmallLengthEnteredConv = new float[1];
			// Same "label,factor" format as the unit lists. These keys have no loop, so a missing
			// key throws at IndexOf on null.
			string strFull = ApplicationConfigStrings.Get( "SmallDistanceEntry");
			int nComma1 = strFull.IndexOf( ',');
			DS.astrSmallLengthEnteredUnit[0] = strFull.Substring( 0, nComma1);
			DS.afSmallLengthEnteredConv[0] = float.Parse( strFull.Substring( nComma1 + 1), System.Globalization.CultureInfo.InvariantCulture);
			DS.astrLargeLengthEnteredUnit = new string[1];
			DS.afLargeLengthEnteredConv = new float[1];
			strFull = ApplicationConfigStrings.Get( "LargeDistanceEntry");
			nComma1 = strFull.IndexOf( ',');
			DS.astrLargeLengthEnteredUnit[0] = strFull.Substring( 0, nComma1);
			DS.afLargeLengthEnteredConv[0] = float.Parse( strFull.Substring( nComma1 + 1), System.Globalization.CultureInfo.InvariantCulture);
			DS.astrMassEnteredUnit = new string[1];
			DS.afMassEnteredConv = new float[1];
			strFull = ApplicationConfigStrings.Get( "MassEntry");
			nComma1 = strFull.IndexOf( ',');
			DS.astrMassEnteredUnit[0] = strFull.Substring( 0, nComma1);
			DS.afMassEnteredConv[0] = float.Parse( strFull.Substring( nComma1 + 1), System.Globalization.CultureInfo.InvariantCulture);

			// Apparatus constants are plain numbers with no unit label. Every key must exist and
			// parse, or float.Parse or int.Parse throws.
			strFull = ApplicationConfigStrings.Get( "Timing_SICLength");
			m_fSICLength = float.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_DistAtoB");
			m_fDistanceAtoB = float.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_DICSegLength");
			m_fSegLength = float.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_MassA");
			m_fMassA = float.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_MassB");
			m_fMassB = float.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_PicketFencePitch");
			m_fPicketPitch = float.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_PicketFenceIncrement");
			m_nPicketIncrement = int.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_PulleyDiameter");
			m_fPullyDiameter = float.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_PulleyNumSpokes");
			m_nPullyNumSpokes = int.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);
			strFull = ApplicationConfigStrings.Get( "Timing_PulleyIncrement");
			m_nPullyIncrement = int.Parse( strFull, System.Globalization.CultureInfo.InvariantCulture);

			// This check only fails for text that parses to NaN or an integer setting of exactly
			// -1, because a missing or malformed key has already thrown.
			if( float.IsNaN( m_fSICLength)
				|| float.IsNaN( m_fDistanceAtoB)
				|| float.IsNaN( m_fMassA)
				|| float.IsNaN( m_fMassB)
				|| float.IsNaN( m_fSegLength)
				|| float.IsNaN( m_fPicketPitch)
				|| m_nPicketIncrement == -1
				|| float.IsNaN( m_fPullyDiameter)
				|| m_nPullyNumSpokes == -1
				|| m_nPullyIncrement == -1)
				throw new ApplicationException( "Invalid Units file");
		}

		/// <summary>
		/// Gets the default column choices for the current timing mode. Only m_abChannelChoices is
		/// kept, and SetupColumnsWithExistingChoices reads it. The column names are discarded.
		/// </summary>
		private void SetupDefaultChoices()
		{
			string[] astrColNames;
			int nTMIndex = GetTMIndex( m_nTimingMode);
			GetModeChannelChoices( nTMIndex, out astrColNames, out m_abChannelChoices);
		}

		/// <summary>
		/// Selects the state machine for m_nTimingMode, then rebuilds the DS channels from the
		/// current m_abChannelChoices without resetting them. A mode not listed in the switch
		/// leaves m_nStateMachine and m_bUseB as they were.
		/// </summary>
		private void SetupColumnsWithExistingChoices()
		{
			switch( m_nTimingMode)
			{
				case TMType.Time_atA:
					SetupTiming_Time_atA();
					break;
				case TMType.Time_atAorB:
					SetupTiming_Time_atAorB();
					break;
				case TMType.Time_fromAtoB:
					SetupTiming_Time_fromAtoB();
					break;
				case TMType.Time_atAthenB:
					SetupTiming_Time_atAthenB();
					break;
				case TMType.Time_edgeAtoA:
					SetupTiming_Time_edgeAtoA();
					break;
				case TMType.Time_edgeAtoAD2:
					SetupTiming_Time_edgeAtoAD2();
					break;
				case TMType.Distance_atA_Picket:
					SetupTiming_Distance_atA_Picket();
					break;
				case TMType.Distance_atA_Pulley:
					SetupTiming_Distance_atA_Pulley();
					break;
				case TMType.Speed_atA_SInt:
					SetupTiming_Speed_atA_SInt();
					break;
				case TMType.Speed_atA_DInt:
					SetupTiming_Speed_atA_DInt();
					break;
				case TMType.Speed_atA_Picket:
					SetupTiming_Speed_atA_Picket();
					break;
				case TMType.Speed_atA_Pulley:
					SetupTiming_Speed_atA_Pulley();
					break;
				case TMType.Speed_atAorB_SInt:
					SetupTiming_Speed_atAorB_SInt();
					break;
				case TMType.Speed_fromAtoB_Gap:
					SetupTiming_Speed_fromAtoB_Gap();
					break;
				case TMType.Speed_atAthenB_SInt:
					SetupTiming_Speed_atAthenB_SInt();
					break;
				case TMType.Accel_atA_DInt:
					SetupTiming_Accel_atA_DInt();
					break;
				case TMType.Accel_atA_Picket:
					SetupTiming_Accel_atA_Picket();
					break;
				case TMType.Accel_atA_Pulley:
					SetupTiming_Accel_atA_Pulley();
					break;
				case TMType.Accel_atAorB_DInt:
					SetupTiming_Accel_atAorB_DInt();
					break;
				case TMType.Accel_fromAtoB_SInt:
					SetupTiming_Accel_fromAtoB_SInt();
					break;
				case TMType.Accel_atAthenB_DInt:
					SetupTiming_Accel_atAthenB_DInt();
					break;
				case TMType.Accel_atAthenBDif_DInt:
					SetupTiming_Accel_atAthenBDif_DInt();
					break;
				case TMType.MKE_atA_SInt:
					SetupTiming_MKE_atA_SInt();
					break;
				case TMType.MKE_atA_DInt:
					SetupTiming_MKE_atA_DInt();
					break;
				case TMType.MKE_atA_Picket:
					SetupTiming_MKE_atA_Picket();
					break;
				case TMType.MKE_atA_Pulley:
					SetupTiming_MKE_atA_Pulley();
					break;
				case TMType.MKE_atAorB_SInt:
					SetupTiming_MKE_atAorB_SInt();
					break;
				case TMType.MKE_fromAtoB_Gap:
					SetupTiming_MKE_fromAtoB_Gap();
					break;
				case TMType.MKE_atAthenA_SInt:
					SetupTiming_MKE_atAthenA_SInt();
					break;
				case TMType.MKE_atAthenADif_SInt:
					SetupTiming_MKE_atAthenADif_SInt();
					break;
				case TMType.MKE_atAthenB_SInt:
					SetupTiming_MKE_atAthenB_SInt();
					break;
				case TMType.MKE_atAthenBDif_SInt:
					SetupTiming_MKE_atAthenBDif_SInt();
					break;
				case TMType.Raw_atA:
					SetupTiming_Raw_atA();
					break;
				case TMType.Raw_atAorB:
					SetupTiming_Raw_atAorB();
					break;
			}

			int nTMIndex = GetTMIndex( m_nTimingMode);

			// Set full data for side panel readout
			DS.NewData( DS.DataModeType.Timestamp, m_nMaxSize);
			ColInfo[] aColWork = m_aTInfo[nTMIndex].aColInfo;
			DS.afTimingFullData = new float[m_nMaxSize, m_nMaxColumns];

			// Count the number of true values in the choice array
			//  and build the mapping between the column index and the data index
			int nChoices = 0;
			// m_abChannelChoices must have at least as many entries as the mode's column list, or
			// indexing throws.
			for( int i = 0; i < aColWork.Length; ++i)
			{
				if( m_abChannelChoices[i])
					++nChoices;
			}
			m_anUnitList = new UnitType[nChoices];
			m_anChannelMap = new int[nChoices];
			int j = 0;
			// Example: choices {true, false, true} give nChoices 2, so columns 0 and 2 become
			// channels 0 and 1, and m_anChannelMap holds their two nSourceIndex values.
			for( int i = 0; i < aColWork.Length; ++i)
			{
				if( m_abChannelChoices[i])
				{
					string strChannelText = aColWork[i].strColName;
					string strUnits = "";
					int nNDP = 0;
					UnitType nUnits = aColWork[i].nUnitType;
					// The label and decimal places come from the currently selected unit in each
					// family. A unit type not listed here gets an empty label and zero decimal
					// places.
					switch( aColWork[i].nUnitType)
					{
						case UnitType.Time:
							strUnits = DS.strTimeUnit[DS.nTimeIndex];
							nNDP = DS.nTimeNDP;
							break;
						case UnitType.Distance:
							strUnits = DS.strDistanceUnit[DS.nDistanceIndex];
							nNDP = DS.nDistanceNDP;
							break;
						case UnitType.Acceleration:
							strUnits = DS.strAccelerationUnit[DS.nAccelerationIndex];
							nNDP = DS.nAccelerationNDP;
							break;
						case UnitType.Speed:
							strUnits = DS.strVelocityUnit[DS.nVelocityIndex];
							nNDP = DS.nVelocityNDP;
							break;
						case UnitType.Momentum:
							strUnits = DS.strMomentumUnit[DS.nMomentumIndex];
							nNDP = DS.nMomentumNDP;
							break;
						case UnitType.KineticEnergy:
							strUnits = DS.strKEUnit[DS.nKEIndex];
							nNDP = DS.nKENDP;
							break;
						case UnitType.Discrete:
							strUnits = "State";
							nNDP = 0;
							break;
					}

					// Channel j of DS matches entry j of m_anUnitList and m_anChannelMap, so the
					// three must be appended in the same order.
					DS.AppendChannel( strChannelText, strUnits, 0.0F, 0.00001F, nNDP, CalroVan.InterfaceBase.SensorClass.InternalMath);
					m_anUnitList[j] = nUnits;
					m_anChannelMap[j] = aColWork[i].nSourceIndex;
					++j;
				}
			}

			// Setup things to initialize display
			DS.nMaxDisplayReading = 9;
			DS.tsMaxDisplayTime = new TimeSpan( 0, 0, 0, 0, 100);
			DS.ResetTimeFormat();
			// Picket-fence and pulley modes plot against time. Every other mode plots against
			// reading number.
			if( m_nTimingMode == TMType.Accel_atA_Picket || m_nTimingMode == TMType.Accel_atA_Pulley
				|| m_nTimingMode == TMType.Distance_atA_Picket || m_nTimingMode == TMType.Distance_atA_Pulley
				|| m_nTimingMode == TMType.MKE_atA_Picket || m_nTimingMode == TMType.MKE_atA_Pulley
				|| m_nTimingMode == TMType.Speed_atA_Picket || m_nTimingMode == TMType.Speed_atA_Pulley)
			{
				DS.nGraphAxis = DS.GraphAxisType.Time;
			}
			else
			{
				DS.nGraphAxis = DS.GraphAxisType.Reading;
			}
			// The sample count restarts because the channels and data buffer were just rebuilt.
			m_nNumSamplesTaken = 0;
		}

		// Resets the state system back to initial values
		private void ResetStateSystem()
		{
			// With m_bFirstCall true again, the next AddStateInfo call takes its time as the new
			// start, so the next run is timed from zero.
			m_bFirstCall = true;
			m_nState = StateType.S0;
			m_nState2 = StateType.S0;
			m_bStateDoneA = false;
			m_bStateDoneB = false;
			m_bStateAStarted = false;
		}

		/// <summary>
		/// Passes one gate status sample to the state machine selected by the setup methods and
		/// returns that machine's answer to whether a new data line should be created. An unmatched
		/// state machine returns false.
		/// </summary>
		private bool AddStateInfo( bool StatusA, bool StatusB, double fTime)
		{
			bool bCreateNewLine = false;

			if( m_bFirstCall)
			{
				// Only the first call after a reset captures the start time. Example: first fTime
				// 12.5 stores 12.5, so that call sees 0.0 and a later 13.0 sees 0.5.
				m_fStartTime = fTime;
			}

			// We do this so each run starts at 0.0
			fTime -= m_fStartTime;
			// Call the corresponding state machine processing function
			switch( m_nStateMachine)
			{
				case StateMachine.AtAorB_SInt:
					// Each handler gets both gate statuses even when only one is used. Which gates
					// count is decided by the handler and, for some modes, by m_bUseB.
					bCreateNewLine = ASI_AtAorB_SInt( StatusA, StatusB, fTime);
					break;
				case StateMachine.Time_AtoA:
					bCreateNewLine = ASI_Time_AtoA( StatusA, StatusB, fTime);
					break;
				case StateMachine.Time_AtoADiv2:
					bCreateNewLine = ASI_Time_AtoADiv2( StatusA, StatusB, fTime);
					break;
				case StateMachine.AtoB_Gap:
					bCreateNewLine = ASI_AtoB_Gap( StatusA, StatusB, fTime);
					break;
				case StateMachine.AtAthenB_SInt:
					bCreateNewLine = ASI_AtAthenB_SInt( StatusA, StatusB, fTime);
					break;
				case StateMachine.AtAthenA_SInt:
					bCreateNewLine = ASI_AtAthenA_SInt( StatusA, StatusB, fTime);
					break;
				case StateMachine.AtAorB_DInt:
					bCreateNewLine = ASI_AtAorB_DInt( StatusA, StatusB, fTime);
					break;
				case StateMachine.AtA_DInt_2R:
					bCreateNewLine = ASI_AtA_DInt_2Readings( StatusA, StatusB, fTime);
					break;
				case StateMachine.AtAthenB_DInt:
					bCreateNewLine = ASI_AtAthenB_DInt( StatusA, StatusB, fTime);
					break;
				case StateMachine.Picket_Pulley:
					bCreateNewLine = ASI_Picket_Pulley( StatusA, StatusB, fTime);
					break;
				case StateMachine.Raw_atAorB:
					bCreateNewLine = ASI_Raw_atAorB( StatusA, StatusB, fTime);
					break;
			}

			// The flag is cleared only after dispatch, so the handler still runs while
			// m_bFirstCall marks the first sample of the run.
			if( m_bFirstCall)
				m_bFirstCall = false;

			return bCreateNewLine;
		}

		private void SetupTiming_Time_atA()
		{
			// Timing at A alone uses the same single-interrupt machine as timing at A or B, with
			// gate B turned off.
			m_nStateMachine = StateMachine.AtAorB_SInt;
			m_bUseB = false;
		}
		private void SetupTiming_Time_atAorB()
		{
			m_nStateMachine = StateMachine.AtAorB_SInt;
			m_bUseB = true;
		}

		private void SetupTiming_Speed_atA_SInt()
		{
			// Speed at A uses the timing-at-A machine, and the speed is derived later in the
			// display code.
			m_nStateMachine = Mode_Timing.StateMachine.AtAorB_SInt;
			m_bUseB = false;
		}
		/// <summary>
		/// Fills fixed label slots of the dialog with localized text. The numbers are label
		/// positions, and ShowCalcDetails_Speed_atA_SInt fills slots 7, 8 and 11 with values.
		/// </summary>
		private void ShowCalcInitial_Speed_atA_SInt( DialogShowCalc dlg)
		{
			dlg.SetLabelText( 0, MT.LU( "TM_SAAS_S3"));
			dlg.SetLabelText( 1, MT.LU( "TM_SAAS_S4"));
			dlg.SetLabelText( 3, MT.LU( "TM_SAAS_S5"));
			dlg.SetLabelText( 4, MT.LU( "TM_SAAS_S6"));
			dlg.SetLabelText( 5, MT.LU( "TM_SAAS_S7"));
			dlg.SetLabelText( 9, MT.LU( "TM_SAAS_S8"));
		}

		/// <summary>
		/// Shows the row's interrupt length, gate time and speed. Column 6 holds the time and
		/// column 4 the speed for this mode. Each is formatted with its family's decimal places and
		/// current unit label.
		/// </summary>
		private void ShowCalcDetails_Speed_atA_SInt( DialogShowCalc dlg, int nIndex)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// The stored length is multiplied by the small-length entry factor so it appears in
			// the entry unit rather than the stored unit.
			sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
					m_fSICLength * DS.afSmallLengthEnteredConv[DS.nSmallLengthEnteredIndex], DS.astrSmallLengthEnteredUnit[DS.nSmallLengthEnteredIndex]);
			dlg.SetLabelText( 7, sb.ToString());
			// Setting Length to 0 reuses the builder for the next label instead of allocating a
			// new one.
			sb.Length = 0;
			sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
					DS.fToS( DS.afTimingFullData[nIndex, 6], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);
			dlg.SetLabelText( 8, sb.ToString());
			sb.Length = 0;
			sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
					DS.fToS( DS.afTimingFullData[nIndex, 4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
			dlg.SetLabelText( 11, sb.ToString());
		}

		private void SetupTiming_Speed_atAorB_SInt()
		{
			// The A-or-B variant uses the same machine with gate B enabled, so a row can carry a
			// reading for either gate.
			m_nStateMachine = Mode_Timing.StateMachine.AtAorB_SInt;
			m_bUseB = true;
		}
		private void ShowCalcInitial_Speed_atAorB_SInt( DialogShowCalc dlg)
		{
			// Labels 12 to 18 form the second block for gate B and are made visible only in this
			// A-or-B mode.
			dlg.SetLabelsVisible( new int[] { 18, 17, 16, 15, 14, 13, 12});
			dlg.SetLabelText( 0, MT.LU( "TM_SAAOBS_S5"));
			dlg.SetLabelText( 1, MT.LU( "TM_SAAOBS_S6"));
			dlg.SetLabelText( 3, MT.LU( "TM_SAAOBS_S7"));
			dlg.SetLabelText( 4, MT.LU( "TM_SAAOBS_S8"));
			dlg.SetLabelText( 5, MT.LU( "TM_SAAOBS_S9"));
			dlg.SetLabelText( 9, MT.LU( "TM_SAAOBS_S10"));
			dlg.SetLabelText( 18, MT.LU( "TM_SAAOBS_S11"));
			dlg.SetLabelText( 14, MT.LU( "TM_SAAOBS_S12"));
		}

		/// <summary>
		/// A row may hold a gate A reading, a gate B reading, or both. Column 6 with speed in
		/// column 4 is the A pair, column 7 with speed in column 5 is the B pair, and NaN marks a
		/// gate with no reading in that row.
		/// </summary>
		private void ShowCalcDetails_Speed_atAorB_SInt( DialogShowCalc dlg, int nIndex)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			if( !float.IsNaN( DS.afTimingFullData[nIndex, 6]))
			{
				sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
					m_fSICLength * DS.afSmallLengthEnteredConv[DS.nSmallLengthEnteredIndex], DS.astrSmallLengthEnteredUnit[DS.nSmallLengthEnteredIndex]);
				dlg.SetLabelText( 7, sb.ToString());
				sb.Length = 0;
				sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
						DS.fToS( DS.afTimingFullData[nIndex, 6], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);
				dlg.SetLabelText( 8, sb.ToString());
				sb.Length = 0;
				sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
						DS.fToS( DS.afTimingFullData[nIndex, 4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
				dlg.SetLabelText( 11, sb.ToString());
			}
			else
			{
				// Each block is blanked rather than left alone, so text from a previously shown
				// row does not remain.
				dlg.SetLabelText( 7, "");
				dlg.SetLabelText( 8, "");
				dlg.SetLabelText( 11, "");
			}

			// The gate B block repeats the same length shown for A, because both gates share
			// m_fSICLength.
			if( !float.IsNaN( DS.afTimingFullData[nIndex, 7]))
			{
				sb.Length = 0;
				sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
					m_fSICLength * DS.afSmallLengthEnteredConv[DS.nSmallLengthEnteredIndex], DS.astrSmallLengthEnteredUnit[DS.nSmallLengthEnteredIndex]);
				dlg.SetLabelText( 16, sb.ToString());
				sb.Length = 0;
				sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
						DS.fToS( DS.afTimingFullData[nIndex, 7], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);
				dlg.SetLabelText( 15, sb.ToString());
				sb.Length = 0;
				sb.AppendFormat( System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
						DS.fToS( DS.afTimingFullData[nIndex, 5], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
				dlg.SetLabelText( 12, sb.ToString());
			}
			else
			{
				dlg.SetLabelText( 16, "");
				dlg.SetLabelText( 15, "");
				dlg.SetLabelText( 12, "");
			}
		}

		private void SetupTiming_MKE_atA_SInt()
		{
			// Momentum and kinetic energy at A use the same single-interrupt machine as timing at
			// A, with gate B off.
			m_nStateMachine = Mode_Timing.StateMachine.AtAorB_SInt;
			m_bUseB = false;
		}
	}
}
