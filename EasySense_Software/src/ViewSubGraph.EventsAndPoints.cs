/*
 * Declares the graph view's event delegates, enums and small point structs, and adds GDI helpers
 * for drawing lines and rectangles. The main routine animates a live trace with XOR raster
 * drawing, where drawing the same polyline twice restores the pixels beneath it. Each call first
 * replays the polylines stored by the previous call to erase them, then computes, draws and stores
 * new ones in m_aptScopePoints and m_aptPreTrigger. Those stored arrays are shared state: the next
 * call is what erases them, so the graph area and pens must match between calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software {
	public partial class ViewSubGraph : UserControl {

		public delegate void SelectionHasChangedEventHandler(object sender, EventArgsGeneralUse e);
		public delegate void ClickOnGraphAreaEventHandler(object sender, EventArgs e);
		public delegate void ShowXAxisDialogueEventHandler(object sender, EventArgs e);
		public delegate void ShowSensorAxisLimitEventHandler(object sender, EventArgs e);
		public delegate void SomethingHappeningEventHandler(object sender, EventArgsGeneralUse e);
		public delegate void ChangeTimeFormatEventHandler(object sender, EventArgs e);

		public enum DrawType {
			Draw,
			Erase
		}
		public enum DrawDestType {
			ToPrinter,
			ToScreen
		}
		private enum AxisDraw {
			Full,
			GridOnly
		}
		private enum AutoScaleType {
			Non,
			MinMax,
			ZeroMax,
			CurrentMinMax,
			CurrentZeroMax
		}

		private class ZoomInfo {
			public TimeSpan tsZoomXLeft = new TimeSpan(0);
			public TimeSpan tsZoomXRight = new TimeSpan(0);
			public int nZoomXLeft = 0;
			public int nZoomXRight = 0;
			public float[] fMinY = null;
			public float[] fMaxY = null;
			public float[] fMinX = null;
			public float[] fMaxX = null;
			public float fXMinScale = 0.0f;
			public float fYMinScale = 0.0f;
			public float fXMaxScale = 1.0f;
			public float fYMaxScale = 1.0f;
		}
		public struct PredictPoint {
			public float fYScale;
			public float fXScale;
			public PredictPoint(float fXScaleParam, float fYScaleParam) {
				this.fXScale = fXScaleParam;
				this.fYScale = fYScaleParam;
			}
		}
		public struct TextPoint {
			public float fYLabelScale;
			public float fXLabelScale;
			public float fYBoxScale;
			public float fXBoxScale;
			public string str;
			public Size sizeText;
			public TextPoint(float fXLabelScaleParam, float fYLabelScaleParam, float fXBoxScaleParam,
				float fYBoxScaleParam, string strParam, Size sizeTextParam) {
				this.fYLabelScale = fYLabelScaleParam;
				this.fXLabelScale = fXLabelScaleParam;
				this.fYBoxScale = fYBoxScaleParam;
				this.fXBoxScale = fXBoxScaleParam;
				this.str = strParam;
				this.sizeText = sizeTextParam;
			}
		}
		private enum SelectionModeType {
			Selection,
			Zooming,
			Predict,
			TextPoint,
			TextBox,
			TextMove,
			BestFitPt1,
			BestFitPt2,
			BestFitMove,
			DifferenceFirstPoint
		}

		public struct RECT {
			public Int32 left;
			public Int32 top;
			public Int32 right;
			public Int32 bottom;
		}

		private void ScopeUnDrawAndDrawXOR_Int(Graphics g) {
			IntPtr hPen;

			IntPtr hDC = g.GetHdc();

			// The right and bottom edges get +1 because a GDI rectangle region excludes them; this
			// lets a line on m_rectGraphArea.Bottom still be drawn.
			IntPtr hRgnAll = Win32.CreateRectRgn(m_rectGraphArea.X, m_rectGraphArea.Y,
				m_rectGraphArea.Right + 1, m_rectGraphArea.Bottom + 1);
			Win32.SelectClipRgn(hDC, hRgnAll);
			// The device context keeps its own copy of the selected clip region, so this handle
			// can be deleted at once.
			Win32.DeleteObject(hRgnAll);

			Win32.SetROP2(hDC, Win32.ROP.XOR);

			Color clrPen = Color.Orange;
			// COLORREF order is 0x00BBGGRR; XOR with 0x00FFFFFF inverts it, so on a white
			// background the XOR result shows the intended colour.
			int iRGB = clrPen.B * 256 * 256 + clrPen.G * 256 + clrPen.R;
			iRGB ^= 0x00FFFFFF;
			IntPtr hPen2 = Win32.CreatePen(0, 1, iRGB);

			IntPtr[] ahPen = new IntPtr[DS.NumChannels];
			for(int i = 0; i < DS.NumChannels; i++) {
				clrPen = DS.GetChannelColour(i);
				iRGB = clrPen.B * 256 * 256 + clrPen.G * 256 + clrPen.R;
				iRGB ^= 0x00FFFFFF;
				int iThickness;
				// At level 0 traces are drawn twice as thick.
				if(LevelOptions.Level == 0) {
					iThickness = 2;
				} else {
					iThickness = 1;
				}
				ahPen[i] = Win32.CreatePen(0, DS.nGraphLineThickness * iThickness, iRGB);
			}
			
			hPen = Win32.SelectObject(hDC, hPen2);

			if(m_aptScopePoints != null) {
				// Redrawing each stored trace with the same pen under XOR erases it; a null entry
				// was never drawn and is skipped.
				for(int i = m_aptScopePoints.GetLength(0) - 1; i >= 0; i--) {
					if(m_aptScopePoints[i] != null) {
						Win32.SelectObject(hDC, ahPen[i]);
						Win32.Polyline(hDC, m_aptScopePoints[i], m_aptScopePoints[i].Length);
					}
				}
				m_aptScopePoints = null;
			}

			if(m_aptPreTrigger != null) {
				Win32.SelectObject(hDC, hPen2);
				Win32.Polyline(hDC, m_aptPreTrigger, m_aptPreTrigger.Length);
				m_aptPreTrigger = null;
			}

			if(m_tsZoomXRight.Ticks != m_tsZoomXLeft.Ticks) {
				m_aptPreTrigger = new System.Drawing.Point[2];
				int nPTX = GetPreTriggerX(m_rectGraphArea);
				m_aptPreTrigger[0] = new System.Drawing.Point(nPTX, m_rectGraphArea.Y);
				m_aptPreTrigger[1] = new System.Drawing.Point(nPTX, m_rectGraphArea.Bottom);
				Win32.SelectObject(hDC, hPen2);
				Win32.Polyline(hDC, m_aptPreTrigger, m_aptPreTrigger.Length);

				m_aptScopePoints = new System.Drawing.Point[DS.NumChannels][];
				for(int n = 0; n < DS.NumChannels; n++) {
					if(m_abVisible[n]) {
						int iSize = ((ChannelInfo)DS.alChannelInfo[n]).nDataSize;
						// A channel with no samples keeps a null entry, which the next erase
						// skips.
						if(iSize == 0) {
							continue;
						}
						m_aptScopePoints[n] = new System.Drawing.Point[iSize];
						float[] fData = ((ChannelInfo)DS.alChannelInfo[n]).fData;
						for(int i = 0; i < iSize; i++) {
							float fY = fData[i];
							// Maps m_fMinY to Bottom and m_fMaxY to the top, e.g. min 0, max 10,
							// height 200, bottom 300, fY 5 gives -100 + 300 = 200.
							int nY = (int)(
								((fY - m_fMinY[n]) * m_rectGraphArea.Height) / (m_fMinY[n] - m_fMaxY[n])
								+ m_rectGraphArea.Bottom);
							// Sample i lies i intervals after the start; the product stays in long
							// ticks.
							long l = DS.tsInterval.Ticks * i;
							// The multiplication happens in long before the division, e.g. bounds
							// 0 to 1000 ticks, width 500, left 50, l 400 gives 200 + 50 = 250.
							int nX = (int)(
								((l - m_tsZoomXLeft.Ticks) * m_rectGraphArea.Width) / (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks)
								+ m_rectGraphArea.Left);
							m_aptScopePoints[n][i] = new System.Drawing.Point(nX, nY);
						}
						Win32.SelectObject(hDC, ahPen[n]);
						Win32.Polyline(hDC, m_aptScopePoints[n], m_aptScopePoints[n].Length);
					}
				}
			}

			// restore old pen
			Win32.SelectObject(hDC, hPen);
			Win32.DeleteObject(hPen2);
			for(int i = 0; i < DS.NumChannels; i++) {
				Win32.DeleteObject(ahPen[i]);
			}

			// Every GetHdc needs this release before the Graphics object can be used again.
			g.ReleaseHdc(hDC);
		}

		private void DrawLine(IntPtr hDC, Point ptStart, Point ptEnd) {
			Point[] apt = new Point[2];
			apt[0] = ptStart;
			apt[1] = ptEnd;
			Win32.Polyline(hDC, apt, apt.Length);
		}

		/// <summary>
		/// Draws the outline as one polyline through the four corners, closing at the top-left.
		/// </summary>
		private void DrawRectangle(IntPtr hDC, Rectangle r) {
			Point[] apt = new Point[6];
			apt[0] = new Point(r.Left, r.Top);
			apt[1] = new Point(r.Right, r.Top);
			apt[2] = new Point(r.Right, r.Bottom);
			apt[3] = new Point(r.Left, r.Bottom);
			apt[4] = new Point(r.Left, r.Top);
			// Repeats the top-left corner, so the final segment has zero length.
			apt[5] = new Point(r.Left, r.Top);
			Win32.Polyline(hDC, apt, apt.Length);
		}
	}
}
