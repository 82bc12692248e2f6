/*
 * Draws a sub-graph in two modes: as bars against reading number, and as lines or stems against
 * elapsed time. It also draws their x-axis labels, selection highlights, difference markers and
 * gradient slope, and converts a dragged rectangle into a zoom. Every method maps data to pixels
 * the same way. A channel's y runs from m_fMinY at the bottom of the rectangle to m_fMaxY at its
 * top. x maps either a reading index in m_nZoomXLeft..m_nZoomXRight or a tick count in
 * m_tsZoomXLeft..m_tsZoomXRight across the width. Full redraws paint every stored reading, while
 * the AddNewPoint methods paint only the newest reading of channels flagged bUpdating. Screen
 * highlights draw through a raw device context in an inverted system colour; other destinations
 * use GDI+ under a temporary clip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
	public partial class ViewSubGraph : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Each visible reading gets a slot of rect.Width/(visible count) pixels, split into
		/// NumChannels+1 columns so the channels' bars sit side by side with spare room. Example:
		/// width 600 and zoom 0..9 give 60 px slots; with 3 channels each bar is 15 px. The width
		/// is floored at 1 px so bars stay visible when integer division yields 0.
		/// </summary>
		private void Reading_DrawBar(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
		{
			int nTotalWidth = rect.Width / (m_nZoomXRight - m_nZoomXLeft + 1);
			int nWidthEach = nTotalWidth / (DS.NumChannels + 1);
			if (nWidthEach == 0)
			{
				nWidthEach = 1;
			}

			for (int nChan = 0; nChan < DS.NumChannels; nChan++)
			{
				if (m_abVisible[nChan] == true)
				{
					// Every stored reading is drawn, not just the zoomed ones; readings outside
					// the window get x positions outside rect.
					int nSize = ((ChannelInfo)DS.alChannelInfo[nChan]).nDataSize;
					SolidBrush brushFill = new SolidBrush(DS.GetChannelColour(nChan));
					for (int nIndex = 0; nIndex < nSize; nIndex++)
					{
						Reading_Bar_CommonDraw(g, nIndex, nChan, rect, brushFill, nWidthEach);
					}
				}
			}
		}

		/// <summary>
		/// Uses the same bar-width arithmetic as Reading_DrawBar, so the newly added bar lines up
		/// with bars from a full redraw.
		/// </summary>
		private void Reading_AddNewPoint_Bar(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
		{
			int nTotalWidth = rect.Width / (m_nZoomXRight - m_nZoomXLeft + 1);
			int nWidthEach = nTotalWidth / (DS.NumChannels + 1);
			if (nWidthEach == 0)
			{
				nWidthEach = 1;
			}
			
			for (int nChan = 0; nChan < DS.NumChannels; nChan++)
			{
				if (m_abVisible[nChan] == true)
				{
					ChannelInfo chanInfo = (ChannelInfo)DS.alChannelInfo[nChan];
					if (chanInfo.bUpdating == true)
					{
						// Only the newest reading is drawn, which assumes the updating channel
						// holds at least one reading.
						int nIndex = chanInfo.nDataSize - 1;
						SolidBrush brushFill = new SolidBrush(DS.GetChannelColour(nChan));
						Reading_Bar_CommonDraw(g, nIndex, nChan, rect, brushFill, nWidthEach);
					}
				}
			}
		}

		/// <summary>
		/// Paints one bar for reading nIndex of channel nChan. A NaN reading returns without
		/// drawing and leaves a gap in the graph.
		/// </summary>
		private void Reading_Bar_CommonDraw(System.Drawing.Graphics g, int nIndex, int nChan, System.Drawing.Rectangle rect,
											System.Drawing.SolidBrush brushFill, int nWidthEach)
		{
			float fData = DS.GetChannelData(nChan, nIndex);
			if (float.IsNaN(fData))
			{
				return;
			}
			// The denominator min-max is negative, so larger values move up. Example: min 0, max
			// 10, height 100, bottom 200: a value of 7.5 gives 7.5*100/(-10)+200 = 125.
			int y = (int)((fData - m_fMinY[nChan]) * rect.Height / (m_fMinY[nChan] - m_fMaxY[nChan]) + rect.Bottom);
			// The pixel row of value 0, where every bar starts; with a range of 0..10 it is
			// rect.Bottom, and if 0 lies outside the range the bar starts off the plot.
			int yBase= (int)((0.0 - m_fMinY[nChan]) * rect.Height / (m_fMinY[nChan] - m_fMaxY[nChan]) + rect.Bottom); 
			// Slot left edge plus half a column, plus one column per channel index. Example: 15 px
			// columns put channel 1 at slot left + 22 px after truncation.
			int x = (int)(((nIndex - m_nZoomXLeft) * rect.Width / (m_nZoomXRight - m_nZoomXLeft + 1)) + rect.Left
										     + nWidthEach * (0.5 + nChan));
			int nUpperBound, nHeight;
			// FillRectangle needs a positive height, so the top edge is whichever of value row and
			// zero row is higher. The +1 gives a zero reading a 1 px bar; in the example above the
			// bar spans 125 to 200, 76 px.
			if (y <= yBase)
			{
				nUpperBound = y;
				nHeight = yBase - y + 1;
			}
			else
			{
				nUpperBound = yBase;
				nHeight = y - yBase + 1;
			}

			g.FillRectangle(brushFill, x, nUpperBound, nWidthEach, nHeight);
		}

		/// <summary>
		/// Labels reading numbers under the axis at row nY. nNumText is the label step, aiming at
		/// about 20 candidates across the window and never below 1. Example: zoom 0..99 gives
		/// round(4.95) = 5, so candidates fall at 0, 5, 10 and so on.
		/// </summary>
		private void Reading_DrawXAxisBar(System.Drawing.Graphics g, System.Drawing.Rectangle rect, int nY)
		{
			int nNumText = (int)System.Math.Round((m_nZoomXRight-m_nZoomXLeft) / 20.0);
			if (nNumText == 0)
			{
				nNumText = 1;
			}
			string sDataPoint;
			int nWidthText;
			int nTotalWidth = (rect.Width / (m_nZoomXRight - m_nZoomXLeft + 1));
			int nPossibleGrid = m_nZoomXLeft;
			bool bDrawText = false;
			int nIndex;
			for (nIndex = m_nZoomXLeft; nIndex <= m_nZoomXRight; nIndex++)
			{
				int nX = (nIndex - m_nZoomXLeft) * rect.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + rect.Left;
				if (nIndex == nPossibleGrid)
				{
					// Fine draws a grid line at every candidate. Coarse draws one only where a
					// label is drawn. Any other grid setting draws none.
					if (DS.nGraphGrid == DS.GraphGridType.Fine)
					{
						g.DrawLine(System.Drawing.Pens.LightGray, nX, rect.Top, nX, rect.Bottom);
					}
					else if (DS.nGraphGrid == DS.GraphGridType.Coarse)
					{
						if (bDrawText == false)
						{
							g.DrawLine(System.Drawing.Pens.LightGray, nX, rect.Top, nX, rect.Bottom);
						}
					}
					nPossibleGrid += nNumText;

					// bDrawText alternates per candidate, so labels appear on every other
					// candidate: every 10 readings in the 0..99 example.
					if (bDrawText == false)
					{
						// Indices are 0-based but labels are 1-based.
						sDataPoint = (nIndex + 1).ToString();
						nWidthText = (int)g.MeasureString(sDataPoint, m_Font).Width;
						// Centres the text in its slot: slot left + half the slot width - half the
						// text width.
						g.DrawString(sDataPoint, m_Font, Brushes.Black,
							(float)(nX + nTotalWidth / 2 - nWidthText / 2), nY + 5);
					}

					bDrawText = !bDrawText;
				
				}

				// Each visible reading gets a 5 px tick below the axis at its slot's left edge.
				g.DrawLine(Pens.Black, nX, nY, nX, nY + 5);
			}
			
			// After the loop nIndex is m_nZoomXRight+1, so this is (count)*Width/(count) + Left,
			// which is exactly rect.Right. The closing grid line uses the alternation state the
			// next candidate would have had.
			int nX2 = (nIndex - m_nZoomXLeft) * rect.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + rect.Left; //for last line
			if (DS.nGraphGrid == DS.GraphGridType.Fine)
			{
				g.DrawLine(System.Drawing.Pens.LightGray, nX2, rect.Top, nX2, rect.Bottom);
			}
			else if (DS.nGraphGrid == DS.GraphGridType.Coarse)
			{
				if (bDrawText == false)
				{
					g.DrawLine(System.Drawing.Pens.LightGray, nX2, rect.Top, nX2, rect.Bottom);
				}
			}
		}

		/// <summary>
		/// Shades one span for each run of consecutive selected readings inside the zoom window. It
		/// returns when the view is not initialised, when the selection copy's length no longer
		/// matches DS.abSelections, or when there are no readings.
		/// </summary>
		private void Reading_DrawHighlights_Bar(System.Drawing.Graphics g, System.Drawing.Rectangle rectGraphArea, 
												DrawDestType drawDest)
		{
			if ((m_bIntialised == false) || (m_abSelCopy.Length != DS.abSelections.Length))
			{
				return;
			}

			if (m_abSelCopy.Length==0)	return;

			int nTotalWidth = rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1);
			nTotalWidth++;

			IntPtr hdc = IntPtr.Zero;
			IntPtr hBrush = IntPtr.Zero;
			IntPtr hObject = IntPtr.Zero;
			int nColour;
			// For the screen, a GDI brush is made from a system colour with its 24 RGB bits
			// inverted by the XOR. It is selected into the raw device context, and the previous
			// object is kept in hObject for restoring. The Graphics object itself should not be
			// drawn on until ReleaseHdc.
			if (drawDest == DrawDestType.ToScreen)
			{
				hdc = g.GetHdc();
				nColour = (int)Win32.GetSysColor(13);
				nColour ^= 0x00ffffff;
				hBrush = Win32.CreateSolidBrush(nColour);
				hObject = Win32.SelectObject(hdc, hBrush);
			}

			// Starting at the area's left edge lets a selection already on at m_nZoomXLeft begin
			// flush left.
			int nStart = rectGraphArea.X;
			int nEnd;
			// Indexes the selection by m_nZoomXLeft, so the zoom window must lie within the
			// selection array.
			bool bSelected = m_abSelCopy[m_nZoomXLeft];
			for (int i=m_nZoomXLeft+1; i<=m_nZoomXRight; i++)
			{
				// A change to unselected ends the span at the left edge of the first unselected
				// slot; a change to selected starts a new span. Example: window 0..9 with readings
				// 3..5 selected gives a span from the x of slot 3 to the x of slot 6.
				if (m_abSelCopy[i] != bSelected)
				{
					int nX = (i - m_nZoomXLeft) * rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + rectGraphArea.Left;
					if (m_abSelCopy[i] == false)
					{
						nEnd = nX;
						DrawCommonHighlight(g, hdc, rectGraphArea, nStart, nEnd, drawDest, false);
					}
					else
					{
						nStart = nX;
					}
					bSelected = m_abSelCopy[i];
				}
			}
			// A run still open at the right end of the window extends to the area's right edge.
			if (bSelected == true)
			{
				nEnd = rectGraphArea.Right;
				DrawCommonHighlight(g, hdc, rectGraphArea, nStart, nEnd, drawDest, false);
			}

			// The original object is put back before the brush is deleted, because a brush still
			// selected into a device context should not be deleted.
			if (drawDest == DrawDestType.ToScreen)
			{
				Win32.SelectObject(hdc, hObject);
				Win32.DeleteObject(hBrush);
				g.ReleaseHdc(hdc);
			}
		}

		/// <summary>
		/// In difference mode, marks the reference reading's slot with black tabs 6 px high at the
		/// top and bottom of the area, one pixel wider than the slot.
		/// </summary>
		private void Reading_DrawDifferenceHighlight_Bar(System.Drawing.Graphics g, System.Drawing.Rectangle rectGraphArea)
		{
			if (DS.nAnalysisMode == DS.AnalysisModeType.Difference)
			{
				int nTotalWidth = rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1);
				nTotalWidth++;
				int nX = (DS.nDifferenceIndex - m_nZoomXLeft) * rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + rectGraphArea.Left;
				g.FillRectangle(Brushes.Black, nX, rectGraphArea.Top, nTotalWidth, 6);
				g.FillRectangle(Brushes.Black, nX, rectGraphArea.Bottom-5, nTotalWidth, 6);
			}
		}

		/// <summary>
		/// Turns drag points into a new zoom window. x is inverted through the slot mapping.
		/// Example: area left 50, width 600, window 0..9: p1.X=170 gives 120*10/600 = 2.0, and
		/// p2.X=350 gives 5.0, so the window becomes 2..5. Nothing is written until every check
		/// passes, so a rejected zoom leaves all state unchanged.
		/// </summary>
		private bool Reading_ZoomInBar(System.Drawing.Point p1, System.Drawing.Point p2)
		{
			float fTempZoomXLeft = (((float)p1.X - m_rectGraphArea.Left) * (m_nZoomXRight - m_nZoomXLeft + 1)) / m_rectGraphArea.Width + m_nZoomXLeft;
			float fTempZoomXRight = (((float)p2.X - m_rectGraphArea.Left) * (m_nZoomXRight - m_nZoomXLeft + 1)) / m_rectGraphArea.Width + m_nZoomXLeft;

			int nTempZoomXLeft = (int)(fTempZoomXLeft + 0.0);
			int nTempZoomXRight = (int)(fTempZoomXRight + 0.0);

			// Both points fall in the same reading, so there is no window to zoom to.
			if (nTempZoomXLeft == nTempZoomXRight)
			{
				return false;
			}

			// Height fractions measured from the bottom: p2 sets the new minimum and p1 the new
			// maximum. Example: bottom 400, height 300: p2.Y=400 gives 0 and p1.Y=100 gives 1,
			// which keeps the old range.
			float fTempYScale2 = (float) (m_rectGraphArea.Bottom - p2.Y) / (float)m_rectGraphArea.Height;
			float fTempYScale1 = (float) (m_rectGraphArea.Bottom - p1.Y) / (float)m_rectGraphArea.Height;

			float[] fTempMinY = new float[m_fMinY.Length];
			float[] fTempMaxY = new float[m_fMaxY.Length];
			for (int nChan = 0; nChan < m_fMinY.Length; nChan++)
			{
				fTempMinY[nChan] = (m_fMaxY[nChan] - m_fMinY[nChan]) * fTempYScale2 + m_fMinY[nChan];
				fTempMaxY[nChan] = (m_fMaxY[nChan] - m_fMinY[nChan]) * fTempYScale1 + m_fMinY[nChan];
				// A channel range narrower than 0.0001 would make the later division by (min-max)
				// blow up, so the whole zoom is refused.
				if (Math.Abs(fTempMaxY[nChan] - fTempMinY[nChan])<0.0001)
				{
					return false;
				}
			}

			m_nZoomXLeft = (int)(fTempZoomXLeft + 0.0);
			m_nZoomXRight = (int)(fTempZoomXRight + 0.0);
			// Records the window as a fraction of DS.nMaxDisplayReading.
			m_fXMinScale = (float)(m_nZoomXLeft) / (float)DS.nMaxDisplayReading;
			m_fXMaxScale = (float)(m_nZoomXRight) / (float)DS.nMaxDisplayReading;
			for (int nChan = 0; nChan < m_fMinY.Length; nChan++)
			{
				m_fMinY[nChan] = fTempMinY[nChan];
				m_fMaxY[nChan] = fTempMaxY[nChan];
			}

			// The overall Y scale fractions are cropped by the same bottom-based fractions as each
			// channel's range.
			float fTempYScale = (m_fYMaxScale - m_fYMinScale) * fTempYScale2 + m_fYMinScale;
			float fTempYScale2a = (m_fYMaxScale - m_fYMinScale) * fTempYScale1 + m_fYMinScale;
			m_fYMinScale = fTempYScale;
			m_fYMaxScale = fTempYScale2a;
			
			return true;
		}

		/// <summary>
		/// Maps a pixel to a reading index with the same inverse mapping as Reading_ZoomInBar. The
		/// result is not clamped to the window or to the data, so callers must range-check it.
		/// </summary>
		private int Reading_Bar_GetIndex(System.Drawing.Point pt)
		{
			float fTempX = (((float)pt.X - m_rectGraphArea.Left) * (m_nZoomXRight - m_nZoomXLeft + 1))
				/ m_rectGraphArea.Width + m_nZoomXLeft;

			int nTempX = (int)(fTempX + 0.0);
			return nTempX;
		}

		private void Time_DrawLine(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
		{
			// A zero-width time window would divide by zero in the x mapping.
			if (m_tsZoomXRight.Ticks == m_tsZoomXLeft.Ticks)	return;
			for (int nChan = 0; nChan < DS.NumChannels; nChan++)
				if (m_abVisible[nChan] == true)
				{
					ChannelInfo chanInfo = (ChannelInfo)DS.alChannelInfo[nChan];
					int nTotalSize = chanInfo.nDataSize;
					// abValid records which readings are not NaN; pts holds the pixel of every
					// reading, with unused entries for invalid ones.
					bool[] abValid = new bool[nTotalSize];
					System.Drawing.Point[] pts = new System.Drawing.Point[nTotalSize];
					for (int nIndex = 0; nIndex < nTotalSize; nIndex++)
					{
						float fData = chanInfo.fData[nIndex];
						if (float.IsNaN(fData))
						{
							abValid[nIndex] = false;
							continue;
						}
						abValid[nIndex] = true;
						
						int y = (int) ((fData - m_fMinY[nChan]) * rect.Height / (m_fMinY[nChan] - m_fMaxY[nChan])
									+ rect.Bottom);
						long lTotalDiscard;
						// In continuous mode a reading's time is its index times tsInterval;
						// otherwise it comes from its own timestamp. Example: a 0.1 s interval
						// (1,000,000 ticks) puts index 25 at 2.5 s; in a 0..5 s window over 500
						// px, x = left + 250.
						if (DS.nDataMode == DS.DataModeType.Continuous)
						{
							lTotalDiscard = DS.tsInterval.Ticks * nIndex;
						}
						else
						{
							lTotalDiscard = DS.atsTimeStamps[nIndex].Ticks;
						}
						int x = (int)((lTotalDiscard - m_tsZoomXLeft.Ticks) * rect.Width 
									/ (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks)
									+ rect.Left);
						pts[nIndex] = new System.Drawing.Point(x, y);
					}
					int nPenWidth;
					// The Basic level doubles every pen width.
					if (LevelOptions.Level == (int)Level.Basic)
					{
						nPenWidth = 2;
					}
					else
					{
						nPenWidth = 1;
					}
					// In bar style each valid reading gets a vertical stem from the zero row to
					// its value.
					if (DS.nGraphLine == DS.GraphLineType.Bar)
					{
						using (Pen penLine = new Pen(DS.GetChannelColour(nChan), DS.nGraphLineThickness * nPenWidth)) 
						{
							for (int nIndex = 0; nIndex < nTotalSize; nIndex++)
							{
								if (abValid[nIndex] == true)
								{
									int yZero = (int) ((0.0 - m_fMinY[nChan]) * rect.Height / (m_fMinY[nChan] - m_fMaxY[nChan])
										+ rect.Bottom);
									g.DrawLine(penLine, pts[nIndex].X, yZero, pts[nIndex].X, pts[nIndex].Y);
								}
							}
						}
					}
					else
					{
						using (Pen penLine = new Pen(DS.GetChannelColour(nChan), DS.nGraphLineThickness * nPenWidth))
						{
							// Line style splits the readings into runs of consecutive valid
							// points. Each run of at least two points is drawn as one polyline, so
							// NaN readings break the line.
							int nIndex = 0;
							while (nIndex < abValid.Length)
							{
								while (nIndex < abValid.Length && abValid[nIndex] == false)
								{
									nIndex++;
								}
								// Stops once fewer than two readings remain, because a single
								// point cannot form a segment. Example: validity T T F T draws
								// 0..1, then index 3 is the last reading and the loop ends.
								if (nIndex >= pts.Length-1)
								{
									break;
								}
								int nStart = nIndex;
								nIndex++;
								// Moves nIndex to the first invalid reading after the run, or to
								// the end.
								for (; nIndex < abValid.Length && abValid[nIndex] == true; nIndex++);
								if (nIndex - nStart > 1)
								{
									System.Drawing.Point[] tempPts = new System.Drawing.Point[nIndex - nStart];
									for (int i = 0; i < tempPts.Length; i++)
									{
										tempPts[i] = pts[i + nStart];
									}
									g.DrawLines(penLine, tempPts);
								}
							}
						}
						// Crosses mark every valid point using the bare level width, not
						// multiplied by line thickness, so isolated points are still visible.
						using (Pen penLine = new Pen(DS.GetChannelColour(nChan), nPenWidth))
						{
							for (int nIndex = 0; nIndex < nTotalSize; nIndex++)
							{
								if (abValid[nIndex] == true)
								{
									DrawCross(g, penLine, pts[nIndex].X, pts[nIndex].Y);
								}
							}
						}
					}
				}
		}

		/// <summary>
		/// Incremental draw: for each visible channel flagged bUpdating, draws only its newest
		/// reading. It uses the field _Channel as the loop counter.
		/// </summary>
		private void Time_AddNewPoint_Line(System.Drawing.Graphics g, System.Drawing.Rectangle rect)
		{
			for (_Channel = 0; _Channel < DS.NumChannels; _Channel++)
			{
				if (m_abVisible[_Channel] == true)
				{
					ChannelInfo chanInfo = (ChannelInfo)DS.alChannelInfo[_Channel];
					if (chanInfo.bUpdating == true)
					{
						int nIndex = chanInfo.nDataSize - 1;
						int nPenWidth;
						if (LevelOptions.Level == (int)Level.Basic)
						{
							nPenWidth = 2;
						}
						else
						{
							nPenWidth = 1;
						}
						System.Drawing.Pen penLine = new System.Drawing.Pen(DS.GetChannelColour(_Channel),
							DS.nGraphLineThickness * nPenWidth);
						System.Drawing.Pen penCross = new System.Drawing.Pen(DS.GetChannelColour(_Channel), nPenWidth);
						Time_Line_CommonDraw(g, nIndex, _Channel, rect, penLine, penCross);
						
					}
				}
			}
		}

		/// <summary>
		/// Draws one reading. In line style it draws a cross and, if the channel already holds a
		/// last point, joins the two with a segment. This point is then stored so the next call
		/// continues from it. A NaN reading returns before the stored point changes, so the next
		/// valid reading is joined to the last valid one.
		/// </summary>
		private void Time_Line_CommonDraw(System.Drawing.Graphics g, int nIndex, int nChan, System.Drawing.Rectangle rect,
											System.Drawing.Pen penLine, System.Drawing.Pen penCross)
		{
			float fData = DS.GetChannelData(nChan, nIndex);
			if (float.IsNaN(fData))
			{
				return;
			}
			int y = (int) ((fData - m_fMinY[nChan]) * rect.Height / (m_fMinY[nChan] - m_fMaxY[nChan]) + rect.Bottom);
			long lTotalDiscard;
			if (DS.nDataMode == DS.DataModeType.Continuous)
			{
				lTotalDiscard = DS.tsInterval.Ticks * nIndex;
			}
			else
			{
				lTotalDiscard = DS.atsTimeStamps[nIndex].Ticks;
			}
			// A zero-width time window returns before dividing, leaving the stored last point as
			// it was.
			if (m_tsZoomXRight.Ticks == m_tsZoomXLeft.Ticks)
			{
				return;
			}
			int x = (int)((lTotalDiscard - m_tsZoomXLeft.Ticks) * rect.Width 
						/ (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks)
						+ rect.Left);

			if ((int)DS.nGraphLine == (int)DS.GraphLineType.Line)
			{
				DrawCross(g, penCross, x, y);
				if (m_abHoldingLast[nChan] == true)
				{
					// A thickness of 0 draws crosses only.
					if (DS.nGraphLineThickness > 0)
					{
						g.DrawLine(penLine, m_anLastX[nChan], m_anLastY[nChan], x, y);
					}
				}
				m_anLastX[nChan] = x;
				m_anLastY[nChan] = y;
				m_abHoldingLast[nChan] = true;
			}
			else
			{
				// Any style other than Line draws a stem from the zero row, as in Time_DrawLine's
				// bar style.
				int y2 = (int) ((0.0 - m_fMinY[nChan]) * rect.Height / (m_fMinY[nChan] - m_fMaxY[nChan]) + rect.Bottom);
				g.DrawLine(penLine, x, y2, x, y);
			}
		}

		/// <summary>
		/// Divides the time axis into equal divisions and labels every nParts-th one. None and
		/// Coarse use 8 divisions labelled at 0, 2, 4, 6, 8; Fine uses 20 labelled every 5. Both
		/// give 5 labels.
		/// </summary>
		private void Time_DrawXAxisLine(System.Drawing.Graphics g, System.Drawing.Rectangle rect, int nY)
		{
			string[] asTimeStamps;
			int[] anTimeStampDecimalPoint;
			int nDivisions = 0;
			int nParts = 0;
			switch (DS.nGraphGrid)
			{
				case DS.GraphGridType.None:
				case DS.GraphGridType.Coarse:
					nDivisions = 8;
					nParts = 2;
					break;
				case DS.GraphGridType.Fine:
					nDivisions = 20;
					nParts = 5;
					break;
			}
			asTimeStamps = new string[nDivisions + 1];
			anTimeStampDecimalPoint = new int[nDivisions + 1];

			for (int i = 0; i <= nDivisions; i++)
			{
				if (i % nParts == 0)
				{
					// Each labelled time is interpolated linearly across the zoom window.
					System.TimeSpan ts = new System.TimeSpan ((m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) * i / nDivisions + m_tsZoomXLeft.Ticks);
					asTimeStamps[i] = DS.TimeString(ts);
				}
			}
			// The decimal separator is searched for with the current culture's symbol.
			string sDecimalSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			char [] acNonZero = new char [] {'1', '2', '3', '4', '5', '6', '7', '8', '9'};

			int nNumDecimals = 0;
			bool bAllDecimal = true;

			// Finds the number of decimals shared by all labels: for each label, the digits up to
			// its last non-zero fraction digit, at least 1. If any label has no separator, or ends
			// in one, labels are left as produced. Example: "1.500", "2.250", "3.000" need 1, 2
			// and 1 decimals, so all are cut to 2: "1.50", "2.25", "3.00".
			for (int i = 0; i <= nDivisions; i++)
			{
				if (i % nParts == 0)
				{
					int nTempFraction;
					int nTempDecimalIndex = asTimeStamps[i].LastIndexOf(sDecimalSeparator);
					if (nTempDecimalIndex == -1 || nTempDecimalIndex == (asTimeStamps[i].Length - 1))
					{
						bAllDecimal = false;
						break;
					}
					else
					{
						anTimeStampDecimalPoint[i] = nTempDecimalIndex;
						int nTempNonZeroIndex = asTimeStamps[i].LastIndexOfAny(acNonZero);
						// A last non-zero digit at or before the separator means the fraction is
						// all zeros, so one decimal is kept.
						if (nTempNonZeroIndex == -1 || nTempNonZeroIndex <= nTempDecimalIndex)
						{
							nTempFraction = 1;
						}
						else
						{
							nTempFraction = nTempNonZeroIndex - nTempDecimalIndex;
						}
						nNumDecimals = Math.Max(nNumDecimals, nTempFraction);
					}
				}
			}
			if (bAllDecimal)
			{
				for (int i = 0; i <= nDivisions; i++)
				{
					if (i % nParts == 0)
					{
						// The first label is shown as "0" when it parses as zero or less. A parse
						// failure is swallowed and the label is trimmed like the others.
						if (i == 0)
						{
							try
							{
								double fTemp = Convert.ToDouble(asTimeStamps[i]);
								if (fTemp <= 0)
								{
									asTimeStamps[i] = "0";
									continue;
								}
							}
							catch{}
						}

						int nFractionIndex = anTimeStampDecimalPoint[i] + nNumDecimals;
						// The label keeps its characters up to the separator plus nNumDecimals
						// digits.
						asTimeStamps[i] = asTimeStamps[i].Substring(0, nFractionIndex + 1);
					}
				}
			}
			for (int i = 0; i <= nDivisions; i++)
			{
				// Every division gets an x and, when a grid is on, a grid line; only labelled
				// divisions get text and a tick.
				int x = rect.Left + rect.Width * i / nDivisions;
				if ((int)DS.nGraphGrid > (int)DS.GraphGridType.None)
				{
					g.DrawLine(Pens.LightGray, x, rect.Top, x, rect.Bottom);
				}
				if (i % nParts == 0)
				{
					SizeF sizeText = g.MeasureString(asTimeStamps[i], m_Font);
					// The first label is shifted 5 px right of where the others are centred on
					// their division.
					if (i == 0)
					{
						g.DrawString(asTimeStamps[i], m_Font, Brushes.Black,
							(x - sizeText.Width / 2+5), nY + 5);						
					}
					else 
					{
						g.DrawString(asTimeStamps[i], m_Font, Brushes.Black,
							x - sizeText.Width / 2, nY + 5);						
					}
					g.DrawLine(Pens.Black, x, nY, x, nY + 5);
				}
			}
		}

		/// <summary>
		/// Highlights selected time ranges, using the same staleness guard as the bar version. In
		/// Area analysis mode it also fills under the current Y channel with vertical lines.
		/// </summary>
		private void Time_DrawHighlights_Line(System.Drawing.Graphics g, System.Drawing.Rectangle rectGraphArea, DrawDestType drawDest)
		{
			if ((m_bIntialised == false) || (m_abSelCopy.Length != DS.abSelections.Length))
			{
				return;
			}

			int nFrom = 0;
			int nTo = DS.abSelections.Length-1;

			long lTotalDiscard;
			
			IntPtr hdc = IntPtr.Zero;
			IntPtr hBrush = IntPtr.Zero;
			IntPtr hObject = IntPtr.Zero;
			IntPtr hPen = IntPtr.Zero;
			IntPtr hObject2 = IntPtr.Zero;
			Region rgn2 = new Region();
			// The screen branch uses an inverted-colour brush and pen with the XOR raster op, so
			// drawing the same pixels twice restores them. Clipping is limited to the graph area
			// plus one pixel, and the region handle can be deleted right after SelectClipRgn
			// because the device context keeps its own copy.
			if (drawDest == DrawDestType.ToScreen)
			{
				hdc = g.GetHdc();
				int nColour = (int)Win32.GetSysColor(13);
				nColour ^= 0x00ffffff;
				hBrush = Win32.CreateSolidBrush(nColour);
				hObject = Win32.SelectObject(hdc, hBrush);
				hPen = Win32.CreatePen(Win32.PenStyle.PS_SOLID, 1, nColour);
				hObject2 = Win32.SelectObject(hdc, hPen);
				Win32.SetROP2 (hdc, Win32.ROP.R2_XORPEN);
				IntPtr hRgnGraph = Win32.CreateRectRgn (rectGraphArea.X, rectGraphArea.Y, rectGraphArea.Right + 1, rectGraphArea.Bottom + 1);
				Win32.SelectClipRgn (hdc, hRgnGraph);
				Win32.DeleteObject (hRgnGraph);
			}
			else
			{
				// The other branch saves the current clip, so it can be restored at the end, and
				// clips to the same one-pixel-larger area.
				rgn2 = g.Clip;
				Rectangle rect2 = new Rectangle (rectGraphArea.X, rectGraphArea.Y, rectGraphArea.Width+1, rectGraphArea.Height+1);
				Region rgn = new Region (rect2);
				g.Clip = rgn;
			}

			int nStart = 0;
			int nEnd = 0;
			bool bSelected = false;
			if (m_tsZoomXRight.Ticks != m_tsZoomXLeft.Ticks)
			{				
				// Walks every reading, not just the visible ones. A run's span goes from the x of
				// its first selected reading to the x of its last, with nEnd advancing as each
				// selected reading passes.
				for (int i = nFrom; i <= nTo; i++)
				{
					if (DS.nDataMode == DS.DataModeType.Continuous)
					{
						lTotalDiscard = DS.tsInterval.Ticks * i;					
					}
					else
					{
						lTotalDiscard = DS.atsTimeStamps[i].Ticks;
					}
					int nXTemp = (int)((lTotalDiscard - m_tsZoomXLeft.Ticks) * rectGraphArea.Width 
						/ (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + rectGraphArea.Left);
					if (m_abSelCopy[i] != bSelected)
					{
						if (m_abSelCopy[i] == false)
						{							
							DrawCommonHighlight(g, hdc, rectGraphArea, nStart, nEnd, drawDest, true);
						}
						else
						{
							nStart = nXTemp;
							nEnd = nXTemp;
						}
						bSelected = m_abSelCopy[i];
					}
					else if (bSelected == true)
					{
						nEnd = nXTemp;
						if (DS.nAnalysisMode == DS.AnalysisModeType.Area)
						{
							// The first reading of a run is handled by the transition branch, and
							// the last one (before an unselected reading) is skipped here, so fill
							// lines cover only the run's inner readings.
							if (i < nTo && m_abSelCopy[i+1] == false)	continue;
							float fData = DS.GetChannelData(m_nCurrentYChannel, i);
							if (!float.IsNaN(fData))
							{
								int nHeight = (int) ((fData - m_fMinY[m_nCurrentYChannel]) * rectGraphArea.Height 
									/ (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel])
									+ rectGraphArea.Bottom);
								int nBase = (int) ((0.0 - m_fMinY[m_nCurrentYChannel]) * rectGraphArea.Height 
									/ (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel])
									+ rectGraphArea.Bottom);
								if (drawDest == DrawDestType.ToScreen)
								{
									// The screen branch draws one pixel further down than the GDI+
									// branch.
									DrawLine (hdc, new Point(nXTemp, nHeight), new Point(nXTemp, nBase+1));
								}
								else
								{
									g.DrawLine(SystemPens.Highlight, nXTemp, nHeight, nXTemp, nBase);
								}
							}
						}
					}
				}
				// A run that reaches the last reading never hits a transition, so its span is
				// drawn here.
				if (nTo >= 0 && m_abSelCopy[nTo] == true)
				{
					DrawCommonHighlight(g, hdc, rectGraphArea, nStart, nEnd, drawDest, true);
				}
			}
			
			// Both saved objects are put back before the created brush and pen are deleted.
			if (drawDest == DrawDestType.ToScreen)
			{
				Win32.SelectObject(hdc, hObject);
				Win32.DeleteObject(hBrush);
				Win32.SelectObject(hdc, hObject2);
				Win32.DeleteObject(hPen);
				g.ReleaseHdc(hdc);
			}
			else
			{
				g.Clip = rgn2;
			}
		}

		private void Time_DrawDifferenceHighlight_Line(System.Drawing.Graphics g, System.Drawing.Rectangle rectGraphArea)
		{
			// -1: the first point is still to be picked, so there is no line to draw
			if (DS.nAnalysisMode == DS.AnalysisModeType.Difference && DS.nDifferenceIndex != -1)
			{
				// The reference time comes from the same continuous-or-timestamp rule as the
				// plotted points.
				long lTotalDiscard;
				if (DS.nDataMode == DS.DataModeType.Continuous)
				{
					lTotalDiscard = DS.tsInterval.Ticks * DS.nDifferenceIndex;					
				}
				else
				{
					lTotalDiscard = DS.atsTimeStamps[DS.nDifferenceIndex].Ticks;
				}
				int x = (int)((lTotalDiscard - m_tsZoomXLeft.Ticks) * rectGraphArea.Width 
					/ (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + rectGraphArea.Left);
				g.DrawLine(Pens.Black, x, rectGraphArea.Top, x, rectGraphArea.Bottom);
			}
		}

		/// <summary>
		/// Draws a short slope segment through the last analysis selection showing the current Y
		/// channel's fGradient. With DrawType.Draw it computes new endpoints and stores them in
		/// m_ptBeginCopy/m_ptEndCopy. Otherwise it reuses the stored ones, so on screen the XOR pen
		/// repaints exactly the same pixels and removes a segment drawn earlier.
		/// </summary>
		private void Time_Line_DrawGradient(System.Drawing.Graphics g, System.Drawing.Rectangle rectGraphArea, 
											DrawDestType drawDest, DrawType draw)
		{
			IntPtr hdc = IntPtr.Zero;
			IntPtr hBrush = IntPtr.Zero;
			IntPtr hObject = IntPtr.Zero;
			IntPtr hPen = IntPtr.Zero;
			IntPtr hObject2 = IntPtr.Zero;
			Region rgn2 = new Region();
			if (drawDest == DrawDestType.ToScreen)
			{
				hdc = g.GetHdc();
				int nColour = (int)Win32.GetSysColor(13);
				nColour ^= 0x00ffffff;
				hBrush = Win32.CreateSolidBrush(nColour);
				hObject = Win32.SelectObject(hdc, hBrush);
				hPen = Win32.CreatePen(Win32.PenStyle.PS_SOLID, 1, nColour);
				hObject2 = Win32.SelectObject(hdc, hPen);
				Win32.SetROP2 (hdc, Win32.ROP.R2_XORPEN);
				IntPtr hRgnGraph = Win32.CreateRectRgn (rectGraphArea.X, rectGraphArea.Y, rectGraphArea.Right + 1, rectGraphArea.Bottom + 1);
				Win32.SelectClipRgn (hdc, hRgnGraph);
				Win32.DeleteObject (hRgnGraph);
			}
			else
			{
				rgn2 = g.Clip;
				Rectangle rect2 = new Rectangle (rectGraphArea.X, rectGraphArea.Y, rectGraphArea.Width + 1, rectGraphArea.Height + 1);
				Region rgn = new Region (rect2);
				g.Clip = rgn;
			}

			bool bDrawSlope = true;
			if (draw == DrawType.Draw)
			{
				long lTotalDiscard;
				if (DS.nDataMode == DS.DataModeType.Continuous)
				{
					lTotalDiscard = DS.tsInterval.Ticks * DS.nLastAnalysisSelection;					
				}
				else
				{
					lTotalDiscard = DS.atsTimeStamps[DS.nLastAnalysisSelection].Ticks;
				}
				int x = (int)((lTotalDiscard - m_tsZoomXLeft.Ticks) * rectGraphArea.Width 
					/ (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + rectGraphArea.Left);
				float fCenter = DS.GetChannelData(m_nCurrentYChannel, DS.nLastAnalysisSelection);
				int y = (int) ((fCenter - m_fMinY[m_nCurrentYChannel]) * rectGraphArea.Height 
							/ (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel])
							+ rectGraphArea.Bottom);
				// A NaN gradient clears the stored endpoints and draws nothing.
				if (float.IsNaN(((ChannelInfo)DS.alChannelInfo[m_nCurrentYChannel]).fGradient))
				{
					m_ptBeginCopy = new Point(0, 0);
					m_ptEndCopy = new Point(0, 0);
					bDrawSlope = false;
				}
				else
				{
					ChannelInfo chanInfo = (ChannelInfo)DS.alChannelInfo[m_nCurrentYChannel];
					// Converts the pixel 30 px right of the point back to ticks, giving the time
					// that 30 px spans. That time times the gradient gives the value change, which
					// is turned into pixels with the channel's range.
					long lTotalDiscard2 = (long) ((float)(x + 30 - m_rectGraphArea.Left)
						* (float)(m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / m_rectGraphArea.Width) + m_tsZoomXLeft.Ticks; 
					System.TimeSpan ts = new System.TimeSpan(lTotalDiscard2 - lTotalDiscard);
					float fTimeStamp = (float)ts.TotalSeconds;
					float fDeltaY = ((ChannelInfo)DS.alChannelInfo[m_nCurrentYChannel]).fGradient * fTimeStamp;
					float fTempYChange = (float)fDeltaY * rectGraphArea.Height
						/ (m_fMaxY[m_nCurrentYChannel] - m_fMinY[m_nCurrentYChannel]);
					float fTempXChange;
					fTempXChange = (float) 30;
					// Rescales the (30, dy) vector to length 30 so steep and shallow slopes draw
					// equally long. Example: gradient 2/s with 30 px = 0.5 s gives 1 unit; with
					// range 0..10 over 300 px that is 30 px. Length 42.4 gives a factor of 1.414
					// and a half-vector of (21, 21).
					float slopeLen = (float) (Math.Sqrt (fTempYChange*fTempYChange + fTempXChange*fTempXChange)/30);
					fTempYChange = fTempYChange / slopeLen;
					fTempXChange = fTempXChange / slopeLen;
					m_ptBeginCopy = new Point(x - (int)(fTempXChange), y + (int)(fTempYChange));
					// Subtracting y moves the end upward for a rising gradient, since screen y
					// grows downward.
					m_ptEndCopy = new Point(x + (int)(fTempXChange), y - (int)(fTempYChange));
				}
			}

			if (bDrawSlope)
			{
				if (drawDest == DrawDestType.ToScreen)
				{
					DrawLine(hdc, m_ptBeginCopy, m_ptEndCopy);
				}
				else
				{
					g.DrawLine(SystemPens.Highlight, m_ptBeginCopy.X, m_ptBeginCopy.Y, m_ptEndCopy.X, m_ptEndCopy.Y);
				}
			}
			
			if (drawDest == DrawDestType.ToScreen)
			{
				Win32.SelectObject(hdc, hObject);
				Win32.DeleteObject(hBrush);
				Win32.SelectObject(hdc, hObject2);
				Win32.DeleteObject(hPen);
				g.ReleaseHdc(hdc);
			}
			else
			{
				g.Clip = rgn2;
			}
		}

		/// <summary>
		/// Same as Reading_ZoomInBar but converts x into ticks within the time window. It refuses
		/// equal ticks or any collapsed channel range before changing any state.
		/// </summary>
		private bool Time_ZoomInLine(System.Drawing.Point p1, System.Drawing.Point p2)
		{
			long lTotalDiscardLeft = (long) ((float)(p1.X - m_rectGraphArea.Left)
				* (float) (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / m_rectGraphArea.Width) + m_tsZoomXLeft.Ticks; 
			long lTotalDiscardRight = (long) ((float)(p2.X - m_rectGraphArea.Left) 
				* (float) (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / m_rectGraphArea.Width) + m_tsZoomXLeft.Ticks; 

			if (lTotalDiscardLeft == lTotalDiscardRight)
			{
				return false;
			}

			float fTempYScale2 = (float) (m_rectGraphArea.Bottom - p2.Y) / (float)m_rectGraphArea.Height;
			float fTempYScale1 = (float) (m_rectGraphArea.Bottom - p1.Y) / (float)m_rectGraphArea.Height;

			float[] fTempMinY = new float[m_fMinY.Length];
			float[] fTempMaxY = new float[m_fMaxY.Length];
			for (int nChan = 0; nChan < m_fMinY.Length; nChan++)
			{
				fTempMinY[nChan] = (m_fMaxY[nChan] - m_fMinY[nChan]) * fTempYScale2 + m_fMinY[nChan];
				fTempMaxY[nChan] = (m_fMaxY[nChan] - m_fMinY[nChan]) * fTempYScale1 + m_fMinY[nChan];
				if (Math.Abs(fTempMaxY[nChan] - fTempMinY[nChan])<0.0001)
				{
					return false;
				}
			}

			m_tsZoomXLeft = new System.TimeSpan(lTotalDiscardLeft);
			m_tsZoomXRight = new System.TimeSpan(lTotalDiscardRight);
			// Records the window as a fraction of DS.tsMaxDisplayTime.
			m_fXMinScale = (float)(m_tsZoomXLeft.Ticks) / (float)(DS.tsMaxDisplayTime.Ticks);
			m_fXMaxScale = (float)(m_tsZoomXRight.Ticks) / (float)(DS.tsMaxDisplayTime.Ticks);
			for (int nChan = 0; nChan < m_fMinY.Length; nChan++)
			{
				m_fMinY[nChan] = fTempMinY[nChan];
				m_fMaxY[nChan] = fTempMaxY[nChan];
			}

			float fTempYScale = (m_fYMaxScale - m_fYMinScale) * fTempYScale2 + m_fYMinScale;
			float fTempYScale2a = (m_fYMaxScale - m_fYMinScale) * fTempYScale1 + m_fYMinScale;
			m_fYMinScale = fTempYScale;
			m_fYMaxScale = fTempYScale2a;
			
			return true;
		}

	}
}
