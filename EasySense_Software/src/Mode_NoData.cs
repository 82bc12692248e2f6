/*
 * Implements the program's idle mode, used when no data is open. The constructor clears the open
 * file name, refreshes the title and sets the program mode before it builds a ViewNoData panel.
 * That panel's mode-selection event is relayed through this class's own event to the handler the
 * caller supplies. Redisplay docks the panel into the main form's centre area, MakeThisMenu builds
 * a File, Settings and Help menu strip, and the toolbar is reported as entirely hidden. Most data,
 * file and remote-server hooks are empty or return false, because this mode holds nothing to load,
 * save or send.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MT = JalreNex.MT;
using SR = CalroVan.InterfaceBase.RetrieveDataType;

namespace EasySense_Software
{
    public class Mode_NoData : ModeBase
    {
        public delegate void ModeSelectedEventHandler(object sender, EventArgsGeneralUse e);
        /// <summary>
        /// Raised only by relaying the view's event, so subscribers see the original sender and
        /// arguments from ViewNoData.
        /// </summary>
        public event ModeSelectedEventHandler Event_ModeSelected;

        /// <summary>
        /// Created once in the constructor and reused by every Redisplay, so its state survives
        /// level changes and redraws.
        /// </summary>
        private ViewNoData m_nodata;

        #region Constructor and Destructor 

        public Mode_NoData(MainFrame parent, ModeSelectedEventHandler meh)
            : base( parent)
        {
            // For no data mode modify program level
            DS.strOpenFilename = null;                          // Because this is sometimes used for new files
            m_Parent.SetFormTitle();                            // As above

            DS.nProgMode = DS.ProgramModeType.NoData;             // Set mode first for the rest of the constructor

            m_nodata = new ViewNoData(parent);
            m_nodata.Event_ModeSelected += new ViewNoData.ModeSelectedEventHandler(m_nodata_Event_ModeSelected);
            // The caller's handler is attached to this class's event, so a selection in the view
            // reaches it through m_nodata_Event_ModeSelected.
            Event_ModeSelected += new ModeSelectedEventHandler(meh);


        }
        #endregion

        #region "Properties - read only"

        public override Rectangle GetGraphArea()
        {
            // A zero-size area, since this mode draws no graph.
            Rectangle r = new Rectangle(0, 0, 0, 0);
            return r;
        }

        #endregion

        #region "Menu and Toolbar handling Routines"

        public override void MakeThisMenu()
        {
            AddMenuItem(ModeBase.Menu.TFile, MT.LU("MNU_F_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
            AddMenuItem(ModeBase.Menu.FOpen, MT.LU("MNU_F_O"), new EventHandler(m_Parent.menuOpen_Click), ModeBase.Menu.TFile, LevelOptions.Index.Open);
            AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TFile, LevelOptions.Index.Always);
            AddMenuItem(ModeBase.Menu.FInterface, MT.LU("MNU_F_I"), new EventHandler(m_Parent.menuSelInt_Click), ModeBase.Menu.TFile, LevelOptions.Index.Interface);
            AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TFile, LevelOptions.Index.Always);
            AddMenuItem(ModeBase.Menu.FExit, MT.LU("MNU_F_EX"), new EventHandler(m_Parent.menuExit_Click), ModeBase.Menu.TFile, LevelOptions.Index.Always);

            AddMenuItem(ModeBase.Menu.TSettings, MT.LU("MNU_S_POP"), null, ModeBase.Menu.NullItem, LevelOptions.Index.Always);
            AddMenuItem(ModeBase.Menu.SSensorConfig, MT.LU("MNU_S_SC"), new EventHandler(m_Parent.menuSensConf_Click), ModeBase.Menu.TSettings, LevelOptions.Index.SensorConfig);
            
            // Only if set show this menu item
            if ( JalreNex.LanguageObjects.ShowLanguageMenu)
            {
                AddMenuItem(ModeBase.Menu.Separator, null, null, ModeBase.Menu.TSettings, LevelOptions.Index.Always);
                // Uses LevelOptions.Index.Always, like the separators, rather than a
                // level-specific index as the other items do.
                AddMenuItem(ModeBase.Menu.SSetLanguage, MT.LU("MNU_S_SETLAN"), new EventHandler(m_Parent.menuSetLanguage_Click), ModeBase.Menu.TSettings, LevelOptions.Index.Always);
            }

            BaseMakeHelpMenu();

            
            m_msMain = new MenuStrip();                 // create the user menu
            m_msMain.Items.Add(m_amenuItems[0]);		// file top level menu
            m_msMain.Items.Add(m_amenuItems[3]);		// settings top level menu
            m_msMain.Items.Add(m_amenuItems[7]);		// help top level menu

            // Runs last, once every item has been added and the strip exists.
            BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
        }

        public override void SetMenuGreyStates()
        {
            
        }

        /// <summary>
        /// Makes three passes over the toolbar, writing one flag per item in order: every button
        /// hidden, every button enabled, none checked. Each array must hold at least ts.Items.Count
        /// entries. Every item must be a ToolStripButton, or the foreach cast throws
        /// InvalidCastException.
        /// </summary>
        public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
        {
            int i = 0;
            foreach (ToolStripButton tsb in ts.Items)
            {
                bool b = false;
                
                abVisible[i] = b;
                i++;
            }
            i = 0;
            foreach (ToolStripButton tsb in ts.Items)
            {
                bool b = true;           
                abEnabled[i] = b;
                i++;
            }
            i = 0;
            foreach (ToolStripButton tsb in ts.Items)
            {
                bool b = false;           
                abChecked[i] = b;
                i++;
            }
        }
        #endregion

        public override void Exit()
        {
            // Leaving this mode only stops the display; the panel object itself is kept.
            StopDisplay();
        }

        public override void Redisplay()
        {
            // The base work runs before the centre panel is swapped.
            base.Redisplay();
            // Layout is suspended while the old contents are removed and the panel is added.
            // ResumeLayout(true) then performs the pending layout at once, so the Fill docking
            // sizes the panel straight away.
            m_Parent.CentrePanel.SuspendLayout();
            m_Parent.CentrePanel.Controls.Clear();              // Remove the old panel
            m_Parent.CentrePanel.Controls.Add(m_nodata);
            m_nodata.Dock = DockStyle.Fill;
            m_Parent.CentrePanel.Focus();                       // Probably not necessary but just in case
            m_Parent.CentrePanel.ResumeLayout(true);
        }

        public override void LevelChanged()
        {
            // The view is brought up to the new level before the base class reacts to the change.
            m_nodata.SetJustLevel();               // Will set all the buttons up too
            base.LevelChanged();
        }


        public void SetCapabilities(bool bSupportsRemote, bool bDoesLogging)
        {
            m_nodata.SetCapabilities(bSupportsRemote, bDoesLogging);
        }


        #region "Events received from sub form"
        private void m_nodata_Event_ModeSelected(object sender, EventArgsGeneralUse e)
        {
            // The event is null when nothing has subscribed, so raising it unchecked would throw.
            if (Event_ModeSelected != null)
                Event_ModeSelected(sender, e);      // Just pass on
        }
        #endregion

        public override void Resize(object sender, EventArgs e)
        {
            // The cast assumes the sender is always the main form. No repaint is done while the
            // form is hidden or minimised.
            Form f = (Form)sender;              // This is the Parent/main form
            if (!f.Visible)
                return;
            if (f.WindowState == FormWindowState.Minimized)
                return;
            // Invalidate only queues a repaint of the panel; it does not redraw synchronously.
            m_nodata.Invalidate();
        }


        public override void HandleToolbar(object sender, EventArgs e)
        {
       
        }

        #region "SendSetup - Actual Sending of Packets Back to Clients"

        public override void SSServer_SendNewSetup(SSServer.ToClients nToClients)
        {
            //none needed
        }
        public override void SSServer_SendCurrentState(SSServer.ToClients nToClients)
        {
            //none needed
        }
        #endregion

        public override void SSClient_HandleEvent(byte[] abData)
        {
            // nothing
        }

        public override void SSButton_ModeMayHaveChanged()
        {
            // Passes the client's Started flag, so the view can grey its buttons according to
            // whether the remote client is running.
            m_nodata.SetButtonGreyState(SSClient.Started);
        }

        public override void PreOpen()
        {
        }

        public override void LoadData(string strID, string[] strP)
        {

        }


        public override void PostOpen(ModeBase.OpenFileType nFileType)
        {
        }

        public override void SaveData(StreamWriter sw)
        {

        }

        public override void ReadOldFile(string strFileName)
        {
 
        }

        public override bool RetrieveData(SR nRetrieveData)
        {
            // There is never data to retrieve in this mode, so every request reports failure.
            return false;
        }

    }
}
