/*
 * Lets the user pick one entry from a list of names and returns its index. The caller sizes the
 * array with NumSelections, fills it with SetSensorName and presets Selection before showing.
 * OnLoad builds the list and highlights Selection; on closing with OK the highlighted row becomes
 * Selection, so Cancel or no highlight leaves it as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Chooses the channel a meter section shows: NumSelections names (SetSensorName), Selection
	/// is the chosen index before and after.
	/// </summary>
	public class DialogMetersSensor : MIRORIA_Dialog
	{
		private ListBox m_lb;
		private string[] m_astrNames;
		private int m_nSelection;

		public DialogMetersSensor()
		{
			Text = MT.LU("DLG_MTS_TITLE");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(260, 220);
			m_astrNames = new string[0];

			Label lbl = new Label();
			lbl.Text = MT.LU("DLG_MTS_S1");
			lbl.SetBounds(10, 8, 240, 20);
			m_lb = new ListBox();
			m_lb.SetBounds(10, 30, 240, 150);
			m_lb.DoubleClick += new EventHandler(m_lb_DoubleClick);

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(90, 188, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(175, 188, 75, 25);

			Controls.AddRange(new Control[] { lbl, m_lb, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		public int NumSelections
		{
			get { return m_astrNames.Length; }
			// Assigning NumSelections makes a new array, which drops any names set before, so it
			// must come before SetSensorName.
			set { m_astrNames = new string[value]; }
		}

		public int Selection
		{
			get { return m_nSelection; }
			set { m_nSelection = value; }
		}

		public void SetSensorName(int n, string str)
		{
			m_astrNames[n] = str;
		}

		protected override void OnLoad(EventArgs e)
		{
			m_lb.Items.Clear();
			foreach (string str in m_astrNames)
				m_lb.Items.Add(str == null ? "" : str);
			// A Selection out of range, such as -1, leaves no row highlighted.
			if (m_nSelection >= 0 && m_nSelection < m_lb.Items.Count)
				m_lb.SelectedIndex = m_nSelection;
			base.OnLoad(e);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK && m_lb.SelectedIndex >= 0)
				m_nSelection = m_lb.SelectedIndex;
			base.OnClosing(e);
		}

		private void m_lb_DoubleClick(object sender, EventArgs e)
		{
			// A double-click closes with OK; OnClosing keeps the old Selection if the click
			// highlighted nothing.
			DialogResult = DialogResult.OK;
		}
	}
}
