/*
 * Keeps only a count of the graph's prediction lines and the index of the current one; the graph
 * itself reacts through the Cycle and Delete events, which carry those indices. Next and Delete
 * move the index. Close ends the dialog with OK, and Escape does the same because Close is also
 * the cancel button. Deleting the last line sets the result to OK as well.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Steps through the prediction lines of a graph (Cycle, nP0 = the one highlighted) and
	/// deletes the highlighted one (Delete, nP0 = the one deleted, nP1 = the one highlighted
	/// next).
	/// </summary>
	public class DialogDeletePrediction : MIRORIA_Dialog
	{
		public delegate void CycleEventHandler(object sender, EventArgsGeneralUse e);
		public event CycleEventHandler Cycle;
		public delegate void DeleteEventHandler(object sender, EventArgsGeneralUse e);
		public event DeleteEventHandler Delete;

		private int m_nCount;
		private int m_nCurrent;
		private Button m_btnNext, m_btnDelete;

		public DialogDeletePrediction(int nCount)
		{
			m_nCount = nCount;
			m_nCurrent = 0;

			Text = MT.LU("DLG_DP_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(280, 50);

			m_btnNext = new Button();
			m_btnNext.Text = MT.LU("DLG_DP_S1");
			m_btnNext.SetBounds(10, 12, 80, 25);
			m_btnNext.Click += new EventHandler(m_btnNext_Click);
			m_btnDelete = new Button();
			m_btnDelete.Text = MT.LU("DLG_DP_S2");
			m_btnDelete.SetBounds(100, 12, 80, 25);
			m_btnDelete.Click += new EventHandler(m_btnDelete_Click);
			Button btnClose = new Button();
			btnClose.Text = MT.LU("DLG_DP_S3");
			btnClose.DialogResult = DialogResult.OK;
			btnClose.SetBounds(190, 12, 80, 25);
			Controls.AddRange(new Control[] { m_btnNext, m_btnDelete, btnClose });
			CancelButton = btnClose;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
			EnableButtons();
		}

		private void EnableButtons()
		{
			// Stepping needs at least two lines and deleting needs at least one, so with one line
			// left only Delete and Close are usable.
			m_btnNext.Enabled = m_nCount > 1;
			m_btnDelete.Enabled = m_nCount > 0;
		}

		private void m_btnNext_Click(object sender, EventArgs e)
		{
			if (m_nCount == 0)
				return;
			// Wraps round: with 3 lines and index 2 current, the next index is (2 + 1) % 3 = 0.
			m_nCurrent = (m_nCurrent + 1) % m_nCount;
			if (Cycle != null)
			{
				EventArgsGeneralUse ea = new EventArgsGeneralUse();
				ea.nP0 = m_nCurrent;
				Cycle(this, ea);
			}
		}

		private void m_btnDelete_Click(object sender, EventArgs e)
		{
			if (m_nCount == 0)
				return;
			int nDeleted = m_nCurrent;
			m_nCount--;
			// Indices above the deleted line shift down, so the same index now names the following
			// line; it wraps to 0 only when the last line was removed. With 3 lines, deleting
			// index 1 leaves current 1 (the old third line), and deleting index 2 gives 0.
			if (m_nCurrent >= m_nCount)
				m_nCurrent = 0;
			if (Delete != null)
			{
				EventArgsGeneralUse ea = new EventArgsGeneralUse();
				ea.nP0 = nDeleted;
				ea.nP1 = m_nCurrent;
				Delete(this, ea);
			}
			EnableButtons();
			if (m_nCount == 0)
				DialogResult = DialogResult.OK;
		}
	}
}
