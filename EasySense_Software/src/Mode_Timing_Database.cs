/*
 * Builds, once per type, the catalogue the timing mode uses to describe each supported
 * measurement. m_aTInfo holds one TInfo per TMType, and each TInfo names the measured property,
 * the location, the equipment, five integers, up to three DialogTimingWizard parameters, four
 * DialogTimingWizard.DUnit values (unused ones set to None) and one of the ColInfo arrays. Each
 * ColInfo pairs what MT.LU returns for a key with a flag, a UnitType and an integer. Static
 * initializers in one file run top to bottom, so every ColInfo array must stay above m_aTInfo, or
 * it would still be null when m_aTInfo is built.
 */
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	public partial class Mode_Timing : Mode_GraphBase {
		#region *********************************************** Static Variable Values ***********************************************

		//Output Columns for different measurement types.
		static Mode_Timing.ColInfo[] m_aColInfo_Time_atA = new Mode_Timing.ColInfo[] {
			new Mode_Timing.ColInfo(MT.LU("TM_TAA_S1"), true, UnitType.Time, 6)
		};

		/// <summary>
		/// Two time columns, both flagged true, with integers 6 and 7. The first keeps the same
		/// integer 6 as the single column of the at-A time table, and the second takes the next
		/// integer.
		/// </summary>
		static ColInfo[] m_aColInfo_Time_atAorB = new ColInfo[] {
			new ColInfo(MT.LU("TM_TAAOB_S1"), true, UnitType.Time, 6),
			new ColInfo(MT.LU("TM_TAAOB_S2"), true, UnitType.Time, 7)
		};

		/// <summary>
		/// A speed column flagged true followed by a time column flagged false. In every table in
		/// this file, the true-flagged entries come before the false-flagged ones. The integers 4
		/// for speed and 6 for time match the speed and time entries of the other at-A and
		/// at-A-or-B SInt tables.
		/// </summary>
		static ColInfo[] m_aColInfo_Speed_atA_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_SAAS_S1"), true, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_SAAS_S2"), false, UnitType.Time, 6)
		};

		/// <summary>
		/// Two-gate version of the SInt speed table above: speeds at 4 and 5 are flagged true, and
		/// times at 6 and 7 are flagged false. Each second entry of a unit sits one integer above
		/// the first, so the first speed and first time keep the integers of the single-gate table.
		/// </summary>
		static ColInfo[] m_aColInfo_Speed_atAorB_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_SAAOBS_S1"), true, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_SAAOBS_S2"), true, UnitType.Speed, 5),
			new ColInfo(MT.LU("TM_SAAOBS_S3"), false, UnitType.Time, 6),
			new ColInfo(MT.LU("TM_SAAOBS_S4"), false, UnitType.Time, 7)
		};

		/// <summary>
		/// Momentum at 0 and kinetic energy at 1 are flagged true. They are followed by a speed at
		/// 4 and a time at 6, flagged false, with the same integers as the at-A SInt speed table.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atA_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_MAAS_S1"), true, UnitType.Momentum, 0),
			new ColInfo(MT.LU("TM_MAAS_S2"), true, UnitType.KineticEnergy, 1),
			new ColInfo(MT.LU("TM_MAAS_S3"), false, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_MAAS_S4"), false, UnitType.Time, 6),
		};

		/// <summary>
		/// Two-gate version of the table above: momentum/energy pairs at 0–1 and 2–3, speeds at
		/// 4–5, and times at 6–7. Of the eight entries, the first four are flagged true, and the
		/// integers 0 to 7 each appear once, in order.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atAorB_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_MAAOBS_S1"), true, UnitType.Momentum, 0),
			new ColInfo(MT.LU("TM_MAAOBS_S2"), true, UnitType.KineticEnergy, 1),
			new ColInfo(MT.LU("TM_MAAOBS_S3"), true, UnitType.Momentum, 2),
			new ColInfo(MT.LU("TM_MAAOBS_S4"), true, UnitType.KineticEnergy, 3),
			new ColInfo(MT.LU("TM_MAAOBS_S5"), false, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_MAAOBS_S6"), false, UnitType.Speed, 5),
			new ColInfo(MT.LU("TM_MAAOBS_S7"), false, UnitType.Time, 6),
			new ColInfo(MT.LU("TM_MAAOBS_S8"), false, UnitType.Time, 7)
		};

		/// <summary>
		/// A single true time column at integer 0. The at-A and at-A-or-B time tables use 6 for
		/// time, so the integers here start again from 0 rather than following those families.
		/// </summary>
		static ColInfo[] m_aColInfo_Time_edgeAtoA = new ColInfo[] {
			new ColInfo(MT.LU("TM_TFATA_S1"), true, UnitType.Time, 0)
		};

		/// <summary>
		/// Same shape as the edge table above: one true time column at integer 0, under its own
		/// MT.LU key. The Time_edgeAtoAD2 entry in m_aTInfo selects this table.
		/// </summary>
		static ColInfo[] m_aColInfo_Time_edgeAtoAD2= new ColInfo[] {
			new ColInfo(MT.LU("TM_PAA_S1"), true, UnitType.Time, 0)
		};

		/// <summary>
		/// A single true time column at integer 3. The Gap speed and Gap MKE tables below, which
		/// share the from-A-to-B location, also use 3 for their time column.
		/// </summary>
		static ColInfo[] m_aColInfo_Time_fromAtoB = new ColInfo[] {
			new ColInfo(MT.LU("TM_TFATB_S1"), true, UnitType.Time, 3)
		};
		
		/// <summary>
		/// Speed at 2 is flagged true and time at 3 is flagged false. The MKE Gap table below
		/// reuses 2 and 3 for the same two units and adds momentum and energy at 0 and 1.
		/// </summary>
		static ColInfo[] m_aColInfo_Speed_fromAtoB_Gap = new ColInfo[] {
			new ColInfo(MT.LU("TM_SFATB_S1"), true, UnitType.Speed, 2),
			new ColInfo(MT.LU("TM_SFATB_S2"), false, UnitType.Time, 3)
		};

		/// <summary>
		/// Uses the integers 0 through 3 once each. Momentum at 0 and kinetic energy at 1 are
		/// flagged true. Speed at 2 and time at 3 are flagged false and match the Gap speed table's
		/// two entries.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_fromAtoB_Gap = new ColInfo[] {
			new ColInfo(MT.LU("TM_MFATB_S1"), true, UnitType.Momentum, 0),
			new ColInfo(MT.LU("TM_MFATB_S2"), true, UnitType.KineticEnergy, 1),
			new ColInfo(MT.LU("TM_MFATB_S3"), false, UnitType.Speed, 2),
			new ColInfo(MT.LU("TM_MFATB_S4"), false, UnitType.Time, 3)
		};

		/// <summary>
		/// Three time columns at 9, 10 and 11, with the first two flagged true and the third false.
		/// The speed and MKE at-A-then-B tables below list the same three time integers, all
		/// flagged false there.
		/// </summary>
		static ColInfo[] m_aColInfo_Time_atAthenB = new ColInfo[] {
			new ColInfo(MT.LU("TM_TAATABS_S1"), true, UnitType.Time, 9),
			new ColInfo(MT.LU("TM_TAATABS_S2"), true, UnitType.Time, 10),
			new ColInfo(MT.LU("TM_TAATABS_S3"), false, UnitType.Time, 11)
		};
		
		/// <summary>
		/// Two speeds at 7 and 8 are flagged true, followed by the three times 9 to 11 flagged
		/// false. The integers 7 to 11 appear once each, and the times match the at-A-then-B time
		/// table.
		/// </summary>
		static ColInfo[] m_aColInfo_Speed_atAthenB_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_SAATABS_S1"), true, UnitType.Speed, 7),
			new ColInfo(MT.LU("TM_SAATABS_S2"), true, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_SAATABS_S3"), false, UnitType.Time, 9),
			new ColInfo(MT.LU("TM_SAATABS_S4"), false, UnitType.Time, 10),
			new ColInfo(MT.LU("TM_SAATABS_S5"), false, UnitType.Time, 11)
		};
		/// <summary>
		/// Two momentum/energy pairs at 2–3 and 4–5 are flagged true, then speeds 7–8 and times
		/// 9–11 are flagged false. Integers 0, 1 and 6 are unused here, and the Dif table below
		/// fills 0 and 1.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atAthenB_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_MAATABS_S1"), true, UnitType.Momentum, 2),
			new ColInfo(MT.LU("TM_MAATABS_S2"), true, UnitType.KineticEnergy, 3),
			new ColInfo(MT.LU("TM_MAATABS_S3"), true, UnitType.Momentum, 4),
			new ColInfo(MT.LU("TM_MAATABS_S4"), true, UnitType.KineticEnergy, 5),
			new ColInfo(MT.LU("TM_MAATABS_S5"), false, UnitType.Speed, 7),
			new ColInfo(MT.LU("TM_MAATABS_S6"), false, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_MAATABS_S7"), false, UnitType.Time, 9),
			new ColInfo(MT.LU("TM_MAATABS_S8"), false, UnitType.Time, 10),
			new ColInfo(MT.LU("TM_MAATABS_S9"), false, UnitType.Time, 11)
		};

		/// <summary>
		/// Holds every column of the at-A-then-B MKE table plus a new momentum/energy pair at 0–1.
		/// That pair is the only true-flagged entry. The pairs at 2–5, which are true in that
		/// table, are false here. The eleven entries cover 0–5 and 7–11.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atAthenBDif_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_MAATABSD_S1"), true, UnitType.Momentum, 0),
			new ColInfo(MT.LU("TM_MAATABSD_S2"), true, UnitType.KineticEnergy, 1),
			new ColInfo(MT.LU("TM_MAATABSD_S3"), false, UnitType.Momentum, 2),
			new ColInfo(MT.LU("TM_MAATABSD_S4"), false, UnitType.KineticEnergy, 3),
			new ColInfo(MT.LU("TM_MAATABSD_S5"), false, UnitType.Momentum, 4),
			new ColInfo(MT.LU("TM_MAATABSD_S6"), false, UnitType.KineticEnergy, 5),
			new ColInfo(MT.LU("TM_MAATABSD_S7"), false, UnitType.Speed, 7),
			new ColInfo(MT.LU("TM_MAATABSD_S8"), false, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_MAATABSD_S9"), false, UnitType.Time, 9),
			new ColInfo(MT.LU("TM_MAATABSD_S10"), false, UnitType.Time, 10),
			new ColInfo(MT.LU("TM_MAATABSD_S11"), false, UnitType.Time, 11)
		};

		/// <summary>
		/// Acceleration at 6 is flagged true, then speeds at 7 and 8 and one time at 11, all
		/// flagged false. These integers do not follow the other from-A-to-B tables, which use 0–3.
		/// They follow the at-A-then-B SInt numbering, where 7–8 are speeds and 11 is a time.
		/// </summary>
		static ColInfo[] m_aColInfo_Accel_fromAtoB_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_AFATBS_S1"), true, UnitType.Acceleration, 6),
			new ColInfo(MT.LU("TM_AFATBS_S2"), false, UnitType.Speed, 7),
			new ColInfo(MT.LU("TM_AFATBS_S3"), false, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_AFATBS_S4"), false, UnitType.Time, 11),
		};
		/// <summary>
		/// The first eight entries of the at-A-then-B MKE table, with the same units, integers and
		/// flags, under their own keys. The third time at 11 is left out.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atAthenA_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_MAATAAS_S1"), true, UnitType.Momentum, 2),
			new ColInfo(MT.LU("TM_MAATAAS_S2"), true, UnitType.KineticEnergy, 3),
			new ColInfo(MT.LU("TM_MAATAAS_S3"), true, UnitType.Momentum, 4),
			new ColInfo(MT.LU("TM_MAATAAS_S4"), true, UnitType.KineticEnergy, 5),
			new ColInfo(MT.LU("TM_MAATAAS_S5"), false, UnitType.Speed, 7),
			new ColInfo(MT.LU("TM_MAATAAS_S6"), false, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_MAATAAS_S7"), false, UnitType.Time, 9),
			new ColInfo(MT.LU("TM_MAATAAS_S8"), false, UnitType.Time, 10)
		};
		/// <summary>
		/// Mirrors the at-A-then-B Dif table. Momentum/energy at 0–1 are the only true entries,
		/// followed by the pairs at 2–5, speeds 7–8 and times 9–11, all flagged false.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atAthenADif_SInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_MAATAASD_S1"), true, UnitType.Momentum, 0),
			new ColInfo(MT.LU("TM_MAATAASD_S2"), true, UnitType.KineticEnergy, 1),
			new ColInfo(MT.LU("TM_MAATAASD_S3"), false, UnitType.Momentum, 2),
			new ColInfo(MT.LU("TM_MAATAASD_S4"), false, UnitType.KineticEnergy, 3),
			new ColInfo(MT.LU("TM_MAATAASD_S5"), false, UnitType.Momentum, 4),
			new ColInfo(MT.LU("TM_MAATAASD_S6"), false, UnitType.KineticEnergy, 5),
			new ColInfo(MT.LU("TM_MAATAASD_S7"), false, UnitType.Speed, 7),
			new ColInfo(MT.LU("TM_MAATAASD_S8"), false, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_MAATAASD_S9"), false, UnitType.Time, 9),
			new ColInfo(MT.LU("TM_MAATAASD_S10"), false, UnitType.Time, 10),
			new ColInfo(MT.LU("TM_MAATAASD_S11"), false, UnitType.Time, 11)
		};

		/// <summary>
		/// Same layout as the at-A SInt speed table, with speed at 4 flagged true and time at 6
		/// flagged false, under different keys. The DInt acceleration table below also uses 4 for a
		/// speed and 6 for a time.
		/// </summary>
		static ColInfo[] m_aColInfo_Speed_atA_DInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_SAAAD_S1"), true, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_SAAAD_S2"), false, UnitType.Time, 6)
		};
		/// <summary>
		/// Momentum at 0 and energy at 1 are flagged true, then speed at 4 and time at 6 are
		/// flagged false. The integers and flags are the same as in the at-A SInt MKE table; only
		/// the keys differ.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atA_DInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_MAAD_S1"), true, UnitType.Momentum, 0),
			new ColInfo(MT.LU("TM_MAAD_S2"), true, UnitType.KineticEnergy, 1),
			new ColInfo(MT.LU("TM_MAAD_S3"), false, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_MAAD_S4"), false, UnitType.Time, 6)
		};
		/// <summary>
		/// Acceleration at 2 is flagged true, then two speeds at 3–4 and three times at 5–7, all
		/// flagged false. The integers 2 through 7 each appear once.
		/// </summary>
		static ColInfo[] m_aColInfo_Accel_atA_DInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_AAAD_S1"), true, UnitType.Acceleration, 2),
			new ColInfo(MT.LU("TM_AAAD_S2"), false, UnitType.Speed, 3),
			new ColInfo(MT.LU("TM_AAAD_S3"), false, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_AAAD_S4"), false, UnitType.Time, 5),
			new ColInfo(MT.LU("TM_AAAD_S5"), false, UnitType.Time, 6),
			new ColInfo(MT.LU("TM_AAAD_S6"), false, UnitType.Time, 7)
		};
		/// <summary>
		/// Two-gate version of the table above. Each second-gate integer is the first-gate one plus
		/// 6: acceleration 2 becomes 8, speeds 3 and 4 become 9 and 10, and times 5, 6 and 7 become
		/// 11, 12 and 13. Entries are grouped by unit rather than by gate, which is why the times
		/// run 5, 6, 11, 12, 7, 13.
		/// </summary>
		static ColInfo[] m_aColInfo_Accel_atAorB_DInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_AAAOBD_S1"), true, UnitType.Acceleration, 2),
			new ColInfo(MT.LU("TM_AAAOBD_S2"), true, UnitType.Acceleration, 8),
			new ColInfo(MT.LU("TM_AAAOBD_S3"), false, UnitType.Speed, 3),
			new ColInfo(MT.LU("TM_AAAOBD_S4"), false, UnitType.Speed, 4),
			new ColInfo(MT.LU("TM_AAAOBD_S5"), false, UnitType.Speed, 9),
			new ColInfo(MT.LU("TM_AAAOBD_S6"), false, UnitType.Speed, 10),
			new ColInfo(MT.LU("TM_AAAOBD_S7"), false, UnitType.Time, 5),
			new ColInfo(MT.LU("TM_AAAOBD_S8"), false, UnitType.Time, 6),
			new ColInfo(MT.LU("TM_AAAOBD_S9"), false, UnitType.Time, 11),
			new ColInfo(MT.LU("TM_AAAOBD_S10"), false, UnitType.Time, 12),
			new ColInfo(MT.LU("TM_AAAOBD_S11"), false, UnitType.Time, 7),
			new ColInfo(MT.LU("TM_AAAOBD_S12"), false, UnitType.Time, 13)
		};
		/// <summary>
		/// Same twelve-entry grouping as the at-A-or-B DInt table, with every integer one lower:
		/// accelerations 1 and 7, speeds 2, 3, 8 and 9, and times 4, 5, 10, 11, 6 and 12. Integer 0
		/// is left free, and the Dif table below uses it.
		/// </summary>
		static ColInfo[] m_aColInfo_Accel_atAthenB_DInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_AAATABD_S1"), true, UnitType.Acceleration, 1),
			new ColInfo(MT.LU("TM_AAATABD_S2"), true, UnitType.Acceleration, 7),
			new ColInfo(MT.LU("TM_AAATABD_S3"), false, UnitType.Speed, 2),
			new ColInfo(MT.LU("TM_AAATABD_S4"), false, UnitType.Speed, 3),
			new ColInfo(MT.LU("TM_AAATABD_S5"), false, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_AAATABD_S6"), false, UnitType.Speed, 9),
			new ColInfo(MT.LU("TM_AAATABD_S7"), false, UnitType.Time, 4),
			new ColInfo(MT.LU("TM_AAATABD_S8"), false, UnitType.Time, 5),
			new ColInfo(MT.LU("TM_AAATABD_S9"), false, UnitType.Time, 10),
			new ColInfo(MT.LU("TM_AAATABD_S10"), false, UnitType.Time, 11),
			new ColInfo(MT.LU("TM_AAATABD_S11"), false, UnitType.Time, 6),
			new ColInfo(MT.LU("TM_AAATABD_S12"), false, UnitType.Time, 12)
		};

		/// <summary>
		/// Adds an acceleration at 0 as the only true entry. The accelerations at 1 and 7, true in
		/// the table above, are false here. The other entries repeat that table's integers, giving
		/// thirteen in all.
		/// </summary>
		static ColInfo[] m_aColInfo_Accel_atAthenBDif_DInt = new ColInfo[] {
			new ColInfo(MT.LU("TM_AAATABDD_S1"), true, UnitType.Acceleration, 0),
			new ColInfo(MT.LU("TM_AAATABDD_S2"), false, UnitType.Acceleration, 1),
			new ColInfo(MT.LU("TM_AAATABDD_S3"), false, UnitType.Acceleration, 7),
			new ColInfo(MT.LU("TM_AAATABDD_S4"), false, UnitType.Speed, 2),
			new ColInfo(MT.LU("TM_AAATABDD_S5"), false, UnitType.Speed, 3),
			new ColInfo(MT.LU("TM_AAATABDD_S6"), false, UnitType.Speed, 8),
			new ColInfo(MT.LU("TM_AAATABDD_S7"), false, UnitType.Speed, 9),
			new ColInfo(MT.LU("TM_AAATABDD_S8"), false, UnitType.Time, 4),
			new ColInfo(MT.LU("TM_AAATABDD_S9"), false, UnitType.Time, 5),
			new ColInfo(MT.LU("TM_AAATABDD_S10"), false, UnitType.Time, 10),
			new ColInfo(MT.LU("TM_AAATABDD_S11"), false, UnitType.Time, 11),
			new ColInfo(MT.LU("TM_AAATABDD_S12"), false, UnitType.Time, 6),
			new ColInfo(MT.LU("TM_AAATABDD_S13"), false, UnitType.Time, 12)
		};

		/// <summary>
		/// One true distance column at integer 4. Across the picket and pulley tables that follow,
		/// the integers share one numbering: 0 acceleration, 1 momentum, 2 kinetic energy, 3 speed,
		/// 4 distance.
		/// </summary>
		static ColInfo[] m_aColInfo_Distance_atA_Picket = new ColInfo[] {
			new ColInfo(MT.LU("TM_PFD_S1"), true, UnitType.Distance, 4),
		};
		/// <summary>
		/// Same unit, flag and integer 4 as the picket distance table; only the key differs. The
		/// pulley and picket TInfo entries each select their own table.
		/// </summary>
		static ColInfo[] m_aColInfo_Distance_atA_Pulley = new ColInfo[] {
			new ColInfo(MT.LU("TM_PD_S1"), true, UnitType.Distance, 4),
		};
		/// <summary>
		/// One true speed column at integer 3, the same integer the picket MKE table gives its
		/// speed entry.
		/// </summary>
		static ColInfo[] m_aColInfo_Speed_atA_Picket = new ColInfo[] {
			new ColInfo(MT.LU("TM_TM_PFV_S1"), true, UnitType.Speed, 3),
		};
		/// <summary>
		/// Pulley version of the table above, with the same unit, flag and integer 3.
		/// </summary>
		static ColInfo[] m_aColInfo_Speed_atA_Pulley = new ColInfo[] {
			new ColInfo(MT.LU("TM_PV_S1"), true, UnitType.Speed, 3),
		};
		/// <summary>
		/// One true acceleration column at integer 0, the only entry.
		/// </summary>
		static ColInfo[] m_aColInfo_Accel_atA_Picket = new ColInfo[] {
			new ColInfo(MT.LU("TM_PFA_S1"), true, UnitType.Acceleration, 0),
		};
		/// <summary>
		/// The same single acceleration entry at 0 as the picket table, under the pulley key.
		/// </summary>
		static ColInfo[] m_aColInfo_Accel_atA_Pulley = new ColInfo[] {
			new ColInfo(MT.LU("TM_PA_S1"), true, UnitType.Acceleration, 0),
		};
		/// <summary>
		/// Momentum at 1 and kinetic energy at 2 are flagged true, plus a speed at 3 flagged false,
		/// reusing the speed integer of the picket speed table.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atA_Picket = new ColInfo[] {
			new ColInfo(MT.LU("TM_PFM_S1"), true, UnitType.Momentum, 1),
			new ColInfo(MT.LU("TM_PFM_S2"), true, UnitType.KineticEnergy, 2),
			new ColInfo(MT.LU("TM_PFM_S3"), false, UnitType.Speed, 3)
		};
		/// <summary>
		/// Same three entries, units, flags and integers as the picket MKE table; only the keys
		/// differ.
		/// </summary>
		static ColInfo[] m_aColInfo_MKE_atA_Pulley = new ColInfo[] {
			new ColInfo(MT.LU("TM_PM_S1"), true, UnitType.Momentum, 1),
			new ColInfo(MT.LU("TM_PM_S2"), true, UnitType.KineticEnergy, 2),
			new ColInfo(MT.LU("TM_PM_S3"), false, UnitType.Speed, 3)
		};

		/// <summary>
		/// One time column at 0 and one UnitType.Discrete column at 1, both flagged true. The two
		/// raw tables are the only ones in this file that use Discrete.
		/// </summary>
		static ColInfo[] m_aColInfo_Raw_atA = new ColInfo[] {
			new ColInfo(MT.LU("TM_RAA_S1"), true, UnitType.Time, 0),
			new ColInfo(MT.LU("TM_RAA_S2"), true, UnitType.Discrete, 1)
		};
		/// <summary>
		/// Extends the raw at-A layout with a second Discrete column at integer 2, keeping a single
		/// time column at 0. In the TInfo list below, the first integer groups entries by property
		/// (1 time, 2 distance, 3 speed, 4 acceleration, 5 MKE, 6 raw), and the second counts
		/// locations within each group from 1. The third integer follows the equipment: None, SInt
		/// and Gap use 1, DInt 2, Picket 3 and Pulley 4. Every entry whose three parameters are all
		/// None has -1 as its fourth and fifth integers.
		/// </summary>
		static ColInfo[] m_aColInfo_Raw_atAorB = new ColInfo[] {
			new ColInfo(MT.LU("TM_RAAOB_S1"), true, UnitType.Time, 0),
			new ColInfo(MT.LU("TM_RAAOB_S2"), true, UnitType.Discrete, 1),
			new ColInfo(MT.LU("TM_RAAOB_S3"), true, UnitType.Discrete, 2)
		};

		//Measurement types:
		static TInfo[] m_aTInfo = new TInfo[] {
           //Time Measurements...
			new TInfo(
				TMType.Time_atA, PropMeasure.Time, LocMeasure.atA, EquipUsed.None,
				1, 1, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Time_atA
			),

			new TInfo(
				TMType.Time_atAorB, PropMeasure.Time, LocMeasure.atAorB, EquipUsed.None,
				1, 2, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Time_atAorB
			),

			new TInfo(
				TMType.Time_fromAtoB, PropMeasure.Time, LocMeasure.fromAtoB, EquipUsed.None,
				1, 3, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Time_fromAtoB
			),

			new TInfo(
				TMType.Time_atAthenB, PropMeasure.Time, LocMeasure.atAthenB, EquipUsed.None,
				1, 4, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Time_atAthenB
			),

			new TInfo(
				TMType.Time_edgeAtoA, PropMeasure.Time, LocMeasure.edgeAtoA, EquipUsed.None,
				1, 5, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Time_edgeAtoA
			),

			new TInfo(
				TMType.Time_edgeAtoAD2, PropMeasure.Time, LocMeasure.edgeAtoAD2, EquipUsed.None,
				1, 6, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Time_edgeAtoAD2
			),
           
           //Distance Measurements...
			new TInfo(
				TMType.Distance_atA_Picket, PropMeasure.Distance, LocMeasure.atA, EquipUsed.Picket,
				2, 1, 3, 0, 3,
				DialogTimingWizard.Param.PPitch, DialogTimingWizard.Param.PInc, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Dist, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Distance_atA_Picket
			),

			new TInfo(
				TMType.Distance_atA_Pulley, PropMeasure.Distance, LocMeasure.atA, EquipUsed.Pulley,
				2, 1, 4, -1, -1,
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Dist, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Distance_atA_Pulley
			),
           
			//Speed Measurements...
           new TInfo(
				TMType.Speed_atA_SInt, PropMeasure.Speed, LocMeasure.atA, EquipUsed.SInt,
				3, 1, 1, 1, 0,
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Speed_atA_SInt
			),

			new TInfo(
				TMType.Speed_atA_DInt, PropMeasure.Speed, LocMeasure.atA, EquipUsed.DInt,
				3, 1, 2, 2, 1,
				DialogTimingWizard.Param.DICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Speed_atA_DInt
			),

			new TInfo(
				TMType.Speed_atA_Picket, PropMeasure.Speed, LocMeasure.atA, EquipUsed.Picket,
				3, 1, 3, 3, 3,
				DialogTimingWizard.Param.PPitch, DialogTimingWizard.Param.PInc, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Speed_atA_Picket
			),

			new TInfo(
				TMType.Speed_atA_Pulley, PropMeasure.Speed, LocMeasure.atA, EquipUsed.Pulley,
				3, 1, 4, -1, -1,
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Speed_atA_Pulley
			),

			new TInfo(
				TMType.Speed_atAorB_SInt, PropMeasure.Speed, LocMeasure.atAorB, EquipUsed.SInt, 
				3, 2, 1, 4, 0, 
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Speed_atAorB_SInt
			),

			new TInfo(
				TMType.Speed_fromAtoB_Gap, PropMeasure.Speed, LocMeasure.fromAtoB, EquipUsed.Gap,
				3, 3, 1, 5, 2, 
				DialogTimingWizard.Param.DistAB, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Speed_fromAtoB_Gap
			), 

			new TInfo(
				TMType.Speed_atAthenB_SInt, PropMeasure.Speed, LocMeasure.atAthenB, EquipUsed.SInt, 
				3, 4, 1, 6, 0,
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Speed_atAthenB_SInt
			),

           //Acceleration Measurements...
			new TInfo(
				TMType.Accel_atA_DInt, PropMeasure.Accel, LocMeasure.atA, EquipUsed.DInt,
				4, 1, 2, 7, 1, 
				DialogTimingWizard.Param.DICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Accl, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Accel_atA_DInt
			),

            new TInfo(
				TMType.Accel_atA_Picket, PropMeasure.Accel, LocMeasure.atA, EquipUsed.Picket,
				4, 1, 3, 8, 3, 
				DialogTimingWizard.Param.PPitch, DialogTimingWizard.Param.PInc, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Dist, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Accel_atA_Picket
			),

			new TInfo(
				TMType.Accel_atA_Pulley, PropMeasure.Accel, LocMeasure.atA, EquipUsed.Pulley,
				4, 1, 4, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Dist, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Accel_atA_Pulley
			),

			new TInfo(
				TMType.Accel_atAorB_DInt, PropMeasure.Accel, LocMeasure.atAorB, EquipUsed.DInt, 
				4, 2, 2, 9, 1,
				DialogTimingWizard.Param.DICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Accl, DialogTimingWizard.DUnit.None,
				m_aColInfo_Accel_atAorB_DInt
			),

			new TInfo(
				TMType.Accel_fromAtoB_SInt, PropMeasure.Accel, LocMeasure.fromAtoB, EquipUsed.SInt,
				4, 3, 1, 10, 0, 
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Accl, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Accel_fromAtoB_SInt
			), 

			new TInfo(
				TMType.Accel_atAthenB_DInt, PropMeasure.Accel, LocMeasure.atAthenB, EquipUsed.DInt, 
				4, 4, 2, 11, 1, 
				DialogTimingWizard.Param.DICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Accl, DialogTimingWizard.DUnit.None,
				m_aColInfo_Accel_atAthenB_DInt
			),

			new TInfo(
				TMType.Accel_atAthenBDif_DInt, PropMeasure.Accel, LocMeasure.atAthenBDif, EquipUsed.DInt, 
				4, 5, 2, 12, 1, 
				DialogTimingWizard.Param.DICLen, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Accl, DialogTimingWizard.DUnit.None, 
				m_aColInfo_Accel_atAthenBDif_DInt
			),

           //Momentum and Kinetic Energy Measurements
			new TInfo(
				TMType.MKE_atA_SInt, PropMeasure.MKE, LocMeasure.atA, EquipUsed.SInt, 
				5, 1, 1, 13, 4, 
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE,
				m_aColInfo_MKE_atA_SInt
			),
        
			new TInfo(
				TMType.MKE_atA_DInt, PropMeasure.MKE, LocMeasure.atA, EquipUsed.DInt,
				5, 1, 2, 14, 5, 
				DialogTimingWizard.Param.DICLen, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.None, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE, 
				m_aColInfo_MKE_atA_DInt
			),

			new TInfo(
				TMType.MKE_atA_Picket, PropMeasure.MKE, LocMeasure.atA, EquipUsed.Picket,
				5, 1, 3, 15, 7, 
				DialogTimingWizard.Param.PPitch, DialogTimingWizard.Param.PInc, DialogTimingWizard.Param.MssA,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE,
				m_aColInfo_MKE_atA_Picket
			),

			new TInfo(
				TMType.MKE_atA_Pulley, PropMeasure.MKE, LocMeasure.atA, EquipUsed.Pulley,
				5, 1, 4, 16, 8,
				DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE,
				m_aColInfo_MKE_atA_Pulley
			),

			new TInfo(
				TMType.MKE_atAorB_SInt, PropMeasure.MKE, LocMeasure.atAorB, EquipUsed.SInt,
				5, 2, 1, 17, 4, 
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.MssB, 
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE,
				m_aColInfo_MKE_atAorB_SInt
			),

			new TInfo(
				TMType.MKE_fromAtoB_Gap, PropMeasure.MKE, LocMeasure.fromAtoB, EquipUsed.Gap,
				5, 3, 1, 18, 6, 
				DialogTimingWizard.Param.DistAB, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE,
				m_aColInfo_MKE_fromAtoB_Gap
			), 

			new TInfo(
				TMType.MKE_atAthenA_SInt, PropMeasure.MKE, LocMeasure.atAthenA, EquipUsed.SInt,
				5, 4, 1, 19, 4,
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE, 
				m_aColInfo_MKE_atAthenA_SInt
			),

			new TInfo(
				TMType.MKE_atAthenADif_SInt, PropMeasure.MKE, LocMeasure.atAthenADif, EquipUsed.SInt,
				5, 5, 1, 20, 4,
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE,
				m_aColInfo_MKE_atAthenADif_SInt
			),

			new TInfo(
				TMType.MKE_atAthenB_SInt, PropMeasure.MKE, LocMeasure.atAthenB, EquipUsed.SInt,
				5, 6, 1, 21, 4, 
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.MssB,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE,
				m_aColInfo_MKE_atAthenB_SInt
			),

			new TInfo(
				TMType.MKE_atAthenBDif_SInt, PropMeasure.MKE, LocMeasure.atAthenBDif, EquipUsed.SInt,
				5, 7, 1, 22, 4,
				DialogTimingWizard.Param.SICLen, DialogTimingWizard.Param.MssA, DialogTimingWizard.Param.MssB,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.Sped, DialogTimingWizard.DUnit.Mtum, DialogTimingWizard.DUnit.KE, 
				m_aColInfo_MKE_atAthenBDif_SInt
			),
          
			//Raw Input Measurements
			new TInfo(
				TMType.Raw_atA, PropMeasure.RawTime, LocMeasure.atA, EquipUsed.None,
				6, 1, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Raw_atA
			),

			new TInfo(
				TMType.Raw_atAorB, PropMeasure.RawTime, LocMeasure.atAorB, EquipUsed.None,
				6, 2, 1, -1, -1, 
				DialogTimingWizard.Param.None, DialogTimingWizard.Param.None, DialogTimingWizard.Param.None,
				DialogTimingWizard.DUnit.Time, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None, DialogTimingWizard.DUnit.None,
				m_aColInfo_Raw_atAorB
			)
       };

		#endregion
	}
}
