using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The home screen: one button per mode. A button shows when the user level allows it and the
	/// interface can do it (remote logging, logging at all); while this program views another's
	/// logger the buttons that start logging are greyed.
	/// </summary>
	public class ViewNoData : UserControl
	{
		public enum ResultType
		{
			EasyLog,
			SnapShot,
			Timing,
			Graphical,
			Meters,
			Open,
			Workroom,
			Scope,
			Remote,
			SetupOnly,
			Pictogram,
			Counting,
			Exit,
			Interface,
			Apps,
			SetupRemote,
			Retrieve
		}

		public delegate void ModeSelectedEventHandler(object sender, EventArgsGeneralUse e);
		public event ModeSelectedEventHandler Event_ModeSelected;

		// The buttons of the home screen, in ResultType order up to Counting; texts DLG_HOME_S1..S12,
		// tool tips DLG_HOME_TT1..TT12.
		private const int NUM_BUTTONS = (int)ResultType.Counting + 1;

		private MainFrame m_Parent;
		private Label m_lblTitle;
		private FlowLayoutPanel m_flp;
		private Button[] m_abtn;
		private ToolTip m_tt;
		private bool m_bSupportsRemote;
		private bool m_bDoesLogging;
		private bool m_bClientStarted;

		public ViewNoData(MainFrame parent)
		{
			m_Parent = parent;
			m_bSupportsRemote = false;
			m_bDoesLogging = true;
			m_bClientStarted = false;

			BackColor = Color.White;
			m_tt = new ToolTip();

			m_lblTitle = new Label();
			m_lblTitle.Text = MT.LU("DLG_HOME_TITLE");
			m_lblTitle.Font = new Font(Font.FontFamily, 16, FontStyle.Bold);
			m_lblTitle.Dock = DockStyle.Top;
			m_lblTitle.Height = 50;
			m_lblTitle.TextAlign = ContentAlignment.MiddleCenter;

			m_flp = new FlowLayoutPanel();
			m_flp.Dock = DockStyle.Fill;
			m_flp.Padding = new Padding(20);
			m_flp.AutoScroll = true;
			if (RTLHelp.RTL)
			{
				RightToLeft = RightToLeft.Yes;
				m_flp.FlowDirection = FlowDirection.RightToLeft;
			}

			m_abtn = new Button[NUM_BUTTONS];
			for (int i = 0; i < NUM_BUTTONS; i++)
			{
				Button btn = new Button();
				btn.Text = MT.LU("DLG_HOME_S" + (i + 1));
				btn.Size = new Size(180, 60);
				btn.Margin = new Padding(10);
				btn.Tag = (ResultType)i;
				btn.Click += new EventHandler(Button_Click);
				m_tt.SetToolTip(btn, MT.LU("DLG_HOME_TT" + (i + 1)));
				m_abtn[i] = btn;
				m_flp.Controls.Add(btn);
			}

			Controls.Add(m_flp);
			Controls.Add(m_lblTitle);

			SetJustLevel();
		}

		private void Button_Click(object sender, EventArgs e)
		{
			if (Event_ModeSelected == null)
				return;

			EventArgsGeneralUse ea = new EventArgsGeneralUse();
			ea.nP0 = (int)(ResultType)((Button)sender).Tag;
			Event_ModeSelected(this, ea);
		}

		/// <summary>Shows the buttons the level and the interface allow.</summary>
		public void SetJustLevel()
		{
			SuspendLayout();
			for (int i = 0; i < NUM_BUTTONS; i++)
			{
				bool bShow;
				switch ((ResultType)i)
				{
					case ResultType.Open:
						bShow = LevelOptions.b(LevelOptions.Index.Open);
						break;
					case ResultType.Workroom:
					case ResultType.SetupOnly:
						bShow = true;
						break;
					case ResultType.Remote:
						bShow = m_bSupportsRemote;
						break;
					case ResultType.Scope:
						bShow = m_bDoesLogging && LevelOptions.b(LevelOptions.Index.Scope);
						break;
					default:
						// the real-time modes
						bShow = m_bDoesLogging;
						break;
				}
				m_abtn[i].Visible = bShow;
			}
			SetButtonGreyState(m_bClientStarted);
			ResumeLayout(true);
		}

		public void SetCapabilities(bool bSupportsRemote, bool bDoesLogging)
		{
			m_bSupportsRemote = bSupportsRemote;
			m_bDoesLogging = bDoesLogging;
			SetJustLevel();
		}

		/// <summary>A viewer follows the shared logger, so it cannot start a mode of its own.</summary>
		public void SetButtonGreyState(bool bClientStarted)
		{
			m_bClientStarted = bClientStarted;
			for (int i = 0; i < NUM_BUTTONS; i++)
			{
				ResultType rt = (ResultType)i;
				bool bLocalOnly = rt != ResultType.Open && rt != ResultType.Workroom && rt != ResultType.SetupOnly;
				m_abtn[i].Enabled = !(bClientStarted && bLocalOnly);
			}
		}
	}
}
