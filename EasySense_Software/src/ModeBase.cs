using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Base of every mode. A mode builds its own menu strip from numbered slots (m_amenuItems is
	/// indexed by Menu), filtered by the user level, and shows its views in the centre panel of
	/// the main form. The modes also index m_amenuItems by literal numbers, so the order of Menu
	/// must not change: the top level menus take slots 0 to 7, the graph mode items follow in the
	/// order Mode_GraphBase.MakeGeneralTopMenus creates them, but for Use previous selection before Use selection.
	/// </summary>
	public abstract class ModeBase
	{
		public enum Menu
		{
			TFile = 0,
			TEdit,
			TDisplay,
			TSettings,
			TAnalysis,
			TTools,
			TLang,
			THelp,				// 7

			FHome,				// 8
			FNew,
			FOpen,
			FSave,
			FSaveAs,
			FSaveSetup,
			FPrint,				// 14
			FPPageSetup,
			FPPrintGraph,
			FPPrintTable,
			FPPreviewGraph,
			FPPreviewTable,
			FExportExcel,		// 20
			FExportSIDCSV,
			FExportBmp,
			FMergeFile,			// 23
			FMergeRetrieve,		// 24
			FInterface,			// 25
			FExit,
			FOpenSetup,
			FileClose,
			FileSep2,

			ECopy,				// 30
			ECCopyTable,
			ECCopyGraph,
			ECCopyWindow,
			ECCopyData,
			ETransferToGraph,	// 35
			EDelete,
			EEraseDataSet,
			ESelWizard,			// 38
			EPreviousSel,		// 39: greyed while there is no selection in use to go back from
			EUseSel,

			DNumberOfGraphs,	// 41
			DGraphOptions,
			DXAxisOptions,
			DYAxisOptions,
			DGridOptions,
			DDisplayOptions,
			DShowTable,			// 47
			DShowMinMax,
			DResetMinMax,
			DChanges,
			DGauge,
			DDial,
			DNumeric,
			DBackGround,

			SOverlay,			// 55
			SSensorConfig,		// 56
			SToolBarConfig,
			SSetLanguage,
			SChangeUnits,
			SShowDataAs,
			SShowColumns,
			TEasySMP,
			TLevel,

			AValues,			// 64
			AInterval,
			ADifference,
			AArea,
			AGradient,			// 68
			AStatistics,

			TSmoothing,			// 70
			TAddPreLogFunc,
			TAddPostLogFunc,
			TBestFit,
			TNotes,
			TShowCalc,
			TTestMode,			// 76
			SpecialEvaluateExpression,
			SpecialSetScaleAndOffset,
			HelpShow,
			HelpAbout,
			FileSep3,

			NumberOfSlots,		// size of m_amenuItems; the names below have no slot

			NullItem,
			Separator,
			FileMode = TFile	// the File menu as the timing mode names it
		}

		public enum OpenFileType
		{
			Setup,
			Data,
			Retrieve,
			OldSSLSetup,
			OldSSLData
		}

		protected MainFrame m_Parent;
		protected ToolStripMenuItem[] m_amenuItems;
		protected MenuStrip m_msMain;
		private bool m_bDisplayed;

		public ModeBase(MainFrame parent)
		{
			m_Parent = parent;
			m_amenuItems = new ToolStripMenuItem[(int)Menu.NumberOfSlots];
			m_msMain = null;
			m_bDisplayed = false;
		}

		#region Menu building

		/// <summary>
		/// Creates the item of slot nItem under nParent (NullItem: a top level menu), unless the
		/// user level hides nIndex. A separator has no slot and goes straight into its parent.
		/// </summary>
		protected void AddMenuItem(Menu nItem, string strText, EventHandler eh, Menu nParent, LevelOptions.Index nIndex)
		{
			if (!LevelOptions.b(nIndex))
				return;

			ToolStripMenuItem parent = null;
			if (nParent != Menu.NullItem)
			{
				parent = m_amenuItems[(int)nParent];
				// The parent was hidden by the level, so its children are too.
				if (parent == null)
					return;
			}

			if (nItem == Menu.Separator)
			{
				if (parent != null)
					parent.DropDownItems.Add(new ToolStripSeparator());
				return;
			}

			ToolStripMenuItem tsmi = new ToolStripMenuItem(strText);
			if (eh != null)
				tsmi.Click += eh;
			if (RTLHelp.RTL)
				tsmi.RightToLeft = RightToLeft.Yes;

			m_amenuItems[(int)nItem] = tsmi;
			if (parent != null)
				parent.DropDownItems.Add(tsmi);
		}

		/// <summary>
		/// Adds the Help menu (help file and About) in slot THelp, and the items at the far end
		/// of the menu bar: the language (TLang, while the language may be changed), the
		/// connection to a shared logger (TEasySMP; while the menu is shown it is
		/// MainFrame.m_tsmiConnection, which SSButton labels) and the user level (TLevel, its
		/// icon; a click moves to the next level).
		/// </summary>
		protected void BaseMakeHelpMenu()
		{
			AddMenuItem(Menu.THelp, MT.LU("MNU_H_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(Menu.HelpShow, MT.LU("MNU_H_H"), new EventHandler(m_Parent.menuShowHelp_Click), Menu.THelp, LevelOptions.Index.Help);
			AddMenuItem(Menu.HelpAbout, MT.LU("MNU_H_A"), new EventHandler(m_Parent.menuAbout_Click), Menu.THelp, LevelOptions.Index.Always);

			ToolStripMenuItem tsmiLang = new ToolStripMenuItem(MT.LU("MNU_S_SETLAN"));
			tsmiLang.Alignment = ToolStripItemAlignment.Right;
			tsmiLang.Available = LanguageObjects.ShowLanguageMenu;
			tsmiLang.Click += new EventHandler(m_Parent.menuSetLanguage_Click);
			m_amenuItems[(int)Menu.TLang] = tsmiLang;

			ToolStripMenuItem tsmiConnection = new ToolStripMenuItem();
			tsmiConnection.Alignment = ToolStripItemAlignment.Right;
			tsmiConnection.Click += new EventHandler(m_Parent.menuConnect_Click);
			m_amenuItems[(int)Menu.TEasySMP] = tsmiConnection;

			ToolStripMenuItem tsmiLevel = new ToolStripMenuItem();
			tsmiLevel.Image = m_Parent.m_ilToolBarLevel.Images[LevelOptions.Level];
			tsmiLevel.ToolTipText = MT.LU("MES_TB_TT_LEVL");
			tsmiLevel.Alignment = ToolStripItemAlignment.Right;
			tsmiLevel.Click += new EventHandler(m_Parent.menuLevel_Click);
			m_amenuItems[(int)Menu.TLevel] = tsmiLevel;
		}

		/// <summary>
		/// Puts the level, connection and language items at the far end of the menu strip (where
		/// the mode has not placed them itself), and removes the separators that level filtering
		/// left at the start or end of a menu or next to another separator.
		/// </summary>
		protected void BaseAddLevelMenuItemAndRemovedDuplicateSeparators()
		{
			foreach (ToolStripItem tsi in m_msMain.Items)
			{
				ToolStripMenuItem tsmi = tsi as ToolStripMenuItem;
				if (tsmi != null)
					RemoveDuplicateSeparators(tsmi);
			}

			foreach (Menu n in new Menu[] { Menu.TLevel, Menu.TEasySMP, Menu.TLang })
			{
				ToolStripMenuItem tsmi = m_amenuItems[(int)n];
				if (tsmi != null && !m_msMain.Items.Contains(tsmi))
					m_msMain.Items.Add(tsmi);
			}
		}

		private static void RemoveDuplicateSeparators(ToolStripMenuItem tsmi)
		{
			ToolStripItemCollection items = tsmi.DropDownItems;
			bool bLastWasSeparator = true;			// a separator at the top is dropped
			for (int i = 0; i < items.Count; )
			{
				if (items[i] is ToolStripSeparator)
				{
					if (bLastWasSeparator)
					{
						items.RemoveAt(i);
						continue;
					}
					bLastWasSeparator = true;
				}
				else
				{
					bLastWasSeparator = false;
					ToolStripMenuItem sub = items[i] as ToolStripMenuItem;
					if (sub != null)
						RemoveDuplicateSeparators(sub);
				}
				i++;
			}
			// and one at the bottom
			if (items.Count > 0 && items[items.Count - 1] is ToolStripSeparator)
				items.RemoveAt(items.Count - 1);
		}

		/// <summary>Builds the menu afresh for the current level and shows it if the mode is on screen.</summary>
		private void RebuildMenu()
		{
			MenuStrip msOld = m_msMain;
			m_amenuItems = new ToolStripMenuItem[(int)Menu.NumberOfSlots];
			MakeThisMenu();
			if (m_bDisplayed)
			{
				m_Parent.SuspendLayout();
				if (msOld != null)
					m_Parent.Controls.Remove(msOld);
				ShowMenu();
				m_Parent.ResumeLayout(true);
			}
			if (msOld != null && msOld != m_msMain)
				msOld.Dispose();
			SetMenuGreyStates();
		}

		private void ShowMenu()
		{
			if (m_msMain == null)
				return;
			if (RTLHelp.RTL)
				m_msMain.RightToLeft = RightToLeft.Yes;
			m_msMain.Dock = DockStyle.Top;
			if (!m_Parent.Controls.Contains(m_msMain))
				m_Parent.Controls.Add(m_msMain);
			m_Parent.MainMenuStrip = m_msMain;

			// The connection item of the menu on show is the one SSButton labels.
			if (m_amenuItems[(int)Menu.TEasySMP] != null)
			{
				m_Parent.m_tsmiConnection = m_amenuItems[(int)Menu.TEasySMP];
				SSButton.RefreshState();
			}
		}

		#endregion

		#region Display

		/// <summary>Whether the mode's menu and views are on the main form.</summary>
		protected bool IsDisplayed
		{
			get { return m_bDisplayed; }
		}

		/// <summary>Takes the mode's menu and views off the main form.</summary>
		public void StopDisplay()
		{
			m_bDisplayed = false;
			m_Parent.SuspendLayout();
			// MainMenuStrip stays until the next mode's menu takes its place.
			if (m_msMain != null)
				m_Parent.Controls.Remove(m_msMain);
			m_Parent.CentrePanel.Controls.Clear();
			m_Parent.ResumeLayout(true);
		}

		/// <summary>
		/// Shows the mode's menu and sets the toolbar for the mode; the modes add their views
		/// before calling this.
		/// </summary>
		public virtual void Redisplay()
		{
			m_bDisplayed = true;
			if (m_msMain == null)
			{
				RebuildMenu();
			}
			else
			{
				m_Parent.SuspendLayout();
				ShowMenu();
				m_Parent.ResumeLayout(true);
			}
			m_Parent.SetToolbarAndMenuState();
		}

		/// <summary>
		/// The level decides which menu items exist, so the menu is built again: now when the
		/// mode is on show, else when it is shown next.
		/// </summary>
		public virtual void LevelChanged()
		{
			if (m_bDisplayed)
				RebuildMenu();
			else
				m_msMain = null;
		}

		#endregion

		#region Methods each mode provides

		public abstract void MakeThisMenu();
		public abstract void SetMenuGreyStates();
		public abstract void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked);
		public abstract Rectangle GetGraphArea();
		public abstract void Exit();
		public abstract void Resize(object sender, EventArgs e);
		public abstract void HandleToolbar(object sender, EventArgs e);
		public abstract void PreOpen();
		public abstract void LoadData(string strID, string[] strP);
		public abstract void PostOpen(OpenFileType nFileType);
		public abstract void SaveData(StreamWriter sw);
		public abstract void ReadOldFile(string strFileName);
		public abstract bool RetrieveData(InterfaceBase.RetrieveDataType nRetrieveData);

		#endregion

		#region Methods with a default

		public virtual void DoWizard()
		{
			// Only the modes that are set up before logging have a wizard.
		}

		public virtual bool InitialRead()
		{
			// Nothing to read from the interface by default.
			return true;
		}

		public virtual void DoPrinting(Graphics g, Rectangle rect, System.Drawing.Printing.PrintPageEventArgs e, int nPageNumber)
		{
			// Modes without a printout print nothing more.
			e.HasMorePages = false;
		}

		public virtual void SSServer_SendNewSetup(SSServer.ToClients nToClients)
		{
			// Modes without shared data send nothing.
		}

		public virtual void SSServer_SendCurrentState(SSServer.ToClients nToClients)
		{
			// Modes without shared data send nothing.
		}

		public virtual void SSClient_HandleEvent(byte[] abData)
		{
			// Modes without shared data ignore the packet.
		}

		public virtual void SSButton_ModeMayHaveChanged()
		{
			// The connection changed; the menu and toolbar follow it.
			SetMenuGreyStates();
		}

		#endregion
	}
}
