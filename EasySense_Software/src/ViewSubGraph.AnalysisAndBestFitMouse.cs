/*
 * Handles mouse interaction on the graph area for point analysis and for drawing, dragging and
 * deleting best-fit lines. During analysis, DoAnalysis_MouseMove turns the cursor into a sample
 * index and sets the selection flags; on a sensor-versus-sensor axis it instead turns the cursor
 * into channel values and reports them. A new fit takes two clicks. PrimeForBestFit arms the mode,
 * BestFitPt1_MouseDown captures the mouse and sets up a GDI pen, BestFitPt2_MouseMove rubber-bands
 * the line, and BestFitPt2_MouseDown releases the pen and raises ToBestFitDone. Moving a fit
 * starts with a hit test, then BestFitMove_MouseDown, BestFitMove_MouseMove and
 * BestFitMoveMouseUp. Both sequences share the m_hZoom* handles, so each must finish before
 * another begins.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using JalreNex;

namespace EasySense_Software
{
   public partial class ViewSubGraph : System.Windows.Forms.UserControl
   {
      /// <summary>
      /// Points outside m_rectGraphArea are ignored. Reading and time axes resolve the point to a
      /// sample index through the matching GetIndex helper. The sensor axis takes its own path and
      /// returns before any selection is touched.
      /// </summary>
      private void DoAnalysis_MouseMove(System.Drawing.Point pt)
      {
         if(!m_rectGraphArea.Contains(pt))
			{
            return;
         }

         int nPtIndex = 0;

         if(DS.nGraphAxis == DS.GraphAxisType.Reading)
         {
            if(DS.nGraphLine == DS.GraphLineType.Line)
            {
               nPtIndex = Reading_Line_GetIndex(pt);
            }
            else
            {
               nPtIndex = Reading_Bar_GetIndex(pt);
            }
         }
         else if(DS.nGraphAxis == DS.GraphAxisType.Time)
         {
            nPtIndex = Time_Line_GetIndex(pt);
         }
         else if(DS.nGraphAxis == DS.GraphAxisType.Sensor)
         {
            // The highlight call that uses the old cursor values runs before those values change.
            // m_bHightlightsDrawn records whether a highlight is currently on screen.
            Graphics gfx = this.CreateGraphics();
            if(m_bHightlightsDrawn == true)
            {         
               Sensor_DrawHighlights_Line(gfx, m_rectGraphArea, DrawDestType.ToScreen);
            }
            m_bHightlightsDrawn = false;

            // Linear map from pixels to data. X runs from Left (min) to Right (max); Y runs from
            // Bottom (min) upward. Example: Left=50, Width=400, X range 0..100, pt.X=150 gives
            // 100*100/400 = 25. Bottom=300, Height=200, Y range 0..10, pt.Y=200 gives
            // (-100)*(-10)/200 = 5.
            m_fSensorVSensorX = (pt.X - m_rectGraphArea.Left) * (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel]) / m_rectGraphArea.Width + m_fMinX[m_nCurrentXChannel];
            m_fSensorVSensorY = (pt.Y - m_rectGraphArea.Bottom) * (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) / m_rectGraphArea.Height + m_fMinY[m_nCurrentYChannel];
            // These channel fields hold -1 when no sensor-versus-sensor value is active; see
            // ExitSVSValues and EnterSVSMode.
            m_nSensorVSensorXChan = m_nCurrentXChannel;
            m_nSensorVSensorYChan = m_nCurrentYChannel;
            Sensor_DrawHighlights_Line(gfx, m_rectGraphArea, DrawDestType.ToScreen);
            m_bHightlightsDrawn = true;

            gfx.Dispose();

            // The event carries the X and Y channels in nP1 and nP2, and the converted values in
            // fP6 and fP7.
            EventArgsGeneralUse ed = new EventArgsGeneralUse();
            ed.nP0 = (int)ViewGraphical.SomethingHappeningEventType.SensorVSensorPleaseDisplay;
            ed.nP1 = m_nCurrentXChannel;
            ed.nP2 = m_nCurrentYChannel;
            ed.fP6 = m_fSensorVSensorX;
            ed.fP7 = m_fSensorVSensorY;

            if(SomethingHappening != null)
            {
               SomethingHappening(this, ed);
            }

            return;
         }

			// Takes the largest data size over all channels, so an index past the longest channel
			// is ignored. With no channels, nDataSize stays 0 and every index returns here.
			int nDataSize = 0;
         for(int i = 0 ; i < DS.NumChannels; i++)
         {
            nDataSize = Math.Max(nDataSize, ((ChannelInfo)DS.alChannelInfo[i]).nDataSize);
         }

         if(nPtIndex >= nDataSize)
			{
            return;
         }

         // In Values and Gradient modes exactly one entry of DS.abSelections is true, the one at
         // the cursor index. DS.abSelections must hold at least nDataSize entries. Difference mode
         // does nothing on mouse move.
         switch(DS.nAnalysisMode)
         {
            case DS.AnalysisModeType.Values:
            case DS.AnalysisModeType.Gradient:
            {
               for(int i = 0 ; i < nDataSize; i++)
               {
                  if(i == nPtIndex)
                  {
                     DS.abSelections[i] = true;
                  }
                  else
                  {
                     DS.abSelections[i] = false;
                  }
               }
               // SelectionHasChanged fires only when the index differs from
               // DS.nLastAnalysisSelection. This method never updates that value, so it must be
               // kept current elsewhere, or the event repeats on every move.
               if(DS.nLastAnalysisSelection != nPtIndex)
               {
                  EventArgsGeneralUse e = new EventArgsGeneralUse();
                  e.nP0 = nPtIndex;
                  if(SelectionHasChanged != null)
                  {
                     SelectionHasChanged(this, e);
                  }
               }
               break;
            }
            case DS.AnalysisModeType.Difference:
            {
               break;
            }
         }
      }

      /// <summary>
      /// Clears the sensor-versus-sensor channels and invalidates the control and its children so
      /// the highlight is repainted away.
      /// </summary>
      public void ExitSVSValues()
      {
         m_nSensorVSensorXChan = -1;
         m_nSensorVSensorYChan = -1;
         this.Invalidate(true);
      }

      /// <summary>
      /// Same reset as ExitSVSValues, but without forcing a repaint.
      /// </summary>
      public void EnterSVSMode()
      {
         m_nSensorVSensorXChan = -1;
         m_nSensorVSensorYChan = -1;
      }

		/// <summary>
		/// Raises SomethingHappening with only the event type in nP0; every other field keeps its
		/// default.
		/// </summary>
		private void GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType nEvent)
		{
			EventArgsGeneralUse ed = new EventArgsGeneralUse();
			ed.nP0 = (int)nEvent;

			if(SomethingHappening != null)
			{
				SomethingHappening(this, ed);
			}
		}

      public void PrimeGraphForDifferenceFirstPoint()
      {
         m_nSelectionMode = SelectionModeType.DifferenceFirstPoint;
      }

		/// <summary>
		/// The ToBestFitPt1 event is raised before the channel fields are stored. Handlers that run
		/// then still see the previous fit's channels.
		/// </summary>
		public void PrimeForBestFit(int nYAxisChannel, DS.GraphAxisType nXAxisType, int nXAxisChannel)
		{
			m_nSelectionMode = SelectionModeType.BestFitPt1;
			GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToBestFitPt1);

			m_nBFYAxisChannel = nYAxisChannel;
			m_nBFXAxisChannel = nXAxisChannel;
			m_nBFGraphAxis = nXAxisType;
		}

      public void NormalSelectionMode()
      {
         m_nSelectionMode = SelectionModeType.Selection;
      }

      /// <summary>
      /// Starts a new fit. The control captures the mouse, and Win32.GetCapture supplies the window
      /// handle that the device context is taken from. A 3-pixel pen in R2_NOTXORPEN mode means
      /// drawing the same line twice restores the pixels underneath. That is how each rubber-band
      /// update erases the previous one. The pen and DC stay held until BestFitPt2_MouseDown.
      /// </summary>
      private void BestFitPt1_MouseDown(System.Windows.Forms.MouseEventArgs e)
      {
         if(!m_rectGraphArea.Contains(e.X, e.Y))
         {
            return;
         }

         this.Capture = true;
			m_hZoomWnd = Win32.GetCapture();

         System.Drawing.Color c = DS.GetChannelColour(m_nBFYAxisChannel);
         // Packs the colour as 0x00BBGGRR. Pure red (255,0,0) becomes 255; pure blue becomes
         // 255*65536 = 16711680.
         int nRGB = c.B * 256 * 256 + c.G * 256 + c.R;  // Windows RGB is in reverse

         m_hZoomPen = Win32.CreatePen(Win32.PenStyle.PS_SOLID, 3, nRGB);
         m_hZoomDC = Win32.GetDC(m_hZoomWnd);
         m_hZoomOldPen = Win32.SelectObject(m_hZoomDC, m_hZoomPen);
         Win32.SetROP2(m_hZoomDC, Win32.ROP.R2_NOTXORPEN);

         m_nBFPt1X = e.X;
         m_nBFPt1Y = e.Y;

         m_nSelectionMode = SelectionModeType.BestFitPt2;

         GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToBestFitPt2);

         m_ptStart = new Point(e.X, e.Y);
			m_ptEnd = new Point(e.X, e.Y);

			// Draws a zero-length line at the click, so the first MouseMove has a drawn line for
			// its erasing draw to cancel.
			DrawLine(m_hZoomDC, m_ptStart, m_ptEnd);
      }

      /// <summary>
      /// Redraws the old line to erase it, moves the end point, then draws the new line. Points
      /// outside the graph area are skipped, so the line stays at the last in-area position.
      /// </summary>
      private void BestFitPt2_MouseMove(System.Windows.Forms.MouseEventArgs e)
      {
         if(!m_rectGraphArea.Contains(e.X, e.Y))
         {
            return;
         }

			DrawLine(m_hZoomDC, m_ptStart, m_ptEnd);

			m_ptEnd.X = e.X;
			m_ptEnd.Y = e.Y;

			DrawLine(m_hZoomDC, m_ptStart, m_ptEnd);
      }

      /// <summary>
      /// A second click outside the graph area is ignored. The mode stays BestFitPt2 and the GDI
      /// handles stay held.
      /// </summary>
      private void BestFitPt2_MouseDown(System.Windows.Forms.MouseEventArgs e)
      {
         if(!m_rectGraphArea.Contains(e.X, e.Y))
         {
            return;
         }

         // The line is erased before the DC goes. SelectObject puts the old pen back and returns
         // the created pen, which DeleteObject then frees.
         DrawLine(m_hZoomDC, m_ptStart, m_ptEnd);
         this.Capture = false;
         Win32.DeleteObject(Win32.SelectObject(m_hZoomDC, m_hZoomOldPen));
         Win32.ReleaseDC(m_hZoomWnd, m_hZoomDC);
         m_nSelectionMode = SelectionModeType.Selection;

         m_nBFPt2X = e.X;
         m_nBFPt2Y = e.Y;

         // Event layout: nP1 is the Y channel, nP2 the axis type, nP3 the X channel. fP6/fP7 are
         // the first point in data units, fP8/fP9 the second point, and nP4/nP5 are the sample
         // indices.
         EventArgsGeneralUse ed = new EventArgsGeneralUse();
         ed.nP0 = (int)ViewGraphical.SomethingHappeningEventType.ToBestFitDone;
         ed.nP1 = m_nBFYAxisChannel;
         ed.nP2 = (int)m_nBFGraphAxis;
         ed.nP3 = m_nBFXAxisChannel;

			// fClicked is the fraction of height above Bottom. Example: Bottom=300, Height=200,
			// click Y=250 gives 0.25; with a Y range of 0..20 that is a value of 5.
			float fClicked = (float)(m_rectGraphArea.Bottom - m_nBFPt1Y) / (float)m_rectGraphArea.Height;
			ed.fP7 = (m_fMaxY[m_nBFYAxisChannel] - m_fMinY[m_nBFYAxisChannel]) * fClicked + m_fMinY[m_nBFYAxisChannel];
			fClicked = (float)(m_rectGraphArea.Bottom - m_nBFPt2Y) / (float)m_rectGraphArea.Height;
			ed.fP9 = (m_fMaxY[m_nBFYAxisChannel] - m_fMinY[m_nBFYAxisChannel]) * fClicked + m_fMinY[m_nBFYAxisChannel];

         // Chooses the conversion by the current DS.nGraphAxis, not by the stored m_nBFGraphAxis.
         switch(DS.nGraphAxis)
         {
            case DS.GraphAxisType.Time:
            {
               // The time axis works in TimeSpan ticks, and dividing by 10,000,000 turns them into
               // seconds. Example: zoom 0..60 s (600,000,000 ticks), Width=400, click 100 px right
               // of Left gives 150,000,000 ticks, which is 15 s.
               ed.fP6 = (float)(m_nBFPt1X - m_rectGraphArea.Left) * (float)(m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / (float)m_rectGraphArea.Width + m_tsZoomXLeft.Ticks;
               ed.fP6 /= 10000000;
               ed.fP8 = (float)(m_nBFPt2X - m_rectGraphArea.Left) * (float)(m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / (float)m_rectGraphArea.Width + m_tsZoomXLeft.Ticks;
               ed.fP8 /= 10000000;

               ed.nP4 = Time_Line_GetIndex(new System.Drawing.Point(m_nBFPt1X, m_nBFPt1Y));
               ed.nP5 = Time_Line_GetIndex(new System.Drawing.Point(m_nBFPt2X, m_nBFPt2Y));

					// Indices past the end of the Y channel's data are clamped to its last sample.
					// With nDataSize 0 they would become -1.
					int nDataSize = ((ChannelInfo)DS.alChannelInfo[m_nBFYAxisChannel]).nDataSize;
					if(ed.nP4 >= nDataSize)
					{
						ed.nP4 = nDataSize - 1;
					}
					if(ed.nP5 >= nDataSize)
					{
						ed.nP5 = nDataSize - 1;
					}


               break;
            }
            case DS.GraphAxisType.Reading:
            {
               if(DS.nGraphLine == DS.GraphLineType.Line)
               {
                  // Line plots spread Right-Left readings across the width and round to the
                  // nearest reading. Example: zoom 0..10, Width=500, 260 px in gives 5.2, which
                  // rounds to 5.
                  float fTemp = (float)(m_nBFPt1X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP6 = (int)(fTemp + 0.5);
                  fTemp = (float)(m_nBFPt2X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP8 = (int)(fTemp + 0.5);

                  ed.nP4 = Reading_Line_GetIndex(new System.Drawing.Point(m_nBFPt1X, m_nBFPt1Y));
                  ed.nP5 = Reading_Line_GetIndex(new System.Drawing.Point(m_nBFPt2X, m_nBFPt2Y));
               }
               else
               {
                  // Bar plots use Right-Left+1, because each bar fills a slot. Example: zoom 0..9
                  // (10 bars), Width=500, 260 px in gives 5.2, which rounds to 5.
                  float fTemp = (float)(m_nBFPt1X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft + 1) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP6 = (int)(fTemp + 0.5);
                  fTemp = (float)(m_nBFPt2X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft + 1) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP8 = (int)(fTemp + 0.5);

                  ed.nP4 = Reading_Bar_GetIndex(new System.Drawing.Point(m_nBFPt1X, m_nBFPt1Y));
                  ed.nP5 = Reading_Bar_GetIndex(new System.Drawing.Point(m_nBFPt2X, m_nBFPt2Y));
               }

               break;
            }
            case DS.GraphAxisType.Sensor:
            {
					// The sensor axis maps X into the X channel's range. The index span is the
					// whole channel, and nP5 is the sample count rather than the last index.
					fClicked = (float)(m_nBFPt1X - m_rectGraphArea.Left) / (float)m_rectGraphArea.Width;
					ed.fP6 = (m_fMaxX[m_nBFXAxisChannel] - m_fMinX[m_nBFXAxisChannel]) * fClicked + m_fMinX[m_nBFXAxisChannel];
					fClicked = (float)(m_nBFPt2X - m_rectGraphArea.Left) / (float)m_rectGraphArea.Width;
					ed.fP8 = (m_fMaxX[m_nBFXAxisChannel] - m_fMinX[m_nBFXAxisChannel]) * fClicked + m_fMinX[m_nBFXAxisChannel];

           			ed.nP4 = 0;
					ed.nP5 = ((ChannelInfo)DS.alChannelInfo[m_nBFYAxisChannel]).nDataSize;

               break;
            }
         }

         if(SomethingHappening != null)
         {
            SomethingHappening(this, ed);
         }
      }

      /// <summary>
      /// Hit-tests the ends of manual fits that are visible and drawn on the current axis type.
      /// Each fit's stored data coordinates go back to pixels by the inverse of the
      /// BestFitPt2_MouseDown maps. The first fit that matches wins, with its start tested before
      /// its end. On a hit it records the fit index, both pixel ends, and which end was grabbed.
      /// </summary>
      private bool MousedownTestForBestFit(Point pt)
      {
         int i = 0;
         foreach(BestFitInfo bf in DS.alBestFits)
         {
            if(bf.bManual && bf.nGraphAxis == DS.nGraphAxis && m_abVisible[bf.nYChannel])
            {
               int c1x = 0;
               int c2x = 0;

               switch(DS.nGraphAxis)
               {
                  case DS.GraphAxisType.Time:
                  {
                     // Seconds are scaled back to ticks, and the pixel offset is worked out in
                     // long arithmetic before the cast to int.
                     long lX = (long)(bf.fX1 * 10000000);
                     c1x = (int)((lX - m_tsZoomXLeft.Ticks) * m_rectGraphArea.Width / (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + m_rectGraphArea.Left);
                     lX = (long)(bf.fX2 * 10000000);
                     c2x = (int)((lX - m_tsZoomXLeft.Ticks) * m_rectGraphArea.Width / (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + m_rectGraphArea.Left);

                     break;
                  }
                  case DS.GraphAxisType.Reading:
                  {
                     if(DS.nGraphLine == DS.GraphLineType.Line)
                     {
                        // Uses the same Line and Bar spans as the forward conversion, so a point
                        // round-trips to the same pixel.
                        c1x = (int)((bf.fX1 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft) + m_rectGraphArea.Left);
                        c2x = (int)((bf.fX2 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft) + m_rectGraphArea.Left);
                     }
                     else
                     {
                        c1x = (int)((bf.fX1 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + m_rectGraphArea.Left);
                        c2x = (int)((bf.fX2 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + m_rectGraphArea.Left);
                     }
                     break;
                  }
                  case DS.GraphAxisType.Sensor:
                  {
                     c1x = (int)((bf.fX1 - m_fMinX[bf.nXChannel]) * m_rectGraphArea.Width / (m_fMaxX[bf.nXChannel] - m_fMinX[bf.nXChannel]) + m_rectGraphArea.Left);
                     c2x = (int)((bf.fX2 - m_fMinX[bf.nXChannel]) * m_rectGraphArea.Width / (m_fMaxX[bf.nXChannel] - m_fMinX[bf.nXChannel]) + m_rectGraphArea.Left);
                     break;
                  }
               }
               // Inverse of the Y map: the minimum lands on Bottom and the maximum on
               // Bottom-Height, the top of the area.
               int c1y = (int)((bf.fY1 - m_fMinY[bf.nYChannel]) * m_rectGraphArea.Height / (m_fMinY[bf.nYChannel] - m_fMaxY[bf.nYChannel]) + m_rectGraphArea.Bottom);
               int c2y = (int)((bf.fY2 - m_fMinY[bf.nYChannel]) * m_rectGraphArea.Height / (m_fMinY[bf.nYChannel] - m_fMaxY[bf.nYChannel]) + m_rectGraphArea.Bottom);

               // A 10x10 box starting 5 px up and left covers c-5 through c+4, because
               // Rectangle.Contains excludes the right and bottom edges.
               Rectangle rectTest = new Rectangle(c1x - 5, c1y - 5, 10, 10);
               if(rectTest.Contains(pt))
               {
                  m_nBFMoveIndex = i;
                  m_ptMoveStart = new Point(c1x, c1y);
                  m_ptMoveEnd = new Point(c2x, c2y);
                  m_bBFMoveStart = true;
                  return true;
               }
               rectTest = new Rectangle(c2x - 5, c2y - 5 , 10, 10);
               if(rectTest.Contains(pt))
               {
                  m_nBFMoveIndex = i;
                  m_ptMoveStart = new Point(c1x, c1y);
                  m_ptMoveEnd = new Point(c2x, c2y);
                  m_bBFMoveStart = false;
                  return true;
               }
            }
            // i advances for every entry, skipped ones included, so m_nBFMoveIndex indexes
            // DS.alBestFits directly.
            i++;
         }
         return false;
      }

      /// <summary>
      /// Tests whether the point lies within 10 px of a fit's line segment, without grabbing an
      /// end. On a hit it sets only m_nBFMoveIndex, not the move points or m_bBFMoveStart.
      /// </summary>
      private bool MousedownTestForNearBestFitLine(Point pt)
      {
         int i = 0;
         foreach(BestFitInfo bf in DS.alBestFits)
         {
            // Unlike the end test, this one matches any visible fit on the current axis type,
            // whether manual or not.
            if(bf.nGraphAxis == DS.nGraphAxis && m_abVisible[bf.nYChannel])
            {
               int c1x = 0;
               int c2x = 0;

               switch(DS.nGraphAxis)
               {
                  case DS.GraphAxisType.Time:
                  {
                     long lX = (long)(bf.fX1 * 10000000);
                     c1x = (int)((lX - m_tsZoomXLeft.Ticks) * m_rectGraphArea.Width / (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + m_rectGraphArea.Left);
                     lX = (long)(bf.fX2 * 10000000);
                     c2x = (int)((lX - m_tsZoomXLeft.Ticks) * m_rectGraphArea.Width / (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + m_rectGraphArea.Left);

                     break;
                  }
                  case DS.GraphAxisType.Reading:
                  {
                     if(DS.nGraphLine == DS.GraphLineType.Line)
                     {
                        c1x = (int)((bf.fX1 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft) + m_rectGraphArea.Left);
                        c2x = (int)((bf.fX2 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft) + m_rectGraphArea.Left);
                     }
                     else
                     {
                        c1x = (int)((bf.fX1 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + m_rectGraphArea.Left);
                        c2x = (int)((bf.fX2 - m_nZoomXLeft) * m_rectGraphArea.Width / (m_nZoomXRight - m_nZoomXLeft + 1) + m_rectGraphArea.Left);
                     }
                     break;
                  }
                  case DS.GraphAxisType.Sensor:
                  {
                     c1x = (int)((bf.fX1 - m_fMinX[bf.nXChannel]) * m_rectGraphArea.Width / (m_fMaxX[bf.nXChannel] - m_fMinX[bf.nXChannel]) + m_rectGraphArea.Left);
                     c2x = (int)((bf.fX2 - m_fMinX[bf.nXChannel]) * m_rectGraphArea.Width / (m_fMaxX[bf.nXChannel] - m_fMinX[bf.nXChannel]) + m_rectGraphArea.Left);
                     break;
                  }
               }
               int c1y = (int)((bf.fY1 - m_fMinY[bf.nYChannel]) * m_rectGraphArea.Height / (m_fMinY[bf.nYChannel] - m_fMaxY[bf.nYChannel]) + m_rectGraphArea.Bottom);
               int c2y = (int)((bf.fY2 - m_fMinY[bf.nYChannel]) * m_rectGraphArea.Height / (m_fMinY[bf.nYChannel] - m_fMaxY[bf.nYChannel]) + m_rectGraphArea.Bottom);

               // Writes the line as y=mx+c and drops a perpendicular (slope -1/m) through the
               // point; their crossing (xi, yi) is the nearest point. Example: ends (0,0) and
               // (10,10), point (10,0): m=1, c=0, pm=-1, pc=10, xi=5, yi=5, dist about 7.07.
               float m = (float)(c2y - c1y) / (float)(c2x - c1x);
               float c = c1y - (float)m * c1x;
               float pm = (float)-1.0 / m;
               float pc = pt.Y - pm * pt.X;
               float xi = (pc - c) / (m - pm);
               float yi = m * xi + c;
               float dist = (float)Math.Sqrt((Double)((xi - pt.X) * (xi - pt.X) + (yi - pt.Y) * (yi - pt.Y)));
               int x1 = Math.Min(c1x, c2x);
               int x2 = Math.Max(c1x, c2x);
               // The crossing must also fall within the segment's pixel X span. That keeps points
               // beyond the ends from matching the extended line.
               if(dist < 10 && xi >= x1 && xi <= x2)
               {
                  m_nBFMoveIndex = i;
                  return true;
               }
            }
            i++;
         }
         return false;
      }

      /// <summary>
      /// Starts dragging the end chosen by MousedownTestForBestFit, whose m_ptMoveStart,
      /// m_ptMoveEnd and m_nBFMoveIndex it relies on. The pen setup matches BestFitPt1_MouseDown. A
      /// clip region limits drawing to the graph area, with +1 because region right and bottom
      /// edges are exclusive. SelectClipRgn keeps a copy of the region, so hRgn can be deleted at
      /// once.
      /// </summary>
      private void BestFitMove_MouseDown(Point pt)
      {
         this.Capture = true;
			m_hZoomWnd = Win32.GetCapture();

         System.Drawing.Color c = DS.GetChannelColour(m_nBFYAxisChannel);
         int nRGB = c.B * 256 * 256 + c.G * 256 + c.R;  // Windows RGB is in reverse

         m_hZoomPen = Win32.CreatePen(Win32.PenStyle.PS_SOLID, 3, nRGB);
         m_hZoomDC = Win32.GetDC(m_hZoomWnd);
         m_hZoomOldPen = Win32.SelectObject(m_hZoomDC, m_hZoomPen);
         Win32.SetROP2(m_hZoomDC, Win32.ROP.R2_NOTXORPEN);         
         
         IntPtr hRgn = Win32.CreateRectRgn(m_rectGraphArea.X, m_rectGraphArea.Y, m_rectGraphArea.Right + 1, m_rectGraphArea.Bottom + 1);
         Win32.SelectClipRgn(m_hZoomDC, hRgn);
         Win32.DeleteObject(hRgn);

         // Draws over the existing fit in XOR-not mode, which is the line each move will erase.
         DrawLine(m_hZoomDC, m_ptMoveStart, m_ptMoveEnd);

         // Copies the fit's channels and axis into the m_nBF fields, which BestFitMoveMouseUp
         // reports.
         BestFitInfo bf = (BestFitInfo)DS.alBestFits[m_nBFMoveIndex];
         m_nBFYAxisChannel = bf.nYChannel;
         m_nBFGraphAxis = bf.nGraphAxis;
         m_nBFXAxisChannel = bf.nXChannel;

         m_nSelectionMode = SelectionModeType.BestFitMove;

         GenerateCallBackEvent(ViewGraphical.SomethingHappeningEventType.ToBestFitEndMove);
      }

      /// <summary>
      /// Only the grabbed end follows the cursor; the other stays fixed. Each move erases and
      /// redraws as in BestFitPt2_MouseMove.
      /// </summary>
      private void BestFitMove_MouseMove(System.Windows.Forms.MouseEventArgs e)
      {
         if(!m_rectGraphArea.Contains(e.X, e.Y))
			{
            return;
         }

         DrawLine(m_hZoomDC, m_ptMoveStart, m_ptMoveEnd);
         if(m_bBFMoveStart)
         {
            m_ptMoveStart.X = e.X;
            m_ptMoveStart.Y = e.Y;
         }
         else
         {
            m_ptMoveEnd.X = e.X;
            m_ptMoveEnd.Y = e.Y;
         }
         DrawLine(m_hZoomDC, m_ptMoveStart, m_ptMoveEnd);
      }

      /// <summary>
      /// Ends a drag with no graph-area check, so the capture and GDI handles are always released
      /// here. The moved pixel ends go into the m_nBFPt fields and use the same conversions as
      /// BestFitPt2_MouseDown. nP10 adds the index of the fit that moved.
      /// </summary>
      private void BestFitMoveMouseUp()
      {
         DrawLine(m_hZoomDC, m_ptMoveStart, m_ptMoveEnd);
         this.Capture = false;
         Win32.DeleteObject(Win32.SelectObject(m_hZoomDC, m_hZoomOldPen));
         Win32.ReleaseDC(m_hZoomWnd, m_hZoomDC);
         m_nSelectionMode = SelectionModeType.Selection;

         EventArgsGeneralUse ed = new EventArgsGeneralUse();
         ed.nP0 = (int)ViewGraphical.SomethingHappeningEventType.ToBestFitMoveDone;
         ed.nP1 = m_nBFYAxisChannel;
         ed.nP2 = (int)m_nBFGraphAxis;
         ed.nP3 = m_nBFXAxisChannel;

         m_nBFPt1X = m_ptMoveStart.X;
         m_nBFPt1Y = m_ptMoveStart.Y;
         m_nBFPt2X = m_ptMoveEnd.X;
         m_nBFPt2Y = m_ptMoveEnd.Y;

         ed.nP10 = m_nBFMoveIndex;

			float fClicked = (float)(m_rectGraphArea.Bottom - m_nBFPt1Y) / (float)m_rectGraphArea.Height;
			ed.fP7 = (m_fMaxY[m_nBFYAxisChannel] - m_fMinY[m_nBFYAxisChannel]) * fClicked + m_fMinY[m_nBFYAxisChannel];
			fClicked = (float)(m_rectGraphArea.Bottom - m_nBFPt2Y) / (float)m_rectGraphArea.Height;
			ed.fP9 = (m_fMaxY[m_nBFYAxisChannel] - m_fMinY[m_nBFYAxisChannel]) * fClicked + m_fMinY[m_nBFYAxisChannel];

         switch(DS.nGraphAxis)
         {
            case DS.GraphAxisType.Time:
            {
               ed.fP6 = (float)(m_nBFPt1X - m_rectGraphArea.Left) * (float)(m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / (float)m_rectGraphArea.Width + m_tsZoomXLeft.Ticks;
               ed.fP6 /= 10000000;
               ed.fP8 = (float)(m_nBFPt2X - m_rectGraphArea.Left) * (float)(m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / (float)m_rectGraphArea.Width + m_tsZoomXLeft.Ticks;
               ed.fP8 /= 10000000;

               ed.nP4 = Time_Line_GetIndex(new System.Drawing.Point(m_nBFPt1X, m_nBFPt1Y));
               ed.nP5 = Time_Line_GetIndex(new System.Drawing.Point(m_nBFPt2X, m_nBFPt2Y));

					int nDataSize = ((ChannelInfo)DS.alChannelInfo[m_nBFYAxisChannel]).nDataSize;
					if(ed.nP4 >= nDataSize)
					{
						ed.nP4 = nDataSize - 1;
					}
					if(ed.nP5 >= nDataSize)
					{
						ed.nP5 = nDataSize - 1;
					}


               break;
            }
            case DS.GraphAxisType.Reading:
            {
               if(DS.nGraphLine == DS.GraphLineType.Line)
               {
                  float fTemp = (float)(m_nBFPt1X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP6 = (int)(fTemp + 0.5);
                  fTemp = (float)(m_nBFPt2X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP8 = (int)(fTemp + 0.5);

                  ed.nP4 = Reading_Line_GetIndex(new System.Drawing.Point(m_nBFPt1X, m_nBFPt1Y));
                  ed.nP5 = Reading_Line_GetIndex(new System.Drawing.Point(m_nBFPt2X, m_nBFPt2Y));
               }
               else
               {
                  float fTemp = (float)(m_nBFPt1X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft + 1) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP6 = (int)(fTemp + 0.5);
                  fTemp = (float)(m_nBFPt2X - m_rectGraphArea.Left) * (float)(m_nZoomXRight - m_nZoomXLeft + 1) / (float)m_rectGraphArea.Width + m_nZoomXLeft;
                  ed.fP8 = (int)(fTemp + 0.5);

                  ed.nP4 = Reading_Bar_GetIndex(new System.Drawing.Point(m_nBFPt1X, m_nBFPt1Y));
                  ed.nP5 = Reading_Bar_GetIndex(new System.Drawing.Point(m_nBFPt2X, m_nBFPt2Y));
               }

               break;
            }
            case DS.GraphAxisType.Sensor:
            {
					fClicked = (float)(m_nBFPt1X - m_rectGraphArea.Left) / (float)m_rectGraphArea.Width;
					ed.fP6 = (m_fMaxX[m_nBFXAxisChannel] - m_fMinX[m_nBFXAxisChannel]) * fClicked + m_fMinX[m_nBFXAxisChannel];
					fClicked = (float)(m_nBFPt2X - m_rectGraphArea.Left) / (float)m_rectGraphArea.Width;
					ed.fP8 = (m_fMaxX[m_nBFXAxisChannel] - m_fMinX[m_nBFXAxisChannel]) * fClicked + m_fMinX[m_nBFXAxisChannel];

           			ed.nP4 = 0;
					ed.nP5 = ((ChannelInfo)DS.alChannelInfo[m_nBFYAxisChannel]).nDataSize;

               break;
            }
         }

         if(SomethingHappening != null)
         {
            SomethingHappening(this, ed);
         }
      }

      /// <summary>
      /// Builds the fit context menu with a single delete item whose text comes from MT.LU. Closing
      /// the menu repaints the control.
      /// </summary>
      private void CreateBestFitMenu()
		{
			m_menuBestFit = new ContextMenuStrip();
         m_smBestFitDelete = new ToolStripMenuItem();
         m_smBestFitDelete.Text = MT.LU("GC_SM_S1");
         m_smBestFitDelete.Click += new EventHandler(m_smBestFitDelete_Click);

         m_menuBestFit.Items.Add(m_smBestFitDelete);

         m_menuBestFit.Closed += new ToolStripDropDownClosedEventHandler(m_menuBestFit_Closed);
		}

      private void m_menuBestFit_Closed(object sender, ToolStripDropDownClosedEventArgs e)
      {
         this.Invalidate(true);
      }

      private void ShowBestFitMenu(Point pt)
      {
         m_menuBestFit.Show(this, pt);
      }

      /// <summary>
      /// Reports deletion of the fit at m_nBFMoveIndex, the index left by the last hit test,
      /// through the event's nP1.
      /// </summary>
      private void m_smBestFitDelete_Click(object sender, EventArgs e)
      {
         EventArgsGeneralUse ed = new EventArgsGeneralUse();
         ed.nP0 = (int)ViewGraphical.SomethingHappeningEventType.BestFitDeleted;
         ed.nP1 = m_nBFMoveIndex;
         if(SomethingHappening != null)
         {
            SomethingHappening(this, ed);
         }
      }
   }
}
