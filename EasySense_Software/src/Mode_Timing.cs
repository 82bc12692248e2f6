/*
 * Runs the timing mode of the graph view. It sets the global program state for timing and adjusts
 * the menus and toolbar for this mode. A wizard picks a row of m_aTInfo from three button choices
 * and gathers the setup parameters. Edges (one data byte and one time each) go into fixed buffers
 * that hold at most m_nMaxEdges entries. When this instance runs the SSServer it sends its setup
 * and edges to clients. When it is a client, SSClient_HandleEvent applies the setup and edges from
 * the controller and replays the edges through AddTimingData once the data-end message arrives.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// Summary description for Mode_Timing.
    /// </summary>
    public partial class Mode_Timing : Mode_GraphBase
    {
        const int m_nMaxSize = 2000;            // number of data points

        /// <summary>
        /// Capacity of m_afRawEdgeTimes and m_acRawEdgeData. The client append paths drop any edge
        /// that would go past this count.
        /// </summary>
        const int m_nMaxEdges = 2000;
        /// <summary>
        /// Length of the m_afSMData and m_afSMDataCopy arrays, which are allocated in their
        /// declarations.
        /// </summary>
        const int m_nMaxColumns = 14;

        const int WATCDOG_INTERVAL = 5000;

        /// <summary>
        /// Starts as Time_atA in the constructor. After that it is set only by a matching wizard
        /// row in PresentWizard or by a TimingNewSetup message from the controller.
        /// </summary>
        TMType m_nTimingMode;                       // Timing mode defining SIC/DIC behaviour
        float[] m_afSMData = new float[m_nMaxColumns];		// StateMachine data. Packed data for which column
                                                    //   SICG getting date. See m_anChannelMap

        float[] m_afSMDataCopy = new float[m_nMaxColumns];	// a copy for pasting into a jump later on

        /// <summary>
        /// m_afRawEdgeTimes[i] and m_acRawEdgeData[i] describe the same edge, and m_nNumRawEdges
        /// counts the filled entries from index 0. Every setup path sets that count back to 0.
        /// Every append path checks it against m_nMaxEdges first.
        /// </summary>
        double[] m_afRawEdgeTimes;
        byte[] m_acRawEdgeData;
        int m_nNumRawEdges;
		
        /// <summary>
        /// These setup parameters are static, so they outlive one Mode_Timing instance and prefill
        /// the wizard the next time it opens. A controller's TimingNewSetup message overwrites them
        /// directly.
        /// </summary>
        static float m_fSICLength;		// the A card length
        static float m_fSegLength;     // the A card flag seg length

        static float m_fDistanceAtoB;	// the distance between sensor A and sensor B
        static float m_fMassA;			// the "SIC mass" that hit sensor A
        static float m_fMassB;			// an object that was dropped on sensor B

        static float m_fPicketPitch;	// the gap between pickets
        static int m_nPicketIncrement; // extra gap between pit 14 and pit 1 
        static float m_fPullyDiameter;	// the diameter of the pully (including spokes)
        static int m_nPullyNumSpokes;	// the number of spokes
        static int m_nPullyIncrement;	// extra gap between last spoke and first

        /// <summary>
        /// Indexed by channel number in LevelChanged, menuChangeUnits_Click and SetTopDisplayNdp.
        /// It must therefore hold at least DS.NumChannels entries before any of those run.
        /// </summary>
        UnitType[] m_anUnitList;			// the types of units for all of the channels in DS.alChannelInfo (Index)
        /// <summary>
        /// Written by the wizard's page 6 or copied from the controller's setup. It is sent back to
        /// clients in every TimingNewSetup message, and page 3 reuses it when the mode row is
        /// unchanged.
        /// </summary>
        bool[] m_abChannelChoices;          // the channel choices

        int[] m_anChannelMap;               // maps the SICG state machine values onto their channels [0..13] -> [0..13] or Unused

        TimeSpan m_tsSMData;                // New data packed by SICG arrives in time slots

        int m_nLoadSCWidth;                 // During loads, remember that column width so that it can be restored if necessary
        int m_nNumShowCalc;

        bool[] m_abLoadChannelChoices;

        // watchdog for when a device stops responding
        private System.Threading.Timer _WatchdogTimer;
        private TimerCallback _WatchDogCallback;

        /// <summary>
        /// Row of m_aTInfo for the wizard's current selection. PresentWizard sets it from the
        /// current mode and TWizard_Page3Changed replaces it, storing -1 when no row matches. The
        /// page 1 and page 2 handlers read its location and equipment values as the choices to
        /// keep.
        /// </summary>
        int m_nTInfoIndex;
        /// <summary>
        /// Row that was current when the wizard opened. Page 3 compares the new row against it to
        /// decide whether the earlier channel ticks still apply.
        /// </summary>
        int m_nOriginalIndex;

        StateMachine m_nStateMachine;
        bool m_bUseB;
        bool m_bFirstCall;
        double m_fStartTime;
        StateType m_nState;
        StateType m_nState2;
        bool m_bStateDoneA;
        bool m_bStateDoneB;
        bool m_bStateAStarted;

        double m_fTemp0;
        double m_fTemp1;
        double m_fTemp2;
        double m_fTemp3;
        double m_fTemp20;
        double m_fTemp21;
        double m_fTemp22;
        double m_fTemp23;

        PicketPulleyMode m_nPPMode;
        double[] m_afPicketSMTimes;
        int m_nPicketSMIndex;
        int m_nPicketSMIncrement;
        double m_fPicketSMDistance;
        double m_fPicketSMCalcedDistance;
        bool m_bPicketSMAccelerationOK;

        double m_fVelMidTime;
        double m_fVelocity;
        double m_fVelMidTimeHistory;
        double m_fVelocityHistory;
        
        //-----------------------------------------------------------------------------

        public Mode_Timing(MainFrame parent)
            : base(parent)
        {
        	// Sets the shared program state to timing, with bar lines and a reading axis, before
        	// any data arrives.
        	DS.nProgMode = DS.ProgramModeType.Timing;
            DS.nGraphLine = DS.GraphLineType.Bar;
            DS.nGraphAxis = DS.GraphAxisType.Reading;

            // The edge buffers are allocated once at full capacity, and later appends only write
            // into them and advance m_nNumRawEdges.
            m_afRawEdgeTimes = new double[m_nMaxEdges];
            m_acRawEdgeData = new byte[m_nMaxEdges];
            m_nNumRawEdges = 0;

			m_nTimingMode = TMType.Time_atA;

            // Clears any full timing data left in the shared state.
            DS.afTimingFullData = null;
        }

        //-----------------------------------------------------------------------------

        public override void LevelChanged()
        {
            // The base class handles the level first; this override then sets the decimal places
            // used by timing quantities.
            base.LevelChanged();

            // Reads one decimal-place count per physical quantity from the level options, so each
            // channel is formatted by what it measures.
            DS.nTimeNDP = LevelOptions.n(LevelOptions.IndexInt.Timing_TimeNDP);
            DS.nDistanceNDP = LevelOptions.n(LevelOptions.IndexInt.Timing_DistanceNDP);
            DS.nVelocityNDP = LevelOptions.n(LevelOptions.IndexInt.Timing_VelocityNDP);
            DS.nAccelerationNDP = LevelOptions.n(LevelOptions.IndexInt.Timing_AccelerationNDP);
            DS.nMomentumNDP = LevelOptions.n(LevelOptions.IndexInt.Timing_MomentumNDP);
            DS.nKENDP = LevelOptions.n(LevelOptions.IndexInt.Timing_KENDP);

            SetTopDisplayNdp();

            // Each channel takes the count for its unit type. Discrete channels, and any unit type
            // the switch does not list, get 0 decimal places.
            for (int i = 0; i < DS.NumChannels; i++)
            {
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];
                int nDps = 0;
                switch (m_anUnitList[i])
                {
                    case UnitType.Discrete: nDps = 0; break;
                    case UnitType.Distance: nDps = DS.nDistanceNDP; break;
                    case UnitType.Time: nDps = DS.nTimeNDP; break;
                    case UnitType.Speed: nDps = DS.nVelocityNDP; break;
                    case UnitType.Acceleration: nDps = DS.nAccelerationNDP; break;
                    case UnitType.Momentum: nDps = DS.nMomentumNDP; break;
                    case UnitType.KineticEnergy: nDps = DS.nKENDP; break;
                }
                ci.nDps = nDps;
                // Stores ci back into the list, so the change takes effect whether ChannelInfo is
                // a struct or a class.
                DS.alChannelInfo[i] = ci;
            }

            // The table and the graph both show decimals, so both are redrawn.
            m_dlv.Invalidate(true);
            m_graphical.Invalidate(true);
        }
 
        //-----------------------------------------------------------------------------

        public override void MakeThisMenu()
        { 
			// Builds the shared menus first, then removes the items that timing mode does not
			// offer. Each removal checks for null and clears the slot, so a second call does not
			// try to remove the same item again.
			MakeGeneralTopMenus();

            // get rid of the old menu items
            if (m_amenuItems[(int)Menu.FileClose] != null)
            {
               m_amenuItems[(int)Menu.FileMode].DropDownItems.Remove(m_amenuItems[(int)Menu.FileClose]);
               m_amenuItems[(int)Menu.FileClose] = null;
            }
            if (m_amenuItems[(int)Menu.FileSep2] != null)
            {
               m_amenuItems[(int)Menu.FileMode].DropDownItems.Remove(m_amenuItems[(int)Menu.FileSep2]);
               m_amenuItems[(int)Menu.FileSep2] = null;
            }
            // Only the slot is cleared here; nothing is removed from a dropdown for this
            // separator.
            m_amenuItems[(int)Menu.FileSep3] = null;

            AddMenuItem(Menu.TSettings, MT.LU("MNU_S_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(Menu.SChangeUnits, MT.LU("MNU_S_CU"), new System.EventHandler(menuChangeUnits_Click), Menu.TSettings, LevelOptions.Index.ChangeUnits);
            AddMenuItem(Menu.SShowDataAs, MT.LU("MNU_S_DSA"), new System.EventHandler(menuShowDataAs_Click), Menu.TSettings, LevelOptions.Index.ShowDataAs);
            AddMenuItem(Menu.SShowColumns, MT.LU("MNU_S_COL"), new System.EventHandler(menuShowColumns_Click), Menu.TSettings, LevelOptions.Index.Always);
 
            AddMenuItem(Menu.SSensorConfig, MT.LU("MNU_S_SC"), new System.EventHandler(m_Parent.menuSensConf_Click), Menu.TSettings, LevelOptions.Index.SensorConfig);
            AddMenuItem(Menu.SToolBarConfig, MT.LU("MNU_S_TC"), new System.EventHandler(m_Parent.menuToolbarConf_Click), Menu.TSettings, LevelOptions.Index.Always);
			// The separator and the language entry are added only when the language menu is turned
			// on.
			if (LanguageObjects.ShowLanguageMenu)
			{
				AddMenuItem(Menu.Separator, null, null, Menu.TSettings, LevelOptions.Index.Always);
				AddMenuItem(Menu.SSetLanguage, MT.LU("MNU_S_SETLAN"), new System.EventHandler(m_Parent.menuSetLanguage_Click), Menu.TSettings, LevelOptions.Index.Always);
			}

            // Expression evaluation and scale-and-offset are removed from Tools in this mode.
            if (m_amenuItems[(int)Menu.SpecialEvaluateExpression] != null)
            {
                m_amenuItems[(int)Menu.TTools].DropDownItems.Remove(m_amenuItems[(int)Menu.SpecialEvaluateExpression]);
                m_amenuItems[(int)Menu.SpecialEvaluateExpression] = null;
            }

            if (m_amenuItems[(int)Menu.SpecialSetScaleAndOffset] != null)
            {
                m_amenuItems[(int)Menu.TTools].DropDownItems.Remove(m_amenuItems[(int)Menu.SpecialSetScaleAndOffset]);
                m_amenuItems[(int)Menu.SpecialSetScaleAndOffset] = null;
            }
            
			AddMenuItem(Menu.TShowCalc, MT.LU("MNU_T_SC"), new System.EventHandler(menuShowCalc_Click), Menu.TTools, LevelOptions.Index.ShowCalculation);

            if (m_amenuItems[(int)Menu.HelpAbout] != null)
            {
                m_amenuItems[(int)Menu.TTools].DropDownItems.Remove(m_amenuItems[(int)Menu.HelpAbout]);
                m_amenuItems[(int)Menu.HelpAbout] = null;
            }

			// A new MenuStrip is built from the top-level items in this order, which is the order
			// in which they appear.
			m_msMain = new MenuStrip();
			m_msMain.Items.Add(m_amenuItems[(int)Menu.FileMode]);
			m_msMain.Items.Add(m_amenuItems[(int)Menu.TSettings]);
			m_msMain.Items.Add(m_amenuItems[(int)Menu.TTools]);
			m_msMain.Items.Add(m_amenuItems[(int)Menu.THelp]);
			m_msMain.Items.Add(m_amenuItems[(int)Menu.TLang]);
			m_msMain.Items.Add(m_amenuItems[(int)Menu.TEasySMP]);
            m_msMain.Items.Add(m_amenuItems[(int)Menu.TLevel]);

            BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
        }

        //-----------------------------------------------------------------------------
        // these items are only enabled when not running

        public override void SetMenuGreyStates()
        {
            // The base class sets the common states first. The items below are then enabled only
            // while not running, and each is checked for null because MakeThisMenu may have
            // removed it.
            base.SetMenuGreyStates();

            if (m_amenuItems[(int)Menu.SpecialEvaluateExpression] != null)
            {
                m_amenuItems[(int)Menu.SpecialEvaluateExpression].Enabled = !DS.bRunning;
            }

            if (m_amenuItems[(int)Menu.SpecialSetScaleAndOffset] != null)
            {
                m_amenuItems[(int)Menu.SpecialSetScaleAndOffset].Enabled = !DS.bRunning;
            }

            if (m_amenuItems[(int)Menu.HelpAbout] != null)
            {
                m_amenuItems[(int)Menu.HelpAbout].Enabled = !DS.bRunning;
            }

            if (m_amenuItems[(int)Menu.TShowCalc] != null)
            {
                // Show Calculation also needs ShowCalcForThisMode to return true.
                m_amenuItems[(int)Menu.TShowCalc].Enabled = !DS.bRunning && (ShowCalcForThisMode());
            }
        }

        //-----------------------------------------------------------------------------

        public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
        {
            base.GetToolBarState(ts, ref abVisible, ref abEnabled, ref abChecked);

            // The counter i tracks each button's position, so the flags line up with ts.Items. The
            // foreach casts every item to ToolStripButton, so the toolstrip must contain only
            // buttons.
            int i = 0;
            foreach (ToolStripButton b in ts.Items)
            {
                // Gradient, area and overlay are hidden in this mode, and the delete button is
                // forced visible.
                if ((b == m_Parent.m_tsbGradient) || (b == m_Parent.m_tsbArea) || (b == m_Parent.m_tsbOverlay))
                {
                    abVisible[i] = false;
                }

                if (b == m_Parent.m_tsbDelete)
                {
                    abVisible[i] = true;
                }
                i++;
            }
        }

        //-----------------------------------------------------------------------------

        public override bool InitialRead()
        {
            // no data

			SetupDefaultChoices();			// need to make a default for SetupColumnsWithExistingChoices to use
            // Builds the columns from the default choices just made, since no wizard has run yet.
            SetupColumnsWithExistingChoices();

            // Starts with an empty edge buffer, and then every view is rebuilt from that empty
            // state. The method always returns true.
            m_nNumRawEdges = 0;

            m_dlv.Repopulate(true);
			m_topDisplay.Repopulate();
            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            m_Parent.CentrePanelInvalidate(true);

            return true;
       }

        //-----------------------------------------------------------------------------

        public override void DoWizard()
        {
            // While this instance runs as a client it never opens the wizard, because its setup
            // comes through SSClient_HandleEvent instead.
            if (SSClient.Started)
            {
                return;
            }

            // Stops if the user declines to save or discard unsaved data.
            if (!m_Parent.CheckDirtyAndSave())
            {
                return;
            }

            // A cancelled wizard leaves everything unchanged, because PresentWizard copies its
            // values back only on OK.
            if (PresentWizard(DialogTimingWizard.TimingWizardType.Record) != DialogResult.OK)
            {
                return;
            }

            DS.Override_Clear();		// since we're starting again, instead of just restoring the setup changes

	        // Rebuilds the columns from the choices the wizard just stored, then clears the old
	        // graph data and edges before the views are repopulated. SSClient_TimingNewSetup
	        // follows the same order.
	        SetupColumnsWithExistingChoices();

            m_Parent.SetFormTitle();

            m_graphical.ClearAllDataAfterNew();

            m_nNumRawEdges = 0;

            m_dlv.Repopulate(true);
            m_topDisplay.Repopulate();
            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            m_Parent.CentrePanelInvalidate(true);
        }

		//-----------------------------------------------------------------------------

        DialogResult PresentWizard(DialogTimingWizard.TimingWizardType twt)
        {
            // The wizard is told how many timing channels the connected interface reports, which
            // it can use to limit the channel choices.
            DialogTimingWizard dlg = new DialogTimingWizard(twt, m_Parent.m_if.GetCapabilities().nNumTimingChannels);

            // These handlers refill the later wizard pages whenever an earlier page's selection
            // changes.
            dlg.Page1HasChanged += new DialogTimingWizard.Page1ChangedEventHandler(TWizard_Page1Changed);			// event for changes of 1st popbox
            dlg.Page2HasChanged += new DialogTimingWizard.Page2ChangedEventHandler(TWizard_Page2Changed);			// event for changes of 2nd popbox
            dlg.Page3HasChanged += new DialogTimingWizard.Page3ChangedEventHandler(TWizard_Page3Changed);			// event for changes of 3rd popbox

            // Records the row for the current mode twice. m_nTInfoIndex moves as the user changes
            // pages, while m_nOriginalIndex keeps the starting row for page 3's comparison.
            m_nTInfoIndex = GetTMIndex(m_nTimingMode);
            m_nOriginalIndex = m_nTInfoIndex;

            // put initial values properties into the dialog
            dlg.nPage1Button = m_aTInfo[m_nTInfoIndex].nWizButton1;

            dlg.fSICCardLength = m_fSICLength;
            dlg.fDICSegLength = m_fSegLength;

            dlg.fDistanceAtoB = m_fDistanceAtoB;
            dlg.fMassA = m_fMassA;
            dlg.fMassB = m_fMassB;

            dlg.fPicketPitch = m_fPicketPitch;
            dlg.nPicketIncrement = m_nPicketIncrement;

            dlg.fPullyDiameter = m_fPullyDiameter;
            dlg.nPullyNumSpokes = m_nPullyNumSpokes;
            dlg.nPullyIncrement = m_nPullyIncrement;

            // On cancel nothing is copied back, so both the mode and the static parameters keep
            // their previous values.
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return DialogResult.Cancel;
            }

            int n1 = dlg.nPage1Button;
            int n2 = dlg.nPage2Button;
            int n3 = dlg.nPage3Button;

            // Takes the first row whose three wizard buttons all match. If no row matches,
            // m_nTimingMode keeps its previous value.
            for (int i = 0; i < m_aTInfo.Length; i++)
            {
                if ((m_aTInfo[i].nWizButton1 == n1) && (m_aTInfo[i].nWizButton2 == n2) && (m_aTInfo[i].nWizButton3 == n3))
                {
                    m_nTimingMode = m_aTInfo[i].nMode;
                    break;
                }
            }

            // The page 6 tick boxes become the channel choices used by
            // SetupColumnsWithExistingChoices.
            dlg.GetPage6Parameters(out m_abChannelChoices);

            m_fSICLength = dlg.fSICCardLength;
            m_fSegLength = dlg.fDICSegLength;

            m_fDistanceAtoB = dlg.fDistanceAtoB;
            m_fMassA = dlg.fMassA;
            m_fMassB = dlg.fMassB;

            m_fPicketPitch = dlg.fPicketPitch;
            m_nPicketIncrement = dlg.nPicketIncrement;

            m_fPullyDiameter = dlg.fPullyDiameter;
            m_nPullyNumSpokes = dlg.nPullyNumSpokes;
            m_nPullyIncrement = dlg.nPullyIncrement;

            // Updates the toolbar and menus for the new mode.
            m_Parent.SetToolbarAndMenuState();
            return DialogResult.OK;
        }

        //-----------------------------------------------------------------------------
        // Event handlers

        private void TWizard_Page1Changed(object sender, System.EventArgs e)
        {

            DialogTimingWizard dlg = (DialogTimingWizard)sender;

            // Reads the current row's location and equipment values as the targets to keep when
            // page 1 changes.
            Mode_Timing.PropMeasure nMode_Prop = m_aTInfo[m_nTInfoIndex].nPropMeasure;
            Mode_Timing.LocMeasure nMode_Loc = m_aTInfo[m_nTInfoIndex].nLocMeasure;
            Mode_Timing.EquipUsed nMode_Equip = m_aTInfo[m_nTInfoIndex].nEquipUsed;

            int nWizButton1 = dlg.nPage1Button;
            bool bFirst0 = true;
            bool bFirst2 = true;

            // The search keeps three candidates: the first row with the new page 1 button
            // (i0Find), the first such row that also has the same location (i2Find), and the first
            // that also has the same equipment (iFinal). For example, if no row under the new
            // button uses the current equipment but one shares the location, i2Find is chosen.
            int i0Find = -1;
            int i2Find = -1;
            int iFinal = -1;

            // go through all the timing modes looking for the first match for the wizard button                
            for (int i = 0; i < m_aTInfo.Length; i++)
            {
                if (m_aTInfo[i].nWizButton1 == nWizButton1)
                {
                    // remember the first match of the new wizard page1 page1 selection
                    if (bFirst0)
                    {
                        i0Find = i;
                        bFirst0 = false;
                    }

                    // if it maches the second wizard button                            
                    if (m_aTInfo[i].nLocMeasure == nMode_Loc)
                    {
                        // remember the first match of both wizard page1 and wizard pagr2...
                        if (bFirst2)
                        {
                            i2Find = i;
                            bFirst2 = false;
                        }

                        // if it also matches the mode have a complete match
                        if (m_aTInfo[i].nEquipUsed == nMode_Equip)
                        {
                            iFinal = i;
                            // Stopping here is enough, because i0Find and i2Find were set in this
                            // iteration or an earlier one.
                            break;
                        }

                    }
                }
            }

            int iIndex = -1;
            // go with the most exact match first...if not fall back slowly
            if (iFinal != -1)
            {
                iIndex = iFinal;
            }
            else if (i2Find != -1)
            {
                iIndex = i2Find;
            }
            else if (i0Find != -1)
            {
                iIndex = i0Find;
            }
            else
            {
                MessageBox.Show("program bug");
            }

            // page2 buttons depend on page 1
            dlg.nPage2Button = m_aTInfo[iIndex].nWizButton2;

            // what page 2 buttons are available?
            ArrayList al2 = new ArrayList();
            // Collects each distinct page 2 button among the rows with this page 1 button, in
            // table order. Contains skips repeats.
            for (int i = 0; i < m_aTInfo.Length; i++)
            {
                if (m_aTInfo[i].nWizButton1 == nWizButton1)
                {
                    int nWizButton2 = m_aTInfo[i].nWizButton2;

                    // make a list if its not already in the list
                    if (!al2.Contains(nWizButton2))
                    {
                        al2.Add(nWizButton2);
                    }
                }
            }

            dlg.SetPage2Parameters(al2);
        }

        //-----------------------------------------------------------------------------

        private void TWizard_Page2Changed(object sender, System.EventArgs e)
        {

            DialogTimingWizard dlg = (DialogTimingWizard)sender;

            // Only the equipment value is used below, as the preferred match once pages 1 and 2
            // are fixed.
            Mode_Timing.PropMeasure nMode_Prop = m_aTInfo[m_nTInfoIndex].nPropMeasure;
            Mode_Timing.LocMeasure nMode_Loc = m_aTInfo[m_nTInfoIndex].nLocMeasure;
            Mode_Timing.EquipUsed nMode_Equip = m_aTInfo[m_nTInfoIndex].nEquipUsed;

            int nWizButton1 = dlg.nPage1Button;
            int nWizButton2 = dlg.nPage2Button;

            bool bFirst2 = true;

            int i0Find = -1;
            int iFinal = -1;

            // go through all the timing modes looking for the first match for the wizard buttons                
            for (int i = 0; i < m_aTInfo.Length; i++)
            {
                if ((m_aTInfo[i].nWizButton1 == nWizButton1) && (m_aTInfo[i].nWizButton2 == nWizButton2))
                {
                    // remember the first match of the new wizard page1 and page2 selection
                    if (bFirst2)
                    {
                        i0Find = i;
                        bFirst2 = false;
                    }

                    // if it also matches the mode
                    if (m_aTInfo[i].nEquipUsed == nMode_Equip)
                    {
                        iFinal = i;
                        break;
                    }
                }
            }

            int iIndex = -1;
            if (iFinal != -1)
            {
                iIndex = iFinal;
            }
            else if (i0Find != -1)
            {
                iIndex = i0Find;
            }
            else
            {
                MessageBox.Show("program bug");
            }

            // the page 3 button depends on page2
            dlg.nPage3Button = m_aTInfo[iIndex].nWizButton3;

            // what page3 buttons are available?
            ArrayList al3 = new ArrayList();
            // Unlike the page 2 list, values are added here without a duplicate check, one for
            // each matching row.
            for (int i = 0; i < m_aTInfo.Length; i++)
            {
                // if page 1 and page 2 match...
                if ((m_aTInfo[i].nWizButton1 == nWizButton1) && (m_aTInfo[i].nWizButton2 == nWizButton2))
                {
                    // ...gather the page 3 choices
                    al3.Add(m_aTInfo[i].nWizButton3);
                }
            }

            dlg.SetPage3Parameters(al3);
        }

        //-----------------------------------------------------------------------------

        private void TWizard_Page3Changed(object sender, System.EventArgs e)
        {
            DialogTimingWizard dlg = (DialogTimingWizard)sender;
            int nWizButton1 = dlg.nPage1Button;
            int nWizButton2 = dlg.nPage2Button;
            int nWizButton3 = dlg.nPage3Button;

            // find the new m_nTInfoIndex for this state
            int iIndex = -1;
            int i;
            // An exact match on all three pages identifies one mode row, and the first match wins.
            for (i = 0; i < m_aTInfo.Length; i++)
            {
                if ((m_aTInfo[i].nWizButton1 == nWizButton1) && (m_aTInfo[i].nWizButton2 == nWizButton2) && (m_aTInfo[i].nWizButton3 == nWizButton3))
                {
                    iIndex = i;
                    break;
                }
            }

            // Stored even when it is -1, so the page 1 and page 2 handlers then read the row at
            // that index.
            m_nTInfoIndex = iIndex;

            if (iIndex == -1)
            {
                MessageBox.Show("program bug");
                return;
            }

            // what page 4 param fields are needed?
            dlg.SetPage4Parameters(m_aTInfo[iIndex].nParamTitleIndex, m_aTInfo[iIndex].nParamPicIndex, m_aTInfo[iIndex].nParameter1, m_aTInfo[iIndex].nParameter2, m_aTInfo[iIndex].nParameter3);

            // whatr page 5 unit titles?
            dlg.SetPage5Parameters(m_aTInfo[iIndex].nUnit1, m_aTInfo[iIndex].nUnit2, m_aTInfo[iIndex].nUnit3, m_aTInfo[iIndex].nUnit4);

            string[] astr;
            bool[] abChoices;
            // Returns the channel names for this row and the channels ticked by default.
            GetModeChannelChoices(iIndex, out astr, out abChoices);

            // use our current choicez for now, ready for the Page 6 to change 
            bool[] abControls;

            // If the user has come back to the starting row, the previous ticks are offered again.
            // Otherwise the defaults are copied into a new array, and abChoices is also passed
            // separately.
            if (iIndex == m_nOriginalIndex)
            {
                abControls = m_abChannelChoices;			// they haven't changed so send the same as when you last showed it
            }
            else
            {
                abControls = new bool[abChoices.Length];	// TN[i] has changed so defautl the checkboxes
                for (i = 0; i < abChoices.Length; i++)
                {
                    abControls[i] = abChoices[i];
                }
            }

            dlg.SetPage6Parameters(astr, abChoices, abControls);

        }

        //-----------------------------------------------------------------------------
		// controller oints to us

        public override void SSServer_SendNewSetup(SSServer.ToClients nToClients)
        {
            // Does nothing unless this instance is running the server.
            if (!SSServer.ServerStarted)
            {
                return;
            }
            
            // tell our own clients that there is a new setup
            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SeTimingNewSetup(
                    m_nTimingMode, m_fSICLength, m_fSegLength, m_fDistanceAtoB,
                    m_fMassA, m_fMassB,
                    m_fPicketPitch, m_nPicketIncrement,
                    m_fPullyDiameter, m_nPullyNumSpokes, m_nPullyIncrement, 
                    m_abChannelChoices));

                SSServer.NotifyClients(SSSerialise.SeFileName(System.IO.Path.GetFileName(DS.strOpenFilename)));
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SeTimingNewSetup(
                    m_nTimingMode, m_fSICLength, m_fSegLength, m_fDistanceAtoB,
                    m_fMassA, m_fMassB,
                    m_fPicketPitch, m_nPicketIncrement,
                    m_fPullyDiameter, m_nPullyNumSpokes, m_nPullyIncrement, 
                    m_abChannelChoices));

                SSServer.NotifyNewClients(SSSerialise.SeFileName(System.IO.Path.GetFileName(DS.strOpenFilename)));
            }
        }

        //-----------------------------------------------------------------------------

        public void SSTimingModeSendNewData(SSServer.ToClients nToClients)
        {
            if (!SSServer.ServerStarted)
            {
				return;
            }

            // With no edges, neither the data nor the end message is sent, so clients do not
            // replay anything.
            if (m_nNumRawEdges == 0)
			{
				return;
			}
			
            // Copies only the filled part of the buffers, so the message carries exactly
            // m_nNumRawEdges edges.
            byte[] abEdgeData = new byte[m_nNumRawEdges];
            double[] afEdgeTimes = new double[m_nNumRawEdges];

            for (int i = 0; i < m_nNumRawEdges; i++)
            {
                abEdgeData[i] = m_acRawEdgeData[i];
                afEdgeTimes[i] = m_afRawEdgeTimes[i];
            }

            SSSerialise.NewTimingData NTD = new SSSerialise.NewTimingData(0, abEdgeData, afEdgeTimes);

            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SeTimingNewData(NTD));
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SeTimingNewData(NTD));
            }

            // The end message goes to the same clients as the data. A client rebuilds its views
            // and replays the edges only when it receives this message.
            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SeTimingSendDataEnd());
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SeTimingSendDataEnd());
            }
		}

        //-----------------------------------------------------------------------------

        public void SSTimingModeStartLogging()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            // Clients reset their state system when they receive this, and the viewer is marked
            // busy while logging runs.
            SSServer.NotifyClients(SSSerialise.SeTimingStartLogging());
            m_Parent.DoSSServer_SetViewerBusyState(true, "", "");
        }

        //-----------------------------------------------------------------------------

        public void SSTimingModeStopLogging()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            // Clients clear their top readouts to NaN when they receive this, and the viewer is no
            // longer shown as busy.
            SSServer.NotifyClients(SSSerialise.SeTimingStopLogging());
            m_Parent.DoSSServer_SetViewerBusyState(false, "", "");
        }

        //-----------------------------------------------------------------------------

        public void SSTimingSendNewSamplePoint()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            // Sends only the newest edge, so at least one edge must already be in the buffers,
            // because with none the index would be -1.
            SSSerialise.TimingNewSample TNS = new SSSerialise.TimingNewSample(
                m_acRawEdgeData[m_nNumRawEdges - 1],
                m_afRawEdgeTimes[m_nNumRawEdges - 1] );

            SSServer.NotifyClients(SSSerialise.SeTimingSendSample(TNS));
        }

        //-----------------------------------------------------------------------------

        public void SSTimingUpdateHeader(float[] afData)
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            // notify clients about the updated header data only
            SSServer.NotifyClients(SSSerialise.SeTimingUpdateHeader(afData));
        }

        //-----------------------------------------------------------------------------
        
        public override void SSServer_SendCurrentState(SSServer.ToClients nToClients)
        {
            if (SSServer.ServerStarted)
            {
                // The setup goes first, so a client has cleared its buffers and columns before the
                // edges arrive.
                SSServer_SendNewSetup(nToClients);
                SSTimingModeSendNewData(nToClients);
            }
        }

        //-----------------------------------------------------------------------------
        // messages from the controller

        public override void SSClient_HandleEvent(byte[] abData)
        {
            // The message kind is read from byte 9 of the payload. Kinds without a case here are
            // ignored.
            switch ((SSSerialise.SSMessages)abData[9])
            {
                case SSSerialise.SSMessages.TimingNewSetup:
                    {
                        bool[] abChoices;
                        // Deserialises straight into the mode and the static parameters, so the
                        // controller's values replace the local ones before the columns are
                        // rebuilt.
                        SSSerialise.DeTimingNewSetup(abData, out m_nTimingMode, out m_fSICLength, out m_fSegLength,
                            out m_fDistanceAtoB, out m_fMassA, out m_fMassB,
                            out m_fPicketPitch, out m_nPicketIncrement,
                            out m_fPullyDiameter, out m_nPullyNumSpokes, out m_nPullyIncrement,
                            out abChoices);
                        SSClient_TimingNewSetup(abChoices);
                    }
                    break;

                case SSSerialise.SSMessages.TimingNewData:
                    {
                        SSSerialise.NewTimingData NTD;
                        SSSerialise.DeTimingNewData(abData, out NTD);
                        SSClient_TimingNewData(NTD);
                    }
                    break;

                case SSSerialise.SSMessages.TimingNewDataEnd:
                    SSClient_TimingNewDataEnd();
                    break;

                case SSSerialise.SSMessages.TimingStartLogging:
                    SSClient_TimingStartLogging();
                    break;

                case SSSerialise.SSMessages.TimingStopLogging:
                    SSClient_TimingStopLogging();
                    break;

                case SSSerialise.SSMessages.TimingSendSample:
                    {
                        SSSerialise.TimingNewSample TNS;
                        SSSerialise.DeTimingSendSample(abData, out TNS);
                        SSClient_TimingNewSamplePoint(TNS);
                    }
                    break;

                case SSSerialise.SSMessages.TimingUpdateHeader:
                    {
                        float[] afData;
                        SSSerialise.DeTimingUpdateHeader(abData, out afData);
                        SSClient_TimingUpdateHeader(afData);
                    }
                    break;
            }
        }

		//-----------------------------------------------------------------------------
        protected void SSClient_TimingNewSetup(bool[] abControllerChannelChoices)
        {
            // Follows the same reset order as DoWizard, but takes the channel choices from the
            // controller instead of from the wizard.
            DS.Override_Clear();		// since we're starting again, instead of just restoring the setup changes.

            SetupDefaultChoices();
            
            // Copies the controller's ticks over the defaults element by element.
            // m_abChannelChoices therefore needs at least as many entries as the controller sent.
            for (int i = 0; i < abControllerChannelChoices.Length; i++)
            {
                m_abChannelChoices[i] = abControllerChannelChoices[i]; 
            }

            SetupColumnsWithExistingChoices();

            m_Parent.SetFormTitle();

            m_graphical.ClearAllDataAfterNew();

            // Empties the edge buffer so the TimingNewData messages that follow start at index 0.
            m_nNumRawEdges = 0;

            m_dlv.Repopulate(true);
            m_topDisplay.Repopulate();
            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            m_Parent.CentrePanelInvalidate(true);
        }

        //-----------------------------------------------------------------------------

        protected void SSClient_TimingNewData(SSSerialise.NewTimingData NTD)
        {
            // Appends each received edge while space remains. Edges beyond m_nMaxEdges are dropped
            // silently; for example, with 1990 edges held and 20 arriving, only the first 10 are
            // kept. EdgeTimes must be at least as long as EdgeData.
            for (int i = 0; i < NTD.EdgeData.GetLength(0); i++)
            {
                if (m_nNumRawEdges < m_nMaxEdges)
                {
                    m_acRawEdgeData[m_nNumRawEdges] = NTD.EdgeData[i];
                    m_afRawEdgeTimes[m_nNumRawEdges] = NTD.EdgeTimes[i];
                    m_nNumRawEdges++;
                }
            }
        }
        
        //-----------------------------------------------------------------------------

        protected void SSClient_TimingNewDataEnd()
        {
			// Runs after all TimingNewData messages have arrived, so the whole received buffer is
			// processed at once.
			DS.nGraphAxis = DS.GraphAxisType.Reading;
			DS.dtStartTime = DateTime.Now;

            SetupColumnsWithExistingChoices();
            m_dlv.Repopulate(true);
			m_topDisplay.Repopulate();
            m_graphical.Repopulate(true, ViewGraphical.RepopType.Normal);
            m_Parent.CentrePanelInvalidate(true);

            // Resets the state system before the replay, so the edges are processed from a clean
            // state.
            ResetStateSystem();

            for (int i = 0; i < m_nNumRawEdges; i++)
            {
                byte nData = m_acRawEdgeData[i];
                double fTime = m_afRawEdgeTimes[i];

                // Passes false here, while live samples in SSClient_TimingNewSamplePoint pass
                // true. The replay stops at the first edge for which AddTimingData returns false.
                bool bRes = AddTimingData(nData, fTime, false);
                if (!bRes)
                {
                    break;
                }
            }
        }

        //-----------------------------------------------------------------------------

        protected void SSClient_TimingStartLogging()
        {
            ResetStateSystem();
        }

        //-----------------------------------------------------------------------------

        protected void SSClient_TimingStopLogging()
        {
            // Sets every channel's top readout to NaN.
            for (int i = 0; i < DS.NumChannels; i++)
            {
                m_topDisplay.SetData(i, Single.NaN);
            }
        }

        //-----------------------------------------------------------------------------

        protected void SSClient_TimingNewSamplePoint(SSSerialise.TimingNewSample TNS)
        {
            // When the buffer is full the sample is ignored completely, and AddTimingData is not
            // called for it either.
            if (m_nNumRawEdges == m_nMaxEdges)
            {
                return;
            }
            else
            {
                m_acRawEdgeData[m_nNumRawEdges] = TNS.EdgeData;
                m_afRawEdgeTimes[m_nNumRawEdges] = TNS.EdgeTime;
                m_nNumRawEdges++;

                // Statistics are recalculated from the whole buffer after each new edge, but only
                // while they are shown.
                if (DS.bShowStatistics)
                {
                    CalcStatistics();
                    m_graphical.Invalidate(true);
                }
            }

            AddTimingData(TNS.EdgeData, TNS.EdgeTime, true);
        }

        //-----------------------------------------------------------------------------

        protected void SSClient_TimingUpdateHeader(float[] afData)
        {
            // Writes the values in order to the top readouts, one readout for each value.
            for (int i = 0; i < afData.Length; i++)
            {
                m_topDisplay.SetData(i, afData[i]);
            }
        }

		//-----------------------------------------------------------------------------

        private void menuChangeUnits_Click(object sender, EventArgs e)
        { 
            DialogTimingUnits dlg = new DialogTimingUnits();

			// The old unit indices are saved before the dialog, which may change the DS unit
			// indices. Each factor is then the new conversion over the old one.
			int nTimeIndex = DS.nTimeIndex;
			int nDistanceIndex = DS.nDistanceIndex;
			int nVelocityIndex = DS.nVelocityIndex;
			int nAccelerationIndex = DS.nAccelerationIndex;
			int nMomentumIndex = DS.nMomentumIndex;
			int nKEIndex = DS.nKEIndex;

            // The dialog's result is not checked. If no index changed, every factor works out to 1
            // and the values stay the same.
            dlg.ShowDialog();
            
            float fFactor = 1f;
            for (int i = 0; i < DS.NumChannels; i++)
            {
                ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];

		        switch (m_anUnitList[i])
		        {
                    // Discrete channels are not converted and keep their units and decimals.
                    case UnitType.Discrete:
						fFactor = 1f;
						break;
			        case UnitType.Distance:
				        // For example, if the old distance conversion is 1 and the new one is 100,
				        // every distance value and limit is multiplied by 100.
				        fFactor = 1f * DS.fDistanceConv[DS.nDistanceIndex] / DS.fDistanceConv[nDistanceIndex];
                    
						// display will have changed

		                ci.strUnits = DS.strDistanceUnit[DS.nDistanceIndex];
		                ci.nDps = DS.nDistanceNDP;
						break;

			        case UnitType.Time:
				        fFactor = 1f * DS.fTimeConv[DS.nTimeIndex] / DS.fTimeConv[nTimeIndex];

		                ci.strUnits = DS.strTimeUnit[DS.nTimeIndex];
		                ci.nDps = DS.nTimeNDP;
						break;

			        case UnitType.Speed:
				        fFactor = 1f * DS.fVelocityConv[DS.nVelocityIndex] / DS.fVelocityConv[nVelocityIndex];

		                ci.strUnits = DS.strVelocityUnit[DS.nVelocityIndex];
		                ci.nDps = DS.nVelocityNDP;
						break;

			        case UnitType.Acceleration:
				        fFactor = 1f * DS.fAccelerationConv[DS.nAccelerationIndex] / DS.fAccelerationConv[nAccelerationIndex];

		                ci.strUnits = DS.strAccelerationUnit[DS.nAccelerationIndex];
		                ci.nDps = DS.nAccelerationNDP;
						break;

			        case UnitType.Momentum:
				        fFactor = 1f * DS.fMomentumConv[DS.nMomentumIndex] / DS.fMomentumConv[nMomentumIndex];

		                ci.strUnits = DS.strMomentumUnit[DS.nMomentumIndex];
		                ci.nDps = DS.nMomentumNDP;
						break;

			        case UnitType.KineticEnergy:
				        fFactor = 1f * DS.fKEConv[DS.nKEIndex] / DS.fKEConv[nKEIndex];

		                ci.strUnits = DS.strKEUnit[DS.nKEIndex];
		                ci.nDps = DS.nKENDP;
						break;
		        }

                // The default and current axis limits are scaled with the data, so the graph keeps
                // showing the same range.
                ci.fDefaultMin *= fFactor;
                ci.fDefaultMax *= fFactor;
                ci.fMin *= fFactor;
                ci.fMax *= fFactor;

	            // Only the first nDataSize samples are converted, because those are the ones that
	            // hold data.
	            for (int k = 0; k < ci.nDataSize; k++)
	            {
		            ci.fData[k] *= fFactor;
	            }
	
	            // Stores ci back into the list, so the change takes effect whether ChannelInfo is
	            // a struct or a class.
	            DS.alChannelInfo[i] = (object)ci;
            }

			// The table headers and the readouts above it take their units when they are refilled.
			SetTopDisplayNdp();

			// The table's headers and the readouts above it take their units when they are filled
			m_dlv.Repopulate(false);
			m_topDisplay.SetDetails();
            m_graphical.Repopulate(false, ViewGraphical.RepopType.Normal);
            m_graphical.Invalidate(true);
        }

		//-----------------------------------------------------------------------------
		// a number of call chains leed to a call of this method

        private void SetTopDisplayNdp()
        {
			// One setting is created for each entry in alChannelInfo, and the first NumChannels
			// settings are filled using the same unit-to-decimals mapping as LevelChanged.
			ViewTopDisplay.SectionSetting[] ss = new ViewTopDisplay.SectionSetting[DS.alChannelInfo.Count];

            for (int i = 0; i < DS.NumChannels; i++)
            {
                int nDps = 0;
                switch (m_anUnitList[i])
                {
					case UnitType.Discrete:			nDps = 0;						break;
					case UnitType.Distance:			nDps = DS.nDistanceNDP;			break;
					case UnitType.Time:				nDps = DS.nTimeNDP;				break;
					case UnitType.Speed:			nDps = DS.nVelocityNDP;			break;
					case UnitType.Acceleration:		nDps = DS.nAccelerationNDP;		break;
					case UnitType.Momentum:			nDps = DS.nMomentumNDP;			break;
					case UnitType.KineticEnergy:	nDps = DS.nKENDP;				break;
                }

		        ss[i].m_nNdp = nDps;
            }

			// Passes all the settings to the top display in one call.
			m_topDisplay.SetNdp(ss);
		}
    }
}
