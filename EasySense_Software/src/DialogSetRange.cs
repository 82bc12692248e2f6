/*
 * Lists the ranges of one channel and writes the chosen one when the dialog closes with OK. If the
 * range count or the current range can't be read, a message is shown and OK is disabled, so only
 * Cancel remains. Writing is skipped when the choice equals the current range, and a failed write
 * keeps the dialog open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Sets the range of a configurable sensor on the logger. The caller has the interface open;
	/// the ranges are read when the dialog is made and the chosen one is set on OK.
	/// </summary>
	public class DialogSetRange : MIRORIA_Dialog
	{
		private InterfaceBase m_if;
		private int m_nChannel;
		private int m_nCurrentRange;
		private ListBox m_lbRanges;

		public DialogSetRange(InterfaceBase ifBase, int nChannel)
		{
			m_if = ifBase;
			m_nChannel = nChannel;

			Text = MT.LU("DLG_SNRNG_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(340, 250);

			Label lblSensor = new Label();
			lblSensor.SetBounds(10, 10, 320, 20);
			Label lbl = new Label();
			lbl.Text = MT.LU("DLG_SNRNG_S1");
			lbl.SetBounds(10, 35, 320, 20);
			m_lbRanges = new ListBox();
			m_lbRanges.SetBounds(10, 58, 320, 145);
			// A double-click closes with OK only when a row is selected; the write happens in
			// OnClosing.
			m_lbRanges.DoubleClick += new EventHandler(delegate (object s, EventArgs e) { if (m_lbRanges.SelectedIndex >= 0) DialogResult = DialogResult.OK; });

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(170, 215, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(255, 215, 75, 25);
			Controls.AddRange(new Control[] { lblSensor, lbl, m_lbRanges, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;

			string strGeneral;
			if (m_if.SensorGetGeneralString(m_nChannel, out strGeneral))
				lblSensor.Text = string.Format("{0}) {1}", m_nChannel + 1, strGeneral);

			int nNumRanges;
			// Stays -1 when the count query fails, because the && then skips the current-range
			// call.
			m_nCurrentRange = -1;
			if (m_if.SensorGetNumRanges(m_nChannel, out nNumRanges) && m_if.SensorGetCurrentRange(m_nChannel, out m_nCurrentRange))
			{
				for (int i = 0; i < nNumRanges; i++)
				{
					string strRange;
					if (!m_if.SensorGetRangeString(m_nChannel, i, out strRange))
						strRange = (i + 1).ToString();
					m_lbRanges.Items.Add(strRange);
				}
				// An out-of-range current value leaves no row selected.
				if (m_nCurrentRange >= 0 && m_nCurrentRange < nNumRanges)
					m_lbRanges.SelectedIndex = m_nCurrentRange;
			}
			else
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
				btnOK.Enabled = false;
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Nothing is written when the selection is unchanged, when nothing is selected or on
			// Cancel.
			if (DialogResult == DialogResult.OK && m_lbRanges.SelectedIndex >= 0 && m_lbRanges.SelectedIndex != m_nCurrentRange)
			{
				if (!m_if.SensorSetCurrentRange(m_nChannel, m_lbRanges.SelectedIndex))
				{
					RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
					// Cancelling the close keeps the dialog open, so the user can pick again or
					// cancel.
					e.Cancel = true;
					return;
				}
			}
			base.OnClosing(e);
		}
	}
}
