/*
 * A single-line text prompt with OK and Cancel buttons, which Enter and Escape also press. The
 * text box is protected so DialogEditValue can restyle and filter it, and strText passes straight
 * through to the box's Text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>Asks for one line of text; strText holds it before and after.</summary>
	public class DialogEditString : MIRORIA_Dialog
	{
		protected TextBox m_tb;

		public DialogEditString(string strTitle)
		{
			Text = strTitle;
			SetFixedDialogFrame();
			ClientSize = new Size(360, 80);

			m_tb = new TextBox();
			m_tb.SetBounds(10, 12, 340, 22);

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

		public string strText
		{
			get { return m_tb.Text; }
			set { m_tb.Text = value; }
		}
	}
}
