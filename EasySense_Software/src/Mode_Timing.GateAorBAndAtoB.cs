/*
 * Implements several timing modes of Mode_Timing. Each mode works in three steps: a SetupTiming_
 * method picks the state machine that m_nStateMachine names, an ASI_ method turns each gate A/B
 * status and time sample into a measured row, and ShowCalc methods fill a DialogShowCalc with the
 * worked calculation. The ASI_ methods keep their progress in m_nState (and m_nState2 for gate B),
 * along with the start times in m_fTemp0 and m_fTemp20. When a measurement completes, they write
 * its values into m_afSMData and a timestamp into m_tsSMData, and return true. For a row index,
 * the ShowCalcDetails_ methods read DS.afTimingFullData and format it with the unit and conversion
 * tables in DS, after the matching ShowCalcInitial_ method has set the fixed captions and label
 * visibility.
 */
using System;
using System.Text;
using System.Diagnostics; // For Debug.
using System.Windows.Forms; // For MessageBox.
using JalreNex;

namespace EasySense_Software
{
    public partial class Mode_Timing : Mode_GraphBase
    {
        /// <summary>
        /// Sets up the calculation dialog for momentum and kinetic energy at gate A: it chooses
        /// which numbered labels show and gives the fixed ones localized captions looked up by key
        /// through MT.LU.
        /// </summary>
        private void ShowCalcInitial_MKE_atA_SInt(DialogShowCalc dlg)
        {
            // Labels 4 and 8 are hidden and the group from 32 to 42 is shown, so the dialog lays
            // out the extra rows that the momentum and energy lines in
            // ShowCalcDetails_MKE_atA_SInt write to.
            dlg.SetLabelsInvisible(new int[2] { 4, 8 });
            dlg.SetLabelsVisible(new int[9] { 42, 41, 40, 38, 37, 36, 34, 33, 32 });

            dlg.SetLabelText(0, MT.LU("TM_MAAS_S5"));
            dlg.SetLabelText(1, MT.LU("TM_MAAS_S6"));
            dlg.SetLabelText(3, MT.LU("TM_MAAS_S7"));
            dlg.SetLabelText(5, MT.LU("TM_MAAS_S8"));
            dlg.SetLabelText(9, MT.LU("TM_MAAS_S9"));

            dlg.SetLabelText(42, MT.LU("TM_MAAS_S10"));
            dlg.SetLabelText(40, MT.LU("TM_MAAS_S11"));
            dlg.SetLabelText(38, MT.LU("TM_MAAS_S12"));
            dlg.SetLabelText(34, MT.LU("TM_MAAS_S13"));
        }

        /// <summary>
        /// Fills the value labels for row nIndex. Label 7 gets mass times speed and label 11 the
        /// momentum from column 0. Label 36 gets the half-mass times speed-squared expression and
        /// label 32 the kinetic energy from column 1. Speed comes from column 4.
        /// </summary>
        private void ShowCalcDetails_MKE_atA_SInt(DialogShowCalc dlg, int nIndex)
        {
            StringBuilder strBu = new StringBuilder();

            // The mass is converted to the user's entered mass unit by multiplying with
            // DS.afMassEnteredConv and is printed unrounded. The speed goes through DS.fToS with
            // its own decimal-place setting. CurrentCulture makes the decimal separator follow the
            // user's locale.
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} x {2} {3}",
                m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                DS.fToS(DS.afTimingFullData[nIndex,4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(7, strBu.ToString());
            // Setting Length to 0 empties the builder so the next AppendFormat starts a new label
            // text instead of adding to the previous one.
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,0], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);
            dlg.SetLabelText(11, strBu.ToString());
            strBu.Length = 0;

            // Shows the kinetic energy formula as (½ m) x (v)², using the same converted mass and
            // formatted speed as the momentum line above.
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²",
                m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], 
                DS.fToS(DS.afTimingFullData[nIndex,4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(36, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex, 1], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);
            dlg.SetLabelText(32, strBu.ToString());
        }

        /// <summary>
        /// Selects the state machine that times gates A and B on their own, and turns on gate B
        /// handling for it.
        /// </summary>
        private void SetupTiming_MKE_atAorB_SInt()
        {
            m_nStateMachine = StateMachine.AtAorB_SInt;
            // Of the setup methods here, only this one sets m_bUseB, and ASI_AtAorB_SInt runs its
            // second switch for gate B only when the flag is true.
            m_bUseB = true;
        }

        /// <summary>
        /// Same layout as the gate A version, plus a second column of labels (12 to 31) for gate
        /// B's momentum and energy.
        /// </summary>
        private void ShowCalcInitial_MKE_atAorB_SInt(DialogShowCalc dlg)
        {
            dlg.SetLabelsInvisible(new int[2] { 4, 8 });
            // m_nMaxColumns is passed as one of the label indices, next to 18 and 13, and the same
            // value is used as a label index for a caption below.
            dlg.SetLabelsVisible(new int[21] { 42, 41, 40, 38, 37, 36, 34, 33, 32, 31, 30, 29, 27, 26, 25, 18, 17, 16, m_nMaxColumns, 13, 12 });

            dlg.SetLabelText(0, MT.LU("TM_MAAOBS_S9"));
            dlg.SetLabelText(1, MT.LU("TM_MAAOBS_S10"));
            dlg.SetLabelText(3, MT.LU("TM_MAAOBS_S11"));
            dlg.SetLabelText(5, MT.LU("TM_MAAOBS_S12"));
            dlg.SetLabelText(9, MT.LU("TM_MAAOBS_S13"));

            dlg.SetLabelText(18, MT.LU("TM_MAAOBS_S14"));
            dlg.SetLabelText(m_nMaxColumns, MT.LU("TM_MAAOBS_S15"));

            dlg.SetLabelText(42, MT.LU("TM_MAAOBS_S16"));
            dlg.SetLabelText(40, MT.LU("TM_MAAOBS_S17"));
            dlg.SetLabelText(38, MT.LU("TM_MAAOBS_S18"));
            dlg.SetLabelText(34, MT.LU("TM_MAAOBS_S19"));

            dlg.SetLabelText(31, MT.LU("TM_MAAOBS_S20"));
            dlg.SetLabelText(27, MT.LU("TM_MAAOBS_S21"));
        }

        /// <summary>
        /// Fills gate A's values (labels 7, 11, 36, 32) from columns 4, 0 and 1, and gate B's
        /// values (labels 16, 12, 29, 25) from columns 5, 2 and 3.
        /// </summary>
        private void ShowCalcDetails_MKE_atAorB_SInt(DialogShowCalc dlg, int nIndex)
        {
            StringBuilder strBu = new StringBuilder();
            // ASI_AtAorB_SInt sets the other gate's values to NaN on each capture, so a row
            // normally carries values for only one gate. A NaN in column 0 is taken to mean gate A
            // has nothing to show for this row.
            if (!float.IsNaN(DS.afTimingFullData[nIndex, 0]))
            {
                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} x {2} {3}",
                    m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                    DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
                dlg.SetLabelText(7, strBu.ToString());
                strBu.Length = 0;
                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                    DS.fToS(DS.afTimingFullData[nIndex, 0], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);
                dlg.SetLabelText(11, strBu.ToString());
                strBu.Length = 0;

                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²",
                    m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                    DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
                dlg.SetLabelText(36, strBu.ToString());
                strBu.Length = 0;
                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                    DS.fToS(DS.afTimingFullData[nIndex, 1], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);
                dlg.SetLabelText(32, strBu.ToString());
            }
            else
            {
                // Blanks gate A's labels so values from a row shown earlier do not stay visible.
                dlg.SetLabelText(7, "");
                dlg.SetLabelText(11, "");
                dlg.SetLabelText(36, "");
                dlg.SetLabelText(32, "");
            }
            // Column 2 decides for gate B in the same way column 0 does for gate A.
            if (!float.IsNaN(DS.afTimingFullData[nIndex, 2]))
            {
                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} x {2} {3}",
                    m_fMassB * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                    DS.fToS(DS.afTimingFullData[nIndex, 5], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
                dlg.SetLabelText(16, strBu.ToString());
                strBu.Length = 0;
                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                    DS.fToS(DS.afTimingFullData[nIndex, 2], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);
                dlg.SetLabelText(12, strBu.ToString());
                strBu.Length = 0;

                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²",
                    m_fMassB * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                    DS.fToS(DS.afTimingFullData[nIndex, 5], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
                dlg.SetLabelText(29, strBu.ToString());
                strBu.Length = 0;
                strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                    DS.fToS(DS.afTimingFullData[nIndex, 3], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);
                dlg.SetLabelText(25, strBu.ToString());
            }
            else
            {
                dlg.SetLabelText(16, "");
                dlg.SetLabelText(12, "");
                dlg.SetLabelText(29, "");
                dlg.SetLabelText(25, "");
            }
        }

        /// <summary>
        /// Runs two independent block-and-unblock timers, one per gate, on the same sample. For
        /// each gate, S0 waits for the gate to read true and S1 waits for it to read false. The
        /// time the gate stayed true becomes the transit time. It returns true if either gate
        /// finished a measurement on this call.
        /// </summary>
        private bool ASI_AtAorB_SInt(bool StatusA, bool StatusB, double fTime)
        {
            bool bReturnValue = false;

            // First do A
            switch (m_nState)
            {
                // Gate A has just become true: the time is saved as the start of its transit.
                case StateType.S0:
                    if (StatusA)
                    {
                        m_fTemp0 = fTime;
                        m_nState = StateType.S1;
                    }
                    break;
                case StateType.S1:
                    // Gate A has cleared, which ends the transit. Until that happens the machine
                    // stays in S1, however many samples arrive.
                    if (!StatusA)
                    {
                        // We have a captured value
                        m_afSMData[(int)DataColumnIndex.TimeA] = (float)(fTime - m_fTemp0);
                        // Speed is the length m_fSICLength over the transit time. For example, a
                        // length of 0.1 and a transit from 2.00 to 2.05 give a time of 0.05 and a
                        // speed of 2.0. With m_fMassA 0.5, that makes momentum 1.0 and kinetic
                        // energy 0.5 x 0.5 x 2.0 x 2.0 = 1.0. A zero interval gives an infinite
                        // speed, because this is floating-point division.
                        m_afSMData[(int)DataColumnIndex.VelocityA] = (float)(m_fSICLength / (fTime - m_fTemp0));
                        m_afSMData[(int)DataColumnIndex.MomentumA] = m_fMassA * m_afSMData[(int)DataColumnIndex.VelocityA];
                        m_afSMData[(int)DataColumnIndex.KEA] = 0.5f * m_fMassA * m_afSMData[(int)DataColumnIndex.VelocityA]
                            * m_afSMData[(int)DataColumnIndex.VelocityA];
                        // Gate B's columns are set to NaN so the row is clearly gate A's.
                        // ShowCalcDetails_MKE_atAorB_SInt checks for this NaN to blank the gate B
                        // labels.
                        m_afSMData[(int)DataColumnIndex.MomentumB] = float.NaN;
                        m_afSMData[(int)DataColumnIndex.KEB] = float.NaN;
                        m_afSMData[(int)DataColumnIndex.VelocityB] = float.NaN;
                        m_afSMData[(int)DataColumnIndex.TimeB] = float.NaN;
                        // The row is stamped at the middle of the transit. TimeSpan counts
                        // 100-nanosecond ticks, so seconds are multiplied by 10,000,000: a
                        // midpoint of 2.025 s becomes 20,250,000 ticks.
                        double dblTemp = (fTime + m_fTemp0) / 2.0;
                        m_tsSMData = new System.TimeSpan((long)(dblTemp * 10000000));
                        m_nState = StateType.S0;
                        bReturnValue = true;
                    }
                    break;
                default:
                    break;
            }
            // Now do B
            if (m_bUseB)
            {
                // Gate B uses its own state (m_nState2) and start time (m_fTemp20), so A and B can
                // each be partway through a transit at the same time.
                switch (m_nState2)
                {
                    case StateType.S0:
                        if (StatusB)
                        {
                            m_fTemp20 = fTime;
                            m_nState2 = StateType.S1;
                        }
                        break;
                    case StateType.S1:
                        if (!StatusB)
                        {
                            // We have a captured value
                            m_afSMData[(int)DataColumnIndex.TimeB] = (float)(fTime - m_fTemp20);
                            m_afSMData[(int)DataColumnIndex.VelocityB] = (float)(m_fSICLength / (fTime - m_fTemp20));
                            m_afSMData[(int)DataColumnIndex.MomentumB] = m_fMassB * m_afSMData[(int)DataColumnIndex.VelocityB];
                            m_afSMData[(int)DataColumnIndex.KEB] = 0.5f * m_fMassB * m_afSMData[(int)DataColumnIndex.VelocityB]
                                * m_afSMData[(int)DataColumnIndex.VelocityB];
                            // If both gates complete on the same call, this branch runs last, so
                            // the row holds B's values with A's set to NaN.
                            m_afSMData[(int)DataColumnIndex.MomentumA] = float.NaN;
                            m_afSMData[(int)DataColumnIndex.KEA] = float.NaN;
                            m_afSMData[(int)DataColumnIndex.VelocityA] = float.NaN;
                            m_afSMData[(int)DataColumnIndex.TimeA] = float.NaN;
                            double dblTemp = (fTime + m_fTemp20) / 2.0;
                            m_tsSMData = new System.TimeSpan((long)(dblTemp * 10000000));
                            m_nState2 = StateType.S0;
                            bReturnValue = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            // True means m_afSMData and m_tsSMData hold a new row. On a false return they are left
            // as they were.
            return bReturnValue;
        }

        /// <summary>
        /// Selects the state machine that measures the interval between successive gate A events.
        /// </summary>
        private void SetupTiming_Time_edgeAtoA()
        {
            m_nStateMachine = StateMachine.Time_AtoA;
        }

        /// <summary>
        /// Every call where StatusA is true counts as an event. The first one only records the
        /// time. Each later one reports the time since the previous event in column 0, stamped at
        /// the middle of that interval. StatusB is not used.
        /// </summary>
        private bool ASI_Time_AtoA(bool StatusA, bool StatusB, double fTime)
        {
            bool bReturnValue = false;

            // We have a captured value
            if (StatusA)
            {
                // The first event has no earlier time to measure against, so it only moves the
                // machine to S1.
                if (m_nState == StateType.S0)
                {
                    m_nState = StateType.S1;
                }
                else
                {
                    // For example, events at 1.0 and 1.5 give an interval of 0.5, stamped at 1.25
                    // s.
                    m_afSMData[0] = (float)(fTime - m_fTemp0);
                    double dblTemp = (fTime + m_fTemp0) / 2.0;
                    m_tsSMData = new System.TimeSpan((long)(dblTemp * 10000000));
                    bReturnValue = true;
                }
                // The start time is updated on every event, including the first, so each interval
                // starts at the event just before it.
                m_fTemp0 = fTime;
            }
            return bReturnValue;
        }

        private void SetupTiming_Time_edgeAtoAD2()
        {
            m_nStateMachine = StateMachine.Time_AtoADiv2;
        }

        /// <summary>
        /// Measures across two gate A events at a time. S0 stores the first time, S1 lets one event
        /// pass, and S2 records the time since the stored one. After a record, the machine goes
        /// back to S1, so every second event produces a record.
        /// </summary>
        private bool ASI_Time_AtoADiv2(bool StatusA, bool StatusB, double fTime)
        {
            bool bReturnValue = false;

            // We have a captured value
            if (StatusA)
            {
                switch (m_nState)
                {
                    // First event after setup: its time becomes the reference and nothing is
                    // reported yet.
                    case StateType.S0:
                        m_fTemp0 = fTime;
                        m_nState = StateType.S1;
                        break;
                    // This event is skipped. The reported interval then spans it and reaches the
                    // event after it.
                    case StateType.S1:
                        m_nState = StateType.S2;
                        break;
                    // For example, events at 1.0 (stored), 1.4 (skipped) and 1.9 record 0.9,
                    // stamped at 1.45 s. Then 2.3 is skipped and 2.8 records 0.9 from the 1.9
                    // start.
                    case StateType.S2:
                        m_afSMData[0] = (float)(fTime - m_fTemp0);
                        double dblTemp = (fTime + m_fTemp0) / 2.0;
                        m_tsSMData = new System.TimeSpan((long)(dblTemp * 10000000));
                        m_fTemp0 = fTime;
                        bReturnValue = true;
                        m_nState = StateType.S1;
                        break;
                    default:
                        break;
                }
            }
            return bReturnValue;
        }

        /// <summary>
        /// The time, speed and energy variants of the gate A to gate B gap all use the same
        /// AtoB_Gap state machine, and they differ only in how the dialog shows the row.
        /// </summary>
        private void SetupTiming_Time_fromAtoB()
        {
            m_nStateMachine = StateMachine.AtoB_Gap;
        }

        private void SetupTiming_Speed_fromAtoB_Gap()
        {
            m_nStateMachine = StateMachine.AtoB_Gap;
        }

        /// <summary>
        /// Sets only the fixed captions. Unlike the energy layouts, it does not change which labels
        /// are visible.
        /// </summary>
        private void ShowCalcInitial_Speed_fromAtoB_Gap(DialogShowCalc dlg)
        {
            dlg.SetLabelText(0, MT.LU("TM_SFATB_S3"));
            dlg.SetLabelText(1,MT.LU("TM_SFATB_S4"));
            dlg.SetLabelText(3, MT.LU("TM_SFATB_S5"));
            dlg.SetLabelText(4, MT.LU("TM_SFATB_S6"));
            dlg.SetLabelText(5, MT.LU("TM_SFATB_S7"));
            dlg.SetLabelText(9, MT.LU("TM_SFATB_S8"));
        }

        /// <summary>
        /// Shows the distance, the gap time from column 3 and the speed from column 2. These are
        /// the indices where ASI_AtoB_Gap writes time and speed into m_afSMData.
        /// </summary>
        private void ShowCalcDetails_Speed_fromAtoB_Gap(DialogShowCalc dlg, int nIndex)
        {
            StringBuilder strBu = new StringBuilder();

            // m_fDistanceAtoB is converted with the entered large-length factor and unit, and it
            // is printed without DS.fToS rounding.
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                m_fDistanceAtoB * DS.afLargeLengthEnteredConv[DS.nLargeLengthEnteredIndex], DS.astrLargeLengthEnteredUnit[DS.nLargeLengthEnteredIndex]);
            dlg.SetLabelText(7, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex, 3], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);
            dlg.SetLabelText(8, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,2], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(11, strBu.ToString());
        }

        private void SetupTiming_MKE_fromAtoB_Gap()
        {
            m_nStateMachine = StateMachine.AtoB_Gap;
        }

        private void ShowCalcInitial_MKE_fromAtoB_Gap(DialogShowCalc dlg)
        {
            dlg.SetLabelsInvisible(new int[2] { 4, 8 });
            dlg.SetLabelsVisible(new int[9] { 42, 41, 40, 38, 37, 36, 34, 33, 32 });

            dlg.SetLabelText(0, MT.LU("TM_MFATB_S5"));
            dlg.SetLabelText(1, MT.LU("TM_MFATB_S6"));
            dlg.SetLabelText(3, MT.LU("TM_MFATB_S7"));
            dlg.SetLabelText(5, MT.LU("TM_MFATB_S8"));
            dlg.SetLabelText(9, MT.LU("TM_MFATB_S9"));

            dlg.SetLabelText(42, MT.LU("TM_MFATB_S10"));
            dlg.SetLabelText(40, MT.LU("TM_MFATB_S11"));
            dlg.SetLabelText(38, MT.LU("TM_MFATB_S12"));
            dlg.SetLabelText(34, MT.LU("TM_MFATB_S13"));
        }

        /// <summary>
        /// Same momentum and energy layout as the gate A version, but it reads speed from column 2
        /// instead of column 4, with momentum in column 0 and kinetic energy in column 1.
        /// </summary>
        private void ShowCalcDetails_MKE_fromAtoB_Gap(DialogShowCalc dlg, int nIndex)
        {
            StringBuilder strBu = new StringBuilder();

            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} x {2} {3}",
                m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                DS.fToS(DS.afTimingFullData[nIndex,2], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(7, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,0], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);
            dlg.SetLabelText(11, strBu.ToString());
            strBu.Length = 0;

            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²",
                m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], 
                DS.fToS(DS.afTimingFullData[nIndex,2], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(36, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,1], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);
            dlg.SetLabelText(32, strBu.ToString());
        }

        /// <summary>
        /// Times the travel from gate A to gate B. The machine starts when A reads true and
        /// finishes when B reads true after having been false. It then stores time (3), speed (2),
        /// momentum (0) and kinetic energy (1) in m_afSMData.
        /// </summary>
        private bool ASI_AtoB_Gap(bool StatusA, bool StatusB, double fTime)
        {
            bool bReturnValue = false;
            switch (m_nState)
            {
                // A start is armed only by gate A. Gate B alone in S0 is ignored.
                case StateType.S0:
                    if (StatusA)
                    {
                        m_fTemp0 = fTime;
                        // If B is already true when A triggers, the machine goes to S1 and waits
                        // for B to clear, so a gate that was blocked beforehand is not taken as
                        // the arrival.
                        if (StatusB)
                        {
                            m_nState = StateType.S1;
                        }
                        else
                        {
                            m_nState = StateType.S2;
                        }
                    }
                    break;
                case StateType.S1:
                    // Once B clears, the machine moves to S2, where the next true on B ends the
                    // measurement.
                    if (!StatusB)
                    {
                        m_nState = StateType.S2;
                    }
                    break;
                case StateType.S2:
                    if (StatusB)
                    {
                        // Gap time is the arrival at B minus the start at A. For example, a start
                        // at 3.0, an arrival at 3.25 and a distance of 0.5 give 0.25 and a speed
                        // of 2.0. With m_fMassA 0.2, momentum is 0.4 and kinetic energy is 0.5 x
                        // 0.2 x 2.0 x 2.0 = 0.4. The stamp is 3.125 s, or 31,250,000 ticks.
                        m_afSMData[3] = (float)(fTime - m_fTemp0);
                        m_afSMData[2] = (float)(m_fDistanceAtoB / (fTime - m_fTemp0));
                        m_afSMData[0] = m_afSMData[2] * m_fMassA;
                        m_afSMData[1] = 0.5f * m_fMassA * 
                            m_afSMData[2] * m_afSMData[2];
                        m_nState = StateType.S0;
                        double dblTemp = (fTime + m_fTemp0) / 2.0;
                        m_tsSMData = new System.TimeSpan((long)(dblTemp * 10000000));
                        bReturnValue = true;
                    }
                    break;
                default:
                    break;
            }
            return bReturnValue;
        }

        /// <summary>
        /// The time, speed and both energy setups for A then B select the same AtAthenB_SInt state
        /// machine.
        /// </summary>
        private void SetupTiming_Time_atAthenB()
        {
            m_nStateMachine = StateMachine.AtAthenB_SInt;
        }

        private void SetupTiming_Speed_atAthenB_SInt()
        {
            m_nStateMachine = StateMachine.AtAthenB_SInt;
        }

        /// <summary>
        /// Shows the second column of labels (12 to 18, with m_nMaxColumns as an index) so that
        /// gate A's and gate B's speeds can be shown side by side.
        /// </summary>
        private void ShowCalcInitial_Speed_atAthenB_SInt(DialogShowCalc dlg)
        {
            dlg.SetLabelsVisible(new int[7] { 18, 17, 16, 15, m_nMaxColumns, 13, 12 });
            
            dlg.SetLabelText(0, MT.LU("TM_SAATABS_S6"));
            dlg.SetLabelText(1, MT.LU("TM_SAATABS_S7"));
            dlg.SetLabelText(3, MT.LU("TM_SAATABS_S8"));
            dlg.SetLabelText(4, MT.LU("TM_SAATABS_S9"));
            dlg.SetLabelText(5, MT.LU("TM_SAATABS_S10"));
            dlg.SetLabelText(9, MT.LU("TM_SAATABS_S11"));
            
            dlg.SetLabelText(18, MT.LU("TM_SAATABS_S12"));
            dlg.SetLabelText(m_nMaxColumns, MT.LU("TM_SAATABS_S13"));
        }

        /// <summary>
        /// Each gate's speed is shown as length over time. Gate A uses time column 9 and speed
        /// column 7 (labels 7, 8 and 11). Gate B uses time column 10 and speed column 8 (labels 16,
        /// 15 and 12).
        /// </summary>
        private void ShowCalcDetails_Speed_atAthenB_SInt(DialogShowCalc dlg, int nIndex)
        {
            StringBuilder strBu = new StringBuilder();
        
            // m_fSICLength is converted with the entered small-length factor and unit, and the
            // same value is written for both gates.
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                m_fSICLength * DS.afSmallLengthEnteredConv[DS.nSmallLengthEnteredIndex], 
                DS.astrSmallLengthEnteredUnit[DS.nSmallLengthEnteredIndex]);
            dlg.SetLabelText(7, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex, 9], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);
            dlg.SetLabelText(8, strBu.ToString());
            strBu.Length = 0;
            
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(11, strBu.ToString());
            strBu.Length = 0;
        
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                m_fSICLength * DS.afSmallLengthEnteredConv[DS.nSmallLengthEnteredIndex], DS.astrSmallLengthEnteredUnit[DS.nSmallLengthEnteredIndex]);
            dlg.SetLabelText(16, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,10], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);
            dlg.SetLabelText(15, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(12, strBu.ToString());
        }

        private void SetupTiming_MKE_atAthenB_SInt()
        {
            m_nStateMachine = StateMachine.AtAthenB_SInt;
        }

        /// <summary>
        /// Same label set as the gate A or gate B energy layout, with captions taken from the A
        /// then B set of localized keys.
        /// </summary>
        private void ShowCalcInitial_MKE_atAthenB_SInt(DialogShowCalc dlg)
        {
            dlg.SetLabelsInvisible(new int[2] { 4, 8 });
            dlg.SetLabelsVisible(new int[21] {42, 41, 40, 38, 37, 36, 34, 33, 32, 31, 30, 29, 27, 26, 25, 18, 17, 16, m_nMaxColumns, 13, 12} );
            
            dlg.SetLabelText(0, MT.LU("TM_MAATABS_S10"));
            dlg.SetLabelText(1, MT.LU("TM_MAATABS_S11"));
            dlg.SetLabelText(3, MT.LU("TM_MAATABS_S12"));
            dlg.SetLabelText(5, MT.LU("TM_MAATABS_S13"));
            dlg.SetLabelText(9, MT.LU("TM_MAATABS_S14"));
            
            dlg.SetLabelText(18, MT.LU("TM_MAATABS_S15"));
            dlg.SetLabelText(m_nMaxColumns, MT.LU("TM_MAATABS_S16"));
            
            dlg.SetLabelText(42, MT.LU("TM_MAATABS_S17"));
            dlg.SetLabelText(40, MT.LU("TM_MAATABS_S18"));
            dlg.SetLabelText(38, MT.LU("TM_MAATABS_S19"));
            dlg.SetLabelText(34, MT.LU("TM_MAATABS_S20"));

            dlg.SetLabelText(31, MT.LU("TM_MAATABS_S21"));
            dlg.SetLabelText(27, MT.LU("TM_MAATABS_S22"));
        }

        /// <summary>
        /// Unlike the A or B version, this one does not check for NaN and always fills both gates.
        /// Gate A uses speed column 7, momentum 2 and kinetic energy 3. Gate B uses speed column 8,
        /// momentum 4 and kinetic energy 5.
        /// </summary>
        private void ShowCalcDetails_MKE_atAthenB_SInt(DialogShowCalc dlg, int nIndex)
        {
            StringBuilder strBu = new StringBuilder();
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} x {2} {3}",
                m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                DS.fToS(DS.afTimingFullData[nIndex,7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(7, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,2], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);
            dlg.SetLabelText(11, strBu.ToString());
            strBu.Length = 0;
            
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²",
                m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], 
                DS.fToS(DS.afTimingFullData[nIndex,7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(36, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,3], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);
            dlg.SetLabelText(32, strBu.ToString());
            strBu.Length = 0;

            // Gate B's lines use m_fMassB, so the two gates can carry different masses in the same
            // row.
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1} x {2} {3}",
                m_fMassB * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex],
                DS.fToS(DS.afTimingFullData[nIndex,8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(16, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,4], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);
            dlg.SetLabelText(12, strBu.ToString());
            strBu.Length = 0;
            
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²",
                m_fMassB * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], 
                DS.fToS(DS.afTimingFullData[nIndex,8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(29, strBu.ToString());
            strBu.Length = 0;
            strBu.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}",
                DS.fToS(DS.afTimingFullData[nIndex,5], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);
            dlg.SetLabelText(25, strBu.ToString());
        }

        /// <summary>
        /// Selects the same AtAthenB_SInt machine as the other A then B setups. Nothing in this
        /// method sets the variant apart from them.
        /// </summary>
        private void SetupTiming_MKE_atAthenBDif_SInt()
        {
            m_nStateMachine = StateMachine.AtAthenB_SInt;
        }
    }
}
