/*
 * Edits one smoothing value per channel, from 0 to MAX_SMOOTHING. The combo box picks the channel,
 * and the track bar shows and changes that channel's value. Each real change is written to a
 * private copy of the array and reported through SmoothChanged. Choosing a channel loads its
 * stored value into the track bar, which in turn runs the track bar handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The smoothing of each channel, applied as it is changed (SmoothChanged, nP0 = channel,
	/// nP1 = the new smoothing, 0 = none).
	/// </summary>
	public class DialogSmooth : MIRORIA_Dialog
	{
		public delegate void SmoothChangedEventHandler(object sender, EventArgsGeneralUse e);
		public event SmoothChangedEventHandler SmoothChanged;

		private const int MAX_SMOOTHING = 20;

		private ComboBox m_cbChannel;
		private TrackBar m_tb;
		private Label m_lblValue;
		private int[] m_anSmoothing;

		/// <summary>
		/// astrNames and anSmoothing are matched by index, so anSmoothing needs at least one entry
		/// per name; Clone gives the dialog its own array, which later changes to the caller's
		/// array do not reach.
		/// </summary>
		public DialogSmooth(string[] astrNames, int[] anSmoothing)
		{
			m_anSmoothing = (int[])anSmoothing.Clone();

			Text = MT.LU("DLG_SMTH_TITLE");
			SetFixedDialogFrame();
			ClientSize = new Size(320, 160);

			Label lbl1 = new Label();
			lbl1.Text = MT.LU("DLG_SMTH_S1");
			lbl1.SetBounds(10, 12, 100, 20);
			m_cbChannel = new ComboBox();
			m_cbChannel.DropDownStyle = ComboBoxStyle.DropDownList;
			m_cbChannel.SetBounds(115, 10, 195, 22);
			m_cbChannel.Items.AddRange(astrNames);
			m_cbChannel.SelectedIndexChanged += new EventHandler(m_cbChannel_SelectedIndexChanged);

			Label lbl2 = new Label();
			lbl2.Text = MT.LU("DLG_SMTH_S2");
			lbl2.SetBounds(10, 45, 100, 36);
			m_tb = new TrackBar();
			m_tb.Minimum = 0;
			m_tb.Maximum = MAX_SMOOTHING;
			m_tb.SetBounds(115, 45, 150, 45);
			m_tb.ValueChanged += new EventHandler(m_tb_ValueChanged);
			m_lblValue = new Label();
			m_lblValue.SetBounds(270, 50, 40, 20);

			Button btnClose = new Button();
			btnClose.Text = "OK";
			btnClose.DialogResult = DialogResult.OK;
			btnClose.SetBounds(235, 125, 75, 25);
			Controls.AddRange(new Control[] { lbl1, m_cbChannel, lbl2, m_tb, m_lblValue, btnClose });
			AcceptButton = btnClose;
			CancelButton = btnClose;
			if (RTLHelp.RTL)
				RightToLeft = RightToLeft.Yes;

			// The first channel is selected last, after the handlers are attached, so the track
			// bar and value label start with that channel's value; with no names nothing is
			// selected and both handlers return early.
			if (astrNames.Length > 0)
				m_cbChannel.SelectedIndex = 0;
		}

		private void m_cbChannel_SelectedIndexChanged(object sender, EventArgs e)
		{
			int n = m_cbChannel.SelectedIndex;
			if (n < 0)
				return;
			// A stored value outside 0 to 20 is clamped, e.g. 25 shows as 20; the track bar
			// handler then sees 20 differ from 25, stores 20 and raises SmoothChanged.
			m_tb.Value = Math.Max(0, Math.Min(MAX_SMOOTHING, m_anSmoothing[n]));
			// Setting Value to the value it already has raises no ValueChanged, so the label is
			// set here as well.
			m_lblValue.Text = m_tb.Value.ToString();
		}

		private void m_tb_ValueChanged(object sender, EventArgs e)
		{
			int n = m_cbChannel.SelectedIndex;
			m_lblValue.Text = m_tb.Value.ToString();
			// Only a value that differs from the stored one is stored and reported, so loading a
			// channel's own value raises nothing.
			if (n < 0 || m_anSmoothing[n] == m_tb.Value)
				return;
			m_anSmoothing[n] = m_tb.Value;
			if (SmoothChanged != null)
			{
				EventArgsGeneralUse ea = new EventArgsGeneralUse();
				ea.nP0 = n;
				ea.nP1 = m_tb.Value;
				SmoothChanged(this, ea);
			}
		}
	}
}
