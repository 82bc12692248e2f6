using System; 
using System.Drawing; 
using System.Windows.Forms;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
public partial class ViewSubGraph : UserControl 
{ 
	/// <summary>
	/// Returns the pixel row of the y = 0 line for the current y channel, or the bottom or top edge
	/// when zero lies below or above the visible range. Unlike DrawXAxis, it does not push a
	/// bottom-edge result one pixel down.
	/// </summary>
	private int CalcXYIntersect(Rectangle rect)
	{ // work out where the x axis meets the y axis
		int nY;
		try
		{ // try to avoid '/0' errors etc
			if (DS.NumChannels == 0) 
			{
				nY = rect.Bottom;
			}
			else if (m_fMinY[m_nCurrentYChannel] <= 0 && 
				     m_fMaxY[m_nCurrentYChannel] >= 0)
			{ // x axis is in an intermediate position
				// The divisor (min - max) is negative, so larger values map to smaller pixel rows,
				// which are higher on screen. For example, min -5, max 15, height 200 and bottom
				// 300 give (0 + 5) * 200 / -20 + 300 = 250.
				nY = (int)((0 - m_fMinY[m_nCurrentYChannel]) * rect.Height/ 
					(m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);
				// The extra pixel keeps this result in step with the other value-to-pixel mappings
				// in this view, which do not add it.
				nY++;
			}
			else if (m_fMinY[m_nCurrentYChannel] > 0)
			{ // x axis is on bottom or below
				nY = rect.Bottom;
			}
			else if (m_fMaxY[m_nCurrentYChannel] < 0)
			{ // x axis is on top or above
				nY = rect.Y;
			}
			else
			{ // should never get here
				MessageBox.Show("program bug");
				nY = rect.Bottom;
			}
		}
		catch
		{ // try to avoid '/0' errors etc
			nY = rect.Bottom;
		}
		return nY;
	}

	/// <summary>
	/// Places the axis on the y = 0 row, or on the edge nearest to zero, then hands tick drawing to
	/// the routine for the current axis type.
	/// </summary>
	private void DrawXAxis(Graphics g,Rectangle rect)
	{ // draws x axis, calls specific routine
		//
		// work out x axis position
		//
		int nY;
		if (DS.NumChannels == 0) 
		{
			nY = rect.Bottom;
		}
		else if (m_fMinY[m_nCurrentYChannel] <= 0 && 
			m_fMaxY[m_nCurrentYChannel] >= 0)
		{ // x axis is in an intermediate position
			nY = (int)((0 - m_fMinY[m_nCurrentYChannel]) * rect.Height/ 
				(m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);
			nY++;
		}
		else if (m_fMinY[m_nCurrentYChannel] > 0)
		{ // x axis is on bottom or below
			nY = rect.Bottom;
		}
		else if (m_fMaxY[m_nCurrentYChannel] < 0)
		{ // x axis is on top or above
			nY = rect.Y;
		}
		else
		{ // should never get here
			MessageBox.Show("program bug");
			nY = rect.Bottom;
		}
		// A bottom-edge axis moves one pixel down so it sits just below the graph area instead of
		// on its last row.
		if (nY == rect.Bottom) 
		{ // appears at very bottom, need to displace
			nY++;
		}
		//
		// draw x axis
		//
		g.DrawLine(Pens.Black, rect.Left, nY + 5, rect.Left, nY);
		g.DrawLine(Pens.Black, rect.Left, nY, rect.Right, nY);
		g.DrawLine(Pens.Black, rect.Right, nY, rect.Right, nY + 5);

		if (DS.nGraphAxis == DS.GraphAxisType.Reading)
		{
			if (DS.nGraphLine == DS.GraphLineType.Line)
			{
				Reading_DrawXAxisLine(g,rect,nY);
			}
			else
			{
				Reading_DrawXAxisBar(g,rect,nY);
			}
		}
		else if (DS.nGraphAxis == DS.GraphAxisType.Time)
		{
			Time_DrawXAxisLine(g,rect,nY);
		}
		else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
		{
			Sensor_DrawXAxisLine(g,rect,nY);
		}
	}

	private void DrawDifferenceHighlight(Graphics g,Rectangle rectGraphArea)
	{
		if (DS.nGraphAxis == DS.GraphAxisType.Reading)
		{
			if (DS.nGraphLine == DS.GraphLineType.Line)
			{
				Reading_DrawDifferenceHighlight_Line(g,rectGraphArea);
			}
			else
			{
				Reading_DrawDifferenceHighlight_Bar(g,rectGraphArea);
			}
		}
		else if (DS.nGraphAxis == DS.GraphAxisType.Time)
		{
			Time_DrawDifferenceHighlight_Line(g,rectGraphArea);
		}
	}


	/// <summary>
	/// On-screen highlights are drawn with PATINVERT (XOR), so drawing the same selection a second
	/// time removes it. The old selections must therefore be redrawn from m_abSelCopy before the
	/// copy is refreshed. Swapping those two steps would erase the wrong ranges and leave stale
	/// bars behind.
	/// </summary>
	private void DrawHighlights(Graphics g,Rectangle rectGraphArea,DrawDestType drawDest)
	{
		// m_abSelCopy is dereferenced here before the null check below, so it has to exist
		// whenever m_bIntialised is true.
		if (!m_bIntialised || (m_abSelCopy.Length!=DS.abSelections.Length))
		{ // can't use it - we're not initialised or no of channels has changed
			return;
		}
		if (DS.NumChannels == 0)
		{ // can't draw anything this way - no data!
			return;
		}
		if (m_abSelCopy == null)
		{ // don't understand - possibly initialising
			return;
		}
		// clear up from previous highlighting if the draw was to the screen
		if (drawDest == DrawDestType.ToScreen)
		{
			if (m_bHightlightsDrawn)
			{
				if (DS.nGraphAxis == DS.GraphAxisType.Reading)
				{
					if (DS.nGraphLine == DS.GraphLineType.Line)
					{
						Reading_DrawHighlights_Line(g,rectGraphArea,drawDest);
					}
					else
					{
						Reading_DrawHighlights_Bar(g,rectGraphArea,drawDest);
					}
				}
				else if (DS.nGraphAxis == DS.GraphAxisType.Time)
				{
					Time_DrawHighlights_Line(g,rectGraphArea,drawDest);
				}
				else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
				{
					Sensor_DrawHighlights_Line(g,rectGraphArea,drawDest);
				}
				m_bHightlightsDrawn = false;
			}
			// copy across the selections to determine what to draw once this has been completed
			for (int i=0;i<DS.abSelections.Length;i++)
			{
				m_abSelCopy[i]=DS.abSelections[i];
			}
			// The gradient is also XOR drawn, so it is erased only when it was actually drawn.
			if (m_bGradientDrawn && DS.nGraphAxis == DS.GraphAxisType.Time)
			{ // erase then redraw
				Time_Line_DrawGradient(g,rectGraphArea,drawDest,DrawType.Erase);
			}
			m_bGradientDrawn = false;
		}
		//
		// draw selection highlights
		//
		if (DS.nGraphAxis == DS.GraphAxisType.Reading)
		{
			if (DS.nGraphLine == DS.GraphLineType.Line)
			{
				Reading_DrawHighlights_Line(g,rectGraphArea,drawDest);
			}
			else
			{
				Reading_DrawHighlights_Bar(g,rectGraphArea,drawDest);
			}
		}
		else if (DS.nGraphAxis == DS.GraphAxisType.Time)
		{
			Time_DrawHighlights_Line(g,rectGraphArea,drawDest);
		}
		else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
		{
			Sensor_DrawHighlights_Line(g,rectGraphArea,drawDest);
		}
		// Printer and bitmap output uses ordinary fills, which cannot be erased by redrawing, so
		// only screen output sets this flag.
		if (drawDest == DrawDestType.ToScreen)
		{ // this will serve as flag later on for erasure of highlighting
			m_bHightlightsDrawn = true;
		}

		if (DS.nAnalysisMode == DS.AnalysisModeType.Gradient && DS.nGraphAxis == DS.GraphAxisType.Time)
		{ // need to draw the gradient stuff as well
			Time_Line_DrawGradient(g,rectGraphArea,drawDest,DrawType.Draw);
			if (drawDest == DrawDestType.ToScreen)
			{
				m_bGradientDrawn = true;
			}
		}
	}

	private void DrawStats(Graphics g,Rectangle rectGraphArea)
	{
		if (DS.NumChannels == 0)
		{ // only do stats if we have some data!
			return;
		}
		if (!DS.bShowStatistics)
		{ // no stats required
			return;
		}
		// Each value maps to a pixel row with the same inverted-y formula as the axis. A line and
		// its label are drawn only when that row falls inside the graph area.
		ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[m_nCurrentYChannel];
        bool qMeanValid = false;
        bool qMinValid = false;
        bool qMaxValid = false;

        Pen pen = new Pen(Color.Black, 1.0F);
		pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

        // draw the line and information for the mean and min and max
        int nPosy = (int)((ci.fStatsMin - m_fMinY[m_nCurrentYChannel]) * rectGraphArea.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rectGraphArea.Bottom);
        if (nPosy >= rectGraphArea.Top && nPosy <= rectGraphArea.Bottom)
        { // only draw the line if it is within the region of interest
            g.DrawLine(pen, rectGraphArea.Left, nPosy, rectGraphArea.Right + 1, nPosy);
            qMinValid = true;
        }
        int nMaxy = (int)((ci.fStatsMax - m_fMinY[m_nCurrentYChannel]) * rectGraphArea.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rectGraphArea.Bottom);
        if (nMaxy >= rectGraphArea.Top && nMaxy <= rectGraphArea.Bottom)
        { // only draw the line if it is within the region of interest
            g.DrawLine(pen, rectGraphArea.Left, nMaxy, rectGraphArea.Right + 1, nMaxy);
            qMaxValid = true;
        }
        int nMidy = (int)((ci.fStatsMean - m_fMinY[m_nCurrentYChannel]) * rectGraphArea.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rectGraphArea.Bottom);
        if (nMidy >= rectGraphArea.Top && nMidy <= rectGraphArea.Bottom)
        { // only draw the line if it is within the region of interest
            g.DrawLine(pen, rectGraphArea.Left, nMidy, rectGraphArea.Right + 1, nMidy);
            qMeanValid = true;
        }

        SizeF sz;
        Size szm;
        Point ptm;

        int nDecimals = DS.GetChannelDecimals(m_nCurrentYChannel);

        // The standard deviation is shown with one more decimal place than the channel's own
        // values.
        string strTextSd = string.Format(JalreNex.MT.LU("GC_STAT_S1"), DS.fToS(ci.fStatsSD, nDecimals + 1));
        sz = g.MeasureString(strTextSd, m_Font);
        // The label box is the measured text rounded to whole pixels, plus a one-pixel margin on
        // each side.
        szm = new Size((int)(sz.Width + 0.5) + 2, (int)(sz.Height + 0.5) + 2);
        ptm = new Point(rectGraphArea.Right - szm.Width + 1, nMidy - szm.Height / 2);
        Rectangle rectMeanSd = new Rectangle(ptm.X, ptm.Y, szm.Width, szm.Height);
        
        string strTextMean = string.Format(JalreNex.MT.LU("GC_STAT_S2"), DS.fToS(ci.fStatsMean, nDecimals));
        sz = g.MeasureString(strTextMean, m_Font);
        szm = new Size((int)(sz.Width + 0.5) + 2, (int)(sz.Height + 0.5) + 2);
        // The mean label sits 5 pixels to the left of the SD label, on the same row.
        ptm = new Point(rectMeanSd.Left - szm.Width + 1 - 5, nMidy - szm.Height / 2);
        Rectangle rectMean = new Rectangle(ptm.X, ptm.Y, szm.Width, szm.Height);

        string strTextMin = string.Format(JalreNex.MT.LU("GC_STAT_S3"), DS.fToS(ci.fStatsMin, nDecimals));
        sz = g.MeasureString(strTextMin, m_Font);
        szm = new Size((int)(sz.Width + 0.5) + 2, (int)(sz.Height + 0.5) + 2);
        ptm = new Point(rectGraphArea.Right - szm.Width + 1, nPosy - szm.Height / 2);
        Rectangle rectMin = new Rectangle(ptm.X, ptm.Y, szm.Width, szm.Height);


        string strTextMax = string.Format(JalreNex.MT.LU("GC_STAT_S4"), DS.fToS(ci.fStatsMax, nDecimals));
        sz = g.MeasureString(strTextMax, m_Font);
        szm = new Size((int)(sz.Width + 0.5) + 2, (int)(sz.Height + 0.5) + 2);
        ptm = new Point(rectGraphArea.Right - szm.Width + 1, nMaxy - szm.Height / 2);
        Rectangle rectMax = new Rectangle(ptm.X, ptm.Y, szm.Width, szm.Height);

		// The labels are moved apart in a fixed order. Min and max first clear the mean, then each
		// clears the top or bottom edge and pushes its neighbours along. Reordering these blocks
		// changes which labels can overlap.
		if (qMeanValid)
		{
			if (qMinValid && rectMin.Top <= rectMean.Bottom)
			{ // make rectMin display below the line
				rectMin.Y = rectMean.Bottom + 1;
			}
			if (qMaxValid && rectMax.Bottom >= rectMean.Top)
			{ // make rectMax display above the line
				rectMax.Y = rectMean.Top - rectMax.Height - 1;
			}
		}

		if (qMaxValid && rectMax.Top <= rectGraphArea.Top)
		{ // make rectMax display below the line
			rectMax.Y = rectGraphArea.Top + 1;
			if (qMeanValid && rectMean.Top <= rectMax.Bottom)
			{ // make rectMean display below the rectMax
				rectMean.Y = rectMax.Bottom + 1;
                rectMeanSd.Y = rectMax.Bottom + 1;
				if (qMinValid && rectMin.Top <= rectMean.Bottom)
				{ // make rectMin display below the rectMean
					rectMin.Y = rectMean.Bottom + 1;
				}
			}
		}
		if (!qMaxValid)
		{ // this adjustment only required if we are not drawing the rectMax
			if (qMeanValid && rectMean.Top <= rectGraphArea.Top)
			{ // make rectMean display below the rectMax
				rectMean.Y = rectGraphArea.Top + 1;
                rectMeanSd.Y = rectGraphArea.Top + 1;
				if (qMinValid && rectMin.Top <= rectMean.Bottom)
				{ // make rectMin display below the rectMean
					rectMin.Y = rectMean.Bottom + 1;
				}
			}
		}
		if (qMinValid && rectMin.Bottom >= rectGraphArea.Bottom)
		{ // there is not room to display rectMin below the line, draw above
			rectMin.Y = rectGraphArea.Bottom - rectMin.Height - 1;
			if (qMeanValid && rectMean.Bottom >= rectMin.Top)
			{ // make rectMean display above the rectMin
				// This uses rectMin's height, not rectMean's, so it gives a clean stack only while
				// all label boxes have the same height.
				rectMean.Y = rectMin.Top - rectMin.Height - 1;
                rectMeanSd.Y = rectMin.Top - rectMin.Height - 1;
				if (qMaxValid && rectMax.Bottom >= rectMean.Top)
				{ // make rectMax display above the rectMean
					rectMax.Y = rectMean.Top - rectMin.Height - 1;
				}
			}
		}
		if (!qMinValid)
		{ // this adjustment only required if we are not drawing the rectMin
			if (qMeanValid && rectMean.Bottom >= rectGraphArea.Bottom)
			{ // there is not room to display rectMean below the line, draw above
				rectMean.Y = rectGraphArea.Bottom - rectMean.Height - 1;
                rectMeanSd.Y = rectGraphArea.Bottom - rectMean.Height - 1;
				if (qMaxValid && rectMax.Bottom >= rectMean.Top)
				{ // make rectMax display above the rectMean
					rectMax.Y = rectMean.Top - rectMin.Height - 1;
				}
			}
		}

        // Draw the mean and sd
        if (qMeanValid)
        {
            g.FillRectangle(Brushes.Yellow, rectMeanSd);
            g.DrawString(strTextSd, m_Font, Brushes.Black, rectMeanSd);

            g.FillRectangle(Brushes.Yellow, rectMean);
            g.DrawString(strTextMean, m_Font, Brushes.Black, rectMean);
        }

        // Draw the min and max labels
		if (qMinValid)
        {
        	g.FillRectangle(Brushes.Yellow, rectMin);
            g.DrawString(strTextMin, m_Font, Brushes.Black, rectMin);
        }
        if (qMaxValid)
        {
            g.FillRectangle(Brushes.Yellow, rectMax);
            g.DrawString(strTextMax, m_Font, Brushes.Black, rectMax);
        }

		// If on scatter graph, then do vertical line as well
	 	if (DS.nGraphAxis != DS.GraphAxisType.Sensor)
		{
			return; // finished here...
		}
		ci = (ChannelInfo)DS.alChannelInfo[m_nCurrentXChannel];

		// do x-stat on this axis
		int nPos = (int)((ci.fStatsMin - m_fMinX[m_nCurrentXChannel]) * rectGraphArea.Width/ 
			(m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel]) + rectGraphArea.Left);
		g.DrawLine(pen, nPos, rectGraphArea.Top, nPos, rectGraphArea.Bottom + 1);
		nPos = (int)((ci.fStatsMax - m_fMinX[m_nCurrentXChannel]) * rectGraphArea.Width/ 
			(m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel]) + rectGraphArea.Left);
		g.DrawLine(pen, nPos, rectGraphArea.Top, nPos, rectGraphArea.Bottom + 1);
		nPos = (int)((ci.fStatsMean - m_fMinX[m_nCurrentXChannel]) * rectGraphArea.Width/ 
			(m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel]) + rectGraphArea.Left);
		g.DrawLine(pen, nPos, rectGraphArea.Top, nPos, rectGraphArea.Bottom + 1);
	}

	/// <summary>
	/// Draws each stored best-fit line for the current axis type, together with its equation, in
	/// the channel colour.
	/// </summary>
	private void DrawBestFit(Graphics g,Rectangle rectGraphArea)
	{ // called by draw routine if appropriate
		int nX1;
		int nX2;
		int nY1;
		int nY2;
		int nLineThickness;
		long nTemp;
		foreach (BestFitInfo bfi in DS.alBestFits)
		{
			if (bfi.nGraphAxis == DS.nGraphAxis)
			{
				if (DS.nGraphAxis == DS.GraphAxisType.Sensor && bfi.nXChannel != m_nCurrentXChannel)
				{ // not on this axis, forget it
					continue;
				}
				if (!m_abVisible[bfi.nYChannel])
				{ // this channel is not visible, don't draw
					continue;
				}
				nX1 = 0;
				nX2 = 0;
				switch (DS.nGraphAxis)
				{
					case DS.GraphAxisType.Time:
						// fX1 and fX2 are in seconds. A TimeSpan tick is 100 ns, so 10,000,000
						// ticks make one second.
						nTemp = (long)(bfi.fX1 * 10000000);
						nX1 = (int)((nTemp - m_tsZoomXLeft.Ticks) * rectGraphArea.Width/ 
							(m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + rectGraphArea.Left);

						nTemp = (long)(bfi.fX2 * 10000000);
						nX2 = (int)((nTemp - m_tsZoomXLeft.Ticks) * rectGraphArea.Width/ 
							(m_tsZoomXRight.Ticks - m_tsZoomXLeft.Ticks) + rectGraphArea.Left);
						break;
					case DS.GraphAxisType.Reading:
						if (DS.nGraphLine == DS.GraphLineType.Line)
						{
							nX1 = (int)((bfi.fX1 - m_nZoomXLeft) * rectGraphArea.Width/ 
								(m_nZoomXRight - m_nZoomXLeft) + rectGraphArea.Left);
							nX2 = (int)((bfi.fX2 - m_nZoomXLeft) * rectGraphArea.Width/ 
								(m_nZoomXRight - m_nZoomXLeft) + rectGraphArea.Left);
						}
						else
						{
							// Bar mode divides the width into (right - left + 1) slots, one per
							// bar, while line mode places points on (right - left) intervals.
							nX1 = (int)((bfi.fX1 - m_nZoomXLeft) * rectGraphArea.Width/ 
								(m_nZoomXRight - m_nZoomXLeft + 1) + rectGraphArea.Left);
							nX2 = (int)((bfi.fX2 - m_nZoomXLeft) * rectGraphArea.Width/ 
								(m_nZoomXRight - m_nZoomXLeft + 1) + rectGraphArea.Left);
						}
						break;
					case DS.GraphAxisType.Sensor:
						nX1 = (int)((bfi.fX1 - m_fMinX[bfi.nXChannel]) * rectGraphArea.Width/ 
							(m_fMaxX[bfi.nXChannel] - m_fMinX[bfi.nXChannel]) + rectGraphArea.Left);
						nX2 = (int)((bfi.fX2 - m_fMinX[bfi.nXChannel]) * rectGraphArea.Width/ 
							(m_fMaxX[bfi.nXChannel] - m_fMinX[bfi.nXChannel]) + rectGraphArea.Left);
						break;
					default:
						break;
				}

				// y uses the line's own channel range, not the current y channel, because every
				// visible channel keeps its own scale.
				nY1 = (int)((bfi.fY1 - m_fMinY[bfi.nYChannel]) * rectGraphArea.Height/ 
					(m_fMinY[bfi.nYChannel] - m_fMaxY[bfi.nYChannel]) + rectGraphArea.Bottom);
				nY2 = (int)((bfi.fY2 - m_fMinY[bfi.nYChannel]) * rectGraphArea.Height/ 
					(m_fMinY[bfi.nYChannel] - m_fMaxY[bfi.nYChannel]) + rectGraphArea.Bottom);
				// Level 0 doubles every line width, here and in the plotting routines.
				if (LevelOptions.Level == 0)
				{
					nLineThickness = 2;					
				}
				else
				{
					nLineThickness = 1;
				}
				Pen pen = new Pen(DS.GetChannelColour(bfi.nYChannel), 2 * nLineThickness);
				g.DrawLine(pen, nX1, nY1, nX2, nY2);

				// draw the equation to the right of the point
				string str;
				// The sign of the constant is written as an operator, and its absolute value
				// follows it, so the text reads "y = 2x - 3" rather than "y = 2x + -3".
				if (bfi.fC < 0)
				{
					str = " - ";
				}
				else
				{
					str = " + ";
				}
				str = String.Format("y = {0}x {2} {1}", DS.fToS(bfi.fM, 3),DS.fToS(System.Math.Abs(bfi.fC), 3),str);
				// r² is shown only for computed fits, not for lines entered by hand.
				if (!bfi.bManual)
				{
					str += String.Format("  r² = {0}", 
						DS.fToS(bfi.fRR, 3));
				}
				SizeF sz = g.MeasureString("X",m_Font);
				SizeF szBestFitText = g.MeasureString(str,m_Font);
				Point ptBestFitLocation;
				int nPosX;
				int nPosY;
				// The equation is anchored at the left-hand end of the line, one "X" width to its
				// right.
				if (nX1 < nX2)
				{
					nPosX = nX1;
					nPosY = nY1;
				}
				else
				{
					nPosX = nX2;
					nPosY = nY2;
				}
				ptBestFitLocation = new Point(nPosX + (int)sz.Width, nPosY);
				Rectangle rectBestFit = new Rectangle(ptBestFitLocation.X,ptBestFitLocation.Y,
					(int)(szBestFitText.Width) + (int)(sz.Width / 2),(int)(szBestFitText.Height));
				g.FillRectangle(Brushes.Yellow, rectBestFit);
				g.DrawString(str, m_Font, Brushes.Black, rectBestFit);
			}
		}
	}

	/// <summary>
	/// Redraws every visible channel from scratch.
	/// </summary>
	private void Reading_DrawLine(Graphics g,Rectangle rect)
	{
		int nNumData;
		Pen pen;
		Pen penCrossOnly;
		int nXScale;
		
		for (int nChannel = 0; nChannel < DS.NumChannels;nChannel++)
		{
			// This reset happens before the visibility check, so hidden channels also start
			// unlinked. The first point drawn afterwards therefore gets a marker but no joining
			// line.
			m_abHoldingLast[nChannel] = false;
			if (!m_abVisible[nChannel])
			{ // skip if not visible
				continue;
			}
			nNumData = ((ChannelInfo)DS.alChannelInfo[nChannel]).nDataSize;
			if (LevelOptions.Level == 0)
			{
				nXScale = 2;					
			}
			else
			{
				nXScale = 1;
			}
			pen = new Pen(DS.GetChannelColour(nChannel),DS.nGraphLineThickness * nXScale);
			penCrossOnly = new Pen(DS.GetChannelColour(nChannel),1 * nXScale);

			for (int i=0;i<nNumData;i++)
			{
				Reading_Line_CommonDraw(g,i,nChannel,rect,pen,penCrossOnly);
			}
		}
	}

	private void Reading_AddNewPoint_Line(Graphics g,Rectangle rect)
	{ // draw the newest point of each updating channel
		int nIndex;
		Pen penLine;
		Pen penCross;
		for (int nChannel = 0; nChannel < DS.NumChannels;nChannel++)
		{
			if (!m_abVisible[nChannel])
			{ // not visible, ignore channel
				continue;
			}
			ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChannel];
			if (!ci.bUpdating)
			{
				continue;				
			}
			int nXScale;
			if (LevelOptions.Level == 0)
			{
				nXScale = 2;					
			}
			else
			{
				nXScale = 1;
			}
			penLine = new Pen(DS.GetChannelColour(nChannel),DS.nGraphLineThickness * nXScale);
			penCross = new Pen(DS.GetChannelColour(nChannel),1 * nXScale);
			// Draws only the newest sample. It links to the last position stored by the previous
			// draw, so a full Reading_DrawLine must have run since the last change of zoom or
			// size.
			nIndex = ci.nDataSize - 1;
			Reading_Line_CommonDraw(g,nIndex,nChannel,rect,penLine,penCross);
		}
	}

	private void Reading_Line_CommonDraw(Graphics g, int nIndex, int nChan, 
		Rectangle rect, Pen penLine, Pen penCross)
	{
		float fPos;
		int nPosy;
		int nPosx;

		// A NaN sample returns before the stored last position is updated. The next valid point is
		// then joined straight to the previous valid one, across the gap.
		fPos = DS.GetChannelData(nChan,nIndex);
		if (float.IsNaN(fPos))
		{ // don't do cross or link up anything, just return
			return;
		}
		nPosy = (int)((fPos - m_fMinY[nChan]) * rect.Height/ 
			(m_fMinY[nChan] - m_fMaxY[nChan]) + rect.Bottom);

		// Integer arithmetic is used, so the x position is truncated. For example, index 5, zoom 0
		// to 20 and width 400 give 5 * 400 / 20 = 100 pixels from the left edge.
		nPosx = (nIndex - m_nZoomXLeft) * rect.Width/ 
			(m_nZoomXRight - m_nZoomXLeft) + rect.Left;
		DrawCross(g, penCross, nPosx,nPosy);

		// A line thickness of 0 gives markers only.
		if (m_abHoldingLast[nChan] && DS.nGraphLineThickness > 0)
		{
			g.DrawLine(penLine, m_anLastX[nChan], m_anLastY[nChan], nPosx, nPosy);
		}
		m_anLastX[nChan] = nPosx;
		m_anLastY[nChan] = nPosy;
		m_abHoldingLast[nChan] = true;
	}

	/// <summary>
	/// Marker style comes from nGraphCrossSize: 1 to 4 select a shape, and any other value draws
	/// nothing. The marker spans 4 pixels each side of the point.
	/// </summary>
	private void DrawCross(Graphics g, Pen pen, int nX, int nY)
	{
		int nSize = 4;
		switch (DS.nGraphCrossSize)
		{
			case 1: // 'X'
				g.DrawLine(pen, nX - nSize,
					nY - nSize,
					nX + nSize,
					nY + nSize);
				g.DrawLine(pen, nX - nSize,
					nY + nSize,
					nX + nSize,
					nY - nSize);
		
				break;
			case 2: // '[]'
				g.DrawRectangle(pen, nX - nSize,
					nY - nSize,
					nSize * 2,
					nSize * 2);
				break;
			case 3: // '/\'
				g.DrawLine(pen,
					nX,
					nY - nSize,
					nX + nSize,
					nY + nSize);
				g.DrawLine(pen,
					nX + nSize,
					nY + nSize,
					nX - nSize,
					nY + nSize);
				g.DrawLine(pen,
					nX - nSize,
					nY + nSize,
					nX,
					nY - nSize);
				break;
			case 4: // 'o'
				g.DrawLine(pen,
					nX,
					nY - nSize,
					nX + nSize,
					nY);
				g.DrawLine(pen,
					nX + nSize,
					nY,
					nX,
					nY + nSize);
				g.DrawLine(pen,
					nX,
					nY + nSize,
					nX - nSize,
					nY);
				g.DrawLine(pen,
					nX - nSize,
					nY,
					nX,
					nY - nSize);
				break;
			default:
				break;
		}
	}
    
	private void Reading_DrawXAxisLine(Graphics g, Rectangle rect, int nY)
	{
		int nDiv;
		bool bGridOnly;
		int i;
		// The step aims for about 20 intervals across the view, with at least one reading per
		// step. Numbered ticks alternate with grid-only ticks, giving roughly 10 labels.
		nDiv = (m_nZoomXRight - m_nZoomXLeft)/ 20;
		if (nDiv == 0)
		{
			nDiv = 1;
		}
		// This is cleared so the first label is never suppressed. Each later label is drawn only
		// if it does not overlap the last one drawn.
		m_rectMinLocation = new Rectangle(0,0,0,0);
		bGridOnly = false;
		for (i = m_nZoomXLeft; i < m_nZoomXRight; i += nDiv)
		{ // draw every 10th auxis tick line
			if (bGridOnly)
			{
				if (DS.nGraphGrid == DS.GraphGridType.Fine)
				{ // only draw if fine grid
					Reading_Line_DrawSingleTick(g,rect,nY,i,true);
				}
			}
			else
			{
				Reading_Line_DrawSingleTick(g,rect,nY,i,false);
			}
			bGridOnly = !bGridOnly;
		}
		// The right-hand end always gets a full tick, even when the stepping does not land on it.
		Reading_Line_DrawSingleTick(g,rect,nY,m_nZoomXRight,false);
	}

	private void Reading_Line_DrawSingleTick(Graphics g,Rectangle rect,int nY,int nIndex, bool bGridOnly)
	{
		if ((m_nZoomXRight - m_nZoomXLeft) == 0)
		{ // error - would cause '/0'
			return;
		}
		int nPosx = (nIndex - m_nZoomXLeft) * rect.Width/ 
			(m_nZoomXRight - m_nZoomXLeft) + rect.Left;
		if (DS.nGraphGrid != DS.GraphGridType.None)
		{ // draw vertical line on grid
			g.DrawLine(Pens.LightGray, nPosx, rect.Top, nPosx, rect.Bottom);
		}
		if (bGridOnly)
		{ // don't bother to draw axis stuff...
			return;
		}
		g.DrawLine(Pens.Black, nPosx, nY, nPosx, nY + 5);
		string strNum;
		// Readings are shown counting from 1, while indices count from 0.
		strNum = (nIndex + 1).ToString();
		SizeF szText = g.MeasureString(strNum,m_Font);
		Size sz = new Size((int)(szText.Width + 0.5),(int)(szText.Height + 0.5));
		Point pt = new Point(nPosx - sz.Width/2, nY + 5);
		Rectangle recttemp = new Rectangle(pt.X,pt.Y,sz.Width,sz.Height);
		if (!recttemp.IntersectsWith(m_rectMinLocation))
		{
			g.DrawString(strNum,m_Font,System.Drawing.Brushes.Black,
				pt.X,pt.Y);
			m_rectMinLocation = recttemp;
		}
	}

	private void Reading_DrawHighlights_Line(Graphics g,Rectangle rectGraphArea, DrawDestType drawDest)
	{
		if (!m_bIntialised || (m_abSelCopy.Length!=DS.abSelections.Length))
		{ // can't use it - we're not initialised or no of channels has changed
			return;
		}
		if ((m_nZoomXRight - m_nZoomXLeft) == 0)
		{ // error - would cause '/0'
			return;
		}
		int nBarWidth;
		// One reading interval plus one pixel, so neighbouring highlight bars meet. For example,
		// width 400 and zoom 0 to 20 give 400 / 20 + 1 = 21. Each edge is then placed half of
		// that, 10 pixels, before the reading.
		nBarWidth = (rectGraphArea.Width) / (m_nZoomXRight - m_nZoomXLeft);
		nBarWidth++;
		IntPtr hdc = IntPtr.Zero;
		IntPtr hBrush = IntPtr.Zero;
		IntPtr hOldBrush = IntPtr.Zero;
		int nCol;
		if (drawDest == DrawDestType.ToScreen)
		{
			hdc = (IntPtr)g.GetHdc();
			nCol = (int)Win32.GetSysColor(Win32.COLOR_HIGHLIGHT);
			// PATINVERT XORs the brush with the screen. On a white background, the inverted
			// highlight colour XOR 0xffffff gives back the real highlight colour, and XORing again
			// restores white.
			nCol ^= 0xffffff;
			hBrush = Win32.CreateSolidBrush(nCol);
			hOldBrush = Win32.SelectObject(hdc, hBrush);
		}
		int nLeftX = rectGraphArea.X;
		int nRightX;
		bool bSel;
		// Indexes up to m_nZoomXRight inclusive are read, so m_abSelCopy needs at least
		// m_nZoomXRight + 1 entries. A run already selected at the left edge starts at the edge of
		// the graph area.
		bSel = m_abSelCopy[m_nZoomXLeft];
		for (int i=m_nZoomXLeft + 1;i <= m_nZoomXRight;i++)
		{ // start at previous to detect transitions for bars to drawn
			if (m_abSelCopy[i] != bSel)
			{ 
				int nXPos;
				nXPos = (i - m_nZoomXLeft) * rectGraphArea.Width/ 
					(m_nZoomXRight - m_nZoomXLeft) + rectGraphArea.Left;
				if (!m_abSelCopy[i])
				{ // transition from is to isn't, draw highlight bar
					nRightX = nXPos - nBarWidth / 2;
					DrawCommonHighlight(g,hdc,rectGraphArea,nLeftX,nRightX,drawDest,false);
				}
				else
				{ // transition from isn't to is
					nLeftX = nXPos - nBarWidth / 2;
				}
				bSel = m_abSelCopy[i];
			}
		}
		// A selection still open at the right edge is closed at the area's right side.
		if (bSel)
		{
			nRightX = rectGraphArea.Right;
			DrawCommonHighlight(g,hdc,rectGraphArea,nLeftX,nRightX,drawDest,false);
		}
		if (drawDest == DrawDestType.ToScreen)
		{
			// The old brush is selected back in before the new one is deleted, and the HDC is
			// released, before GDI+ drawing on g can resume.
			Win32.SelectObject(hdc, hOldBrush);
			Win32.DeleteObject(hBrush);
			g.ReleaseHdc(hdc);
		}
	}

	private void DrawCommonHighlight(Graphics g, IntPtr hDC, 
		Rectangle rectGraphArea, int nLeftX, 
		int nRightX, DrawDestType drawDest, bool bAddLine)
	{
		// used to complete selection stuff
		if (drawDest == DrawDestType.ToScreen)
		{
			// Each strip is 6 pixels tall, 5 + 1, at both the top and the bottom of the area. The
			// width is inclusive of both nLeftX and nRightX.
			Win32.PatBlt(hDC, nLeftX, rectGraphArea.Top, 
				nRightX - nLeftX + 1, 
				rectGraphArea.Top + 5 - rectGraphArea.Top + 1, 
				0x005A0049); // PATINVERT
			Win32.PatBlt(hDC, nLeftX, rectGraphArea.Bottom - 5, 
				nRightX - nLeftX + 1, 
				rectGraphArea.Bottom - (rectGraphArea.Bottom - 5) + 1, 
				0x005A0049); // PATINVERT
			if (bAddLine)
			{
				DrawLine(hDC, new Point(nRightX, rectGraphArea.Top + 5 + 1), 
					new Point(nRightX, rectGraphArea.Bottom - 5));
				if (nLeftX != nRightX)
				{ // don't want line again at extreme left
					DrawLine(hDC, new Point(nLeftX, rectGraphArea.Top + 5 + 1), 
						new Point(nLeftX, rectGraphArea.Bottom - 5));
				}
			}
		}
		else
		{
			// Off screen, the same strips are filled with the system highlight colour instead of
			// being inverted.
			g.FillRectangle(SystemBrushes.Highlight, 
				nLeftX, rectGraphArea.Top, 
				nRightX - nLeftX + 1, 
				rectGraphArea.Top + 5 - rectGraphArea.Top + 1);
			g.FillRectangle(SystemBrushes.Highlight, 
				nLeftX, rectGraphArea.Bottom - 5, 
				nRightX - nLeftX + 1,	
				rectGraphArea.Bottom - (rectGraphArea.Bottom - 5) + 1);
			if (bAddLine)
			{
				g.DrawLine(SystemPens.Highlight, 
					nRightX, rectGraphArea.Top, 
					nRightX, rectGraphArea.Bottom);
				g.DrawLine(SystemPens.Highlight, 
					nLeftX, rectGraphArea.Top, 
					nLeftX, rectGraphArea.Bottom);
			}
		}
	}

	private void Reading_DrawDifferenceHighlight_Line(Graphics g,Rectangle rectGraphArea)
	{
		if (DS.nAnalysisMode == DS.AnalysisModeType.Difference)
		{ // needs to be drawn on the selection as well
			int nBarWidth;
			// This bar width uses (range + 1), the bar-mode spacing, while its position below uses
			// the line-mode spacing.
			nBarWidth = (rectGraphArea.Width) / (m_nZoomXRight - m_nZoomXLeft + 1);
			nBarWidth++;
			int nLeftX = (DS.nDifferenceIndex - m_nZoomXLeft) * rectGraphArea.Width/ 
				(m_nZoomXRight - m_nZoomXLeft) + rectGraphArea.Left;
			nLeftX -= nBarWidth / 2;
			g.FillRectangle(Brushes.Black, 
				nLeftX, rectGraphArea.Top, 
				nBarWidth, 	
				rectGraphArea.Top + 5 - rectGraphArea.Top + 1);
			g.FillRectangle(Brushes.Black, 
				nLeftX, rectGraphArea.Bottom - 5, 
				nBarWidth,	
				rectGraphArea.Bottom - (rectGraphArea.Bottom - 5) + 1);
		}
	}
    
	/// <summary>
	/// Converts a dragged rectangle into new reading and value ranges. It returns false, without
	/// changing any state, when the drag covers under one reading or a range narrower than 0.0001
	/// on any channel.
	/// </summary>
	private bool Reading_ZoomInLine(Point p1,Point p2)
	{
		float f1 = (float)(p1.X - m_rectGraphArea.Left) * 
			(m_nZoomXRight - m_nZoomXLeft) /
			m_rectGraphArea.Width + m_nZoomXLeft;
		float f2 = (float)(p2.X - m_rectGraphArea.Left) * 
			(m_nZoomXRight - m_nZoomXLeft) /
			m_rectGraphArea.Width + m_nZoomXLeft;
		int nX1 = (int)(f1 + 0.5);
		int nX2 = (int)(f2 + 0.5);
		if (nX1 == nX2)
		{ // nothing to zoom to
			return false;
		}
		// Each row is expressed as a fraction of the height measured up from the bottom. p2 gives
		// the new minimum and p1 the new maximum, so p1 is expected to be the upper point.
		float fY2 = (float)(m_rectGraphArea.Bottom - p2.Y) / (float)m_rectGraphArea.Height;
		float fY1 = (float)(m_rectGraphArea.Bottom - p1.Y) / (float)m_rectGraphArea.Height;
		// calc new settings
		float[] fNewMinY = new float[m_fMinY.Length];
		float[] fNewMaxY = new float[m_fMaxY.Length];
		// All channels are checked before any are changed, so a rejected zoom leaves every
		// channel's range untouched.
		for (int i = 0; i < m_fMinY.Length; i++)
		{
			// For example, min 0, max 10 and fY2 0.25 give a new minimum of 2.5.
			fNewMinY[i] = (m_fMaxY[i] - m_fMinY[i]) * fY2 + m_fMinY[i];	
			fNewMaxY[i] = (m_fMaxY[i] - m_fMinY[i]) * fY1 + m_fMinY[i];	
			if (Math.Abs(fNewMaxY[i] - fNewMinY[i]) < 0.0001)
			{ // there is no real room to zoom
				return false;
			}
		}

		m_nZoomXLeft = (int)(f1 + 0.5);
		m_nZoomXRight = (int)(f2 + 0.5);
		// The x zoom is also stored as a fraction of nMaxDisplayReading.
		m_fXMinScale = (float)m_nZoomXLeft / (float)DS.nMaxDisplayReading;
		m_fXMaxScale = (float)m_nZoomXRight / (float)DS.nMaxDisplayReading;
		// do channels now all have the same scale
		for (int i = 0; i < m_fMinY.Length; i++)
		{
			m_fMinY[i] = fNewMinY[i];
			m_fMaxY[i] = fNewMaxY[i];
		}
		// The overall y scale fractions are narrowed by the same fractions as the channel ranges.
		float fYMin = 
			(m_fYMaxScale - m_fYMinScale) * fY2 + m_fYMinScale;	
		float fYMax = 
			(m_fYMaxScale - m_fYMinScale) * fY1 + m_fYMinScale;	
		m_fYMinScale = fYMin;
		m_fYMaxScale = fYMax;
		return true;
	}

	/// <summary>
	/// Maps a screen x position to the nearest reading index. The result is not clamped, so points
	/// outside the graph area give indices outside the zoomed range.
	/// </summary>
	private int Reading_Line_GetIndex(Point pt)
	{
		float f1 = (float)(pt.X - m_rectGraphArea.Left) * 
			(m_nZoomXRight - m_nZoomXLeft) /
			m_rectGraphArea.Width + m_nZoomXLeft;
		int r = (int)(f1 + 0.5);
		return r;
	}
 
 
} 
}
