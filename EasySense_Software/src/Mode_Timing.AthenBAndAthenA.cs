/*
 * Turns light-gate signals into motion results and shows how those results were worked out, for
 * several timing modes of Mode_Timing. Each SetupTiming_ method only picks which state machine
 * (m_nStateMachine) handles the gate signals. ASI_AtAthenB_SInt and ASI_AtAthenA_SInt are those
 * state machines: they are fed gate states with a time, record edge times in shared m_fTemp
 * fields, and when a run finishes they fill m_afSMData and m_tsSMData and return true. For each
 * mode, ShowCalcInitial_ sets the headings and visible labels of a DialogShowCalc.
 * ShowCalcDetails_ then fills the value labels from row nIndex of DS.afTimingFullData, with the
 * unit strings beside each value.
 */
using System;
using System.Text;
using JalreNex;
using System.Windows.Forms;
using System.Globalization;


namespace EasySense_Software
{
    public partial class Mode_Timing : Mode_GraphBase
    {

        #region Timing

        #region KE_atAthenBDif_SInt
        /// <summary>
        /// Sets up the dialog for the two-gate momentum and kinetic energy mode that also shows
        /// differences. Labels 4 and 8 are hidden, and label texts are taken from MT.LU with the
        /// TM_MAATABSD keys.
        /// </summary>
        private void ShowCalcInitial_MKE_atAthenBDif_SInt(DialogShowCalc dlg)
        {
            dlg.SetLabelsInvisible(new int[] { 4, 8 });

            // Besides the A and B momentum and energy rows, the 19 to 24 block is made visible,
            // because ShowCalcDetails_MKE_atAthenBDif_SInt writes the two differences into labels
            // 19 and 22.
            dlg.SetLabelsVisible(new int[] {42,41,40,
                                        38,37,36,
                                        34,33,32,31,30,29,
                                        27,26,25,
                                        18,17,16,14,13,12,
                                        21,20,19,24,23,22});

            dlg.SetLabelText(0, MT.LU("TM_MAATABSD_S12"));
            dlg.SetLabelText(1, MT.LU("TM_MAATABSD_S13"));
            dlg.SetLabelText(3, MT.LU("TM_MAATABSD_S14"));
            dlg.SetLabelText(5, MT.LU("TM_MAATABSD_S15"));
            dlg.SetLabelText(9, MT.LU("TM_MAATABSD_S16"));

            dlg.SetLabelText(18, MT.LU("TM_MAATABSD_S17"));
            // The label index here is the value of m_nMaxColumns, not a fixed number like the
            // other calls.
            dlg.SetLabelText(m_nMaxColumns, MT.LU("TM_MAATABSD_S18"));

            dlg.SetLabelText(42, MT.LU("TM_MAATABSD_S19"));
            dlg.SetLabelText(40, MT.LU("TM_MAATABSD_S20"));
            dlg.SetLabelText(38, MT.LU("TM_MAATABSD_S21"));
            dlg.SetLabelText(34, MT.LU("TM_MAATABSD_S22"));
            dlg.SetLabelText(31, MT.LU("TM_MAATABSD_S23"));
            dlg.SetLabelText(27, MT.LU("TM_MAATABSD_S24"));

            // 21 and 24 are the headings for the difference values placed in 19 and 22.
            dlg.SetLabelText(21, MT.LU("TM_MAATABSD_S25"));
            dlg.SetLabelText(24, MT.LU("TM_MAATABSD_S26"));
        }

        /// <summary>
        /// Fills the value labels for one stored row. The column numbers read here are the same
        /// slot numbers that ASI_AtAthenB_SInt writes into m_afSMData: 7 and 8 for the two
        /// velocities, 2 and 4 for the momenta, 3 and 5 for the kinetic energies, and 0 and 1 for
        /// the differences.
        /// </summary>
        private void ShowCalcDetails_MKE_atAthenBDif_SInt(DialogShowCalc dlg, int nIndex)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();

            //Momentum A

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} x {2} {3}", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            // Label 7 gets the working "mass x velocity". The mass is mass A times the
            // afMassEnteredConv entry at nMassEnteredIndex. It is inserted directly rather than
            // through DS.fToS, so it prints with the default number format of the current culture.
            dlg.SetLabelText(7, sbuilder.ToString());

            // Setting Length to 0 empties the shared builder. Without it, each AppendFormat would
            // add to the previous label's text.
            sbuilder.Length = 0;
            // Label 11 gets the momentum A result from column 2, beside the working in label 7.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 2], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            dlg.SetLabelText(11, sbuilder.ToString());
            sbuilder.Length = 0;

            //Kinetic energy A

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            // Label 36 gets the working ½ m v² for A. It uses the same mass and column 7 velocity
            // as the momentum line, and label 32 gets the result from column 3.
            dlg.SetLabelText(36, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 3], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(32, sbuilder.ToString());
            sbuilder.Length = 0;

            //Momentum B

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} x {2} {3}", m_fMassB * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            // The B rows repeat the A pattern with m_fMassB and the column 8 velocity. The
            // momentum result comes from column 4 into label 12, and the energy result from column
            // 5 into label 25.
            dlg.SetLabelText(16, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            dlg.SetLabelText(12, sbuilder.ToString());
            sbuilder.Length = 0;

            //Kinetic energy B

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²", m_fMassB * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(29, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 5], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(25, sbuilder.ToString());
            sbuilder.Length = 0;

            //Difference

            //Momentum difference
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 0], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            // Label 19 gets the momentum difference from column 0, which is B minus A when written
            // by ASI_AtAthenB_SInt.
            dlg.SetLabelText(19, sbuilder.ToString());
            sbuilder.Length = 0;

            // The kinetic energy difference from column 1 goes to label 22 and uses the KE
            // decimal-place and unit settings.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 1], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(22, sbuilder.ToString());
        }
        #endregion

        #region Accel_fromAtoB_SInt
        /// <summary>
        /// Acceleration between two gates uses the AtAthenB_SInt state machine, which is handled by
        /// ASI_AtAthenB_SInt.
        /// </summary>
        void SetupTiming_Accel_fromAtoB_SInt()
        {
            m_nStateMachine = StateMachine.AtAthenB_SInt;
        }

        /// <summary>
        /// Only headings are set here. No labels are hidden or shown, so the dialog keeps its
        /// default layout.
        /// </summary>
        private void ShowCalcInitial_Accel_fromAtoB_SInt(DialogShowCalc dlg)
        {
            dlg.SetLabelText(0, MT.LU("TM_AFATBS_S5"));
            dlg.SetLabelText(1, MT.LU("TM_AFATBS_S6"));
            dlg.SetLabelText(3, MT.LU("TM_AFATBS_S7"));
            dlg.SetLabelText(4, MT.LU("TM_AFATBS_S8"));
            dlg.SetLabelText(5, MT.LU("TM_AFATBS_S9"));
            dlg.SetLabelText(9, MT.LU("TM_AFATBS_S10"));
        }

        /// <summary>
        /// Shows acceleration as (vB − vA) over the segment time. Columns 8 and 7 are the two
        /// velocities, 11 is the segment time and 6 is the acceleration, matching the m_afSMData
        /// slots of ASI_AtAthenB_SInt.
        /// </summary>
        private void ShowCalcDetails_Accel_fromAtoB_SInt(DialogShowCalc dlg, int nIndex)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();
            // Label 7 gets the velocity change written as "vB − vA". Column 8 comes first so the
            // sign matches the acceleration formula.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} - {2} {3}", DS.fToS(DS.afTimingFullData[nIndex, 8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex], DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(7, sbuilder.ToString());

            sbuilder.Length = 0;
            // Label 8 gets the time between the gate midpoints from column 11, using the time
            // units and decimal places.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 11], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);
            dlg.SetLabelText(8, sbuilder.ToString());

            sbuilder.Length = 0;
            // Label 11 gets the resulting acceleration from column 6.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 6], DS.nAccelerationNDP), DS.strAccelerationUnit[DS.nAccelerationIndex]);
            dlg.SetLabelText(11, sbuilder.ToString());
        }

        /// <summary>
        /// Runs two edge trackers on each call: m_nState follows gate A and m_nState2 follows gate
        /// B. It returns true only on the call where both gates have reported a full
        /// blocked-then-clear pass. On that call it fills m_afSMData slots 0 to 11 and m_tsSMData,
        /// then clears the flags so the next run starts again at gate A.
        /// </summary>
        private bool ASI_AtAthenB_SInt(bool StatusA, bool StatusB, double fTime)
        {
            bool bComplete = false;

            double fTemp1, fTemp2, fTemp3;

            // Gate A tracker. Gate A going high stores m_fTemp0, and gate A going low stores
            // m_fTemp1 and marks A done.
            switch (m_nState)
            {
                case StateType.S0:
                    {
                        // The m_bStateDoneA check makes gate A ignore further passes after its
                        // first one until the results are computed and the flag is cleared.
                        if ((StatusA == true) && (m_bStateDoneA == false))
                        {
                            m_fTemp0 = fTime;
                            m_nState = StateType.S1;
                            // Setting m_bStateAStarted arms the gate B tracker. A B signal seen
                            // before any A signal is ignored.
                            m_bStateAStarted = true;
                        }
                    }
                    break;

                case StateType.S1:
                    {
                        if (StatusA == false)
                        {
                            m_fTemp1 = fTime;
                            m_nState = StateType.S0;
                            m_bStateDoneA = true;
                        }
                    }
                    break;
            }
            // Gate B tracker. It uses the same rising and falling pattern, storing m_fTemp20 and
            // m_fTemp21 and marking B done.
            switch (m_nState2)
            {
                case StateType.S0:
                    {
                        // B needs only m_bStateAStarted, which stays true after A finishes. So B
                        // may start either while A is still blocked or after A has cleared.
                        if ((StatusB == true) && (m_bStateAStarted == true))
                        {
                            m_fTemp20 = fTime;
                            m_nState2 = StateType.S1;
                        }
                    }
                    break;

                case StateType.S1:
                    {
                        if (StatusB == false)
                        {
                            m_fTemp21 = fTime;
                            m_nState2 = StateType.S0;
                            m_bStateDoneB = true;
                        }
                    }
                    break;
            }

            // The results are computed in the same call that completes the second gate, whichever
            // gate that is.
            if ((m_bStateDoneA == true) && (m_bStateDoneB == true))
            {
                // The segment time is the time between the midpoints of the two blocked intervals.
                // For example, A blocked from 1.00 to 1.05 and B from 1.50 to 1.54 give midpoints
                // 1.025 and 1.52, so the segment time is 0.495. The gate times are 0.05 and 0.04.
                fTemp3 = ((m_fTemp21 + m_fTemp20) / 2) - ((m_fTemp1 + m_fTemp0) / 2);
                fTemp1 = m_fTemp1 - m_fTemp0; //Gate timing A 

                fTemp2 = m_fTemp21 - m_fTemp20; //Gate timing B 

                m_afSMData[11] = (float)(fTemp3); //Segment Time

                m_afSMData[9] = (float)(fTemp1); //Time at A
                m_afSMData[10] = (float)(fTemp2); //Time at B

                // Each velocity is m_fSICLength divided by that gate's blocked time. With a length
                // of 0.1, vA = 0.1/0.05 = 2 and vB = 0.1/0.04 = 2.5. A blocked time of zero gives
                // an infinite double, which becomes infinity as a float. No exception is thrown.
                m_afSMData[7] = (float)((m_fSICLength) / fTemp1); //vA
                m_afSMData[8] = (float)((m_fSICLength) / fTemp2); //vB

                // Acceleration is the velocity change over the midpoint gap. In the example, (2.5
                // − 2) / 0.495 ≈ 1.01.
                m_afSMData[6] = (float)((m_afSMData[8] - m_afSMData[7]) / fTemp3); //accel

                // With both masses at 0.2, momenta are 0.4 and 0.5, and kinetic energies are
                // 0.5·0.2·4 = 0.4 and 0.5·0.2·6.25 = 0.625. That makes the differences 0.1 and
                // 0.225.
                m_afSMData[2] = m_fMassA * m_afSMData[7]; //Ma
                m_afSMData[3] = 0.5f * m_fMassA * m_afSMData[7] * m_afSMData[7];//KEA

                m_afSMData[4] = m_fMassB * m_afSMData[8]; //Mb
                m_afSMData[5] = 0.5f * m_fMassB * m_afSMData[8] * m_afSMData[8];//KEb

                //Momentum difference - Delta P
                m_afSMData[0] = m_afSMData[4] - m_afSMData[2]; //Momentum difference


                //Kinetic Energy difference - Delta KE
                m_afSMData[1] = m_afSMData[5] - m_afSMData[3]; //KE Difference

                fTemp1 = ((m_fTemp1 + m_fTemp0) / 2);

                // The timestamp is the midpoint of gate A's blocked interval. Multiplying by
                // 10,000,000 turns seconds into TimeSpan's 100-nanosecond ticks, so 1.025 becomes
                // 10,250,000 ticks. The cast to long drops any fraction.
                m_tsSMData = new System.TimeSpan((long)(fTemp1 * 10000000));

                // Clearing all three flags re-arms gate A and disarms gate B. Both trackers are
                // already back in S0 at this point.
                m_bStateDoneA = false;
                m_bStateDoneB = false;

                m_bStateAStarted = false;

                bComplete = true;
            }

            return bComplete;
        }
        #endregion

        #region MKE_atAthenA_SInt

        /// <summary>
        /// Single-gate momentum and energy mode. It selects AtAthenA_SInt, so results come from
        /// ASI_AtAthenA_SInt.
        /// </summary>
        void SetupTiming_MKE_atAthenA_SInt()
        {
            m_nStateMachine = StateMachine.AtAthenA_SInt;
        }
        /// <summary>
        /// Same layout as the difference variant but without the 19 to 24 block, because this mode
        /// shows no differences. Headings use the TM_MAATAAS keys.
        /// </summary>
        private void ShowCalcInitial_MKE_atAthenA_SInt(DialogShowCalc dlg)
        {
            dlg.SetLabelsInvisible(new int[] { 4, 8 });

            dlg.SetLabelsVisible(new int[] {42,41,40,
                                        38,37,36,
                                        34,33,32,31,30,29,
                                        27,26,25,
                                        18,17,16,14,13,12});

            dlg.SetLabelText(0, MT.LU("TM_MAATAAS_S9"));
            dlg.SetLabelText(1, MT.LU("TM_MAATAAS_S10"));
            dlg.SetLabelText(3, MT.LU("TM_MAATAAS_S11"));
            dlg.SetLabelText(5, MT.LU("TM_MAATAAS_S12"));
            dlg.SetLabelText(9, MT.LU("TM_MAATAAS_S13"));

            dlg.SetLabelText(18, MT.LU("TM_MAATAAS_S14"));
            // The heading index comes from m_nMaxColumns here too.
            dlg.SetLabelText(m_nMaxColumns, MT.LU("TM_MAATAAS_S15"));

            dlg.SetLabelText(42, MT.LU("TM_MAATAAS_S16"));
            dlg.SetLabelText(40, MT.LU("TM_MAATAAS_S17"));
            dlg.SetLabelText(38, MT.LU("TM_MAATAAS_S18"));
            dlg.SetLabelText(34, MT.LU("TM_MAATAAS_S19"));
            dlg.SetLabelText(31, MT.LU("TM_MAATAAS_S20"));
            dlg.SetLabelText(27, MT.LU("TM_MAATAAS_S21"));


        }

        /// <summary>
        /// Fills the same labels as the two-gate version, but both rows use mass A. Columns 7 and 8
        /// are the first and second blocked-time velocities that ASI_AtAthenA_SInt writes.
        /// </summary>
        private void ShowCalcDetails_MKE_atAthenA_SInt(DialogShowCalc dlg, int nIndex)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();

            //Momentum A

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} x {2} {3}", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(7, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 2], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            dlg.SetLabelText(11, sbuilder.ToString());
            sbuilder.Length = 0;

            //Kinetic energy A

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(36, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 3], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(32, sbuilder.ToString());
            sbuilder.Length = 0;

            //Momentum, second pass

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} x {2} {3}", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            // The second pass reuses m_fMassA with the column 8 velocity, because
            // ASI_AtAthenA_SInt computes slots 4 and 5 from mass A as well.
            dlg.SetLabelText(16, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            dlg.SetLabelText(12, sbuilder.ToString());
            sbuilder.Length = 0;

            //Kinetic energy, second pass

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(29, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 5], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(25, sbuilder.ToString());
            sbuilder.Length = 0;

        }

        #endregion

        #region MKE_atAthenADif_SInt
        /// <summary>
        /// Shares the AtAthenA_SInt state machine with SetupTiming_MKE_atAthenA_SInt. The two modes
        /// differ only in which dialog labels they fill.
        /// </summary>
        void SetupTiming_MKE_atAthenADif_SInt()
        {
            m_nStateMachine = StateMachine.AtAthenA_SInt;
        }
        /// <summary>
        /// Same as ShowCalcInitial_MKE_atAthenA_SInt, plus the 19 to 24 difference block and its
        /// headings at 21 and 24, using the TM_MAATAASD keys.
        /// </summary>
        private void ShowCalcInitial_MKE_atAthenADif_SInt(DialogShowCalc dlg)
        {
            dlg.SetLabelsInvisible(new int[] { 4, 8 });

            dlg.SetLabelsVisible(new int[] {42,41,40,
                                        38,37,36,
                                        34,33,32,31,30,29,
                                        27,26,25,
                                        18,17,16,14,13,12,
                                        21,20,19,24,23,22});

            dlg.SetLabelText(0, MT.LU("TM_MAATAASD_S12"));
            dlg.SetLabelText(1, MT.LU("TM_MAATAASD_S13"));
            dlg.SetLabelText(3, MT.LU("TM_MAATAASD_S14"));
            dlg.SetLabelText(5, MT.LU("TM_MAATAASD_S15"));
            dlg.SetLabelText(9, MT.LU("TM_MAATAASD_S16"));

            dlg.SetLabelText(18, MT.LU("TM_MAATAASD_S17"));
            dlg.SetLabelText(m_nMaxColumns, MT.LU("TM_MAATAASD_S18"));

            dlg.SetLabelText(42, MT.LU("TM_MAATAASD_S19"));
            dlg.SetLabelText(40, MT.LU("TM_MAATAASD_S20"));
            dlg.SetLabelText(38, MT.LU("TM_MAATAASD_S21"));
            dlg.SetLabelText(34, MT.LU("TM_MAATAASD_S22"));
            dlg.SetLabelText(31, MT.LU("TM_MAATAASD_S23"));
            dlg.SetLabelText(27, MT.LU("TM_MAATAASD_S24"));

            dlg.SetLabelText(21, MT.LU("TM_MAATAASD_S25"));
            dlg.SetLabelText(24, MT.LU("TM_MAATAASD_S26"));
        }

        /// <summary>
        /// Identical to ShowCalcDetails_MKE_atAthenA_SInt, plus the momentum and energy differences
        /// from columns 0 and 1 in labels 19 and 22.
        /// </summary>
        private void ShowCalcDetails_MKE_atAthenADif_SInt(DialogShowCalc dlg, int nIndex)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();

            //Momentum A

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} x {2} {3}", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(7, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 2], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            dlg.SetLabelText(11, sbuilder.ToString());
            sbuilder.Length = 0;

            //Kinetic energy A

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 7], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(36, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 3], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(32, sbuilder.ToString());
            sbuilder.Length = 0;

            //Momentum, second pass

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} x {2} {3}", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(16, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            dlg.SetLabelText(12, sbuilder.ToString());
            sbuilder.Length = 0;

            //Kinetic energy, second pass

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "(½ {0} {1}) x ({2} {3}) ²", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 8], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);
            dlg.SetLabelText(29, sbuilder.ToString());

            sbuilder.Length = 0;
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 5], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(25, sbuilder.ToString());
            sbuilder.Length = 0;

            //Difference

            //Momentum difference
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 0], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            // Label 19 gets the second pass minus the first pass, as computed into slot 0 by
            // ASI_AtAthenA_SInt.
            dlg.SetLabelText(19, sbuilder.ToString());
            sbuilder.Length = 0;

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 1], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);

            dlg.SetLabelText(22, sbuilder.ToString());
        }
        #endregion

        /// <summary>
        /// Uses only gate A; StatusB is ignored. It walks S0 to S3 through two blocked intervals on
        /// the same gate: rising edge, falling edge, rising edge, falling edge. It returns true
        /// only on the final falling edge, and it never touches m_nState2 or the done and started
        /// flags.
        /// </summary>
        private bool ASI_AtAthenA_SInt(bool StatusA, bool StatusB, double fTime)
        {
            bool bComplete = false;

            double fTemp1;


            switch (m_nState)
            {


                // Any call with gate A high starts the run, so the first blocked interval begins
                // at the first high seen.
                case StateType.S0:
                    {
                        if (StatusA == true) //First high transition
                        {
                            m_fTemp0 = fTime;
                            m_nState = StateType.S1;
                        }
                    }
                    break;

                case StateType.S1:
                    {
                        if (StatusA == false) //after obscuration the gap sensor will lower - between the wings
                        {
                            m_fTemp1 = fTime;
                            m_nState = StateType.S2;
                        }
                    }
                    break;

                case StateType.S2:
                    {
                        if (StatusA == true) //flag "in gap"
                        {
                            m_fTemp20 = fTime;
                            m_nState = StateType.S3;
                        }
                    }
                    break;

                case StateType.S3:
                    {
                        if (StatusA == false) //falling out of "in gap", have escape slot width
                        {
                            m_fTemp21 = fTime;


                            // Computation happens here, on the fourth edge. Slots 6 and 11 are not
                            // written by this state machine, so they keep whatever value they had
                            // before.
                            m_afSMData[9] = (float)(m_fTemp1 - m_fTemp0); //Gate timing A 

                            m_afSMData[10] = (float)(m_fTemp21 - m_fTemp20); //Gate timing A, second pass

                            // Example with a length of 0.1: a first interval from 2.00 to 2.04 and
                            // a second from 2.30 to 2.35 give velocities 2.5 and 2. A zero-length
                            // interval gives an infinite value.
                            m_afSMData[7] = (float)(m_fSICLength / (m_fTemp1 - m_fTemp0)); //Vel A

                            m_afSMData[8] = (float)(m_fSICLength / (m_fTemp21 - m_fTemp20)); //Vel A, second pass

                            // With mass A at 0.2, the momenta are 0.5 and 0.4 and the energies are
                            // 0.625 and 0.4. Slot 0 therefore becomes −0.1 and slot 1 becomes
                            // −0.225, since the difference is always second minus first.
                            m_afSMData[2] = m_fMassA * m_afSMData[7]; //Ma
                            m_afSMData[3] = 0.5f * m_fMassA * m_afSMData[7] * m_afSMData[7];//KEA
                            m_afSMData[4] = m_fMassA * m_afSMData[8]; //Ma, second pass
                            m_afSMData[5] = 0.5f * m_fMassA * m_afSMData[8] * m_afSMData[8];//KEA, second pass

                            //Momentum difference - Delta P
                            m_afSMData[0] = m_afSMData[4] - m_afSMData[2]; //Momentum difference


                            //Kinetic Energy difference - Delta KE
                            m_afSMData[1] = m_afSMData[5] - m_afSMData[3]; //KE Difference

                            // The timestamp is the midpoint of the first blocked interval only,
                            // converted to ticks as in ASI_AtAthenB_SInt. In the example, 2.02
                            // seconds becomes 20,200,000 ticks.
                            fTemp1 = ((m_fTemp1 + m_fTemp0) / 2);

                            m_tsSMData = new System.TimeSpan((long)(fTemp1 * 10000000));

                            // Returning to S0 lets the next rising edge start a new run right
                            // away.
                            m_nState = StateType.S0;
                            bComplete = true;
                        }
                    }
                    break;
            }

            return bComplete;
        }

        #region Speed_atA_DInt
        /// <summary>
        /// Speed at one gate uses the AtA_DInt_2R state machine with m_bUseB set to false.
        /// </summary>
        void SetupTiming_Speed_atA_DInt()
        {
            m_nStateMachine = StateMachine.AtA_DInt_2R;
            m_bUseB = false;
        }

        /// <summary>
        /// Only headings are set, using the TM_SAAAD keys. The layout is left as is.
        /// </summary>
        private void ShowCalcInitial_Speed_atA_DInt(DialogShowCalc dlg)
        {

            dlg.SetLabelText(0, MT.LU("TM_SAAAD_S3"));
            dlg.SetLabelText(1, MT.LU("TM_SAAAD_S4"));
            dlg.SetLabelText(3, MT.LU("TM_SAAAD_S5"));
            dlg.SetLabelText(4, MT.LU("TM_SAAAD_S6"));
            dlg.SetLabelText(5, MT.LU("TM_SAAAD_S7"));
            dlg.SetLabelText(9, MT.LU("TM_SAAAD_S8"));

        }

        /// <summary>
        /// Shows speed as the entered length over the measured time. This mode reads columns 6 and
        /// 4, a different layout from the two-gate modes above.
        /// </summary>
        private void ShowCalcDetails_Speed_atA_DInt(DialogShowCalc dlg, int nIndex)
        {

            System.Text.StringBuilder sbuilder = new StringBuilder();

            // Label 7 shows m_fSegLength scaled by the afSmallLengthEnteredConv entry at
            // nSmallLengthEnteredIndex. It is printed directly without DS.fToS, so it uses the
            // default culture format.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", m_fSegLength * DS.afSmallLengthEnteredConv[DS.nSmallLengthEnteredIndex], DS.astrSmallLengthEnteredUnit[DS.nSmallLengthEnteredIndex]);

            dlg.SetLabelText(7, sbuilder.ToString());

            // A new builder is created here instead of clearing Length. The result is the same:
            // each label starts from empty text.
            sbuilder = new StringBuilder();
            // Label 8 gets the time from column 6 in time units.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 6], DS.nTimeNDP), DS.strTimeUnit[DS.nTimeIndex]);

            dlg.SetLabelText(8, sbuilder.ToString());

            sbuilder = new StringBuilder();
            // Label 11 gets the speed from column 4 in velocity units.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);

            dlg.SetLabelText(11, sbuilder.ToString());

        }

        #endregion


        #region MKE_atA_DInt

        /// <summary>
        /// Uses the same state machine and m_bUseB setting as the speed mode. Only the dialog
        /// content differs.
        /// </summary>
        void SetupTiming_MKE_atA_DInt()
        {
            m_nStateMachine = StateMachine.AtA_DInt_2R;
            m_bUseB = false;
        }
        /// <summary>
        /// Hides labels 4 and 8 and shows only the momentum and kinetic energy rows 32 to 42,
        /// because there is a single mass and velocity. Headings use the TM_MAAD keys.
        /// </summary>
        private void ShowCalcInitial_MKE_atA_DInt(DialogShowCalc dlg)
        {
            dlg.SetLabelsInvisible(new int[] { 4, 8 });

            dlg.SetLabelsVisible(new int[] {42,41,40,
                                        38,37,36,34,33,32});

            dlg.SetLabelText(0, MT.LU("TM_MAAD_S5"));
            dlg.SetLabelText(1, MT.LU("TM_MAAD_S6"));
            dlg.SetLabelText(3, MT.LU("TM_MAAD_S7"));
            dlg.SetLabelText(5, MT.LU("TM_MAAD_S8"));
            dlg.SetLabelText(9, MT.LU("TM_MAAD_S9"));

            dlg.SetLabelText(42, MT.LU("TM_MAAD_S10"));
            dlg.SetLabelText(40, MT.LU("TM_MAAD_S11"));
            dlg.SetLabelText(38, MT.LU("TM_MAAD_S12"));
            dlg.SetLabelText(34, MT.LU("TM_MAAD_S13"));

        }

        /// <summary>
        /// Reads the velocity from column 4, the momentum from column 0 and the kinetic energy from
        /// column 1. This is the single-gate layout, not the one used by ASI_AtAthenB_SInt.
        /// </summary>
        private void ShowCalcDetails_MKE_atA_DInt(DialogShowCalc dlg, int nIndex)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();

            // Label 7 shows mass A times the column 4 velocity, and label 11 shows the momentum
            // result.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1} X {2} {3}", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);

            dlg.SetLabelText(7, sbuilder.ToString());

            sbuilder.Length = 0;

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 0], DS.nMomentumNDP), DS.strMomentumUnit[DS.nMomentumIndex]);

            dlg.SetLabelText(11, sbuilder.ToString());

            sbuilder.Length = 0;

            // Label 36 shows the ½ m v² working with the same mass and velocity, and label 32
            // shows the column 1 energy.
            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "(½ {0} {1}) X ({2} {3})²", m_fMassA * DS.afMassEnteredConv[DS.nMassEnteredIndex], DS.astrMassEnteredUnit[DS.nMassEnteredIndex], DS.fToS(DS.afTimingFullData[nIndex, 4], DS.nVelocityNDP), DS.strVelocityUnit[DS.nVelocityIndex]);

            dlg.SetLabelText(36, sbuilder.ToString());

            sbuilder.Length = 0;

            sbuilder.AppendFormat(CultureInfo.CurrentCulture, "{0} {1}", DS.fToS(DS.afTimingFullData[nIndex, 1], DS.nKENDP), DS.strKEUnit[DS.nKEIndex]);


            dlg.SetLabelText(32, sbuilder.ToString());

            // This final reset leaves the builder empty, and nothing is appended afterwards.
            sbuilder.Length = 0;

        }

        #endregion

        #endregion

    }
}
