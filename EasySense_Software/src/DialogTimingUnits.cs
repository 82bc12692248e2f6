/*
 * Lets the user pick a unit for each of six kinds of timing result, each from its list in DS,
 * starting at the index DS holds now. The combo boxes change DS only when the dialog closes with
 * OK, when each chosen index is written back. Cancel, or closing any other way, leaves DS as it
 * was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// Chooses the units of the timing results from the lists AppConfig gives (DS.strTimeUnit
	/// and the others); the choice is stored in DS.nTimeIndex and the others on OK.
	/// </summary>
	public class DialogTimingUnits : MIRORIA_Dialog
	{
		private ComboBox[] m_acb;

		public DialogTimingUnits()
		{
			Text = MT.LU("DLG_TMU_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(320, 250);

			// Both arrays follow the order of m_acb and of the writes in OnClosing: time,
			// distance, velocity, acceleration, momentum, kinetic energy.
			string[][] aastrUnits = { DS.strTimeUnit, DS.strDistanceUnit, DS.strVelocityUnit,
									  DS.strAccelerationUnit, DS.strMomentumUnit, DS.strKEUnit };
			int[] anIndex = { DS.nTimeIndex, DS.nDistanceIndex, DS.nVelocityIndex,
							  DS.nAccelerationIndex, DS.nMomentumIndex, DS.nKEIndex };
			m_acb = new ComboBox[6];
			for (int i = 0; i < 6; i++)
			{
				Label lbl = new Label();
				// The labels use DLG_TMU_S1 to S6; the two buttons use S7 and S8.
				lbl.Text = MT.LU("DLG_TMU_S" + (i + 1));
				lbl.SetBounds(10, 13 + 32 * i, 150, 20);
				m_acb[i] = new ComboBox();
				m_acb[i].DropDownStyle = ComboBoxStyle.DropDownList;
				m_acb[i].SetBounds(170, 10 + 32 * i, 140, 22);
				// A missing list leaves its box empty, and a stored index outside the list leaves
				// it unselected; in both cases Chosen keeps the old index.
				if (aastrUnits[i] != null)
				{
					m_acb[i].Items.AddRange(aastrUnits[i]);
					if (anIndex[i] >= 0 && anIndex[i] < aastrUnits[i].Length)
						m_acb[i].SelectedIndex = anIndex[i];
				}
				Controls.Add(lbl);
				Controls.Add(m_acb[i]);
			}

			Button btnOK = new Button();
			btnOK.Text = MT.LU("DLG_TMU_S7");
			btnOK.DialogResult = DialogResult.OK;
			btnOK.SetBounds(150, 215, 75, 25);
			Button btnCancel = new Button();
			btnCancel.Text = MT.LU("DLG_TMU_S8");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.SetBounds(235, 215, 75, 25);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;
		}

		private static int Chosen(ComboBox cb, int nOld)
		{
			// SelectedIndex is -1 when nothing is selected, so the stored index comes back
			// unchanged.
			return cb.SelectedIndex >= 0 ? cb.SelectedIndex : nOld;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				DS.nTimeIndex = Chosen(m_acb[0], DS.nTimeIndex);
				DS.nDistanceIndex = Chosen(m_acb[1], DS.nDistanceIndex);
				DS.nVelocityIndex = Chosen(m_acb[2], DS.nVelocityIndex);
				DS.nAccelerationIndex = Chosen(m_acb[3], DS.nAccelerationIndex);
				DS.nMomentumIndex = Chosen(m_acb[4], DS.nMomentumIndex);
				DS.nKEIndex = Chosen(m_acb[5], DS.nKEIndex);
			}
			base.OnClosing(e);
		}
	}
}
