using System;
using System.Windows.Forms;

namespace EasySense_Software
{
	/// <summary>Asks for a number; strText holds it as typed, before and after (the caller parses it).</summary>
	public class DialogEditValue : DialogEditString
	{
		public DialogEditValue(string strTitle) : base(strTitle)
		{
			m_tb.TextAlign = HorizontalAlignment.Right;
			m_tb.KeyPress += new KeyPressEventHandler(m_tb_KeyPress);
		}

		// Only what a number can hold: digits, sign, exponent and the decimal separators.
		private void m_tb_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar) || "+-eE.,".IndexOf(e.KeyChar) >= 0)
				return;
			e.Handled = true;
		}
	}
}
