using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>Asks for a number; strText holds it as typed, before and after (the caller parses it).</summary>
	public class DialogEditValue : MIRORIA_Dialog
	{
		private TextBox m_tb;

		public DialogEditValue(string strTitle)
		{
			Text = strTitle;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 80);

			m_tb = new TextBox();
			m_tb.SetBounds(10, 12, 340, 22);
			m_tb.TextAlign = HorizontalAlignment.Right;
			m_tb.KeyPress += new KeyPressEventHandler(m_tb_KeyPress);

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(190, 46, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(275, 46, 75, 25);

			Controls.AddRange(new Control[] { m_tb, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		// Only what a number can hold: digits, sign, exponent and the decimal separators.
		private void m_tb_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar) || "+-eE.,".IndexOf(e.KeyChar) >= 0)
				return;
			e.Handled = true;
		}

		public string strText
		{
			get { return m_tb.Text; }
			set { m_tb.Text = value; }
		}
	}
}
