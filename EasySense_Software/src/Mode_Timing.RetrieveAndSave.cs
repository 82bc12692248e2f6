/*
 * Loads a timing run from m_Parent.m_if into this mode and writes the mode's settings and data out
 * as key=value text. RetrieveData reads the raw edge count and start time, copies each edge time
 * and data byte into m_afRawEdgeTimes and m_acRawEdgeData, and reads a header that sets
 * m_nTimingMode and its parameters. After a fast action or an accepted wizard, it rebuilds the
 * views, resets the state system and replays every stored edge through AddTimingData. SaveData
 * writes these fields, the raw edges and DS.afTimingFullData before the base section, and PreOpen
 * clears the edge and load state.
 */
using JalreNex;
using System;
using System.Globalization;
using System.IO;
using System.Runtime;
using System.Security.Permissions;
using System.Windows.Forms;

namespace EasySense_Software
{
    /// <summary>
    /// Mode Class
    /// </summary>
    public partial class Mode_Timing : Mode_GraphBase
    {
        #region Constants and Definitions
        /// <summary>
        /// Timing calculation the mode runs. SaveData writes each member's exact name after
        /// "TimingMode=", so renaming a member changes the saved text. RetrieveData never selects
        /// the A-then-B members, Accel_atAorB_DInt or any MKE member, because no interface mode
        /// maps to them.
        /// </summary>
        public enum TMType
        {
            Time_atA,
            Time_atAorB,
            Time_fromAtoB,
            Time_atAthenB,

            Time_edgeAtoA,
            Time_edgeAtoAD2,

            Distance_atA_Picket,
            Distance_atA_Pulley,

            Speed_atA_SInt,
            Speed_atA_DInt,
            Speed_atA_Picket,
            Speed_atA_Pulley,

            Speed_atAorB_SInt,
            Speed_fromAtoB_Gap,
            Speed_atAthenB_SInt,

            Accel_atA_DInt,
            Accel_atA_Picket,
            Accel_atA_Pulley,

            Accel_atAorB_DInt,
            Accel_fromAtoB_SInt,
            Accel_atAthenB_DInt,
            Accel_atAthenBDif_DInt,

            MKE_atA_SInt,
            MKE_atA_DInt,
            MKE_atA_Picket,
            MKE_atA_Pulley,

            MKE_atAorB_SInt,
            MKE_fromAtoB_Gap,
            MKE_atAthenA_SInt,
            MKE_atAthenADif_SInt,
            MKE_atAthenB_SInt,
            MKE_atAthenBDif_SInt,

            Raw_atA,
            Raw_atAorB
        };
        #endregion

        #region Macros
        #endregion

        //----------------------------------------------------------------------------------   
        #region Virutal Functions


        //-----------------------------------------------------------------

        /// <summary>
        /// RetrieveData
        /// </summary>
        public override bool RetrieveData(CalroVan.InterfaceBase.RetrieveDataType nRetrieveData)
        {
            CalroVan.InterfaceBase.TimingRetrieveAction nAction = default(CalroVan.InterfaceBase.TimingRetrieveAction);
            CalroVan.InterfaceBase.RetrieveTimingMode nTimingMode = default(CalroVan.InterfaceBase.RetrieveTimingMode);
            // Mode-specific header values. Each case below reads only the ones its mode uses; for
            // example, the pulley cases take the diameter from fParam1, the spoke count from
            // nParam1 and the increment from nParam2.
            float fParam1 = 0, fParam2 = 0, fParam3 = 0;
            int nParam1 = 0, nParam2 = 0, nParam3 = 0;

            // DS.nGraphAxis is set to Reading before anything is retrieved, so it stays set even
            // when the retrieval below fails and false is returned.
            DS.nGraphAxis = DS.GraphAxisType.Reading;



            int nRawSize;
            DateTime dtStartTime;
            // If the timing info call fails, nothing is loaded and control falls through to return
            // false.
            if (m_Parent.m_if.RetrieveDataSet_GetTimingInfo(out nRawSize, out dtStartTime))
            {
                // A count above m_nMaxEdges is refused with a message and false is returned, so
                // the copy loop never indexes past m_nMaxEdges samples.
                if (nRawSize > m_nMaxEdges)
                {
                    RTLHelp.RTLMessageBoxShow(MT.LU("REMRET_S3"));
                }
                else
                {
                    // The start time is stored before the samples are read, so it is already
                    // replaced if a sample read then fails.
                    DS.dtStartTime = dtStartTime;
                    // Each sample is written through ref straight into the slot of the same index,
                    // pairing a time with its data byte. A failed read returns false at once and
                    // leaves m_nNumRawEdges at its earlier value, although slots before n have
                    // already been overwritten.
                    for (int n = 0; n < nRawSize; n++)
                    {
                        if (!m_Parent.m_if.RetrieveDataSet_GetTimingSample(ref m_afRawEdgeTimes[n], ref m_acRawEdgeData[n]))
                        {
                            return false;
                        }
                    }
                    // The count is set only after all nRawSize samples were read, so SaveData and
                    // the replay loop below use exactly the edges just retrieved.
                    m_nNumRawEdges = nRawSize;


                    // If the header read fails, the edges stay stored but no mode is set, nothing
                    // is displayed, and false is returned.
                    if (m_Parent.m_if.RetrieveDataSet_GetTimingHeader(out nAction,
                        out nTimingMode, out fParam1, out fParam2, out fParam3, out nParam1, out nParam2, out nParam3))
                    {

                        // Only fast and slow actions change m_nTimingMode and its parameters. With
                        // any other action, the previous mode and parameters are kept and the
                        // wizard is still shown below.
                        if (nAction == CalroVan.InterfaceBase.TimingRetrieveAction.RETRIEVE_TIMING_ACTION_FAST
                            || nAction == CalroVan.InterfaceBase.TimingRetrieveAction.RETRIEVE_TIMING_ACTION_SLOW)
                        {
                            // An interface mode with no case here leaves m_nTimingMode unchanged.
                            // fParam1 becomes the mode's length, picket pitch or pulley diameter,
                            // and the int parameters become the picket increment or the pulley
                            // spoke count and increment.
                            switch (nTimingMode)
                            {
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_TIME_A:
                                    m_nTimingMode = TMType.Time_atA;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_TIME_A_OR_B:
                                    m_nTimingMode = TMType.Time_atAorB;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_TIME_A_TO_B:
                                    m_nTimingMode = TMType.Time_fromAtoB;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_TIME_EDGE_A_TO_A:
                                    m_nTimingMode = TMType.Time_edgeAtoA;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_TIME_EDGE_A_TO_A_DIV2:
                                    m_nTimingMode = TMType.Time_edgeAtoAD2;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_DISTANCE_A_PICKET_FENCE:
                                    m_nTimingMode = TMType.Distance_atA_Picket;
                                    // The distance, speed and acceleration picket cases all fill
                                    // the same m_fPicketPitch and m_nPicketIncrement fields, so
                                    // these hold whichever picket mode was last retrieved.
                                    m_fPicketPitch = fParam1;
                                    m_nPicketIncrement = nParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_DISTANCE_A_PULLY:
                                    m_nTimingMode = TMType.Distance_atA_Pulley;
                                    // Each of the three pulley cases writes the same three pulley
                                    // fields, from fParam1, nParam1 and nParam2.
                                    m_fPullyDiameter = fParam1;
                                    m_nPullyNumSpokes = nParam1;
                                    m_nPullyIncrement = nParam2;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_SPEED_A_SINGLE_INTERVAL:
                                    m_nTimingMode = TMType.Speed_atA_SInt;
                                    m_fSICLength = fParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_SPEED_A_DUAL_INTERVAL:
                                    m_nTimingMode = TMType.Speed_atA_DInt;
                                    m_fSegLength = fParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_SPEED_A_PICKET_FENCE:
                                    m_nTimingMode = TMType.Speed_atA_Picket;
                                    m_fPicketPitch = fParam1;
                                    m_nPicketIncrement = nParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_SPEED_A_PULLY:
                                    m_nTimingMode = TMType.Speed_atA_Pulley;
                                    m_fPullyDiameter = fParam1;
                                    m_nPullyNumSpokes = nParam1;
                                    m_nPullyIncrement = nParam2;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_SPEED_A_OR_B_SINGLE_INTERVAL:
                                // The plain and the AUTO single-interval A-or-B modes both map to
                                // Speed_atAorB_SInt, so the difference is not kept in
                                // m_nTimingMode or in the saved file.
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_SPEED_A_OR_B_AUTO_SINGLE_INTERVAL:
                                    m_nTimingMode = TMType.Speed_atAorB_SInt;
                                    m_fSICLength = fParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_SPEED_A_TO_B_GAP:
                                    m_nTimingMode = TMType.Speed_fromAtoB_Gap;
                                    // Only the A-to-B gap mode reads fParam1 as m_fDistanceAtoB.
                                    m_fDistanceAtoB = fParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_ACCEL_A_DUAL_INTERVAL:
                                    m_nTimingMode = TMType.Accel_atA_DInt;
                                    m_fSegLength = fParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_ACCEL_A_PICKET_FENCE:
                                    m_nTimingMode = TMType.Accel_atA_Picket;
                                    m_fPicketPitch = fParam1;
                                    m_nPicketIncrement = nParam1;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_ACCEL_A_PULLY:
                                    m_nTimingMode = TMType.Accel_atA_Pulley;
                                    m_fPullyDiameter = fParam1;
                                    m_nPullyNumSpokes = nParam1;
                                    m_nPullyIncrement = nParam2;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_ACCEL_A_TO_B_SINGLE_INTERVAL:
                                    m_nTimingMode = TMType.Accel_fromAtoB_SInt;
                                    m_fSICLength = fParam1;
                                    break;
                                // The raw modes take no header parameters, so the length, pitch
                                // and pulley fields keep their earlier values.
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_RAW_A:
                                    m_nTimingMode = TMType.Raw_atA;
                                    break;
                                case CalroVan.InterfaceBase.RetrieveTimingMode.TIMING_MODE_RAW_A_OR_B:
                                    m_nTimingMode = TMType.Raw_atAorB;
                                    break;
                            }
                        }


                        // This runs after the switch, so it sees the mode and parameters just
                        // retrieved rather than the previous ones.
                        SetupDefaultChoices();


                        // A fast action skips the wizard. Otherwise the user must accept it with
                        // OK; a cancel returns false with the raw edges stored but not shown.
                        if (nAction == CalroVan.InterfaceBase.TimingRetrieveAction.RETRIEVE_TIMING_ACTION_FAST
                            || PresentWizard(DialogTimingWizard.TimingWizardType.Retrieve) == DialogResult.OK)
                        {
                            // Columns are built from the current choices first, because the list,
                            // top display and graphical view are repopulated from them.
                            SetupColumnsWithExistingChoices();
                            m_dlv.Repopulate(true);
                            m_topDisplay.Repopulate();

                            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);

                            // The centre panel is invalidated after all three views are
                            // repopulated, so it redraws with the new columns.
                            m_Parent.CentrePanelInvalidate(true);

                            ResetStateSystem();		// After DataGrid

                            // Replays the stored edges in order, passing false as the third
                            // argument. The first edge AddTimingData rejects ends the replay, and
                            // the method still returns true. For example, with three edges and a
                            // rejection at the second, only the first edge is added.
                            for (int i = 0; i < m_nNumRawEdges; i++)
                            {
                                byte cData = m_acRawEdgeData[i];
                                double fTime = m_afRawEdgeTimes[i];

                                if (!AddTimingData(cData, fTime, false))
                                {
                                    break;
                                }
                            }
                            // Success means the data was retrieved and shown, even if the replay
                            // stopped early.
                            return true;
                        }
                    }
                }
            }

            // Reached when the timing info call, the size check, the header read or the wizard
            // fails.
            return false;
        }

        /// <summary>
        /// Save
        /// </summary>
        public override void SaveData(StreamWriter sw)
        {
            string line;

            // Section header. Every later value is formatted with the invariant culture, so
            // decimals always use a period whatever the user's locale.
            sw.WriteLine("[Timing]");

            // The Index and NDP pairs from DS are written for every quantity, whichever timing
            // mode is active.
            line = String.Format(CultureInfo.InvariantCulture, "TimeIndex={0}", DS.nTimeIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "TimeNDP={0}", DS.nTimeNDP);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "DistanceIndex={0}", DS.nDistanceIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "DistanceNDP={0}", DS.nDistanceNDP);		// even if not time
            sw.WriteLine(line);


            line = String.Format(CultureInfo.InvariantCulture, "VelocityIndex={0}", DS.nVelocityIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "VelocityNDP={0}", DS.nVelocityNDP);		// even if not time
            sw.WriteLine(line);



            line = String.Format(CultureInfo.InvariantCulture, "AccelerationIndex={0}", DS.nAccelerationIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "AccelerationNDP={0}", DS.nAccelerationNDP);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "MomentumIndex={0}", DS.nMomentumIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "MomentumNDP={0}", DS.nMomentumNDP);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "KEIndex={0}", DS.nKEIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "KENDP={0}", DS.nKENDP);		// even if not time
            sw.WriteLine(line);


            // The entered small length, large length and mass index settings follow the same
            // key=value form.
            line = String.Format(CultureInfo.InvariantCulture, "SmallLengthEnteredIndex={0}", DS.nSmallLengthEnteredIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "LargeLengthEnteredIndex={0}", DS.nLargeLengthEnteredIndex);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "MassEnteredIndex={0}", DS.nMassEnteredIndex);		// even if not time
            sw.WriteLine(line);


            // The array length comes first, then one flag per choice, so [true, false, true] is
            // written as TimingChannelChoices=3,1,0,1.
            line = String.Format(CultureInfo.InvariantCulture, "TimingChannelChoices={0}", m_abChannelChoices.Length);
            for (int j = 0; j < m_abChannelChoices.Length; j++)
            {
                if (m_abChannelChoices[j])
                {
                    line += String.Format(CultureInfo.InvariantCulture, ",1");
                }
                else
                {
                    line += String.Format(CultureInfo.InvariantCulture, ",0");
                }
            }
            sw.WriteLine(line);



            //---

            switch (m_nTimingMode)
            {
                // Each mode is written by a string that matches its TMType member name exactly,
                // one case per member.
                case TMType.Time_atA:
                    line = "TimingMode=Time_atA";
                    break;
                case TMType.Time_atAorB:
                    line = "TimingMode=Time_atAorB";
                    break;
                case TMType.Time_fromAtoB:
                    line = "TimingMode=Time_fromAtoB";
                    break;
                case TMType.Time_atAthenB:
                    line = "TimingMode=Time_atAthenB";
                    break;


                case TMType.Time_edgeAtoA:
                    line = "TimingMode=Time_edgeAtoA";
                    break;
                case TMType.Time_edgeAtoAD2:
                    line = "TimingMode=Time_edgeAtoAD2";
                    break;


                case TMType.Distance_atA_Picket:
                    line = "TimingMode=Distance_atA_Picket";
                    break;
                case TMType.Distance_atA_Pulley:
                    line = "TimingMode=Distance_atA_Pulley";
                    break;


                case TMType.Speed_atA_SInt:
                    line = "TimingMode=Speed_atA_SInt";
                    break;
                case TMType.Speed_atA_DInt:
                    line = "TimingMode=Speed_atA_DInt";
                    break;
                case TMType.Speed_atA_Picket:
                    line = "TimingMode=Speed_atA_Picket";
                    break;
                case TMType.Speed_atA_Pulley:
                    line = "TimingMode=Speed_atA_Pulley";
                    break;

                case TMType.Speed_atAorB_SInt:
                    line = "TimingMode=Speed_atAorB_SInt";
                    break;
                case TMType.Speed_fromAtoB_Gap:
                    line = "TimingMode=Speed_fromAtoB_Gap";
                    break;
                case TMType.Speed_atAthenB_SInt:
                    line = "TimingMode=Speed_atAthenB_SInt";
                    break;

                case TMType.Accel_atA_DInt:
                    line = "TimingMode=Accel_atA_DInt";
                    break;
                case TMType.Accel_atA_Picket:
                    line = "TimingMode=Accel_atA_Picket";
                    break;
                case TMType.Accel_atA_Pulley:
                    line = "TimingMode=Accel_atA_Pulley";
                    break;
                case TMType.Accel_atAorB_DInt:
                    line = "TimingMode=Accel_atAorB_DInt";
                    break;
                case TMType.Accel_fromAtoB_SInt:
                    line = "TimingMode=Accel_fromAtoB_SInt";
                    break;
                case TMType.Accel_atAthenB_DInt:
                    line = "TimingMode=Accel_atAthenB_DInt";
                    break;
                case TMType.Accel_atAthenBDif_DInt:
                    line = "TimingMode=Accel_atAthenBDif_DInt";
                    break;

                case TMType.MKE_atA_SInt:
                    line = "TimingMode=MKE_atA_SInt";
                    break;
                case TMType.MKE_atA_DInt:
                    line = "TimingMode=MKE_atA_DInt";
                    break;
                case TMType.MKE_atA_Picket:
                    line = "TimingMode=MKE_atA_Picket";
                    break;
                case TMType.MKE_atA_Pulley:
                    line = "TimingMode=MKE_atA_Pulley";
                    break;

                case TMType.MKE_atAorB_SInt:
                    line = "TimingMode=MKE_atAorB_SInt";
                    break;
                case TMType.MKE_fromAtoB_Gap:
                    line = "TimingMode=MKE_fromAtoB_Gap";
                    break;
                case TMType.MKE_atAthenA_SInt:
                    line = "TimingMode=MKE_atAthenA_SInt";
                    break;
                case TMType.MKE_atAthenADif_SInt:
                    line = "TimingMode=MKE_atAthenADif_SInt";
                    break;
                case TMType.MKE_atAthenB_SInt:
                    line = "TimingMode=MKE_atAthenB_SInt";
                    break;
                case TMType.MKE_atAthenBDif_SInt:
                    line = "TimingMode=MKE_atAthenBDif_SInt";
                    break;

                case TMType.Raw_atA:
                    line = "TimingMode=Raw_atA";
                    break;
                case TMType.Raw_atAorB:
                    line = "TimingMode=Raw_atAorB";
                    break;
            }
            sw.WriteLine(line);


            // Every mode parameter is written whichever mode is active, so an unused field still
            // saves its last value.
            line = String.Format(CultureInfo.InvariantCulture, "SICLength={0}", m_fSICLength);		// even if not time
            sw.WriteLine(line);


            line = String.Format(CultureInfo.InvariantCulture, "SegLength={0}", m_fSegLength);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "DistanceAtoB={0}", m_fDistanceAtoB);		// even if not time
            sw.WriteLine(line);

            // MassA and MassB are saved here, although RetrieveData never sets them.
            line = String.Format(CultureInfo.InvariantCulture, "MassA={0}", m_fMassA);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "MassB={0}", m_fMassB);		// even if not time
            sw.WriteLine(line);


            // Picket and pulley fields are saved as they stand, including values left over from an
            // earlier retrieval.
            line = String.Format(CultureInfo.InvariantCulture, "PicketPitch={0}", m_fPicketPitch);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "PicketIncrement={0}", m_nPicketIncrement);		// even if not time
            sw.WriteLine(line);


            line = String.Format(CultureInfo.InvariantCulture, "PulleyDiameter={0}", m_fPullyDiameter);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "PulleyNumSpokes={0}", m_nPullyNumSpokes);		// even if not time
            sw.WriteLine(line);

            line = String.Format(CultureInfo.InvariantCulture, "PulleyIncrement={0}", m_nPullyIncrement);		// even if not time
            sw.WriteLine(line);

            // The edge count comes first, then one RD line per raw edge with the data byte before
            // the time. For example, byte 5 at time 0.25 is written as RD=5,0.25.
            line = String.Format(CultureInfo.InvariantCulture, "TimingRDSize={0}", m_nNumRawEdges);
            sw.WriteLine(line);
            for (int n = 0; n < m_nNumRawEdges; n++)
            {
                line = String.Format(CultureInfo.InvariantCulture, "RD={0},{1}", m_acRawEdgeData[n], m_afRawEdgeTimes[n]);
                sw.WriteLine(line);
            }

            // Width of the table that follows; each row below writes m_nMaxColumns fields.
            line = String.Format(CultureInfo.InvariantCulture, "TimingSCWidth={0}", m_nMaxColumns);
            sw.WriteLine(line);

            // Rows run up to DS.GetMaxChannelSize(), and each row becomes one TimingSCData line.
            int nMaxChannelSize = DS.GetMaxChannelSize();
            for (int m = 0; m < nMaxChannelSize; m++)
            {
                // NaN cells become empty fields, so the row 1.5, NaN, 2 is written as
                // TimingSCData=1.5,,2. Each row keeps m_nMaxColumns - 1 commas whatever values it
                // holds.
                if (!Single.IsNaN(DS.afTimingFullData[m, 0]))
                {
                    line = String.Format(CultureInfo.InvariantCulture, "TimingSCData={0}", DS.afTimingFullData[m, 0]);
                }
                else
                {
                    line = String.Format(CultureInfo.InvariantCulture, "TimingSCData=");
                }

                // Column 0 is written above without a comma, so each later cell is prefixed with
                // one and no line gets a leading or trailing separator.
                for (int k = 1; k < m_nMaxColumns; k++)
                {
                    if (!Single.IsNaN(DS.afTimingFullData[m, k]))
                    {

                        line += String.Format(CultureInfo.InvariantCulture, ",{0}", DS.afTimingFullData[m, k]);
                    }
                    else
                    {
                        line += ",";
                    }

                }
                sw.WriteLine(line);
            }

            // The base class writes its own data after the whole timing section.
            base.SaveData(sw);
        }

        /// <summary>
        /// PreOpen
        /// </summary>
        public override void PreOpen()
        {
            // The raw edge and shown-calculation counts are zeroed before the base open step, so
            // nothing from the previous run is still counted while a file is opened.
            m_nNumRawEdges = 0;					// For openning
            m_nNumShowCalc = 0;
            // Dropping m_abLoadChannelChoices keeps channel choices from an earlier load from
            // carrying over to the next one.
            m_abLoadChannelChoices = null;

            // The resets above are done before base.PreOpen runs.
            base.PreOpen();
        }


        #endregion
        //================================================================================== 
    }
}
