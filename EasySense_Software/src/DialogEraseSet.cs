/*
 * A read-only drop-down for picking the data set to erase. The caller fills it with SetStrings
 * before showing it and reads ChosenSet after OK, so any choice is one of the given entries, or -1
 * when none is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>Picks one data set (channel) to erase; ChosenSet is its index.</summary>
	public class DialogEraseSet : MIRORIA_Dialog
	{
		private ComboBox m_cb;

		public DialogEraseSet()
		{
			Text = MT.LU("DLG_ERDS_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(300, 105);

			Label lbl = new Label();
			lbl.Text = MT.LU("DLG_ERDS_S1");
			lbl.SetBounds(10, 10, 280, 20);
			m_cb = new ComboBox();
			m_cb.DropDownStyle = ComboBoxStyle.DropDownList;
			m_cb.SetBounds(10, 35, 280, 22);

			Button btnOK = new Button();
			btnOK.Text = MT.LU("DLG_ERDS_S2");
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(130, 70, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(215, 70, 75, 25);

			Controls.AddRange(new Control[] { lbl, m_cb, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		public void SetStrings(string[] astr)
		{
			m_cb.Items.Clear();
			m_cb.Items.AddRange(astr);
			// Preselecting the first entry means OK returns a valid index whenever the list is not
			// empty; with an empty list ChosenSet is -1.
			if (astr.Length > 0)
				m_cb.SelectedIndex = 0;
		}

		public int ChosenSet
		{
			get { return m_cb.SelectedIndex; }
		}
	}
}
