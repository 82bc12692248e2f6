/*
 * Restores a timing mode's state from saved files and rebuilds its views afterwards. LoadData is
 * handed one record at a time as an identifier plus its text parameters. It writes settings into
 * the DS display settings, the mode's own measurement fields, raw edge arrays and the stored
 * calculation table. Any identifier it does not recognise is passed to the base class. PostOpen
 * runs after loading, builds default columns when no channels exist, and refreshes every view.
 * ReadOldFile reads the older comma format with its own identifiers, and two helpers look up a
 * mode's entry and column choices in m_aTInfo.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
    public partial class Mode_Timing : Mode_GraphBase
    {
        //==============================================================================
        // Data Load and Save
        //==============================================================================
        public override void LoadData(string strID, string[] strP)
        {
            // Each branch matches the identifier with String.Compare's ignore-case flag, so
            // "timeindex" and "TimeIndex" select the same setting. Numbers are parsed with the
            // invariant culture, so a file written on a machine that uses comma decimals still
            // reads the same way. A malformed number makes Parse throw.
            if (String.Compare(strID, "TimeIndex", true) == 0)
            {
                DS.nTimeIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "TimeNDP", true) == 0)
            {
                DS.nTimeNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "DistanceIndex", true) == 0)
            {
                DS.nDistanceIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "DistanceNDP", true) == 0)
            {
                DS.nDistanceNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "VelocityIndex", true) == 0)
            {
                DS.nVelocityIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "VelocityNDP", true) == 0)
            {
                DS.nVelocityNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "AccelerationIndex", true) == 0)
            {
                DS.nAccelerationIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "AccelerationNDP", true) == 0)
            {
                DS.nAccelerationNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "MomentumIndex", true) == 0)
            {
                DS.nMomentumIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "MomentumNDP", true) == 0)
            {
                DS.nMomentumNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "KEIndex", true) == 0)
            {
                DS.nKEIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "KENDP", true) == 0)
            {
                DS.nKENDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "SmallLengthEnteredIndex", true) == 0)
            {
                DS.nSmallLengthEnteredIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "LargeLengthEnteredIndex", true) == 0)
            {
                DS.nLargeLengthEnteredIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "MassEnteredIndex", true) == 0)
            {
                DS.nMassEnteredIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "TimingChannelChoices", true) == 0)
            {
                // The first parameter is the number of flags, and one parameter per flag follows
                // it. Only the exact text "1" gives true. For "3,1,0,1" the result is [true,
                // false, true]. The flags are only kept here, and are applied later when
                // TimingMode is read or in PostOpen.
                int nNumberOfEntries = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
                m_abLoadChannelChoices = new bool[nNumberOfEntries];
                for (int i = 0; i < nNumberOfEntries; ++i)
                {
                    if (strP[1 + i] == "1")
                        m_abLoadChannelChoices[i] = true;
                    else
                        m_abLoadChannelChoices[i] = false;
                }
            }
            else if (String.Compare(strID, "TimingMode", true) == 0)
            {
                // The stored name must match the enum name exactly, with the same case. An unknown
                // name leaves m_nTimingMode as it was, and the rebuild below still runs for that
                // earlier mode.
                switch (strP[0])
                {
                    case "Time_atA":
                        m_nTimingMode = TMType.Time_atA;
                        break;
                    case "Time_atAorB":
                        m_nTimingMode = TMType.Time_atAorB;
                        break;
                    case "Time_fromAtoB":
                        m_nTimingMode = TMType.Time_fromAtoB;
                        break;
                    case "Time_atAthenB":
                        m_nTimingMode = TMType.Time_atAthenB;
                        break;
                    case "Time_edgeAtoA":
                        m_nTimingMode = TMType.Time_edgeAtoA;
                        break;
                    case "Time_edgeAtoAD2":
                        m_nTimingMode = TMType.Time_edgeAtoAD2;
                        break;
                    case "Distance_atA_Picket":
                        m_nTimingMode = TMType.Distance_atA_Picket;
                        break;
                    case "Distance_atA_Pulley":
                        m_nTimingMode = TMType.Distance_atA_Pulley;
                        break;
                    case "Speed_atA_SInt":
                        m_nTimingMode = TMType.Speed_atA_SInt;
                        break;
                    case "Speed_atA_DInt":
                        m_nTimingMode = TMType.Speed_atA_DInt;
                        break;
                    case "Speed_atA_Picket":
                        m_nTimingMode = TMType.Speed_atA_Picket;
                        break;
                    case "Speed_atA_Pulley":
                        m_nTimingMode = TMType.Speed_atA_Pulley;
                        break;
                    case "Speed_atAorB_SInt":
                        m_nTimingMode = TMType.Speed_atAorB_SInt;
                        break;
                    case "Speed_fromAtoB_Gap":
                        m_nTimingMode = TMType.Speed_fromAtoB_Gap;
                        break;
                    case "Speed_atAthenB_SInt":
                        m_nTimingMode = TMType.Speed_atAthenB_SInt;
                        break;
                    case "Accel_atA_DInt":
                        m_nTimingMode = TMType.Accel_atA_DInt;
                        break;
                    case "Accel_atA_Picket":
                        m_nTimingMode = TMType.Accel_atA_Picket;
                        break;
                    case "Accel_atA_Pulley":
                        m_nTimingMode = TMType.Accel_atA_Pulley;
                        break;
                    case "Accel_atAorB_DInt":
                        m_nTimingMode = TMType.Accel_atAorB_DInt;
                        break;
                    case "Accel_fromAtoB_SInt":
                        m_nTimingMode = TMType.Accel_fromAtoB_SInt;
                        break;
                    case "Accel_atAthenB_DInt":
                        m_nTimingMode = TMType.Accel_atAthenB_DInt;
                        break;
                    case "Accel_atAthenBDif_DInt":
                        m_nTimingMode = TMType.Accel_atAthenBDif_DInt;
                        break;
                    case "MKE_atA_SInt":
                        m_nTimingMode = TMType.MKE_atA_SInt;
                        break;
                    case "MKE_atA_DInt":
                        m_nTimingMode = TMType.MKE_atA_DInt;
                        break;
                    case "MKE_atA_Picket":
                        m_nTimingMode = TMType.MKE_atA_Picket;
                        break;
                    case "MKE_atA_Pulley":
                        m_nTimingMode = TMType.MKE_atA_Pulley;
                        break;
                    case "MKE_atAorB_SInt":
                        m_nTimingMode = TMType.MKE_atAorB_SInt;
                        break;
                    case "MKE_fromAtoB_Gap":
                        m_nTimingMode = TMType.MKE_fromAtoB_Gap;
                        break;
                    case "MKE_atAthenA_SInt":
                        m_nTimingMode = TMType.MKE_atAthenA_SInt;
                        break;
                    case "MKE_atAthenADif_SInt":
                        m_nTimingMode = TMType.MKE_atAthenADif_SInt;
                        break;
                    case "MKE_atAthenB_SInt":
                        m_nTimingMode = TMType.MKE_atAthenB_SInt;
                        break;
                    case "MKE_atAthenBDif_SInt":
                        m_nTimingMode = TMType.MKE_atAthenBDif_SInt;
                        break;
                    case "Raw_atA":
                        m_nTimingMode = TMType.Raw_atA;
                        break;
                    case "Raw_atAorB":
                        m_nTimingMode = TMType.Raw_atAorB;
                        break;
                }
                // The defaults for the mode are rebuilt first, and the saved flags are then laid
                // over them. Only the shorter of the two lengths is copied. If 5 flags were saved
                // but the mode has 3 choices, only the first 3 are used, and any choices beyond
                // the saved ones keep their defaults. This only takes effect if
                // TimingChannelChoices came before TimingMode in the file.
                SetupDefaultChoices();
                if (m_abLoadChannelChoices != null)
                {
                    int nTC = Math.Min(m_abLoadChannelChoices.Length, m_abChannelChoices.Length);
                    for (int i = 0; i < nTC; ++i)
                        m_abChannelChoices[i] = m_abLoadChannelChoices[i];
                }
                // Columns are built from the merged choices before the list, top display and graph
                // are repopulated, so the views show the columns of the loaded mode.
                SetupColumnsWithExistingChoices();
                m_dlv.Repopulate(true);
                m_topDisplay.Repopulate();
                m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            }
            else if (String.Compare(strID, "SICLength", true) == 0)
            {
                m_fSICLength = float.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "SegLength", true) == 0)
            {
                m_fSegLength = float.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "DistanceAtoB", true) == 0)
            {
                m_fDistanceAtoB = float.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "MassA", true) == 0)
            {
                m_fMassA = float.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "MassB", true) == 0)
            {
                m_fMassB = float.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "PicketPitch", true) == 0)
            {
                m_fPicketPitch = float.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "PicketIncrement", true) == 0)
            {
                m_nPicketIncrement = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "PulleyDiameter", true) == 0)
            {
                // The keys are PulleyDiameter and PulleyNumSpokes, but the values go into fields
                // spelled m_fPullyDiameter and m_nPullyNumSpokes.
                m_fPullyDiameter = float.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "PulleyNumSpokes", true) == 0)
            {
                m_nPullyNumSpokes = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "PulleyIncrement", true) == 0)
            {
                m_nPullyIncrement = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "TimingRDSize", true) == 0)
            {
            }
            else if (String.Compare(strID, "RD", true) == 0)
            {
                // Each RD record holds one raw edge: a state byte and the time of that edge.
                // Records are appended in file order at m_nNumRawEdges, so the edge arrays end up
                // in the same order as the saved records.
                byte cData = byte.Parse(strP[0], NumberStyles.Number, CultureInfo.InvariantCulture);
                double fTime = double.Parse(strP[1], CultureInfo.InvariantCulture);
                m_acRawEdgeData[m_nNumRawEdges] = cData;
                m_afRawEdgeTimes[m_nNumRawEdges] = fTime;
                ++m_nNumRawEdges;
            }
            else if (String.Compare(strID, "TimingSCWidth", true) == 0)
            {
                // This width is stored first and limits how many columns each TimingSCData row may
                // fill below, so this record has to come before the data rows.
                m_nLoadSCWidth = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
            }
            else if (String.Compare(strID, "TimingSCData", true) == 0)
            {
                // Each TimingSCData record fills one row of afTimingFullData at m_nNumShowCalc,
                // and then the row counter moves on. The number of columns is the smaller of the
                // saved width and the table's column count. If the width is 5, the table has 4
                // columns and the row is "1.2,,3", then columns 0 to 2 become 1.2, NaN and 3. The
                // loop stops at i = 3 because only three fields exist, and column 3 keeps its
                // previous value.
                int nWS = Math.Min(m_nLoadSCWidth, DS.afTimingFullData.GetLength(1));
                for (int i = 0; i < nWS; ++i)
                {
                    if (i >= strP.Length)
                        break;
                    float fThis;
                    // An empty field stands for a missing value and is stored as NaN rather than
                    // zero, so a gap in the data is not read as a measured 0.
                    if (strP[i] == null || strP[i] == "")
                        fThis = float.NaN;
                    else
                        fThis = float.Parse(strP[i], CultureInfo.InvariantCulture);

                    DS.afTimingFullData[m_nNumShowCalc, i] = fThis;
                }
                ++m_nNumShowCalc;
            }
            else
            {
                // Identifiers this mode does not handle go to Mode_GraphBase.LoadData for the
                // settings it shares with other modes.
                base.LoadData(strID, strP);
            }
        }

        public override void PostOpen(OpenFileType nFileType)
        {
            // When there are no channels, the merge of defaults and loaded flags is done here.
            // This covers a file in which TimingMode was missing, or in which TimingChannelChoices
            // came after it. When channels already exist, the columns built during LoadData are
            // kept.
            if (DS.NumChannels == 0)
            {
                SetupDefaultChoices();
                if (m_abLoadChannelChoices != null)
                {
                    int nTC = Math.Min(m_abLoadChannelChoices.Length, m_abChannelChoices.Length);
                    for (int i = 0; i < nTC; ++i)
                        m_abChannelChoices[i] = m_abLoadChannelChoices[i];
                }
                SetupColumnsWithExistingChoices();
            }

            // The views are repopulated before their own PostOpen calls, and the parent's centre
            // panel is invalidated last so it redraws with the final state.
            m_dlv.Repopulate(true);
            m_topDisplay.Repopulate();
            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            m_graphical.PostOpen();
            m_dlv.PostOpen();
            m_Parent.CentrePanelInvalidate(true);
        }

        public override void ReadOldFile(string strFileName)
        {
            string strTitle = null;
            // Records are read until Peek reports the end of the stream. A record with a null
            // identifier is skipped. The using block disposes the reader even if a parse throws
            // part way through.
            using (CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.VersionOld, strFileName))
            {
                string strID = null;
                string[] strP = null;

                while (cfr.Peek() >= 0)
                {
                    cfr.ReadStringParameters(out strID, out strP, out strTitle);
                    if (strID != null)
                    {
                        if (String.Compare(strID, "ActualTimeIndex", true) == 0)
                        {
                            // The old format stores these indices one higher. An ActualTimeIndex
                            // of 3 becomes nTimeIndex 2. The NDP values are copied unchanged.
                            DS.nTimeIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture) - 1;
                        }
                        else if (String.Compare(strID, "ActualTimeNDP", true) == 0)
                        {
                            DS.nTimeNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "ActualDistanceIndex", true) == 0)
                        {
                        }
                        else if (String.Compare(strID, "ActualDistanceNDP", true) == 0)
                        {
                        }
                        else if (String.Compare(strID, "ActualVelocityIndex", true) == 0)
                        {
                            DS.nVelocityIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture) - 1;
                        }
                        else if (String.Compare(strID, "ActualVelocityNDP", true) == 0)
                        {
                            DS.nVelocityNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "ActualAccelerationIndex", true) == 0)
                        {
                            DS.nAccelerationIndex = Int32.Parse(strP[0], CultureInfo.InvariantCulture) - 1;
                        }
                        else if (String.Compare(strID, "ActualAccelerationNDP", true) == 0)
                        {
                            DS.nAccelerationNDP = Int32.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "Wizard_Measure", true) == 0)
                        {
                            // The old wizard names map onto the nearest current modes. Both TS_atA
                            // and V_atA become Speed_atA_SInt. A name not in this list leaves the
                            // timing mode unchanged.
                            if (strP[0] == "TS_atA")
                                m_nTimingMode = TMType.Speed_atA_SInt;
                            else if (strP[0] == "TS_AtoB")
                                m_nTimingMode = TMType.Speed_fromAtoB_Gap;
                            else if (strP[0] == "V_atA")
                                m_nTimingMode = TMType.Speed_atA_SInt;
                            else if (strP[0] == "V_AthenB")
                                m_nTimingMode = TMType.Speed_atAthenB_SInt;
                            else if (strP[0] == "V_AorB")
                                m_nTimingMode = TMType.Speed_atAorB_SInt;
                            else if (strP[0] == "A_atA")
                                m_nTimingMode = TMType.Accel_atA_DInt;
                            else if (strP[0] == "A_AtoB")
                                m_nTimingMode = TMType.Accel_fromAtoB_SInt;
                        }
                        else if (String.Compare(strID, "Wizard_TandS_CardLength", true) == 0)
                        {
                            // Each wizard page stored its own card length, but all three are
                            // loaded into the same m_fSICLength. The last one in the file
                            // therefore wins, and the same applies to the two DistanceAtoB
                            // entries.
                            m_fSICLength = float.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "Wizard_TandS_DistanceAtoB", true) == 0)
                        {
                            m_fDistanceAtoB = float.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "Wizard_Vel_CardLength", true) == 0)
                        {
                            m_fSICLength = float.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "Wizard_Vel_DistanceAtoB", true) == 0)
                        {
                            m_fDistanceAtoB = float.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "Wizard_Accel_CardLength", true) == 0)
                        {
                            m_fSICLength = float.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                        else if (String.Compare(strID, "Wizard_Accel_SegLength", true) == 0)
                        {
                            m_fSegLength = float.Parse(strP[0], CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            // Old files supply no raw edges, so the edge count is cleared. Default choices and
            // columns are then built for the mode that was read. Saved channel flags are not
            // merged here, unlike in LoadData and PostOpen.
            m_nNumRawEdges = 0;
            SetupDefaultChoices();
            SetupColumnsWithExistingChoices();
        }

        //==============================================================================
        // Actual view related handling
        //==============================================================================
        private int GetTMIndex(TMType tm)
        {
            // This is a linear search that returns the first m_aTInfo entry whose nMode equals tm.
            // It returns -1 when no entry matches, so callers must check for -1 before using the
            // result as an index.
            int nThis = -1;
            for (int i = 0; i < m_aTInfo.Length; ++i)
            {
                if (m_aTInfo[i].nMode == tm)
                {
                    nThis = i;
                    break;
                }
            }
            return nThis;
        }

        private void GetModeChannelChoices(int nIndex, out string[] astrChannelNames, out bool[] abChannelMustBeOn)
        {
            // nIndex must be a valid m_aTInfo position, for example a non-negative result of
            // GetTMIndex, or the array access throws. The two output arrays are parallel and
            // always as long as the mode's column list. Entry i holds column i's name and whether
            // that column must be shown.
            ColInfo[] aDC = m_aTInfo[nIndex].aColInfo;
            astrChannelNames = new String[aDC.Length];
            abChannelMustBeOn = new bool[aDC.Length];
            for (int i = 0; i < aDC.Length; ++i)
            {
                astrChannelNames[i] = aDC[i].strColName;
                abChannelMustBeOn[i] = aDC[i].bMustShow;
            }
        }

    }
}
