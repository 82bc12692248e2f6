/*
 * Runs a wizard whose pages are panels on the same area, one visible at a time. The caller sets
 * the public fields and calls SetAxisSelection before showing it; OnLoad copies the fields into
 * the controls, Back and Next move through pages with ShowPage, and Finish writes the choices back
 * into the fields and closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The best fit wizard: page 1 manual (the user draws the line) or calculated, page 2 the
	/// channel on the y axis and what the x axis is (time, reading number or another channel),
	/// page 3 (bAskPage3, when readings are selected) whether only the selection is fitted.
	/// </summary>
	public class DialogBestFit : MIRORIA_Dialog
	{
		/// <summary>
		/// These fields are both the starting choices and, after Finish, the results.
		/// </summary>
		public bool bManual;
		public bool bAskPage3;
		public bool bUseSelection;
		public int nXAxisChannel;
		public int nYAxisChannel;
		public DS.GraphAxisType nXAxisType;

		private Panel[] m_apnl;
		/// <summary>
		/// Index of the panel shown, 0 to LastPage.
		/// </summary>
		private int m_nPage;
		private Button m_btnBack, m_btnNext, m_btnFinish;
		private RadioButton m_rbManual, m_rbAuto;
		private ComboBox m_cbY, m_cbX;
		private RadioButton[] m_arbXType;
		private RadioButton m_rbSelection, m_rbAll;

		public DialogBestFit()
		{
			Text = MT.LU("DLG_BF_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(380, 230);

			// All panels share the same bounds, so only visibility decides which page shows.
			m_apnl = new Panel[3];
			for (int i = 0; i < 3; i++)
			{
				m_apnl[i] = new Panel();
				m_apnl[i].SetBounds(0, 0, 380, 190);
				m_apnl[i].Visible = false;
				Controls.Add(m_apnl[i]);
			}

			AddLabel(m_apnl[0], MT.LU("DLG_BF_P1_S1"), 10, 10);
			m_rbManual = AddRadio(m_apnl[0], MT.LU("DLG_BF_P1_S2"), 20, 40);
			m_rbAuto = AddRadio(m_apnl[0], MT.LU("DLG_BF_P1_S3"), 20, 70);

			AddLabel(m_apnl[1], MT.LU("DLG_BF_P2_S1"), 10, 12);
			m_cbY = AddCombo(m_apnl[1], 170, 10);
			AddLabel(m_apnl[1], MT.LU("DLG_BF_P2_S2"), 10, 45);
			m_arbXType = new RadioButton[3];
			for (int i = 0; i < 3; i++)
			{
				m_arbXType[i] = AddRadio(m_apnl[1], MT.LU("DLG_BF_P2_S" + (i + 3)), 20, 70 + 25 * i);
				// The x channel list is usable only while the third x-axis choice is checked.
				m_arbXType[i].CheckedChanged += new EventHandler(delegate (object s, EventArgs e) { m_cbX.Enabled = m_arbXType[2].Checked; });
			}
			AddLabel(m_apnl[1], MT.LU("DLG_BF_P2_S6"), 10, 150);
			m_cbX = AddCombo(m_apnl[1], 170, 148);

			AddLabel(m_apnl[2], MT.LU("DLG_BF_P3_S1"), 10, 10);
			m_rbSelection = AddRadio(m_apnl[2], MT.LU("DLG_BF_P3_S2"), 20, 40);
			m_rbAll = AddRadio(m_apnl[2], MT.LU("DLG_BF_P3_S3"), 20, 70);

			// Back and Next pass the neighbouring page to ShowPage, which ignores a page out of
			// range.
			m_btnBack = AddButton(MT.LU("DLG_BF_S1"), 40, new EventHandler(delegate (object s, EventArgs e) { ShowPage(m_nPage - 1); }));
			m_btnNext = AddButton(MT.LU("DLG_BF_S2"), 125, new EventHandler(delegate (object s, EventArgs e) { ShowPage(m_nPage + 1); }));
			m_btnFinish = AddButton(MT.LU("DLG_BF_S3"), 210, new EventHandler(m_btnFinish_Click));
			// Cancel needs no handler; its DialogResult closes the dialog.
			Button btnCancel = AddButton(MT.LU("DLG_BF_S4"), 295, null);
			btnCancel.DialogResult = DialogResult.Cancel;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		private static void AddLabel(Control parent, string str, int x, int y)
		{
			Label lbl = new Label();
			lbl.Text = str;
			lbl.SetBounds(x, y, 360 - x, 20);
			parent.Controls.Add(lbl);
		}

		private static RadioButton AddRadio(Control parent, string str, int x, int y)
		{
			RadioButton rb = new RadioButton();
			rb.Text = str;
			rb.SetBounds(x, y, 340, 22);
			parent.Controls.Add(rb);
			return rb;
		}

		private static ComboBox AddCombo(Control parent, int x, int y)
		{
			ComboBox cb = new ComboBox();
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.SetBounds(x, y, 200, 22);
			parent.Controls.Add(cb);
			cb.BringToFront();	// over the row's label, which is wider than the gap before the list
			return cb;
		}

		private Button AddButton(string str, int x, EventHandler eh)
		{
			Button btn = new Button();
			btn.Text = str;
			btn.SetBounds(x, 195, 78, 25);
			if (eh != null)
				btn.Click += eh;
			Controls.Add(btn);
			return btn;
		}

		/// <summary>The channels for the y axis and for an x axis of another channel.</summary>
		public void SetAxisSelection(string[] astrNames)
		{
			m_cbY.Items.Clear();
			m_cbX.Items.Clear();
			m_cbY.Items.AddRange(astrNames);
			m_cbX.Items.AddRange(astrNames);
		}

		private int LastPage
		{
			// Without page 3 the wizard has pages 0 and 1, so Next is disabled on page 1.
			get { return bAskPage3 ? 2 : 1; }
		}

		protected override void OnLoad(EventArgs e)
		{
			m_rbManual.Checked = bManual;
			m_rbAuto.Checked = !bManual;
			if (m_cbY.Items.Count > 0)
				m_cbY.SelectedIndex = Math.Max(0, Math.Min(m_cbY.Items.Count - 1, nYAxisChannel));
			if (m_cbX.Items.Count > 0)
				m_cbX.SelectedIndex = Math.Max(0, Math.Min(m_cbX.Items.Count - 1, nXAxisChannel));
			// nXAxisType is used directly as an index into the three x-type buttons.
			m_arbXType[(int)nXAxisType].Checked = true;
			m_cbX.Enabled = nXAxisType == DS.GraphAxisType.Sensor;
			m_rbSelection.Checked = bUseSelection;
			m_rbAll.Checked = !bUseSelection;
			ShowPage(0);
			base.OnLoad(e);
		}

		private void ShowPage(int nPage)
		{
			if (nPage < 0 || nPage > LastPage)
				return;
			m_nPage = nPage;
			for (int i = 0; i < m_apnl.Length; i++)
				m_apnl[i].Visible = i == nPage;
			m_btnBack.Enabled = nPage > 0;
			m_btnNext.Enabled = nPage < LastPage;
			// Enter goes to Next on the early pages and to Finish on the last.
			AcceptButton = nPage < LastPage ? m_btnNext : m_btnFinish;
		}

		private void m_btnFinish_Click(object sender, EventArgs e)
		{
			bManual = m_rbManual.Checked;
			// An empty list gives SelectedIndex -1, which becomes channel 0.
			nYAxisChannel = Math.Max(0, m_cbY.SelectedIndex);
			nXAxisChannel = Math.Max(0, m_cbX.SelectedIndex);
			for (int i = 0; i < 3; i++)
			{
				if (m_arbXType[i].Checked)
					nXAxisType = (DS.GraphAxisType)i;
			}
			// Only a wizard that showed page 3 can choose the selection.
			bUseSelection = bAskPage3 && m_rbSelection.Checked;
			// Setting DialogResult on the modal form closes it.
			DialogResult = DialogResult.OK;
		}
	}
}
