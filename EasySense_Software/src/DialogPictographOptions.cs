/*
 * Lets the user pick one item from a large-icon list, which the caller fills through the public
 * ImageListView before showing. OK starts disabled and follows each selection change, so it can
 * only be used with an item selected. Activating an item closes with OK, and the caller reads the
 * choice from ImageListView.SelectedIndices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Picks one picture from the icons the caller puts into ImageListView; OK only with a
	/// picture chosen (a click on a picture chooses it).
	/// </summary>
	public class DialogPictographOptions : MIRORIA_Dialog
	{
		public ListView ImageListView;
		private Button m_btnOK;

		public DialogPictographOptions()
		{
			Text = MT.LU("DLG_PIC_IMG_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(420, 340);

			ImageListView = new ListView();
			ImageListView.View = View.LargeIcon;
			ImageListView.MultiSelect = false;
			// The chosen item stays highlighted when focus moves to the buttons.
			ImageListView.HideSelection = false;
			ImageListView.SetBounds(10, 10, 400, 285);
			ImageListView.SelectedIndexChanged += new EventHandler(ImageListView_SelectedIndexChanged);
			ImageListView.ItemActivate += new EventHandler(ImageListView_ItemActivate);

			m_btnOK = new Button();
			m_btnOK.Text = "OK";
			m_btnOK.DialogResult = DialogResult.OK;
			m_btnOK.Enabled = false;
			m_btnOK.SetBounds(250, 305, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(335, 305, 75, 25);

			Controls.AddRange(new Control[] { ImageListView, m_btnOK, btnCancel });
			AcceptButton = m_btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		private void ImageListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			m_btnOK.Enabled = ImageListView.SelectedIndices.Count > 0;
		}

		private void ImageListView_ItemActivate(object sender, EventArgs e)
		{
			// Closes only when an item is actually selected.
			if (ImageListView.SelectedIndices.Count > 0)
				DialogResult = DialogResult.OK;
		}
	}
}
