using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Shown, not modal, while a fast or remote run is on the logger: the state of the run and a
	/// Cancel button, which tells the mode once and then greys until ResetCancelButton.
	/// </summary>
	public class DialogLogStatus : MIRORIA_Dialog
	{
		public delegate void CancelPressedEventHandler(object sender, EventArgs e);
		public event CancelPressedEventHandler CancelPressed;

		private Label m_lbl;
		private Button m_btnCancel;

		public DialogLogStatus()
		{
			Text = MT.LU("DLG_LGST_TITLE");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(300, 100);

			m_lbl = new Label();
			m_lbl.SetBounds(10, 10, 280, 45);
			m_lbl.TextAlign = ContentAlignment.MiddleCenter;

			m_btnCancel = new Button();
			m_btnCancel.Text = MT.LU("DLG_LGST_S1");
			m_btnCancel.SetBounds(110, 65, 80, 25);
			m_btnCancel.Click += new EventHandler(m_btnCancel_Click);

			Controls.AddRange(new Control[] { m_lbl, m_btnCancel });
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		public string StatusText
		{
			get { return m_lbl.Text; }
			set { m_lbl.Text = value; }
		}

		public void ResetCancelButton()
		{
			m_btnCancel.Enabled = true;
		}

		private void m_btnCancel_Click(object sender, EventArgs e)
		{
			m_btnCancel.Enabled = false;
			if (CancelPressed != null)
				CancelPressed(this, e);
		}
	}
}
