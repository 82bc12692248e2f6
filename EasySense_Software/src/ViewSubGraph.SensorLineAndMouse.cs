/*
 * Handles the sensor-versus-sensor plot and the mouse input for the graph control. Drawing works
 * in two ways. Sensor_DrawLine redraws every point. Sensor_AddNewPoint_Line adds only the newest
 * point. Both go through Sensor_Line_CommonDraw, which keeps the previous pixel in
 * m_anLastX/m_anLastY so each new point can be joined to the last one. The mouse overrides send
 * clicks to different actions depending on m_nSelectionMode and on where the pointer is: the
 * Y-axis strip left of m_rectGraphArea, the X-axis strip below it, or inside it. Point selection
 * writes into the shared DS.abSelections array and reports each change through
 * SelectionHasChanged. A short timer delays drag-selection so that a simple click is not treated
 * as a drag.
 */
using System;
using JalreNex;
using System.Windows.Forms;
using System.Drawing;

namespace EasySense_Software
{
    public partial class ViewSubGraph : UserControl
    {
        /// <summary>
        /// Returns the sample index whose time is nearest the mouse X position, or int.MaxValue
        /// when the pointer lies past the last sample's time. First, pt.X is mapped linearly into
        /// ticks between m_tsZoomXLeft and m_tsZoomXRight. Next, the first index whose time is at
        /// or after that point is found, and it is then compared with the index just before it in
        /// pixels. Example: a zoom of 0–10 s, a 100-pixel area starting at 0, 1 s samples and a
        /// mouse at x=34 give 3.4 s. Index 4 (x=40) is found first, but index 3 (x=30) is closer,
        /// so 3 is returned.
        /// </summary>
        private int Time_Line_GetIndex(Point pt)
        {
            //this function uses mouse x position to get nearest point index for time

            //logical coords of mouse pt

            long lt = (long)((float)(pt.X - m_rectGraphArea.Left) * (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) / (float)m_rectGraphArea.Width) + m_tsZoomXLeft.Ticks;

            //get maximum size of channels
            int nMax = 0;
            // The search must cover the longest channel, because channels can hold different
            // numbers of samples.
            int i;
            for (i = 0; i < DS.NumChannels; i++)
            {
                nMax = Math.Max(nMax, ((ChannelInfo)DS.alChannelInfo[i]).nDataSize);
            }

            //search for first index its ticks are > lt
            int nMin = int.MaxValue;
            // This is a linear scan, so its cost grows with the number of samples. It stops at the
            // first time that reaches lt, which relies on sample times increasing with the index.
            for (i = 0; i < nMax; i++)
            {
                long lt2;                
                // In continuous mode a sample's time is implied by its index times the fixed
                // interval. In buffered mode each sample carries its own timestamp.
                if (DS.nDataMode == DS.DataModeType.Continuous)
                {
                    lt2 = DS.tsInterval.Ticks * i;
                }
                else //(DS.nDataMode == DS.DataModeType.Buffered)
                {
                    lt2 = DS.atsTimeStamps[i].Ticks;
                }

                if (lt2 >= lt)
                {
                    nMin = i;
                    break;
                }
            }

            // Index 0 has no earlier neighbour, and int.MaxValue means nothing was found, so the
            // neighbour check is skipped in both cases.
            if (nMin != int.MaxValue && nMin != 0)
            {
                //test neighbour for closer x position:
                long lt2;                
                if (DS.nDataMode == DS.DataModeType.Continuous)
                {
                    lt2 = DS.tsInterval.Ticks * nMin;
                }
                else //(DS.nDataMode == DS.DataModeType.Buffered)
                {
                    lt2 = DS.atsTimeStamps[nMin].Ticks;
                }

                // This is the reverse of the mapping at the top: ticks are turned back into a
                // pixel column, so the two candidates are compared on screen and not in time.
                int nX = (int)(((lt2 - m_tsZoomXLeft.Ticks) * m_rectGraphArea.Width / (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks)) + m_rectGraphArea.Left);

                if (DS.nDataMode == DS.DataModeType.Continuous)
                {
                    lt2 = DS.tsInterval.Ticks * (nMin - 1);
                }
                else //(DS.nDataMode == DS.DataModeType.Buffered)
                {
                    lt2 = DS.atsTimeStamps[nMin - 1].Ticks;
                }

                int nX2 = (int)(((lt2 - m_tsZoomXLeft.Ticks) * m_rectGraphArea.Width / (m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks)) + m_rectGraphArea.Left);

                // When the two distances are equal, the later index nMin is kept.
                if (Math.Abs(nX2 - pt.X) < Math.Abs(nX - pt.X))
                {
                    nMin--;
                }
            }

            return nMin;
        }
        /// <summary>
        /// Redraws the whole sensor-versus-sensor trace. Sample i of the current X channel gives
        /// the horizontal position, and sample i of the current Y channel gives the vertical
        /// position.
        /// </summary>
        private void Sensor_DrawLine(Graphics g, Rectangle rect)
        {
            if (DS.NumChannels == 0)
            {
                return;
            }

            // Clearing the flag stops the first point from being joined to a pixel left over from
            // an earlier paint.
            m_abHoldingLast[0] = false;

            int nSizeX = ((ChannelInfo)DS.alChannelInfo[m_nCurrentXChannel]).nDataSize;
            // Only indexes that exist in both channels can be plotted. For example, 50 X samples
            // and 48 Y samples plot 48 points.
            int nSizeY = ((ChannelInfo)DS.alChannelInfo[m_nCurrentYChannel]).nDataSize;
            //don't always want to plot to the right of the graph area:
            int nSize = Math.Min(nSizeX, nSizeY);

            int nThickness;
            // At level 0, both the line and the cross pen are drawn twice as wide.
            if (LevelOptions.Level == 0)
            {
                nThickness = 2;
            }
            else
            {
                nThickness = 1;
            }

            // The line width scales with DS.nGraphLineThickness, while the cross pen uses only the
            // level factor. So a thickness of 0 still leaves the crosses visible.
            Pen pen = new Pen(DS.GetChannelColour(m_nCurrentYChannel), (float)DS.nGraphLineThickness * nThickness);
            Pen penCross = new Pen(DS.GetChannelColour(m_nCurrentYChannel), (float)nThickness);

            for (int i = 0; i < nSize; i++)
            {
                Sensor_Line_CommonDraw(g, i, rect, pen, penCross);
            }
        }
        /// <summary>
        /// Draws only the newest point, using the last pixel stored by the previous draw to join
        /// it. A point is drawn only when its index exists in both channels.
        /// </summary>
        private void Sensor_AddNewPoint_Line(Graphics g, Rectangle rect)
        {
            bool bUpdatingX = ((ChannelInfo)DS.alChannelInfo[m_nCurrentXChannel]).bUpdating;
            bool bUpdatingY = ((ChannelInfo)DS.alChannelInfo[m_nCurrentYChannel]).bUpdating;

            int nSizeX = ((ChannelInfo)DS.alChannelInfo[m_nCurrentXChannel]).nDataSize - 1;
            int nSizeY = ((ChannelInfo)DS.alChannelInfo[m_nCurrentYChannel]).nDataSize - 1;

            int nIndex;

            // If neither channel is receiving data, there is nothing new to add.
            if (!bUpdatingX && !bUpdatingY)
            {
                return;
            }
            else
            {
                // When both channels are updating, the newest X index is used.
                if (bUpdatingX && bUpdatingY == true)
                {
                    nIndex = nSizeX;
                }
                else if (bUpdatingX && !bUpdatingY)
                {
                    // When only X is updating, its new sample is drawn only if the Y channel
                    // already has a value at that index. For example, with X at index 10 and Y at
                    // 9, nothing is drawn yet.
                    if (nSizeX <= nSizeY)
                    {
                        nIndex = nSizeX;
                    }
                    else
                    {
                        return;
                    }
                }
                else if (!bUpdatingX && bUpdatingY == true)
                {
                    // This mirrors the case above: a new Y sample waits until the X channel has
                    // reached the same index.
                    if (nSizeY <= nSizeX)
                    {
                        nIndex = nSizeY;
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("program bug");
                    return;
                }
            }

            int nThickness;
            if (LevelOptions.Level == 0)
            {
                nThickness = 2;
            }
            else
            {
                nThickness = 1;
            }

            // The pens are built the same way as in Sensor_DrawLine, so incremental points match a
            // full redraw.
            Pen pen = new Pen(DS.GetChannelColour(m_nCurrentYChannel), (float)DS.nGraphLineThickness * nThickness);
            Pen penCross = new Pen(DS.GetChannelColour(m_nCurrentYChannel), (float)nThickness);

            Sensor_Line_CommonDraw(g, nIndex, rect, pen, penCross);
        }
        /// <summary>
        /// Plots one sample pair as a cross and joins it to the previously plotted pixel. The
        /// shared state lives in slot 0 of m_anLastX, m_anLastY and m_abHoldingLast.
        /// </summary>
        private void Sensor_Line_CommonDraw(Graphics g, int nIndex, Rectangle rect, Pen penLine, Pen penCross)
        {
            float fY = DS.GetChannelData(m_nCurrentYChannel, nIndex);
            float fX = DS.GetChannelData(m_nCurrentXChannel, nIndex);
            // A NaN in either channel skips the point without clearing m_abHoldingLast. As a
            // result, the next valid point is joined straight to the last valid one across the
            // gap.
            if (float.IsNaN(fY) || float.IsNaN(fX))
            {
                return;
            }

            // The divisor is min minus max, which is negative, so larger values sit higher on
            // screen. The minimum maps to rect.Bottom and the maximum maps to rect.Top. Example: a
            // range of 0–10, a height of 200 and a bottom of 250 put the value 5 at
            // 5*200/(-10)+250 = 150.
            int nY = (int)((fY - m_fMinY[m_nCurrentYChannel]) * rect.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);
            int nX = (int)((fX - m_fMinX[m_nCurrentXChannel]) * rect.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel]) + rect.Left);

            DrawCross(g, penCross, nX, nY);

            // No segment is drawn for the first point or when the line thickness is 0, but the
            // position is still recorded.
            if (m_abHoldingLast[0] && DS.nGraphLineThickness > 0)
            {
                g.DrawLine(penLine, m_anLastX[0], m_anLastY[0], nX, nY);
            }
            m_anLastX[0] = nX;
            m_anLastY[0] = nY;
            m_abHoldingLast[0] = true;
        }
        /// <summary>
        /// Draws the X-axis scale for sensor mode at height nY. The minimum and maximum values are
        /// labelled at the ends of the area, then ticks, labels and optional grid lines are drawn
        /// at each multiple of the interval between them.
        /// </summary>
        private void Sensor_DrawXAxisLine(Graphics g, Rectangle rect, int nY)
        {
            if (DS.NumChannels == 0)
            {
                return;
            }

            string str;
            // Uses the larger of the channel's own decimals and the decimals suited to the chosen
            // interval. This keeps small intervals such as 0.25 from being rounded away in the
            // labels.
            int nDecimates = DS.GetChannelDecimals(m_nCurrentXChannel);

            float fLength = m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel];
            float fInterval;
            int nStandardDecimates;
            DS.GetInterval(fLength, out fInterval, out nStandardDecimates);
            nDecimates = Math.Max(nDecimates, nStandardDecimates);

            str = DS.fToS(m_fMinX[m_nCurrentXChannel], nDecimates);
            SizeF sizeF = g.MeasureString(str, m_Font);
            // Adding 0.5 before truncating rounds the measured text size to the nearest pixel.
            Size sizeLabel = new Size((int)(sizeF.Width + 0.5f), (int)(sizeF.Height + 0.5f));
            Point pointLabel = new Point(rect.Left - (sizeLabel.Width / 2), nY + 5);
            g.DrawString(str, m_Font, Brushes.Black, pointLabel.X, pointLabel.Y);
            // The pixel rectangles of the end labels are kept so that inner tick labels which
            // would overlap them can be skipped.
            m_rectMinLocation = new Rectangle(pointLabel.X, pointLabel.Y, sizeLabel.Width, sizeLabel.Height);

            str = DS.fToS(m_fMaxX[m_nCurrentXChannel], nDecimates);
            sizeF = g.MeasureString(str, m_Font);
            sizeLabel = new Size((int)(sizeF.Width + 0.5f), (int)(sizeF.Height + 0.5f));
            pointLabel = new Point(rect.Right - (sizeLabel.Width / 2), nY + 5);
            g.DrawString(str, m_Font, Brushes.Black, pointLabel.X, pointLabel.Y);
            m_rectMaxLocation = new Rectangle(pointLabel.X, pointLabel.Y, sizeLabel.Width, sizeLabel.Height);

			// This gives the first multiple of fInterval strictly above the minimum. Example: min
			// 0.3 and interval 0.5 give floor(0.8/0.5)*0.5 = 0.5. Min 1.0 gives 1.5, so a minimum
			// that is already a multiple gets no inner tick, only its end label.
			float fValue = (float)(Math.Floor((m_fMinX[m_nCurrentXChannel] + fInterval) / fInterval) * fInterval);
            float fValueTest = fValue;

            float fValue2;
            int nXX;

            // Draws the grid line one interval before the first tick, and its half-step line in
            // Fine mode, when they fall inside the area. This covers a minimum that lies on or
            // just after a grid multiple.
            if (DS.nGraphGrid != DS.GraphGridType.None)
            {
                fValueTest = fValue - fInterval;
                nXX = (int)(((fValueTest - m_fMinX[m_nCurrentXChannel]) * rect.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel])) + rect.Left);
                if (nXX >= rect.Left)
                {
                    g.DrawLine(Pens.LightGray, nXX, rect.Top, nXX, rect.Bottom);
                }

                if (DS.nGraphGrid == DS.GraphGridType.Fine)
                {
                    fValue2 = fValueTest + (fInterval / 2);
                    nXX = (int)(((fValue2 - m_fMinX[m_nCurrentXChannel]) * rect.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel])) + rect.Left);
                    if (nXX >= rect.Left)
                    {
                        g.DrawLine(Pens.LightGray, nXX, rect.Top, nXX, rect.Bottom);
                    }
                }
            }

            // Each pass draws one tick at fValue. The loop stops before reaching the maximum, so
            // the maximum itself is never drawn as an inner tick.
            while (fValue < m_fMaxX[m_nCurrentXChannel])
            {
                int nX = (int)(((fValue - m_fMinX[m_nCurrentXChannel]) * rect.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel])) + rect.Left);
                if (DS.nGraphGrid != DS.GraphGridType.None)
                {
                    g.DrawLine(Pens.LightGray, nX, rect.Top, nX, rect.Bottom);
                }

                if (DS.nGraphGrid == DS.GraphGridType.Fine)
                {
                    fValue2 = fValue + (fInterval / 2);
                    nXX = (int)(((fValue2 - m_fMinX[m_nCurrentXChannel]) * rect.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel])) + rect.Left);
                    // The half-step line can pass the right edge, so it is drawn only when it
                    // stays inside the area.
                    if (nXX <= rect.Right)
                    {
                        g.DrawLine(Pens.LightGray, nXX, rect.Top, nXX, rect.Bottom);
                    }
                }

                // The tick mark runs 5 pixels down from the axis, and the labels start at that
                // same offset.
                g.DrawLine(Pens.Black, nX, nY, nX, nY + 5);

                str = DS.fToS(fValue, nDecimates);
                sizeF = g.MeasureString(str, m_Font);
                sizeLabel = new Size((int)(sizeF.Width + 0.5f), (int)(sizeF.Height + 0.5f));
                pointLabel = new Point(nX - (sizeLabel.Width / 2), nY + 5);
                Rectangle rectTest = new Rectangle(pointLabel.X, pointLabel.Y, sizeLabel.Width, sizeLabel.Height);
                // Inner labels that touch either end label are not drawn, but their tick and grid
                // lines still are.
                if (!rectTest.IntersectsWith(m_rectMinLocation) && !rectTest.IntersectsWith(m_rectMaxLocation))
                {
                    g.DrawString(str, m_Font, Brushes.Black, pointLabel.X, pointLabel.Y);
                }
                // The last tick drawn is remembered so the closing grid line can be placed one
                // interval after it.
                fValueTest = fValue;
                fValue += fInterval;
            }

            if (DS.nGraphGrid != DS.GraphGridType.None)
            {
                // Adds the grid line at the first multiple at or beyond the maximum, when it still
                // lies within the area. This is where a maximum that is an exact multiple gets its
                // line.
                fValueTest += fInterval;
                nXX = (int)(((fValueTest - m_fMinX[m_nCurrentXChannel]) * rect.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel])) + rect.Left);
                if(nXX <= rect.Right)
                {
                    g.DrawLine(Pens.LightGray, nXX, rect.Top, nXX, rect.Bottom);
                }
            }
        }
        /// <summary>
        /// Draws a full-width and full-height crosshair through the stored point
        /// (m_fSensorVSensorX, m_fSensorVSensorY). On screen it uses GDI with an XOR pen; when
        /// printing it uses GDI+ with the highlight pen.
        /// </summary>
        private void Sensor_DrawHighlights_Line(Graphics g, Rectangle rectGraphArea, DrawDestType drawDest)
        {
            //used interally

            //draws highlight cross

            if (!m_bIntialised || m_abSelCopy.Length != DS.abSelections.Length)
            {
                return;
            }

            if (DS.NumChannels == 0)
            {
                return;
            }

            // The stored crosshair value belongs to a particular pair of axes. After the user
            // cycles to other channels it would point to the wrong place, so nothing is drawn.
            if (m_nCurrentXChannel != m_nSensorVSensorXChan || m_nCurrentYChannel != m_nSensorVSensorYChan)
            {
                return;
            }

            IntPtr dc = IntPtr.Zero;
            IntPtr brush = IntPtr.Zero;
            IntPtr brushOld = IntPtr.Zero;
            IntPtr pen = IntPtr.Zero;
            IntPtr penOld = IntPtr.Zero;

            Region regOld = new Region();

            int nColor;
            if (drawDest == DrawDestType.ToScreen)
            {
                //Windows pen and brush can be created with IntPtr
                dc = g.GetHdc();
                // The system colour returned for index 13 is the base colour for the crosshair.
                nColor = Win32.GetSysColor(13);
                // XOR with 16777215 (0xFFFFFF) inverts each of the red, green and blue bytes of
                // that colour.
                nColor = nColor ^ 16777215;
                brush = Win32.CreateSolidBrush(nColor);
                brushOld = Win32.SelectObject(dc, brush);
                pen = Win32.CreatePen(Win32.PenStyle.PS_SOLID, 1, nColor);
                penOld = Win32.SelectObject(dc, pen);

                // With the XOR raster operation, drawing the same crosshair twice in the same
                // place restores the original pixels.
                Win32.SetROP2(dc, Win32.ROP.R2_XORPEN);

                // GDI region rectangles exclude their right and bottom edges, so 1 is added to
                // keep the border pixels drawable. The device context keeps its own copy of the
                // clip region, so the handle can be deleted straight away.
                IntPtr reg = Win32.CreateRectRgn(rectGraphArea.X, rectGraphArea.Y, rectGraphArea.Right + 1, rectGraphArea.Bottom + 1);
                Win32.SelectClipRgn(dc, reg);
                Win32.DeleteObject(reg);
            }
            else
            {
                //DrawDestType.ToPrinter             
                //Region class can be used to set clipping rectangle         
                regOld = g.Clip;

                Rectangle rect = new Rectangle(rectGraphArea.X, rectGraphArea.Y, rectGraphArea.Width + 1, rectGraphArea.Height + 1);
                Region reg = new Region(rect);
                g.Clip = reg;
            }

            // These use the same value-to-pixel mappings as Sensor_Line_CommonDraw, including the
            // negative Y divisor, so the crosshair lines up with the plotted points.
            int nX = (int)((m_fSensorVSensorX - m_fMinX[m_nCurrentXChannel]) * rectGraphArea.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel]) + rectGraphArea.Left);
            int nY = (int)((m_fSensorVSensorY - m_fMinY[m_nCurrentYChannel]) * rectGraphArea.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rectGraphArea.Bottom);

            if (drawDest == DrawDestType.ToScreen)
            {
                DrawLine(dc, new Point(nX, rectGraphArea.Top), new Point(nX, rectGraphArea.Bottom + 1));
                DrawLine(dc, new Point(rectGraphArea.Left, nY), new Point(rectGraphArea.Right + 1, nY));
            }
            else
            {
                g.DrawLine(SystemPens.Highlight, nX, rectGraphArea.Top, nX, rectGraphArea.Bottom);
                g.DrawLine(SystemPens.Highlight, rectGraphArea.Left, nY, rectGraphArea.Right, nY);
            }

            // The original GDI objects are selected back before the new ones are deleted. The HDC
            // is released last, because the Graphics object cannot be used again until ReleaseHdc
            // is called.
            if (drawDest == DrawDestType.ToScreen)
            {           
                Win32.SelectObject(dc, brushOld);
                Win32.DeleteObject(brush);
                Win32.SelectObject(dc, penOld);
                Win32.DeleteObject(pen);
                g.ReleaseHdc(dc);
            }
            else
            {            
                g.Clip = regOld;
            }
        }
        /// <summary>
        /// Zooms every channel's X and Y range to the rectangle from p1 to p2, given in screen
        /// pixels. The new ranges are checked first and all written only if every one is valid. It
        /// returns false, changing nothing, if any channel's span would fall below 0.0001.
        /// </summary>
        private bool Sensor_ZoomInLine(Point p1, Point p2)
        {
            // These are the fractions of the area's width where the two X corners lie. Example: a
            // 200-pixel area starting at 50 with p1.X=100 and p2.X=150 gives 0.25 and 0.5, so a
            // range of 0–100 becomes 25–50.
            float fLeft = (float)(p1.X - m_rectGraphArea.Left) / (float)m_rectGraphArea.Width;
            float fRight = (float)(p2.X - m_rectGraphArea.Left) / (float)m_rectGraphArea.Width;

            float[] afMinX = new float[m_fMinX.Length];
            float[] afMaxX = new float[m_fMaxX.Length];

            int i;
            for (i = 0; i < m_fMinX.Length; i++)
            {
                afMinX[i] = ((m_fMaxX[i] - m_fMinX[i]) * fLeft) + m_fMinX[i];
                afMaxX[i] = ((m_fMaxX[i] - m_fMinX[i]) * fRight) + m_fMinX[i];

                // Rejecting here, before anything is written, means a partly applied zoom can
                // never leave some channels zoomed and others not.
                if (Math.Abs(afMaxX[i] - afMinX[i]) < 0.0001)
                {
                    return false;
                }
            }

            // Screen Y grows downward, so p2 gives the lower fraction and p1 the upper one.
            float fBottom = (float)(m_rectGraphArea.Bottom - p2.Y) / (float)m_rectGraphArea.Height;
            float fTop = (float)(m_rectGraphArea.Bottom - p1.Y) / (float)m_rectGraphArea.Height;

            float[] afminY = new float[m_fMinY.Length];
            float[] afmaxY = new float[m_fMaxY.Length];

            for (i = 0; i < m_fMinY.Length; i++)
            {
                afminY[i] = ((m_fMaxY[i] - m_fMinY[i]) * fBottom) + m_fMinY[i];
                afmaxY[i] = ((m_fMaxY[i] - m_fMinY[i]) * fTop) + m_fMinY[i];

                if (Math.Abs(afmaxY[i] - afminY[i]) < 0.0001)
                {
                    return false;
                }
            }

            for (i = 0; i < m_fMinX.Length; i++)
            {
                m_fMinX[i] = afMinX[i];
                m_fMaxX[i] = afMaxX[i];
            }

            for (i = 0; i < m_fMinY.Length; i++)
            {
                m_fMinY[i] = afminY[i];
                m_fMaxY[i] = afmaxY[i];
            }

            // The scale bounds are narrowed by the same fractions so they stay in step with the
            // per-channel ranges.
            float fMinScaleX = ((m_fXMaxScale - m_fXMinScale) * fLeft) + m_fXMinScale;
            float fMaxScaleX = ((m_fXMaxScale - m_fXMinScale) * fRight) + m_fXMinScale;
            m_fXMinScale = fMinScaleX;
            m_fXMaxScale = fMaxScaleX;

            float fMinScaleY = ((m_fYMaxScale - m_fYMinScale) * fBottom) + m_fYMinScale;
            float fMaxScaleY = ((m_fYMaxScale - m_fYMinScale) * fTop) + m_fYMinScale;
            m_fYMinScale = fMinScaleY;
            m_fYMaxScale = fMaxScaleY;

            return true;
        }

        /// <summary>
        /// Sends a press to an action based on the mouse button, the current m_nSelectionMode and
        /// the region of the control that was clicked. The base handler is called last, so outside
        /// MouseDown subscribers run after this handling.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The press position is saved for ViewSubGraph_DoubleClick, whose event arguments
            // carry no coordinates.
            m_pointMouse = new Point(e.X, e.Y);

            switch (e.Button)
            {
                case MouseButtons.Left:
                    switch (m_nSelectionMode)
                    {
                        case SelectionModeType.Selection:
                            // This is the strip left of the graph area, within its vertical span:
                            // the Y-axis label zone.
                            if (e.X < m_rectGraphArea.X && e.Y >= m_rectGraphArea.Y && e.Y <= m_rectGraphArea.Bottom)
                            {
                                this.CycleYAxis();
                            }
                            else if (e.Y > m_rectGraphArea.Bottom && e.X >= m_rectGraphArea.X && e.X <= m_rectGraphArea.Right)
                            {
                                if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
                                {
                                    CycleXAxis();
                                }
                                else if (DS.nGraphAxis == DS.GraphAxisType.Time)
                                {
                                    TimeFormatChange();
                                }
                            }                           
                            else if (m_rectGraphArea.Contains(e.X, e.Y))
                            {
                                // While scope mode is running, clicks in the area are ignored.
                                if (DS.nProgMode == DS.ProgramModeType.Graph_Scope && DS.bRunning == true)
                                {
                                    //do nothing
                                }
                                else
                                {
                                    if (DS.nProgMode == DS.ProgramModeType.Graph_Snapshot && DS.bRunning == true)
                                    {
                                        System.EventArgs eae = new System.EventArgs();
                                        if (ClickOnGraphArea != null)
                                        {
                                            ClickOnGraphArea(this, eae);
                                        }
                                    }
                                    else
                                    {
                                        // Hits are tested in priority order: text boxes first,
                                        // then best-fit lines, then data points.
                                        if (this.MousedownTestForTextBox(new Point(e.X, e.Y)) != -1)
                                        {
                                            this.TextBoxMove_MouseDown(new Point(e.X, e.Y));
                                        }
                                        else
                                        {
                                            if (this.MousedownTestForBestFit(new Point(e.X, e.Y)) == true)
                                            {
                                                this.BestFitMove_MouseDown(new Point(e.X, e.Y));
                                            }
                                            else
                                            {
                                                // A drag begins only after the timer's first tick,
                                                // which comes after 100 ms, and only if
                                                // TestSelection reset the selection to a single
                                                // point. A quick click is released before then and
                                                // never becomes a drag.
                                                if (TestSelection(new Point(e.X, e.Y)) == true)
                                                {
                                                    //BeginDrag;
                                                    m_bInDrag = false;
                                                    m_timerDrag = new System.Windows.Forms.Timer();
                                                    m_timerDrag.Tick += new System.EventHandler(m_timerDrag_Tick);
                                                    m_timerDrag.Interval = 100;
                                                    m_timerDrag.Enabled = true;
                                                }
                                            }
                                        }                                        
                                    }
                                    
                                    
                                }                               
                            }
                            else
                            {
                                // Clicking elsewhere, such as above the area, clears the selection
                                // unless scope mode is running.
                                if (DS.nProgMode == DS.ProgramModeType.Graph_Scope && DS.bRunning == true)
                                {
                                    //do nothing
                                }
                                else
                                {
                                    UnSelectAll();
                                }
                            }
                            break;

                        case SelectionModeType.DifferenceFirstPoint:
                            if (m_rectGraphArea.Contains(e.X, e.Y))
                            {
                                if (DS.nProgMode == DS.ProgramModeType.Graph_Scope && DS.bRunning == true)
                                {
                                    //do nothing
                                }
                                else
                                {
                                    // The event is raised only when TestSelection returns true,
                                    // which means the click made a single-point selection.
                                    if (TestSelection(new Point(e.X, e.Y)))
                                    {
                                        EventArgsGeneralUse eaZX = new EventArgsGeneralUse();
                                        // This value is passed as the event parameter to SomethingHappening
                                        // handlers.
                                        eaZX.nP0 = 13;
                                        if (SomethingHappening != null)
                                        {
                                            SomethingHappening(this, eaZX);
                                        }                                        
                                    }
                                }
                            }                            
                            break;

                        case SelectionModeType.Zooming:
                            zoom_MouseP1(new Point(e.X, e.Y));
                            break;

                        case SelectionModeType.Predict:
                            predict_MouseDown(e);
                            break;

                        case SelectionModeType.TextPoint:
                            SetTextPoint(new Point(e.X, e.Y));
                            break;

                        case SelectionModeType.TextBox:
                            SetTextBox();
                            break;

                        case SelectionModeType.BestFitPt1:
                            BestFitPt1_MouseDown(e);
                            break;

                        case SelectionModeType.BestFitPt2:
                            BestFitPt2_MouseDown(e);
                            break;
                    }
                    break;

                case MouseButtons.Right:
                    RightMouseAction(e.X, e.Y);
                    break;
            }

            base.OnMouseDown(e);
        }



        /// <summary>
        /// Handles a right click in priority order: a text box menu, then a best-fit line menu,
        /// then the Y-axis or X-axis settings events by region, and otherwise the general menu.
        /// </summary>
        private void RightMouseAction(int nX, int nY)
        {
            if (MousedownTestForTextBox(new Point(nX, nY)) != -1)
            {
                ShowTextMenu(new Point(nX, nY));
            }
            else
            {
                if (MousedownTestForNearBestFitLine(new Point(nX, nY)))
                {
                    ShowBestFitMenu(new Point(nX, nY));
                }
                else
                {
                    if (nX < m_rectGraphArea.X && nY >= m_rectGraphArea.Y && nY <= m_rectGraphArea.Bottom)
                    {
                        if (ShowSensorAxisLimit != null)
                        {
                            ShowSensorAxisLimit(this, new System.EventArgs());
                        }
                    }
                    else if (nY > m_rectGraphArea.Bottom && nX >= m_rectGraphArea.X && nX <= m_rectGraphArea.Right)
                    {
                        if (ShowXAxisDialogue != null)
                        {
                            ShowXAxisDialogue(this, new System.EventArgs());
                        }
                    }
                    else
                    {
                        ShowMenu(nX, nY);
                    }
                }
            }
        }

        /// <summary>
        /// Passes pointer movement to the handler for the current selection mode.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            switch (m_nSelectionMode)
            {
                case SelectionModeType.Selection:
                    // In the Values and Gradient analysis modes, mouse movement drives the
                    // analysis readout, and drag-selection is not extended.
                    if (DS.nAnalysisMode == DS.AnalysisModeType.Values || DS.nAnalysisMode == DS.AnalysisModeType.Gradient)
                    {                        
                        this.DoAnalysis_MouseMove(new Point(e.X, e.Y));
                    }                    
                    else if (m_bInDrag == true)
                    {
                        DragMove(new Point(e.X, e.Y));
                    }
                    break;

                case SelectionModeType.Zooming:
                    this.zoom_MouseMove(new Point(e.X, e.Y));
                    break;

                case SelectionModeType.Predict:
                    predict_MouseMove(e);
                    break;

                case SelectionModeType.TextBox:                    
                case SelectionModeType.TextMove:
                    this.text_MouseMove(e);
                    break;

                case SelectionModeType.BestFitPt2:
                    BestFitPt2_MouseMove(e);
                    break;

                case SelectionModeType.BestFitMove:
                    BestFitMove_MouseMove(e);
                    break;
            }

            base.OnMouseMove(e);
        }
        /// <summary>
        /// Ends a drag or zoom, or a text or best-fit move, depending on the current selection
        /// mode.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (m_nSelectionMode)
            {
                case SelectionModeType.Selection:
                    // This also cancels a drag timer that is still pending, so a click released
                    // within 100 ms never starts a drag.
                    this.Drag_Off();
                    break;

                case SelectionModeType.Zooming:
                    zoom_MouseP2(new Point(e.X, e.Y));
                    break;

                case SelectionModeType.TextMove:
                    this.TextMoveMouseUp();
                    break;

                case SelectionModeType.BestFitMove:
                    this.BestFitMoveMouseUp();
                    break;
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Moves the Y axis to the next visible channel after the current one, wrapping around. If
        /// no channel is visible it falls back to channel 0, then repaints.
        /// </summary>
        private void CycleYAxis()
        {
            if (DS.NumChannels == 0)
            {
                return;
            }

            int nVisibles = 0;
            int i;
            for (i = 0; i < m_abVisible.Length; i++)
            {
                if(m_abVisible[i])
                {
                    nVisibles++;
                }
            }

            if(nVisibles > 0)
            {
                // Takes at most m_abVisible.Length steps. If the current channel is the only
                // visible one, a full lap brings it back to itself. Example: visibility [T,F,T]
                // from channel 0 passes 1 and stops at 2.
                for (i = 0; i < m_abVisible.Length; i++)
                {
                    m_nCurrentYChannel = (m_nCurrentYChannel + 1) % m_abVisible.Length;
                    if(m_abVisible[m_nCurrentYChannel])
                    {
                        break;
                    }
                }
            }
            else
            {
                m_nCurrentYChannel = 0;
            }

            Invalidate();
        }

        private void TimeFormatChange()
        {
            if (ChangeTimeFormatEvent != null)
            {
                ChangeTimeFormatEvent(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Works the same way as CycleYAxis, but for m_nCurrentXChannel.
        /// </summary>
        private void CycleXAxis()
        {
            if (DS.NumChannels == 0)
            {
                return;
            }

            int nVisibles = 0;
            int i;
            for (i = 0; i < m_abVisible.Length; i++)
            {
                if (m_abVisible[i])
                {
                    nVisibles++;
                }
            }

            if (nVisibles > 0)
            {
                for (i = 0; i < m_abVisible.Length; i++)
                {
                    m_nCurrentXChannel = (m_nCurrentXChannel + 1) % m_abVisible.Length;
                    if (m_abVisible[m_nCurrentXChannel])
                    {
                        break;
                    }
                }
            }
            else
            {
                m_nCurrentXChannel = 0;
            }
            
            Invalidate();
        }

        /// <summary>
        /// Applies a click at pt to DS.abSelections, using the sample index under the pointer and
        /// the modifier keys. It returns true only when the selection was reset to a single point
        /// and the anchor was updated, which is when callers start a drag or raise the difference
        /// event.
        /// </summary>
        private bool TestSelection(Point pt)
        {
            if (DS.NumChannels == 0)
            {
                return false;
            }

            int nIndex = 0;            

            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                if (DS.nGraphLine == DS.GraphLineType.Line)
                {
                    nIndex = Reading_Line_GetIndex(pt);
                }
                else
                {
                    nIndex = Reading_Bar_GetIndex(pt);
                }
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Time)
            {
                nIndex = Time_Line_GetIndex(pt);             
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
            {
                // Sensor-versus-sensor plots have no index-based selection, so nothing changes and
                // no event is raised.
                return false;
            }

            int nMax = DS.GetMaxChannelSize();

            // An out-of-range index, including int.MaxValue from Time_Line_GetIndex, clears the
            // whole selection and reports -1.
            if (nIndex >= nMax)
            {
                UnSelectAll();
                return false;
            }

            bool bPreviousSelectionChanged = false;

            int i;
            // The modifier keys must match exactly, so combinations such as Ctrl+Shift change no
            // selection. The SelectionHasChanged event still fires.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.None)
            {
                for (i = 0; i < nMax; i++)
                {
                    if (i == nIndex)
                    {
                        DS.abSelections[i] = true;
                    }
                    else
                    {
                        DS.abSelections[i] = false;
                    }
                }
                m_nPreviousSelection = nIndex;
                bPreviousSelectionChanged = true;
            }
            else if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
            {
                // Control toggles only the clicked point and moves the anchor to it, leaving the
                // rest of the selection untouched.
                DS.abSelections[nIndex] = !DS.abSelections[nIndex];
                m_nPreviousSelection = nIndex;
                bPreviousSelectionChanged = false;
            }
            else if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                // Shift with no anchor, or on the anchor itself, behaves like a plain click.
                if (m_nPreviousSelection == -1 || m_nPreviousSelection == nIndex)
                {
                    for (i = 0; i < nMax; i++)
                    {
                        if (i == nIndex)
                        {
                            DS.abSelections[i] = true;
                        }
                        else
                        {
                            DS.abSelections[i] = false;
                        }
                    }
                    m_nPreviousSelection = nIndex;
                    bPreviousSelectionChanged = true;
                }
                else
                {
                    // Selects the inclusive range between the anchor and the click, and keeps the
                    // anchor. Example: anchor 3 and a Shift-click on 7 select 3 through 7, and a
                    // later Shift-click on 1 selects 1 through 3.
                    int nMin = Math.Min(nIndex, m_nPreviousSelection);
                    int nMax2 = Math.Max(nIndex, m_nPreviousSelection);

                    for (i = 0; i < nMax; i++)
                    {
                        if (i >= nMin && i <= nMax2)
                        {
                            DS.abSelections[i] = true;
                        }
                        else
                        {
                            DS.abSelections[i] = false;
                        }
                    }
                    bPreviousSelectionChanged = false;
                }
            }
            EventArgsGeneralUse ea0 = new EventArgsGeneralUse();
            ea0.nP0 = nIndex;
            if (SelectionHasChanged != null)
            {
                SelectionHasChanged(this, ea0);
            }            
            return bPreviousSelectionChanged;
        }
        /// <summary>
        /// Passes -1 to SelectionHasChanged handlers to mean nothing is selected.
        /// </summary>
        private void UnSelectAll()
        {
            int i;
            // Clears the whole array, not only the indexes up to the largest channel size.
            for (i = 0; i < DS.abSelections.Length; i++)
            {
                DS.abSelections[i] = false;                
            }
            EventArgsGeneralUse ea0 = new EventArgsGeneralUse();
            ea0.nP0 = -1;

            if (SelectionHasChanged != null)
            {
                SelectionHasChanged(this, ea0);
            }            
        }

        
        /// <summary>
        /// Extends the selection while dragging. It selects the inclusive range from the anchor
        /// m_nPreviousSelection to the index under the pointer, without moving the anchor.
        /// </summary>
        private void DragMove(Point pt)
        {
            if (DS.NumChannels == 0)
            {
                return;
            }

            int nIndex = 0;

            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                if (DS.nGraphLine == DS.GraphLineType.Line)
                {
                    nIndex = Reading_Line_GetIndex(pt);
                }
                else
                {
                    nIndex = Reading_Bar_GetIndex(pt);
                }
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Time)
            {
                nIndex = Time_Line_GetIndex(pt);
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
            {
                return;
            }

            int nMax = DS.GetMaxChannelSize();
            // Unlike TestSelection, a pointer past the last sample is clamped to the final index,
            // so dragging beyond the data keeps the selection running to its end.
            if (nIndex >= nMax)
            {
                nIndex = nMax - 1;
            }

            int nMin = Math.Min(nIndex, m_nPreviousSelection);
            int nMax2 = Math.Max(nIndex, m_nPreviousSelection);
            int i;
            for (i = 0; i < nMax; i++)
            {
                if (i >= nMin && i <= nMax2)
                {
                    DS.abSelections[i] = true;
                }
                else
                {
                    DS.abSelections[i] = false;
                }
            }

            EventArgsGeneralUse ea0 = new EventArgsGeneralUse();
            ea0.nP0 = nIndex;

            if (SelectionHasChanged != null)
            {
                SelectionHasChanged(this, ea0);
            }            
        }
       
        /// <summary>
        /// Runs once: switches on drag mode and stops and drops the timer, so later movement
        /// extends the selection.
        /// </summary>
        private void m_timerDrag_Tick(object sender, System.EventArgs e)
        {
            m_bInDrag = true;
            m_timerDrag.Enabled = false;
            m_timerDrag = null;          
        }
        /// <summary>
        /// Ends drag mode and stops any timer that has not fired yet. A later press creates a fresh
        /// timer.
        /// </summary>
        private void Drag_Off()
        {
            m_bInDrag = false;
            if (m_timerDrag != null)
            {
                m_timerDrag.Enabled = false;
                m_timerDrag = null;
            }            
        }

        private void ViewSubGraph_DoubleClick(object sender, System.EventArgs e)
        {
            // A double-click in the band above the graph area, within its horizontal span, opens
            // the title editor.
            if (m_pointMouse.Y < m_rectGraphArea.Top && m_pointMouse.X >= m_rectGraphArea.X && m_pointMouse.X <= m_rectGraphArea.Right)
            {
                ChangeTitle();
            }
        }

        /// <summary>
        /// Shows the title in an edit dialog and stores the new text only when the dialog ends with
        /// OK. Invalidate(true) then repaints the control and its child controls.
        /// </summary>
        private void ChangeTitle()
        {
            DialogEditString de = new DialogEditString(MT.LU("TITLE_S1"));
            de.strText = m_strTitle;
            if (de.ShowDialog() == DialogResult.OK)
            {
                m_strTitle = de.strText;
                this.Invalidate(true);
            }
        }
    }
}
