/*
 * Lists the analogue channels of an interface and opens DialogSetRange for one that can be
 * configured. ReadSensors fills the list together with a parallel array of configurable flags; it
 * runs in the constructor and again after each range dialog, keeping the highlighted row. The
 * Range button is enabled only when the highlighted channel is flagged as configurable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The sensors on the logger's inputs; a configurable one can have its range set
	/// (DialogSetRange). The interface is opened for each read and closed again.
	/// </summary>
	public class DialogSensorConfig : MIRORIA_Dialog
	{
		private InterfaceBase m_if;
		private ListBox m_lbSensors;
		private Button m_btnRange;
		private bool[] m_abConfigurable;

		public DialogSensorConfig(InterfaceBase ifBase)
		{
			m_if = ifBase;

			Text = MT.LU("DLG_SETV_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(380, 260);

			Label lbl = new Label();
			lbl.Text = MT.LU("DLG_SETV_S1");
			lbl.SetBounds(10, 10, 360, 20);
			m_lbSensors = new ListBox();
			m_lbSensors.SetBounds(10, 35, 250, 210);
			m_lbSensors.SelectedIndexChanged += new EventHandler(delegate (object s, EventArgs e) { EnableRange(); });
			m_btnRange = new Button();
			m_btnRange.Text = MT.LU("DLG_SETV_S2");
			m_btnRange.SetBounds(270, 35, 100, 25);
			m_btnRange.Click += new EventHandler(m_btnRange_Click);
			Button btnClose = new Button();
			btnClose.Text = "OK";
			btnClose.DialogResult = DialogResult.OK;
			btnClose.SetBounds(270, 220, 100, 25);
			Controls.AddRange(new Control[] { lbl, m_lbSensors, m_btnRange, btnClose });
			AcceptButton = btnClose;
			// OK is also the cancel button, so Escape closes with OK; there is nothing to undo
			// because DialogSetRange writes the range itself.
			CancelButton = btnClose;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;

			// Runs in the constructor, so an open failure shows its message before the dialog
			// appears.
			ReadSensors();
		}

		private void ReadSensors()
		{
			// Saved before Clear so the same row can be highlighted again after the reread.
			int nSel = m_lbSensors.SelectedIndex;
			m_lbSensors.Items.Clear();
			if (!m_if.Open())
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
				// An empty flag array keeps the index check in EnableRange valid and disables the
				// Range button.
				m_abConfigurable = new bool[0];
				EnableRange();
				return;
			}
			int nChannels = m_if.GetCapabilities().nNumChannels;
			m_abConfigurable = new bool[nChannels];
			for (int i = 0; i < nChannels; i++)
			{
				string strName, strUnits;
				float fMin, fMax;
				int nDps, nSensorId;
				InterfaceBase.SensorClass sc;
				bool bNoSensor;
				if (!m_if.GetAnalogueChannelInfo(i, out strName, out strUnits, out fMin, out fMax, out nDps, out sc, out nSensorId, out bNoSensor))
					strName = "?";
				bool bConfigurable;
				// A channel with no sensor is never asked; it is configurable only when the query
				// succeeds and reports true.
				m_abConfigurable[i] = !bNoSensor && m_if.SensorIsConfigurable(i, out bConfigurable) && bConfigurable;
				m_lbSensors.Items.Add(string.Format("{0}) {1}", i + 1, strName));
			}
			m_if.Close();
			if (nSel >= 0 && nSel < m_lbSensors.Items.Count)
				m_lbSensors.SelectedIndex = nSel;
			EnableRange();
		}

		private void EnableRange()
		{
			int n = m_lbSensors.SelectedIndex;
			m_btnRange.Enabled = n >= 0 && n < m_abConfigurable.Length && m_abConfigurable[n];
		}

		private void m_btnRange_Click(object sender, EventArgs e)
		{
			int n = m_lbSensors.SelectedIndex;
			if (n < 0)
				return;
			if (!m_if.Open())
			{
				RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
				return;
			}
			// The interface stays open while the range dialog runs, because that dialog reads and
			// sets through it; it is closed afterwards, and ReadSensors opens it again.
			DialogSetRange dsr = new DialogSetRange(m_if, n);
			dsr.ShowDialog();
			m_if.Close();
			ReadSensors();
		}
	}
}
