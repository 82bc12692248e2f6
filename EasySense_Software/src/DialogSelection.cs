/*
 * Edits a start, an end and a step, each at least 1, plus a check box. The caller presets the
 * public fields; OnLoad copies them into the controls, and OnClosing copies them back only on OK,
 * so Cancel leaves the fields as they were. Values below 1 are raised to 1 on the way in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The selection wizard: readings nStart to nEnd (from 1, inclusive), every nInterval-th;
	/// bUseSelection asks to go straight on to using the selection.
	/// </summary>
	public class DialogSelection : MIRORIA_Dialog
	{
		public int nStart;
		public int nEnd;
		public int nInterval;
		public bool bUseSelection;

		private NumericUpDown m_nudStart;
		private NumericUpDown m_nudEnd;
		private NumericUpDown m_nudInterval;
		private CheckBox m_cbUse;

		public DialogSelection()
		{
			Text = MT.LU("DLG_SEL_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(300, 185);

			m_nudStart = AddRow(MT.LU("DLG_SEL_S1"), 10);
			m_nudEnd = AddRow(MT.LU("DLG_SEL_S2"), 45);
			m_nudInterval = AddRow(MT.LU("DLG_SEL_S3"), 80);

			m_cbUse = new CheckBox();
			m_cbUse.Text = MT.LU("DLG_SEL_S4");
			m_cbUse.SetBounds(10, 115, 280, 24);

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(130, 150, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(215, 150, 75, 25);

			Controls.AddRange(new Control[] { m_cbUse, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		private NumericUpDown AddRow(string strLabel, int y)
		{
			Label lbl = new Label();
			lbl.Text = strLabel;
			lbl.SetBounds(10, y + 3, 170, 20);
			NumericUpDown nud = new NumericUpDown();
			nud.Minimum = 1;
			// The upper bound is int.MaxValue, so casting Value back to int in OnClosing cannot
			// overflow.
			nud.Maximum = int.MaxValue;
			nud.SetBounds(190, y, 100, 22);
			Controls.Add(lbl);
			Controls.Add(nud);
			return nud;
		}

		protected override void OnLoad(EventArgs e)
		{
			// NumericUpDown rejects values below its Minimum of 1, so a field left at 0 shows as
			// 1.
			m_nudStart.Value = Math.Max(1, nStart);
			m_nudEnd.Value = Math.Max(1, nEnd);
			m_nudInterval.Value = Math.Max(1, nInterval);
			m_cbUse.Checked = bUseSelection;
			base.OnLoad(e);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Cancel and closing the window leave the fields unchanged.
			if (DialogResult == DialogResult.OK)
			{
				nStart = (int)m_nudStart.Value;
				nEnd = (int)m_nudEnd.Value;
				nInterval = (int)m_nudInterval.Value;
				bUseSelection = m_cbUse.Checked;
			}
			base.OnClosing(e);
		}
	}
}
