/*
 * A modal notes editor: a vertically scrolling multi-line text box above OK and Cancel buttons,
 * each of which sets the dialog result that ends the dialog. The text lives only in the box, and
 * Comment reads and writes it directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>Notes of several lines; Comment holds them before and after.</summary>
	public class DialogComment : MIRORIA_Dialog
	{
		private TextBox m_tb;

		public DialogComment(string strTitle)
		{
			Text = strTitle;
			SetFixedDialogFrame();
			ClientSize = new Size(400, 250);

			m_tb = new TextBox();
			m_tb.Multiline = true;
			// The form has no AcceptButton, and AcceptsReturn is on, so Enter starts a new line in
			// the box instead of pressing OK; Escape still cancels.
			m_tb.AcceptsReturn = true;
			m_tb.ScrollBars = ScrollBars.Vertical;
			m_tb.SetBounds(10, 10, 380, 195);

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(230, 215, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(315, 215, 75, 25);

			Controls.AddRange(new Control[] { m_tb, btnOK, btnCancel });
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		public string Comment
		{
			get { return m_tb.Text; }
			set { m_tb.Text = value; }
		}
	}
}
