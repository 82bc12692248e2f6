/*
 * Holds per-level feature switches and integer defaults for three user levels, in static tables
 * indexed by a level from 0 to 2 and an enum entry. ReadLevelData fills both tables from
 * application configuration strings; until it runs, b returns false for every table-backed entry.
 * Level selects the row that b and n read.
 */
using System;

using JalreNex;

namespace EasySense_Software
{
	public struct LevelOptions
	{
		#region Constants
		private const int m_nNumLevels = 3;

		public enum Index
		{
			Open = 0,
			Save,
			SaveAs,
			SaveSetup,
			Print,
			ExportExcel,
			ExportSID,
			ExportBmp,
			MergeFile,
			MergeRetrieve,
			Interface,
			CopyTable,
			CopyGraph,
			CopyWindow,
			TransferGraph,
			Delete,
			EraseDataSet,
			SelectionWizard,
			UseSelection,
			NumGraphs,
			GraphOptions,
			XAxisOptions,
			YAxisOptions,
			DisplayOptions,
			ShowTable,
			Overlay,
			SensorConfig,
			ChangeUnits,
			ShowDataAs,
			Values,
			Interval,
			Difference,
			Area,
			Gradient,
			ShowStats,
			Smoothing,
			PreFunction,
			PostFunction,
			BestFit,
			Notes,
			ResetMinMax,
			ShowCalculation,
			TestMode,
			Help,
			AdvancedWizard,
			Scope,
			GraphTriggers,
			TimingWizardFull,

			TBLevel1,					// Present only if level 1
			TBLevel2,					// Present only if level 2
			TBLevel3,					// Present only if level 3
			Always,						// True when any TBLevel

			EnumSize
		}
		#endregion

		#region Data
		private static int m_nLevel = 0;
		/// <summary>
		/// Has one column beyond EnumSize, because the loops in ReadLevelData run up to and
		/// including EnumSize.
		/// </summary>
		public static bool[,] m_abData = new bool[m_nNumLevels,(int)Index.EnumSize+1];
		#endregion
		
		#region Public methods
		public static void ReadLevelData()
		{
			for (int i=0 ; i<m_nNumLevels ; i++)
			{
				for (int j=0 ; j<=(int)Index.EnumSize ; j++)
				{
					m_abData[i,j] = true;
				}
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Each flag starts true and is cleared by a three-character setting ordered level 3,
			// 2, 1, so "010" disables the feature at level index 1 only. A missing setting, or one
			// of any other length, leaves all levels enabled.
			for (int i=0 ; i<=(int)Index.EnumSize ; i++)
			{
				sb.Length = 0;
				sb.Append("DisableFeatureL321_");
				sb.Append(((Index)i).ToString());			

				string buf = ApplicationConfigStrings.Get(sb.ToString());
				if (buf != null && buf.Length == 3)
				{
					if (buf[0] != '0')
						m_abData[2,i] = false;

					if (buf[1] != '0')
						m_abData[1,i] = false;

					if (buf[2] != '0')
						m_abData[0,i] = false;
				}
			}

			// Read default NDP for units
			ReadIntegerValues("TimeUnitDefaultNDP_L321",			IndexInt.Timing_TimeNDP);
			ReadIntegerValues("DistanceUnitDefaultNDP_L321",		IndexInt.Timing_DistanceNDP);
			ReadIntegerValues("VelocityUnitDefaultNDP_L321",		IndexInt.Timing_VelocityNDP);
			ReadIntegerValues("AccelerationUnitDefaultNDP_L321",	IndexInt.Timing_AccelerationNDP);
			ReadIntegerValues("MomentumUnitDefaultNDP_L321",		IndexInt.Timing_MomentumNDP);
			ReadIntegerValues("KEUnitDefaultNDP_L321",				IndexInt.Timing_KENDP);
		}

		private static void ReadIntegerValues(string strID, IndexInt nIndex)
		{
			string buf = ApplicationConfigStrings.Get(strID);
			// Values are taken left to right into level indexes 2, 1, 0, so "3,2,1" gives level 0
			// the value 1. With fewer values the last one repeats: "2,1" gives 2, 1, 1, and "4"
			// gives 4 to every level.
			for (int i=3-1 ; i>=0 ; i--)
			{
				string buf2;
				int nPos = buf.IndexOf(',');
				if (nPos >= 0)
				{
					buf2 = buf.Substring(0, nPos);
					buf = buf.Substring(nPos+1);
				}
				else
				{
					buf2 = buf;
				}
			
				m_anData[i,(int)nIndex] = int.Parse(buf2, System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		#endregion
									 
		#region Properties
		public static int Level
		{
			get {return LevelOptions.m_nLevel;}
			set 
			{
				// Only 0 to 2 are accepted; anything else throws and leaves the level unchanged.
				if (value >= 0 && value < m_nNumLevels)
					LevelOptions.m_nLevel = value;
				else
					throw new ArgumentOutOfRangeException(String.Format("The Level must be 0 to {0} inclusive", m_nNumLevels-1));
			}
		}


		#endregion


		public enum IndexInt
		{
			Timing_TimeNDP = 0,
			Timing_DistanceNDP,
			Timing_VelocityNDP,
			Timing_AccelerationNDP,
			Timing_MomentumNDP,
			Timing_KENDP,

			EnumSize
		}
		
		public static int[,] m_anData = new int[m_nNumLevels,(int)IndexInt.EnumSize+1];

		public static bool b(Index nIndex)
		{
			// Each TB entry is true only at its matching level, with TBLevel1 matching level 0;
			// Always is true at every level. None of these comes from the table.
			if (nIndex == Index.TBLevel1)
				if (LevelOptions.m_nLevel == 0)
					return true;
				else
					return false;

			if (nIndex == Index.TBLevel2)
				if (LevelOptions.m_nLevel == 1)
					return true;
				else
					return false;

			if (nIndex == Index.TBLevel3)
				if (LevelOptions.m_nLevel == 2)
					return true;
				else
					return false;

			if (nIndex == Index.Always)
				return true;

			return m_abData[LevelOptions.m_nLevel, (int)nIndex];
		}

		public static int n(IndexInt nIndex)
		{
			// Returns the integer for the current level as filled in by ReadIntegerValues.
			return m_anData[LevelOptions.m_nLevel, (int)nIndex];
		}
	}
}
