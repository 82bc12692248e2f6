/*
 * Draws a vertical bar gauge: scale labels right-aligned in a left margin sized to the wider of
 * the min and max labels, a three-sided frame with ticks at eighths on both sides, a gradient bar
 * rising from the bottom to the current reading, and optionally two short marks on the right for
 * the recorded minimum and maximum. ReadingToYPixel gives the bar and the marks the same
 * reading-to-row mapping.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	internal class ViewSectionGauge : ViewSectionBase
	{
		public ViewSectionGauge()
		{
			if (RTLHelp.RTL)
				{
				RightToLeftLayout = false;
				}
		}
	
		protected override void DrawSection (Graphics g, Rectangle rect)
		{
			string strLabel;
			Rectangle myRect;

			SizeF sizeString = g.MeasureString("X", m_fontScaled);

			myRect = rect;
			// The bar area is inset by one 'X' height top and bottom so the max and min labels,
			// centred on its edges, still fit inside rect.
			myRect.Y = (int)(rect.Y + sizeString.Height);
			myRect.Height = (int)(rect.Height - sizeString.Height * 2);

			// work out the width of the text so can leave enough space for it
			strLabel = DS.fToS(m_fMinScale, m_nNDP);
			SizeF sizeStringMin = g.MeasureString(strLabel, m_fontScaled);
			strLabel = DS.fToS(m_fMaxScale, m_nNDP);
			SizeF sizeStringMax = g.MeasureString(strLabel, m_fontScaled);

			int nOriginX = (int)(rect.X + sizeString.Width * 0.5 + Math.Max(sizeStringMin.Width, sizeStringMax.Width));

			// write the scales
			if (!float.IsNaN(m_fMinScale) && !float.IsNaN(m_fMaxScale))
				{
				int nYPos;
				strLabel = DS.fToS(m_fMaxScale, m_nNDP);
				SizeF size = g.MeasureString(strLabel, m_fontScaled);
				nYPos = (int)(myRect.Y - sizeStringMax.Height / 2);
				g.DrawString(strLabel, m_fontScaled, Brushes.Black, nOriginX - size.Width, nYPos);
				strLabel = DS.fToS(m_fMinScale, m_nNDP);
				size = g.MeasureString(strLabel, m_fontScaled);
				int nYBot = (int)(myRect.Bottom - sizeStringMin.Height / 2);
				g.DrawString(strLabel, m_fontScaled, Brushes.Black, nOriginX - size.Width, nYBot);
				strLabel = DS.fToS((m_fMaxScale - m_fMinScale) * 2 / 4 + m_fMinScale, m_nNDP);
				size = g.MeasureString(strLabel, m_fontScaled);
				int nYMid = (int)((int)((myRect.Height) * 2.0 / 4.0) + myRect.Top - sizeStringMin.Height / 2);
				// An intermediate label is drawn only when its top clears the y of a label placed
				// above it, so small panels drop labels rather than overlap them; the
				// three-quarter value sits a quarter of the way down and is checked against the
				// max label.
				if (nYMid - size.Height > nYPos)
					{
					g.DrawString(strLabel, m_fontScaled, Brushes.Black, nOriginX - size.Width, nYMid);
					}
				strLabel = DS.fToS((m_fMaxScale - m_fMinScale) * 1 / 4 + m_fMinScale, m_nNDP);
				size = g.MeasureString(strLabel, m_fontScaled);
				int nY1Q = (int)((int)((myRect.Height) * 3.0 / 4.0) + myRect.Top - sizeStringMin.Height / 2);
				if (nY1Q - size.Height > nYMid)
					{
					g.DrawString(strLabel, m_fontScaled, Brushes.Black, nOriginX - size.Width, nY1Q);
					}
				strLabel = DS.fToS((m_fMaxScale - m_fMinScale) * 3 / 4 + m_fMinScale, m_nNDP);
				size = g.MeasureString(strLabel, m_fontScaled);
				int nY3Q = (int)((int)((myRect.Height) * 1.0 / 4.0) + myRect.Top - sizeStringMin.Height / 2);
				if (nY3Q - size.Height > nYPos)
					{
					g.DrawString(strLabel, m_fontScaled, Brushes.Black, nOriginX - size.Width, nY3Q);
					}
				}

			myRect.X = nOriginX + (int)(sizeString.Width * 1.5);
			// With min/max shown, four character widths are left on the right for the marks drawn
			// two to three widths past the bar, instead of one and a half.
			if (m_bShowMinMax)
				myRect.Width = (int)(rect.Width - (myRect.X - rect.X) - sizeString.Width * 4);
			else
				myRect.Width = (int)(rect.Width - (myRect.X - rect.X) - sizeString.Width * 1.5);
			Pen geomPen = new Pen(Color.Black, 3.0f);
			g.DrawLine(geomPen, myRect.X - 2, myRect.Y, myRect.X - 2, myRect.Bottom + 1);
			g.DrawLine(geomPen, myRect.X - 1, myRect.Bottom + 1, myRect.Right + 3, myRect.Bottom + 1);
			g.DrawLine(geomPen, myRect.Right + 1, myRect.Bottom + 1, myRect.Right + 1, myRect.Y);
			geomPen.StartCap = LineCap.Round;
			// Nine ticks, one at each eighth of the height; even ones are a full character width
			// long, odd ones half.
			for (int n = 0; n <= 8; n++)
				{
				int y = myRect.Y + myRect.Height * n / 8 + 1;
				if (n % 2 == 1)
					{
					g.DrawLine(geomPen, (int)(myRect.X - sizeString.Width / 2), y, myRect.X - 1, y);
					g.DrawLine(geomPen, myRect.Right + 1, y, (int)(myRect.Right + sizeString.Width / 2 + 1), y);
					}
				else
					{
					g.DrawLine(geomPen, (int)(myRect.X - sizeString.Width), y, myRect.X - 1, y);
					g.DrawLine(geomPen, myRect.Right + 1, y, (int)(myRect.Right + sizeString.Width + 1), y);
					}
				}
			if (m_bShowMinMax && !float.IsNaN(m_fMinData) && !float.IsNaN(m_fMaxData))
				{
				int y = ReadingToYPixel(m_fMaxData, myRect) + 1;
				g.DrawLine(geomPen, (int)(myRect.Right + 2 * sizeString.Width), y, (int)(myRect.Right + 3 * sizeString.Width), y);
				y = ReadingToYPixel(m_fMinData, myRect) + 1;
				g.DrawLine(geomPen, (int)(myRect.Right + 2 * sizeString.Width), y, (int)(myRect.Right + 3 * sizeString.Width), y);
				}
			geomPen.Dispose();
			if (!float.IsNaN(m_fData))
				{
				int nPos = ReadingToYPixel(m_fData, myRect);
				Rectangle r = new Rectangle(myRect.X, nPos, myRect.Width, myRect.Bottom - nPos);
				// A zero-sized rectangle would make the LinearGradientBrush constructor throw, so
				// nothing is filled then.
				if (r.Height == 0 || r.Width == 0)
					return;
				LinearGradientBrush br = new LinearGradientBrush(r, m_colour, Color.FromArgb(128, m_colour), 90);	// vertical
				g.FillRectangle(br, r);
				}
			}

		/// <summary>
		/// Linear map from the scale range onto the rectangle's height, measured up from its
		/// bottom: with scale 0..100, bottom 300 and height 200, a reading of 25 lands at 300 -
		/// 25*200/100 = 250.
		/// </summary>
		private int ReadingToYPixel(float fReading, Rectangle rect)
			{
			int nPos = (int)(rect.Bottom - ((fReading - m_fMinScale) * rect.Height) / (m_fMaxScale - m_fMinScale));
			return nPos;
			}
		}
	}
