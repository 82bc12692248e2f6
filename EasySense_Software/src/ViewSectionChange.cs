using System;
using System.Windows.Forms;
using System.Drawing;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	/// <summary>
	/// Shows how the reading changes: the change since the previous reading, large, with an arrow
	/// for its direction, and the reading itself below it (with the minimum and maximum when they
	/// are shown).
	/// </summary>
	internal class ViewSectionChange : ViewSectionBase
	{
		private float m_fShown = float.NaN;		// the last reading drawn
		private float m_fPrevious = float.NaN;	// the reading before it

		public ViewSectionChange()
		{
			if (RTLHelp.RTL)
				{
				RightToLeftLayout = false;
				}
		}

		protected override void DrawSection (Graphics g, Rectangle rect)
		{
			if (float.IsNaN(m_fData))
				return;

			// A repaint of the same reading keeps the change it showed.
			if (m_fData != m_fShown)
				{
				m_fPrevious = m_fShown;
				m_fShown = m_fData;
				}

			int nNdp = DS.bShowDecimals ? m_nNDP : 0;
			float fChange = float.IsNaN(m_fPrevious) ? 0.0f : m_fShown - m_fPrevious;
			string strArrow = fChange > 0 ? "\u25B2" : (fChange < 0 ? "\u25BC" : "\u25B6");
			string strChange = (fChange > 0 ? "+" : "") + DS.fToS(fChange, nNdp);

			// the change takes the top two thirds, the reading the rest
			Rectangle rectChange = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height * 2 / 3);
			SizeF size = g.MeasureString(strArrow + " " + strChange, this.Font);
			float fTimes = Math.Min(rectChange.Width / size.Width, rectChange.Height / size.Height);
			if (fTimes < 1.0f)
				fTimes = 1.0f;
			using (Font font = new Font(this.Font.Name, this.Font.Size * fTimes, this.Font.Style))
			using (SolidBrush br = new SolidBrush(m_colour))
				{
				SizeF size2 = g.MeasureString(strArrow + " " + strChange, font);
				g.DrawString(strArrow + " " + strChange, font, br,
					rectChange.X + (rectChange.Width - size2.Width) / 2, rectChange.Y + (rectChange.Height - size2.Height) / 2);
				}

			string strText = DS.fToS(m_fShown, nNdp) + " " + m_strUnits;
			if (m_bShowMinMax && !float.IsNaN(m_fMinData) && !float.IsNaN(m_fMaxData))
				strText += "   " + MT.LU("MM_S10") + " " + DS.fToS(m_fMinData, nNdp) + "   " + MT.LU("MM_S11") + " " + DS.fToS(m_fMaxData, nNdp);
			SizeF size3 = g.MeasureString(strText, m_fontScaled);
			g.DrawString(strText, m_fontScaled, Brushes.Black, rect.X + (rect.Width - size3.Width) / 2, rectChange.Bottom + (rect.Bottom - rectChange.Bottom - size3.Height) / 2);
		}
	}
}
