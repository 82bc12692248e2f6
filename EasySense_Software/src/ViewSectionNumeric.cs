using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	/// <summary>
	/// Shows the reading as a large number, right-aligned where the widest of the scale end values
	/// would sit.
	/// </summary>
	internal class ViewSectionNumeric : ViewSectionBase
	{
		public ViewSectionNumeric()
		{
			if (RTLHelp.RTL)
				{
				RightToLeftLayout = false;
				}
		}

		protected override void DrawSection (Graphics g, Rectangle rect)
		{
			// Nothing is drawn until both a reading and a scale exist, since the scale values fix
			// the text width.
			if (float.IsNaN(m_fData) || float.IsNaN(m_fMinScale) || float.IsNaN(m_fMaxScale))
				return;
			string strText;
			Rectangle myRect = rect;
			string strFormat;
			if (DS.bShowDecimals)
				strFormat = string.Format("{0}0:f{1:d}{2}", '{', m_nNDP, '}');
			else
				strFormat = string.Format("{0}0:f{1:d}{2}", '{', 0, '}');
			string strWidest;
			string strTemp = string.Format(strFormat, m_fMinScale);
			string strTemp2 = string.Format(strFormat, m_fMaxScale);
			// The longer formatted scale end is the width the number box is sized for, so the
			// digits do not jump as the reading changes.
			if (strTemp.Length > strTemp2.Length)
				strWidest = strTemp;
			else
				strWidest = strTemp2;

			// display top line; max and min available?
			if (m_bShowMinMax)
				{
				SizeF sizeX = g.MeasureString("X", m_fontScaled);		// get character size of scale font
				myRect.X = (int)(myRect.X + (sizeX.Width / 2));
				myRect.Width = (int)(myRect.Width - sizeX.Width );
				myRect.Height = (int)(myRect.Height - sizeX.Width / 2);	// reduce height just slightly

				strText = MT.LU("MM_S10") + " " + string.Format(strFormat, m_fMinData);
				SizeF size = g.MeasureString(strText, m_fontScaled);		// get actual size of this string in this font
				g.DrawString(strText, m_fontScaled, Brushes.Black, (float)myRect.X,  myRect.Bottom - size.Height);		// "Min "2.3"

				strText = MT.LU("MM_S11") + " " + strWidest;
				// Measured with the widest value so the max text's right edge stays fixed however
				// wide the current maximum is.
				size = g.MeasureString(strText, m_fontScaled);		// get actual size of this string in this font
				strText = MT.LU("MM_S11") + " " + string.Format(strFormat, m_fMaxData);
				g.DrawString(strText, m_fontScaled, Brushes.Black, myRect.Right - size.Width, myRect.Bottom - size.Height);		// "Max "2.4"

				myRect.Height = (int)(myRect.Height - size.Height);
				}

			// work out where to put the widest string
			SizeF sizeString = g.MeasureString(strWidest, this.Font);
			float fTimes = Math.Min((float)myRect.Width / sizeString.Width, (float)myRect.Height / sizeString.Height);
			// The number never shrinks below the form's base font size, even if it then overflows
			// the area.
			if (fTimes < 1.0)
				fTimes = 1.0f;
			Font font = new Font(this.Font.Name, this.Font.Size * fTimes, this.Font.Style);

			float fX = myRect.X + (myRect.Width - sizeString.Width * fTimes)/ 2;
			float fY = myRect.Y + (myRect.Height - sizeString.Height * fTimes) / 2;
			
			SolidBrush br = new SolidBrush(this.m_colour);
			strText = string.Format(strFormat, m_fData);
			SizeF size2 = g.MeasureString(strText, font);		// get actual size of this string in this font
			// Offsetting by the width difference right-aligns the reading inside the widest-string
			// box.
			g.DrawString(strText, font, br, fX + (sizeString.Width * fTimes - size2.Width), fY);
			font.Dispose();
			}
		}
	}
