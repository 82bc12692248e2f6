/*
 * Draws one graph panel: the frame, title, axis labels, date and y axis with its ticks, grid and
 * number labels, then the data for the current reading, time or sensor axis mode, then the
 * overlays and highlights. Repopulate must run first. It sizes the per-channel arrays from
 * DS.NumChannels, carries over channel visibility, sizes the selection copy and sets the flag that
 * RedrawAll checks before drawing anything. Screen paints, printing and single-point additions all
 * use the same layout. Only screen draws store the layout rectangles in fields, and AddNewPoint
 * and UpdateSelection reuse them. Most other state is read from the static DS.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Threading;

namespace EasySense_Software
{
    public partial class ViewSubGraph : UserControl
    {
        //constants
        private const int m_nTickSize = 5;

        //program data (m_abVisible and DS.nSelections)
        private Rectangle m_rectTopText;
        private Rectangle m_rectBottomText;
        /// <summary>
        /// RedrawAll sets this only on screen draws. AddNewPoint and UpdateSelection draw into it,
        /// so they use the layout of the last screen paint, never that of a print.
        /// </summary>
        private Rectangle m_rectGraphArea;

        private int m_nCurrentYChannel;      //y axis graph is plotting against
        private int m_nCurrentXChannel;      //x axis graph is plotting against

        private int m_nLoadCurrentYChannel;  //when loading
        private int m_nLoadCurrentXChannel;

        private SelectionModeType m_nSelectionMode;   //X zoom,XY zoom or rubber band selection

        private int m_nZoomXLeft, m_nZoomXRight;   //x coordinate for x zoom (also x coord for fast selection dragging)
        private TimeSpan m_tsZoomXLeft, m_tsZoomXRight;  //times corresponding to zoom left and right for time graph
        
        /// <summary>
        /// Per-channel arrays that Repopulate reallocates with DS.NumChannels entries, indexed by
        /// m_nCurrentYChannel and m_nCurrentXChannel. DrawYAxis maps the current Y channel's range
        /// between m_fMinY and m_fMaxY onto the graph height.
        /// </summary>
        private float[] m_fMinY;                             //minimum and maximum values of 
        private float[] m_fMaxY;                             //graph y axis of all channels
        private float[] m_fMinX;                             //minimum and maximum values of 
        private float[] m_fMaxX;                             //graph x axis of all channels
        private float m_fXMinScale, m_fXMaxScale;            //x scales
        private float m_fYMinScale, m_fYMaxScale;              //y scales, for autoscaling (for individual channel) determined in CalcMinMaxMult

        /// <summary>
        /// Repopulate keeps this across calls unless told to clear it. Channels added beyond the
        /// old length are made visible.
        /// </summary>
        private bool[] m_abVisible;               //whether channels are visible
        private bool[] m_abLoadVisible;           //during load - to confirm to m_nLoadYChannel values

        private Stack m_stackZoom;                   //stack for zooming history
        private Point m_pointZoom1, m_pointZoom2;           //for mouse drag xy zooming

        private AutoScaleType m_nAutoScaleMode;       //what kind of autoscale is on:
                                       //non, m-m, 0-m, custom m-m, custom 0-M

        //Zoom variables
        private IntPtr m_hZoomPen;          //drawing zooming rectangle for xy zoom
        private IntPtr m_hZoomOldPen;        //drawing zooming rectangle for xy zoom
        private IntPtr m_hZoomDC;            //stored graphics dc  for xy zoom
        private IntPtr m_hZoomWnd;           //stored parent window for xy zoom
        private Rectangle m_rectZoom;       //the zoom rectangle

        //popup context menu for zooming and autoscale
        private ContextMenuStrip m_menuGraphArea;
        private ToolStripMenuItem m_smZoomFull, m_smZoomWindow, m_smZoomPrevious;
        private ToolStripMenuItem m_smAutoScaleMM, m_smAutoScale0M,
            m_smAutoScaleCMM, m_smAutoScaleC0M;

        private ToolStripMenuItem m_smPredict, m_smDeletePredict;
        private ToolStripMenuItem m_smText;

        private ArrayList m_alPredictions;           //records predictions drawn
        private ArrayList m_alCurrentPredict;        //records points of current prediction
        private Point m_ptStart;                     //for drawing new prection
        private Point m_ptEnd;

        private bool m_bInDeletePredict;             //work in progress for deleting predict
        private int m_nHighlightedPrediction;        //for changing the highlight colour

        //text
        private ArrayList m_alText;                          //TextBox arraylist
        private TextPoint m_tp;                      //For selection
        private int m_nTextMoveIndex;                //for moving selected point
        private Point m_ptClickOffset;               //when dragging,
                                                     //offset of mouse from top left hand corner of text
        private ContextMenuStrip m_menuText;
        private ToolStripMenuItem m_smTextDelete;
        private ToolStripMenuItem m_smTextEdit;

        public event SelectionHasChangedEventHandler SelectionHasChanged;
        public event SomethingHappeningEventHandler SomethingHappening;
        /// <summary>
        /// Repopulate reallocates these with one entry per channel whenever it finds channels.
        /// Earlier contents are not carried over.
        /// </summary>
        private bool[] m_abHoldingLast;
        private int[] m_anLastX;
        private int[] m_anLastY;

        public event ClickOnGraphAreaEventHandler ClickOnGraphArea;
        public event ChangeTimeFormatEventHandler ChangeTimeFormatEvent;
        public event ShowSensorAxisLimitEventHandler ShowSensorAxisLimit;
        public event ShowXAxisDialogueEventHandler ShowXAxisDialogue;
        
        //time, reading, bar graph
        private bool m_bHightlightsDrawn;
        /// <summary>
        /// Only its length is used here. RedrawAll draws nothing while that length differs from
        /// DS.abSelections.Length, so a change in the selection array's size blocks drawing until
        /// Repopulate runs again.
        /// </summary>
        private bool[] m_abSelCopy;

        //-----------------------------------------------------------------
        //Sensor Vs Sensor: x axis in power point order
        private bool m_bGradientDrawn;
        private Point m_ptBeginCopy;
        private Point m_ptEndCopy;
        private float m_fSensorVSensorX;
        private float m_fSensorVSensorY;


        //--------------------------------------------------------------------
        //Sensor Vs Sensor: fast selection - no total redraw - done when the mouse up the event happens
        private int m_nSensorVSensorXChan;
        private int m_nSensorVSensorYChan;

        //----------------------------- Control Drag-------------------------------------------
        private int m_nPreviousSelection;
        private bool m_bInDrag;
        private System.Windows.Forms.Timer m_timerDrag;
        /// <summary>
        /// Screen rectangles of the min label, the max label and the last tick label drawn, rebuilt
        /// on each DrawYAxis call. A tick label that would overlap any of them is skipped.
        /// </summary>
        private Rectangle m_rectMinLocation;
        private Rectangle m_rectMaxLocation;
        private Rectangle m_rectLastLocation;


        //----------------------------Best Fit -------------------------------------
        private Point m_pointMouse;               //remembers mouse position at all times
        private int m_nBFXAxisChannel;      //tells the currernt X axis channel
        private int m_nBFYAxisChannel;      //and currernt Y axis channel 
        
        private DS.GraphAxisType m_nBFGraphAxis;        //time, reading, sensor


        //--------------------------------------------  BestFit: Moving -----------------
        private int m_nBFPt1X;            //left pt x   --- remember left pt means the one on the left
        private int m_nBFPt1Y;            
        private int m_nBFPt2X;
        private int m_nBFPt2Y;
        private int m_nBFMoveIndex;
        private Point m_ptMoveStart;
        private Point m_ptMoveEnd;
        private bool m_bBFMoveStart;
        private ContextMenuStrip m_menuBestFit;

        private ToolStripMenuItem m_smBestFitDelete;
        /// <summary>
        /// Each RedrawAll rebuilds this from the control's Font and the level stretch, and all text
        /// in this file is measured and drawn with it.
        /// </summary>
        private Font m_Font;

        private string m_strTitle;
        /// <summary>
        /// Stays false until Repopulate runs with at least one channel. RedrawAll returns at once
        /// while it is false.
        /// </summary>
        private bool m_bIntialised;

        //graph attribs
        private int _Channel;

        //Scope mode
        private Point[][] m_aptScopePoints;
        private Point[] m_aptPreTrigger;

        //------------------------------------------------------------
        #region Constructor

        public ViewSubGraph()
        {
            //provides variables to hold info and graphical data to plot
            //accepts mouse events
            DoubleClick += new EventHandler(ViewSubGraph_DoubleClick);    //* reading, time, sensor
            BackColor = Color.White;
            //This gets called on resize events so that the background and all
            //objects don't flicker when their painting styles are changed
            DoubleBuffered = true;

            //initialise arrays
            m_nCurrentYChannel = 0;     //set current channel to be the first
            m_nCurrentXChannel = 0;     //set current channel to be the first

            //default zooming - usually adjusted when some data is loaded
            m_nZoomXLeft = 0;
            m_nZoomXRight = 1001;
            m_tsZoomXLeft = new TimeSpan(0);
            // The default x zoom span runs from 0 to 1001, and the time window from 0 to 500
            // seconds. The TimeSpan arguments are days, hours, minutes, seconds and milliseconds.
            m_tsZoomXRight = new TimeSpan(0, 0, 0, 500, 0);

            CreateMenu();

            //create stack
            m_stackZoom = new Stack();

            m_nSelectionMode = SelectionModeType.Selection;

            m_alPredictions = new ArrayList();
            m_bInDeletePredict = false;

            m_alText = new ArrayList();

            CreateTextMenu();

            CreateBestFitMenu();
            
            // Stays null until Repopulate runs, which treats a null array as having no earlier
            // visibility and so shows every channel.
            m_abVisible = null;

            m_nAutoScaleMode = AutoScaleType.Non;

            m_strTitle = "";

            // Both start at -1, which is not a valid channel index.
            m_nSensorVSensorXChan = -1;
            m_nSensorVSensorYChan = -1;
        }

        #endregion

        //---------------------------------------------------------------------------
        #region Populate ---------------------------------------
        
        public void Repopulate(bool bClearChannelSelection, ViewGraphical.RepopType nRepopType)
        {
            // Rebuilds per-channel state for the current DS channel count. With no channels the
            // arrays and the initialised flag are left as they were, but ZoomFull still runs.
            int i;

            //Read the globals to find out about the data and create arrays for board stuff
            int nChannels = DS.NumChannels;

            if (nChannels > 0)
            {
                m_fMinY = new float[nChannels];
                m_fMaxY = new float[nChannels];
                m_fMinX = new float[nChannels];  //x values,  for sensor axis
                m_fMaxX = new float[nChannels];  //
                m_abHoldingLast = new bool[nChannels];
                m_anLastX = new int[nChannels];
                m_anLastY = new int[nChannels];

                // Clearing makes every channel visible and sets both axes back to channel 0.
                if (bClearChannelSelection)
                {
                    m_abVisible = new bool[nChannels];
                    for (i = 0; i < m_abVisible.Length; i++)
                    {  //make all channels visible
                        m_abVisible[i] = true;
                    }

                    m_nCurrentYChannel = 0;     //set current channel to be the first
                    m_nCurrentXChannel = 0;     //set current channel to be the first
                }
                else
                {
                    // Otherwise the old visibility is copied index by index up to the shorter
                    // length, and any added channels become visible. Example: old [true, false,
                    // true] with 5 channels gives [true, false, true, true, true]; with 2 channels
                    // it gives [true, false].
                    bool[] bVisTemp = m_abVisible;
                    m_abVisible = new bool[nChannels];

                    int nLastVis = -1;
                    if (bVisTemp == null)
                    {
                        nLastVis = -1;
                    }
                    else
                    {
                        for (i = 0; i < Math.Min(bVisTemp.Length, m_abVisible.Length); i++)
                        {  //keep existing visibility
                            m_abVisible[i] = bVisTemp[i];
                            nLastVis = i;
                        }
                    }

                    for (i = nLastVis + 1; i < m_abVisible.Length; i++)
                    {  //make all remaining channels visible
                        m_abVisible[i] = true;
                    }

                    // A current axis channel past the new count falls back to channel 0, which
                    // keeps the indexing in DrawYAxis and the label methods in range.
                    if (m_nCurrentYChannel >= m_abVisible.Length)
                    {
                        m_nCurrentYChannel = 0;
                    }

                    if (m_nCurrentXChannel >= m_abVisible.Length)
                    {
                        m_nCurrentXChannel = 0;
                    }

                }

                // Sized to match DS.abSelections so that RedrawAll's length check passes. Both
                // highlight flags are cleared because nothing has been drawn yet.
                m_abSelCopy = new bool[DS.abSelections.Length];
                m_bHightlightsDrawn = false;
                m_bGradientDrawn = false;
                m_bIntialised = true;
            }

            ZoomFull();

            // For FindFirstNegative, the Y channel becomes the lowest index whose m_fMinY, as it
            // stands after ZoomFull, is below zero. If no channel is negative, the current channel
            // stays.
            if (nRepopType == ViewGraphical.RepopType.FindFirstNegative)
            {
                for (int i2 = 0; i2 < m_fMinY.Length; i2++)
                {
                    if (m_fMinY[i2] < 0)
                    {
                        m_nCurrentYChannel = i2;
                        break;
                    }
                }
            }

            m_nPreviousSelection = -1;
        }

                    

        #endregion

        //---------------------------------------------------------------------------
        #region Draw


        //Draw the view screen
        protected override void OnPaint(PaintEventArgs e)
        {
            // Screen paints and PrintGraph share RedrawAll. Only the ToScreen path stores the
            // layout rectangles and clears the highlight flags.
            base.OnPaint(e);
            RedrawAll(e.Graphics, ClientRectangle, DrawDestType.ToScreen);
        }

        /// <summary>
        /// Draws the same graph into a printer Graphics and rectangle. The stored m_rectTopText,
        /// m_rectBottomText and m_rectGraphArea keep their screen values.
        /// </summary>
        public void PrintGraph(Graphics g, Rectangle rect)
        {
            RedrawAll(g, rect, DrawDestType.ToPrinter);
        }

        #region Update Selection
            /// <summary>
            /// Redraws the highlighted selection
            /// </summary>
        public void UpdateSelection()
        {
            // Redraws only the highlights, into the graph area from the last screen paint, on a
            // temporary Graphics that is disposed afterwards.
            Graphics g = CreateGraphics();
            DrawHighlights(g, m_rectGraphArea, DrawDestType.ToScreen);
            g.Dispose();
        }

        #endregion

        #region Add new point

        //Called from control panel when A/D card has send a data block to us
        public void AddNewPoint()
        {
            // Draws only the newest data on screen instead of repainting everything, using
            // m_rectGraphArea from the last screen paint. The clip is set up as in RedrawAll, so
            // nothing lands outside the graph area.
            Graphics g = CreateGraphics();

            //clip the drawing area
            Region rOld = g.Clip;
            // Width and height are one pixel larger because a Rectangle's Right and Bottom lie
            // just outside it. Without this, the edge pixels where the axis box ends would be
            // clipped away.
            Rectangle rectReg = new Rectangle(m_rectGraphArea.X, m_rectGraphArea.Y,
                m_rectGraphArea.Width + 1,
                m_rectGraphArea.Height + 1);
            Region rNew = new Region(rectReg);
            g.Clip = rNew;

            // The dispatch matches RedrawAll's, except that time mode has no separate scope branch
            // here.
            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {             
                if(DS.nGraphLine == DS.GraphLineType.Line)
                 {
                     Reading_AddNewPoint_Line(g, m_rectGraphArea);
                 }
                else
                {
                    Reading_AddNewPoint_Bar(g, m_rectGraphArea);
                }
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Time)
            {
                Time_AddNewPoint_Line(g, m_rectGraphArea);
                                
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
            {
                Sensor_AddNewPoint_Line(g, m_rectGraphArea);

            }

            //restore clip
            g.Clip = rOld;
            g.Dispose();
        }
        #endregion

        /// <summary>
        /// A full redraw works out the layout from the font size and draws the frame, text and axes
        /// without clipping. It then clips to the graph area for the data and overlays, and draws
        /// the highlights last with the clip restored.
        /// </summary>
        private void RedrawAll(Graphics g, Rectangle rectDrawArea, DrawDestType drawDest)
        {
            // Nothing is drawn before Repopulate, or while the selection array has changed size
            // since the last Repopulate.
            if (!m_bIntialised || m_abSelCopy.Length != DS.abSelections.Length)
            {
                return;
            }

            float fFontStretch;
            // At level 0 all text uses a font twice the control's size. Every size below is
            // measured with this font, so the whole layout scales with it.
            if (LevelOptions.Level == 0)
            {
                fFontStretch = 2.0f;
            }
            else
            {
                fFontStretch = 1.0f;
            }

            m_Font = new Font(Font.Name, Font.Size * fFontStretch, Font.Style);

            // One pixel narrower, so the frame's right edge, which DrawRectangle draws at X +
            // Width, stays inside the area.
            rectDrawArea.Width--;

            //draw box around whole area, with double buffering we need an even width
            g.DrawRectangle(Pens.Black, rectDrawArea);

            //tick length
            SizeF sizeCharacterX = g.MeasureString("X", m_Font);
            // The tick length is half the text height. Example with a 10 by 16 character and a 400
            // by 300 area: ticks are 8 long, and the top text band sits at y 8, is 16 high and is
            // inset one character on each side.
            int nTickLength = (int)(sizeCharacterX.Height * 0.5);

            //top text area
            Rectangle rectTopText = rectDrawArea;
            rectTopText.Y += nTickLength;  //just tick height
            rectTopText.Height = (int)sizeCharacterX.Height;
            rectTopText.X += (int)sizeCharacterX.Width;
            rectTopText.Width = rectTopText.Width - (int)(2 * sizeCharacterX.Width);
            if (drawDest == DrawDestType.ToScreen)
            {
                m_rectTopText = rectTopText;
            }

            // Room left of the graph for the y labels, sized for a ten-character number plus 5
            // pixels.
            Size sizeLabel = g.MeasureString(" 0000.0000", m_Font).ToSize();
            sizeLabel.Width += 5;

            //bottom text area
            Rectangle rectBottomText = rectDrawArea;
            rectBottomText.X += (int)sizeCharacterX.Width;
            rectBottomText.Width -= (int)(sizeCharacterX.Width * 2);
            // Continuing the example, the bottom band starts at 300 - 16 - 8 = 276.
            rectBottomText.Y = rectDrawArea.Bottom - (int)(sizeCharacterX.Height * 1.0) - nTickLength;
            rectBottomText.Height = (int)sizeCharacterX.Height;
            if (drawDest == DrawDestType.ToScreen)
            {
                m_rectBottomText = rectBottomText;
            }

            //graph area
            Rectangle rectGraphArea = rectDrawArea;
            rectGraphArea.X = rectDrawArea.X + sizeLabel.Width;

            rectGraphArea.Width = rectDrawArea.Right - rectGraphArea.X - 3 * (int)sizeCharacterX.Width;
            // The graph area fills the gap between the bands and leaves room for ticks. In the
            // example, Y = 24 + 16 = 40 and Height = 276 - 8 - 40 = 228. Three characters are kept
            // free on the right.
            rectGraphArea.Y = rectTopText.Bottom + nTickLength * 2;
            rectGraphArea.Height = rectBottomText.Y - nTickLength - rectGraphArea.Y;

            //Now see whether x axis is greater than the minimum ( y=0 axis)
            int nIntersect = CalcXYIntersect(rectGraphArea);

            // CalcXYIntersect gives the pixel row of the x axis. If that row is so low that its
            // labels would run into the bottom band, the graph is shortened by one text line plus
            // 5 pixels.
            int nXAxisTextSpace = (int)sizeCharacterX.Height + 5;

            //adjust rectGraph if necessary
            if (nIntersect + nXAxisTextSpace - 8 >= rectBottomText.Top)
            {
                rectGraphArea.Height -= nXAxisTextSpace;
            }
            
            // Only screen layouts are kept, so printing never moves the areas that AddNewPoint and
            // UpdateSelection draw into.
            if (drawDest == DrawDestType.ToScreen)
            {
                m_rectGraphArea = rectGraphArea;
            }

            // Axes, labels, title and date lie outside the graph area, so they are drawn before
            // clipping. DrawYAxis also draws the horizontal grid lines, which puts them under the
            // data.
            DrawTitle(g, rectTopText, rectGraphArea);
            DrawYAxis(g, rectGraphArea, AxisDraw.Full);
            DrawXAxisLabel(g, rectBottomText, rectGraphArea);
            DrawDate(g, rectBottomText);
            DrawXAxis(g, rectGraphArea);
            DrawYAxisLabel(g, rectTopText);

            //clip the drawing area
            Region rOld = g.Clip;
            // The same one-pixel-wider clip as in AddNewPoint. Everything from here to the restore
            // is confined to the graph area.
            Rectangle rectReg = new Rectangle(rectGraphArea.X, rectGraphArea.Y,
                rectGraphArea.Width + 1,
                rectGraphArea.Height + 1);
            Region rNew = new Region(rectReg);
            g.Clip = rNew;

            if (DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                if(DS.nGraphLine == DS.GraphLineType.Line)
                {
                    Reading_DrawLine(g, rectGraphArea);
                }
                else
                {
                    Reading_DrawBar(g, rectGraphArea);
                }
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Time)
            {
                // Scope mode draws the trigger marker and drops the cached scope point arrays.
                // While running, ScopeUnDrawAndDrawXOR_Int draws the trace; otherwise the stored
                // time line and the pre-trigger section are drawn.
                if (DS.nProgMode == DS.ProgramModeType.Graph_Scope)
                {
                    DrawScopeTrigger(g, rectGraphArea);
                    m_aptScopePoints = null;
                    m_aptPreTrigger = null;

                    if (DS.bRunning)
                    {
                        ScopeUnDrawAndDrawXOR_Int(g);
                    }
                    else
                    {
                        Time_DrawLine(g, rectGraphArea);
                        DrawScopePreTrigger(g, rectGraphArea);
                    }
                }
                else
                {
                    Time_DrawLine(g, rectGraphArea);
                }

            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
            {
                Sensor_DrawLine(g, rectGraphArea);
            }

            // Overlays come after the data so they sit on top of it, in this order: difference
            // highlight, statistics, predictions, text and best fit.
            DrawDifferenceHighlight(g, rectGraphArea);

            //Drawing Statistics  - note this function checks whether stats graph shold be drawn
            DrawStats(g, rectGraphArea);

            //Draw all the stored predicted values
            DrawPredictions(g, rectGraphArea);

            //Draw any text
            DrawText(g, rectGraphArea);

            DrawBestFit(g, rectGraphArea);
            
            //restore clip
            g.Clip = rOld;

            // Screen draws clear both highlight flags just before DrawHighlights runs. A print
            // leaves them as they are and so does not change the screen's highlight state.
            if (drawDest == DrawDestType.ToScreen)
            {
                m_bHightlightsDrawn = false;
                m_bGradientDrawn = false;
            }

            DrawHighlights(g, rectGraphArea, drawDest);
        }

        //Draw x axis label  -- sensor mode or time
        private void DrawXAxisLabel(Graphics g, Rectangle rect, Rectangle rectGraph)
        {
            // The label is centred over the graph area's width rather than the band's. It shares
            // the bottom band's row with DrawDate, which writes at the band's left edge.
            Rectangle rectNew = rect;
            rectNew.X = rectGraph.X;
            rectNew.Width = rectGraph.Width;


            string szLabel = null;
            SolidBrush brush = (SolidBrush)Brushes.Black;

            // Reading and time axes use DS.GetCol0Text. The sensor axis uses the X channel's name
            // and unit in that channel's colour, or an empty label when there are no channels.
            if (DS.nGraphAxis == DS.GraphAxisType.Time || DS.nGraphAxis == DS.GraphAxisType.Reading)
            {
                szLabel = DS.GetCol0Text();
            }
            else if (DS.nGraphAxis == DS.GraphAxisType.Sensor)
            {
                if (DS.NumChannels != 0)
                {
                    szLabel = String.Format("{0} ({1})", DS.GetChannelName(m_nCurrentXChannel), DS.GetChannelUnit(m_nCurrentXChannel));
                    brush = new SolidBrush(DS.GetChannelColour(m_nCurrentXChannel));
                }
                else
                {
                    szLabel = "";
                }

            }
            else
            {
                szLabel = "Program bug";
            }

            SizeF sizeF = g.MeasureString(szLabel, m_Font);
            g.DrawString(szLabel, m_Font, brush, (float)rectNew.X + rectNew.Width / 2 - sizeF.Width / 2, rectNew.Top);
        }

        private void DrawYAxisLabel(Graphics g, Rectangle rect)
        {
            // With no channels there is no current Y channel to name, so nothing is drawn.
            if (DS.NumChannels == 0)
            { 
                return; 
            }

            // Name and unit of the current Y channel, drawn in its colour at the top left of the
            // top text band.
            string szLabel = String.Format("{0} ({1})", DS.GetChannelName(m_nCurrentYChannel), DS.GetChannelUnit(m_nCurrentYChannel));
            SolidBrush brush = new SolidBrush(DS.GetChannelColour(m_nCurrentYChannel));
            g.DrawString(szLabel, m_Font,
                brush,
               rect.Left, rect.Top);
        }

        /// <summary>
        /// Centres m_strTitle over the graph area in the top text band. A title wider than the
        /// graph starts at the graph's left edge instead. Example: a graph 300 wide at x 60 and a
        /// title 100 wide give x = 150 - 50 + 60 = 160.
        /// </summary>
        private void DrawTitle(Graphics g, Rectangle rect, Rectangle rectGraph)
        {
            Rectangle rectNew = rect;
            rectNew.X = rectGraph.X;
            rectNew.Width = rectGraph.Width;

            SizeF sizeF = g.MeasureString(m_strTitle, m_Font);

            float fx = rectNew.Width / 2 - sizeF.Width / 2 + rectNew.Left;
            if (fx < rectNew.Left)
            {
                fx = rectNew.Left;
            }

            g.DrawString(m_strTitle, m_Font, Brushes.Black, fx,
                rectNew.Y);
        }

        //Draw the date & time underneath the graph
        private void DrawDate(Graphics g, Rectangle rect)
        {
            // A DateTime with zero ticks is the default value and is taken here as having no start
            // time, so no date is drawn.
            if (DS.dtStartTime.Ticks != 0)
            {
                string szLabel = DS.dtStartTime.ToLongDateString() + "  " + DS.dtStartTime.ToLongTimeString();
                g.DrawString(szLabel, m_Font, Brushes.Black,
                     rect.Left, rect.Top);
            }
        }

        /// <summary>
        /// Draws, for the current Y channel, the vertical axis with end ticks, its min and max
        /// labels, a tick with a label at each interval and the horizontal grid lines. In sensor
        /// mode the vertical line is placed where the X channel's value is zero.
        /// </summary>
        private void DrawYAxis(Graphics g, Rectangle rect, AxisDraw nAxisDraw)
        {
            int nX;
            if (DS.nGraphAxis == DS.GraphAxisType.Reading || (DS.nGraphAxis == DS.GraphAxisType.Time))
            {
                nX = rect.X - 1;
            }
            else
            {
                if (DS.NumChannels == 0)
                {
                    nX = rect.X - 1;
                }
                else
                {
                    //for x axis, determine where y = 0 axis lies
                    if (m_fMinX[m_nCurrentXChannel] <= 0 && m_fMaxX[m_nCurrentXChannel] >= 0)
                    {
                        // Maps x = 0 linearly across the width. Example: an X range of -10 to 30
                        // over 400 pixels from left 50 gives 10 * 400 / 40 + 50 = 150, then 149
                        // after the one-pixel shift left, which matches the rect.X - 1 used for
                        // the time and reading axes.
                        nX = (int)(((0.0 - m_fMinX[m_nCurrentXChannel]) * rect.Width / (m_fMaxX[m_nCurrentXChannel] - m_fMinX[m_nCurrentXChannel])) + rect.Left);
                        nX--;
                    }
                    else if (m_fMinX[m_nCurrentXChannel] > 0)
                    {
                        // When every X value is above zero the axis sits on the left edge, and the
                        // check below shifts it one pixel left like the other modes.
                        nX = rect.Left;
                    }
                    else if (m_fMaxX[m_nCurrentXChannel] < 0)
                    {
                        // When every X value is below zero the axis sits on the right edge.
                        nX = rect.Right;
                    }
                    else
                    {
                        MessageBox.Show("program bug");
                        nX = rect.Left;
                    }

                    //more to the left if needs be
                    if (nX == rect.Left)
                    {
                        nX--;
                    }
                }
            }

                    // A vertical line with a tick pointing left at each end. With no channels,
                    // only this line is drawn.
                    g.DrawLine(Pens.Black, nX - m_nTickSize, rect.Top, nX, rect.Top);
                    g.DrawLine(Pens.Black, nX, rect.Top, nX, rect.Bottom);
                    g.DrawLine(Pens.Black, nX, rect.Bottom, nX - m_nTickSize, rect.Bottom);

                    if (DS.NumChannels == 0)
                    {
                        return;
                    }

            string szNumber;

            //calculate decimal places
            int nDecimals = DS.GetChannelDecimals(m_nCurrentYChannel);
            // The number of decimal places is the larger of the channel's own setting and what
            // DS.GetInterval requires for the label interval over this Y range.
            float fDeltaY = m_fMaxY[m_nCurrentYChannel] - m_fMinY[m_nCurrentYChannel];
            float fInterval;
            int nDpRequired;
            DS.GetInterval(fDeltaY, out fInterval, out nDpRequired);

            nDecimals = Math.Max(nDecimals, nDpRequired);

            //re adjust to min max 
            float fMin = m_fMinY[m_nCurrentYChannel];
            float fMax = m_fMaxY[m_nCurrentYChannel];

            AdjustDp(fMin, fMax, ref nDecimals);

            // The min label sits at the bottom end and the max label at the top, each vertically
            // centred on its end and right-aligned against the tick. Their rectangles are kept for
            // the overlap test below.
            szNumber = DS.fToS(fMin, nDecimals);
            SizeF sizeF = g.MeasureString(szNumber, m_Font);
            Size size = new Size((int)(sizeF.Width + 0.5), (int)(sizeF.Height + 0.5));
            Point ptStart = new Point(nX - m_nTickSize - size.Width, rect.Bottom - (size.Height / 2));
            g.DrawString(szNumber, m_Font, Brushes.Black, ptStart.X, ptStart.Y);
            m_rectMinLocation = new Rectangle(ptStart.X, ptStart.Y, size.Width, size.Height);

            szNumber = DS.fToS(fMax, nDecimals);
            sizeF = g.MeasureString(szNumber, m_Font);
            size = new Size((int)(sizeF.Width + 0.5), (int)(sizeF.Height + 0.5));
            ptStart = new Point(nX - m_nTickSize - size.Width, rect.Top - (size.Height / 2));
            g.DrawString(szNumber, m_Font, Brushes.Black, ptStart.X, ptStart.Y);
            m_rectMaxLocation = new Rectangle(ptStart.X, ptStart.Y, size.Width, size.Height);
            // Starting the last-drawn rectangle at the min label means the first tick label is
            // also tested against it.
            m_rectLastLocation = m_rectMinLocation;

            // The first label is the first multiple of fInterval above the minimum: floor((min +
            // interval) / interval) * interval. Min 0.3 with interval 0.5 gives floor(1.6) * 0.5 =
            // 0.5. Min 0 with interval 1 gives 1, so a minimum that is itself a multiple is not
            // labelled twice. Min -1 with interval 0.5 gives -0.5.
            float fLabelY = (float)((Math.Floor((m_fMinY[m_nCurrentYChannel] + fInterval) / fInterval) * fInterval));
            float fLabel = fLabelY;

            //draw a fine grid and a normal gird - but fine grid is smaller, so it should get drawn first
            if (DS.nGraphGrid != DS.GraphGridType.None)
            {
                // A grid line one interval below the first label, so at or below the minimum. It
                // is drawn only when it falls on the bottom edge; the fine line halfway up is
                // drawn when it is not below the bottom.
                fLabel -= fInterval;
                int nPosition = (int)((fLabel - m_fMinY[m_nCurrentYChannel]) * rect.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);

                if (nPosition <= rect.Bottom)
                {
                    g.DrawLine(Pens.LightGray, rect.Left, nPosition, rect.Right, nPosition);
                }

                if (DS.nGraphGrid == DS.GraphGridType.Fine)
                {
                    float fLabelFine = fLabel + fInterval / 2f;
                    int nPositionFine = (int)((fLabelFine - m_fMinY[m_nCurrentYChannel]) * rect.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);

                    if (nPositionFine <= rect.Bottom)
                    {
                        g.DrawLine(Pens.LightGray, rect.Left, nPositionFine, rect.Right, nPositionFine);
                    }
                }
            }

            // One tick, one grid line and an optional label per interval until the maximum is
            // reached. Fine grid lines go halfway between them and are skipped above the top edge.
            while (fLabelY < m_fMaxY[m_nCurrentYChannel])
            {
                // Converts a value to a pixel row as (v - min) * height / (min - max) + bottom, so
                // min maps to the bottom and max to the top. Example: a range of 0 to 10, height
                // 200 and bottom 300 give, for v = 5, 5 * 200 / -10 + 300 = 200.
                int nPosition = (int)((fLabelY - m_fMinY[m_nCurrentYChannel]) * rect.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);

                if (DS.nGraphGrid != DS.GraphGridType.None)
                {
                    g.DrawLine(Pens.LightGray, rect.Left, nPosition, rect.Right, nPosition);
                }

                if (DS.nGraphGrid == DS.GraphGridType.Fine)
                {
                    float fLabelFine = fLabelY + fInterval / 2f;
                    int nPositionFine = (int)((fLabelFine - m_fMinY[m_nCurrentYChannel]) * rect.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);

                    if (nPositionFine >= rect.Top)
                    {
                        g.DrawLine(Pens.LightGray, rect.Left, nPositionFine, rect.Right, nPositionFine);
                    }
                }

                g.DrawLine(Pens.Black, nX - m_nTickSize, nPosition, nX, nPosition);

                if (nAxisDraw == AxisDraw.Full)
                {
                    szNumber = DS.fToS(fLabelY, nDecimals);
                    sizeF = g.MeasureString(szNumber, m_Font);
                    size = new Size((int)(sizeF.Width + 0.5), (int)(sizeF.Height + 0.5));
                    ptStart = new Point(nX - m_nTickSize - size.Width, nPosition - (size.Height / 2));

                    // A label is drawn only if it clears the min label, the max label and the last
                    // label drawn, so crowded labels are thinned out rather than printed over each
                    // other. Each label that is drawn becomes the new last one.
                    Rectangle rectID = new Rectangle(ptStart.X, ptStart.Y, size.Width, size.Height);
                    if (!rectID.IntersectsWith(m_rectMinLocation) && !rectID.IntersectsWith(m_rectMaxLocation) &&
                        !rectID.IntersectsWith(m_rectLastLocation))
                    {
                        g.DrawString(szNumber, m_Font, Brushes.Black, ptStart.X, ptStart.Y);
                        m_rectLastLocation = rectID;
                    }
                }

                // fLabel trails one step behind, so it ends on the last value inside the range,
                // ready for the closing grid line.
                fLabel = fLabelY;
                fLabelY += fInterval;
            }

            if (DS.nGraphGrid != DS.GraphGridType.None)
            {
                // A grid line one interval past the last label, drawn only if it lies on or below
                // the top edge.
                fLabel += fInterval;
                int nPosition = (int)((fLabel - m_fMinY[m_nCurrentYChannel]) * rect.Height / (m_fMinY[m_nCurrentYChannel] - m_fMaxY[m_nCurrentYChannel]) + rect.Bottom);

                if (nPosition >= rect.Top)
                {
                    g.DrawLine(Pens.LightGray, rect.Left, nPosition, rect.Right, nPosition);
                }

            }
       
        }

        private void AdjustDp(float ScaleMin, float ScaleMax, ref int DecimalPlaces)
        {
        }

        /// <summary>
        /// Counts the characters on either side of the first '.'. "123.45" gives IndexOf 3, Post =
        /// 6 - 4 = 2 and Pre = 6 - 3 = 3. With no '.', IndexOf returns -1, so Post becomes the
        /// whole length and Pre becomes -1.
        /// </summary>
        private void CalcPreAndPostDp(string Number, out int Pre, out int Post)
        {
            Pre = 0;
            Post = 0;

            int i = Number.IndexOf('.');
            Post = Number.Length - (i + 1);
            Pre = Number.Length - (Post + 1);
        }
        #endregion
    }
}
