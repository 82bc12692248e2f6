using System;

namespace EasySense_Software
{
	/// <summary>
	/// The data types of the timing mode: the measurement table (TInfo, one row per measurement
	/// the wizard can choose, in Mode_Timing_Database.cs), its output columns (ColInfo) and the
	/// states of the edge state machines.
	/// </summary>
	public partial class Mode_Timing : Mode_GraphBase
	{
		/// <summary>The kind of quantity a column shows; it picks the unit and decimal places.</summary>
		public enum UnitType
		{
			Time,
			Distance,
			Speed,
			Acceleration,
			Momentum,
			KineticEnergy,
			Discrete
		}

		/// <summary>The steps of an edge state machine.</summary>
		public enum StateType
		{
			S0,
			S1,
			S2,
			S3
		}

		/// <summary>The state machine that turns light gate edges into results.</summary>
		public enum StateMachine
		{
			AtAorB_SInt,
			Time_AtoA,
			Time_AtoADiv2,
			AtoB_Gap,
			AtAthenB_SInt,
			AtAthenA_SInt,
			AtAorB_DInt,
			AtA_DInt_2R,
			AtAthenB_DInt,
			Picket_Pulley,
			Raw_atAorB
		}

		/// <summary>What the picket fence and pulley state machine works out.</summary>
		public enum PicketPulleyMode
		{
			Distance,
			Velocity,
			Acceleration
		}

		/// <summary>Wizard page 1: what is measured.</summary>
		public enum PropMeasure
		{
			Time,
			Distance,
			Speed,
			Accel,
			MKE,
			RawTime
		}

		/// <summary>Wizard page 2: where it is measured (gates A and B).</summary>
		public enum LocMeasure
		{
			atA,
			atAorB,
			fromAtoB,
			atAthenA,
			atAthenADif,
			atAthenB,
			atAthenBDif,
			edgeAtoA,
			edgeAtoAD2
		}

		/// <summary>Wizard page 3: what passes through the gates.</summary>
		public enum EquipUsed
		{
			None,
			SInt,
			DInt,
			Gap,
			Picket,
			Pulley
		}

		/// <summary>Indexes into m_afSMData, the results of one state machine step.</summary>
		public enum DataColumnIndex
		{
			MomentumA = 0,
			KEA,
			MomentumB,
			KEB,
			VelocityA,
			VelocityB,
			TimeA,
			TimeB
		}

		/// <summary>One output column: its title, whether it must be shown, its unit kind and
		/// the slot of m_afSMData it shows.</summary>
		public struct ColInfo
		{
			public string strColName;
			public bool bMustShow;
			public UnitType nUnitType;
			public int nSourceIndex;

			public ColInfo(string strColName, bool bMustShow, UnitType nUnitType, int nSourceIndex)
			{
				this.strColName = strColName;
				this.bMustShow = bMustShow;
				this.nUnitType = nUnitType;
				this.nSourceIndex = nSourceIndex;
			}
		}

		/// <summary>One measurement: the mode, the three wizard choices that select it and the
		/// buttons that stand for them, the parameter page (title, picture, up to three values),
		/// the units page (up to four unit kinds) and the output columns.</summary>
		public struct TInfo
		{
			public TMType nMode;
			public PropMeasure nPropMeasure;
			public LocMeasure nLocMeasure;
			public EquipUsed nEquipUsed;
			public int nWizButton1;
			public int nWizButton2;
			public int nWizButton3;
			public int nParamTitleIndex;
			public int nParamPicIndex;
			public DialogTimingWizard.Param nParameter1;
			public DialogTimingWizard.Param nParameter2;
			public DialogTimingWizard.Param nParameter3;
			public DialogTimingWizard.DUnit nUnit1;
			public DialogTimingWizard.DUnit nUnit2;
			public DialogTimingWizard.DUnit nUnit3;
			public DialogTimingWizard.DUnit nUnit4;
			public ColInfo[] aColInfo;

			public TInfo(TMType nMode, PropMeasure nPropMeasure, LocMeasure nLocMeasure, EquipUsed nEquipUsed,
				int nWizButton1, int nWizButton2, int nWizButton3, int nParamTitleIndex, int nParamPicIndex,
				DialogTimingWizard.Param nParameter1, DialogTimingWizard.Param nParameter2, DialogTimingWizard.Param nParameter3,
				DialogTimingWizard.DUnit nUnit1, DialogTimingWizard.DUnit nUnit2, DialogTimingWizard.DUnit nUnit3, DialogTimingWizard.DUnit nUnit4,
				ColInfo[] aColInfo)
			{
				this.nMode = nMode;
				this.nPropMeasure = nPropMeasure;
				this.nLocMeasure = nLocMeasure;
				this.nEquipUsed = nEquipUsed;
				this.nWizButton1 = nWizButton1;
				this.nWizButton2 = nWizButton2;
				this.nWizButton3 = nWizButton3;
				this.nParamTitleIndex = nParamTitleIndex;
				this.nParamPicIndex = nParamPicIndex;
				this.nParameter1 = nParameter1;
				this.nParameter2 = nParameter2;
				this.nParameter3 = nParameter3;
				this.nUnit1 = nUnit1;
				this.nUnit2 = nUnit2;
				this.nUnit3 = nUnit3;
				this.nUnit4 = nUnit4;
				this.aColInfo = aColInfo;
			}
		}
	}
}
