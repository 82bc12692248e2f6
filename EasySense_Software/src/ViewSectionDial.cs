/*
 * Draws a half-circle meter: the embedded dial picture scaled to fit, five scale labels from
 * minimum to maximum round the arc, a needle for the current reading and, optionally, two lines
 * for the recorded minimum and maximum. Angles run from 0 at the left through π/2 at the top to π
 * at the right; CalcEndPoint turns an angle and radius into a point about m_ptCentre, which
 * DrawSection sets before its first call.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	internal class ViewSectionDial : ViewSectionBase
	{
		Point m_ptCentre;
		/// <summary>
		/// Shared by every dial and loaded once, by the first constructor, from the embedded
		/// resource.
		/// </summary>
		static Image image;

		public ViewSectionDial()
		{
			if (RTLHelp.RTL)
				{
				RightToLeftLayout = false;
				}
			if (image == null)
				image = new Bitmap(this.GetType(), "Embedded_Pics.MetersDial.jpg");
		}

		protected override void DrawSection (Graphics g, Rectangle rect)
		{
			rect.Inflate(-2, -2);
			if (image == null)
				return;
			// Scales the picture by the smaller fit ratio and centres it along the spare axis; a
			// 200×100 image in a 400×100 rect keeps ratio 1 and is placed 100 pixels in from the
			// left.
			float fImageToRectRatio = Math.Min((float)rect.Height / image.Height, (float)rect.Width / image.Width);
			Rectangle r = new Rectangle(0, 0, DS.ToInt(image.Width * fImageToRectRatio), DS.ToInt(image.Height * fImageToRectRatio));
			Rectangle myRect;
			if (rect.Width > r.Width)
				myRect = new Rectangle(rect.X + (rect.Width - r.Width) / 2, rect.Y, r.Width, rect.Height);
			else
				myRect = new Rectangle(rect.X, rect.Y + (rect.Height - r.Height)/ 2, rect.Width, r.Height);

			g.DrawImage(image, myRect, new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
			int nRadius = (myRect.Width / 2) * 405 / 448;	// radius of entire image
			// The pivot sits on the vertical centre line at 405/448 of the drawn height; both
			// radii are fractions of half the drawn width.
			m_ptCentre = new Point(myRect.X + myRect.Width / 2, myRect.Y + myRect.Height * 405 / 448);

			if (float.IsNaN(m_fMinScale) || float.IsNaN(m_fMaxScale))
				return;

			// display min scale
			float fTextDistanceMagicPos = 0.0f;
			// Labels use a shorter radius than the needle and min/max lines, and each is offset
			// from its end point: left-aligned at the minimum, right-aligned at the maximum,
			// centred at the top.
			int nRadiusOriginal = (myRect.Width / 2) * 365 / 448;
			string strLabel;
			strLabel = DS.fToS(m_fMinScale, m_nNDP);
			SizeF sizeString = g.MeasureString(strLabel, m_fontScaled);
			int nXEnd, nYEnd;
			CalcEndPoint(0.0f, nRadiusOriginal, out nXEnd, out nYEnd);
			g.DrawString(strLabel, m_fontScaled, Brushes.Black, nXEnd, nYEnd - sizeString.Height / 2 - DS.ToInt(sizeString.Height * fTextDistanceMagicPos));
			// display max scale
			strLabel = DS.fToS(m_fMaxScale, m_nNDP);
			sizeString = g.MeasureString(strLabel, m_fontScaled);
			CalcEndPoint(3.14159f, nRadiusOriginal, out nXEnd, out nYEnd);
			g.DrawString(strLabel, m_fontScaled, Brushes.Black, nXEnd - sizeString.Width, nYEnd - sizeString.Height / 2 - DS.ToInt(sizeString.Height * fTextDistanceMagicPos));
			// display middle scale
			strLabel = DS.fToS((m_fMaxScale + m_fMinScale) / 2, m_nNDP);
			sizeString = g.MeasureString(strLabel, m_fontScaled);
			CalcEndPoint(1.5707f, nRadiusOriginal, out nXEnd, out nYEnd);
			g.DrawString(strLabel, m_fontScaled, Brushes.Black, nXEnd - sizeString.Width / 2, nYEnd );
			// display first quarter scale
			strLabel = DS.fToS((m_fMaxScale - m_fMinScale) * 1 / 4 + m_fMinScale, m_nNDP);
			sizeString = g.MeasureString(strLabel, m_fontScaled);
			CalcEndPoint(0.7853981f, nRadiusOriginal, out nXEnd, out nYEnd);
			g.DrawString(strLabel, m_fontScaled, Brushes.Black, nXEnd, nYEnd);
			// display third quarter scale
			strLabel = DS.fToS((m_fMaxScale - m_fMinScale) * 3 / 4 + m_fMinScale, m_nNDP);
			sizeString = g.MeasureString(strLabel, m_fontScaled);
			CalcEndPoint((float)Math.PI * 0.75f, nRadiusOriginal, out nXEnd, out nYEnd);
			g.DrawString(strLabel, m_fontScaled, Brushes.Black, nXEnd - sizeString.Width, nYEnd);

			// now do the needle
			if (float.IsNaN(m_fData))
				return;
			// Maps the reading linearly onto 0..π: with a scale of 0..100 a reading of 50 gives
			// π/2 and points the needle straight up.
			float fScaled = (m_fData - m_fMinScale) / (m_fMaxScale - m_fMinScale) * (float)Math.PI;
			CalcEndPoint(fScaled, nRadius, out nXEnd, out nYEnd);
			// The needle is a seven-point outline: a shaft nWidth wide from the pivot to 5/6 of
			// the radius, shoulders twice that wide there, and the tip at full radius. (nShrunkX,
			// nShrunkY) is nWidth along the direction perpendicular to the needle.
			int nWidth = rect.Width / 40;
			int nShrunkX = DS.ToInt ((float)(nWidth * Math.Sin(fScaled)));
			int nShrunkY = DS.ToInt ((float)(nWidth * Math.Cos(fScaled)));
			int nShortX = m_ptCentre.X + (nXEnd - m_ptCentre.X) * 5 / 6;
			int nShortY = m_ptCentre.Y + (nYEnd - m_ptCentre.Y) * 5 / 6;
			Point[] pts = new Point[7];
			pts[0] = new Point(m_ptCentre.X - nShrunkX / 2, m_ptCentre.Y + nShrunkY / 2);
			pts[1] = new Point(nShortX - nShrunkX / 2, nShortY + nShrunkY / 2);
			pts[2] = new Point(nShortX - nShrunkX, nShortY + nShrunkY);
			pts[3] = new Point(nXEnd, nYEnd);
			pts[4] = new Point(nShortX + nShrunkX, nShortY - nShrunkY);
			pts[5] = new Point(nShortX + nShrunkX / 2, nShortY - nShrunkY / 2);
			pts[6] = new Point(m_ptCentre.X + nShrunkX / 2, m_ptCentre.Y - nShrunkY / 2);
			g.FillPolygon (new SolidBrush(m_colour), pts);
			Pen myPen = new Pen(Color.Black);
			myPen.LineJoin = LineJoin.Round;
			myPen.Width = DS.ToInt(nWidth / 10.0f);
			g.DrawPolygon(myPen, pts);
			myPen.Dispose();
		
			if (m_bShowMinMax)
				{
				if (float.IsNaN(m_fMinData) || float.IsNaN(m_fMaxData))
					return;
				// now do the max and min ticks
				Pen pen = new Pen(Color.Black, 3.0f);
				fScaled = (m_fMinData - m_fMinScale) / (m_fMaxScale - m_fMinScale) * (float)Math.PI;
				CalcEndPoint(fScaled, nRadius, out nXEnd, out nYEnd);
				g.DrawLine(pen, m_ptCentre.X, m_ptCentre.Y, nXEnd, nYEnd);
				fScaled = (m_fMaxData - m_fMinScale) / (m_fMaxScale - m_fMinScale) * (float)Math.PI;
				CalcEndPoint(fScaled, nRadius, out nXEnd, out nYEnd);
				g.DrawLine(pen, m_ptCentre.X, m_ptCentre.Y, nXEnd, nYEnd);
				}
			}

		private void CalcEndPoint(float fAngle, int nRadius, out int nXEnd, out int nYEnd)
			{
			// Subtracting both lengths puts angle 0 left of the centre and π/2 above it, since
			// screen y grows downward.
			int nXLen = (int)(nRadius * Math.Cos(fAngle));
			int nYLen = (int)(nRadius * Math.Sin(fAngle));
			nXEnd = m_ptCentre.X - nXLen;
			nYEnd = m_ptCentre.Y - nYLen;
			}

		}
	}
