/*
 * Shows two check boxes for toolbar options. The caller sets SmallToolbarIcons and ToolBarText
 * before showing the dialog and reads them after it closes. Both properties read and write the
 * check boxes directly, so they always give what is on screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>The toolbar options: small icons, and text under the icons.</summary>
	public class DialogToolBar : MIRORIA_Dialog
	{
		private CheckBox m_cbSmall;
		private CheckBox m_cbText;

		public DialogToolBar()
		{
			Text = MT.LU("DLG_TBO_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(280, 120);

			m_cbSmall = new CheckBox();
			m_cbSmall.Text = MT.LU("DLG_TBO_S1");
			m_cbSmall.SetBounds(15, 15, 250, 24);
			m_cbText = new CheckBox();
			m_cbText.Text = MT.LU("DLG_TBO_S2");
			m_cbText.SetBounds(15, 45, 250, 24);

			Button btnOK = new Button();
			btnOK.Text = MT.LU("DLG_TBO_S3");
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(105, 85, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = MT.LU("DLG_TBO_S4");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(190, 85, 75, 25);

			Controls.AddRange(new Control[] { m_cbSmall, m_cbText, btnOK, btnCancel });
			// Enter presses OK and Escape presses Cancel, so DialogResult tells the caller which
			// way the dialog was closed.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		public bool SmallToolbarIcons
		{
			get { return m_cbSmall.Checked; }
			set { m_cbSmall.Checked = value; }
		}

		public bool ToolBarText
		{
			get { return m_cbText.Checked; }
			set { m_cbText.Checked = value; }
		}
	}
}
