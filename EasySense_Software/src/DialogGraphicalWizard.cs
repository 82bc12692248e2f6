/*
 * Runs a set-up wizard of up to three panels that share one area, showing one panel at a time and
 * moving between them with Back, Next and Finish. The caller presets the public fields and hands
 * in sensor names and duration tables before showing; OnLoad turns these into control selections.
 * Next checks only the page being left, and Finish re-checks every page up to LastPage before
 * copying the controls back into the public fields. The Redetect and RangeChange events pass
 * sensor actions to the caller, which can reload the list with SetSensorNames while the dialog
 * stays open.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The set-up wizard of the graph modes and of remote logging. Page 1 chooses the sensors
	/// (with redetect and the range of a configurable sensor); for a logging set-up
	/// (InstallAndBasic) page 2 chooses the duration from the logger's list, or (with
	/// InstallBasicAndAdvanced) the interval and number of samples, and page 3 the trigger and
	/// pre-trigger. The caller reads the choices from the public fields after OK.
	/// </summary>
	public class DialogGraphicalWizard : MIRORIA_Dialog
	{
		/// <summary>
		/// Sensors gives a one-page wizard (LastPage is 0); the other two add the duration and
		/// trigger pages, and only InstallBasicAndAdvanced can show the interval and sample-count
		/// controls, and only when the intersample list is not empty.
		/// </summary>
		public enum WizardScreens { Sensors, InstallAndBasic, InstallBasicAndAdvanced }
		/// <summary>
		/// In the code shown, the mode only picks the window title.
		/// </summary>
		public enum WizardMode { RealTime, Remote }

		public delegate void RedetectEventHandler(object sender, EventArgs e);
		/// <summary>
		/// Raised by the redetect button on page 1 with that button's EventArgs; a handler can
		/// refresh the list with SetSensorNames, which keeps checks by position.
		/// </summary>
		public event RedetectEventHandler Redetect;
		public delegate void RangeChangeEventHandler(object sender, EventArgsGeneralUse e);
		/// <summary>
		/// Carries the index of the highlighted row (not a checked one) in nP0; it is not raised
		/// when no row is highlighted.
		/// </summary>
		public event RangeChangeEventHandler RangeChange;

		/// <summary>
		/// These fields are both input and output: OnLoad reads them to preset the controls, and
		/// Finish overwrites them only when the set-up is not Sensors. Cancel leaves them as the
		/// caller set them.
		/// </summary>
		public TimeSpan tsIntersample;
		public TimeSpan tsMinIntersampleRealTime;
		public int nNumSamples;
		public int nTriggerAnalogueChannel;
		public float fTriggerValue;
		public DateTime dtTriggerTime;
		public InterfaceBase.TriggerOnType nTriggerOn;
		public InterfaceBase.TriggerComparisonType nTriggerComparisonAnalogue;
		public InterfaceBase.TriggerComparisonType nTriggerComparisonDigital;
		public InterfaceBase.TriggerDigitalChannelType nTriggerDigitalChannel;
		public InterfaceBase.TriggerPrePositionType nPreTriggerPos;

		private WizardScreens m_nScreens;
		private WizardMode m_nMode;
		/// <summary>
		/// Capability flags from the constructor: they decide which trigger kinds the trigger combo
		/// offers and whether the pre-trigger is enabled and returned.
		/// </summary>
		private bool m_bTrigOnEnter, m_bPreTrigger, m_bTrigOnTime, m_bTrigOnDigital;
		/// <summary>
		/// At least 1, because it becomes the Maximum of the sample-count control, whose Minimum is
		/// 1.
		/// </summary>
		private int m_nMaxSamples;
		/// <summary>
		/// Both start empty so OnLoad and the page checks work when no table is set; entries are
		/// indexed by list and combo position, since items are added in the same order.
		/// </summary>
		private InterfaceBase.BasicRTI[] m_abrti;
		private InterfaceBase.AdvancedII[] m_aii;

		/// <summary>
		/// All three panels have the same bounds; only the one at m_nPage is visible.
		/// </summary>
		private Panel[] m_apnl;
		private int m_nPage;
		private Button m_btnBack, m_btnNext, m_btnFinish;

		// page 1
		private CheckedListBox m_clbSensors;
		// page 2
		private RadioButton m_rbBasic, m_rbAdvanced;
		private ListBox m_lbDurations;
		private ComboBox m_cbIntersample;
		private NumericUpDown m_nudSamples;
		// page 3
		private ComboBox m_cbTriggerOn;
		/// <summary>
		/// Parallel to the items of m_cbTriggerOn: entry i is the TriggerOnType of item i. Kinds
		/// that are not available are skipped, so the combo index is not the enum value.
		/// </summary>
		private ArrayList m_alTriggerOn;
		private ComboBox m_cbAnaChannel, m_cbAnaComparison;
		private TextBox m_tbAnaValue;
		private ComboBox m_cbDigChannel, m_cbDigComparison;
		private DateTimePicker m_dtpTime;
		private ComboBox m_cbPreTrigger;

		public DialogGraphicalWizard(WizardScreens ws, WizardMode wm, bool bHasTrigOnEnter, bool bSupportsPreTrigger,
			bool bHasTrigOnTime, bool bHasTrigOnDigital, int nMaxSamples)
		{
			m_nScreens = ws;
			m_nMode = wm;
			m_bTrigOnEnter = bHasTrigOnEnter;
			m_bPreTrigger = bSupportsPreTrigger;
			m_bTrigOnTime = bHasTrigOnTime;
			m_bTrigOnDigital = bHasTrigOnDigital;
			// A zero or negative maximum becomes 1, e.g. 0 gives a samples range of 1 to 1.
			m_nMaxSamples = nMaxSamples > 0 ? nMaxSamples : 1;
			m_abrti = new InterfaceBase.BasicRTI[0];
			m_aii = new InterfaceBase.AdvancedII[0];
			// These defaults are what OnLoad matches against when no caller preset is given.
			nNumSamples = 1;
			tsIntersample = new TimeSpan(0, 0, 1);
			dtTriggerTime = DateTime.Now;

			Text = MT.LU(wm == WizardMode.RealTime ? "DLG_GRW_TITLE1" : "DLG_GRW_TITLE2");
			SetFixedDialogFrame();
			ClientSize = new Size(440, 330);

			m_apnl = new Panel[3];
			for (int i = 0; i < 3; i++)
			{
				m_apnl[i] = new Panel();
				// Panels are 285 high, which leaves the strip at y 295 for the button row.
				m_apnl[i].SetBounds(0, 0, 440, 285);
				m_apnl[i].Visible = false;
				Controls.Add(m_apnl[i]);
			}
			MakeSensorPage(m_apnl[0]);
			MakeDurationPage(m_apnl[1]);
			MakeTriggerPage(m_apnl[2]);

			m_btnBack = AddButton(MT.LU("DLG_GRW_S1"), 100, new EventHandler(m_btnBack_Click));
			m_btnNext = AddButton(MT.LU("DLG_GRW_S2"), 185, new EventHandler(m_btnNext_Click));
			m_btnFinish = AddButton(MT.LU("DLG_GRW_S3"), 270, new EventHandler(m_btnFinish_Click));
			// Cancel needs no handler: its DialogResult closes the dialog without writing any
			// field.
			Button btnCancel = AddButton(MT.LU("DLG_GRW_S4"), 355, null);
			btnCancel.DialogResult = DialogResult.Cancel;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		/// <summary>
		/// Every wizard button sits on the bottom row at y 295; only x varies.
		/// </summary>
		private Button AddButton(string str, int x, EventHandler eh)
		{
			Button btn = new Button();
			btn.Text = str;
			btn.SetBounds(x, 295, 78, 25);
			if (eh != null)
				btn.Click += eh;
			Controls.Add(btn);
			return btn;
		}

		private static Label AddLabel(Control parent, string str, int x, int y, int w)
		{
			Label lbl = new Label();
			lbl.Text = str;
			lbl.SetBounds(x, y, w, 20);
			parent.Controls.Add(lbl);
			return lbl;
		}

		private static ComboBox AddCombo(Control parent, int x, int y, int w)
		{
			ComboBox cb = new ComboBox();
			// DropDownList allows only listed items, so SelectedIndex is the value read back.
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.SetBounds(x, y, w, 22);
			parent.Controls.Add(cb);
			return cb;
		}

		#region pages

		private void MakeSensorPage(Panel p)
		{
			AddLabel(p, MT.LU("DLG_GRW_P1_S1"), 10, 10, 420);
			m_clbSensors = new CheckedListBox();
			m_clbSensors.CheckOnClick = true;
			m_clbSensors.SetBounds(10, 35, 300, 240);
			p.Controls.Add(m_clbSensors);

			Button btnRedetect = new Button();
			btnRedetect.Text = MT.LU("DLG_GRW_P1_S2");
			btnRedetect.SetBounds(320, 35, 110, 25);
			btnRedetect.Click += new EventHandler(btnRedetect_Click);
			Button btnRange = new Button();
			btnRange.Text = MT.LU("DLG_GRW_P1_S3");
			btnRange.SetBounds(320, 70, 110, 25);
			btnRange.Click += new EventHandler(btnRange_Click);
			p.Controls.Add(btnRedetect);
			p.Controls.Add(btnRange);
		}

		private void MakeDurationPage(Panel p)
		{
			m_rbBasic = new RadioButton();
			m_rbBasic.Text = MT.LU("DLG_GRW_P2_S1");
			m_rbBasic.SetBounds(10, 10, 420, 22);
			// One handler is enough: both radio buttons share a panel, so checking either one
			// flips m_rbBasic.Checked.
			m_rbBasic.CheckedChanged += new EventHandler(delegate (object s, EventArgs e) { EnableDurationControls(); });
			m_lbDurations = new ListBox();
			m_lbDurations.SetBounds(30, 35, 250, 120);

			m_rbAdvanced = new RadioButton();
			m_rbAdvanced.Text = MT.LU("DLG_GRW_P2_S2");
			m_rbAdvanced.SetBounds(10, 165, 420, 22);
			AddLabel(p, MT.LU("DLG_GRW_P2_S4"), 30, 195, 150);
			m_cbIntersample = AddCombo(p, 190, 192, 180);
			AddLabel(p, MT.LU("DLG_GRW_P2_S5"), 30, 225, 150);
			m_nudSamples = new NumericUpDown();
			m_nudSamples.Minimum = 1;
			m_nudSamples.Maximum = m_nMaxSamples;
			m_nudSamples.SetBounds(190, 222, 100, 22);
			// m_cbIntersample is not in this list because AddCombo has already added it to the
			// panel.
			p.Controls.AddRange(new Control[] { m_rbBasic, m_lbDurations, m_rbAdvanced, m_nudSamples });
		}

		private void EnableDurationControls()
		{
			// The basic list and the advanced controls are enabled as exclusive alternatives.
			m_lbDurations.Enabled = m_rbBasic.Checked;
			m_cbIntersample.Enabled = !m_rbBasic.Checked;
			m_nudSamples.Enabled = !m_rbBasic.Checked;
		}

		private void MakeTriggerPage(Panel p)
		{
			AddLabel(p, MT.LU("DLG_GRW_P4_S1"), 10, 12, 150);
			m_cbTriggerOn = AddCombo(p, 170, 10, 250);
			m_cbTriggerOn.SelectedIndexChanged += new EventHandler(delegate (object s, EventArgs e) { EnableTriggerControls(); });

			AddLabel(p, MT.LU("DLG_GRW_P4_S7"), 10, 47, 150);
			m_cbAnaChannel = AddCombo(p, 170, 45, 250);
			AddLabel(p, MT.LU("DLG_GRW_P4_S8"), 10, 77, 150);
			m_cbAnaComparison = AddCombo(p, 170, 75, 160);
			// Item order must follow TriggerComparisonType, because OnLoad and Finish convert
			// between index and value by casting.
			m_cbAnaComparison.Items.AddRange(new object[] { MT.LU("DLG_GRW_P4_S9"), MT.LU("DLG_GRW_P4_S10"), MT.LU("DLG_GRW_P4_S11"), MT.LU("DLG_GRW_P4_S12") });
			m_tbAnaValue = new TextBox();
			m_tbAnaValue.SetBounds(340, 75, 80, 22);
			p.Controls.Add(m_tbAnaValue);

			AddLabel(p, MT.LU("DLG_GRW_P4_S13"), 10, 112, 150);
			m_cbDigChannel = AddCombo(p, 170, 110, 80);
			// As with the comparisons, the index is cast to TriggerDigitalChannelType.
			m_cbDigChannel.Items.AddRange(new object[] { "A", "B" });
			m_cbDigComparison = AddCombo(p, 260, 110, 160);
			m_cbDigComparison.Items.AddRange(new object[] { MT.LU("DLG_GRW_P4_S14"), MT.LU("DLG_GRW_P4_S15"), MT.LU("DLG_GRW_P4_S16"), MT.LU("DLG_GRW_P4_S17") });

			AddLabel(p, MT.LU("DLG_GRW_P4_S18"), 10, 147, 150);
			m_dtpTime = new DateTimePicker();
			m_dtpTime.Format = DateTimePickerFormat.Custom;
			// A fixed format, independent of the current culture.
			m_dtpTime.CustomFormat = "yyyy-MM-dd HH:mm:ss";
			m_dtpTime.SetBounds(170, 145, 250, 22);
			p.Controls.Add(m_dtpTime);

			AddLabel(p, MT.LU("DLG_GRW_P4_S19"), 10, 182, 150);
			m_cbPreTrigger = AddCombo(p, 170, 180, 100);
			// The index is cast to TriggerPrePositionType in OnLoad and Finish.
			m_cbPreTrigger.Items.AddRange(new object[] { "0%", "25%", "50%", "75%", "100%" });
		}

		private void EnableTriggerControls()
		{
			// Only the controls of the chosen trigger kind are enabled. Pre-trigger also needs
			// device support and an analogue or digital trigger; None and EnterPressed leave
			// everything disabled.
			InterfaceBase.TriggerOnType t = SelectedTriggerOn();
			m_cbAnaChannel.Enabled = t == InterfaceBase.TriggerOnType.Analogue;
			m_cbAnaComparison.Enabled = t == InterfaceBase.TriggerOnType.Analogue;
			m_tbAnaValue.Enabled = t == InterfaceBase.TriggerOnType.Analogue;
			m_cbDigChannel.Enabled = t == InterfaceBase.TriggerOnType.Digital;
			m_cbDigComparison.Enabled = t == InterfaceBase.TriggerOnType.Digital;
			m_dtpTime.Enabled = t == InterfaceBase.TriggerOnType.Time;
			m_cbPreTrigger.Enabled = m_bPreTrigger && (t == InterfaceBase.TriggerOnType.Analogue || t == InterfaceBase.TriggerOnType.Digital);
		}

		private InterfaceBase.TriggerOnType SelectedTriggerOn()
		{
			// No selection, as while the combo is cleared in OnLoad, counts as None.
			if (m_cbTriggerOn.SelectedIndex < 0)
				return InterfaceBase.TriggerOnType.None;
			// Maps through m_alTriggerOn instead of casting the index, because some kinds may have
			// been skipped.
			return (InterfaceBase.TriggerOnType)m_alTriggerOn[m_cbTriggerOn.SelectedIndex];
		}

		#endregion

		#region sensors

		public void SetSensorNames(string[] astrNames, string[] astrUnits, int[] anDps)
		{
			// Checks are saved by position before the clear. With 3 sensors and the 2nd checked, a
			// new list of 4 keeps the 2nd checked and the 4th unchecked.
			bool[] abChecked = new bool[m_clbSensors.Items.Count];
			for (int i = 0; i < abChecked.Length; i++)
				abChecked[i] = m_clbSensors.GetItemChecked(i);

			m_clbSensors.Items.Clear();
			// The analogue trigger channel combo gets the same strings in the same order, so a
			// trigger channel index equals a sensor index.
			m_cbAnaChannel.Items.Clear();
			for (int i = 0; i < astrNames.Length; i++)
			{
				// For example, "2) Name (units)". astrUnits must be at least as long as astrNames.
				string str = string.Format("{0}) {1} ({2})", i + 1, astrNames[i], astrUnits[i]);
				m_clbSensors.Items.Add(str, i < abChecked.Length && abChecked[i]);
				m_cbAnaChannel.Items.Add(str);
			}
		}

		public void SetSelectedState(bool[] abSelected)
		{
			// Only the overlap of both lengths is copied; rows past a shorter array keep their
			// state.
			for (int i = 0; i < abSelected.Length && i < m_clbSensors.Items.Count; i++)
				m_clbSensors.SetItemChecked(i, abSelected[i]);
		}

		public void GetSelectedState(ref bool[] abSelected)
		{
			// The caller allocates the array; it is not resized, and entries past the list length
			// are left unchanged.
			for (int i = 0; i < abSelected.Length && i < m_clbSensors.Items.Count; i++)
				abSelected[i] = m_clbSensors.GetItemChecked(i);
		}

		private void btnRedetect_Click(object sender, EventArgs e)
		{
			if (Redetect != null)
				Redetect(this, e);
		}

		private void btnRange_Click(object sender, EventArgs e)
		{
			// SelectedIndex is the highlighted row, which is independent of its check box.
			if (m_clbSensors.SelectedIndex < 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DLG_GRW_P1_S4"));
				return;
			}
			if (RangeChange != null)
			{
				EventArgsGeneralUse ea = new EventArgsGeneralUse();
				ea.nP0 = m_clbSensors.SelectedIndex;
				RangeChange(this, ea);
			}
		}

		private int NumSelected()
		{
			return m_clbSensors.CheckedIndices.Count;
		}

		#endregion

		#region durations

		/// <summary>
		/// The array reference is kept and is read in OnLoad and at Finish, so it has to be set
		/// before the dialog is shown.
		/// </summary>
		public void SetBasicDurationDetails(InterfaceBase.BasicRTI[] abrti)
		{
			m_abrti = abrti;
		}

		public void SetAdvancedRealTimeIntersampleDetails(InterfaceBase.AdvancedII[] aii)
		{
			m_aii = aii;
		}

		#endregion

		protected override void OnLoad(EventArgs e)
		{
			// page 2: the choice nearest to the current interval and number of samples
			m_lbDurations.Items.Clear();
			// The basic entry whose interval and sample count both equal the presets is chosen; if
			// none matches, the first entry is used.
			int nBest = -1;
			for (int i = 0; i < m_abrti.Length; i++)
			{
				m_lbDurations.Items.Add(m_abrti[i].strDuration);
				if (m_abrti[i].tsIntersample == tsIntersample && m_abrti[i].nNumSamples == nNumSamples)
					nBest = i;
			}
			if (m_abrti.Length > 0)
				m_lbDurations.SelectedIndex = nBest >= 0 ? nBest : 0;

			m_cbIntersample.Items.Clear();
			// The last advanced interval equal to tsIntersample wins; with no match, index 0 is
			// used.
			int nIi = 0;
			for (int i = 0; i < m_aii.Length; i++)
			{
				m_cbIntersample.Items.Add(m_aii[i].strIntersample);
				if (m_aii[i].tsIntersample == tsIntersample)
					nIi = i;
			}
			if (m_aii.Length > 0)
				m_cbIntersample.SelectedIndex = nIi;
			// NumericUpDown throws when Value is outside Minimum..Maximum, so the preset is
			// clamped: 0 gives 1, and 500 with a maximum of 200 gives 200.
			m_nudSamples.Value = Math.Max(1, Math.Min(m_nMaxSamples, nNumSamples));
			bool bAdvanced = m_nScreens == WizardScreens.InstallBasicAndAdvanced && m_aii.Length > 0;
			m_rbAdvanced.Visible = bAdvanced;
			m_cbIntersample.Visible = bAdvanced;
			m_nudSamples.Visible = bAdvanced;
			// Basic is chosen when the presets match a basic entry or when the advanced controls
			// are hidden. For example, a 1 s interval with 1 sample, no matching basic entry and
			// advanced shown selects advanced.
			m_rbBasic.Checked = nBest >= 0 || !bAdvanced;
			m_rbAdvanced.Checked = !m_rbBasic.Checked;
			// Called directly because CheckedChanged does not fire when the value is already the
			// one set.
			EnableDurationControls();

			// page 3: only the triggers the interface has
			m_alTriggerOn = new ArrayList();
			m_cbTriggerOn.Items.Clear();
			// None and Analogue are always offered, and None is always item 0, so the fallback
			// below selects None.
			AddTriggerOn(InterfaceBase.TriggerOnType.None, "DLG_GRW_P4_S2", true);
			AddTriggerOn(InterfaceBase.TriggerOnType.EnterPressed, "DLG_GRW_P4_S3", m_bTrigOnEnter);
			AddTriggerOn(InterfaceBase.TriggerOnType.Time, "DLG_GRW_P4_S4", m_bTrigOnTime);
			AddTriggerOn(InterfaceBase.TriggerOnType.Analogue, "DLG_GRW_P4_S5", true);
			AddTriggerOn(InterfaceBase.TriggerOnType.Digital, "DLG_GRW_P4_S6", m_bTrigOnDigital);
			// ArrayList.IndexOf compares the boxed enums by value; a preset kind the device lacks
			// gives -1.
			int nOn = m_alTriggerOn.IndexOf(nTriggerOn);
			m_cbTriggerOn.SelectedIndex = nOn >= 0 ? nOn : 0;
			if (m_cbAnaChannel.Items.Count > 0)
				m_cbAnaChannel.SelectedIndex = Math.Max(0, Math.Min(m_cbAnaChannel.Items.Count - 1, nTriggerAnalogueChannel));
			m_cbAnaComparison.SelectedIndex = (int)nTriggerComparisonAnalogue;
			// Uses the same culture as the parse in PageIsValid and Finish, so the preset reads
			// back unchanged.
			m_tbAnaValue.Text = fTriggerValue.ToString(System.Globalization.CultureInfo.CurrentCulture);
			m_cbDigChannel.SelectedIndex = (int)nTriggerDigitalChannel;
			m_cbDigComparison.SelectedIndex = (int)nTriggerComparisonDigital;
			// DateTimePicker rejects values below MinDate, so an unset time such as
			// default(DateTime) becomes now.
			m_dtpTime.Value = dtTriggerTime < m_dtpTime.MinDate ? DateTime.Now : dtTriggerTime;
			m_cbPreTrigger.SelectedIndex = (int)nPreTriggerPos;
			EnableTriggerControls();

			// The wizard always opens on the sensor page.
			ShowPage(0);
			base.OnLoad(e);
		}

		/// <summary>
		/// Adds to both lists or to neither, which keeps them in step.
		/// </summary>
		private void AddTriggerOn(InterfaceBase.TriggerOnType t, string strID, bool bAvailable)
		{
			if (!bAvailable)
				return;
			m_alTriggerOn.Add(t);
			m_cbTriggerOn.Items.Add(MT.LU(strID));
		}

		private int LastPage
		{
			get { return m_nScreens == WizardScreens.Sensors ? 0 : 2; }
		}

		/// <summary>
		/// Finish is enabled only on the last page, and Enter triggers Next on earlier pages and
		/// Finish on the last.
		/// </summary>
		private void ShowPage(int nPage)
		{
			m_nPage = nPage;
			for (int i = 0; i < m_apnl.Length; i++)
				m_apnl[i].Visible = i == nPage;
			m_btnBack.Enabled = nPage > 0;
			m_btnNext.Enabled = nPage < LastPage;
			m_btnFinish.Enabled = nPage == LastPage;
			AcceptButton = nPage == LastPage ? m_btnFinish : m_btnNext;
		}

		/// <summary>Checks the page before leaving it forwards.</summary>
		private bool PageIsValid(int nPage)
		{
			// At least one sensor must be checked to leave page 1.
			if (nPage == 0 && NumSelected() == 0)
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("DLG_GRW_P1_S5"));
				return false;
			}
			if (nPage == 1)
			{
				int nMaxChannels;
				if (m_rbBasic.Checked)
				{
					// Returns false with no message when nothing is selected.
					if (m_lbDurations.SelectedIndex < 0)
						return false;
					nMaxChannels = m_abrti[m_lbDurations.SelectedIndex].nMaxChannels;
				}
				else
				{
					if (m_cbIntersample.SelectedIndex < 0)
						return false;
					nMaxChannels = m_aii[m_cbIntersample.SelectedIndex].nMaxChannels;
				}
				// A fast interval is only possible with fewer channels.
				if (nMaxChannels > 0 && NumSelected() > nMaxChannels)
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("DLG_GRW_P2_S3"));
					return false;
				}
			}
			if (nPage == 2 && SelectedTriggerOn() == InterfaceBase.TriggerOnType.Analogue)
			{
				float f;
				// The analogue value is checked only when the analogue trigger is chosen, and it
				// must parse in the current culture.
				if (!float.TryParse(m_tbAnaValue.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out f))
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("DLG_GRW_P4_S20"));
					return false;
				}
			}
			return true;
		}

		private void m_btnBack_Click(object sender, EventArgs e)
		{
			if (m_nPage > 0)
				ShowPage(m_nPage - 1);
		}

		private void m_btnNext_Click(object sender, EventArgs e)
		{
			// Only the page being left is checked; Back checks nothing.
			if (m_nPage < LastPage && PageIsValid(m_nPage))
				ShowPage(m_nPage + 1);
		}

		private void m_btnFinish_Click(object sender, EventArgs e)
		{
			// Every page is checked again because Back allows earlier pages to change. For
			// example, unchecking sensors after the duration page passed could now exceed its
			// channel limit. The first failing page is shown.
			for (int i = 0; i <= LastPage; i++)
			{
				if (!PageIsValid(i))
				{
					ShowPage(i);
					return;
				}
			}

			// A sensors-only wizard writes back nothing here; the caller reads the checks through
			// GetSelectedState.
			if (m_nScreens != WizardScreens.Sensors)
			{
				if (m_rbBasic.Checked)
				{
					// The index is valid here because page 2 passed its check above.
					InterfaceBase.BasicRTI brti = m_abrti[m_lbDurations.SelectedIndex];
					tsIntersample = brti.tsIntersample;
					nNumSamples = brti.nNumSamples;
				}
				else
				{
					tsIntersample = m_aii[m_cbIntersample.SelectedIndex].tsIntersample;
					nNumSamples = (int)m_nudSamples.Value;
				}

				nTriggerOn = SelectedTriggerOn();
				// An empty channel list gives 0, not -1.
				nTriggerAnalogueChannel = Math.Max(0, m_cbAnaChannel.SelectedIndex);
				nTriggerComparisonAnalogue = (InterfaceBase.TriggerComparisonType)m_cbAnaComparison.SelectedIndex;
				// For other trigger kinds, fTriggerValue keeps its preset.
				if (nTriggerOn == InterfaceBase.TriggerOnType.Analogue)
					fTriggerValue = float.Parse(m_tbAnaValue.Text, System.Globalization.CultureInfo.CurrentCulture);
				nTriggerDigitalChannel = (InterfaceBase.TriggerDigitalChannelType)m_cbDigChannel.SelectedIndex;
				nTriggerComparisonDigital = (InterfaceBase.TriggerComparisonType)m_cbDigComparison.SelectedIndex;
				dtTriggerTime = m_dtpTime.Value;
				// Without pre-trigger support the position is always returned as N_0PC.
				nPreTriggerPos = m_bPreTrigger ? (InterfaceBase.TriggerPrePositionType)m_cbPreTrigger.SelectedIndex : InterfaceBase.TriggerPrePositionType.N_0PC;
			}
			// Setting DialogResult closes the modal dialog.
			DialogResult = DialogResult.OK;
		}
	}
}
