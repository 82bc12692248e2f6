using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	/// <summary>
	/// The strip above the graph with one numeric readout per channel, in the channel's colour.
	/// It shows the channels of DS (Repopulate); an analysis (area, gradient) relabels it with
	/// SetDetails(settings) until SetDetails() puts the channels' own details back.
	/// </summary>
	public class ViewTopDisplay : UserControl
	{
		public struct SectionSetting
		{
			public string m_strTitle;
			public string m_strUnits;
			public int m_nNdp;
			public float m_fScaleMin;
			public float m_fScaleMax;
		}

		private ArrayList m_alSections;
		private SectionSetting[] m_aOverride;

		public ViewTopDisplay()
		{
			m_alSections = new ArrayList();
			m_aOverride = null;
			BackColor = Color.White;
			Height = 80;
		}

		/// <summary>Builds one readout per channel of DS, with the channel's details.</summary>
		public void Repopulate()
		{
			SuspendLayout();
			int nChannels = DS.NumChannels;
			while (m_alSections.Count > nChannels)
			{
				ViewSectionNumeric vs = (ViewSectionNumeric)m_alSections[m_alSections.Count - 1];
				m_alSections.RemoveAt(m_alSections.Count - 1);
				Controls.Remove(vs);
				vs.Dispose();
			}
			while (m_alSections.Count < nChannels)
			{
				ViewSectionNumeric vs = new ViewSectionNumeric();
				// The title bar names the channel and its units; the strip places the readouts.
				vs.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				vs.ControlBox = false;
				m_alSections.Add(vs);
				Controls.Add(vs);
				vs.Show();
			}
			if (m_aOverride != null && m_aOverride.Length != nChannels)
				m_aOverride = null;

			for (int i = 0; i < nChannels; i++)
				SetSectionDetails(i);

			LayoutSections();
			ResumeLayout(true);
			Invalidate(true);
		}

		private void SetSectionDetails(int i)
		{
			ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[i];
			ViewSectionNumeric vs = (ViewSectionNumeric)m_alSections[i];
			vs.nChannel = i;
			vs.DisplayColor = DS.GetChannelColour(i);
			if (m_aOverride == null)
			{
				vs.SetDetails(ci.strName, ci.strUnits, ci.fMin, ci.fMax, ci.nDps, ci.nSensorClass, float.NaN, float.NaN, float.NaN);
			}
			else
			{
				SectionSetting ss = m_aOverride[i];
				vs.SetDetails(ss.m_strTitle, ss.m_strUnits, ss.m_fScaleMin, ss.m_fScaleMax, ss.m_nNdp, ci.nSensorClass, float.NaN, float.NaN, float.NaN);
			}
		}

		private void LayoutSections()
		{
			int n = m_alSections.Count;
			if (n == 0)
				return;
			int w = ClientSize.Width / n;
			for (int i = 0; i < n; i++)
			{
				int nPos = RTLHelp.RTL ? n - 1 - i : i;
				((Control)m_alSections[i]).SetBounds(nPos * w, 0, w, ClientSize.Height);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutSections();
		}

		/// <summary>Shows a reading; NaN blanks the readout.</summary>
		public void SetData(int nChannel, float fValue)
		{
			if (nChannel < 0 || nChannel >= m_alSections.Count)
				return;
			ViewSectionNumeric vs = (ViewSectionNumeric)m_alSections[nChannel];
			vs.SetData(fValue);
			vs.Invalidate();
		}

		/// <summary>Relabels every readout (title, units, decimals, scale) and blanks it.</summary>
		public void SetDetails(SectionSetting[] ass)
		{
			m_aOverride = (SectionSetting[])ass.Clone();
			for (int i = 0; i < m_alSections.Count && i < ass.Length; i++)
				SetSectionDetails(i);
			Invalidate(true);
		}

		/// <summary>Puts back the channels' own details.</summary>
		public void SetDetails()
		{
			m_aOverride = null;
			for (int i = 0; i < m_alSections.Count && i < DS.NumChannels; i++)
				SetSectionDetails(i);
			Invalidate(true);
		}

		public void SetNdp(SectionSetting[] ass)
		{
			for (int i = 0; i < m_alSections.Count && i < ass.Length; i++)
			{
				((ViewSectionNumeric)m_alSections[i]).SetNdp(ass[i].m_nNdp);
				if (m_aOverride != null)
					m_aOverride[i].m_nNdp = ass[i].m_nNdp;
			}
			Invalidate(true);
		}

		public void SetScaleMinMax(SectionSetting[] ass)
		{
			for (int i = 0; i < m_alSections.Count && i < ass.Length; i++)
			{
				((ViewSectionNumeric)m_alSections[i]).SetScaleMinMax(ass[i].m_fScaleMin, ass[i].m_fScaleMax);
				if (m_aOverride != null)
				{
					m_aOverride[i].m_fScaleMin = ass[i].m_fScaleMin;
					m_aOverride[i].m_fScaleMax = ass[i].m_fScaleMax;
				}
			}
			Invalidate(true);
		}
	}
}
