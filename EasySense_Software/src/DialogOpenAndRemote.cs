using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Three large choice buttons under the title; the caller sets their texts and handlers, and
	/// closes the dialog from the chosen handler.
	/// </summary>
	public class DialogOpenAndRemote : MIRORIA_Dialog
	{
		public Button button1;
		public Button button2;
		public Button button3;

		public DialogOpenAndRemote()
		{
			SetFixedDialogFrame();
			ClientSize = new Size(260, 200);

			button1 = new Button();
			button1.SetBounds(20, 15, 220, 45);
			button2 = new Button();
			button2.SetBounds(20, 75, 220, 45);
			button3 = new Button();
			button3.SetBounds(20, 135, 220, 45);

			Controls.AddRange(new Control[] { button1, button2, button3 });
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}
	}
}
