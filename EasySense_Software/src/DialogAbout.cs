/*
 * Builds the about box in code: the application icon, five text lines stacked 25 pixels apart
 * starting with the title and the version from the running assembly, and one OK button.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>The program's name, version and copyright, as on the splash screen.</summary>
	public class DialogAbout : MIRORIA_Dialog
	{
		public DialogAbout()
		{
			Text = MT.LU("DLG_ABT_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(360, 190);

			PictureBox pb = new PictureBox();
			// Without an application icon the picture box stays empty.
			pb.Image = Program.m_iconApp32 != null ? Program.m_iconApp32.ToBitmap() : null;
			pb.SetBounds(15, 15, 32, 32);

			Version v = Assembly.GetExecutingAssembly().GetName().Version;
			string[] astr = {
				MT.LU("APP_TITLE"),
				String.Format("{0} {1}.{2}     (Build {3}.{4})", MT.LU("DLG_ABT_S1"), v.Major, v.Minor, v.Build, v.Revision),
				MT.LU("DLG_ABT_S2"),
				MT.LU("DLG_ABT_S3"),
				MT.LU("DLG_ABT_S4")
			};
			int y = 15;
			foreach (string str in astr)
			{
				Label lbl = new Label();
				lbl.Text = str;
				lbl.SetBounds(60, y, 290, 22);
				Controls.Add(lbl);
				y += 25;
			}

			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(140, 155, 80, 25);
			Controls.AddRange(new Control[] { pb, btnOK });
			AcceptButton = btnOK;
			// OK is both accept and cancel button, so Enter and Esc close the box alike.
			CancelButton = btnOK;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}
	}
}
