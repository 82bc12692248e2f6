/*
 * Guides the setup of a timing measurement on six stacked panels, only one of them visible at a
 * time. Choosing a radio button on pages 1 to 3 stores its Tag in nPageNButton and raises the
 * change event for that page and every later one. A handler can therefore refill the following
 * pages through the SetPageNParameters methods; OnLoad runs this chain once for the starting
 * choice. Equipment values are kept in public fields in stored units and converted to and from the
 * typed unit with DS's entered-unit tables. Next and Finish do not leave page 4 until every shown
 * value parses as a positive number.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The timing wizard, six pages: 1 what is measured, 2 where (light gates A and B), 3 with
	/// what (card, picket fence, pulley), 4 the values of the equipment, 5 the units the results
	/// come in, 6 the columns shown. The choices of pages 1 to 3 are numbered buttons; the timing
	/// mode answers each change (PageNHasChanged) with the choices of the next pages. Reinterpret
	/// and Retrieve start from recorded edges, LastPage only shows page 6.
	/// </summary>
	public class DialogTimingWizard : MIRORIA_Dialog
	{
		/// <summary>
		/// Of these types, only LastPage changes how this class behaves: the wizard opens on page 6
		/// and Back cannot go below it.
		/// </summary>
		public enum TimingWizardType { Record, Reinterpret, Retrieve, LastPage }
		/// <summary>
		/// Each value other than None maps to one public field through GetParam and SetParam, and
		/// to the page 4 text DLG_TMWZ_P4_S(value + 1), e.g. DistAB (3) uses S4.
		/// </summary>
		public enum Param { None, SICLen, DICLen, DistAB, MssA, MssB, PPitch, PInc }
		/// <summary>
		/// Each value other than None gives the page 5 text DLG_TMWZ_P5_S(value + 1) and picks a
		/// unit list from DS in UnitText.
		/// </summary>
		public enum DUnit { None, Time, Dist, Sped, Accl, Mtum, KE }

		public delegate void Page1ChangedEventHandler(object sender, EventArgs e);
		public delegate void Page2ChangedEventHandler(object sender, EventArgs e);
		public delegate void Page3ChangedEventHandler(object sender, EventArgs e);
		public event Page1ChangedEventHandler Page1HasChanged;
		public event Page2ChangedEventHandler Page2HasChanged;
		public event Page3ChangedEventHandler Page3HasChanged;

		/// <summary>
		/// The Tag numbers of the checked buttons, counted from 1; the handlers read them when a
		/// page changes.
		/// </summary>
		public int nPage1Button;
		public int nPage2Button;
		public int nPage3Button;
		/// <summary>
		/// Kept in stored units; page 4 shows each one multiplied by its entry factor and divides
		/// typed values back.
		/// </summary>
		public float fSICCardLength;
		public float fDICSegLength;
		public float fDistanceAtoB;
		public float fMassA;
		public float fMassB;
		public float fPicketPitch;
		/// <summary>
		/// No Param refers to the pulley fields, so page 4 neither shows nor sets them.
		/// </summary>
		public float fPullyDiameter;
		/// <summary>
		/// A whole number, shown and stored without unit conversion; typed fractions are truncated
		/// in SetParam.
		/// </summary>
		public int nPicketIncrement;
		public int nPullyNumSpokes;
		public int nPullyIncrement;

		private const int NUM_PAGES = 6;
		// Page 2 texts per page 1 choice (time, distance, speed, acceleration, momentum and KE, raw).
		private static readonly string[] m_astrPage2Group = { "T", "T", "S", "A", "M", "R" };
		// Page 2 choices that need gate B, per page 1 choice.
		private static readonly int[][] m_aanNeedsB = {
			new int[] { 2, 3, 4 }, new int[0], new int[] { 2, 3, 4 }, new int[] { 2, 3, 4, 5 }, new int[] { 2, 3, 6, 7 }, new int[] { 2 } };

		private TimingWizardType m_nType;
		/// <summary>
		/// Below 2, the page 2 choices listed in m_aanNeedsB are disabled.
		/// </summary>
		private int m_nNumTimingChannels;
		private Panel[] m_apnl;
		/// <summary>
		/// Index of the visible panel, 0 to 5.
		/// </summary>
		private int m_nPage;
		private Button m_btnBack, m_btnNext, m_btnFinish;
		private Panel m_pnlPage1Choices, m_pnlPage2Choices, m_pnlPage3Choices;
		private Label m_lblPage2Title;
		private Label m_lblPage4Title;
		private Label[] m_alblParam;
		private TextBox[] m_atbParam;
		/// <summary>
		/// One slot per page 4 row; None hides the row, and three Nones make PageUsed skip page 4.
		/// </summary>
		private Param[] m_anParam;
		private Label[] m_alblUnits;
		private CheckedListBox m_clbColumns;
		/// <summary>
		/// Starts empty, so ItemCheck forces nothing before SetPage6Parameters has run.
		/// </summary>
		private bool[] m_abMustShow;
		/// <summary>
		/// True while code itself checks buttons or fills the column list. The click handlers then
		/// do nothing, so refilling a page does not raise the change events again.
		/// </summary>
		private bool m_bSetting;

		public DialogTimingWizard(TimingWizardType nType, int nNumTimingChannels)
		{
			m_nType = nType;
			m_nNumTimingChannels = nNumTimingChannels;
			m_anParam = new Param[3];
			m_abMustShow = new bool[0];
			nPage1Button = 1;
			nPage2Button = 1;
			nPage3Button = 1;

			Text = MT.LU("DLG_TMWZ_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(460, 340);

			m_apnl = new Panel[NUM_PAGES];
			// All panels share the same bounds; ShowPage makes exactly one visible.
			for (int i = 0; i < NUM_PAGES; i++)
			{
				m_apnl[i] = new Panel();
				m_apnl[i].SetBounds(0, 0, 460, 295);
				m_apnl[i].Visible = false;
				Controls.Add(m_apnl[i]);
			}

			// page 1: what is measured
			AddLabel(m_apnl[0], MT.LU("DLG_TMWZ_P1_S1"), 10);
			m_pnlPage1Choices = AddChoicePanel(m_apnl[0]);
			// The buttons use texts S2 to S7, because S1 is the page question.
			for (int i = 1; i <= 6; i++)
				AddChoice(m_pnlPage1Choices, i, MT.LU("DLG_TMWZ_P1_S" + (i + 1)), new EventHandler(Page1Choice_Click));

			// page 2: where; the buttons come with SetPage2Parameters
			m_lblPage2Title = AddLabel(m_apnl[1], "", 10);
			m_pnlPage2Choices = AddChoicePanel(m_apnl[1]);

			// page 3: with what
			AddLabel(m_apnl[2], MT.LU("DLG_TMWZ_P3_S1"), 10);
			m_pnlPage3Choices = AddChoicePanel(m_apnl[2]);

			// page 4: the values of the equipment
			m_lblPage4Title = AddLabel(m_apnl[3], MT.LU("DLG_TMWZ_P4_S1"), 10);
			// Three label and text box rows, 35 pixels apart; SetPage4Parameters decides which are
			// visible.
			m_alblParam = new Label[3];
			m_atbParam = new TextBox[3];
			for (int i = 0; i < 3; i++)
			{
				m_alblParam[i] = new Label();
				m_alblParam[i].SetBounds(20, 60 + 35 * i, 250, 20);
				m_atbParam[i] = new TextBox();
				m_atbParam[i].SetBounds(280, 57 + 35 * i, 100, 22);
				m_apnl[3].Controls.Add(m_alblParam[i]);
				m_apnl[3].Controls.Add(m_atbParam[i]);
			}

			// page 5: the units of the results
			AddLabel(m_apnl[4], MT.LU("DLG_TMWZ_P5_S1"), 10);
			m_alblUnits = new Label[4];
			for (int i = 0; i < 4; i++)
			{
				m_alblUnits[i] = new Label();
				m_alblUnits[i].SetBounds(20, 50 + 30 * i, 420, 20);
				m_apnl[4].Controls.Add(m_alblUnits[i]);
			}

			// page 6: the columns shown
			AddLabel(m_apnl[5], MT.LU("DLG_TMWZ_P6_S1"), 10);
			m_clbColumns = new CheckedListBox();
			m_clbColumns.CheckOnClick = true;
			m_clbColumns.SetBounds(20, 40, 420, 245);
			m_clbColumns.ItemCheck += new ItemCheckEventHandler(m_clbColumns_ItemCheck);
			m_apnl[5].Controls.Add(m_clbColumns);

			m_btnBack = AddButton(MT.LU("DLG_TMWZ_S1"), 115, new EventHandler(m_btnBack_Click));
			m_btnNext = AddButton(MT.LU("DLG_TMWZ_S2"), 200, new EventHandler(m_btnNext_Click));
			m_btnFinish = AddButton(MT.LU("DLG_TMWZ_S3"), 285, new EventHandler(m_btnFinish_Click));
			// Cancel has no click handler; its DialogResult closes the dialog.
			Button btnCancel = AddButton(MT.LU("DLG_TMWZ_S4"), 370, null);
			btnCancel.DialogResult = DialogResult.Cancel;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		#region layout helpers

		private static Label AddLabel(Control parent, string str, int y)
		{
			Label lbl = new Label();
			lbl.Text = str;
			lbl.SetBounds(10, y, 440, 20);
			parent.Controls.Add(lbl);
			return lbl;
		}

		private static Panel AddChoicePanel(Control parent)
		{
			Panel p = new Panel();
			p.SetBounds(20, 35, 420, 250);
			parent.Controls.Add(p);
			return p;
		}

		private static RadioButton AddChoice(Panel p, int nButton, string str, EventHandler eh)
		{
			RadioButton rb = new RadioButton();
			rb.Text = str;
			rb.Tag = nButton;
			// Each button goes 30 pixels below the one before, from the number of buttons already
			// in the panel, e.g. the third at y 60; the Tag carries the choice number back to the
			// handlers and CheckChoice.
			rb.SetBounds(0, 30 * p.Controls.Count, 410, 24);
			rb.CheckedChanged += eh;
			p.Controls.Add(rb);
			return rb;
		}

		private Button AddButton(string str, int x, EventHandler eh)
		{
			Button btn = new Button();
			btn.Text = str;
			btn.SetBounds(x, 305, 80, 25);
			if (eh != null)
				btn.Click += eh;
			Controls.Add(btn);
			return btn;
		}

		private void CheckChoice(Panel p, int nButton)
		{
			m_bSetting = true;
			// Checks only the button whose Tag equals nButton; when none matches, no button is
			// left checked.
			foreach (RadioButton rb in p.Controls)
				rb.Checked = (int)rb.Tag == nButton;
			m_bSetting = false;
		}

		#endregion

		#region choices of pages 1 to 3

		private void Page1Choice_Click(object sender, EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;
			// CheckedChanged fires for the button going off as well as the one going on; only the
			// one going on is handled, so each change raises once.
			if (m_bSetting || !rb.Checked)
				return;
			nPage1Button = (int)rb.Tag;
			RaisePage1();
		}

		private void Page2Choice_Click(object sender, EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;
			if (m_bSetting || !rb.Checked)
				return;
			nPage2Button = (int)rb.Tag;
			RaisePage2();
		}

		private void Page3Choice_Click(object sender, EventArgs e)
		{
			RadioButton rb = (RadioButton)sender;
			if (m_bSetting || !rb.Checked)
				return;
			nPage3Button = (int)rb.Tag;
			RaisePage3();
		}

		// A change on one page sets up the pages after it.
		private void RaisePage1()
		{
			if (Page1HasChanged != null)
				Page1HasChanged(this, EventArgs.Empty);
			RaisePage2();
		}

		private void RaisePage2()
		{
			if (Page2HasChanged != null)
				Page2HasChanged(this, EventArgs.Empty);
			RaisePage3();
		}

		private void RaisePage3()
		{
			if (Page3HasChanged != null)
				Page3HasChanged(this, EventArgs.Empty);
		}

		/// <summary>The page 2 buttons that go with the page 1 choice.</summary>
		public void SetPage2Parameters(ArrayList alButtons)
		{
			// Maps button 1 to 6 onto group 0 to 5, clamping anything else; e.g. button 3 gives
			// group 2 and the keys DLG_TMWZ_P2_S_S1 for the title and DLG_TMWZ_P2_S_S(n + 1) for
			// button n.
			int nGroup = Math.Max(0, Math.Min(5, nPage1Button - 1));
			string strGroup = "DLG_TMWZ_P2_" + m_astrPage2Group[nGroup] + "_S";
			m_lblPage2Title.Text = MT.LU(strGroup + "1");
			// Clearing first makes AddChoice start again at the top of the panel.
			m_pnlPage2Choices.Controls.Clear();
			foreach (int n in alButtons)
			{
				RadioButton rb = AddChoice(m_pnlPage2Choices, n, MT.LU(strGroup + (n + 1)), new EventHandler(Page2Choice_Click));
				// With one light gate nothing that needs gate B can be chosen.
				if (m_nNumTimingChannels < 2 && Array.IndexOf(m_aanNeedsB[nGroup], n) >= 0)
					rb.Enabled = false;
			}
			// The earlier page 2 choice stays checked if it is offered again; if not, no button is
			// checked and nPage2Button keeps its old number.
			CheckChoice(m_pnlPage2Choices, nPage2Button);
		}

		/// <summary>The page 3 buttons that go with the page 1 and 2 choices.</summary>
		public void SetPage3Parameters(ArrayList alButtons)
		{
			// Rebuilt the same way as page 2, with no buttons disabled; keys are DLG_TMWZ_P3_S(n +
			// 1).
			m_pnlPage3Choices.Controls.Clear();
			foreach (int n in alButtons)
				AddChoice(m_pnlPage3Choices, n, MT.LU("DLG_TMWZ_P3_S" + (n + 1)), new EventHandler(Page3Choice_Click));
			CheckChoice(m_pnlPage3Choices, nPage3Button);
		}

		#endregion

		#region pages 4 to 6

		/// <summary>
		/// The values the measurement needs: a title (-1 none), a picture (-1 none) and up to three
		/// parameters.
		/// </summary>
		public void SetPage4Parameters(int nTitleIndex, int nPicIndex, Param p1, Param p2, Param p3)
		{
			// Values typed for the parameters about to be replaced are stored, or reported if
			// invalid, before the rows are relabelled.
			SavePage4();
			// Keys S2 to S8 are the parameter labels, so titles start at S9: index 0 gives S9, and
			// -1 gives the default S1.
			m_lblPage4Title.Text = nTitleIndex >= 0 ? MT.LU("DLG_TMWZ_P4_S" + (nTitleIndex + 9)) : MT.LU("DLG_TMWZ_P4_S1");
			m_anParam[0] = p1;
			m_anParam[1] = p2;
			m_anParam[2] = p3;
			for (int i = 0; i < 3; i++)
			{
				bool bUsed = m_anParam[i] != Param.None;
				m_alblParam[i].Visible = bUsed;
				m_atbParam[i].Visible = bUsed;
				if (!bUsed)
					continue;
				string strUnit;
				float fConv;
				ParamUnit(m_anParam[i], out strUnit, out fConv);
				// The unit is added in brackets only when ParamUnit found one.
				m_alblParam[i].Text = MT.LU("DLG_TMWZ_P4_S" + ((int)m_anParam[i] + 1)) + (strUnit.Length > 0 ? " (" + strUnit + ")" : "");
				float f = GetParam(m_anParam[i]);
				// Shown as the stored value times the factor, e.g. 0.1 m with 100 cm per m shows
				// as 10; PInc is shown as an integer.
				m_atbParam[i].Text = m_anParam[i] == Param.PInc ? ((int)f).ToString(CultureInfo.CurrentCulture) : (f * fConv).ToString(CultureInfo.CurrentCulture);
			}
		}

		/// <summary>The unit a value is typed in and its factor from the stored unit, e.g. 100 cm per m (AppConfig's
		/// SmallDistanceEntry, LargeDistanceEntry, MassEntry).</summary>
		private static void ParamUnit(Param p, out string strUnit, out float fConv)
		{
			// The defaults, no unit and factor 1, stay for PInc, None, a missing table, an index
			// out of range or a zero factor, so SavePage4 never divides by zero.
			strUnit = "";
			fConv = 1.0f;
			string[] astr = null;
			float[] af = null;
			int n = 0;
			switch (p)
			{
				case Param.SICLen:
				case Param.DICLen:
				case Param.PPitch:
					astr = DS.astrSmallLengthEnteredUnit; af = DS.afSmallLengthEnteredConv; n = DS.nSmallLengthEnteredIndex;
					break;
				case Param.DistAB:
					astr = DS.astrLargeLengthEnteredUnit; af = DS.afLargeLengthEnteredConv; n = DS.nLargeLengthEnteredIndex;
					break;
				case Param.MssA:
				case Param.MssB:
					astr = DS.astrMassEnteredUnit; af = DS.afMassEnteredConv; n = DS.nMassEnteredIndex;
					break;
			}
			if (astr != null && af != null && n >= 0 && n < astr.Length && n < af.Length && af[n] != 0)
			{
				strUnit = astr[n];
				fConv = af[n];
			}
		}

		/// <summary>
		/// None and the pulley values have no case and give 0.
		/// </summary>
		private float GetParam(Param p)
		{
			switch (p)
			{
				case Param.SICLen: return fSICCardLength;
				case Param.DICLen: return fDICSegLength;
				case Param.DistAB: return fDistanceAtoB;
				case Param.MssA: return fMassA;
				case Param.MssB: return fMassB;
				case Param.PPitch: return fPicketPitch;
				case Param.PInc: return nPicketIncrement;
			}
			return 0;
		}

		/// <summary>
		/// A value for None is dropped; PInc is truncated to an integer.
		/// </summary>
		private void SetParam(Param p, float f)
		{
			switch (p)
			{
				case Param.SICLen: fSICCardLength = f; break;
				case Param.DICLen: fDICSegLength = f; break;
				case Param.DistAB: fDistanceAtoB = f; break;
				case Param.MssA: fMassA = f; break;
				case Param.MssB: fMassB = f; break;
				case Param.PPitch: fPicketPitch = f; break;
				case Param.PInc: nPicketIncrement = (int)f; break;
			}
		}

		/// <summary>Takes the typed values; false (and a message) when one is not a positive number.</summary>
		private bool SavePage4()
		{
			// Values are stored in row order, so one that fails leaves the rows before it already
			// stored.
			for (int i = 0; i < 3; i++)
			{
				if (m_anParam[i] == Param.None)
					continue;
				float f;
				// Parsed in the current culture; zero and negative numbers are rejected like text
				// that is not a number.
				if (!float.TryParse(m_atbParam[i].Text, NumberStyles.Float, CultureInfo.CurrentCulture, out f) || f <= 0)
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("DLG_FH_G3_S7") + ": " + m_alblParam[i].Text);
					return false;
				}
				string strUnit;
				float fConv;
				ParamUnit(m_anParam[i], out strUnit, out fConv);
				// Divided back into the stored unit, e.g. 10 typed in cm with factor 100 stores
				// 0.1.
				SetParam(m_anParam[i], m_anParam[i] == Param.PInc ? f : f / fConv);
			}
			return true;
		}

		/// <summary>Shows the units the results will come in.</summary>
		public void SetPage5Parameters(DUnit u1, DUnit u2, DUnit u3, DUnit u4)
		{
			DUnit[] au = { u1, u2, u3, u4 };
			for (int i = 0; i < 4; i++)
			{
				// Four rows; each None hides its row.
				m_alblUnits[i].Visible = au[i] != DUnit.None;
				if (au[i] != DUnit.None)
					m_alblUnits[i].Text = MT.LU("DLG_TMWZ_P5_S" + ((int)au[i] + 1)) + ": " + UnitText(au[i]);
			}
		}

		private static string UnitText(DUnit u)
		{
			string[] astr = null;
			int n = 0;
			switch (u)
			{
				case DUnit.Time: astr = DS.strTimeUnit; n = DS.nTimeIndex; break;
				case DUnit.Dist: astr = DS.strDistanceUnit; n = DS.nDistanceIndex; break;
				case DUnit.Sped: astr = DS.strVelocityUnit; n = DS.nVelocityIndex; break;
				case DUnit.Accl: astr = DS.strAccelerationUnit; n = DS.nAccelerationIndex; break;
				case DUnit.Mtum: astr = DS.strMomentumUnit; n = DS.nMomentumIndex; break;
				case DUnit.KE: astr = DS.strKEUnit; n = DS.nKEIndex; break;
			}
			// Empty when the list is missing or the stored index falls outside it.
			if (astr == null || n < 0 || n >= astr.Length)
				return "";
			return astr[n];
		}

		/// <summary>
		/// The columns of the measurement: abChoices marks the ones that are always shown,
		/// abControls which are ticked.
		/// </summary>
		public void SetPage6Parameters(string[] astrNames, bool[] abChoices, bool[] abControls)
		{
			// abChoices is read once per name, so it must be at least as long as astrNames; its
			// reference is kept for ItemCheck.
			m_abMustShow = abChoices;
			m_bSetting = true;
			m_clbColumns.Items.Clear();
			for (int i = 0; i < astrNames.Length; i++)
				m_clbColumns.Items.Add(astrNames[i], abChoices[i] || (abControls != null && i < abControls.Length && abControls[i]));
			m_bSetting = false;
		}

		private void m_clbColumns_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// A column the measurement always shows stays ticked.
			if (!m_bSetting && e.Index < m_abMustShow.Length && m_abMustShow[e.Index])
				e.NewValue = CheckState.Checked;
		}

		public void GetPage6Parameters(out bool[] abChecked)
		{
			// Returns the tick of each column in list order.
			abChecked = new bool[m_clbColumns.Items.Count];
			for (int i = 0; i < abChecked.Length; i++)
				abChecked[i] = m_clbColumns.GetItemChecked(i);
		}

		#endregion

		#region navigation

		protected override void OnLoad(EventArgs e)
		{
			// The starting button is checked with the handlers muted, then the chain is raised
			// once so that pages 2 to 6 are filled before any page shows.
			CheckChoice(m_pnlPage1Choices, nPage1Button);
			// The mode fills pages 2 to 6 for the starting choice.
			RaisePage1();
			ShowPage(m_nType == TimingWizardType.LastPage ? NUM_PAGES - 1 : 0);
			base.OnLoad(e);
		}

		private int FirstPage
		{
			// Same page as OnLoad opens on, and the lowest one Back can reach.
			get { return m_nType == TimingWizardType.LastPage ? NUM_PAGES - 1 : 0; }
		}

		/// <summary>
		/// Page 4 (index 3) is the only page ever skipped.
		/// </summary>
		private bool PageUsed(int nPage)
		{
			// a measurement without values skips page 4
			if (nPage == 3)
				return m_anParam[0] != Param.None || m_anParam[1] != Param.None || m_anParam[2] != Param.None;
			return true;
		}

		private void ShowPage(int nPage)
		{
			m_nPage = nPage;
			for (int i = 0; i < NUM_PAGES; i++)
				m_apnl[i].Visible = i == nPage;
			m_btnBack.Enabled = nPage > FirstPage;
			m_btnNext.Enabled = nPage < NUM_PAGES - 1;
			// Finish stays available on every page; Enter presses Next until the last page, then
			// Finish.
			m_btnFinish.Enabled = true;
			AcceptButton = nPage < NUM_PAGES - 1 ? m_btnNext : m_btnFinish;
		}

		private void m_btnBack_Click(object sender, EventArgs e)
		{
			int n = m_nPage - 1;
			// Steps back past unused pages, but not below FirstPage; e.g. from page 5 (index 4)
			// with no parameters, index 3 is skipped and page 3 shows.
			while (n > FirstPage && !PageUsed(n))
				n--;
			if (n >= FirstPage)
				ShowPage(n);
		}

		private void m_btnNext_Click(object sender, EventArgs e)
		{
			// Page 4 values must be valid before the wizard moves on.
			if (m_nPage == 3 && !SavePage4())
				return;
			int n = m_nPage + 1;
			// Skipping stops at the last page, so it can always be reached; e.g. from index 2 with
			// no parameters the next page shown is index 4.
			while (n < NUM_PAGES - 1 && !PageUsed(n))
				n++;
			if (n < NUM_PAGES)
				ShowPage(n);
		}

		private void m_btnFinish_Click(object sender, EventArgs e)
		{
			// When page 4 is in use its values are checked first, and on failure the wizard shows
			// page 4 and stays open.
			if (PageUsed(3) && !SavePage4())
			{
				ShowPage(3);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		#endregion
	}
}
