using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Shows how the result of one row of the timing table is worked out. The calculation is
	/// written into 43 numbered text cells, four to a line: cells 0 to 11 are shown from the
	/// start, the timing mode shows the others it fills. A cell with a filled cell straight
	/// below it is the top of a fraction, and WorkOutUnderLines draws the fraction bar between
	/// them. Next moves on to the following row (NextPressed, nP0 = that row).
	/// </summary>
	public class DialogShowCalc : MIRORIA_Dialog
	{
		public delegate void NextPressedEventHandler(object sender, EventArgsGeneralUse e);
		public event NextPressedEventHandler NextPressed;

		private const int NUM_LABELS = 43;
		private const int COLUMNS = 4;
		private const int CELL_WIDTH = 150;
		private const int CELL_HEIGHT = 24;
		private const int TEXT_HEIGHT = 16;		// the rest of a row is the gap a fraction bar sits in

		private Label[] m_albl;
		private bool[] m_abShown;		// what the timing mode asked for; Visible reads false until the dialog shows
		private Button m_btnNext;
		private int m_nCurrent;
		private int m_nNumRows;
		private ArrayList m_alBars;

		public DialogShowCalc(int nFirstSelected, int nNumColumns)
		{
			m_nCurrent = nFirstSelected;
			m_nNumRows = nNumColumns;
			m_alBars = new ArrayList();

			Text = MT.LU("MNU_T_SC");
			SetFixedDialogFrame();
			int nRows = (NUM_LABELS + COLUMNS - 1) / COLUMNS;
			ClientSize = new Size(COLUMNS * CELL_WIDTH + 20, nRows * CELL_HEIGHT + 60);

			m_albl = new Label[NUM_LABELS];
			m_abShown = new bool[NUM_LABELS];
			for (int i = 0; i < NUM_LABELS; i++)
			{
				Label lbl = new Label();
				lbl.SetBounds(10 + (i % COLUMNS) * CELL_WIDTH, 10 + (i / COLUMNS) * CELL_HEIGHT, CELL_WIDTH - 5, TEXT_HEIGHT);
				m_abShown[i] = i < 12;
				lbl.Visible = m_abShown[i];
				m_albl[i] = lbl;
				Controls.Add(lbl);
			}

			m_btnNext = new Button();
			m_btnNext.Text = MT.LU("MES_TB_FRWD");
			m_btnNext.SetBounds(ClientSize.Width - 180, ClientSize.Height - 35, 80, 25);
			m_btnNext.Click += new EventHandler(m_btnNext_Click);
			m_btnNext.Enabled = m_nCurrent + 1 < m_nNumRows;
			Button btnClose = new Button();
			btnClose.Text = "OK";
			btnClose.DialogResult = DialogResult.OK;
			btnClose.SetBounds(ClientSize.Width - 90, ClientSize.Height - 35, 80, 25);
			Controls.Add(m_btnNext);
			Controls.Add(btnClose);
			CancelButton = btnClose;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		public void SetLabelText(int nIndex, string str)
		{
			m_albl[nIndex].Text = str;
		}

		public void SetLabelsVisible(int[] anIndex)
		{
			foreach (int n in anIndex)
				m_albl[n].Visible = m_abShown[n] = true;
		}

		public void SetLabelsInvisible(int[] anIndex)
		{
			foreach (int n in anIndex)
				m_albl[n].Visible = m_abShown[n] = false;
		}

		private bool IsFilled(int n)
		{
			return n < NUM_LABELS && m_abShown[n] && !string.IsNullOrEmpty(m_albl[n].Text);
		}

		/// <summary>Finds the fractions (a filled cell over a filled cell) and sizes their bars.</summary>
		public void WorkOutUnderLines()
		{
			m_alBars.Clear();
			for (int i = 0; i + COLUMNS < NUM_LABELS; i++)
			{
				if (!IsFilled(i) || !IsFilled(i + COLUMNS))
					continue;
				Label lblTop = m_albl[i];
				Label lblBottom = m_albl[i + COLUMNS];
				int nWidth = Math.Max(lblTop.PreferredWidth, lblBottom.PreferredWidth);
				// Both parts are centred over the bar.
				lblTop.Left = 10 + (i % COLUMNS) * CELL_WIDTH + (nWidth - lblTop.PreferredWidth) / 2;
				lblTop.Width = lblTop.PreferredWidth;
				lblBottom.Left = 10 + (i % COLUMNS) * CELL_WIDTH + (nWidth - lblBottom.PreferredWidth) / 2;
				lblBottom.Width = lblBottom.PreferredWidth;
				int y = (lblTop.Bottom + lblBottom.Top) / 2;
				int x = 10 + (i % COLUMNS) * CELL_WIDTH;
				m_alBars.Add(new Rectangle(x, y, nWidth, 0));
			}
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (Rectangle r in m_alBars)
				e.Graphics.DrawLine(Pens.Black, r.Left, r.Top, r.Right, r.Top);
		}

		private void m_btnNext_Click(object sender, EventArgs e)
		{
			if (m_nCurrent + 1 >= m_nNumRows)
				return;
			m_nCurrent++;
			if (NextPressed != null)
			{
				EventArgsGeneralUse ea = new EventArgsGeneralUse();
				ea.nP0 = m_nCurrent;
				NextPressed(this, ea);
			}
			WorkOutUnderLines();
			m_btnNext.Enabled = m_nCurrent + 1 < m_nNumRows;
		}
	}
}
