/*
 * Shows three radio buttons for a level chosen before the dialog opens and read after OK; the
 * constructor selects the last one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>Asks the user level (LevelOptions.Level, 0 to 2); Level holds it before and after.</summary>
	public class DialogAskLevel : MIRORIA_Dialog
	{
		private RadioButton[] m_arb;

		public DialogAskLevel()
		{
			Text = MT.LU("DLG_ASKL_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(320, 190);

			Label lbl = new Label();
			lbl.Text = MT.LU("DLG_ASKL_S1");
			lbl.SetBounds(10, 10, 300, 40);
			Controls.Add(lbl);

			m_arb = new RadioButton[3];
			for (int i = 0; i < 3; i++)
			{
				m_arb[i] = new RadioButton();
				// Captions come from DLG_ASKL_S2 to DLG_ASKL_S4, one per level 0 to 2.
				m_arb[i].Text = MT.LU("DLG_ASKL_S" + (i + 2));
				m_arb[i].SetBounds(20, 55 + 30 * i, 280, 24);
				Controls.Add(m_arb[i]);
			}

			Button btnOK = new Button();
			btnOK.Text = MT.LU("DLG_ASKL_S5");
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(120, 155, 80, 25);
			Controls.Add(btnOK);
			AcceptButton = btnOK;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
			Level = 2;
		}

		public int Level
		{
			// With no button checked the level reads as 2.
			get
			{
				for (int i = 0; i < 3; i++)
				{
					if (m_arb[i].Checked)
						return i;
				}
				return 2;
			}
			set
			{
				// An out-of-range value such as 5 or -1 checks the third button, level 2.
				m_arb[(value >= 0 && value < 3) ? value : 2].Checked = true;
			}
		}
	}
}
