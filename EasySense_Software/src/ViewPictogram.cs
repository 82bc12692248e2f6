/*
 * Draws a pictogram graph as a WinForms user control. The graph frame (axes, ticks, scales,
 * titles, channel keys and values) is painted onto an off-screen bitmap, and child
 * ViewSubPictogram controls are laid out inside the graph area as rows (horizontal) or columns
 * (vertical). RedrawAll is the main path: it recreates the bitmap, draws the axes, recomputes the
 * graph and title rectangles, positions the children, then draws titles, ticks, keys and values;
 * OnPaint only copies the bitmap to the screen. Children are found through Controls.Find by their
 * Name, which holds a channel number as text, so snapshot and counting pictograms get new names by
 * adding a channel count or increment. DoPrinting repeats the drawing steps on a printer Graphics
 * and then restores the screen layout, while counting mode asks the owning Mode_Pictogram for
 * counts, channels and limit tables.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;


namespace EasySense_Software
{
	/// <summary>
	/// Summary description for ViewPictogram.
	/// </summary>
	public class ViewPictogram : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Upper bound in pixels for the side of the square channel key thumbnails drawn in the
        /// margin; a pictogram smaller than this uses its own height (horizontal) or width
        /// (vertical) instead.
        /// </summary>
        const int KEY_SIZE_MAX = 48;

        /// <summary>
        /// Signature of ChannelClicked; ViewSubPictogram_Click passes the clicked child as sender
        /// together with the original mouse arguments.
        /// </summary>
        public delegate void ChannelClickedHandler(object sender, MouseEventArgs e);

        /// <summary>
        /// Horizontal stacks pictograms as rows down the graph area with titles in the left margin;
        /// Vertical places them as columns across it with titles along the bottom.
        /// </summary>
        public enum Orientation
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Chooses which extras are drawn around the pictograms: Pictogram mode draws no channel
        /// keys, only BarGraph draws ticks and numeric scales, and BarGraph shows channel values
        /// only while counting.
        /// </summary>
        public enum DisplayMode
        {
            Pictogram,
            BlockGraph,
            BarGraph
        }

        /// <summary>
        /// Each value is cast to int to index _GraphColors, so the order of these six names must
        /// match the order of that array.
        /// </summary>
        public enum GraphColor
        {
            Parrot,
            Rose,
            Lavender,
            White,
            Turquoise,
            Green
        }

        /// <summary>
        /// Limit checked by AddPictogram, AddPictograms, AddSnapShot and AddPictogramsFromFile, and
        /// the divisor used to size each pictogram; counting setup resets it to 0 and raises it by
        /// one for every pictogram it adds.
        /// </summary>
        private int _MaxPictograms = 4;

        /// <summary>
        /// Owning mode object; the graph reads its counting mode, channel A and B numbers, count
        /// values and limit tables from it, and passes label edits and real-value updates back to
        /// it.
        /// </summary>
        private Mode_Pictogram _Parent;

        /// <summary>
        /// Off-screen bitmap that the Draw methods paint into; OnPaint copies it to the screen and
        /// PrintImage hands it out directly.
        /// </summary>
        private Bitmap _SurfaceBmp;
        /// <summary>
        /// Graphics used by every Draw method; it normally wraps _SurfaceBmp, but during DoPrinting
        /// it is the printer's Graphics.
        /// </summary>
        private Graphics _g;

        /// <summary>
        /// The axis objects hold margins, scale range and tick points; both are null during the
        /// constructor's first redraw, which every Draw method checks for.
        /// </summary>
        private Xaxis _Xaxis;
        private Yaxis _Yaxis;

        /// <summary>
        /// Plot rectangle inside the axes, recomputed by UpdateGraphRectangle from _ClientArea and
        /// the axis offsets; pictogram sizes, positions, ticks and labels are all measured from it.
        /// </summary>
        protected Rectangle _GraphArea;
        /// <summary>
        /// Strip above the graph area, set by UpdateTitleRectangle; a double click inside it opens
        /// the graph title editor.
        /// </summary>
        private Rectangle _TitleArea = new Rectangle(0,0,0,0);

        /// <summary>
        /// Number of snapshots taken; the title mouse handlers do nothing while it is 0, and
        /// GetLastChannelValue uses it to find the newest copy of a channel.
        /// </summary>
        private int _SampleNumber;
        
        private int _NoOfChannels;

        private bool _DividersOn = true;
        private bool _TitlesOn = true;

        /// <summary>
        /// The single pictogram currently chosen to show real values, or null when none is
        /// selected; only the ChannelClicked handler changes it.
        /// </summary>
        private ViewSubPictogram _ValuesChannel;

        private Font _GraphTitleFont;
        private Pen _GraphTitlePen;

        private ArrayList _TitleHotSpots = new ArrayList();
        private ArrayList _TitleText = new ArrayList();
        /// <summary>
        /// Rebuilt by every DrawTitles call with one TitleDetails per drawn, editable title;
        /// MouseMove and MouseClick hit-test the mouse position against it.
        /// </summary>
        private ArrayList _TitleDetails = new ArrayList();

        /// <summary>
        /// Channel numbers registered for counting inputs A and B by AddChannelToCountArray; only
        /// the first entry of each list is used to place count titles and values.
        /// </summary>
        private ArrayList _Achannels = new ArrayList();
        private ArrayList _Bchannels = new ArrayList();

        /// <summary>
        /// True only while DoPrinting runs; ClearSurface then leaves _g undisposed and
        /// DrawGraphTitle adds the print area's left edge to the title position.
        /// </summary>
        private bool _Printing;

        private Mode_Pictogram.PictogramMode _CurrentMode;
        private DisplayMode _DisplayMode;

        private Orientation _GraphOrientation;
        private string _GraphTitle = "";

        /// <summary>
        /// Pale surface colours indexed by GraphColor, in the same order as that enum.
        /// </summary>
        private Color[] _GraphColors = new Color[] { Color.FromArgb(237, 239, 255), Color.FromArgb(252, 244, 255),
                                                     Color.FromArgb(246, 237, 255), Color.FromArgb(255, 255, 255),
                                                     Color.FromArgb(239, 255, 248), Color.FromArgb(245, 255, 226) };

        /// <summary>
        /// Rectangle all layout is measured from: the control's client rectangle on screen, or the
        /// print rectangle while DoPrinting runs.
        /// </summary>
        private Rectangle _ClientArea;
        private int _GraphColorIndex;

        /// <summary>
        /// Last display mode pushed to the children; stored so the getter can report it.
        /// </summary>
        private ViewSubPictogram.PictogramDisplay _PictogramDisplayMode;

        private System.ComponentModel.IContainer components;

        public int SampleNumber
        {
            get { return _SampleNumber; }
            set { _SampleNumber = value; }
        }

        /// <summary>
        /// Write-only: stores the colour index for GraphColorIndex, gives the control and each
        /// child pictogram the matching pale colour, then rebuilds the whole drawing.
        /// </summary>
        public GraphColor GraphSurfaceColor
        {
            set
            {
                this.BackColor = _GraphColors[(int)value];
                _GraphColorIndex = (int)value;

                // Children get the new colour before RedrawAll runs, so PlacePictograms redraws
                // them with it.
                foreach (ViewSubPictogram p in this.Controls)
                {
                    p.GraphSurfaceColor = _GraphColors[(int)value];
                }

                RedrawAll();
            }
        }

        /// <summary>
        /// Index into _GraphColors of the last colour set through GraphSurfaceColor.
        /// </summary>
        public int GraphColorIndex
        {
            get { return _GraphColorIndex; }
        }

        /// <summary>
        /// These four pass straight through to the axes; setting either bound makes that axis
        /// recompute its tick spacing.
        /// </summary>
        public float XaxisScaleMin
        {
            get { return _Xaxis.ScaleMin; }
            set { _Xaxis.ScaleMin = value; }
        }

        public float XaxisScaleMax
        {
            get { return _Xaxis.ScaleMax; }
            set { _Xaxis.ScaleMax = value; }
        }

        public float YaxisScaleMin
        {
            get { return _Yaxis.ScaleMin; }
            set { _Yaxis.ScaleMin = value; }
        }

        public float YaxisScaleMax
        {
            get { return _Yaxis.ScaleMax; }
            set { _Yaxis.ScaleMax = value; }
        }

        /// <summary>
        /// Changing the limit does not move existing pictograms until the next PlacePictograms
        /// call.
        /// </summary>
        public int MaxPictograms
        {
            get { return _MaxPictograms; }
            set { _MaxPictograms = value; }
        }

        /// <summary>
        /// Exposes the live child collection, not a copy; positions in it are the indices that
        /// TitleDetails and GetPictogramImage use.
        /// </summary>
        public ControlCollection Pictograms
        {
            get { return this.Controls; }
        }

        /// <summary>
        /// Builds an array of fresh clones in child order through ClonePictogram; the clones are
        /// not added to this control.
        /// </summary>
        public ViewSubPictogram[] CopyOfPictograms
        {
            get
            {
                ViewSubPictogram[] pictograms = new ViewSubPictogram[this.Controls.Count];

                // Starts at -1 because the pre-increment below makes the first write go to index
                // 0.
                int i = -1;
                foreach (ViewSubPictogram p in this.Controls)
                {
                    pictograms[++i] = ClonePictogram(p);
                }

                return pictograms;
            }
        }

        public int PictogramCount
        {
            get { return this.Controls.Count; }
        }

        /// <summary>
        /// Only stored here; the new mode takes effect on the next redraw.
        /// </summary>
        public DisplayMode GraphDisplayMode
        {
            get { return _DisplayMode; }
            set { _DisplayMode = value; }
        }

        /// <summary>
        /// Mode value kept by this control; some draw steps read this copy while others ask
        /// _Parent.CurrentPictogramMode, so both should agree.
        /// </summary>
        public Mode_Pictogram.PictogramMode CurrentMode
        {
            get { return _CurrentMode; }
            set { _CurrentMode = value; }
        }

        /// <summary>
        /// Before switching, copies the scale range so both axes hold the same bounds: Horizontal
        /// takes the Y range onto X, Vertical takes the X range onto Y. Both axes are then told the
        /// orientation, which picks their margins, and the graph is redrawn.
        /// </summary>
        public Orientation GraphOrientation
        {
            get { return _GraphOrientation; }
            set
            {
                _GraphOrientation = value;
                switch (_GraphOrientation)
                {
                    case Orientation.Horizontal:
                        _Xaxis.ScaleMin = _Yaxis.ScaleMin;
                        _Xaxis.ScaleMax = _Yaxis.ScaleMax;
                        break;
                    case Orientation.Vertical:
                        _Yaxis.ScaleMin = _Xaxis.ScaleMin;
                        _Yaxis.ScaleMax = _Xaxis.ScaleMax;
                        break;
                }
                // Margins depend on orientation, so the axes must learn it before RedrawAll
                // measures the graph area.
                _Xaxis.GraphOrientation = value;
                _Yaxis.GraphOrientation = value;

                RedrawAll();
            }
        }

        /// <summary>
        /// Stores the flag and pushes it to each child; nothing is redrawn here.
        /// </summary>
        public bool DividersOn
        {
            get { return _DividersOn; }
            set
            {
                _DividersOn = value;
                foreach (ViewSubPictogram p in this.Controls)
                {
                    p.DividersOn = value;
                }
            }
        }

        /// <summary>
        /// Pushes the flag into each child's TitleOn, which the title drawing methods check per
        /// pictogram; nothing is redrawn here.
        /// </summary>
        public bool TitlesOn
        {
            get { return _TitlesOn; }
            set
            {
                _TitlesOn = value;
                foreach (ViewSubPictogram p in this.Controls)
                {
                    p.TitleOn = value;
                }
            }
        }

        /// <summary>
        /// Returns the live off-screen bitmap, not a copy; the next ClearSurface disposes it and
        /// creates a new one.
        /// </summary>
        public Bitmap PrintImage
        {
            get { return _SurfaceBmp; }
        }

        /// <summary>
        /// Pushes the display mode to every child; counting setup and the snapshot methods set
        /// their own per-child mode instead.
        /// </summary>
        public ViewSubPictogram.PictogramDisplay PictogramDisplayMode
        {
            get { return _PictogramDisplayMode; }
            set
            {
                _PictogramDisplayMode = value;
                foreach (ViewSubPictogram p in this.Controls)
                {
                    p.PictogramDisplayMode = value;
                }
            }
        }

        /// <summary>
        /// Stored for callers; the drawing code in this control takes channel counts as method
        /// arguments instead.
        /// </summary>
        public int NoOfChannels
        {
            get { return _NoOfChannels;}
            set {_NoOfChannels = value;}
        }

        /// <summary>
        /// Null when no pictogram is selected for real-value display.
        /// </summary>
        public ViewSubPictogram ValuesChannel
        {
            get { return _ValuesChannel;}
        }

        public string GraphTitle
        {
            get { return _GraphTitle; }
            set { _GraphTitle = value; }
        }

        /// <summary>
        /// Value type recording where one pictogram title was drawn, its text and the child index
        /// it belongs to; DrawHorizontalTitles and DrawVerticalTitles create these and the mouse
        /// handlers read them.
        /// </summary>
        public struct TitleDetails
        {
            private Rectangle _TitleHotSpot;
            private string _TitleText;
            private int _PictogramIndex;

            public TitleDetails(Rectangle TitleHotSpot, string TitleText, int PictogramIndex)
            {
                _TitleHotSpot = TitleHotSpot;
                _TitleText = TitleText;
                _PictogramIndex = PictogramIndex;
            }

            // The hotspot refers to the area that can be clicked on to edit
            // the pictogram title.
            public Rectangle TitleHotSpot
            {
                get
                {
                    return _TitleHotSpot;
                }
                set
                {
                    _TitleHotSpot = value;
                }
            }

            // The text that will be displayed as the pictogram title.
            public string TitleText
            {
                get
                {
                    return _TitleText;
                }
                set
                {
                    _TitleText = value;
                }
            }

            // The index of the pictogram that is associated with the title.
            public int PictogramIndex
            {
                get
                {
                    return _PictogramIndex;
                }
                set
                {
                    _PictogramIndex = value;
                }
            }

        }

        // This event is raised when a pictogram channel is clicked.
        public event ChannelClickedHandler ChannelClicked;

        /// <summary>
        /// Order matters: InitializeComponent sets the designer size and colour before _ClientArea
        /// is captured, and the axes need the control's Font.
        /// </summary>
        public ViewPictogram(Mode_Pictogram Parent)
        {
            InitializeComponent();

            _Parent = Parent;
            // The control paints only a finished bitmap; double buffering also keeps the copy from
            // flickering.
            this.DoubleBuffered = true;
            _ClientArea = this.ClientRectangle;

            // Runs a first RedrawAll before the title font and axes exist; that works because the
            // axis and title steps check for null and there are no children yet.
            GraphSurfaceColor = GraphColor.White;

            // Graph title uses the control font's family at 14 points.
            _GraphTitleFont = new Font(this.Font.Name, 14);
            _GraphTitlePen = new Pen(Brushes.Black, 1);

            DividersOn = true;

            _Xaxis = new Xaxis(this);
            _Yaxis = new Yaxis(this);

            // Configure the events.
            this.MouseMove += new MouseEventHandler(ViewPictogram_MouseMove);
            this.MouseClick += new MouseEventHandler(ViewPictogram_MouseClick);
            this.MouseDoubleClick += new MouseEventHandler(ViewPictogram_MouseDoubleClick);
            // The control subscribes to its own ChannelClicked event, so a child click raised
            // through ViewSubPictogram_Click runs the selection handler as well as any outside
            // subscribers.
            ChannelClicked += new ChannelClickedHandler(ViewPictogram_ChannelClicked);
        }

        #region EditBox class
        /// <summary>
        /// Borderless form without a taskbar entry holding one TextBox, shown at a screen point for
        /// in-place title editing; EditTitle polls IsClosed and then reads Result and EditBoxText.
        /// </summary>
        internal class EditBox : System.Windows.Forms.Form
        {
            private TextBox _TextBox = new TextBox();
            private Point _EditBoxLocation;
            private string _TitleText;
            /// <summary>
            /// Stays Cancel unless the accept key is pressed or the box loses focus.
            /// </summary>
            private DialogResult _Result = DialogResult.Cancel;
            /// <summary>
            /// Set right after Close in every closing path; EditTitle loops until it turns true.
            /// </summary>
            private bool _IsClosed;

            /// <summary>
            /// Setting fills both the TextBox and the cached text; TextChanged keeps the cache
            /// current so the text can still be read after the form has closed.
            /// </summary>
            public string EditBoxText
            {
                get { return _TitleText; }
                set
                {
                    _TextBox.Text = value;
                    _TitleText = value;
                }
            }

            public DialogResult Result
            {
                get { return _Result; }
            }

            public bool IsClosed
            {
                get {return _IsClosed;}
            }

            /// <summary>
            /// The form takes the TextBox's size so it shows exactly one text line at the given
            /// screen point.
            /// </summary>
            public EditBox(Point EditBoxLocation, Font EditBoxFont, int EditBoxWidth)
            {
                _EditBoxLocation = EditBoxLocation;
                _TextBox = new TextBox();
                _TextBox.Font = EditBoxFont;
                _TextBox.Width = EditBoxWidth;
                _TextBox.Location = new Point(0,0);

                // Configure the events.
                _TextBox.KeyPress += new KeyPressEventHandler(TextBox_KeyPress);
                _TextBox.TextChanged += new EventHandler(TextBox_TextChanged);
                _TextBox.LostFocus += new EventHandler(EditBox_LostFocus);

                // Create the form.
                this.Controls.Add(_TextBox);
                this.FormBorderStyle = FormBorderStyle.None;
                this.ShowInTaskbar = false;
                this.SizeGripStyle = SizeGripStyle.Hide;
                // Sized to the TextBox after the font and width are applied, since the TextBox
                // height follows its font.
                this.Size = new Size(_TextBox.Size.Width, _TextBox.Size.Height);
                // Manual start position is needed for the Location below to be used instead of a
                // default placement.
                this.StartPosition = FormStartPosition.Manual;
                this.Location = _EditBoxLocation;
            }

            /// <summary>
            /// Re-applies the TextBox size on every paint so the form keeps matching it.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                this.Size = new Size(_TextBox.Size.Width, _TextBox.Size.Height);
            }

            // The LostFocus event handler.
            private void EditBox_LostFocus(object sender, EventArgs e)
            {
                // Clicking away counts as accepting the text, so EditTitle receives OK.
                _Result = DialogResult.OK;
                this.Close();
                _IsClosed = true;
            }

            // The KeyPress event handler.
            private void TextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
            {
                // Key character 27 marks the edit as cancelled and closes the form; EditTitle then
                // returns false and the title is kept.
                if (e.KeyChar == 27)
                {
                    _Result = DialogResult.Cancel;
                    this.Close();
                    _IsClosed = true;
                }
                // Key character 13 accepts the edit: Result becomes OK, so EditTitle copies
                // EditBoxText out as the new title.
                if (e.KeyChar == 13)
                {
                    _Result = DialogResult.OK;
                    this.Close();
                    _IsClosed = true;
                }
            }

            // The TextChanged event handler.
            private void TextBox_TextChanged(object sender, System.EventArgs e)
            {
                _TitleText = _TextBox.Text;
            }

        }
        #endregion EditBox class

        #region Axis Class
        /// <summary>
        /// Holds one axis's scale range, tick spacing, tick length, fonts, label, tick-point array
        /// and orientation; ViewPictogram reads these when drawing and writes TickPoints back after
        /// drawing ticks.
        /// </summary>
        internal class Axis
        {
            protected Point _StartPoint;
            protected Point _EndPoint;
            protected Pen _AxisPen;
            protected ViewPictogram _Parent;

            protected float _ScaleMin;
            /// <summary>
            /// Defaults give a range of 0 to 10 with a tick every 1 unit and 5-pixel ticks.
            /// </summary>
            protected float _ScaleMax = 10;
            protected float _TickFrequency = 1;
            protected int _TickLength = 5;
            protected string _AxisLabel = "";

            protected Font _ScaleFont;
            protected Font _LabelFont;

            protected Point[] _TickPoints;

            protected Orientation _GraphOrientation;

            public Pen AxisPen
            {
                get { return _AxisPen; }
            }

            /// <summary>
            /// Each change to either bound re-derives the tick spacing from the new range.
            /// </summary>
            public float ScaleMin
            {
                get { return _ScaleMin; }
                set
                {
                    _ScaleMin = value;
                    SetTickFrequency();
                }
            }

            public float ScaleMax
            {
                get { return _ScaleMax; }
                set
                {
                    _ScaleMax = value;
                    SetTickFrequency();
                }
            }

            public int TickLength
            {
                get { return _TickLength; }
            }

            /// <summary>
            /// Also set directly by SetTickFrequency whenever a bound changes, so a value written
            /// here lasts only until the next bound change.
            /// </summary>
            public float TickFrequency
            {
                get { return _TickFrequency; }
                set { _TickFrequency = value; }
            }

            /// <summary>
            /// Filled by the tick drawing methods with one point per tick end; the scale methods
            /// place their labels at these points.
            /// </summary>
            public Point[] TickPoints
            {
                get { return _TickPoints; }
                set { _TickPoints = value; }
            }

            public Font ScaleFont
            {
                get { return _ScaleFont; }
                set { _ScaleFont = value; }
            }

            public Font LabelFont
            {
                get { return _LabelFont; }
                set { _LabelFont = value; }
            }

            public string AxisLabel
            {
                get { return _AxisLabel; }
                set { _AxisLabel = value; }
            }

            public Orientation GraphOrientation
            {
                set { _GraphOrientation = value; }
            }

            public Axis()
            {
                _StartPoint = new Point(0, 0);
                _EndPoint = new Point(0, 0);
                _AxisPen = new Pen(Color.Black, 1);
                
                // Size is range divided by spacing plus 1: with the defaults (10 - 0) / 1 + 1
                // gives 11 points, one per tick including both ends.
                _TickPoints = new Point[(int)((_ScaleMax - _ScaleMin) / _TickFrequency) + 1];
            }

            /// <summary>
            /// Picks a tick spacing from the range width using strict thresholds, later tests
            /// overriding earlier ones: 20 or less gives 1, up to 50 gives 5, up to 100 gives 10,
            /// up to 250 gives 25, up to 500 gives 50 and more than 500 gives 100. For example a
            /// range of 0 to 60 gives spacing 10 and six intervals.
            /// </summary>
            private void SetTickFrequency()
            {
                float ScaleDif = _ScaleMax - ScaleMin;
                // Reset to 1 first so that narrowing the range lowers the spacing again.
                _TickFrequency = 1;
                if (ScaleDif > 20)
                    _TickFrequency = 5;
                if (ScaleDif > 50)
                    _TickFrequency = 10;
                if (ScaleDif > 100)
                    _TickFrequency = 25;
                if (ScaleDif > 250)
                    _TickFrequency = 50;
                if (ScaleDif > 500)
                    _TickFrequency = 100;
            }

            private void ReMakeTickPoints()
            {
                _TickPoints = new Point[(int)((_ScaleMax - _ScaleMin) / _TickFrequency) + 1];
            }
        }
        #endregion Axis Class

        #region Xaxis Subclass
        /// <summary>
        /// X axis margins depend on orientation: horizontal graphs keep a 210-pixel left margin for
        /// titles, keys and values, vertical graphs a 110-pixel bottom margin for values, keys and
        /// titles under the columns.
        /// </summary>
        internal class Xaxis : Axis
        {
            /// <summary>
            /// Pixel margins measured inward from the edges of _ClientArea.
            /// </summary>
            public const int	VERT_LEFT_OFFSET		= 60;
	        public const int	HORZ_LEFT_OFFSET		= 210;
	        public const int	HORZ_VALUE_OFFSET		= 60;
	        public const int	HORZ_UNITS_OFFSET		= 60;
	        public const int	HORZ_BOTTOM_OFFSET		= 60;
            public const int    VERT_BOTTOM_OFFSET      = 110;
            public const int    RIGHT_OFFSET            = 20;            
            public const int	SCALE_OFFSET			= 10;
	        public const int	SENSOR_NAME_LEFT_OFFSET	= 5;
	        public const int	SENSOR_NAME_RIGHT_OFFSET= 5;
	        public const int	SENSOR_NAME_BOTTOM_OFFSET= 5;

            /// <summary>
            /// 210 pixels when horizontal, 60 when vertical.
            /// </summary>
            public int LeftOffset
            {
                get
                {
                    if (_GraphOrientation == Orientation.Horizontal)
                        return HORZ_LEFT_OFFSET;
                    else
                        return VERT_LEFT_OFFSET;
                }
            }

            /// <summary>
            /// 60 pixels when horizontal, 110 when vertical.
            /// </summary>
            public int BottomOffset
            {
                get
                {
                    if (_GraphOrientation == Orientation.Horizontal)
                        return HORZ_BOTTOM_OFFSET;
                    else
                        return VERT_BOTTOM_OFFSET;
                }
            }

            public int RightOffset
            {
                get
                {
                    return RIGHT_OFFSET;
                }
            }

            public int ScaleOffset
            {
                get
                {
                    return SCALE_OFFSET;
                }
            }

            /// <summary>
            /// Scale labels use a 14-point font of the parent's family; the axis label uses the
            /// parent's own font.
            /// </summary>
            public Xaxis(ViewPictogram Parent)
            {
                _Parent = Parent;
                _ScaleFont = new System.Drawing.Font(Parent.Font.Name, 14);
                _LabelFont = Parent.Font;
            }
        }
        #endregion Xaxis Subclass

        #region Yaxis Subclass
        /// <summary>
        /// Y axis margins: the same left margins as the X axis, a fixed 40-pixel top margin, and a
        /// scale offset of 0, so horizontal value labels end flush at the graph area's left edge.
        /// </summary>
        internal class Yaxis : Axis
        {
            public const int	VERT_LEFT_OFFSET		= 60;
	        public const int	HORZ_LEFT_OFFSET		= 210;
	        public const int	HORZ_VALUE_OFFSET		= 60;
	        public const int	HORZ_UNITS_OFFSET		= 60;
            public const int	TOP_OFFSET			= 40;
	        public const int	HORZ_BOTTOM_OFFSET		= 60;
            public const int VERT_BOTTOM_OFFSET = 110;
	        public const int	SCALE_OFFSET			= 0;
	        public const int	SENSOR_NAME_START	= 5;
	        public const int	SENSOR_NAME_END		= 140;

            public int LeftOffset
            {
                get
                {
                    if (_GraphOrientation == Orientation.Horizontal)
                        return HORZ_LEFT_OFFSET;
                    else
                        return VERT_LEFT_OFFSET;
                }
            }

            public int TopOffset
            {
                get
                {
                    return TOP_OFFSET;
                }
            }

            public int BottomOffset
            {
                get
                {
                    if (_GraphOrientation == Orientation.Horizontal)
                        return HORZ_BOTTOM_OFFSET;
                    else
                        return VERT_BOTTOM_OFFSET;
                }
            }

            public int ScaleOffset
            {
                get
                {
                    return SCALE_OFFSET;
                }
            }

            /// <summary>
            /// No label font is assigned; the Y axis is drawn with its scale font only.
            /// </summary>
            public Yaxis(ViewPictogram Parent)
            {
                _Parent = Parent;
                _ScaleFont = new System.Drawing.Font(Parent.Font.Name, 14);
            }
        }
        #endregion Yaxis SubClass  

        #region Graph_Methods
        //*******************************************
        // Clears the surface.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void ClearSurface()
        {
            // Builds the new bitmap and Graphics before releasing the old ones, so _SurfaceBmp and
            // _g never point at disposed objects; if creation fails, for example for a zero width
            // or height, the exception is swallowed and the previous surface stays in use.
            try
            {
                Bitmap newBmp = new Bitmap(this.Width, this.Height);
                Graphics newG = Graphics.FromImage( newBmp );
                // While printing, _g belongs to the printer and is not ours to dispose.
                if (!_Printing && _g != null)
                    _g.Dispose();
                if (_SurfaceBmp != null)
                    _SurfaceBmp.Dispose();
                _SurfaceBmp = newBmp;
                _g = newG;
                // Fills the fresh bitmap with the colour chosen through GraphSurfaceColor.
                _g.Clear(this.BackColor);
            }
            catch
            {
            }
        }

        //*******************************************
        // The OnResize event handler.
        //
        // Parameters : System.EventArgs (the event that occurred).
        //
        // Returns : void
        //*******************************************
        protected override void OnResize(EventArgs e)
        {
            // Layout is measured from _ClientArea, so it is refreshed before RedrawAll rebuilds
            // the bitmap at the new size.
            base.OnResize (e);

            _ClientArea = this.ClientRectangle;
            RedrawAll();
        }

        //*******************************************
        // The OnPaint event handler.
        //
        // Parameters : PaintEventArgs (contains relevant information
        //              about the event that occurred e.g the graphics
        //              surface to paint on).
        //
        // Returns : void
        //*******************************************
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint (e);
            // Only copies the prepared bitmap; the real drawing happens in RedrawAll and the other
            // Draw methods, which the constructor runs once so _SurfaceBmp exists.
            e.Graphics.DrawImage(_SurfaceBmp, 0, 0);
        }

        //*******************************************
        // The MouseMove event handler.
        //
        // Parameters : Object (the sender of the event),
        //              MouseEventArgs (contains information about the
        //              event that occurred)
        // Returns : void
        //*******************************************
        private void ViewPictogram_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Title editing is only offered once a snapshot exists, so before that the cursor is
            // left alone.
            if (_SampleNumber == 0)
                return;

            // Loop through all of the titles of the pictograms on the graph
            // and ensure that when the mouse cursor is positioned over a title
            // that it is drawn as a hand.  This indicates to the user that the
            // title is there to be clicked on.
            foreach (TitleDetails td in _TitleDetails)
            {
                // Returns on the first hit so a later hotspot can't reset the cursor; when no
                // hotspot contains the point the cursor ends as the arrow, and with no titles
                // recorded it is left unchanged.
                if (td.TitleHotSpot.Contains(e.Location))
                {
                    this.Cursor = Cursors.Hand;
                    return;
                }
                else
                    this.Cursor = Cursors.Arrow;
            }
        }

        //*******************************************
        // The MouseClick event handler.
        //
        // Parameters : Object (the sender of the event),
        //              MouseEventArgs (contains relevant information
        //              about the event that occurred e.g the area of
        //              the control that the user clicked in).
        //
        // Returns : void
        //*******************************************
        private void ViewPictogram_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Same guard as MouseMove: no title editing before the first snapshot.
            if (_SampleNumber == 0)
                return;

            // Loop through all of the titles of the pictograms on the graph
            // and ensure that when a title is clicked the correct title can be
            // modified.
            string strTitle;
            foreach (TitleDetails td in _TitleDetails)
            {
                Rectangle R = td.TitleHotSpot;
                if (R.Contains(e.Location))
                {
                    // Opens the inline editor at the hotspot's screen position, 135 pixels wide
                    // (the width horizontal titles are fitted to), in the Y axis scale font; a
                    // cancelled edit returns with no change.
                    if (!EditTitle(this.RectangleToScreen(td.TitleHotSpot).Location, _Yaxis.ScaleFont, 135, td.TitleText, out strTitle))
                        return;

                    // PictogramIndex is the child's position in Controls when the titles were last
                    // drawn, so the new text goes back to that child.
                    ViewSubPictogram p = (ViewSubPictogram)this.Pictograms[td.PictogramIndex];
                    p.Title = strTitle;

                    // RedrawAll clears and refills _TitleDetails, the list this foreach is
                    // walking, so the method must return straight after it rather than continue
                    // the loop.
                    RedrawAll();
                    return;
                }
            }
        }
        //*******************************************
        // The MouseDoubleClick event handler.
        //
        // Parameters : Object (the sender of the event),
        //              MouseEventArgs (contains information about the
        //              event that occurred)
        // Returns : void
        //*******************************************
        private void ViewPictogram_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A double click in the strip above the graph opens a dialog seeded with the current
            // graph title; only OK stores the new text and redraws.
            if (_TitleArea.Contains(e.Location))
            {
                DialogEditString editgraphtitle = new DialogEditString(MT.LU("TITLE_S1"));
                editgraphtitle.strText = _GraphTitle;
                if (editgraphtitle.ShowDialog() == DialogResult.OK)
                {
                    _GraphTitle = editgraphtitle.strText;
                    RedrawAll();
                }
            }
        }

        /// <summary>
        /// Same dialog as the double-click path, with an EventHandler signature so it can be wired
        /// to any event of that type.
        /// </summary>
        public void EditGraphTitle(object sender, EventArgs e)
        {
            DialogEditString editgraphtitle = new DialogEditString(MT.LU("TITLE_S1"));
            editgraphtitle.strText = _GraphTitle;
            if (editgraphtitle.ShowDialog() == DialogResult.OK)
            {
                _GraphTitle = editgraphtitle.strText;
                RedrawAll();
            }
        }

        /// <summary>
        /// Runs the RedrawAll steps against the caller's Graphics with _ClientArea set to
        /// PrintArea, then has each child print itself. It skips ClearSurface, UpdateTitleRectangle
        /// and DrawExtendedDividers. PlacePictograms moves the real child controls to print
        /// coordinates, which is why the RedrawAll at the end is needed to put them back on screen.
        /// </summary>
        public void DoPrinting(Graphics g, Rectangle PrintArea)
        {

            // Set before _g is replaced: the RedrawAll at the end calls ClearSurface, which checks
            // this flag so it does not dispose the printer's Graphics.
            _Printing = true;
            _g = g;
            _ClientArea = PrintArea;

            DrawXaxis();
            DrawYaxis();
            // The graph rectangle is recomputed from PrintArea, so every later step positions its
            // output inside the print area.
            UpdateGraphRectangle();

            // Place the pictograms before drawing the titles as the vertical offset of the titles is determined by the pictogram positions.
            PlacePictograms();

            DrawTitles();
            DrawGraphTitle();
            DrawTicksAndScales();
            DrawXaxisLabel();
            DrawChannelKeys();
            DrawChannelValues();

            // Each child draws its own content onto the printer Graphics after the frame around it
            // is drawn.
            foreach (ViewSubPictogram channel in this.Controls)
                channel.DoPrinting(g);

            // After the print reset _ClientArea to the real client area.
            _ClientArea = this.ClientRectangle;
            // Rebuilds the screen bitmap, which also replaces _g with a Graphics for the new
            // bitmap and moves the children back.
            RedrawAll();
            // Cleared only after RedrawAll, whose ClearSurface has by then switched _g to a new
            // bitmap Graphics.
            _Printing = false;
        }

        /// <summary>
        /// Returns a new bitmap of the given size with Original stretched to fill it; the caller
        /// owns the result.
        /// </summary>
        private Bitmap ResizeBitmap(Bitmap Original, int Width, int Height)
        {
            Bitmap result = new Bitmap(Width, Height);

            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(Original, 0, 0, Width, Height);
            }

            return result;
        }

        //*******************************************
        // Redraws the whole object.
        //
        // Parameters : void
        //
        // Returns : void
        //*******************************************
        public void RedrawAll()
        {
            // Full rebuild in a fixed order: axes, then the graph rectangle (ticks, titles, keys
            // and values measure from it), then the title strip, then child placement, because
            // title and value positions read the children's new locations. Refresh at the end
            // paints synchronously.
            ClearSurface();
            
            DrawXaxis();
            DrawYaxis();
            UpdateGraphRectangle();
            UpdateTitleRectangle();

            // Place the pictograms before drawing the titles as the vertical offset of the titles is determined by the pictogram positions.
            PlacePictograms();

            DrawTitles();
            DrawGraphTitle();
            DrawTicksAndScales();
            DrawExtendedDividers();
            DrawXaxisLabel();
            DrawChannelKeys();
            DrawChannelValues();

            this.Refresh();
        }

        /// <summary>
        /// Same steps as RedrawAll but ends with Invalidate, so the paint is queued rather than
        /// forced immediately.
        /// </summary>
        public void RedrawCounting()
        {
            ClearSurface();

            DrawXaxis();
            DrawYaxis();
            UpdateGraphRectangle();
            UpdateTitleRectangle();

            // Place the pictograms before drawing the titles as the vertical offset of the titles is determined by the pictogram positions.
            PlacePictograms();

            DrawTitles();
            DrawGraphTitle();
            DrawTicksAndScales();
            DrawExtendedDividers();
            DrawXaxisLabel();
            DrawChannelKeys();
            DrawChannelValues();

            this.Invalidate();
        }

        /// <summary>
        /// Draws ticks, scales and dividers on top of the current surface without clearing it;
        /// AddSnapShot uses it after its own partial redraw.
        /// </summary>
        private void RedrawScalesAndDividers()
        {
            DrawTicksAndScales();
            DrawExtendedDividers();
            this.Invalidate();
        }

        /// <summary>
        /// Extends each child's divider lines outside the pictogram: in horizontal layout from the
        /// child's left edge leftwards to 40 pixels left of the client area's left edge, in
        /// vertical layout from the child's bottom down to the client bottom. Vertical layout draws
        /// only the top divider.
        /// </summary>
        private void DrawExtendedDividers()
        {
            foreach (ViewSubPictogram p in this.Controls)
            {
                switch (_GraphOrientation)
                {
                    case Orientation.Horizontal:
                        if (p.ShowTopDivider == true)
                        {
                            _g.DrawLine(Pens.Black, new Point(p.Left, p.Top + 1), new Point(_ClientArea.Left - 40, p.Top + 1));
                        }
                        if (p.ShowBottomDivider == true)
                        {
                            _g.DrawLine(Pens.Black, new Point(p.Left, p.Bottom - 1), new Point(_ClientArea.Left - 40, p.Bottom - 1));
                        }
                        break;
                    case Orientation.Vertical:
                        if (p.ShowTopDivider == true)
                        {
                            _g.DrawLine(Pens.Black, new Point(p.Left, p.Bottom), new Point(p.Left, _ClientArea.Bottom));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Ticks and numeric scales appear only in BarGraph mode; horizontal graphs scale the X
        /// axis and vertical graphs the Y axis.
        /// </summary>
        private void DrawTicksAndScales()
        {
            if (_GraphOrientation == Orientation.Horizontal)
            {
                if (_DisplayMode != DisplayMode.BarGraph)
                    return;

                DrawXaxisTicks();
                DrawXaxisScale();
            }

            if (_GraphOrientation == Orientation.Vertical)
            {
                if (_DisplayMode != DisplayMode.BarGraph)
                    return;

                DrawYaxisTicks();
                DrawYaxisScale();
            }
        }

        #region X-Axis Drawing Methods
        private void DrawXaxis()
        {
            if (_Xaxis == null)
                return;

            // The line sits BottomOffset pixels above the client bottom, lifted by half the pen
            // width, and runs from LeftOffset to RightOffset inside the client edges. Example: a
            // client area 400 high in horizontal layout gives y = 400 - (60 + 0) = 340.
            _g.DrawLine(_Xaxis.AxisPen, new Point(_ClientArea.Left + _Xaxis.LeftOffset, _ClientArea.Bottom - (_Xaxis.BottomOffset + (int)_Xaxis.AxisPen.Width / 2)), new Point(_ClientArea.Right - _Xaxis.RightOffset, _ClientArea.Bottom - (_Xaxis.BottomOffset + (int)_Xaxis.AxisPen.Width / 2)));
        }
        
        /// <summary>
        /// Bar graphs get evenly spaced ticks; other modes place ticks by the image width inside a
        /// pictogram.
        /// </summary>
        private void DrawXaxisTicks()
        {
            switch (_DisplayMode)
            {
                case DisplayMode.BarGraph:
                    DrawBarGraphXaxisTicks();
                    break;

                default:
                    DrawPictographXaxisTicks();
                    break;
            }
        }
        
        //*******************************************
        // Draws the X-axis ticks for Pictogram Mode.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void DrawPictographXaxisTicks()
        {
            // Places ticks at image centres: the first tick at the middle of the first image of
            // the chosen child, then one image width plus DSOffset per step. Example: graph left
            // 60, image width 30, ImageArea.Left 4 and DSOffset 2 give a first tick at 60 - 1 + 15
            // + 4 + 2 = 80 and the next at 112.
            if (_Xaxis != null)
            {
                ControlCollection Channels = this.Controls;

                float ScaleLength = (_Xaxis.ScaleMax - _Xaxis.ScaleMin);

                int Intervals = (int)(ScaleLength / _Xaxis.TickFrequency);

                int ChannelWidth = 0;
                int NeededSpace = 0;
                int DSOffset = 0;

                // If the graph has no channels (no images), then do the following :
                if (Channels.Count == 0)
                {
                    // Determine the width of a channel by dividing the width
                    // of the graph by the number of intervals.
                    ChannelWidth = _GraphArea.Width / Intervals;
                    NeededSpace = ChannelWidth / 2;
                }

                else
                {
                    // Finds the child with the largest CurrentArbValue; ties keep the earliest,
                    // and if no value is above 0 pos stays 0 so the first child is used.
                    int loop = 0, oldarbVal = 0, pos = 0;


                    foreach (ViewSubPictogram p in Channels)
                    {
                        if (p.CurrentArbValue > oldarbVal)
                        {
                            oldarbVal = p.CurrentArbValue;
                            pos = loop;
                        }
                        loop++;
                    }
                    ViewSubPictogram tmpp = (ViewSubPictogram)this.Controls[pos];
                    // The chosen child's image width and DeadSpaceOffset set the tick step for the
                    // whole axis.
                    ChannelWidth = tmpp.PictogramWidth;
                    DSOffset = tmpp.DeadSpaceOffset;
                    // The start tick is the middle of the first channel.
                    if (ChannelWidth == 0)
                        ChannelWidth = _GraphArea.Width / Intervals;
                    // Offset of the first tick from the graph's left edge: half an image, plus
                    // where the image area starts inside the child, plus DSOffset.
                    NeededSpace = ChannelWidth / 2 + tmpp.ImageArea.Left + DSOffset;
                }

                // Tick i is stored at index i; index 0 is filled after the loop with the graph's
                // left edge, so the ScaleMin label sits at the axis origin.
                Point[] newTickPoints = new Point[Intervals + 1];
                for (int loop = 1; loop <= Intervals; loop++)
                {
                    _g.DrawLine(_Xaxis.AxisPen, new Point(_GraphArea.Left - 1 + NeededSpace, _GraphArea.Bottom), new Point(_GraphArea.Left - 1 + NeededSpace, _GraphArea.Bottom + _Xaxis.TickLength));
                    newTickPoints[loop] = new Point(_GraphArea.Left - 1 + NeededSpace, _GraphArea.Bottom + _Xaxis.TickLength);

                    NeededSpace += ChannelWidth + DSOffset;
                }
                // Index 0 has no tick line drawn; it only anchors the first scale label at the
                // graph's left edge.
                newTickPoints[0] = new Point(_GraphArea.Left - 1, _GraphArea.Bottom + _Xaxis.TickLength);
                _Xaxis.TickPoints = newTickPoints;
            }
        }

        //*******************************************
        // Draws the Bar Graph ticks.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void DrawBarGraphXaxisTicks()
        {
            // Divides the graph width evenly into range/spacing intervals and draws a tick at the
            // end of each. Example: width 600 and range 0 to 60 (spacing 10) give 6 intervals of
            // 100 pixels, with ticks at Left - 1 + 100, + 200 and so on up to + 600.
            if (_Xaxis != null)
            {
                float Interval = _Xaxis.TickFrequency;
                float ScaleLength = (_Xaxis.ScaleMax - _Xaxis.ScaleMin);

                int Intervals = (int)(ScaleLength / Interval);
                // Float division keeps the rounding per tick rather than accumulating integer
                // remainders across the axis.
                float ChannelWidth = _GraphArea.Width / (float)Intervals;

                float NeededSpace = ChannelWidth;
                Point[] newTickPoints = new Point[Intervals + 1];
                for (int loop = 1; loop <= Intervals; loop++)
                {
                    _g.DrawLine(_Xaxis.AxisPen, new Point(_GraphArea.Left - 1 + (int)NeededSpace, _GraphArea.Bottom), new Point(_GraphArea.Left - 1 + (int)NeededSpace, _GraphArea.Bottom + _Xaxis.TickLength));
                    newTickPoints[loop] = new Point(_GraphArea.Left - 1 + (int)NeededSpace, _GraphArea.Bottom + _Xaxis.TickLength);

                    NeededSpace += ChannelWidth;
                }
                newTickPoints[0] = new Point(_GraphArea.Left - 1, _GraphArea.Bottom + _Xaxis.TickLength);
                _Xaxis.TickPoints = newTickPoints;
            }
        }

        /// <summary>
        /// Writes ScaleMin + i × spacing under tick point i. Labels and tick points have the same
        /// count because both are sized from the same range/spacing formula, so the tick methods
        /// must run first in the same redraw.
        /// </summary>
        private void DrawXaxisScale()
        {
            if (_Xaxis != null)
            {
                string[] Labels = new string[(int)((_Xaxis.ScaleMax - _Xaxis.ScaleMin) / _Xaxis.TickFrequency) + 1];

                int ScaleWidth = 0;

                for (int loop = 0; loop < Labels.Length; loop++)
                {
                    // Bound and spacing are truncated to whole numbers before forming each label,
                    // so ScaleMin 0 with spacing 10 gives 0, 10, 20 and so on; D1 prints at least
                    // one digit.
                    ScaleWidth = (int)_Xaxis.ScaleMin + loop * (int)_Xaxis.TickFrequency;
                    Labels[loop] = String.Format("{0:D1}", ScaleWidth);
                }

                ScaleWidth = 0;
                SizeF LabelSize;
                // tmprect starts as an empty rectangle and then tracks the last label drawn, so
                // each label is compared only with the previous one that was drawn.
                Point[] tmpArray = _Xaxis.TickPoints;
                Rectangle tmprect = new Rectangle(0, 0, 0, 0);
                foreach (string Label in Labels)
                {
                    LabelSize = _g.MeasureString(Label, _Xaxis.ScaleFont);
                    // ScaleWidth is reused as the tick index here; each label is centred on its
                    // tick's x and placed 5 pixels below the tick end.
                    PointF tmppoint = new PointF(tmpArray[ScaleWidth].X - LabelSize.Width / 2, tmpArray[ScaleWidth++].Y + 5);
                    Rectangle tmprect2 = new Rectangle((int)tmppoint.X, (int)tmppoint.Y, (int)LabelSize.Width, (int)LabelSize.Height);
                    // Don't draw a label that overlaps the previous one.
                    if (!tmprect2.IntersectsWith(tmprect))
                    {
                        _g.DrawString(Label, _Xaxis.ScaleFont, Brushes.Black, tmppoint);
                        tmprect = tmprect2;
                    }
                }
            }
        }

        private void DrawXaxisLabel()
        {
            if (_Xaxis != null)
            {
                // Centres the X axis label under the graph area, 2 pixels above the client bottom;
                // with the default empty label nothing visible is drawn.
                SizeF LabelSize = _g.MeasureString(_Xaxis.AxisLabel, _Xaxis.LabelFont);
                _g.DrawString(_Xaxis.AxisLabel, _Xaxis.LabelFont, Brushes.Black, new PointF(_GraphArea.Width / 2 - LabelSize.Width / 2 + _GraphArea.Left, _ClientArea.Bottom - LabelSize.Height - 2));
            }
        }
        #endregion X-Axis Drawing Methods

        #region Y-Axis Drawing Methods
        private void DrawYaxis()
        {
            if (_Yaxis != null)
            {
                // Vertical line at LeftOffset from the client's left edge, from BottomOffset above
                // the bottom up to TopOffset below the top; it meets the X axis line, which uses
                // the same left and bottom offsets.
                _g.DrawLine(_Yaxis.AxisPen, new Point(_ClientArea.Left + _Yaxis.LeftOffset, _ClientArea.Bottom - _Yaxis.BottomOffset),
                    new Point(_ClientArea.Left + _Yaxis.LeftOffset, _ClientArea.Top + _Yaxis.TopOffset));
            }
        }

        /// <summary>
        /// Only bar graphs have Y ticks; other modes draw none.
        /// </summary>
        private void DrawYaxisTicks()
        {
            switch (_DisplayMode)
            {
                case DisplayMode.BarGraph:
                    DrawBarGraphYaxisTicks();
                    break;
            }
        }

        //*******************************************
        // Draws the Y-axis ticks in Bar Graph Mode.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void DrawBarGraphYaxisTicks()
        {
            // Step size comes from the first child's ImageArea height rather than the graph
            // height. Example: image height 300 and range 0 to 30 (spacing 5) give 6 steps of 50
            // pixels upward from the graph bottom.
            if (_Yaxis != null)
            {
                // Without a child there is no image area to measure, so no Y ticks are drawn.
                if (this.Controls.Count == 0)
                    return;

                ViewSubPictogram FormChannel = (ViewSubPictogram)this.Controls[0];

                float Interval = _Yaxis.TickFrequency;
                float ScaleLength = (_Yaxis.ScaleMax - _Yaxis.ScaleMin);

                int Intervals = (int)(ScaleLength / Interval);
                // Ticks are drawn leftwards from the graph's left edge, TickLength pixels long, at
                // each step above the graph bottom.
                float ChannelWidth = FormChannel.ImageArea.Height / (float)Intervals;

                float NeededSpace = ChannelWidth;

                Point[] newTickPoints = new Point[Intervals + 1];
                for (int loop = 1; loop <= Intervals; loop++)
                {
                    _g.DrawLine(_Yaxis.AxisPen, new Point(_GraphArea.Left, _GraphArea.Bottom - (int)NeededSpace), new Point(_GraphArea.Left - _Yaxis.TickLength, _GraphArea.Bottom - (int)NeededSpace));
                    newTickPoints[loop] = new Point(_GraphArea.Left - _Yaxis.TickLength, _GraphArea.Bottom - (int)NeededSpace);
                    NeededSpace += ChannelWidth;
                }
                newTickPoints[0] = new Point(_GraphArea.Left - _Yaxis.TickLength, _GraphArea.Bottom);
                _Yaxis.TickPoints = newTickPoints;
            }
        }

        /// <summary>
        /// Builds the same ScaleMin + i × spacing labels as the X scale and places each
        /// right-aligned 5 pixels left of its tick end, vertically centred on it.
        /// </summary>
        private void DrawYaxisScale()
        {
            if (_Yaxis != null)
            {
                string[] Labels = new string[(int)((_Yaxis.ScaleMax - _Yaxis.ScaleMin) / _Yaxis.TickFrequency) + 1];

                int Height = 0;

                for (int loop = 0; loop < Labels.Length; loop++)
                {
                    Height = (int)_Yaxis.ScaleMin + loop * (int)_Yaxis.TickFrequency;
                    Labels[loop] = String.Format("{0:D1}", Height);
                }

                Height = 0;
                SizeF LabelSize;
                Point[] tmpArray = _Yaxis.TickPoints;
                Rectangle tmprect = new Rectangle(0, 0, 0, 0);
                foreach (string Label in Labels)
                {
                    LabelSize = _g.MeasureString(Label, _Yaxis.ScaleFont);
                    // Height is reused as the tick index; labels for ticks that were not drawn
                    // fall back on whatever TickPoints holds.
                    PointF Position = new PointF(tmpArray[Height].X - LabelSize.Width - 5, tmpArray[Height++].Y - LabelSize.Height / 2);
                    Rectangle tmprect2 = new Rectangle((int)Position.X, (int)Position.Y, (int)LabelSize.Width, (int)LabelSize.Height);
                    // Don't draw a label that overlaps the previous one.
                    if (!tmprect2.IntersectsWith(tmprect))
                    {
                        _g.DrawString(Label, _Yaxis.ScaleFont, Brushes.Black, Position);
                        tmprect = tmprect2;
                    }
                }
            }
        }
        #endregion Y-Axis Drawing Methods
        #region Graph Drawing Methods
        //*******************************************
        // Updates the graph rectangle.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void UpdateGraphRectangle()
        {
            if (_Xaxis != null && _Yaxis != null)
            {
                // The graph area starts just right of the Y axis line (LeftOffset plus pen width)
                // and TopOffset below the client top.
                _GraphArea.Location = new Point(_ClientArea.Left + _Yaxis.LeftOffset + (int)_Yaxis.AxisPen.Width, _ClientArea.Top + _Yaxis.TopOffset);
                // Width removes the left and right margins and height the top and bottom margins.
                // Example: an 800 × 500 client area in horizontal layout gives Location (211, 40)
                // and Size (800 - 230, 500 - 100) = (570, 400).
                _GraphArea.Size = new Size(_ClientArea.Size.Width - (_Yaxis.LeftOffset + _Xaxis.RightOffset), _ClientArea.Size.Height - (_Yaxis.TopOffset + _Xaxis.BottomOffset));
            }
        }

        //*******************************************
        // Updates the title rectangle.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void UpdateTitleRectangle()
        {
            if (_Xaxis != null && _Yaxis != null)
            {
                // The title strip covers the graph area's x range and the space from the client
                // top down to the graph top, which is the 40-pixel top margin.
                _TitleArea.Location = new Point(_GraphArea.Location.X, _ClientArea.Top);
                _TitleArea.Size = new Size(_GraphArea.Width, _GraphArea.Top - _ClientArea.Top);
            }
        }

        //*******************************************
        // Positions the pictograms on the graph.
        // Parameters : void
        // Returns : void
        //*******************************************
        public void PlacePictograms()
        {
            // Gives every child the uniform pictogram size and a slot by its position in Controls,
            // then asks each to redraw; layout of this control and of each child is suspended
            // around the loop so the moves don't trigger layouts in between.
            ControlCollection Channels = this.Controls;
            int Index = 0;

            this.SuspendLayout();
            SuspendChildLayout(true);

            foreach (ViewSubPictogram channel in Channels)
            {
                // Size is assigned first because the location helpers read the child's new size to
                // compute its slot.
                channel.Size = CalcPictogramSize();
                channel.Location = ReCalcPictogramLocation(channel, Index);

                channel.RedrawAll();

                Index++;
            }

            SuspendChildLayout(false);
            this.ResumeLayout();
        }

        //*******************************************
        // Temporarily disables painting on all of the
        // interior controls.
        // Parameters : bool (Suspend)
        // Returns : void
        //*******************************************
        private void SuspendChildLayout(bool Suspend)
        {
            foreach (ViewSubPictogram p in this.Controls)
            {
                if (Suspend)
                    p.SuspendLayout();
                else
                    p.ResumeLayout();
            }
        }

        //*******************************************
        // Clears the surfaces of the child pictograms.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void ClearAllChildSurfaces()
        {
            foreach (ViewSubPictogram p in this.Controls)
            {
                p.ClearControlSurface();
            }
        }

        //*******************************************
        // Repositions a pictogram.
        // Parameters : ViewSubPictogram : the pictogram to reposition.
        // Returns : Point : the new location of the pictogram.
        //*******************************************
        private Point ReCalcPictogramLocation(ViewSubPictogram p, int Index)
        {
            // Position depends only on Index: pictogram n sits n pictogram heights (or widths)
            // from the graph area's corner, so reordering Controls reorders the display.
            if (_GraphOrientation == Orientation.Horizontal)
                return ReCalcHorzPictogramLocation(p, Index);
            else
                return ReCalcVertPictogramLocation(p, Index);
        }

        private Point ReCalcHorzPictogramLocation(ViewSubPictogram p, int Index)
        {
            Point tmppoint = _GraphArea.Location;
            // Example: graph top 40 and pictograms 100 high put index 2 at y = 240.
            tmppoint.Y = tmppoint.Y + p.Size.Height * Index;

            // p.Bottom still reflects the child's current location here, since the caller assigns
            // the returned point afterwards; a child whose bottom reaches the graph bottom loses
            // one pixel of height.
            if (p.Bottom >= _GraphArea.Bottom)
                p.Height -= 1;

            return tmppoint;
        }

        private Point ReCalcVertPictogramLocation(ViewSubPictogram p, int Index)
        {
            Point tmppoint = _GraphArea.Location;

            tmppoint.X = tmppoint.X + p.Size.Width * Index;

            return tmppoint;
        }

        //*******************************************
        // Calculates the location of a pictogram.
        // Parameters : void
        // Returns : Point : the location of the pictogram.
        //*******************************************
        private Point CalcPictogramLocation()
        {
            // Unlike ReCalcPictogramLocation, this sums the actual sizes of the children already
            // present, giving the slot right after the last one; the Add methods call it before
            // the new child joins Controls.
            if (_GraphOrientation == Orientation.Horizontal)
                return CalcHorzPictogramLocation();
            else
                return CalcVertPictogramLocation();
        }

        //*******************************************
        // Calculates the location of a horizontal pictogram.
        // Parameters : void
        // Returns : Point : the location of the pictogram.
        //*******************************************
        private Point CalcHorzPictogramLocation()
        {
            ControlCollection Channels = this.Controls;
            Point tmppoint = _GraphArea.Location;
            foreach(ViewSubPictogram p in Channels)
            {
                // Example: three children 100 high under a graph top of 40 put the next one at y =
                // 340.
                tmppoint.Y = tmppoint.Y + p.Size.Height;
            }
            return tmppoint;
        }

        //*******************************************
        // Calculates the location of a vertical pictogram.
        // Parameters : void
        // Returns : Point : the location of the pictogram.
        //*******************************************
        private Point CalcVertPictogramLocation()
        {
            ControlCollection Channels = this.Controls;
            Point tmppoint = _GraphArea.Location;
            foreach (ViewSubPictogram p in Channels)
            {
                tmppoint.X = tmppoint.X + p.Size.Width;
            }
            return tmppoint;
        }

        //*******************************************
        // Calculates the size of a pictogram.
        // Parameters : void
        // Returns : Size : the size of the pictogram.
        //*******************************************
        private Size CalcPictogramSize()
        {
            // Horizontal layouts shrink the height per pictogram, vertical layouts the width.
            if (_GraphOrientation == Orientation.Horizontal)
                return CalcHorzPictogramSize();
            else
                return CalcVertPictogramSize();
        }

        //*******************************************
        // Calculates the size of a horizontal pictogram.
        // Parameters : void
        // Returns : Size : the size of the pictogram.
        //*******************************************
        private Size CalcHorzPictogramSize()
        {
            // The width will always be the same as the width
            // of the graph area.  The height is determined by
            // dividing the height of the graph by the maximum
            // number of pictograms.

            if(_MaxPictograms <= 0)
                return new Size(_GraphArea.Width, _GraphArea.Height);

            // Example: a graph 400 high with a limit of 4 gives rows 100 high; integer division
            // drops any leftover pixels at the bottom. A limit of zero or less gives a single
            // pictogram filling the graph area.
            return new Size(_GraphArea.Width, _GraphArea.Height / _MaxPictograms);
        }

        //*******************************************
        // Calculates the size of a vertical pictogram.
        // Parameters : void
        // Returns : Size : the size of the pictogram.
        //*******************************************
        private Size CalcVertPictogramSize()
        {
            // The height will always be the same as the height
            // of the graph area.  The width is determined by
            // dividing the width of the graph by the maximum
            // number of pictograms.

            if (_MaxPictograms <= 0)
                return new Size(_GraphArea.Width, _GraphArea.Height);

            // Example: a graph 570 wide with a limit of 4 gives columns 142 wide, leaving 2 pixels
            // unused at the right.
            return new Size(_GraphArea.Width / _MaxPictograms, _GraphArea.Height);
        }

        #endregion Graph Drawing Methods
        #endregion Graph_Methods
        #region Channel Level Methods

        /// <summary>
        /// Looks up the child named Channel + NoOfChannels × _SampleNumber, matching the
        /// +NoOfChannels step AddSnapShot applies to names for each snapshot. Example: 4 channels,
        /// channel 2 and sample 3 give the name 14. Returns 0 when no such child exists.
        /// </summary>
        public float GetLastChannelValue(int NoOfChannels, int Channel)
        {
            int findInt = Channel + NoOfChannels * _SampleNumber;
            Control[] controls = this.Controls.Find(findInt.ToString(), false);

            if (controls.Length == 0)
                return 0;

            // Get the pictogram (should only be one found).
            ViewSubPictogram Picto = (ViewSubPictogram)controls[0];
            return Picto.CurrentRealValue;
        }

        //*******************************************
        // Adds a stored snapshot.
        // Parameters : int : the number of channels.
        //              int : the number of selected channels.
        // Returns : void
        //*******************************************
        public void AddSnapShot(int NoOfChannels, int NoOfSelectedChannels)
        {
            // Once the limit is reached the snapshot is ignored, with no message.
            if (this.Controls.Count >= _MaxPictograms)
                return;

            // Index _SampleNumber × NoOfSelectedChannels is the first child of the current block,
            // when each block holds NoOfSelectedChannels children; it receives the numbered title
            // before the counter advances, so the block that was live becomes a numbered sample
            // and the new copies below become the live block.
            ViewSubPictogram tmpPictograph = (ViewSubPictogram)this.Controls[(_SampleNumber) * NoOfSelectedChannels]; // take the last channels pictograph class 
            _SampleNumber++;
            tmpPictograph.Title = MT.LU("PICT_DATA_S1") + " " + _SampleNumber.ToString();
            tmpPictograph.TitleOn = true;
         
            this.SuspendLayout(); 
            SuspendChildLayout(true);
            // Redraws only the background, the axes and the children's surfaces here; ticks,
            // scales and dividers are redrawn by RedrawScalesAndDividers at the end.
            this.ClearSurface();
            this.DrawXaxis();
            this.DrawYaxis();
            ClearAllChildSurfaces();
            this.Invalidate();

            for (int i = 0; i < NoOfSelectedChannels; i++)
            {
                // Controls.Count grows by one each pass, so Count - NoOfSelectedChannels walks
                // through the last block's children in order: with 6 children and 2 selected, pass
                // 0 copies child 4 and pass 1 copies child 5.
                ViewSubPictogram finalPictograph = (ViewSubPictogram)this.Controls[this.Controls.Count - NoOfSelectedChannels];  // latest channel added

                ViewSubPictogram newpicto = new ViewSubPictogram(this);
                newpicto.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.MultiLine;
                newpicto.BackColor = this.BackColor;
                newpicto.Size = finalPictograph.Size;
                newpicto.Location = CalcPictogramLocation();
                newpicto.ChannelImage = finalPictograph.ChannelImage;
                newpicto.Title = finalPictograph.Title;
                newpicto.ChannelColor = finalPictograph.ChannelColor;

                newpicto.ShowTopDivider = false;
                newpicto.ShowBottomDivider = false;
                
                //set the index name to equal what the samples were for the other channels 
                Int32 findInt = (Convert.ToInt32(finalPictograph.Name) + NoOfChannels); 
                // Adding NoOfChannels to the copied name gives each snapshot's copy a name no
                // earlier block uses, for example channel 1 with 4 channels becomes 5, then 9.
                newpicto.Name = findInt.ToString();
                // The first child of the new block carries the block's top divider and the live
                // title; the rest hide their titles so only one title shows per block.
                if (i == 0)
                {
                    newpicto.ShowTopDivider = true;
                    newpicto.Title = MT.LU("PICT_DATA_S2");
                }
                else
                {
                    newpicto.TitleOn = false;


                }
                this.Controls.Add(newpicto);

            }
            SuspendChildLayout(false);
         
            this.ResumeLayout(true);
            // Draws ticks, scales and dividers over the surface prepared above; the new children
            // paint themselves as controls.
            this.RedrawScalesAndDividers();
        }
        // This method works out the number of pictographs to be addes given the data from the file. 
        public void AddPictogramsFromFile(int NoOfChannels, int NoOfSelectedChannels, int NumOfSamples)
        {
            // Rebuilds the snapshot blocks after loading: existing children lose titles and
            // dividers, the first child is titled as sample 1, then for each further sample a copy
            // of the last block is appended with names advanced by NoOfChannels and a top divider
            // and numbered title on its first child. Layout is resumed but nothing is redrawn
            // here.
            int SampleNumber = 1;

            if (this.Controls.Count >= _MaxPictograms)
                return;

            this.SuspendLayout();
            SuspendChildLayout(true);

            foreach (ViewSubPictogram p in this.Controls)
            {
                p.ShowTopDivider = false;
                p.ShowBottomDivider = false;
                p.Title = "";
            }

            // Controls[0] is taken as the first child of the first block; it is titled as sample
            // 1, and the blocks added below are numbered from 2.
            ViewSubPictogram finalPictograph = (ViewSubPictogram)this.Controls[0];
            finalPictograph.Title = MT.LU("PICT_DATA_S1") + " " + SampleNumber.ToString();


            // Example: NumOfSamples 3 with 2 selected channels appends two blocks of two, titled
            // for samples 2 and 3, and raises _SampleNumber by 2.
            for (; SampleNumber < NumOfSamples; SampleNumber++)
            {
                for (int i = 0; i < NoOfSelectedChannels; i++)
                {
                    // As in AddSnapShot, Count grows each pass, so this index steps through the
                    // last block's children one by one.
                    ViewSubPictogram tmpPictograph = (ViewSubPictogram)this.Controls[this.Controls.Count - NoOfSelectedChannels];  // take the last channels pictograph class 
                    ViewSubPictogram newpicto = new ViewSubPictogram(this);
                    newpicto.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.MultiLine;
                    newpicto.Size = tmpPictograph.Size;
                    newpicto.Location = CalcPictogramLocation();
                    newpicto.ChannelImage = tmpPictograph.ChannelImage;

                    //set the index name to equal what the samples were for the other channels
                    if (i == 0)
                    {
                       newpicto.Title = MT.LU("PICT_DATA_S1") + " " + (SampleNumber + 1).ToString();
                    }
                    Int32 findInt = (Convert.ToInt32(tmpPictograph.Name) + NoOfChannels);
                    newpicto.ChannelColor = tmpPictograph.ChannelColor;
                    newpicto.ShowTopDivider = false;
                    newpicto.ShowBottomDivider = false;
                    newpicto.Name = findInt.ToString();
                    if (i == 0)
                    {
                        newpicto.ShowTopDivider = true;
                    }
                    this.Controls.Add(newpicto);

                }
                // Advances the shared snapshot counter once per sample block added.
                _SampleNumber++;
            }
            SuspendChildLayout(false);
           
            this.ResumeLayout(true);
        }

        /// <summary>
        /// Places a caller-built pictogram in the next free slot after the existing children;
        /// ignored once the limit is reached.
        /// </summary>
        public void AddPictogram(ViewSubPictogram PictogramToAdd)
        {
            if (this.Controls.Count >= _MaxPictograms)
                return;

            this.SuspendLayout();

            PictogramToAdd.BackColor = this.BackColor;
            // Location is computed before the new child joins Controls, so it lands after the
            // existing ones.
            PictogramToAdd.Location = CalcPictogramLocation();
            PictogramToAdd.Size = CalcPictogramSize();
            
            this.Controls.Add(PictogramToAdd);
            this.ResumeLayout();
        }

        /// <summary>
        /// Creates a pictogram for one channel; Name should be the channel number as text, because
        /// ShowReading and the other lookups find children by that name.
        /// </summary>
        public void AddPictogram(string Name, Image ImageToUse, string Title, Color ChannelColor)
        {
            if (this.Controls.Count >= _MaxPictograms)
                return;

            this.SuspendLayout();

            ViewSubPictogram p = new ViewSubPictogram(this);
            p.BackColor = this.BackColor;
            p.ChannelColor = ChannelColor;
            p.Location = CalcPictogramLocation();
            p.Size = CalcPictogramSize();
            p.ChannelImage = ImageToUse;

            // Only the very first child has its top divider turned off; later ones keep the
            // ViewSubPictogram default, and none gets a bottom divider.
            if (this.Controls.Count == 0)
                p.ShowTopDivider = false;

            p.ShowBottomDivider = false;

            p.Title = Title;
            // This name is the key that Controls.Find matches in every channel lookup.
            p.Name = Name;

            this.Controls.Add(p);
            this.ResumeLayout();
        }

        /// <summary>
        /// Same as the Image overload, except the image comes from PictogramObjects.GetSensorImage
        /// using the given string.
        /// </summary>
        public void AddPictogram(string Name, string ImageToUse, string Title, Color ChannelColor)
        {
            if (this.Controls.Count >= _MaxPictograms)
                return;

            this.SuspendLayout();

            ViewSubPictogram p = new ViewSubPictogram(this);
            p.BackColor = this.BackColor;
            p.ChannelColor = ChannelColor;
            p.Location = CalcPictogramLocation();
            p.Size = CalcPictogramSize();
            p.ChannelImage = PictogramObjects.GetSensorImage(ImageToUse);   // a file name of the pictogram folders

            if (this.Controls.Count == 0)
                p.ShowTopDivider = false;

            p.ShowBottomDivider = false;

            p.Title = Title;
            p.Name = Name;

            this.Controls.Add(p);
            this.ResumeLayout();
        }

        /// <summary>
        /// Adds one MultiLine pictogram per list item, taking its image and name from the item's
        /// Tag; only the first gets a title, naming the current snapshot number. The limit is
        /// checked once, before the loop.
        /// </summary>
        public void AddPictograms(ListViewItem[] Channels)
        {
            if (this.Controls.Count >= _MaxPictograms)
                return;

            bool FirstChannel = true;

            this.SuspendLayout();           // Stop drawing ready to add the pictograms.

            foreach (ListViewItem item in Channels)
            {
                ViewSubPictogram p = new ViewSubPictogram(this);
                p.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.MultiLine;
                p.BackColor = this.BackColor;
                p.Location = CalcPictogramLocation();
                p.Size = CalcPictogramSize();

                // The Tag must hold a DialogPictographWizard.ItemDetails, otherwise the cast
                // throws.
                DialogPictographWizard.ItemDetails l = (DialogPictographWizard.ItemDetails)item.Tag;
                p.ChannelImage = l.ChannelImage;
                

                p.ShowTopDivider = false;
                p.ShowBottomDivider = false;
                p.Name = l.ChannelNumber;

                // Only the first channel of the batch is titled, which makes it the head of this
                // snapshot block.
                if (FirstChannel)
                {
                    p.Title = "Snapshot " + _SampleNumber.ToString();
                    FirstChannel = false;
                }

                this.Controls.Add(p);
            }
            
            this.ResumeLayout();
        }

        //*******************************************
        // Clones a pictogram.
        // Parameters : Pictogram (the pictogram to clone)
        // Returns : Pictogram (the cloned pictogram).
        //*******************************************
        public ViewSubPictogram ClonePictogram(ViewSubPictogram PictogramToClone)
        {
            // Copies position, a cloned image, title, name, colour and the arbitrary value into a
            // new ViewSubPictogram created for this control but not added to it; Size is not
            // copied.
            return new ViewSubPictogram(this)
            {
                BackColor = this.BackColor,
                Location = new Point(PictogramToClone.Location.X, PictogramToClone.Location.Y),
                ChannelImage = (Image)PictogramToClone.ChannelImage.Clone(),
                Title = (string)PictogramToClone.Title.Clone(),
                Name = (string)PictogramToClone.Name.Clone(),
                ChannelColor = PictogramToClone.ChannelColor,
                CurrentArbValue = PictogramToClone.CurrentArbValue
            };
        }

        //*******************************************
        // Removes a pictogram.
        // Parameters : int (the index of the pictogram to remove).
        // Returns : void
        //*******************************************
        public void RemovePictogram(int Index)
        {
            // Returns quietly when there are no children; otherwise Index must be a valid position
            // for RemoveAt. Nothing is redrawn.
            if (this.Controls.Count == 0)
                return;

            this.Controls.RemoveAt(Index);
        }

        public void RemoveAllPictograms()
        {
            // Removes every child without redrawing; _SampleNumber and _MaxPictograms keep their
            // values.
            this.Controls.Clear();
        }
        //*******************************************
        // Clears all of the pictograms.
        // Parameters : void
        // Returns : void
        //*******************************************
        public void ClearAllPictograms()
        {
            // Resets each child's reading to zero with an empty units string, then rebuilds the
            // whole graph so the frame matches the reset children.
            ControlCollection Channels = this.Controls;
            foreach (ViewSubPictogram channel in Channels)
            {
                channel.ShowReading(0,0,0,"");
            }

            RedrawAll();
        }

        //*******************************************
        // Clears all of the highlights on non selected
        // pictograms.
        // Parameters : void
        // Returns : void
        //*******************************************
        public void ClearAllHighlights()
        {
            // Deselects every child and redraws the graph.
            ControlCollection Channels = this.Controls;
            foreach (ViewSubPictogram channel in Channels)
            {
                channel.PictogramSelected = false;
            }

            RedrawAll();
        }

        //*******************************************
        // Updates a pictogram.
        // Parameters : int (the channel number to update)
        //              float (the real value to display)
        //              float (the arbitrary value to display)
        //              int (the decimal places to display)
        //              string (the units to display)
        // Returns : void
        //*******************************************
        public void ShowReading(int Channel, float Real, float Arbitrary, int Dps, string Units)
        {
            // Children are named with their channel number, so the channel is found by that text;
            // an unknown channel is ignored. Arbitrary is truncated to int before being passed on.
            Control[] foundControls = this.Controls.Find(Channel.ToString(), false); // ignore any nested controls we might have
            
            if(foundControls.Length == 0)
                return; 

            // Get the pictogram (should only be one found).
            ViewSubPictogram tmpPictograph = (ViewSubPictogram)foundControls[0];
            tmpPictograph.ShowReading(Real, (int)Arbitrary, Dps, Units);
        }

        public void ShowReading(int Channel, int Count)
        {
            Control[] foundControls = this.Controls.Find(Channel.ToString(), false); // ignore any nested controls we might have

            if (foundControls.Length == 0)
                return;

            // Get the pictogram (should only be one found).
            ViewSubPictogram tmpPictograph = (ViewSubPictogram)foundControls[0];
            // Counting readings pass the count as both the real and the arbitrary value, with 0
            // decimal places and the units text Counts.
            tmpPictograph.ShowReading(Count,Count,0,"Counts");
        }

        /// <summary>
        /// Returns null when no child carries that name.
        /// </summary>
        public ViewSubPictogram GetPictogramByName(Int32 Name)
        {
            Control[] foundControls = this.Controls.Find(Name.ToString(), false); // ignore any nested controls we might have

            if (foundControls.Length == 0)
                return null;

            // Get the pictogram (should only be one found).
            ViewSubPictogram tmpPictograph = (ViewSubPictogram)foundControls[0];
            return tmpPictograph;
        }

        /// <summary>
        /// Returns 0 when the channel has no pictogram, which looks the same as a reading of 0.
        /// </summary>
        public int GetCurrentValue(int Channel)
        {
            Control[] foundControls = this.Controls.Find(Channel.ToString(), false); // ignore any nested controls we might have

            if (foundControls.Length == 0)
                return 0;

            // Get the pictogram (should only be one found).
            ViewSubPictogram tmpPictograph = (ViewSubPictogram)foundControls[0];
            return tmpPictograph.CurrentArbValue;
        }

        /// <summary>
        /// Unlike the name-based lookups, Channel here is a position in Controls; a position out of
        /// range returns null.
        /// </summary>
        public Image GetPictogramImage(int Channel)
        {
            try
            {
                ViewSubPictogram tmpPictograph = (ViewSubPictogram)this.Controls[Channel];
                return tmpPictograph.ChannelImage;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the child by channel name and refreshes only that child; the key thumbnail drawn
        /// on this control's surface changes on the next full redraw.
        /// </summary>
        public void SetPictogramImage(int Channel, Image ImageToUse)
        {
            Control[] foundControls = this.Controls.Find(Channel.ToString(), false); // ignore any nested controls we might have
            
            if (foundControls.Length == 0)
                return;

           // Get the pictogram (should only be one found).
            ViewSubPictogram pictogram = (ViewSubPictogram)foundControls[0];
            pictogram.ChannelImage = ImageToUse;
            pictogram.Refresh();
        }

        //*******************************************
        // Displays pictogram titles along the side or the
        // bottom of the graph.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void DrawTitles()
        {
            // Clear out the TitleDetails list.
            _TitleDetails.Clear();

            // Each title path re-adds its hotspots; the counting title paths record none, so
            // counting titles can't be clicked to edit.
            if (GraphOrientation == Orientation.Horizontal)
                DrawHorizontalTitles();
            else
                DrawVerticalTitles();
        }

        private void DrawHorizontalTitles()
        {
            // Font used for every title: either the Y scale font or a smaller copy that fits the
            // widest title in 135 pixels.
            Font AFont;
            ControlCollection Channels = this.Controls;
            if (Channels.Count == 0)
                return;

            // The first loop only measures: it notes whether any visible title is wider than 135
            // pixels and which title to fit the font to.
            bool Resized = false;
            string sizer = "";
            int diffrence = 0;

            SizeF LabelSize = new SizeF(0, 0);
            foreach (ViewSubPictogram cp in Channels)
            {
                if (cp.TitleOn)
                {
                    LabelSize = _g.MeasureString(cp.Title, _Yaxis.ScaleFont);
                    if (LabelSize.Width > 135)
                    {
                        Resized = true;
                        if (LabelSize.Width - 135 > diffrence)
                        {
                            diffrence = (int)LabelSize.Width;
                            sizer = cp.Title;
                        }
                    }
                }
            }
            // When a title is too wide, a copy of the scale font shrinks one point per pass until
            // that title fits; 1 point is the smallest size tried.
            if (Resized == true)
            {
                AFont = new Font(_Yaxis.ScaleFont.Name, _Yaxis.ScaleFont.Size);

                // Each pass creates a font one point smaller; at 1 point the loop stops even if
                // the title still doesn't fit.
                while (_g.MeasureString(sizer, AFont).Width > 135)
                {
                    AFont = new Font(AFont.Name, AFont.Size - 1);
                    if (AFont.Size <= 1)
                    {
                        AFont = new Font(AFont.Name, 1);

                        break;

                    }
                }

            }
            else
            {
                AFont = _Yaxis.ScaleFont;
            }

            // Counting mode draws only the first A and first B titles, in the font chosen above.
            if (_Parent.CurrentPictogramMode == Mode_Pictogram.PictogramMode.IpCounting)
            {
                DrawHorzCountTitles(AFont);
            }

            else
            {
                // One offset, in child heights, is used for every title, so each titled row is
                // treated as heading a block the size of the first one.
                float offset = CalcTitleOffets();


                for (int i = 0; i < Channels.Count; i++)
                {
                    ViewSubPictogram cp = (ViewSubPictogram)Channels[i];
                    if (cp.TitleOn)
                    {
                        LabelSize = _g.MeasureString(cp.Title, AFont);
                        // The offset counts rows from the child's top, so a block of several rows
                        // gets one title centred across it. Example: offset 1 with rows 60 high
                        // puts the title's centre 60 pixels below the first row's top.
                        float YOffset = cp.Location.Y + cp.Height * offset - LabelSize.Height / 2;

                        _g.DrawString(cp.Title, AFont, Brushes.Black, new PointF(_ClientArea.Left + 5, YOffset));

                        // Add a hotspot which can be clicked on to edit the title.
                        int PWidth = (int)LabelSize.Width;
                        int PHeight = (int)LabelSize.Height;
                        // An empty title measures as zero, so a hotspot the size of the word Dummy
                        // is used instead, keeping an empty title clickable so text can be
                        // entered.
                        if (PWidth == 0 || PHeight == 0)
                        {
                            SizeF DummySize = _g.MeasureString("Dummy", AFont);
                            PWidth = (int)DummySize.Width;
                            PHeight = (int)DummySize.Height;
                        }
                        // The hotspot records index i in Controls, which MouseClick uses to find
                        // the child again.
                        TitleDetails td = new TitleDetails(new Rectangle(_ClientArea.Left + 5, (int)YOffset, PWidth, PHeight), cp.Title, i);
                        _TitleDetails.Add(td);
                    }
                }
            }
        }

        private float CalcTitleOffets()
        {
            // Counts the children before the first one with a top divider, which is the size of
            // the first block, and returns half of it in rows: 1 gives 0.5, 2 gives 1, 3 gives
            // 1.5, 4 gives 2.
            float rVal = 0.0f;
            int cCount = 0;
            foreach (ViewSubPictogram cp in this.Controls)
            {
                if (cp.ShowTopDivider == true)
                {
                    break;
                }
                cCount++;

            }

            // If the first child already shows a top divider the count is 0, the even branch
            // returns 0, and titles centre on the child's top edge.
            if (cCount == 1)
            {
                rVal = 0.5f;
            }

            else if (cCount % 2 == 0)//divisable by 2
            {
                rVal = cCount / 2;
            }
            else
            {
                rVal = cCount / 2 + 0.5f;
            }

            return rVal;
        }

        /// <summary>
        /// Draws the titles of the first registered A and B pictograms, each centred on its row and
        /// 5 pixels from the client's left edge. A missing A pictogram is skipped; a missing B
        /// pictogram ends the method.
        /// </summary>
        private void DrawHorzCountTitles(Font TitleFont)
        {
            int PictIndex;

            if (_Achannels.Count > 0)
            {
                PictIndex = this.Controls.IndexOfKey(_Achannels[0].ToString());

                if (PictIndex != -1)
                {
                    ViewSubPictogram Picto = (ViewSubPictogram)this.Controls[PictIndex];
                    SizeF LabelSize = _g.MeasureString(Picto.Title, TitleFont);

                    Point P = Picto.Location;

                    float YOffset = (P.Y + Picto.Height / 2) - LabelSize.Height / 2;

                    _g.DrawString(Picto.Title, TitleFont, Brushes.Black, new PointF(_ClientArea.Left + 5, YOffset));
                }
            }

            if (_Bchannels.Count > 0)
            {
                // IndexOfKey matches the channel number text against child names, like
                // Controls.Find elsewhere.
                PictIndex = this.Controls.IndexOfKey(_Bchannels[0].ToString());

                if (PictIndex == -1)
                    return;

                ViewSubPictogram Picto = (ViewSubPictogram)this.Controls[PictIndex];

                SizeF LabelSize = _g.MeasureString(Picto.Title, TitleFont);

                Point P = Picto.Location;

                float YOffset = (P.Y + Picto.Height / 2) - LabelSize.Height / 2;

                _g.DrawString(Picto.Title, TitleFont, Brushes.Black, new PointF(_ClientArea.Left + 5, YOffset));
            }
        }

        /// <summary>
        /// Fits and draws titles along the bottom: the available width comes from the first child,
        /// titles are centred on their offset point across the columns and drawn 5 pixels above the
        /// client bottom, and a hotspot is recorded for each.
        /// </summary>
        private void DrawVerticalTitles()
        {
            Font AFont;
            ControlCollection Channels = this.Controls;
            if (Channels.Count == 0)
                return;

            bool Resized = false;
            string sizer = "";
            int difference = 0;

            SizeF LabelSize = new SizeF(0, 0);
            // Leaves 5 pixels of space on each side of a column; all columns share the first
            // child's width after PlacePictograms.
            int Width = Channels[0].Width - 10; // Allow for a couple of pixels space either side of the title.

            foreach (ViewSubPictogram cp in Channels)
            {
                if (cp.TitleOn)
                {
                    LabelSize = _g.MeasureString(cp.Title, _Xaxis.ScaleFont);
                    if (LabelSize.Width > Width)
                    {
                        Resized = true;
                        if (LabelSize.Width - Width > difference)
                        {
                            difference = (int)LabelSize.Width;
                            sizer = cp.Title;
                        }
                    }
                }
            }

            // Counting titles return here with the unshrunk Y scale font, before any font fitting
            // below.
            if (_Parent.CurrentPictogramMode == Mode_Pictogram.PictogramMode.IpCounting)
            {
                DrawVertCountTitles(_Yaxis.ScaleFont);
                return;
            }

            if (Resized == true)
            {
                // Both axes' scale fonts are created as 14 point in the control's font family, so
                // combining one's name with the other's size gives the same starting font.
                AFont = new Font(_Yaxis.ScaleFont.Name, _Xaxis.ScaleFont.Size);

                while (_g.MeasureString(sizer, AFont).Width > Width)
                {
                    AFont = new Font(AFont.Name, AFont.Size - 1);
                    if (AFont.Size <= 1)
                    {
                        AFont = new Font(AFont.Name, 1);
                        break;
                    }
                }
            }
            else
            {
                AFont = _Xaxis.ScaleFont;
            }

            float offset = CalcTitleOffets();



            for (int i = 0; i < Channels.Count; i++)
            {
                ViewSubPictogram cp = (ViewSubPictogram)Channels[i];
                if (cp.TitleOn)
                {
                    LabelSize = _g.MeasureString(cp.Title, AFont);

                    // The offset counts column widths from the child's left edge, and the title is
                    // centred on that point.
                    float XOffset = cp.Location.X + cp.Width * offset - LabelSize.Width / 2;

                    _g.DrawString(cp.Title, AFont, Brushes.Black, new PointF(XOffset, _ClientArea.Bottom - (LabelSize.Height + 5))); // Draw the title.

                    // Add a hotspot which can be clicked on to edit the title.
                    int PWidth = (int)LabelSize.Width;
                    int PHeight = (int)LabelSize.Height;
                    if (PWidth == 0 || PHeight == 0)
                    {
                        SizeF DummySize = _g.MeasureString("Dummy", AFont);
                        PWidth = (int)DummySize.Width;
                        PHeight = (int)DummySize.Height;
                    }
                    // The hotspot uses the same top-left corner the title was drawn at.
                    TitleDetails td = new TitleDetails(new Rectangle((int)XOffset, (int)(_ClientArea.Bottom - (LabelSize.Height + 5)), PWidth, PHeight), cp.Title, i);
                    _TitleDetails.Add(td);
                }

            }
        }

        /// <summary>
        /// Vertical version of DrawHorzCountTitles: each title is centred under the first A or B
        /// column and drawn 5 pixels above the client bottom.
        /// </summary>
        private void DrawVertCountTitles(Font TitleFont)
        {
            int PictIndex;

            if (_Achannels.Count > 0)
            {
                PictIndex = this.Controls.IndexOfKey(_Achannels[0].ToString());

                if (PictIndex != -1)
                {

                   ViewSubPictogram Picto = (ViewSubPictogram)this.Controls[PictIndex];

                    SizeF LabelSize = _g.MeasureString(Picto.Title, TitleFont);

                    Point P = Picto.Location;

                    float XOffset = (P.X +Picto.Width / 2) - LabelSize.Width / 2;

                    _g.DrawString(Picto.Title, TitleFont, Brushes.Black, new PointF(XOffset, _ClientArea.Bottom - (LabelSize.Height + 5)));
                }

            }

            if (_Bchannels.Count > 0)
            {
                PictIndex = this.Controls.IndexOfKey(_Bchannels[0].ToString());

                if (PictIndex == -1)
                    return;

               ViewSubPictogram Picto = (ViewSubPictogram)this.Controls[PictIndex];

                SizeF LabelSize = _g.MeasureString(Picto.Title, TitleFont);

                Point P = Picto.Location;
                
                float XOffset = (P.X + Picto.Width / 2) - LabelSize.Width / 2;

                _g.DrawString(Picto.Title, TitleFont, Brushes.Black, new PointF(XOffset, _ClientArea.Bottom - (LabelSize.Height + 5)));

            }
        }

        //*******************************************
        // Draws the graph title.
        // Parameters : void
        // Returns : void
        //*******************************************
        private void DrawGraphTitle()
        {
            // Centres the title across _ClientArea, adding the area's left edge only when
            // printing, and places it 8 pixels above the graph area. A box 2 pixels larger on each
            // side and 4 below is drawn only around a non-empty title.
            if (_GraphTitleFont != null)
            {
                SizeF LabelSize = _g.MeasureString(_GraphTitle, _GraphTitleFont);

                float XPosition;
                // On screen the client area starts at the origin, so the left edge is added only
                // for a print area that can start elsewhere on the page.
                if(!_Printing)
                    XPosition = _ClientArea.Width/2 - LabelSize.Width / 2;
                else
                    XPosition = _ClientArea.Location.X + (_ClientArea.Width / 2 - LabelSize.Width / 2);

                float YPosition = _GraphArea.Top - LabelSize.Height - 8;

                _g.DrawString(_GraphTitle, _GraphTitleFont, Brushes.Black, new PointF(XPosition, YPosition));

                // Also means an empty title leaves no frame in the title strip, though it can
                // still be double-clicked.
                if (_GraphTitle.Length != 0)
                {
                    Rectangle TitleRect = new Rectangle((int)XPosition - 2, (int)YPosition - 2, (int)LabelSize.Width + 4, (int)LabelSize.Height + 6);
                    _g.DrawRectangle(_GraphTitlePen, TitleRect);
                }
            }
        }

        private void DrawChannelValues()
        {
            // Values are drawn in Pictogram and BlockGraph modes, and in bar graphs only while
            // counting.
            if (_DisplayMode == DisplayMode.BarGraph && _CurrentMode != Mode_Pictogram.PictogramMode.IpCounting)
                return;

            if (_GraphOrientation == Orientation.Horizontal)
                DrawHorzChannelValues();
            else
                DrawVertChannelValues();
        }

        /// <summary>
        /// Draws each child's CurrentArbValue right-aligned at the graph area's left edge and
        /// vertically centred on its row; counting mode shows two totals instead.
        /// </summary>
        private void DrawHorzChannelValues()
        {
            ControlCollection Channels = this.Controls;
            
            if (Channels.Count == 0)
                return;

            if (_Parent.CurrentPictogramMode == Mode_Pictogram.PictogramMode.IpCounting)
            {
                DrawHorzCountValue();
                return;
            }
            int loop = 0;

            
            foreach(ViewSubPictogram cp in Channels)
            {
                // loop indexes Controls in step with the foreach, so tmpPictograph is the same
                // child as cp.
                ViewSubPictogram tmpPictograph = (ViewSubPictogram)Channels[loop++];
                string Label = tmpPictograph.CurrentArbValue.ToString();
                SizeF LabelSize = _g.MeasureString(Label, _Yaxis.ScaleFont);

                // With the Y scale offset of 0, the label's right edge touches the graph area's
                // left edge.
                _g.DrawString(Label, _Yaxis.ScaleFont, Brushes.Black, new PointF(_GraphArea.Left - _Yaxis.ScaleOffset - LabelSize.Width, tmpPictograph.Location.Y + tmpPictograph.Height / 2 - LabelSize.Height / 2));

            }

        }

        private void DrawHorzCountValue()
        {
            // Counting shows one total per input: CountValueA beside the first A pictogram and
            // CountValueB beside the first B pictogram.
            int Index = -1;
            int ValueA = 0;
            int ValueB = 0;

            if (_Achannels.Count > 0)
            {
                ValueA = _Parent.CountValueA;

                string Label = ValueA.ToString();
                SizeF LabelSize = _g.MeasureString(Label, _Yaxis.ScaleFont);

                Index = this.Controls.IndexOfKey(_Achannels[0].ToString());

                if(Index != -1)
                {
                    ViewSubPictogram tmpPictograph = (ViewSubPictogram)this.Controls[Index];

                    _g.DrawString(Label, _Yaxis.ScaleFont, Brushes.Black, new PointF(_GraphArea.Left - _Yaxis.ScaleOffset - LabelSize.Width, tmpPictograph.Location.Y + tmpPictograph.Height / 2 - LabelSize.Height / 2));
                }


            }
            if (_Bchannels.Count > 0)
            {

                ValueB = _Parent.CountValueB;

                string Label = ValueB.ToString();
                SizeF LabelSize = _g.MeasureString(Label, _Yaxis.ScaleFont);

                Index = this.Controls.IndexOfKey(_Bchannels[0].ToString());

                // A missing B pictogram ends the method; a missing A pictogram is only skipped.
                if (Index == -1)
                    return;

                {
                    ViewSubPictogram tmpPictograph = (ViewSubPictogram)this.Controls[Index];

                    _g.DrawString(Label, _Yaxis.ScaleFont, Brushes.Black, new PointF(_GraphArea.Left - _Yaxis.ScaleOffset - LabelSize.Width, tmpPictograph.Location.Y + tmpPictograph.Height / 2 - LabelSize.Height / 2));
                }


            }
        }

        /// <summary>
        /// Draws each child's value centred under its column, ScaleOffset (10 pixels) below the
        /// graph bottom, in the X scale font; counting mode shows the two totals instead.
        /// </summary>
        private void DrawVertChannelValues()
        {
            ControlCollection Channels = this.Controls;

            if (Channels.Count == 0)
                return;

            if (_Parent.CurrentPictogramMode == Mode_Pictogram.PictogramMode.IpCounting)
            {
               DrawVertCountValue();
               return;
            }


            int loop = 0;
            
            foreach (object dq in Channels)
            {
                ViewSubPictogram tmpPictograph = (ViewSubPictogram)Channels[loop++];
                
                string Label = tmpPictograph.CurrentArbValue.ToString();
                SizeF LabelSize = _g.MeasureString(Label, _Xaxis.ScaleFont);

                // The value row sits between the graph bottom and the keys drawn by
                // DrawVertChannelKeys.
                _g.DrawString(Label, _Xaxis.ScaleFont, Brushes.Black, new PointF(tmpPictograph.Location.X + (tmpPictograph.Width / 2 - LabelSize.Width / 2), _GraphArea.Bottom + _Xaxis.ScaleOffset));
            }
            

        }


        /// <summary>
        /// Like DrawHorzCountValue, but each total is centred under its column, drawn in the Y
        /// scale font and placed using the X axis offset.
        /// </summary>
        private void DrawVertCountValue()
        {
            int Index = -1;
            int ValueA = 0;
            int ValueB = 0;

            if (_Achannels.Count > 0)
            {
                ValueA = _Parent.CountValueA;
               
                string Label = ValueA.ToString();
                SizeF LabelSize = _g.MeasureString(Label, _Yaxis.ScaleFont);

                Index = this.Controls.IndexOfKey(_Achannels[0].ToString());

                if (Index != -1)
                {
                    ViewSubPictogram Picto = (ViewSubPictogram)this.Controls[Index];

                    // Uses the same row as the per-channel values in DrawVertChannelValues.
                    _g.DrawString(Label, _Yaxis.ScaleFont, Brushes.Black, new PointF(Picto.Location.X + (Picto.Width / 2 - LabelSize.Width / 2), _GraphArea.Bottom + _Xaxis.ScaleOffset));
                }

            }

            if (_Bchannels.Count > 0)
            {

                ValueB = _Parent.CountValueB;

                string Label = ValueB.ToString();
                SizeF LabelSize = _g.MeasureString(Label, _Yaxis.ScaleFont);

                Index = this.Controls.IndexOfKey(_Bchannels[0].ToString());

                if (Index == -1)
                    return;

                {
                    ViewSubPictogram Picto = (ViewSubPictogram)this.Controls[Index];

                    _g.DrawString(Label, _Yaxis.ScaleFont, Brushes.Black, new PointF(Picto.Location.X + (Picto.Width / 2 - LabelSize.Width / 2), _GraphArea.Bottom + _Xaxis.ScaleOffset));
                }


            }
        }


        private void DrawChannelKeys()
        {
            // Keys are thumbnail images of each channel drawn in the margin; plain pictogram mode
            // has none.
            if (_DisplayMode == DisplayMode.Pictogram)
                return;

            if (_GraphOrientation == Orientation.Horizontal)
                DrawHorzChannelKeys();
            else
                DrawVertChannelKeys();
        }

        // This method will draw each of the channel images on the graph just to the left of each pictogram.
        private void DrawHorzChannelKeys()
        {
            // Draws a key image for each row just left of where its value label sits.
            ControlCollection Channels = this.Controls;

            if (Channels.Count == 0)
                return;

            int Loop = -1;

            foreach(ViewSubPictogram cp in Channels)
            {
                ViewSubPictogram Pict = (ViewSubPictogram)Channels[++Loop];
                if (_CurrentMode == Mode_Pictogram.PictogramMode.IpCounting)
                {
                    // While counting, only the pictograms named after the parent's channel A or
                    // channel B get a key.
                    if(Pict.Name != _Parent.ChannelA.ToString())
                        if(Pict.Name != _Parent.ChannelB.ToString())
                            continue;
                }

                Image channelImage = Pict.ChannelImage;
                Image resizedImage = null;

                // Requests a square thumbnail no larger than KEY_SIZE_MAX: a row 100 high asks for
                // 48 × 48, a row 30 high for 30 × 30.
                if (Pict.Height > KEY_SIZE_MAX)
                    PictogramObjects.CreateThumbnail(channelImage, KEY_SIZE_MAX, KEY_SIZE_MAX, ref resizedImage);
                else
                    PictogramObjects.CreateThumbnail(channelImage, Pict.Height, Pict.Height, ref resizedImage);

                // The text 999 reserves room for a three-digit value label, so the key ends that
                // width plus ScaleOffset left of the graph edge and does not cover the value.
                string Label = "999";
                SizeF LabelSize = _g.MeasureString(Label, _Yaxis.ScaleFont);

                int XValue = _GraphArea.Left - _Yaxis.ScaleOffset - (int)LabelSize.Width - resizedImage.Width;
                // The key is vertically centred on the row using the returned image's own size.
                int YValue = Pict.Location.Y + Pict.Height / 2 - resizedImage.Height / 2;

                _g.DrawImage(resizedImage, new Rectangle(XValue, YValue, resizedImage.Width, resizedImage.Height));
            }
        }

        /// <summary>
        /// Draws a key image below each column, under the value row; unlike the horizontal version
        /// it does not filter channels while counting.
        /// </summary>
        private void DrawVertChannelKeys()
        {
            ControlCollection Channels = this.Controls;

            if (Channels.Count == 0)
                return;

            int Loop = 0;

            foreach (ViewSubPictogram cp in Channels)
            {
                ViewSubPictogram ViewPict = (ViewSubPictogram)Channels[Loop++];

                Image channelImage = ViewPict.ChannelImage;
                Image resizedImage = null;

                // The thumbnail follows the column width, capped at KEY_SIZE_MAX.
                if (ViewPict.Width > KEY_SIZE_MAX)
                    PictogramObjects.CreateThumbnail(channelImage, KEY_SIZE_MAX, KEY_SIZE_MAX, ref resizedImage);
                else
                    PictogramObjects.CreateThumbnail(channelImage, ViewPict.Width, ViewPict.Width, ref resizedImage);

                string Label = "999";
                SizeF LabelSize = _g.MeasureString(Label, _Xaxis.ScaleFont);

                int XValue = ViewPict.Location.X + ViewPict.Width / 2 - resizedImage.Height / 2;
                // Keys sit below the value row: graph bottom plus ScaleOffset plus the height of a
                // 999 label in the X scale font.
                int YValue = _GraphArea.Bottom + _Xaxis.ScaleOffset + (int)LabelSize.Height;

                _g.DrawImage(resizedImage, new Rectangle(XValue, YValue, resizedImage.Width, resizedImage.Height));
            }
        }

        #endregion Channel Level Methods

        #region Event Handlers

        //*******************************************
        // The Click event handler for all of the
        // pictograms on the graph.
        // Parameters : Object : The sender of the event.
        //              MouseEventArgs : The mouse location at the time of the event.
        // Returns : void
        //*******************************************
        public void ViewSubPictogram_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Re-raises a child's click as this control's ChannelClicked with the child as sender;
            // since the constructor subscribes the control itself, the selection handler below
            // runs on each raise.
            if (this.ChannelClicked != null)
                this.ChannelClicked(sender, e);
        }

        //*******************************************
        // The ChannelClicked event handler to be assigned
        // to each pictogram on the graph.
        // Parameters : Object (the object that raised the event)
        //              MouseEventArgs (the argumants for the event).
        // Returns : void
        //*******************************************
        private void ViewPictogram_ChannelClicked(object sender, MouseEventArgs e)
        {
            // Nothing happens unless the type-level Mode_Pictogram.DisplayRealValues flag is set.
            if (Mode_Pictogram.DisplayRealValues == false)
                return;

            // Convert the sender object into a pictogram object so
            // its settings can be altered through code.
            ViewSubPictogram Picto = sender as ViewSubPictogram;

            // Loop through all of the child controls (pictograms) on the scale
            // and set PictogramSelected to false for all bar the calling
            // pictogram.  This will ensure that only one pictogram will
            // display real values.
            foreach (ViewSubPictogram p in this.Controls)
            {
                // Deselects every other child first, so at most one pictogram is selected
                // afterwards.
                if (p != Picto)
                    p.PictogramSelected = false;
            }

            // Toggles the clicked pictogram: a second click on the same one deselects it and
            // clears _ValuesChannel.
            Picto.PictogramSelected = !Picto.PictogramSelected;
            if (Picto.PictogramSelected)
            {
                _ValuesChannel = Picto;
            }
            else
                _ValuesChannel = null;

            // The parent refreshes its real values in both cases, including when the selection was
            // just cleared.
            _Parent.UpdateRealValues();
        }

        //*******************************************
        // Allows editing of pictogram titles.
        // Parameters : Point (the location of the click),
        //              Font (the font of the editbox),
        //              int (the width of the editbox),
        //              string (the title of the pictogram to edit)
        //              out string (the new title)
        // Returns : bool (True if the title has been set, False if cancelled).
        //*******************************************
        private bool EditTitle(Point TitleLocation, Font TitleFont, int TitleWidth, string TitleText, out string NewTitle)
        {
            // NewTitle starts as the old text so it holds a defined value if the edit is
            // cancelled.
            NewTitle = TitleText;
            EditBox Edit = new EditBox(TitleLocation, TitleFont, TitleWidth);
            Edit.EditBoxText = TitleText;
            Edit.Show();

            // The EditBox is shown modelessly, so messages are pumped with Application.DoEvents
            // until it closes; the call returns only after the accept key, the cancel key or a
            // focus loss.
            while (Edit.IsClosed == false)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            if (Edit.Result != DialogResult.OK)
                return false;

            NewTitle = Edit.EditBoxText;
            return true;
        }

        //*******************************************
        // Adds a label to the currently clicked pictogram.
        // Parameters : object : the sender of the event.
        //              EventArgs : The arguments for the event.
        // Returns : void
        //*******************************************
        public void AddLabel(object sender, EventArgs e)
        {
            // Label commands are forwarded to the parent, which handles the actual label editing.
            _Parent.AddLabel();
        }

        //*******************************************
        // Modifys an existing label.
        // Parameters : Pictogram the parent channel of the label.
        //              LabelDetails the details of the label to be modified.
        // Returns : void
        //*******************************************
        public void ModifyLabel(ViewSubPictogram Parent, ViewSubPictogram.LabelDetails LabelToModify)
        {
            // Forwarded unchanged to the parent together with the owning pictogram.
            _Parent.ModifyLabel(Parent, LabelToModify);
        }

        //*******************************************
        // Moves an existing label.
        // Parameters : Pictogram the parent channel of the label.
        //              LabelDetails the details of the label to be moved.
        // Returns : void
        //*******************************************
        public void MoveLabel(ViewSubPictogram Parent, ViewSubPictogram.LabelDetails LabelToMove)
        {
            _Parent.MoveLabel(Parent, LabelToMove);
        }

        // Pass all of the pictogram labels in string format so that they can be
        // output to a file.
        public string[] GetLabels()
        {
            // Concatenates every child's GetLabelsForSaving strings in child order into one array;
            // with no children the result is empty.
            ArrayList labelarray = new ArrayList();

            // Loop through all of the displayed labels.
            foreach (ViewSubPictogram p in this.Controls)
            {
                // Retrieve the label strings from this pictogram.
                string[] l = p.GetLabelsForSaving();
                foreach (string s in l)
                    labelarray.Add(s);
            }

            return (string[])labelarray.ToArray(typeof(string));
        }

        /// <summary>
        /// PictogramIndex is matched against child names, not positions, like the other channel
        /// lookups; an unknown name is ignored.
        /// </summary>
        public void AddLabelFromFile(int PictogramIndex, ViewSubPictogram.LabelDetails LabelToAdd)
        {
            Control[] foundControls = this.Controls.Find(PictogramIndex.ToString(), false); // ignore any nested controls we might have

            if (foundControls.Length == 0)
                return;

            // Get the pictogram (should only be one found).
            ViewSubPictogram tmpPictograph = (ViewSubPictogram)foundControls[0];
            
            tmpPictograph.AddLabel(LabelToAdd);
        }

        public void AddChannelToCountArray(int AorB, int ChannelNo)
        {
            // AorB is compared with the parent's CurrentChannelA and CurrentChannelB; a value
            // equal to both adds the channel to both lists, and a value equal to neither is
            // ignored.
            if (AorB == _Parent.CurrentChannelA)
                _Achannels.Add(ChannelNo);

            if (AorB == _Parent.CurrentChannelB)
                _Bchannels.Add(ChannelNo);

        }

        public void ClearCountArrays()
        {
            // Empties both lists without touching the children.
            if(_Achannels != null)
                _Achannels.Clear();

            if(_Bchannels != null)
                _Bchannels.Clear();
        }

        // This method is called following a counting period for a pictogram and will rescale the pictogram ready
        // to start the next counting period.
        public void RescaleForCounting(ref int ChannelToRescale, int Increment)
        {
            // In Pictogram and BlockGraph modes a full counting pictogram gets a continuation: the
            // limit rises by one, a copy is inserted after it, and ChannelToRescale advances by
            // Increment so it names the new one. Bar graphs widen the scale instead.
            if (_DisplayMode == DisplayMode.Pictogram || _DisplayMode == DisplayMode.BlockGraph)
            {
                // Raised before the copy is created so the extra pictogram fits under the limit.
                _MaxPictograms += 1; // Increment the maximum pictograms to allow for the new pictogram.

                CountingPictogramRescale(ChannelToRescale, Increment);
                ChannelToRescale = ChannelToRescale + Increment;
            }

            else
                CountingBarGraphRescale(ChannelToRescale);
        }

        // This method is used with the previous method to rescale the pictogram using the increment additions from the
        // channels.
        private void CountingPictogramRescale(int ChannelToRescale, int Increment)
        {
            // Layout is suspended for the insertion; the lookup below finds the source pictogram
            // by its channel name.
            this.SuspendLayout();
            SuspendChildLayout(true);

            Control[] foundControls = this.Controls.Find(ChannelToRescale.ToString(), false); // ignore any nested controls we might have
            if (foundControls.Length == 0)
                return;

            // Get the pictogram (should only be one found).
            ViewSubPictogram TmpPictograph = (ViewSubPictogram)foundControls[0];

            // The copy takes the source's size, image, colour and title but hides the title and
            // both dividers, so it reads as part of the same run.
            ViewSubPictogram MoveInfo = new ViewSubPictogram(this);

            MoveInfo.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.MultiLine;
            MoveInfo.BackColor = this.BackColor;
            MoveInfo.Size = TmpPictograph.Size;
            MoveInfo.Location = CalcPictogramLocation();
            MoveInfo.ChannelImage = TmpPictograph.ChannelImage;
            MoveInfo.Title = TmpPictograph.Title;
            MoveInfo.TitleOn = false;
            MoveInfo.ChannelColor = TmpPictograph.ChannelColor;
            MoveInfo.ShowTopDivider = false;
            MoveInfo.ShowBottomDivider = false;

            //set the index name to equal what the samples were for the other channels. 
            Int32 findInt = (Convert.ToInt32(TmpPictograph.Name) + Increment); // Increment is the number of channels.
            // The copy's name is the source's channel number plus Increment, for example 1 becomes
            // 9 with an increment of 8, matching the value the caller's ChannelToRescale advances
            // to.
            MoveInfo.Name = findInt.ToString(); // Channel no.

            this.Controls.Add(MoveInfo);

            // Controls.Add put the copy at the end; moving it to just after the source keeps the
            // run together in Controls order, which PlacePictograms uses for positions.
            int index = this.Controls.IndexOfKey(ChannelToRescale.ToString());
            // CalcPictogramLocation gave a position after all children, but the next
            // PlacePictograms reassigns it by this new index.
            this.Controls.SetChildIndex(MoveInfo, index + 1);

            SuspendChildLayout(false);

            this.ResumeLayout();
        }

        private void CountingBarGraphRescale(int ChannelToRescale)
        {
            // Looks up the bar being counted by its channel name; without it the scale is left
            // unchanged.
            Control[] foundControls = this.Controls.Find(ChannelToRescale.ToString(), false); // ignore any nested controls we might have
            if (foundControls.Length == 0)
                return;

            // Get the pictogram (should only be one found).
            ViewSubPictogram TmpPictograph = (ViewSubPictogram)foundControls[0];

            int CurrentValue = TmpPictograph.CurrentArbValue;
            int Index = 0;
            // Walks BarGraphMaxValues in order and stops at the first entry above the current
            // count; if none is larger, the last entry is used. Example: limits 10, 20, 50 and a
            // count of 15 give 20.
            for (int i = 0; i < _Parent.BarGraphMaxValues.Length; i++)
            {
                Index = _Parent.BarGraphMaxValues[i];
                if (_Parent.BarGraphMaxValues[i] > CurrentValue)
                    break;
            }

            // Both axes get the new maximum so the scale is right in either orientation, and each
            // recomputes its tick spacing.
            this.XaxisScaleMax = Index;
            this.YaxisScaleMax = Index;

            RedrawAll();
        }

        // This method will setup all of the pictograms and prepare the graph scale for a counting period.
        public void SetupCountingForPictogram()
        {
            // Rebuilds the graph for a counting period: removes all children, restarts the colour
            // sequence, picks the per-pictogram limit, then for inputs A and B adds as many
            // pictograms as needed to hold each count.
            this.SuspendLayout();
            SuspendChildLayout(true);

            // Children are removed without a redraw; the pictograms added below are laid out again
            // on the next redraw.
            RemoveAllPictograms();

            // With the limit at 0, each pictogram added below raises it by one, so the size
            // calculation divides the graph among exactly the pictograms present.
            MaxPictograms = 0; // Required so that adding channels later doesnt add the pictographs with spaces.

            _Parent.ResetColorIndex();

            int LargestCount = _Parent.CountValueA;
            if (_Parent.CountValueB > LargestCount)
                LargestCount = _Parent.CountValueB;

            int MaxValue = 0;
            int i;

            // Picks the first BlockMaxCounts entry above the larger count, or the last entry if
            // none is larger. Example: limits 10, 25, 50 with counts 30 and 12 give 50.
            for (i = 0; i < _Parent.BlockMaxCounts.Length; i++)
            {
                MaxValue = _Parent.BlockMaxCounts[i];
                if (MaxValue > LargestCount)
                    break; // i is the required counting limit and on jumping out of the loop the value of the counting
                           // limit will be stored in MaxValue.
            }

            // Rescale the graph to appear like the previous counting period.
            XaxisScaleMax = MaxValue;
            YaxisScaleMax = MaxValue;

            // Source of each input's unscaled image and list text for the new pictograms.
            Mode_Pictogram.PictogramChannel[] StoredChannels = _Parent.StoredChannels;
            // Add the new channels.
            int ChannelA = _Parent.ChannelA;
            // Channel -1 means no input is assigned; the input must also be switched on in
            // SwitchInput.
            if (ChannelA != -1 && _Parent.SwitchInput[ChannelA])
            {
                bool DisplayValueA = true;
                int ValueA = _Parent.CountValueA;
                int CounterA = ChannelA;
                int Value = 0;

                Color PictoColor = _Parent.GetNextChannelColor();

                // The following block will iterate until the counts are all displayed.
                while (DisplayValueA)
                {
                    // Splits the count into full pictograms of MaxValue plus a final remainder: a
                    // count of 23 with limit 10 gives readings 10, 10 and 3 on three pictograms,
                    // and a count of 0 still gives one pictogram showing 0.
                    if (ValueA <= MaxValue)
                    {
                        Value = ValueA;
                        DisplayValueA = false;
                    }
                    else
                    {
                        Value = MaxValue;
                        ValueA -= MaxValue;
                    }

                    // The limit grows before sizing, so each new pictogram is sized for all added
                    // so far; earlier ones keep their larger size until PlacePictograms resizes
                    // them.
                    MaxPictograms += 1; // Increment the maximum pictograms to allow for the new pictogram.

                    ViewSubPictogram newPictogram = new ViewSubPictogram(this);
                    newPictogram.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.MultiLine;
                    newPictogram.BackColor = this.BackColor;
                    newPictogram.Size = CalcPictogramSize();
                    newPictogram.Location = CalcPictogramLocation();
                    newPictogram.ChannelImage = StoredChannels[ChannelA].UnscaledImage;
                    newPictogram.Title = StoredChannels[ChannelA].ChannelListViewItem.Text;
                    newPictogram.TitleOn = false;
                    newPictogram.ChannelColor = PictoColor;
                    newPictogram.ShowTopDivider = false;
                    newPictogram.ShowBottomDivider = false;

                    newPictogram.Name = CounterA.ToString(); // Channel no.

                    this.Controls.Add(newPictogram);
                    ShowReading(CounterA, Value); // Displays the count value as the reading.
                    _Parent.CurrentChannelA = CounterA;
                    // Names advance by CountChannelIncrement from the input's channel number, and
                    // the parent's CurrentChannelA is left at the last pictogram of the run.
                    CounterA += _Parent.CountChannelIncrement;
                }
            }

            // Input B repeats the A steps with its own colour and count.
            int ChannelB = _Parent.ChannelB;
            if (ChannelB != -1 && _Parent.SwitchInput[ChannelB])
            {
                bool DisplayValueB = true;
                int ValueB = _Parent.CountValueB;
                int CounterB = ChannelB;
                int Value = 0;

                Color PictoColor = _Parent.GetNextChannelColor();

                // The following block will iterate until the counts are all displayed.
                while (DisplayValueB)
                {
                    if (ValueB <= MaxValue)
                    {
                        Value = ValueB;
                        DisplayValueB = false;
                    }
                    else
                    {
                        Value = MaxValue;
                        ValueB -= MaxValue;
                    }

                    MaxPictograms += 1; // Increment the maximum pictograms to allow for the new pictogram.

                    ViewSubPictogram newPictogram = new ViewSubPictogram(this);
                    newPictogram.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.MultiLine;
                    newPictogram.BackColor = this.BackColor;
                    newPictogram.Size = CalcPictogramSize();
                    newPictogram.Location = CalcPictogramLocation();
                    newPictogram.ChannelImage = StoredChannels[ChannelB].UnscaledImage;
                    newPictogram.Title = StoredChannels[ChannelB].ChannelListViewItem.Text;
                    newPictogram.TitleOn = false;
                    newPictogram.ChannelColor = PictoColor;

                    // Show top divide on last input so that counts display in two bunches (if required).
                    if (CounterB == ChannelB)
                        newPictogram.ShowTopDivider = true;
                    else
                        newPictogram.ShowTopDivider = false;

                    newPictogram.ShowBottomDivider = false;

                    // The first B pictogram has the top divider, so the A and B runs are drawn as
                    // two separate groups.
                    newPictogram.Name = CounterB.ToString(); // Channel no.

                    this.Controls.Add(newPictogram);
                    ShowReading(CounterB, Value); // Displays the count value as the reading.
                    _Parent.CurrentChannelB = CounterB;
                    CounterB += _Parent.CountChannelIncrement;
                }
            }

            SuspendChildLayout(true);
            this.SuspendLayout();
        }

        public void SetupCountingForBarGraph()
        {
            // Bar-graph version: the same scale choice from BarMaxCounts, but each active input
            // gets a single SingleLine pictogram named by its channel number and showing the whole
            // count.
            this.SuspendLayout();
            SuspendChildLayout(true);

            RemoveAllPictograms();

            MaxPictograms = 0; // Required so that adding channels later doesnt add the pictographs with spaces.

            _Parent.ResetColorIndex();

            int LargestCount = _Parent.CountValueA;
            if (_Parent.CountValueB > LargestCount)
                LargestCount = _Parent.CountValueB;

            int MaxValue = 0;

            // Same search as the pictogram version: first entry above the larger count, or the
            // last entry.
            for (int i = 0; i < _Parent.BarMaxCounts.Length; i++)
            {
                MaxValue = _Parent.BarMaxCounts[i];
                if (MaxValue > LargestCount)
                    break; // i is the required counting limit and on jumping out of the loop the value of the counting
                           // limit will be stored in MaxValue.
            }

            // Rescale the graph to appear like the previous counting period.
            XaxisScaleMax = MaxValue;
            YaxisScaleMax = MaxValue;

            Mode_Pictogram.PictogramChannel[] StoredChannels = _Parent.StoredChannels;
            // Add the new channels.
            int ChannelA = _Parent.ChannelA;
            // Unlike the pictogram version, the stored channel entry must also be non-null before
            // it is used.
            if (ChannelA != -1 && StoredChannels[ChannelA] != null && _Parent.SwitchInput[ChannelA])
            {
                Color PictoColor = _Parent.GetNextChannelColor();

                _MaxPictograms += 1; // Increment the maximum pictograms to allow for the new pictogram.

                ViewSubPictogram newPictogram = new ViewSubPictogram(this);
                // SingleLine shows the whole count on one bar, where the pictogram version uses
                // MultiLine runs.
                newPictogram.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.SingleLine;
                newPictogram.BackColor = this.BackColor;
                newPictogram.Size = CalcPictogramSize();
                newPictogram.Location = CalcPictogramLocation();
                newPictogram.ChannelImage = StoredChannels[ChannelA].UnscaledImage;
                newPictogram.Title = StoredChannels[ChannelA].ChannelListViewItem.Text;
                newPictogram.TitleOn = false;
                newPictogram.ChannelColor = PictoColor;
                newPictogram.ShowTopDivider = false;
                newPictogram.ShowBottomDivider = false;

                newPictogram.Name = ChannelA.ToString();

                this.Controls.Add(newPictogram);

                // Display the count value as the reading.
                ShowReading(ChannelA, _Parent.CountValueA);

                // Set the current channel A.
                _Parent.CurrentChannelA = ChannelA;
            }

            // Add the new channels
            int ChannelB = _Parent.ChannelB;
            // B always gets the top divider here, since at most one A pictogram precedes it.
            if (ChannelB != -1 && StoredChannels[ChannelB] != null && _Parent.SwitchInput[ChannelB])
            {
                Color PictoColor = _Parent.GetNextChannelColor();

                _MaxPictograms += 1; // Increment the maximum pictograms to allow for the new pictogram.

                ViewSubPictogram newPictogram = new ViewSubPictogram(this);
                newPictogram.PictogramDisplayMode = ViewSubPictogram.PictogramDisplay.SingleLine;
                newPictogram.BackColor = this.BackColor;
                newPictogram.Size = CalcPictogramSize();
                newPictogram.Location = CalcPictogramLocation();
                newPictogram.ChannelImage = StoredChannels[ChannelB].UnscaledImage;
                newPictogram.Title = StoredChannels[ChannelB].ChannelListViewItem.Text;
                newPictogram.TitleOn = false;
                newPictogram.ChannelColor = PictoColor;

                // Show top divide on last input so that counts display in two bunches (if required).
                newPictogram.ShowTopDivider = true;
                newPictogram.ShowBottomDivider = false;

                newPictogram.Name = ChannelB.ToString();

                this.Controls.Add(newPictogram);

                // Display the count value as the reading.
                ShowReading(ChannelB, _Parent.CountValueB);

                // Set the current channel B.
                _Parent.CurrentChannelB = ChannelB;
            }

            SuspendChildLayout(true);
            this.SuspendLayout();
        }

        #region Printing Methods
        // This method returns the details of all of the labels in the entire graph.
        public ViewSubPictogram.LabelDetailsCollection[] CopyAllLabelDetails()
        {
            // One entry per child in Controls order, so index i of the result belongs to
            // Controls[i].
            ViewSubPictogram.LabelDetailsCollection[] copy = new ViewSubPictogram.LabelDetailsCollection[this.Controls.Count];
            int loop = 0;

            foreach (ViewSubPictogram p in this.Controls)
            {

                copy[loop++] = p.GetAllLabelDetails();
              
            }

            return copy;
        }
        #endregion Printing Methods

        #endregion Event Handlers

        /// <summary>
        /// Passes the state to every child pictogram.
        /// </summary>
        public void DisableAddText(bool State)
        {
            foreach (ViewSubPictogram p in this.Controls)
                p.DisableAddText(State);
            
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer defaults: 148 × 148 with a single border; the constructor then replaces the
        /// back colour through GraphSurfaceColor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ViewPictogram
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Name = "ViewPictogram";
            this.Size = new System.Drawing.Size(148, 148);
            this.ResumeLayout(false);
        }
    }
}
