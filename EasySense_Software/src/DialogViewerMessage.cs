using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Tells a viewer what the program it views is busy with (SSSerialise.BusyState). It is shown
	/// without blocking and hidden again when the busy state ends.
	/// </summary>
	public class DialogViewerMessage : MIRORIA_Dialog
	{
		private Label m_lbl;

		public DialogViewerMessage()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(320, 100);

			m_lbl = new Label();
			m_lbl.Dock = DockStyle.Fill;
			m_lbl.TextAlign = ContentAlignment.MiddleCenter;
			Controls.Add(m_lbl);
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		public void SetMessage(string strTitle, string strMessage)
		{
			Text = strTitle;
			m_lbl.Text = strMessage;
		}
	}
}
