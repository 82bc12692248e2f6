using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Shows the HTML worksheet of a setup from the workroom, in front of (or instead of) the
	/// current mode: first before the setup is launched (ReadyToLaunch), then beside it, switched
	/// with the Worksheet button (MainFrame.WorksheetState). Back and Forward move through the
	/// pages of the worksheet.
	/// </summary>
	public class Mode_Worksheet : ModeBase
	{
		private WebBrowser m_wb;
		private TextBox m_tbText;		// the page as text until the browser has shown a page
		private bool m_bBrowserShows;	// the browser engine has completed a page (none may be installed)
		private string m_strUrl;

		public Mode_Worksheet(MainFrame parent)
			: base(parent)
		{
			m_strUrl = null;
			try
			{
				m_wb = new WebBrowser();
				m_wb.Dock = DockStyle.Fill;
				m_wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(m_wb_DocumentCompleted);
			}
			catch (Exception)
			{
				m_wb = null;
			}
			m_tbText = new TextBox();
			m_tbText.Multiline = true;
			m_tbText.ReadOnly = true;
			m_tbText.ScrollBars = ScrollBars.Both;
			m_tbText.BackColor = Color.White;
			m_tbText.Dock = DockStyle.Fill;
		}

		public void Navigate(string strUrl)
		{
			m_strUrl = strUrl;
			m_tbText.Text = File.Exists(strUrl) ? HtmlToText(File.ReadAllText(strUrl)) : strUrl;
			if (m_wb != null)
			{
				try
				{
					m_wb.Navigate(strUrl);
				}
				catch (Exception)
				{
					// no browser engine: the text box shows the page
					m_wb = null;
				}
			}
		}

		private static string HtmlToText(string strHtml)
		{
			string str = Regex.Replace(strHtml, @"<(script|style)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			str = Regex.Replace(str, @"<(br|/p|/h[1-6]|/li|/tr|/div)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
			str = Regex.Replace(str, @"<[^>]+>", "");
			return System.Net.WebUtility.HtmlDecode(str).Trim();
		}

		public void ClearWorksheet()
		{
			m_strUrl = null;
			m_tbText.Text = "";
			if (m_wb != null)
			{
				try
				{
					m_wb.Navigate("about:blank");
				}
				catch (Exception)
				{
					m_wb = null;
				}
			}
		}

		private Control View
		{
			get { return (m_wb != null && m_bBrowserShows) ? (Control)m_wb : m_tbText; }
		}

		private void m_wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (m_bBrowserShows)
				return;
			m_bBrowserShows = true;
			if (IsDisplayed)
			{
				m_Parent.CentrePanel.Controls.Clear();
				m_Parent.CentrePanel.Controls.Add(View);
			}
		}

		public override void Redisplay()
		{
			m_Parent.CentrePanel.SuspendLayout();
			m_Parent.CentrePanel.Controls.Clear();
			m_Parent.CentrePanel.Controls.Add(View);
			m_Parent.CentrePanel.ResumeLayout(true);
			base.Redisplay();
		}

		public override void MakeThisMenu()
		{
			AddMenuItem(Menu.TFile, MT.LU("MNU_F_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
			AddMenuItem(Menu.FHome, MT.LU("MNU_F_H"), new EventHandler(m_Parent.menuHome_Click), Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(Menu.Separator, null, null, Menu.TFile, LevelOptions.Index.Always);
			AddMenuItem(Menu.FExit, MT.LU("MNU_F_EX"), new EventHandler(m_Parent.menuExit_Click), Menu.TFile, LevelOptions.Index.Always);
			BaseMakeHelpMenu();

			m_msMain = new MenuStrip();
			m_msMain.Items.Add(m_amenuItems[(int)Menu.TFile]);
			m_msMain.Items.Add(m_amenuItems[(int)Menu.THelp]);
			BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
		}

		public override void SetMenuGreyStates()
		{
			if (m_amenuItems[(int)Menu.FHome] != null)
				m_amenuItems[(int)Menu.FHome].Enabled = !DS.bRunning;
		}

		/// <summary>
		/// Home and Cancel always; Launch before the setup is launched; the Worksheet button once
		/// it is; Back and Forward when the browser can go that way.
		/// </summary>
		public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
		{
			MainFrame.WorksheetState ws = m_Parent.m_WorksheetState;
			int i = 0;
			foreach (ToolStripItem tsi in ts.Items)
			{
				bool bVisible = false;
				bool bEnabled = true;
				if (tsi == m_Parent.m_tsbHome || tsi == m_Parent.m_tsbCancel)
					bVisible = true;
				else if (tsi == m_Parent.m_tsbLaunch)
					bVisible = ws == MainFrame.WorksheetState.ReadyToLaunch;
				else if (tsi == m_Parent.m_tsbWorksheet)
					bVisible = ws == MainFrame.WorksheetState.Launched_Visible || ws == MainFrame.WorksheetState.Launched_Invisible;
				else if (tsi == m_Parent.m_tsbBack)
				{
					bVisible = m_wb != null;
					bEnabled = m_wb != null && m_wb.CanGoBack;
				}
				else if (tsi == m_Parent.m_tsbForward)
				{
					bVisible = m_wb != null;
					bEnabled = m_wb != null && m_wb.CanGoForward;
				}
				abVisible[i] = bVisible;
				abEnabled[i] = bEnabled;
				abChecked[i] = false;
				i++;
			}
		}

		public override void HandleToolbar(object sender, EventArgs e)
		{
			if (m_wb == null)
				return;
			if (sender == (object)m_Parent.m_tsbBack)
				m_wb.GoBack();
			else if (sender == (object)m_Parent.m_tsbForward)
				m_wb.GoForward();
		}

		public override Rectangle GetGraphArea()
		{
			return View.RectangleToScreen(View.ClientRectangle);
		}

		public override void Exit()
		{
			StopDisplay();
		}

		public override void Resize(object sender, EventArgs e)
		{
			View.Invalidate();
		}

		// A worksheet holds no data of its own: opening, saving and retrieving go to the mode.
		public override void PreOpen()
		{
			ClearWorksheet();
		}

		public override void LoadData(string strID, string[] strP)
		{
			// no worksheet data in the files
		}

		public override void PostOpen(OpenFileType nFileType)
		{
			// no worksheet data in the files
		}

		public override void SaveData(StreamWriter sw)
		{
			// no worksheet data in the files
		}

		public override void ReadOldFile(string strFileName)
		{
			// no worksheet data in the old files
		}

		public override bool RetrieveData(InterfaceBase.RetrieveDataType nRetrieveData)
		{
			return false;
		}
	}
}
