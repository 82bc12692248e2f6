using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;
using System.Resources;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using CalroVan;
using JalreNex;

namespace EasySense_Software
{
    /// <summary>
    /// Summary description for Mode_Pictogram.
    /// </summary>
    public class Mode_Pictogram : ModeBase
    {
        public enum DisplayMode
        {
            Pictogram = 0,
            BlockGraph = 1,
            BarGraph = 2,
        }

        /// <summary>
        /// Names the five status-bar choices that DisplayCountStats picks by _CountStatIndex: 0
        /// shows nothing, 1 the sum of both counts, 2 A minus B, 3 B minus A and 4 the size of the
        /// difference.
        /// </summary>
        public enum CountingStats
        {
            Off = 0,
            APlusB = 1,
            AMinusB = 2,
            BMinusA = 3,
            Difference = 4,
        }

        private const double SWITCH_DEBOUNCE = 0.02;

        // Setup max counts
        private const int MAX_COUNTS_PER_CHANNEL = 20;
        /// <summary>
        /// Step handed to _Pictogram.RescaleForCounting whenever a counter reaches the top of its
        /// axis; the wizard reads the same value through CountChannelIncrement.
        /// </summary>
        private const int COUNT_CHANNEL_INCREMENT = 2;

        /// <summary>
        /// Capacity of the raw edge buffers. Live counting stops once this many edges are stored, a
        /// viewing client drops single samples past it, and a logger retrieve holding more edges is
        /// refused.
        /// </summary>
        private const int _MaxEdges = 2000;

        /// <summary>
        /// Ten serves several roles: the most snapshots a run may store, the first entry of both
        /// max-count tables, the number of steps in every rescale table through _NoOfSteps, the
        /// fallback axis maximum in GetScaleMax, and the multiplier that rounds display limits up
        /// to tens.
        /// </summary>
        private const int MAX_SNAPSHOTS = 10;

        /// <summary>
        /// Created anew by InitialiseGraphArea each time the display is rebuilt; most methods below
        /// call into it unchecked, so it must exist before any menu, timer or remote handler runs.
        /// </summary>
        private ViewPictogram _Pictogram;                       // Pictogram Viewing Area.
        /// <summary>
        /// These fields are the out targets of GetAnalogueChannelInfo in ReadSensorValues and
        /// ReadConnectedSensors. They hold only the channel read last and are compared with that
        /// channel's _SensorDetails slot to detect a changed sensor.
        /// </summary>
        private string _strName;
        private string _strUnits;
        private CalroVan.InterfaceBase.SensorClass _nSensorClass;
        private float _fMax;
        private float _fMin;
        private int _nDps;
        private int _nSensorID;
        private bool _bIsNoSensor;
        /// <summary>
        /// Starts at eight and is set to the interface channel count after a read that covers every
        /// channel.
        /// </summary>
        private int _NumValidChannels;
        /// <summary>
        /// Number of thresholds in each _ReScaledUnits row; the constructor fixes it at
        /// MAX_SNAPSHOTS.
        /// </summary>
        private int _NoOfSteps;
        /// <summary>
        /// One row per channel of ascending thresholds, indexed by interface channel for live data
        /// and by DS channel after a retrieve; ReScaleValue counts how many thresholds a reading
        /// has reached to get the step it shows.
        /// </summary>
        private float[][] _ReScaledUnits;
        /// <summary>
        /// Set to 1000 by the constructor. It is the size passed to DS.NewData when meters turn
        /// into snapshots, and AddTimingData reports the run finished when _SamplesTaken reaches
        /// it.
        /// </summary>
        private int _SetupNoOfSamples;
        /// <summary>
        /// Latest calibrated value from ReadSensorValues. ReadConnectedSensors copies whatever it
        /// holds into changed channels without reading a fresh one.
        /// </summary>
        private float fData;
        /// <summary>
        /// Raised when a channel's presence, range, units or name differs from the stored details;
        /// the meter timer and the remote update then rebuild channels and step tables and lower it
        /// again.
        /// </summary>
        private bool _SensorsChanged;
        private System.Windows.Forms.Timer _SampleTimer;
        /// <summary>
        /// 0 when free and 1 while MetersTimer_Tick, SnapshotTimer_Tick or TakeSnapShot runs;
        /// Interlocked.Exchange swaps in 1, and a caller that gets 1 back returns at once without
        /// reading.
        /// </summary>
        private int _TimerLock;
        /// <summary>
        /// Number of channels shown per sample. Sorting divides the pictogram count by it and
        /// strides through _OriginalSnapShots with it, and counting needs it to be at least two
        /// before statistics show.
        /// </summary>
        private int _SelectedChannels;
        /// <summary>
        /// Index offset of the live pictogram set while taking snapshots; AddSnapShot raises it by
        /// DS.NumChannels each time, so UpdateSnapShotPictograms writes to the newest set. With
        /// three channels it runs 0, 3, 6.
        /// </summary>
        private int _SnapShotChannelOffset;
        /// <summary>
        /// Re-entry guard shared by AddSnapShot and CountingTimerEvent; while either runs, a call
        /// to either returns without doing any work.
        /// </summary>
        private bool _InEvent;

        /// <summary>
        /// Per interface channel, whether the channel is shown, updated and saved; eight entries.
        /// </summary>
        bool[] _SensorIsSelected;
        /// <summary>
        /// Per-channel counterpart of _SensorsChanged, set by ReadSensorValues and the remote
        /// update and cleared at the end of SetupChannels.
        /// </summary>
        bool[] _SensorChanged;
        /// <summary>
        /// Folder named Icons beside the application executable.
        /// </summary>
        readonly string PICTOGRAM_ICONS_DIR = System.IO.Path.Combine(Application.StartupPath, "Icons");
        /// <summary>
        /// Per interface channel, true where DetectPushSwitches found a switch sensor or where a
        /// loaded or retrieved counting channel exists; SetupCountingChannels builds only channels
        /// marked here, and the array is replaced by a fresh eight-entry one before each detection
        /// or rebuild.
        /// </summary>
        bool[] _SwitchPresent;

        /// <summary>
        /// Chooses where SetDividerLines draws top dividers after a sort: before every pictogram,
        /// between sample groups, or between channel groups.
        /// </summary>
        private enum DividerMode
        {
            Standard = 0,
            SortBySampleNo = 1,
            SortBySampleOrder = 2,
        }

        /// <summary>
        /// Details of one channel's sensor: name, units, range bounds, decimal places, class and
        /// ID, plus the last reading and the lowest and highest readings seen since the sensor was
        /// last found changed.
        /// </summary>
        public struct SensorDetails
        {
            public string strName;
            public string strUnits;
            public int nDps;
            public float fRangeXMin;
            public float fRangeXMax;
            public InterfaceBase.SensorClass nSensorClass;
            public float fData;
            public float fDataMin;
            public float fDataMax;
            public int nSensorID;
            public bool bIsNoSensor;
        }

        /// <summary>
        /// Sub-mode of the view. Start, Stop, SaveData, PostOpen and the remote handlers all branch
        /// on it; Counting starts the same way as IpCounting, and None does nothing.
        /// </summary>
        public enum PictogramMode
        {
            None,
            MultiChannel,
            IpCounting,
            Counting,
            Snapshot,
            Meters,
        }

        // Public Classes ----------------------------------------------------
        /// <summary>
        /// Keeps track of colour, sensor image, and sensor name.
        /// Main use is when connecting a dialog to the Main modes pictogram object
        /// The dialogs should not be able to change the Main modes information directly
        /// It should only alter the information stored in this class.
        /// If the dialog is approved by the user, then the main mode reacts to the 
        /// changes made and alters itself.
        /// If it is canceled, then the dialog simply vanishes, with the main mode being
        /// unchanged
        /// </summary>
        public class PictogramChannel
        {
            /// <summary>
            /// Edge in pixels of the square thumbnail kept in ListViewImage.
            /// </summary>
            private const int LISTVIEW_ICON_SIZE = 48;
            private string _ImageFileName;
            private Image _UnscaledImage;
            private Image _ListViewImage;
            /// <summary>
            /// The list item's Text is the channel's display name: DoWizard turns it into an
            /// override name, and SetupChannelsFromWizard and SetupCountingChannels use it as the
            /// pictogram title. Its Tag holds the channel number.
            /// </summary>
            private ListViewItem _ListViewItem;
            private int _ChannelNumber;
            /// <summary>
            /// Held as a struct copy, so later changes to the mode's own _SensorDetails array do
            /// not reach it.
            /// </summary>
            private SensorDetails _SensorDetails;
            /// <summary>
            /// Starts true; the wizard may clear it, and SetupChannelsFromWizard and
            /// SetupCountingChannels then leave the channel without a pictogram.
            /// </summary>
            private bool _ChannelIsSelected;

            // Public Properties ---------------------------------------
            /// <summary>
            /// Stores the file name associated with the picture
            /// </summary>
            public string ImageFileName
            {
                get { return _ImageFileName; }
                set { _ImageFileName = value; }
            }

            /// <summary>
            /// Stores an image of the original size
            /// </summary>
            public Image UnscaledImage
            {
                get { return _UnscaledImage; }
                set
                {
                    _UnscaledImage = value;

                    // Setup the listview image from this
                    Image.GetThumbnailImageAbort dummy = new Image.GetThumbnailImageAbort(AbortThumbnail);
                    // Setting a new image rebuilds the list-view thumbnail at once, so the two
                    // never drift apart; a null image cannot be set, because the thumbnail call
                    // uses it.
                    _ListViewImage = _UnscaledImage.GetThumbnailImage(LISTVIEW_ICON_SIZE, LISTVIEW_ICON_SIZE, dummy, IntPtr.Zero);
                }
            }

            /// <summary>
            /// Use with the Channel Configure Dialog
            /// So that it can be used to create the imagelist.
            /// </summary>
            public System.Windows.Forms.ListViewItem ChannelListViewItem
            {
                get { return _ListViewItem; }
                set { _ListViewItem = value; }
            }

            /// <summary>
            /// Use with the Channel Configure Dialog
            /// So that it can be used to create the imagelist.
            /// </summary>
            public int ChannelNumber
            {
                get { return _ChannelNumber; }
                set { _ChannelNumber = value; }
            }

            public bool ChannelIsSelected
            {
                get { return _ChannelIsSelected; }
                set { _ChannelIsSelected = value; }
            }

            /// <summary>
            /// Gives access to the detail of the sensors channel
            /// </summary>
            public SensorDetails DetailsOfSensor
            {
                // The getter returns a copy of the struct, so a caller changes details only by
                // assigning a whole SensorDetails value.
                get { return _SensorDetails; }
                set { _SensorDetails = value; }
            }

            /// <summary>
            /// Provides an image based on the Loaded File Image (or default image)
            /// Used by Dialogs to display images of the current pictographs
            /// </summary>
            public Image ListViewImage
            {
                get { return _ListViewImage; }
            }

            // Constructor - Destructor --------------------------------
            public PictogramChannel()
            {
                _ImageFileName = "";
                // Placeholders: a blank 64 by 64 picture goes straight into the field, bypassing
                // the setter, so the list image stays a separate blank 48 by 48 bitmap until an
                // image is assigned through UnscaledImage.
                _UnscaledImage = new Bitmap(64, 64);
                _ListViewImage = new Bitmap(LISTVIEW_ICON_SIZE, LISTVIEW_ICON_SIZE);
                _ListViewItem = new ListViewItem();
                _ChannelNumber = 0;
                _SensorDetails.strName = "";
                _SensorDetails.strUnits = "";
                // Defaults: range 0 to 100 with one decimal place, class Undefined, and the
                // channel starts selected.
                _SensorDetails.fRangeXMin = 0;
                _SensorDetails.fRangeXMax = 100;
                _SensorDetails.nDps = 1;
                _SensorDetails.nSensorClass = InterfaceBase.SensorClass.Undefined;
                _SensorDetails.nSensorID = 0;
                _SensorDetails.bIsNoSensor = false;
                _SensorDetails.fData = 0;
                _SensorDetails.fDataMin = 0;
                _SensorDetails.fDataMax = 100;
                _ChannelIsSelected = true;
            }

            // Private Methods -----------------------------------------
            /// <summary>
            /// Used by the .GetThumbnail method to call Abort on thumbnail.
            /// Abort always returns false, image is always used.
            /// </summary>
            /// <returns>false always</returns>
            private bool AbortThumbnail()
            {
                // Returning false lets GetThumbnailImage run to completion.
                return false;
            }
        }


        // Private Structure -------------------------------------------------
        enum StateType
        {
            S0 = 0,
            S1 = 1,
        };

        /// <summary>
        /// Relative time at which input A or B went high; at the falling edge the difference gives
        /// the pulse length.
        /// </summary>
        private double _ATempTime;
        private double _BTempTime;
        /// <summary>
        /// Length of the pulse that has just ended on each input; SetAandBStates resets both to
        /// zero on every edge, so only an input that finished a pulse carries a value.
        /// </summary>
        private float _ATransTime;
        private float _BTransTime;
        /// <summary>
        /// Axis maxima offered for bar graphs: 10, 20, 50, 100, 250, 500 and 1000. Two properties
        /// return this same array, so every caller shares it.
        /// </summary>
        private int[] _BarMaxCounts;
        /// <summary>
        /// Holds a single maximum, 10, used for the counting axes in pictogram and block layouts.
        /// </summary>
        private int[] _BlockMaxCounts;
        /// <summary>
        /// Interface channels of counting inputs A and B, or -1 when unassigned; taken from the
        /// interface, or on load and retrieve from the first two mapped channels.
        /// </summary>
        private int _ChannelA = -1;
        private int _ChannelB = -1;
        /// <summary>
        /// Channel whose pictogram receives the next count of each input; RescaleCountAxis passes
        /// it by ref, so the view may move counting on to another channel.
        /// </summary>
        private int _CurrentChannelA = -1;
        private int _CurrentChannelB = -1;
        /// <summary>
        /// Total pulses counted on each input, independent of the value the display shows after
        /// rescaling.
        /// </summary>
        private int _CountValueA;
        private int _CountValueB;
        /// <summary>
        /// Raw timing edges in arrival order, as input bit pattern and time. They are saved as RD
        /// lines, sent to viewing clients, and replayed through AddTimingData.
        /// </summary>
        private double[] _RawEdgeTimes;
        private byte[] _RawEdgeData;
        private int _NumRawEdges;
        /// <summary>
        /// While true, the next edge's time becomes _EdgeStartTime, so every pulse time is measured
        /// from the first edge.
        /// </summary>
        private bool _FirstEdge = true;
        private double _EdgeStartTime;
        private double _TempTime;
        /// <summary>
        /// Two-state machine per input: S0 waits for a high level, S1 waits for the level to fall.
        /// </summary>
        private StateType _AState;
        private StateType _BState;
        private bool _ATriggered;
        private bool _BTriggered;
        /// <summary>
        /// Midpoint of the last completed pulse, used as the time of the row AddTimingData appends.
        /// </summary>
        private System.TimeSpan _TimeStamp;
        private SensorDetails[] _SensorDetails;
        /// <summary>
        /// Samples stored so far: snapshots, retrieved rows, loaded rows or counting rows. Saving
        /// and the sort button refuse to work with zero, and snapshots stop at MAX_SNAPSHOTS.
        /// </summary>
        private int _SamplesTaken;
        /// <summary>
        /// Eight slots indexed by interface channel, each holding a channel's picture, display name
        /// and selection; null where no sensor or no switch is present.
        /// </summary>
        private PictogramChannel[] _StoredChannels;
        private DialogPictographWizard DlgPictographWizard;
        private System.Windows.Forms.DialogResult _WizardResult;
        /// <summary>
        /// Default only; the constructor replaces it with the parent's mode.
        /// </summary>
        private PictogramMode _CurrentMode = PictogramMode.Meters;
        private ViewPictogram.DisplayMode _CurrentDisplay;
        private ViewPictogram.Orientation _CurrentOrientation;

        /// <summary>
        /// Index into _BlockMaxCounts used for the axis maxima when counting starts.
        /// </summary>
        private int _MaxCountsIndex;
        private int _CountStatIndex;
        /// <summary>
        /// Highest value of _CountStatIndex before m_tsbCountSums_Click wraps it back to 0.
        /// </summary>
        private int _CountStatIndexMax = 4;

        // Snapshot variable
        ViewSubPictogram[] _OriginalSnapShots;
        /// <summary>
        /// Labels of each copied pictogram, at the same index as in _OriginalSnapShots.
        /// </summary>
        ViewSubPictogram.LabelDetailsCollection[] _AllLabelDetails;

        /// <summary>
        /// Next colour slot for GetNextChannelColor; reset to 0 whenever channels are rebuilt, so
        /// colours restart from the first.
        /// </summary>
        int _ColorIndex;

        // Counting Mode Sorts
        DialogSortData.SortCriteria _LastSortCritria;
        DialogSortData.SortOrder _LastSortOrder;

        /// <summary>
        /// Text and measured area of the label being placed; the mouse handlers read them while the
        /// user picks a spot.
        /// </summary>
        string _LabelText;
        Rectangle _LabelSize;

        /// <summary>
        /// Static, so these display choices are shared by every instance; the constructor and an
        /// accepted wizard reset _DisplayRealValues only.
        /// </summary>
        private static bool _DisplayRealValues = false;
        private static bool _DisplayDecimals = false;

        /// <summary>
        /// Font returned by EnlargeStatusBar, handed back to ResetStatusBar on Exit.
        /// </summary>
        private Font _StatusFont;

        #region load open variables

        /// <summary>
        /// Row that the next AD line fills; PreOpen resets it to 0.
        /// </summary>
        int _DataLoadIndex;
        /// <summary>
        /// Per interface channel from ChanSensorName lines: picture file and sensor name. A
        /// non-null name marks the channel as present in the file.
        /// </summary>
        string[] _ImagesToLoad;
        string[] _RequiredSensors;
        /// <summary>
        /// Sensor IDs of retrieved channels, in the order the retrieve set the channels up.
        /// </summary>
        int[] _RetrievedSensorId;

        /// <summary>
        /// Labels from GraphParam lines and, in the same order, the index of the pictogram each
        /// label belongs to.
        /// </summary>
        ViewSubPictogram.LabelDetailsCollection _LabelsToLoad;
        ArrayList _LabelOwner;

        /// <summary>
        /// Set by a HeaderMk2 line; after that Header lines add no channels, so a file holding both
        /// kinds does not get each channel twice.
        /// </summary>
        bool _Mk2HdrFound;

        /// <summary>
        /// Picture files found by PictogramObjects.GetFileListing; the display options dialog
        /// returns indexes into this list.
        /// </summary>
        string[] _UserFileList;

        #endregion

        #region Public Properties

        public PictogramMode CurrentPictogramMode
        {
            get { return _CurrentMode; }
            set
            {
                // The view is updated as well when it exists; before InitialiseGraphArea only the
                // field changes.
                _CurrentMode = value;
                if (_Pictogram != null)
                {
                    _Pictogram.CurrentMode = value;
                }
            }
        }

        public ViewPictogram.DisplayMode CurrentDisplayMode
        {
            get { return _CurrentDisplay; }
            set
            {
                // Pushed to the view when it exists; the menu handlers set the field directly
                // instead and also move the toolbar checks and inform clients.
                _CurrentDisplay = value;
                if (_Pictogram != null)
                {
                    _Pictogram.GraphDisplayMode = value;
                }
            }
        }

        public ViewPictogram.Orientation CurrentOrientation
        {
            get { return _CurrentOrientation; }
        }

        public int CountStatIndex
        {
            get { return _CountStatIndex; }
        }

        public static bool DisplayRealValues
        {
            get { return Mode_Pictogram._DisplayRealValues; }
            set { Mode_Pictogram._DisplayRealValues = value; }
        }

        public static bool DisplayDecimals
        {
            get { return Mode_Pictogram._DisplayDecimals; }
            set { Mode_Pictogram._DisplayDecimals = value; }
        }
        #endregion

        #region Public Properties For Connecting to Main Mode

        public int ChannelA
        {
            get { return _ChannelA; }
        }

        public int ChannelB
        {
            get { return _ChannelB; }
        }

        /// <summary> For setting an item arbitary thats destructively affected </summary>
        public int CurrentChannelA
        {
            get { return _CurrentChannelA; }
            set { _CurrentChannelA = value; }
        }

        /// <summary> For setting an item arbitary thats destructively affected </summary>
        public int CurrentChannelB
        {
            get { return _CurrentChannelB; }
            set { _CurrentChannelB = value; }
        }

        public int CountValueA
        {
            get { return _CountValueA; }
        }

        public int CountValueB
        {
            get { return _CountValueB; }
        }
        #endregion

        #region Public Properties For Connecting to Wizard - Should probably all be in the wizard

        public int[] BarGraphMaxValues
        {
            // Returns the array itself rather than a copy, the same array as BarMaxCounts.
            get { return _BarMaxCounts; }
        }

        public int CountChannelIncrement
        {
            get { return COUNT_CHANNEL_INCREMENT; }
        }

        /// <summary>
        /// The PictographChannel array is only loaded into memory when the pictograph mode of the EasySense is set.
        /// This means the EasySense program can get away with a small memory footprint.
        /// </summary>
        public PictogramChannel[] StoredChannels
        {
            // The array itself; DoWizard replaces it with the wizard's array when the wizard ends
            // with OK.
            get { return _StoredChannels; }
        }

        public int[] BarMaxCounts
        {
            get { return _BarMaxCounts; }
        }

        public int[] BlockMaxCounts
        {
            get { return _BlockMaxCounts; }
        }

        public bool[] SwitchInput
        {
            // Per-channel switch flags from the last detection, load or retrieve.
            get { return _SwitchPresent; }
        }
        #endregion

        // Constructor ---------------------------------------------------------

        /// <summary>
        /// Constructor for class
        /// </summary>
        /// <param name="parent"> Parent is the mainform </param>
        public Mode_Pictogram(MainFrame parent) : base(parent)
        {
            // Setup Base Variables
            _strName = "";
            // Defaults until a sensor read fills the per-channel details.
            _strUnits = "";
            _fMax = 100;
            _nDps = 1;
            _bIsNoSensor = true;
            // Rescale tables get one step per possible snapshot.
            _NoOfSteps = MAX_SNAPSHOTS;
            _SetupNoOfSamples = 1000; // Arbitary number

            // Setup Local Class
            this._WizardResult = System.Windows.Forms.DialogResult.Cancel;

            _BarMaxCounts = new int[] { MAX_SNAPSHOTS, MAX_COUNTS_PER_CHANNEL, 50, 100, 250, 500, 1000 };
            _BlockMaxCounts = new int[] { MAX_SNAPSHOTS };

            // The sub-mode comes from the parent; Meters and IpCounting also set DS.nProgMode,
            // while any other mode leaves it as it was.
            _CurrentMode = m_Parent._PictogramMode;
            if (_CurrentMode == PictogramMode.Meters)
            {
                DS.nProgMode = DS.ProgramModeType.Pictogram;
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                DS.nProgMode = DS.ProgramModeType.Counting;
            }

            _Mk2HdrFound = false;

            // The status bar is enlarged for this mode, and the returned font is kept so Exit can
            // restore it.
            this._StatusFont = this.m_Parent.EnlargeStatusBar();

            // DS.alPreFunctions and all overrides are cleared, and value display switched off, so
            // nothing from the previous mode carries over.
            DS.alPreFunctions.Clear();
            DS.Override_Clear();
            _DisplayRealValues = false;
            m_Parent.SetToolbarStatusText("");

            // Every per-channel array has eight slots, indexed by interface channel.
            _StoredChannels = new PictogramChannel[8];
            _SensorDetails = new SensorDetails[8];
            _ReScaledUnits = new float[8][];
            _SensorIsSelected = new bool[8];
            _SensorChanged = new bool[8];
            _ChannelA = -1;
            _ChannelB = -1;
            _CurrentChannelA = -1;
            _CurrentChannelB = -1;

            // Setup array for when a no sensor is connected
            string Name = default(string), Units = default(string);
            float RangeXMin = default(float), RangeXMax = default(float);
            int DPs = default(int);
            InterfaceBase.SensorClass SensorClass = default(InterfaceBase.SensorClass);

            // All eight slots start as "no sensor" with the interface's no-sensor info. Because
            // bIsNoSensor is true everywhere, the first read of a connected sensor differs from
            // its slot and is flagged as a change, which builds its channel.
            m_Parent.m_if.GetNoSensorChannelInfo(out Name, out Units, out RangeXMin, out RangeXMax, out DPs, out SensorClass);

            for (int i = 0; i < _SensorDetails.Length; i++)
            {
                _SensorDetails[i].strName = Name;
                _SensorDetails[i].strUnits = Units;
                _SensorDetails[i].fRangeXMin = RangeXMin;
                _SensorDetails[i].fRangeXMax = RangeXMax;
                _SensorDetails[i].nDps = DPs;
                _SensorDetails[i].nSensorClass = SensorClass;
                // Reading, minimum and maximum all start at the range minimum.
                _SensorDetails[i].fData = RangeXMin;
                _SensorDetails[i].fDataMin = RangeXMin;
                _SensorDetails[i].fDataMax = RangeXMin;
                _SensorDetails[i].bIsNoSensor = true;
            }

            _NumValidChannels = _SensorDetails.Length;

            DS.bShowDecimals = true;
        }
        // ---------------------------------------------------------------------

        #region "Remote Control"

        public override void SSServer_SendNewSetup(SSServer.ToClients nToClients)
        {
            // Sends nothing unless the sharing server runs; dispatches to the Meters or IpCounting
            // setup sender, and other sub-modes send nothing.
            if (!SSServer.ServerStarted)
            {
                return;
            }

            if (_CurrentMode == PictogramMode.Meters)
            {
                SSServer_SendNewSetup_Meters(nToClients);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                SSServer_SendNewSetup_IPCounting(nToClients);
            }
        }

        // Meters
        public void SSServer_SendNewSetup_Meters(SSServer.ToClients nToClients)
        {
            // No setup required

        }

        /// <summary>
        /// Packs every _SensorDetails slot, with or without a sensor, into one message.
        /// ToClients.All goes to every client, any other value only to newly joined ones. The meter
        /// timer calls this on every tick, so clients get each reading.
        /// </summary>
        public void SSPictogramSendChannelData_Meters(SSServer.ToClients nToClients)
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }
            if (this._SensorDetails == null)
            {
                return;
            }

            SSSerialise.PictogramChannelData[] pcds = new SSSerialise.PictogramChannelData[this._SensorDetails.Length];
            for (int i = 0; i < this._SensorDetails.Length; i++)
            {
                SSSerialise.PictogramChannelData pcd = new SSSerialise.PictogramChannelData(this._SensorDetails[i].strName,
                    this._SensorDetails[i].strUnits, this._SensorDetails[i].nDps,
                    this._SensorDetails[i].nSensorClass, this._SensorDetails[i].fData,
                    this._SensorDetails[i].fRangeXMin, this._SensorDetails[i].fRangeXMax,
                    this._SensorDetails[i].fDataMin, this._SensorDetails[i].fDataMax,
                    this._SensorDetails[i].bIsNoSensor);
                pcds[i] = pcd;
            }
            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SePictogramChannelData(pcds));
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SePictogramChannelData(pcds));
            }
        }

        public void SSPictogramStartLogging_Meters()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }
            SSServer.NotifyClients(SSSerialise.SePictogramStart());
        }

        public void SSPictogramStopLogging_Meters()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }
            SSServer.NotifyClients(SSSerialise.SePictogramStop());
        }

        /// <summary>
        /// Sends the display type and orientation together, so a client always gets both.
        /// </summary>
        public void SSPictogramChangeDisplayMode_Meters(SSServer.ToClients nToClients)
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }
            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SePictogramDisplayMode(_CurrentDisplay, _CurrentOrientation));
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SePictogramDisplayMode(_CurrentDisplay, _CurrentOrientation));
            }
        }

        /// <summary>
        /// Same dispatch as SSServer_SendNewSetup, for the state a joining client needs.
        /// </summary>
        public override void SSServer_SendCurrentState(SSServer.ToClients nToClients)
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            if (_CurrentMode == PictogramMode.Meters)
            {
                SSServer_SendCurrentState_Meters(nToClients);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                SSServer_SendCurrentState_IPCounting(nToClients);
            }
        }

        // Meters
        public void SSServer_SendCurrentState_Meters(SSServer.ToClients nToClients)
        {
            // Display first, then data, so the client lays out its view before it draws the
            // readings.
            SSPictogramChangeDisplayMode_Meters(nToClients);
            SSPictogramSendChannelData_Meters(nToClients);
        }

        /// <summary>
        /// The message type sits in byte 9 of the packet, so abData must hold at least ten bytes.
        /// Each case decodes its payload and hands it to a client handler; message types without a
        /// case are ignored.
        /// </summary>
        public override void SSClient_HandleEvent(byte[] abData)
        {
            SSSerialise.SSMessages nMessage;
            nMessage = (SSSerialise.SSMessages)abData[9];

            // Deserialise general event classes
            switch (nMessage)
            {
                case SSSerialise.SSMessages.PictogramSendData:
                    SSSerialise.PictogramChannelData[] aPCD;
                    SSSerialise.DePictogramChannelData(abData, out aPCD);
                    SSClient_UpdatePictogramData_Meters(aPCD);
                    break;

                case SSSerialise.SSMessages.PictogramStart:
                    SSClient_StartPictogram_Meters();
                    break;

                case SSSerialise.SSMessages.PictogramStop:
                    SSClient_StopPictogram_Meters();
                    break;

                case SSSerialise.SSMessages.PictogramSetDisplay:
                    ViewPictogram.DisplayMode nNewDisplay;
                    ViewPictogram.Orientation nNewOrientation;
                    SSSerialise.DePictogramDisplayMode(abData, out nNewDisplay, out nNewOrientation);
                    SSClient_ChangeDisplay_Meters(nNewDisplay, nNewOrientation);
                    break;

                case SSSerialise.SSMessages.CountingNewData:
                    SSSerialise.NewCountingData NCD;
                    SSSerialise.DeCountingNewData(abData, out NCD);
                    SSClient_NewData_IpCounting(NCD);
                    break;

                case SSSerialise.SSMessages.CountingNewDataEnd:
                    SSClient_NewDataEnd_IpCounting();
                    break;

                case SSSerialise.SSMessages.CountingStartLogging:
                    SSClient_StartPictogram_IpCounting();
                    break;

                case SSSerialise.SSMessages.CountingStopLogging:
                    SSClient_StopPictogram_IpCounting();
                    break;

                case SSSerialise.SSMessages.CountingSendSample:
                    SSSerialise.CountingNewSample CNS;
                    SSSerialise.DeCountingSendSample(abData, out CNS);
                    SSClient_NewSample_IpCounting(CNS);
                    break;

                case SSSerialise.SSMessages.CountingSetDisplay:
                    ViewPictogram.DisplayMode nNewCountingDisplay;
                    ViewPictogram.Orientation nCountingNewOrientation;
                    SSSerialise.DeCountingDisplayMode(abData, out nNewCountingDisplay, out nCountingNewOrientation);
                    SSClient_ChangeDisplay_IpCounting(nNewCountingDisplay, nCountingNewOrientation);
                    break;

            }
        }

        /// <summary>
        /// Mirrors the server's channel details on a viewing client. The array is reallocated when
        /// the channel count differs; a fresh array has null names, so each incoming named channel
        /// compares as changed and is rebuilt.
        /// </summary>
        private void SSClient_UpdatePictogramData_Meters(SSSerialise.PictogramChannelData[] aPCD)
        {
            // Check if we need to make space for channels
            bool MakeSpace = false;
            if (this._SensorDetails == null)
            {
                MakeSpace = true;
            }

            if (MakeSpace == false)
            {
                if (this._SensorDetails.Length != aPCD.Length)
                {
                    MakeSpace = true;
                }
            }

            // If required, make more space
            if (MakeSpace)
            {
                this._SensorDetails = new SensorDetails[aPCD.Length];
            }

            // Copy data
            int nIndex = 0;
            foreach (SSSerialise.PictogramChannelData pcd in aPCD)
            {
                // Check if sensor changed
                if (this._SensorDetails[nIndex].bIsNoSensor != pcd.IsNoSensor ||
                    this._SensorDetails[nIndex].fRangeXMin != pcd.RangeMin ||
                    this._SensorDetails[nIndex].fRangeXMax != pcd.RangeMax ||
                    this._SensorDetails[nIndex].strUnits != pcd.Units ||
                    this._SensorDetails[nIndex].strName != pcd.Name)
                {
                    // Only identity fields count as a change; a new reading alone just overwrites
                    // the stored value.
                    this._SensorsChanged = true;
                    _SensorChanged[nIndex] = true;
                }

                this._SensorDetails[nIndex].strName = pcd.Name;
                this._SensorDetails[nIndex].strUnits = pcd.Units;
                this._SensorDetails[nIndex].nDps = pcd.Dps;
                this._SensorDetails[nIndex].fRangeXMin = pcd.RangeMin;
                this._SensorDetails[nIndex].fRangeXMax = pcd.RangeMax;
                this._SensorDetails[nIndex].nSensorClass = pcd.SensorClass;
                this._SensorDetails[nIndex].fData = pcd.Data;
                this._SensorDetails[nIndex].fDataMin = pcd.DataMin;
                this._SensorDetails[nIndex].fDataMax = pcd.DataMax;
                this._SensorDetails[nIndex].bIsNoSensor = pcd.IsNoSensor;
                nIndex++;
            }

            // If sensors were changed, create new channels, and then rescale
            if (this._SensorsChanged)
            {
                // On a change the client rebuilds channels and step tables, as the meter timer
                // does on the server.
                this.SetupNewChannels(ref _Pictogram);
                this.RescaleConnectedSensors();

                this._SensorsChanged = false;
            }

            // Update pictographs
            this.UpdateMultiChannelPictograms();

            // Every message updates the readings and redraws, whether or not anything changed.
            _Pictogram.RedrawAll();
        }

        private void SSClient_StartPictogram_Meters()
        {
            // A start message rebuilds channels from whatever details the client holds at that
            // moment.
            this.SetupNewChannels(ref _Pictogram);
            this.RescaleConnectedSensors();
            this._SensorsChanged = false;
        }

        private void SSClient_StopPictogram_Meters()
        {
            // Nothing to do
        }

        private void SSClient_ChangeDisplay_Meters(ViewPictogram.DisplayMode nNewDisplay, ViewPictogram.Orientation nNewOrientation)
        {
            // Null is passed as the pressed button, so SetGraphModeButtonState and
            // SetOrientationButtonState uncheck every button instead of checking one.
            if (nNewDisplay == ViewPictogram.DisplayMode.Pictogram)
            {
                this.menuPictogram_Click(null);
            }
            else if (nNewDisplay == ViewPictogram.DisplayMode.BlockGraph)
            {
                this.menuBlockGraph_Click(null);
            }
            else if (nNewDisplay == ViewPictogram.DisplayMode.BarGraph)
            {
                this.menuBarGraph_Click(null);
            }

            if (nNewOrientation == ViewPictogram.Orientation.Horizontal)
            {
                this.menuHorizontal_Click(null);
            }
            else if (nNewOrientation == ViewPictogram.Orientation.Vertical)
            {
                this.menuVertical_Click(null);
            }
        }

        // IP Counting
        public void SSServer_SendNewSetup_IPCounting(SSServer.ToClients nToClients)
        {
            // No new setup required

        }

        /// <summary>
        /// Copies the first _NumRawEdges edges into exactly sized arrays, sends them as one message
        /// for channel 0, then sends a data-end marker that makes the client replay them. Nothing
        /// is sent when no edges are stored.
        /// </summary>
        public void SSServer_SendNewData_IPCounting(SSServer.ToClients nToClients)
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            if (_NumRawEdges == 0)
            {
                return;
            }
            byte[] data = new byte[_NumRawEdges];
            double[] time = new double[_NumRawEdges];

            for (int i = 0; i < _NumRawEdges; i++)
            {
                data[i] = _RawEdgeData[i];
                time[i] = _RawEdgeTimes[i];
            }

            SSSerialise.NewCountingData NCD = new SSSerialise.NewCountingData(0, data, time);
            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SeCountingNewData(NCD));
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SeCountingNewData(NCD));
            }
            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SeCountingSendDataEnd());
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SeCountingSendDataEnd());
            }
        }

        public void SSPictogramStartLogging_IpCounting()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            // Every edge stored so far goes out before the start notice, so clients start from the
            // same edge history as the server.
            this.SSServer_SendNewData_IPCounting(SSServer.ToClients.All);
            SSServer.NotifyClients(SSSerialise.SeCountingStartLogging());

        }

        public void SSPictogramStopLogging_IpCounting()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }
            SSServer.NotifyClients(SSSerialise.SeCountingStopLogging());
        }

        private void SSPictogramSendSample_IpCounting()
        {
            // Sends only the newest edge; CountingTimerEvent calls this straight after storing
            // one, so _NumRawEdges is at least one here.
            SSSerialise.CountingNewSample CNS = new SSSerialise.CountingNewSample(_RawEdgeData[_NumRawEdges - 1],
                _RawEdgeTimes[_NumRawEdges - 1]);

            SSServer.NotifyClients(SSSerialise.SeCountingSendSample(CNS));
        }

        /// <summary>
        /// Two overloads: this one can address just newly joined clients, while the parameterless
        /// one always addresses all of them.
        /// </summary>
        public void SSPictogramChangeDisplayMode_IpCounting(SSServer.ToClients nToClients)
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }

            if (nToClients == SSServer.ToClients.All)
            {
                SSServer.NotifyClients(SSSerialise.SeCountingDisplayMode(_CurrentDisplay, _CurrentOrientation));
            }
            else
            {
                SSServer.NotifyNewClients(SSSerialise.SeCountingDisplayMode(_CurrentDisplay, _CurrentOrientation));
            }
        }

        public void SSPictogramChangeDisplayMode_IpCounting()
        {
            if (!SSServer.ServerStarted)
            {
                return;
            }
            SSServer.NotifyClients(SSSerialise.SeCountingDisplayMode(_CurrentDisplay, _CurrentOrientation));
        }

        /// <summary>
        /// Display mode, then the (empty) setup, then the whole edge history.
        /// </summary>
        public void SSServer_SendCurrentState_IPCounting(SSServer.ToClients nToClients)
        {
            // Change in display
            SSPictogramChangeDisplayMode_IpCounting(nToClients);

            // Setup data
            SSServer_SendNewSetup_IPCounting(nToClients);

            // New Data
            SSServer_SendNewData_IPCounting(nToClients);

            // No current state
        }

        /// <summary>
        /// Rebuilds counting channels from a cleared _SwitchPresent, which also reallocates the
        /// edge buffers and zeroes _NumRawEdges, then copies as many edges as both the message and
        /// the buffers hold. Five incoming edges into 2000-slot buffers leave _NumRawEdges at 5.
        /// </summary>
        private void SSClient_NewData_IpCounting(SSSerialise.NewCountingData NCD)
        {
            _SwitchPresent = new bool[8];
            SetupCountingChannels();
            RescaleConnectedSensors();

            int nEdges = Math.Min(NCD.EdgeData.GetLength(0), NCD.EdgeTimes.GetLength(0));
            nEdges = Math.Min(nEdges, Math.Min(_RawEdgeData.Length, _RawEdgeTimes.Length));

            for (int i = 0; i < nEdges; i++)
            {
                _RawEdgeData[i] = NCD.EdgeData[i];
                _RawEdgeTimes[i] = NCD.EdgeTimes[i];
                if (_NumRawEdges < i + 1)
                {
                    _NumRawEdges = i + 1;
                }
            }
        }

        private void SSClient_NewDataEnd_IpCounting()
        {
            // Replays every buffered edge through the pulse state machine, so the client's counts
            // and rows match the server's.
            for (int i = 0; i < _NumRawEdges; i++)
            {
                AddTimingData(_RawEdgeData[i], _RawEdgeTimes[i]);
            }
        }

        private void SSClient_StartPictogram_IpCounting()
        {
            // Same reset as a full data message, without any edges.
            _SwitchPresent = new bool[8];
            SetupCountingChannels();
            RescaleConnectedSensors();
        }

        private void SSClient_StopPictogram_IpCounting()
        {
            // Nothing to do
        }

        private void SSClient_NewSample_IpCounting(SSSerialise.CountingNewSample CNS)
        {
            // Edges past _MaxEdges are dropped. Each accepted edge is stored, bumps the view's
            // sample number and goes through AddTimingData exactly as on the server.
            if (_NumRawEdges < _MaxEdges)
            {
                _RawEdgeData[_NumRawEdges] = CNS.EdgeData;
                _RawEdgeTimes[_NumRawEdges] = CNS.EdgeTime;
                _NumRawEdges++;

                _Pictogram.SampleNumber = _Pictogram.SampleNumber + 1;

                // Add Data to screen
                this.AddTimingData(CNS.EdgeData, CNS.EdgeTime);
            }
        }

        private void SSClient_ChangeDisplay_IpCounting(ViewPictogram.DisplayMode nNewDisplay, ViewPictogram.Orientation nNewOrientation)
        {
            // Same as the meters variant: every display and orientation button ends up unchecked
            // because null is passed.
            if (nNewDisplay == ViewPictogram.DisplayMode.Pictogram)
            {
                this.menuPictogram_Click(null);
            }
            else if (nNewDisplay == ViewPictogram.DisplayMode.BlockGraph)
            {
                this.menuBlockGraph_Click(null);
            }
            else if (nNewDisplay == ViewPictogram.DisplayMode.BarGraph)
            {
                this.menuBarGraph_Click(null);
            }


            if (nNewOrientation == ViewPictogram.Orientation.Horizontal)
            {
                this.menuHorizontal_Click(null);
            }
            else if (nNewOrientation == ViewPictogram.Orientation.Vertical)
            {
                this.menuVertical_Click(null);
            }
        }

        #endregion

        // ***************************************************************************
        // Public virtual methods: - Methods are called from the main form
        // ***************************************************************************

        // ---------------------------------------------------------------------------
        public override void Resize(System.Object sender, System.EventArgs e)
        {
            // Layout changes handled internally
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Reinitialise the display when a display options changes require it
        /// </summary>
        public override void Redisplay()
        {
            // Rebuilds the view from scratch: the centre panel is emptied and InitialiseGraphArea
            // creates a new ViewPictogram, so pictograms, labels and snapshots on the old one are
            // gone. Layout is suspended while the panel changes.
            m_Parent.CentrePanel.SuspendLayout();
            m_Parent.CentrePanel.Controls.Clear();
            m_Parent.CentrePanel.Focus();
            this.InitialiseGraphArea();
            m_Parent.CentrePanel.ResumeLayout(true);
            base.Redisplay();
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Create necessary data variables and grab data from Retrieve hardware. 
        /// </summary>
        /// <returns></returns>
        public override bool RetrieveData(InterfaceBase.RetrieveDataType nRetrieveData)
        {
            // Pictograph retrieves become snapshots and Timing retrieves become counting; any
            // other kind is refused. The mode switches only after the data came in, and the
            // toolbar and menus are then refreshed for it.
            if (nRetrieveData == InterfaceBase.RetrieveDataType.Pictograph)
            {
                if (RetrievePictogramData(nRetrieveData) == false)
                {
                    return false;
                }
                else
                {
                    CurrentPictogramMode = PictogramMode.Snapshot;
                    m_Parent.SetToolbarAndMenuState();
                }
            }
            else if (nRetrieveData == InterfaceBase.RetrieveDataType.Timing)
            {
                if (RetrieveCountingData(nRetrieveData) == false)
                {
                    return false;
                }
                else
                {
                    CurrentPictogramMode = PictogramMode.IpCounting;
                    m_Parent.SetToolbarAndMenuState();
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        private bool RetrievePictogramData(InterfaceBase.RetrieveDataType nRetrieveData)
        {
            int nNumSensors = 0;
            int nNumSamples = 0;
            int nMemoryLocation = 0;
            bool bCalValsSaved = false;

            TimeSpan sampleInterval = new TimeSpan();
            DateTime dtStartTime = new DateTime();
            string strUnits = "";
            string strName = "";

            float fDataLower = 0;
            float fDataUpper = 0;

            int nDPs = 0;
            int nSensorID = 0;
            InterfaceBase.SensorClass nSensorClass = CalroVan.InterfaceBase.SensorClass.Undefined;
            // The header gives sensor count, sample count and start time; when it cannot be read
            // the method falls through to the fallback values at the end.
            if (m_Parent.m_if.RetrieveDataSet_GetAnalogueInfo(out nNumSensors, out nNumSamples, out bCalValsSaved, out nMemoryLocation, out sampleInterval, out dtStartTime, out strUnits))
            {
                // DS is started in Timestamp mode with the header's sample count before any
                // channel is appended.
                DS.NewData(DS.DataModeType.Timestamp, nNumSamples);
                _RetrievedSensorId = new int[nNumSensors];
                DS.bPreTriggerExists = false;
                DS.dtStartTime = dtStartTime;
                // Retrieved data always shows as horizontal pictograms in snapshot mode.
                _CurrentDisplay = ViewPictogram.DisplayMode.Pictogram;
                _CurrentOrientation = ViewPictogram.Orientation.Horizontal;
                _CurrentMode = PictogramMode.Snapshot;

                bool bRetrieved = true;
                for (int i = 0; i < nNumSensors; i++)
                {
                    // Channel info must come back for every sensor; the first failure abandons the
                    // retrieve.
                    if (!m_Parent.m_if.RetrieveDataSet_GetAnalogueChannelInfo(i, out strName, out strUnits, out fDataLower, out fDataUpper, out nDPs, out nSensorClass, out nSensorID))
                    {
                        bRetrieved = false;
                        break;
                    }

                    try
                    {
                        DS.AppendChannel(strName, strUnits, fDataLower, fDataUpper, nDPs, nSensorClass);
                        _RetrievedSensorId[i] = nSensorID;
                        // Retrieved channels map one to one, interface channel i to DS channel i,
                        // which SetupChannelsFromRetrieve and AddSnapshotsFromRetrieve rely on.
                        DS.anChannelMap[i] = i;
                        _SelectedChannels++;
                    }
                    catch
                    {
                        bRetrieved = false;
                        break;
                    }
                }

                if (bRetrieved)
                {
                    // One value per sensor for each sample, filled by the interface in channel
                    // order.
                    float[] fData = new float[nNumSensors];
                    for (int i = 0; i < nNumSamples; i++)
                    {
                        if (!m_Parent.m_if.RetrieveDataSet_GetAnalogueSamples(ref fData))
                        {
                            bRetrieved = false;
                            break;
                        }

                        // Comments and timestamps are fetched only for the Snapshot retrieve type.
                        if (nRetrieveData == InterfaceBase.RetrieveDataType.Snapshot)
                        {
                            if (!m_Parent.m_if.RetrieveDataSet_GetSnapshotComment(out DS.astrComments[i]) || !m_Parent.m_if.RetrieveDataSet_GetSnapshotTime(ref DS.atsTimeStamps[i]))
                            {
                                bRetrieved = false;
                                break;
                            }
                        }

                        // Each sample is appended to every DS channel in turn; the ChannelInfo
                        // entry is read, changed and stored back into DS.alChannelInfo.
                        for (int nIndex = 0; nIndex < DS.alChannelInfo.Count; nIndex++)
                        {
                            ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nIndex];
                            ci.fData[ci.nDataSize] = fData[nIndex];
                            ci.nDataSize++;
                            DS.alChannelInfo[nIndex] = ci;
                        }

                        _SamplesTaken++;
                    }
                }

                if (bRetrieved)
                {
                    // nNumSamples must be at least one here, because the last timestamp is read at
                    // nNumSamples - 1; that timestamp becomes the display's time span.
                    DS.nMaxDisplayReading = nNumSamples - 1;
                    DS.tsMaxDisplayTime = new TimeSpan(DS.atsTimeStamps[nNumSamples - 1].Ticks);
                    DS.ResetTimeFormat();

                    return true;
                }
            }

            // Unable to grab retrieved values, setup safe variables instead
            DS.NewData(DS.DataModeType.Continuous, 0);
            DS.nMaxDisplayReading = 1000;
            DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, 30, 0);
            DS.ResetTimeFormat();

            return false;
        }

        public override void ReadOldFile(string strFileName)
        {
            // No System Reqs
        }


        // ---------------------------------------------------------------------------

        public override void SaveData(StreamWriter sw)
        {
            // Only snapshot and counting data are saved; in Meters or any other sub-mode nothing
            // is written.
            if (_CurrentMode == PictogramMode.Snapshot)
            {
                SavePictogramData(sw);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                SaveCountingData(sw);
            }
        }

        private void SavePictogramData(StreamWriter sw)
        {
            string strTemp;

            // Writes one [Graphical] section whose lines LoadData reads back by key: data mode,
            // overrides, orientation, graph type, labels, channel pictures, sample count, title,
            // headers, then one AD line per sample.
            sw.WriteLine("[Graphical]");
            strTemp = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Datamode=Timestamp,{0}", DS.m_nMaxChannelSize);
            sw.WriteLine(strTemp);

            ArrayList alOverrides;
            DS.Override_GetSaveArray(out alOverrides);
            foreach (string s in alOverrides)
            {
                sw.WriteLine(s);
            }


            // Orientation and type are written as the words LoadData matches exactly.
            if (_CurrentOrientation == ViewPictogram.Orientation.Horizontal)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphOrientation=Horizontal");
            }
            else
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphOrientation=Vertical");
            }
            sw.WriteLine(strTemp);

            if (_CurrentDisplay == ViewPictogram.DisplayMode.Pictogram)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphType=Pictogram");
            }
            else if (_CurrentDisplay == ViewPictogram.DisplayMode.BlockGraph)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphType=Block");
            }
            else
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphType=Bar");
            }
            sw.WriteLine(strTemp);

            string[] ss = _Pictogram.GetLabels();
            foreach (string s in ss)
            {
                sw.WriteLine(s);
            }

            // One ChanSensorName line per selected channel, in the form INTCHANn,name,picture
            // file; on load these lines decide which channels exist.
            foreach (PictogramChannel pc in _StoredChannels)
            {
                if (pc != null)
                {
                    if (_SensorIsSelected[pc.ChannelNumber])
                    {
                        strTemp = string.Format(CultureInfo.InvariantCulture, "ChanSensorName=INTCHAN{0},{1},{2}", pc.ChannelNumber, pc.DetailsOfSensor.strName, pc.ImageFileName);
                        sw.WriteLine(strTemp);
                    }
                }
            }

            strTemp = string.Format(CultureInfo.InvariantCulture, "NumSamplesToTake={0}", _SetupNoOfSamples);
            sw.WriteLine(strTemp);

            // The title is escaped so commas in it survive the comma-separated line.
            strTemp = string.Format(CultureInfo.InvariantCulture, "Title={0}", CommaFileReader.StringConvertToEscape(_Pictogram.GraphTitle));
            sw.WriteLine(strTemp);
            strTemp = string.Format(CultureInfo.InvariantCulture, "IntersampleTime={0}", 0);
            sw.WriteLine(strTemp);

            // write all header data
            for (int i = 0; i < DS.NumChannels; i++)
            {
                // HeaderMk2 is written before Header for each channel, so when this file is read
                // back the Mk2 line sets _Mk2HdrFound and the plain Header line after it adds
                // nothing.
                strTemp = string.Format(CultureInfo.InvariantCulture, "HeaderMk2={0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
                    i, ((ChannelInfo)DS.alChannelInfo[i]).strName, ((ChannelInfo)DS.alChannelInfo[i]).strDefaultName, ((ChannelInfo)DS.alChannelInfo[i]).strUnits,
                    ((ChannelInfo)DS.alChannelInfo[i]).fMin, ((ChannelInfo)DS.alChannelInfo[i]).fMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMin, ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).nDps, (int)((ChannelInfo)DS.alChannelInfo[i]).nSensorClass);

                sw.WriteLine(strTemp);

                strTemp = string.Format(CultureInfo.InvariantCulture, "Header={0},{1},{2},{3},{4},{5},{6},{7},{8}",
                    i, ((ChannelInfo)DS.alChannelInfo[i]).strName, ((ChannelInfo)DS.alChannelInfo[i]).strUnits,
                    ((ChannelInfo)DS.alChannelInfo[i]).fMin, ((ChannelInfo)DS.alChannelInfo[i]).fMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMin, ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).nDps, (int)((ChannelInfo)DS.alChannelInfo[i]).nSensorClass);

                sw.WriteLine(strTemp);
            }

            // Rows run to the longest channel; shorter channels leave empty fields in the extra
            // rows.
            int[] anSamples = new int[DS.NumChannels];
            int nLargestSample = 0;

            for (int i = 0; i < DS.NumChannels; i++)
            {
                anSamples[i] = ((ChannelInfo)DS.alChannelInfo[i]).nDataSize;

                if (anSamples[i] > nLargestSample)
                {
                    nLargestSample = anSamples[i];
                }
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < nLargestSample; i++)
            {
                sb.Length = 0;
                sb.Append("AD=");
                // Each row starts with the sample's timestamp in ticks.
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", DS.atsTimeStamps[i].Ticks);
                for (int j = 0; j < DS.NumChannels; j++)
                {
                    float fData;

                    // Past its own length a channel takes NaN, and NaN writes nothing, so with
                    // lengths 5, 5 and 3 rows four and five read "AD=ticks,a,b,,". A comma follows
                    // every channel, so the comment field always exists, which LoadData relies on.
                    if (i < anSamples[j])
                    {
                        fData = DS.GetChannelData(j, i);
                    }
                    else
                    {
                        fData = float.NaN;
                    }

                    if (!float.IsNaN(fData))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", fData);
                    }

                    sb.Append(",");
                }

                // A sample comment, when one exists, follows the last comma.
                if (DS.astrComments[i] != null)
                {
                    sb.Append(DS.astrComments[i]);
                }

                sw.WriteLine(sb.ToString());
            }
        }

        private void SaveCountingData(StreamWriter sw)
        {
            string strTemp;

            // Writes a [Timing] section with the raw edges, then a [Graphical] section laid out
            // like the pictogram save plus a StartTime line. On load, the presence of RD lines is
            // what makes PostOpen treat the file as counting data.
            sw.WriteLine("[Timing]");
            // The count is followed by ",1" once per selected channel, so two channels give
            // "TimingChannelChoices=2,1,1".
            strTemp = string.Format(CultureInfo.InvariantCulture, "TimingChannelChoices={0}", _SelectedChannels);

            for (int i = 0; i < _SelectedChannels; i++)
            {
                strTemp += string.Format(CultureInfo.InvariantCulture, ",1");
            }
            sw.WriteLine(strTemp);

            strTemp = string.Format(CultureInfo.InvariantCulture, "TimingMode=Time_atAorB");
            sw.WriteLine(strTemp);

            strTemp = string.Format(CultureInfo.InvariantCulture, "TimingRDSize={0}", _NumRawEdges);
            sw.WriteLine(strTemp);

            // Each RD line holds an edge's input bit pattern and its time.
            for (int i = 0; i < _NumRawEdges; i++)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "RD={0},{1}", _RawEdgeData[i], _RawEdgeTimes[i]);
                sw.WriteLine(strTemp);
            }

            sw.WriteLine("[Graphical]");
            strTemp = string.Format(CultureInfo.InvariantCulture, "Datamode=Timestamp,{0}", DS.m_nMaxChannelSize);
            sw.WriteLine(strTemp);

            // Time as HHMMSS and date as DDMMYYYY, each part zero-padded; LoadData splits them
            // back by character position.
            strTemp = string.Format(CultureInfo.InvariantCulture, "StartTime={0:D2}{1:D2}{2:D2},{3:D2}{4:D2}{5:D4}",
                DS.dtStartTime.Hour, DS.dtStartTime.Minute, DS.dtStartTime.Second,
                DS.dtStartTime.Day, DS.dtStartTime.Month, DS.dtStartTime.Year);
            sw.WriteLine(strTemp);

            ArrayList alOverrides;
            DS.Override_GetSaveArray(out alOverrides);
            foreach (string s in alOverrides)
            {
                sw.WriteLine(s);
            }

            if (_CurrentOrientation == ViewPictogram.Orientation.Horizontal)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphOrientation=Horizontal");
            }
            else
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphOrientation=Vertical");
            }
            sw.WriteLine(strTemp);

            if (_CurrentDisplay == ViewPictogram.DisplayMode.Pictogram)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphType=Pictogram");
            }
            else if (_CurrentDisplay == ViewPictogram.DisplayMode.BlockGraph)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphType=Block");
            }
            else
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "GraphType=Bar");
            }
            sw.WriteLine(strTemp);

            string[] ss = _Pictogram.GetLabels();
            foreach (string s in ss)
            {
                sw.WriteLine(s);
            }

            // Unlike the pictogram save, channels are chosen by their own ChannelIsSelected flag
            // rather than by _SensorIsSelected.
            foreach (PictogramChannel pc in _StoredChannels)
            {
                if (pc != null)
                {
                    if (pc.ChannelIsSelected)
                    {
                        strTemp = string.Format(CultureInfo.InvariantCulture, "ChanSensorName=INTCHAN{0},{1},{2}", pc.ChannelNumber, pc.DetailsOfSensor.strName, pc.ImageFileName);
                        sw.WriteLine(strTemp);
                    }
                }
            }

            // Counting runs have no fixed sample count, so 0 is written.
            strTemp = string.Format(CultureInfo.InvariantCulture, "NumSamplesToTake={0}", 0);
            sw.WriteLine(strTemp);

            strTemp = string.Format(CultureInfo.InvariantCulture, "Title={0}", CommaFileReader.StringConvertToEscape(_Pictogram.GraphTitle));
            sw.WriteLine(strTemp);
            strTemp = string.Format(CultureInfo.InvariantCulture, "IntersampleTime={0}", 0);
            sw.WriteLine(strTemp);

            // write all header data
            for (int i = 0; i < DS.NumChannels; i++)
            {
                strTemp = string.Format(CultureInfo.InvariantCulture, "HeaderMk2={0},{1},{2},{3},{4},{5},{6},{7},{8},{9}",
                    i, ((ChannelInfo)DS.alChannelInfo[i]).strName, ((ChannelInfo)DS.alChannelInfo[i]).strDefaultName, ((ChannelInfo)DS.alChannelInfo[i]).strUnits,
                    ((ChannelInfo)DS.alChannelInfo[i]).fMin, ((ChannelInfo)DS.alChannelInfo[i]).fMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMin, ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).nDps, (int)((ChannelInfo)DS.alChannelInfo[i]).nSensorClass);

                sw.WriteLine(strTemp);

                strTemp = string.Format(CultureInfo.InvariantCulture, "Header={0},{1},{2},{3},{4},{5},{6},{7},{8}",
                    i, ((ChannelInfo)DS.alChannelInfo[i]).strName, ((ChannelInfo)DS.alChannelInfo[i]).strUnits,
                    ((ChannelInfo)DS.alChannelInfo[i]).fMin, ((ChannelInfo)DS.alChannelInfo[i]).fMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMin, ((ChannelInfo)DS.alChannelInfo[i]).fDefaultMax,
                    ((ChannelInfo)DS.alChannelInfo[i]).nDps, (int)((ChannelInfo)DS.alChannelInfo[i]).nSensorClass);

                sw.WriteLine(strTemp);
            }

            int[] anSamples = new int[DS.NumChannels];
            int nLargestSample = 0;

            for (int i = 0; i < DS.NumChannels; i++)
            {
                anSamples[i] = ((ChannelInfo)DS.alChannelInfo[i]).nDataSize;

                if (anSamples[i] > nLargestSample)
                {
                    nLargestSample = anSamples[i];
                }
            }

            StringBuilder sb = new StringBuilder();
            // Rows are written exactly as in SavePictogramData.
            for (int i = 0; i < nLargestSample; i++)
            {
                sb.Length = 0;
                sb.Append("AD=");
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},", DS.atsTimeStamps[i].Ticks);
                for (int j = 0; j < DS.NumChannels; j++)
                {
                    float fData;

                    if (i < anSamples[j])
                    {
                        fData = DS.GetChannelData(j, i);
                    }
                    else
                    {
                        fData = float.NaN;
                    }

                    if (!float.IsNaN(fData))
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", fData);
                    }

                    sb.Append(",");
                }

                if (DS.astrComments[i] != null)
                {
                    sb.Append(DS.astrComments[i]);
                }

                sw.WriteLine(sb.ToString());
            }
        }

        public override void PostOpen(ModeBase.OpenFileType FileType)
        {
            // After a file load the presence of RD lines decides: none means pictogram data, any
            // means counting. After a retrieve the sub-mode RetrieveData set decides.
            switch (FileType)
            {
                case OpenFileType.Data:
                    if (_NumRawEdges == 0)
                    {
                        PostOpenPictogram();
                        DS.nProgMode = DS.ProgramModeType.Pictogram;
                    }
                    if (_NumRawEdges > 0)
                    {
                        PostOpenCounting();
                        DS.nProgMode = DS.ProgramModeType.Counting;
                    }
                    break;

                case OpenFileType.Retrieve:
                    if (_CurrentMode == PictogramMode.Snapshot)
                    {
                        PostRetrievePictogram();
                        DS.nProgMode = DS.ProgramModeType.Pictogram;
                    }
                    if (_CurrentMode == PictogramMode.IpCounting)
                    {
                        PostRetrieveCounting();
                        DS.nProgMode = DS.ProgramModeType.Counting;
                    }
                    break;
            }

        }

        private void PostOpenPictogram()
        {
            this._Pictogram.SuspendLayout();

            // Remove any data drawn
            this._Pictogram.RemoveAllPictograms();

            // Walk loadedproject.dat; adding channels
            _ColorIndex = 0;
            // Both counters restart, because SetupChannelsFromFile counts selected channels upward
            // and colours are handed out from the first.
            _SelectedChannels = 0;
            // Channels and snapshot pictograms must exist before the step tables, the labels
            // (placed by pictogram index) and the readings.
            this.SetupChannelsFromFile();
            this.RescaleConnectedSensors();

            this.AddLabelsFromFile();

            this.UpdatePictogramsFromFile();

            // Layout resumes only after every pictogram and label is in place.
            this._Pictogram.ResumeLayout();
            this._Pictogram.RedrawAll();
        }

        private void PostRetrievePictogram()
        {
            this._Pictogram.SuspendLayout();

            // Remove any data drawn
            this._Pictogram.RemoveAllPictograms();

            // Walk loadedproject.dat; adding channels
            _ColorIndex = 0;
            // Same order as a file load, but channels come from the retrieved DS channels and
            // scales from their default ranges.
            this.SetupChannelsFromRetrieve();
            this.RescaleRetrievedSensors();
            this.UpdatePictogramsFromRetrieve();
            this._Pictogram.ResumeLayout();
            this._Pictogram.RedrawAll();
        }

        public override void PreOpen()
        {
            // Resets everything LoadData fills line by line before a file is read: row index,
            // per-channel names and pictures, labels and fresh edge buffers. RD lines can be
            // stored only after this has run.
            _DataLoadIndex = 0;
            _RequiredSensors = new string[8];
            _ImagesToLoad = new string[8];

            _LabelsToLoad = new ViewSubPictogram.LabelDetailsCollection();
            _LabelOwner = new ArrayList();

            for (int i = 0; i < this._RequiredSensors.Length; i++)
            {
                this._RequiredSensors[i] = null;
                this._ImagesToLoad[i] = null;
            }

            _RawEdgeTimes = new double[_MaxEdges];
            _RawEdgeData = new byte[_MaxEdges];
            _NumRawEdges = 0;
        }

        public override void LoadData(string strID, string[] strP)
        {
            // Keys compare without regard to case, values exactly; strP holds the comma-separated
            // fields after the key.
            if (String.Compare(strID, "GraphOrientation", true) == 0)
            {
                if (strP[0] == "Horizontal")
                {
                    _CurrentOrientation = ViewPictogram.Orientation.Horizontal;
                    // Before the view exists only the field is set, and InitialiseGraphArea
                    // applies it later.
                    if (_Pictogram != null)
                    {
                        _Pictogram.GraphOrientation = ViewPictogram.Orientation.Horizontal;
                    }
                }
                else if (strP[0] == "Vertical")
                {
                    _CurrentOrientation = ViewPictogram.Orientation.Vertical;
                    if (_Pictogram != null)
                    {
                        _Pictogram.GraphOrientation = ViewPictogram.Orientation.Vertical;
                    }
                }
            }
            else if (String.Compare(strID, "GraphType", true) == 0)
            {
                // Goes through the property so the view follows when it exists.
                if (strP[0] == "Pictogram")
                {
                    CurrentDisplayMode = ViewPictogram.DisplayMode.Pictogram;
                }
                else if (strP[0] == "Block")
                {
                    CurrentDisplayMode = ViewPictogram.DisplayMode.BlockGraph;
                }
                else if (strP[0] == "Bar")
                {
                    CurrentDisplayMode = ViewPictogram.DisplayMode.BarGraph;
                }


            }
            else if (String.Compare(strID, "Datamode", true) == 0)
            {
                // Set the Maximum Size
                int nMaxSize = Int32.Parse(strP[1], CultureInfo.InvariantCulture);

                if (strP[0] == "Timestamp")
                {
                    DS.NewData(DS.DataModeType.Timestamp, nMaxSize);
                }
            }
            else if (String.Compare(strID, "Override", true) == 0)
            {
                DS.Override_PassLoadString(strP);
            }

            // Allow different but identical channels in a graph
            else if (String.Compare(strID, "ChanSensorName", true) == 0)
            {
                // An INTCHANn token gives the interface channel, and channel numbers of eight or
                // more are ignored. The sensor name and picture file are kept for
                // SetupChannelsFromFile or SetupCountingFromFile.
                int nChannel = DS.GetINTCHAN(strP[0]);
                if (nChannel < this._RequiredSensors.Length)
                {
                    this._RequiredSensors[nChannel] = strP[1];
                    this._ImagesToLoad[nChannel] = strP[2];
                }
            }

            else if (String.Compare(strID, "GraphParam", true) == 0)
            {
                // GraphParam fields: owner pictogram index, then x, y, width and height in fields
                // 2 to 5 and escaped text in field 6; field 1 is not read here.
                ViewSubPictogram.LabelDetails ld =
                    new ViewSubPictogram.LabelDetails(CommaFileReader.StringConvertFromEscape(strP[6]),
                    new System.Drawing.Point(Int32.Parse(strP[2], CultureInfo.InvariantCulture), Int32.Parse(strP[3], CultureInfo.InvariantCulture)),
                    new System.Drawing.Size(Int32.Parse(strP[4], CultureInfo.InvariantCulture), Int32.Parse(strP[5], CultureInfo.InvariantCulture)));

                this._LabelsToLoad.Add(ld);
                this._LabelOwner.Add(Int32.Parse(strP[0], CultureInfo.InvariantCulture));
            }
            else if (String.Compare(strID, "Title", true) == 0)
            {
                // The view is set directly here, so it must already exist.
                this._Pictogram.GraphTitle = CommaFileReader.StringConvertFromEscape(strP[0]);
            }

            else if (String.Compare(strID, "StartTime", true) == 0)
            {
                // The time field is HHMMSS. The date field is DDMM followed by a four-digit year
                // when it is longer than six characters, or otherwise a two-digit year yy that
                // becomes 2000 + yy.
                int nHour = Int32.Parse(strP[0].Substring(0, 2), CultureInfo.InvariantCulture);
                int nMin = Int32.Parse(strP[0].Substring(2, 2), CultureInfo.InvariantCulture);
                int nSec = Int32.Parse(strP[0].Substring(4, 2), CultureInfo.InvariantCulture);
                int nDay = Int32.Parse(strP[1].Substring(0, 2), CultureInfo.InvariantCulture);
                int nMonth = Int32.Parse(strP[1].Substring(2, 2), CultureInfo.InvariantCulture);

                int nYear;
                if (strP[1].Length > 6)
                {
                    nYear = Int32.Parse(strP[1].Substring(4, 4), CultureInfo.InvariantCulture);
                }
                else
                {
                    nYear = Int32.Parse(strP[1].Substring(4, 2), CultureInfo.InvariantCulture) + 2000;
                }

                DS.dtStartTime = new DateTime(nYear, nMonth, nDay, nHour, nMin, nSec);
            }
            else if (String.Compare(strID, "HeaderMk2", true) == 0)
            {
                _Mk2HdrFound = true; /* flag that a Mk2 Header has been loaded */

                // HeaderMk2 fields: index, name, default name, units, min, max, default min,
                // default max, decimal places and sensor class as a number.
                InterfaceBase.SensorClass SensorClass = (InterfaceBase.SensorClass)Int32.Parse(strP[9], CultureInfo.InvariantCulture);

                DS.AppendChannelFull(strP[1], strP[2], strP[3], float.Parse(strP[4], CultureInfo.InvariantCulture), float.Parse(strP[5], CultureInfo.InvariantCulture), float.Parse(strP[6], CultureInfo.InvariantCulture), float.Parse(strP[7], CultureInfo.InvariantCulture), Int32.Parse(strP[8], CultureInfo.InvariantCulture), SensorClass);
            }
            else if (String.Compare(strID, "Header", true) == 0)
            {
                // Header lines carry no default name, so the name is passed for both; they add
                // nothing once any HeaderMk2 line was seen.
                if (!_Mk2HdrFound)
                /* only generate sensor names from this please
                 * if a full Mk2 header-line has not yet been seen
                 */
                {
                    InterfaceBase.SensorClass SensorClass = (InterfaceBase.SensorClass)Int32.Parse(strP[8], CultureInfo.InvariantCulture);
                    DS.AppendChannelFull(strP[1], strP[1], strP[2], float.Parse(strP[3], CultureInfo.InvariantCulture), float.Parse(strP[4], CultureInfo.InvariantCulture), float.Parse(strP[5], CultureInfo.InvariantCulture), float.Parse(strP[6], CultureInfo.InvariantCulture), Int32.Parse(strP[7], CultureInfo.InvariantCulture), SensorClass);
                }
            }
            else if (String.Compare(strID, "RD", true) == 0)
            {
                byte cData;
                double dTime;

                // RD lines append to the edge buffer in file order; PreOpen must have allocated
                // it.
                cData = byte.Parse(strP[0], NumberStyles.Number, CultureInfo.InvariantCulture);
                dTime = double.Parse(strP[1], CultureInfo.InvariantCulture);

                _RawEdgeData[_NumRawEdges] = cData;
                _RawEdgeTimes[_NumRawEdges] = dTime;
                _NumRawEdges++;
            }
            else if (String.Compare(strID, "AD", true) == 0)
            {
                // In Timestamp mode the first field is the timestamp in ticks and channel values
                // start one field later.
                int nOffset;
                if (DS.nDataMode == DS.DataModeType.Timestamp)
                {
                    nOffset = 1;
                }
                else
                {
                    nOffset = 0;
                }

                // Get TimeStamp

                // Used to allow for file manipulations
                if (DS.nDataMode == DS.DataModeType.Timestamp)
                {
                    DS.atsTimeStamps[_DataLoadIndex] = new System.TimeSpan(long.Parse(strP[0], NumberStyles.Number, CultureInfo.InvariantCulture));
                }

                for (int i = 0; i < DS.NumChannels; i++)
                {
                    float fNextValue;
                    ChannelInfo mycc = (ChannelInfo)DS.alChannelInfo[i];

                    // An empty field becomes NaN. nDataSize moves to one past the last row holding
                    // a number, so gaps inside a channel stay as NaN while trailing empty rows do
                    // not lengthen it: a channel with values only in rows 0 and 2 ends with
                    // nDataSize 3.
                    if (strP[i + nOffset] == "")
                    {
                        fNextValue = float.NaN;
                    }
                    else
                    {
                        fNextValue = float.Parse(strP[i + nOffset], CultureInfo.InvariantCulture);
                    }

                    mycc.fData[_DataLoadIndex] = fNextValue;

                    if (!float.IsNaN(fNextValue))
                    {
                        mycc.nDataSize = _DataLoadIndex + 1;
                    }

                    DS.alChannelInfo[i] = mycc;
                }

                // Get comment
                if (strP[DS.NumChannels + nOffset] != "")
                {
                    // The field after the last channel always exists in saved rows, since a comma
                    // follows every channel value.
                    DS.astrComments[_DataLoadIndex] = strP[DS.NumChannels + nOffset];
                }

                _DataLoadIndex++;
            }
        }

        /// <summary>
        /// Graph Area
        /// </summary>
        public override System.Drawing.Rectangle GetGraphArea()
        {
            // This mode reports an empty graph area.
            Rectangle rect = new Rectangle(0, 0, 0, 0);
            return (rect);
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Printer - Draw image to printer
        /// </summary>
        public override void DoPrinting(Graphics g, Rectangle rect, PrintPageEventArgs e, int nPageNumber)
        {
            // Prints a black frame round the page area, then lets the view draw itself inside it.
            g.DrawRectangle(Pens.Black, rect);
            _Pictogram.DoPrinting(g, rect);
        }

        /// <summary>
        /// Used as the abort callback for the thumbnails CreateImageList makes; false lets them
        /// finish.
        /// </summary>
        private bool AbortThumbnail()
        {
            // Returns false to continue drawing
            return false;
        }

        /// <summary>
        /// Menu SensorConfig. (and associated functions)
        /// </summary>
        private void menuSensorConfig_Click(object sender, System.EventArgs e)
        {
            // After the parent's sensor configuration dialog, sensor details are read again and
            // the step tables rebuilt from any new ranges.
            m_Parent.menuSensConf_Click(this, new EventArgs());
            this.InitialRead();
            this.RescaleConnectedSensors();
        }

        /// <summary>
        /// Menu PageSetup
        /// </summary>
        private void menuPageSetup_Click(object sender, System.EventArgs e)
        {
            m_Parent.PageSetupMode();
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Menu Print
        /// </summary>
        private void menuPrint_Click(object sender, System.EventArgs e)
        {
            m_Parent.PrintMode(false);
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Menu Print Preview
        /// </summary>
        private void menuPrintPreview_Click(object sender, System.EventArgs e)
        {
            m_Parent.PrintPreviewMode();
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Menu New
        /// </summary>
        private void MenuNew_Click(object sender, EventArgs e)
        {
            // Check for dirty file
            if (m_Parent.CheckDirtyAndSave() == false)
            {
                return;
            }

            // The title is cleared before the wizard, so a new setup starts untitled.
            _Pictogram.GraphTitle = "";
            DoWizard();
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Menu Save
        /// </summary>
        private void MenuSave_Click(object sender, EventArgs e)
        {
            // Saving is refused until at least one sample exists.
            if (_SamplesTaken == 0)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("PICT_DATA_ERROR"));
                return;
            }
            m_Parent.menuSave_Click(sender, e);
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Menu Save As
        /// </summary>
        private void MenuSaveAs_Click(object sender, EventArgs e)
        {
            if (_SamplesTaken == 0)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("PICT_DATA_ERROR"));
                return;
            }
            m_Parent.menuSaveAs_Click(sender, e);
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Menu Display Values
        /// </summary>
        private void menuDisplayValues_Click(object sender, EventArgs e)
        {
            // Toggles the shared value display, drops any highlighted pictogram and clears the
            // status text, then refreshes toolbar and menu checks.
            _DisplayRealValues = !_DisplayRealValues;
            _Pictogram.ClearAllHighlights();
            m_Parent.SetToolbarStatusText("");
            m_Parent.SetToolbarAndMenuState();
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Menu - Display Graph Options (DisplayOptionsPrimary)
        /// Also attached to toolbar button
        /// </summary>
        private void menuGraphOptions_Click(object sender, System.EventArgs e)
        {
            // The dialog opens on the background tab for the background menu and for the toolbar
            // button in counting mode; every other route opens the sensor tab.
            DialogDisplayOptionsPrimary.Tabs nTabToShow = DialogDisplayOptionsPrimary.Tabs.BackGroundTab;

            if (sender == m_amenuItems[(int)Menu.DBackGround])
            {
                nTabToShow = DialogDisplayOptionsPrimary.Tabs.BackGroundTab;
            }
            else if (sender == m_Parent.m_tsbGraphOptions && _CurrentMode == PictogramMode.IpCounting)
            {
                nTabToShow = DialogDisplayOptionsPrimary.Tabs.BackGroundTab;
            }
            else
            {
                // When sender = menu DisplayYAxis or button m_tsbGraphOptions in meters mode
                nTabToShow = DialogDisplayOptionsPrimary.Tabs.SensorTab;
            }

            // The dialog gets the view and the live sensor details, and SetupDisplayOptionsDialog
            // fills in defaults, overrides and user pictures before it shows.
            DialogDisplayOptionsPrimary dlgPictDispOptions = new DialogDisplayOptionsPrimary(_Pictogram, _SensorDetails, _CurrentMode, nTabToShow);
            SetupDisplayOptionsDialog(dlgPictDispOptions);

            if (dlgPictDispOptions.ShowDialog() == DialogResult.OK)
            {
                // Gather feedback from dialog
                DS.OverrideData[] NewOverrides = dlgPictDispOptions.OverrideData;
                // All overrides are cleared first and rebuilt from the dialog's values, so any
                // channel the dialog leaves unset loses its override.
                DS.Override_Clear();

                if (dlgPictDispOptions.SensorsChanged)
                {
                    // Modify Main mode pictographs for name changes
                    for (int i = 0; i < _StoredChannels.Length; i++)
                    {
                        // Channel not disabled and channel was connected
                        if (DS.anChannelMap[i] != -1 && _StoredChannels[i] != null)
                        {
                            // Set up channel name using override
                            int nChannelNo = DS.anChannelMap[i];
                            // A name override renames the list item and, while no sample exists,
                            // the pictogram found by interface channel; a null name puts the
                            // sensor's own name back on both.
                            if (NewOverrides[nChannelNo].strName != null)
                            {
                                // Set Overrides
                                DS.Override_SetString(nChannelNo, NewOverrides[nChannelNo].strName);

                                // Set PictogramChannel within Main Mode
                                _StoredChannels[i].ChannelListViewItem.Text = NewOverrides[nChannelNo].strName;

                                // If no samples then amend pictogram text
                                if (_Pictogram.SampleNumber == 0)
                                {
                                    ViewSubPictogram vsp = _Pictogram.GetPictogramByName(i);
                                    if (vsp != null)
                                    {
                                        // Set ViewSubPictogram within Main Mode
                                        vsp.Title = NewOverrides[nChannelNo].strName;
                                    }
                                }
                            }
                            else
                            {
                                // Set PictogramChannel within Main Mode to its original name
                                _StoredChannels[i].ChannelListViewItem.Text = _SensorDetails[i].strName;

                                // If no sample data then amend pictogram text
                                if (_Pictogram.SampleNumber == 0)
                                {
                                    ViewSubPictogram vsp = _Pictogram.GetPictogramByName(i);
                                    if (vsp != null)
                                    {
                                        // Set ViewSubPictogram within Main Mode
                                        vsp.Title = _SensorDetails[i].strName;
                                    }
                                }
                            }

                            // NaN in the dialog's minimum or maximum means no override for that
                            // bound.
                            if (!float.IsNaN(NewOverrides[nChannelNo].fMin))
                            {
                                DS.Override_SetMin(nChannelNo, NewOverrides[nChannelNo].fMin);
                            }
                            if (!float.IsNaN(NewOverrides[nChannelNo].fMax))
                            {
                                DS.Override_SetMax(nChannelNo, NewOverrides[nChannelNo].fMax);
                            }

                            // Set PictogramChannel within Main Mode to user image
                            if (dlgPictDispOptions.NewImageIndex[i] != -1)
                            {
                                // Set PictogramChannel Picture Filename
                                _StoredChannels[i].ImageFileName = _UserFileList[dlgPictDispOptions.NewImageIndex[i]];

                                // Set PictogramChannel unscaled image
                                _StoredChannels[i].UnscaledImage = PictogramObjects.GetSensorImage(_StoredChannels[i].ImageFileName);
                            }
                        }
                    }

                    // Pictures the user chose (a NewImageIndex other than -1 picks a file from
                    // _UserFileList) are pushed to the pictograms, then step tables are rebuilt
                    // from the new ranges.
                    UpdatePictogramImages();
                    RescaleConnectedSensors();

                    // Live pictograms are rebuilt from the current readings, while stored
                    // snapshots are re-sorted the last way chosen, which redraws them on the new
                    // scales.
                    if (_SamplesTaken == 0)
                    {
                        RescaleLiveData();
                    }
                    else
                    {
                        RescaleSnapShotData();
                    }
                }

                // The value and decimal flags apply even when no sensor setting changed.
                Mode_Pictogram._DisplayRealValues = dlgPictDispOptions.DisplayRealValues;
                Mode_Pictogram._DisplayDecimals = dlgPictDispOptions.DisplayDecimals;

                _Pictogram.ClearAllHighlights();
                m_Parent.SetToolbarStatusText("");
                m_Parent.SetToolbarAndMenuState();
            }

            // The view is redrawn on OK and on Cancel alike.
            _Pictogram.RedrawAll();
        }
        // ---------------------------------------------------------------------------

        private void SetupDisplayOptionsDialog(DialogDisplayOptionsPrimary dlg)
        {
            // Currently stored defaults
            float[] fDefaultMin = new float[DS.NumChannels];
            // Arrays are indexed by DS channel and sized by DS.NumChannels; each mapped interface
            // channel fills its DS slot and adds its list picture, in interface order, to a 24 by
            // 24 image list.
            float[] fDefaultMax = new float[DS.NumChannels];
            int[] nDPs = new int[DS.NumChannels];
            ImageList ilImages = new ImageList();
            ilImages.ImageSize = new Size(24, 24);
            ilImages.ColorDepth = ColorDepth.Depth32Bit;

            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    int nChannelNo = DS.anChannelMap[i];
                    ChannelInfo myci = (ChannelInfo)DS.alChannelInfo[nChannelNo];

                    fDefaultMin[nChannelNo] = myci.fDefaultMin;
                    fDefaultMax[nChannelNo] = myci.fDefaultMax;
                    nDPs[nChannelNo] = myci.nDps;
                    // Every mapped channel needs a stored channel here, because its ListViewImage
                    // is read without a check.
                    ilImages.Images.Add(_StoredChannels[i].ListViewImage);
                }
            }

            dlg.SetDefaults(fDefaultMin, fDefaultMax, nDPs, ilImages);

            // Transfer existing Overrides
            DS.OverrideData[] existingov = new DS.OverrideData[DS.NumChannels];
            // The dialog starts from the current overrides and the current value and decimal
            // flags.
            DS.Override_GetOverrideArray(ref existingov);
            dlg.OverrideData = existingov;

            // Tell dlg real values and decimals
            dlg.DisplayRealValues = _DisplayRealValues;
            dlg.DisplayDecimals = _DisplayDecimals;

            // Work out which icons to display
            if (PictogramObjects.GetFileListing(out _UserFileList) == false)
            {
                return;
            }

            ImageList ilUserIcons;
            if (this.CreateImageList(_UserFileList, out ilUserIcons) == false)
            {
                return;
            }

            dlg.UserImages = ilUserIcons;
        }

        private bool GetDirListing(string IconDirectory, out string[] Files)
        {
            // Collects files in IconDirectory matching each of PictogramObjects.FileFilters in
            // turn, so a file matching two filters appears twice. A missing directory gives false
            // and a null list.
            Files = null;

            if (!Directory.Exists(IconDirectory))
            {
                return false;
            }

            ArrayList Temp = new ArrayList();
            foreach (string FilterString in PictogramObjects.FileFilters)
            {
                Temp.AddRange(Directory.GetFiles(IconDirectory, FilterString));
            }

            // Convert back to an array
            Files = Temp.ToArray(typeof(string)) as string[];

            return true;
        }

        /// <summary>
        /// Create the image list for the Listbox dialogs
        /// </summary>
        private bool CreateImageList(string[] ImageFiles, out ImageList ImageIcons)
        {
            // Loads every file and adds a square thumbnail of PictogramObjects.IconSize; image
            // order follows ImageFiles, so the dialog's indexes line up with _UserFileList. A file
            // that cannot be loaded throws from Image.FromFile; otherwise the result is true.
            ImageIcons = new ImageList();
            ImageIcons.ColorDepth = ColorDepth.Depth32Bit;
            int nSize = PictogramObjects.IconSize;
            ImageIcons.ImageSize = new Size(nSize, nSize);

            Image.GetThumbnailImageAbort dummy = new Image.GetThumbnailImageAbort(AbortThumbnail);
            Image picture;
            Image thumbnail;
            foreach (string FilterString in ImageFiles)
            {
                picture = Image.FromFile(FilterString);

                thumbnail = picture.GetThumbnailImage(nSize, nSize, dummy, IntPtr.Zero);
                ImageIcons.Images.Add(thumbnail);
            }

            return true;
        }
        // ---------------------------------------------------------------------------

        // **********
        // DISPLAY
        // **********

        /// <summary>
        /// Display - Select Graph Mode For Meters/Multichannel
        /// </summary>
        private void menuPictogram_Click(System.Windows.Forms.ToolStripButton ButtonPressed)
        {
            // Order: toolbar checks, field, view, counting layout, redraw, then a broadcast, so
            // clients hear the change only once it is drawn here. A null button leaves all three
            // mode buttons unchecked.
            SetGraphModeButtonState(ButtonPressed);
            _CurrentDisplay = ViewPictogram.DisplayMode.Pictogram;

            if (_Pictogram != null)
            {
                _Pictogram.GraphDisplayMode = ViewPictogram.DisplayMode.Pictogram;
            }

            // Counting layouts differ between pictogram or block and bar graph, so they are
            // rebuilt on every switch.
            if (_CurrentMode == PictogramMode.IpCounting)
            {
                SetupCountingLayout(_CurrentDisplay);
            }

            // _Pictogram must exist here even though it was checked above.
            _Pictogram.RedrawAll();

            // Sharing clients follow the new display through the message for the current sub-mode.
            if (_CurrentMode == PictogramMode.Meters)
            {
                this.SSPictogramChangeDisplayMode_Meters(SSServer.ToClients.All);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                this.SSPictogramChangeDisplayMode_IpCounting();
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Display - Select Block Graph Mode For Meters/Multichannel
        /// </summary>
        private void menuBlockGraph_Click(System.Windows.Forms.ToolStripButton ButtonPressed)
        {
            // Same sequence as menuPictogram_Click, for block graphs.
            SetGraphModeButtonState(ButtonPressed);
            _CurrentDisplay = ViewPictogram.DisplayMode.BlockGraph;

            if (_Pictogram != null)
            {
                _Pictogram.GraphDisplayMode = ViewPictogram.DisplayMode.BlockGraph;
            }

            if (_CurrentMode == PictogramMode.IpCounting)
            {
                SetupCountingLayout(_CurrentDisplay);
            }

            _Pictogram.RedrawAll();

            if (_CurrentMode == PictogramMode.Meters)
            {
                this.SSPictogramChangeDisplayMode_Meters(SSServer.ToClients.All);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                this.SSPictogramChangeDisplayMode_IpCounting();
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Display - Select Bar Graph Mode For Meters/Multichannel
        /// </summary>
        private void menuBarGraph_Click(System.Windows.Forms.ToolStripButton ButtonPressed)
        {
            // Same sequence again, for bar graphs.
            SetGraphModeButtonState(ButtonPressed);
            _CurrentDisplay = ViewPictogram.DisplayMode.BarGraph;

            if (_Pictogram != null)
            {
                _Pictogram.GraphDisplayMode = ViewPictogram.DisplayMode.BarGraph;
            }

            if (_CurrentMode == PictogramMode.IpCounting)
            {
                SetupCountingLayout(_CurrentDisplay);
            }

            _Pictogram.RedrawAll();
            if (_CurrentMode == PictogramMode.Meters)
            {
                this.SSPictogramChangeDisplayMode_Meters(SSServer.ToClients.All);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                this.SSPictogramChangeDisplayMode_IpCounting();
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Display - Select Horizontal Orientation For Meters/Multichannel
        /// </summary>
        private void menuHorizontal_Click(System.Windows.Forms.ToolStripButton ButtonPressed)
        {
            // Sets the view and the field and informs clients; no redraw is requested here.
            SetOrientationButtonState(ButtonPressed);
            if (_Pictogram != null)
            {
                _Pictogram.GraphOrientation = ViewPictogram.Orientation.Horizontal;
            }

            _CurrentOrientation = ViewPictogram.Orientation.Horizontal;
            if (_CurrentMode == PictogramMode.Meters)
            {
                this.SSPictogramChangeDisplayMode_Meters(SSServer.ToClients.All);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                this.SSPictogramChangeDisplayMode_IpCounting();
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Display - Select Vertical Orientation For Meters/Multichannel
        /// </summary>
        private void menuVertical_Click(System.Windows.Forms.ToolStripButton ButtonPressed)
        {
            // Vertical counterpart of menuHorizontal_Click.
            SetOrientationButtonState(ButtonPressed);
            if (_Pictogram != null)
            {
                _Pictogram.GraphOrientation = ViewPictogram.Orientation.Vertical;
            }

            _CurrentOrientation = ViewPictogram.Orientation.Vertical;
            if (_CurrentMode == PictogramMode.Meters)
            {
                this.SSPictogramChangeDisplayMode_Meters(SSServer.ToClients.All);
            }
            else if (_CurrentMode == PictogramMode.IpCounting)
            {
                this.SSPictogramChangeDisplayMode_IpCounting();
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Tools - Sort Data For Retrieved/Snapshots
        /// </summary>
        private void menuSortData_Click(object sender, System.EventArgs e)
        {
            // The dialog opens with the previous choice; Cancel leaves the display as it is.
            DialogSortData SortDialog = new DialogSortData(_LastSortCritria, _LastSortOrder);
            if (SortDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // Only backup the data once
            if (_OriginalSnapShots == null)
            {
                // The first sort copies pictograms and labels so every later sort rebuilds from
                // the original order. _SamplesTaken is recomputed from the copy: 12 pictograms
                // over 3 channels give 4 samples, so _SelectedChannels must not be zero.
                _OriginalSnapShots = _Pictogram.CopyOfPictograms;
                _SamplesTaken = _OriginalSnapShots.Length / _SelectedChannels;
                _AllLabelDetails = _Pictogram.CopyAllLabelDetails();
            }

            // Sorting by sample number keeps the stored sensor order; sorting by sensor data
            // records both the criterion and the order.
            if (SortDialog.SortingCriteria == DialogSortData.SortCriteria.SampleNumber)
            {
                _LastSortCritria = DialogSortData.SortCriteria.SampleNumber;
                SortDataBySampleNumber();
            }
            else if (SortDialog.SortingCriteria == DialogSortData.SortCriteria.SensorData)
            {
                _LastSortCritria = DialogSortData.SortCriteria.SensorData;
                _LastSortOrder = SortDialog.SortingOrder;
                SortDataBySensor(SortDialog.SortingOrder);
            }


            // used to make filter a little faster
            this._Pictogram.DisableAddText(true);
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Tools - Take Snapshot Samples For Meters Only
        /// </summary>
        private void menuSnapShot_Click(object sender, EventArgs e)
        {
            // Snapshots need a running display and stop at MAX_SNAPSHOTS.
            if (DS.bRunning == false)
            {
                return;
            }

            if (_SamplesTaken >= MAX_SNAPSHOTS)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("PICT_DATA_MAX"));
                return;
            }

            if (this._CurrentMode == PictogramMode.Meters)
            {
                // The first snapshot from live meters stops the meter timer, turns the live
                // pictograms into the first sample set and starts DS channels, records the values,
                // adds a new live set, then closes the interface and restarts under the snapshot
                // timer.
                this._SampleTimer.Stop();
                this.SwitchFromMetersToSnapShot();
                this.TakeSnapShot();
                this.AddSnapShot(sender, e);

                this.m_Parent.m_if.Close();

                this.CurrentPictogramMode = PictogramMode.Snapshot;
                this.StartSnapshot();

            }
            else
            {
                // Later snapshots record the values, add a new live set and tick once so the new
                // set shows readings at once.
                this.TakeSnapShot();
                this.AddSnapShot(sender, e);

                // Recall for new
                SnapshotTimer_Tick(this, new EventArgs());
            }

            // At the limit the live set is removed, leaving only stored samples.
            if (_SamplesTaken >= MAX_SNAPSHOTS)
            {
                RemoveLiveData();
            }
        }

        // ---------------------------------------------------------------------------
        // Labels

        public void AddLabel()
        {
            // Value display is switched off first through its own toggle.
            if (_DisplayRealValues == true)
            {
                menuDisplayValues_Click(this, EventArgs.Empty);
            }

            DialogComment labelEntry = new DialogComment(MT.LU("TEXT_S4"));
            labelEntry.Comment = "";
            if (labelEntry.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            _LabelText = labelEntry.Comment;
            // The label is measured against the main window size to give the area of the ghost
            // outline.
            ViewSubPictogram.LabelDetails ld = new ViewSubPictogram.LabelDetails(_LabelText, new Point(0, 0), m_Parent.Size);
            this._LabelSize = ld.Area;

            // Every pictogram gets the four placement handlers; the first left click on any of
            // them places the label and detaches them all.
            foreach (ViewSubPictogram ps in _Pictogram.Pictograms)
            {
                ps.MouseDown += new MouseEventHandler(ViewSubPictogram_MouseDown);
                ps.MouseMove += new MouseEventHandler(ViewSubPictogram_MouseMove);
                ps.MouseEnter += new EventHandler(ViewSubPictogram_MouseEnter);
                ps.MouseLeave += new EventHandler(ViewSubPictogram_MouseLeave);
            }

            m_Parent.SetStatusText(MT.LU("TEXT_S1"));
        }

        public void ModifyLabel(ViewSubPictogram Parent, ViewSubPictogram.LabelDetails LabelToModify)
        {
            if (_DisplayRealValues == true)
            {
                menuDisplayValues_Click(this, EventArgs.Empty);
            }

            DialogComment labelEntry = new DialogComment(MT.LU("TEXT_S4"));
            labelEntry.Comment = LabelToModify.Text;
            if (labelEntry.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            _LabelText = labelEntry.Comment;
            // The edited label keeps its old location and is sized against its own pictogram.
            ViewSubPictogram.LabelDetails ld = new ViewSubPictogram.LabelDetails(_LabelText, new Point(LabelToModify.Location.X, LabelToModify.Location.Y), Parent.Size);

            // The old label is removed and the edited one added in its place.
            Parent.RemoveLabel(this, new EventArgs());
            Parent.AddLabel(ld);

            m_Parent.SetStatusText(MT.LU("TEXT_S1"));
        }

        public void MoveLabel(ViewSubPictogram Parent, ViewSubPictogram.LabelDetails LabelToMove)
        {
            if (_DisplayRealValues == true)
            {
                menuDisplayValues_Click(this, EventArgs.Empty);
            }

            // Reuses the label's text and lets the next left click place it wherever the user
            // clicks.
            _LabelText = LabelToMove.Text;
            ViewSubPictogram.LabelDetails ld = new ViewSubPictogram.LabelDetails(_LabelText, new Point(0, 0), m_Parent.Size);
            this._LabelSize = ld.Area;

            foreach (ViewSubPictogram ps in _Pictogram.Pictograms)
            {
                ps.MouseDown += new MouseEventHandler(ViewSubPictogram_MouseDown);
                ps.MouseMove += new MouseEventHandler(ViewSubPictogram_MouseMove);
                ps.MouseEnter += new EventHandler(ViewSubPictogram_MouseEnter);
                ps.MouseLeave += new EventHandler(ViewSubPictogram_MouseLeave);
            }
        }

        // ---------------------------------------------------------------------------
        // Only works for Meters and retrieved data (not snapshots)

        public void ViewSubPictogram_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left click places the label.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            ViewSubPictogram vsp = sender as ViewSubPictogram;

            // The label goes at the click position inside the pictogram that was clicked.
            ViewSubPictogram.LabelDetails ld = new ViewSubPictogram.LabelDetails(this._LabelText,
                                                                     new Point(e.X, e.Y),
                                                                     vsp.Size);

            vsp.AddLabel(ld);

            // Remove all event handlers
            foreach (ViewSubPictogram ps in _Pictogram.Pictograms)
            {
                ps.MouseDown -= new MouseEventHandler(ViewSubPictogram_MouseDown);
                ps.MouseMove -= new MouseEventHandler(ViewSubPictogram_MouseMove);
                ps.MouseEnter -= new EventHandler(ViewSubPictogram_MouseEnter);
                ps.MouseLeave -= new EventHandler(ViewSubPictogram_MouseLeave);
            }

            // The ghost outline and highlights go, and the status prompt is cleared.
            vsp.ClearGhostLabel();
            _Pictogram.ClearAllHighlights();
            m_Parent.SetStatusText("");
        }

        public void ViewSubPictogram_MouseMove(object sender, MouseEventArgs e)
        {
            ViewSubPictogram vsp = sender as ViewSubPictogram;
            // The ghost outline follows the mouse at the measured label size.
            vsp.DrawGhostLabel(new Point(e.X, e.Y), this._LabelSize);
        }

        public void ViewSubPictogram_MouseEnter(object sender, EventArgs e)
        {
            ViewSubPictogram vsp = sender as ViewSubPictogram;
            // Highlights the pictogram under the mouse while a label is being placed.
            vsp.PictogramSelected = true;
        }

        public void ViewSubPictogram_MouseLeave(object sender, EventArgs e)
        {
            ViewSubPictogram vsp = sender as ViewSubPictogram;
            vsp.ClearGhostLabel();
            vsp.PictogramSelected = false;
        }

        /// <summary>
        /// From each sensor, create a ViewSubPictogram to display
        /// </summary>
        private void SwitchFromMetersToSnapShot()
        {
            // Turns the live meter pictograms into the first sample set and creates DS channels
            // for the snapshots; nothing happens when there are no pictograms.
            Control.ControlCollection ctrls = this._Pictogram.Pictograms;

            if (ctrls.Count == 0)
            {
                return;
            }

            foreach (object ctrl in ctrls)
            {
                ViewSubPictogram vs = (ViewSubPictogram)ctrl;
                // Dividers and titles are hidden on the existing pictograms.
                vs.ShowTopDivider = false;
                vs.ShowBottomDivider = false;
                vs.Title = "";
                vs.TitleOn = false;
            }

            ViewSubPictogram vsp = (ViewSubPictogram)ctrls[0];

            // New Meter Setup
            DS.nProgMode = DS.ProgramModeType.Pictogram;
            // DS is started afresh in Timestamp mode with _SetupNoOfSamples.
            DS.NewData(DS.DataModeType.Timestamp, _SetupNoOfSamples);

            InterfaceBase.Capabilities cap = this.m_Parent.m_if.GetCapabilities();
            DS.nNumberInterfaceSensorsPossible = cap.nNumChannels;
            // Selected channels are appended in interface order and mapped to the next DS index,
            // all others to -1, so selected channels 0, 2 and 5 map to 0, 1 and 2. Overrides are
            // applied by that DS index before the channel is appended, keeping renamed names and
            // ranges.
            for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
            {
                if (this._SensorIsSelected[i])
                {
                    DS.anChannelMap[i] = DS.NumChannels;

                    string chName = this._SensorDetails[i].strName;
                    float min = this._SensorDetails[i].fRangeXMin;
                    float max = this._SensorDetails[i].fRangeXMax;
                    DS.Override_Override(DS.NumChannels, ref chName, ref min, ref max);

                    DS.AppendChannelFull(chName, this._SensorDetails[i].strName,
                        this._SensorDetails[i].strUnits,
                        min, max,
                        this._SensorDetails[i].fRangeXMin, this._SensorDetails[i].fRangeXMax,
                        this._SensorDetails[i].nDps, this._SensorDetails[i].nSensorClass);
                }
                else
                {
                    DS.anChannelMap[i] = -1;
                }
            }
        }

        private void m_tsbCountSums_Click(object sender, EventArgs e)
        {
            // Cycles 0, 1, 2, 3, 4 and back to 0, then shows the chosen statistic.
            if (_CountStatIndex + 1 > _CountStatIndexMax)
            {
                _CountStatIndex = 0;
            }
            else
            {
                _CountStatIndex++;
            }

            DisplayCountStats();
        }

        // ***************************************************************************
        // Public virtual methods: - Methods are called from the main form
        // ***************************************************************************
        // ---------------------------------------------------------------------------

        public override void MakeThisMenu()
        {
            // ************
            // ***FILE*****
            // ************
            AddMenuItem(Menu.TFile, MT.LU("MNU_F_POP"), null, Menu.NullItem, LevelOptions.Index.Always);

            // Items go into m_amenuItems by Menu index; the File, Edit, Display, Settings, Tools
            // and Help tops are then added to a new MenuStrip in that order.
            AddMenuItem(Menu.FHome, MT.LU("MNU_F_H"), new EventHandler(m_Parent.menuHome_Click), Menu.TFile, LevelOptions.Index.Always);
            AddMenuItem(Menu.FNew, MT.LU("MNU_F_N"), new EventHandler(this.MenuNew_Click), Menu.TFile, LevelOptions.Index.Always);
            AddMenuItem(Menu.FOpen, MT.LU("MNU_F_O"), new EventHandler(m_Parent.menuOpen_Click), Menu.TFile, LevelOptions.Index.Open);
            AddMenuItem(Menu.FSave, MT.LU("MNU_F_S"), new EventHandler(this.MenuSave_Click), Menu.TFile, LevelOptions.Index.Save);
            AddMenuItem(Menu.FSaveAs, MT.LU("MNU_F_SA"), new EventHandler(this.MenuSaveAs_Click), Menu.TFile, LevelOptions.Index.SaveAs);
            AddMenuItem(Menu.Separator, null, null, Menu.TFile, LevelOptions.Index.Always);
            // The print entry has no handler of its own; its three children do the work.
            AddMenuItem(Menu.FPrint, MT.LU("MNU_F_P"), null, Menu.TFile, LevelOptions.Index.Print);
            AddMenuItem(Menu.FPPageSetup, MT.LU("MNU_F_P_PS"), new EventHandler(this.menuPageSetup_Click), Menu.FPrint, LevelOptions.Index.Print);
            AddMenuItem(Menu.FPPrintGraph, MT.LU("MNU_F_P_P"), new EventHandler(this.menuPrint_Click), Menu.FPrint, LevelOptions.Index.Print);
            AddMenuItem(Menu.FPPreviewGraph, MT.LU("MNU_F_P_PP"), new EventHandler(this.menuPrintPreview_Click), Menu.FPrint, LevelOptions.Index.Print);
            AddMenuItem(Menu.Separator, null, null, Menu.TFile, LevelOptions.Index.Always);
            AddMenuItem(Menu.FInterface, MT.LU("MNU_F_I"), new EventHandler(m_Parent.menuSelInt_Click), Menu.TFile, LevelOptions.Index.Interface);
            AddMenuItem(Menu.Separator, null, null, Menu.TFile, LevelOptions.Index.Always);
            AddMenuItem(Menu.FExit, MT.LU("MNU_F_EX"), new EventHandler(m_Parent.menuExit_Click), Menu.TFile, LevelOptions.Index.Always);

            // ************
            // ***EDIT*****
            // ************
            AddMenuItem(Menu.TEdit, MT.LU("MNU_E_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
            AddMenuItem(Menu.ECCopyWindow, MT.LU("MNU_E_CW"), new EventHandler(m_Parent.menuCopyWindow_Click), Menu.TEdit, LevelOptions.Index.CopyWindow);


            // ************
            // ***GRAPH****
            // ************
            AddMenuItem(Menu.TDisplay, MT.LU("MNU_D_POP"), null, Menu.NullItem, LevelOptions.Index.Always);

            AddMenuItem(Menu.DBackGround, MT.LU("MNU_D_BKND"), new EventHandler(this.menuGraphOptions_Click), Menu.TDisplay, LevelOptions.Index.Always);

            // Y-axis options and value display exist only when the parent's mode is Meters or
            // Snapshot at the time the menu is built.
            if (m_Parent._PictogramMode == PictogramMode.Meters ||
                m_Parent._PictogramMode == PictogramMode.Snapshot)
            {
                AddMenuItem(Menu.DYAxisOptions, MT.LU("MNU_D_YO"), new EventHandler(this.menuGraphOptions_Click), Menu.TDisplay, LevelOptions.Index.YAxisOptions);

                AddMenuItem(Menu.AValues, MT.LU("MNU_A_V"), new EventHandler(this.menuDisplayValues_Click), Menu.TDisplay, LevelOptions.Index.Values);
            }

            // ************
            // ***Settings****
            // ************
            AddMenuItem(Menu.TSettings, MT.LU("MNU_S_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
            AddMenuItem(Menu.SSensorConfig, MT.LU("MNU_S_SC"), new EventHandler(this.menuSensorConfig_Click), Menu.TSettings, LevelOptions.Index.SensorConfig);
            if (LanguageObjects.ShowLanguageMenu)
            {
                AddMenuItem(Menu.Separator, null, null, Menu.TSettings, LevelOptions.Index.Always);
                AddMenuItem(Menu.SSetLanguage, MT.LU("MNU_S_SETLAN"), new EventHandler(m_Parent.menuSetLanguage_Click), Menu.TSettings, LevelOptions.Index.Always);
            }

            // ************
            // ***TOOLS****
            // ************
            AddMenuItem(Menu.TTools, MT.LU("MNU_T_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
            AddMenuItem(Menu.TNotes, MT.LU("MNU_T_N"), new EventHandler(m_Parent.menuComment_Click), Menu.TTools, LevelOptions.Index.Notes);

            // ************
            // ***HELP *****
            // ************
            // Make Help Menu
            BaseMakeHelpMenu();

            // ************
            // ***MAIN*****
            // ************
            m_msMain = new MenuStrip();

            m_msMain.Items.Add(m_amenuItems[(int)Menu.TFile]);
            m_msMain.Items.Add(m_amenuItems[(int)Menu.TEdit]);
            m_msMain.Items.Add(m_amenuItems[(int)Menu.TDisplay]);
            m_msMain.Items.Add(m_amenuItems[(int)Menu.TSettings]);
            m_msMain.Items.Add(m_amenuItems[(int)Menu.TTools]);
            m_msMain.Items.Add(m_amenuItems[(int)Menu.THelp]);

            // Add Level Menu Items
            BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Setup menu grey states for use in each mode individually
        /// </summary>
        public override void SetMenuGreyStates()
        {
            // File
            if (m_amenuItems[(int)Menu.FOpen] != null) m_amenuItems[(int)Menu.FOpen].Enabled = !DS.bRunning;
            // Every item is checked for null because some, such as the value item, are created
            // only in some modes. Each item handled here is enabled only while stopped.
            if (m_amenuItems[(int)Menu.FSave] != null) m_amenuItems[(int)Menu.FSave].Enabled = !DS.bRunning;
            if (m_amenuItems[(int)Menu.FSaveAs] != null) m_amenuItems[(int)Menu.FSaveAs].Enabled = !DS.bRunning;
            if (m_amenuItems[(int)Menu.FPPageSetup] != null) m_amenuItems[(int)Menu.FPPageSetup].Enabled = !DS.bRunning;
            if (m_amenuItems[(int)Menu.FPPrintGraph] != null) m_amenuItems[(int)Menu.FPPrintGraph].Enabled = !DS.bRunning;
            if (m_amenuItems[(int)Menu.FPPreviewGraph] != null) m_amenuItems[(int)Menu.FPPreviewGraph].Enabled = !DS.bRunning;
            if (m_amenuItems[(int)Menu.FInterface] != null) m_amenuItems[(int)Menu.FInterface].Enabled = !DS.bRunning;

            // Display
            if (m_amenuItems[(int)Menu.DBackGround] != null) m_amenuItems[(int)Menu.DBackGround].Enabled = !DS.bRunning;

            // Settings
            if (m_amenuItems[(int)Menu.SSensorConfig] != null) m_amenuItems[(int)Menu.SSensorConfig].Enabled = !DS.bRunning;

            // Values
            if (m_amenuItems[(int)Menu.AValues] != null)
            {
                m_amenuItems[(int)Menu.AValues].Checked = Mode_Pictogram._DisplayRealValues;
                m_amenuItems[(int)Menu.AValues].Enabled = !DS.bRunning;
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// GetToolBarStates - Gets the Visible/Enabled/Checked states and puts them in the provided arrays
        /// </summary>
        /// <param name="ts"> Tool Strip to get toolbar states for </param>
        /// <param name="abVisible"> Visible States to fill </param>
        /// <param name="abEnabled"> Enabled States to fill </param>
        /// <param name="abChecked"> Checked States to fill </param>
        public override void GetToolBarState(System.Windows.Forms.ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
        {
            // Three passes over ts.Items fill the visible, enabled and checked states by position,
            // so each array must hold at least as many entries as the strip. Every item is cast to
            // ToolStripButton, so the strip may hold only buttons.
            int nIndex = 0;
            bool bState;

            foreach (System.Windows.Forms.ToolStripButton tsb in ts.Items)
            {
                bState = false;
                // Visibility: start and stop follow the run state, the common buttons always show,
                // sort, store and values show in Meters and Snapshot, count sums only in
                // IpCounting, and anything else is hidden.
                if (tsb == m_Parent.m_tsbStart)
                {
                    // Start
                    bState = (!DS.bRunning);
                }
                else if (tsb == m_Parent.m_tsbStop)
                {
                    // Stop
                    bState = (DS.bRunning);
                }
                else if (tsb == m_Parent.m_tsbHome ||             // Home
                        tsb == m_Parent.m_tsbNew ||             // New
                        tsb == m_Parent.m_tsbGraphOptions ||    // Background Options
                        tsb == m_Parent.m_tsbPictogram ||       // Pictogram Display Mode
                        tsb == m_Parent.m_tsbBlockGraph ||      // Block Display Mode
                        tsb == m_Parent.m_tsbBarGraph ||        // Bar Display Mode
                        tsb == m_Parent.m_tsbHorizontal ||      // Horizontal Orientation
                        tsb == m_Parent.m_tsbVertical)          // Vertical Orientaiton
                {
                    bState = true;
                }
                else
                {
                    if (CurrentPictogramMode == PictogramMode.Meters || CurrentPictogramMode == PictogramMode.Snapshot)
                    {
                        if (tsb == m_Parent.m_tsbSort ||         // Sort
                            tsb == m_Parent.m_tsbStore ||       // Store
                            tsb == m_Parent.m_tsbValues)       // Real Value
                        {
                            bState = true;
                        }
                    }
                    if (CurrentPictogramMode == PictogramMode.IpCounting)
                    {
                        if (tsb == m_Parent.m_tsbCountSums)       // Sums
                        {
                            bState = true;
                        }
                    }

                }
                abVisible[nIndex] = bState;
                nIndex++;
            }

            nIndex = 0;
            foreach (System.Windows.Forms.ToolStripButton tsb in ts.Items)
            {
                // Enabled by default; home, transfer, new, options and values only when stopped;
                // sort only when stopped with samples taken; store only while running.
                bState = true;
                if (tsb == m_Parent.m_tsbHome ||             // Home
                        tsb == m_Parent.m_tsbTransferToGraph ||
                        tsb == m_Parent.m_tsbNew ||             // New
                        tsb == m_Parent.m_tsbGraphOptions ||    // Background Options
                        tsb == m_Parent.m_tsbValues)            // Real Value
                {
                    bState = !DS.bRunning;
                }
                if (tsb == m_Parent.m_tsbSort)       // Sort
                {
                    bState = !DS.bRunning;
                    if (_SamplesTaken == 0)  // No samples to show
                    {
                        bState = false;
                    }
                }
                if (tsb == m_Parent.m_tsbStore)       // SnapShot
                {
                    bState = DS.bRunning;
                }

                abEnabled[nIndex] = bState;
                nIndex++;
            }

            nIndex = 0;
            foreach (System.Windows.Forms.ToolStripButton tsb in ts.Items)
            {
                // Checked marks the current display type, orientation and the value toggle.
                bState = false;
                if (tsb == m_Parent.m_tsbPictogram && this.CurrentDisplayMode == ViewPictogram.DisplayMode.Pictogram)
                {
                    bState = true;
                }
                else if (tsb == m_Parent.m_tsbBlockGraph && this.CurrentDisplayMode == ViewPictogram.DisplayMode.BlockGraph)
                {
                    bState = true;
                }
                else if (tsb == m_Parent.m_tsbBarGraph && this.CurrentDisplayMode == ViewPictogram.DisplayMode.BarGraph)
                {
                    bState = true;
                }
                else if (tsb == m_Parent.m_tsbHorizontal && this.CurrentOrientation == ViewPictogram.Orientation.Horizontal)
                {
                    bState = true;
                }
                else if (tsb == m_Parent.m_tsbVertical && this.CurrentOrientation == ViewPictogram.Orientation.Vertical)
                {
                    bState = true;
                }
                else if (tsb == m_Parent.m_tsbValues && _DisplayRealValues)
                {
                    bState = true;
                }
                abChecked[nIndex] = bState;
                nIndex++;
            }

        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Handle tool bar events.
        /// </summary>
        public override void HandleToolbar(object sender, System.EventArgs e)
        {
            // START
            if (sender == m_Parent.m_tsbStart)
            {
                // Maps each toolbar button to the handler its menu item uses; display buttons pass
                // themselves so they become the checked one.
                Start();
            }
            // STOP
            else if (sender == m_Parent.m_tsbStop)
            {
                Stop();
            }
            // NEW
            else if (sender == m_Parent.m_tsbNew)
            {
                MenuNew_Click(this, new EventArgs());
            }
            // VALUES
            else if (sender == m_Parent.m_tsbValues)
            {
                menuDisplayValues_Click(sender, e);
            }
            // GRAPH OPTIONS
            else if (sender == m_Parent.m_tsbGraphOptions)
            {
                menuGraphOptions_Click(sender, e);
            }
            // PICTOGRAPH MODE BUTTON
            else if (sender == m_Parent.m_tsbPictogram)
            {
                menuPictogram_Click(sender as ToolStripButton);
            }
            // BLOCK MODE BUTTON
            else if (sender == m_Parent.m_tsbBlockGraph)
            {
                menuBlockGraph_Click(sender as ToolStripButton);
            }
            // BAR MODE BUTTON
            else if (sender == m_Parent.m_tsbBarGraph)
            {
                menuBarGraph_Click(sender as ToolStripButton);
            }
            // HORIZONTAL ORIENTATION
            else if (sender == m_Parent.m_tsbHorizontal)
            {
                menuHorizontal_Click(sender as ToolStripButton);
            }
            // VERTICAL ORIENTATION
            else if (sender == m_Parent.m_tsbVertical)
            {
                menuVertical_Click(sender as ToolStripButton);
            }
            // SORT
            else if (sender == m_Parent.m_tsbSort)
            {
                menuSortData_Click(this, new EventArgs());
            }
            // STORE
            else if (sender == m_Parent.m_tsbStore)
            {
                menuSnapShot_Click(this, new EventArgs());
            }
            else if (sender == m_Parent.m_tsbCountSums)
            {
                m_tsbCountSums_Click(sender, e);
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// SetGraphModeButtonState - Used to Update Pictogram, Block and Bar Mode
        /// Checks the button pressed, and unchecks the others.
        /// If the given argument is null, all are unchecked instead.
        /// </summary>
        /// <param name="ButtonPressed">Display mode button pressed</param>
        private void SetGraphModeButtonState(ToolStripButton ButtonPressed)
        {
            m_Parent.m_tsbPictogram.Checked = false;
            m_Parent.m_tsbBlockGraph.Checked = false;
            m_Parent.m_tsbBarGraph.Checked = false;

            if (ButtonPressed != null)
            {
                ButtonPressed.Checked = true;
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// SetOrientationButtonState - Used to Update Horizontal and Vertical Orientation
        /// Checks the button pressed, and unchecks the others.
        /// If the given argument is null, all are unchecked instead.
        /// </summary>
        /// <param name="ButtonPressed">Orientation button pressed</param>
        private void SetOrientationButtonState(ToolStripButton ButtonPressed)
        {
            m_Parent.m_tsbHorizontal.Checked = false;
            m_Parent.m_tsbVertical.Checked = false;

            if (ButtonPressed != null)
            {
                ButtonPressed.Checked = true;
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// InitialiseGraphArea - Sets the graph mode according to the mode required
        /// </summary>
        private void InitialiseGraphArea()
        {
            // Create new Pictogram
            _Pictogram = new ViewPictogram(this);
            // Creates a fresh view filling the panel; everything drawn later goes into this
            // object.
            _Pictogram.Dock = DockStyle.Fill;

            // Orientation is applied through the menu handler with the real toolbar button, so
            // that button shows checked.
            SetGraphOrientation(_CurrentOrientation);
            
            // This forces the pictogram to draw at the very least one pictogram
            // When new results are to be drawn, the earlier result is only cleared if the
            // Max pictograms is one - hence the following line lets the system know
            // that only one set of results is aloud to be on screen at once
            // that this is only until the snapshot function is used
            _Pictogram.MaxPictograms = 1;

            // Channels are built from the current sensor details before the display mode is
            // chosen.
            SetupNewChannels(ref _Pictogram);

            // Counting opens as a bar graph, everything else as pictograms.
            if (_CurrentMode == PictogramMode.IpCounting)
            {
                SetDisplayMode(ViewPictogram.DisplayMode.BarGraph);
            }
            else
            {
                SetDisplayMode(ViewPictogram.DisplayMode.Pictogram);
            }

            // The view joins the centre panel only once fully set up.
            m_Parent.CentrePanel.Controls.Add(_Pictogram);
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// SetGraphOrientation - Allows the Pictogram Mode Orientation to be set
        /// </summary>
        /// <param name="GraphOrientation"></param>
        private void SetGraphOrientation(ViewPictogram.Orientation GraphOrientation)
        {
            // Routes through the menu handler with the matching toolbar button; any other value
            // changes nothing.
            switch (GraphOrientation)
            {
                case ViewPictogram.Orientation.Horizontal:
                    menuHorizontal_Click(m_Parent.m_tsbHorizontal);
                    break;

                case ViewPictogram.Orientation.Vertical:
                    menuVertical_Click(m_Parent.m_tsbVertical);
                    break;

                default:
                    break;
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// SetDisplayMode - Allows the Pictogram Display Mode to be set
        /// </summary>
        /// <param name="DisplayMode"></param>
        private void SetDisplayMode(ViewPictogram.DisplayMode DisplayMode)
        {
            // Routes through the matching menu handler and toolbar button; any other value changes
            // nothing.
            switch (DisplayMode)
            {
                case ViewPictogram.DisplayMode.Pictogram:
                    menuPictogram_Click(m_Parent.m_tsbPictogram);
                    break;

                case ViewPictogram.DisplayMode.BlockGraph:
                    menuBlockGraph_Click(m_Parent.m_tsbBlockGraph);
                    break;

                case ViewPictogram.DisplayMode.BarGraph:
                    menuBarGraph_Click(m_Parent.m_tsbBarGraph);
                    break;

                default:
                    break;
            }
        }
        // ---------------------------------------------------------------------------

        #region Set Common Gui

        /// <summary>
        /// Takes a channel number, and the sensor details for that channel, and tells the pictogram object
        /// to use it.
        /// </summary>
        /// <param name="sd">Details of the sensor</param>
        /// <param name="Channel">Channel to use as the key to find an image</param>
        private bool GetSensorImage(SensorDetails sd, int Channel, out Image ImageToUse)
        {
            // A blank 64 by 64 picture is returned, with false, when the channel cannot be read.
            ImageToUse = new Bitmap(64, 64);

            string Name = default(string), Units = default(string);
            float RangeXMin = default(float), RangeXMax = default(float);
            int DPs = default(int);
            InterfaceBase.SensorClass Class = default(InterfaceBase.SensorClass);
            bool NoSensor = default(bool);

            // Opens the interface for this one lookup and closes it on every path. sd is a struct
            // passed by value, so the sensor ID read into sd.nSensorID picks the picture here and
            // is not written back to _SensorDetails.
            if (m_Parent.m_if.Open() == true)
            {
                if (m_Parent.m_if.GetAnalogueChannelInfo(Channel, out Name, out Units,
                                                         out RangeXMin, out RangeXMax, out DPs, out Class,
                                                         out sd.nSensorID, out NoSensor) == true)
                {
                    ImageToUse = PictogramObjects.GetSensorImage(sd.nSensorID);
                    m_Parent.m_if.Close();
                    return true;
                }

            }

            m_Parent.m_if.Close();
            return false;
        }

        /// <summary>
        /// Takes a channel number, and the sensor details for that channel, and tells the pictogram object
        /// to use it.
        /// </summary>
        /// <param name="sd">Details of the sensor</param>
        /// <param name="Channel">Channel to use as the key to find an image</param>
        private bool GetSensorImage(SensorDetails sd, int Channel, out Image ImageToUse, out string ImageFileName)
        {
            // Looks the picture up by the stored sensor ID without touching the interface; the
            // file name comes back by ref and the result is always true.
            ImageToUse = new Bitmap(64, 64);
            ImageFileName = "";
            ImageToUse = PictogramObjects.GetSensorImage(sd.nSensorID, ref ImageFileName);
            return true;
        }
        #endregion


        #region Some Display Methods
        /// <summary>
        /// Wrapper to mainform status text
        /// </summary>
        private void ShowStatusText(string ToDisplay)
        {
            m_Parent.SetToolbarStatusText(ToDisplay);
        }
        #endregion

        #region Counter
        public Color GetNextChannelColor()
        {
            // Post-increment: the first call after a reset returns colour 0.
            return DS.GetChannelColour(_ColorIndex++);
        }
        public void ResetColorIndex()
        {
            _ColorIndex = 0;
        }
        #endregion


        // ---------------------------------------------------------------------------

        /// <summary>
        /// Do Wizard (Graph Setup Dialog
        /// </summary>
        public override void DoWizard()
        {
            // The wizard runs only when the sensors can be read; otherwise only the redraw and
            // statistics refresh at the end happen.
            if (this.InitialRead() == true)
            {
                // Stored channels are refreshed first, so the wizard sees the current sensors
                // while user choices survive for unchanged ones.
                CheckItemsForWizard();

                DlgPictographWizard = new DialogPictographWizard(this, m_Parent.m_if, _StoredChannels, _CurrentMode);

                // Launch Dialog
                _WizardResult = DlgPictographWizard.ShowDialog();

                // If correctly ended, use the dialogues config
                if (_WizardResult == DialogResult.OK)
                {
                    // On OK the sensors are read again and the wizard's channel array is adopted;
                    // names of selected channels become override names under their interface
                    // index.
                    this.InitialRead();
                    m_Parent.SetToolbarStatusText("");
                    _DisplayRealValues = false;

                    _StoredChannels = DlgPictographWizard.StoredChannels;
                    for (int i = 0; i < _StoredChannels.Length; i++)
                    {
                        if (_StoredChannels[i] != null
                            && _StoredChannels[i].ChannelIsSelected == true)
                        {
                            DS.Override_SetString(i, _StoredChannels[i].ChannelListViewItem.Text);
                        }
                    }

                    // The wizard's display choices go through the menu handlers, so toolbar
                    // buttons and clients follow.
                    SetDisplayMode(DlgPictographWizard.NewDisplayMode);
                    SetGraphOrientation(DlgPictographWizard.NewGraphOrientation);

                    // Any sub-mode other than IpCounting becomes Meters with channels built from
                    // the wizard; counting redetects switches, rebuilds its channels and takes the
                    // number of switches found as its channel count.
                    if (_CurrentMode != PictogramMode.IpCounting)
                    {
                        SetupChannelsFromWizard();
                        _CurrentMode = PictogramMode.Meters;
                    }
                    else
                    {
                        int SwitchesDetected;

                        this.DetectPushSwitches(out SwitchesDetected);

                        this.SetupCountingChannels();
                        _SelectedChannels = SwitchesDetected;
                    }

                    // Rescale and redraw the graphs
                    RescaleConnectedSensors();
                    // A new setup starts with no snapshots and no sort backup, sorting by sample
                    // number.
                    _SnapShotChannelOffset = 0;
                    _Pictogram.SampleNumber = 0;

                    // Reset Sort
                    _OriginalSnapShots = null;
                    _SamplesTaken = 0;
                    _LastSortCritria = DialogSortData.SortCriteria.SampleNumber;
                    _LastSortOrder = DialogSortData.SortOrder.None;
                }
            }

            _Pictogram.RedrawAll();
            this.DisplayCountStats();
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// setupChannels
        /// </summary>
        private void SetupChannelsFromWizard()
        {
            _Pictogram.SuspendLayout();

            _Pictogram.RemoveAllPictograms();
            // MaxPictograms starts at 0 and rises by one per selected channel.
            _Pictogram.MaxPictograms = 0;

            _SelectedChannels = 0;
            _ColorIndex = 0;

            // Add data setup for samples/interval
            _NumRawEdges = 0;

            // setup channels from InterfaceBase numchannels

            Color clLineColor;

            // Every selection is cleared and set again from the stored channels.
            for (int i = 0; i < _SensorIsSelected.Length; i++)
            {
                _SensorIsSelected[i] = false;
            }

            DS.NewData(DS.DataModeType.Timestamp, 11);

            int NoOfChannels = this.m_Parent.m_if.GetCapabilities().nNumChannels;

            int SelectedChannels = 0;

            // Every channel with a stored object gets a DS channel, selected or not, but only
            // selected ones get a pictogram and a colour. With stored channels 0, 1 and 3 and
            // channel 1 unselected, the map is 0, 1, -1, 2 and pictograms show channels 0 and 3.
            for (int i = 0; i < NoOfChannels; i++)
            {
                if (_StoredChannels[i] == null)
                {
                    DS.anChannelMap[i] = -1;
                    continue;
                }
                DS.anChannelMap[i] = DS.NumChannels;
                string chName = _StoredChannels[i].ChannelListViewItem.Text;
                float min = _SensorDetails[i].fRangeXMin;
                float max = _SensorDetails[i].fRangeXMax;
                // Overrides for the new DS index are set to the wizard's name and the sensor's own
                // range, replacing any earlier range override.
                DS.Override_SetString(DS.anChannelMap[i],chName);
                DS.Override_SetMin(DS.anChannelMap[i],min);
                DS.Override_SetMax(DS.anChannelMap[i],max);
                    
                DS.AppendChannelFull(chName, _SensorDetails[i].strName,
                    _SensorDetails[i].strUnits,
                    min, max,
                    _SensorDetails[i].fRangeXMin, _SensorDetails[i].fRangeXMax,
                    _SensorDetails[i].nDps, _SensorDetails[i].nSensorClass);

                // Selection is stored under the stored channel's own number.
                _SensorIsSelected[_StoredChannels[i].ChannelNumber] = _StoredChannels[i].ChannelIsSelected;
                if (_StoredChannels[i].ChannelIsSelected == false)
                {
                    continue;
                }

                clLineColor = GetNextChannelColor();

                _Pictogram.MaxPictograms++;

                // Add channel sample
                SelectedChannels++;

                // The pictogram's Name is the interface channel number as text; later code parses
                // it back with Convert.ToInt32 to find the channel.
                _Pictogram.AddPictogram(_StoredChannels[i].ChannelNumber.ToString(),
                    _StoredChannels[i].ImageFileName,
                    _StoredChannels[i].ChannelListViewItem.Text,
                    clLineColor);
            }

            // This count is what snapshots and sorting treat as channels per sample.
            _SelectedChannels = SelectedChannels;
            _Pictogram.NoOfChannels = _SelectedChannels;
            _Pictogram.ResumeLayout();
            _Pictogram.RedrawAll();
        }

        private void CheckItemsForWizard()
        {
            // Slots without a sensor are emptied; slots that are empty or whose sensor name
            // changed get a new default channel; unchanged slots keep the picture, name and
            // selection the user chose.
            for (int i = 0; i < _SensorDetails.Length; i++)
            {
                if (_SensorDetails[i].bIsNoSensor)
                {
                    _StoredChannels[i] = null;
                }
                else if (_StoredChannels[i] == null || _SensorDetails[i].strName != _StoredChannels[i].DetailsOfSensor.strName)
                {
                    _StoredChannels[i] = null;
                    _StoredChannels[i] = this.MakeNewPictogramObject(i, _SensorDetails[i]);
                }
            }
        }

        /// <summary>
        /// Will start the system
        /// </summary>
        private void Start()
        {
            // Meters start polling directly. From Snapshot a new run needs unsaved data handled
            // and the wizard accepted, then switches to Meters and calls Start again. Both
            // counting sub-modes start edge polling; None starts nothing.
            switch (this._CurrentMode)
            {
                case PictogramMode.Meters:
                    this.StartMeters();
                    break;

                case PictogramMode.Snapshot:
                    if (m_Parent.CheckDirtyAndSave() == false)
                    {
                        return;
                    }

                    this.DoWizard();
                    if (this._WizardResult != DialogResult.OK)
                    {
                        return;
                    }

                    this.CurrentPictogramMode = PictogramMode.Meters;
                    this.Start();
                    break;

                case PictogramMode.IpCounting:
                case PictogramMode.Counting:
                    this.StartIpCounting();
                    break;
            }
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Will stop the system
        /// </summary>
        private void Stop()
        {
            switch (this._CurrentMode)
            {
                case PictogramMode.Snapshot:
                    // The live set is removed unless MAX_SNAPSHOTS was reached, where menuSnapShot
                    // has already removed it.
                    if (_SamplesTaken != MAX_SNAPSHOTS)
                    {
                        RemoveLiveData();
                    }
                    break;

                case PictogramMode.IpCounting:
                    // Counting disables its timer and stops the interface's timing.
                    this.StopCounting();
                    break;
            }

            // Steps shared by every sub-mode: end keep-awake, clear the running flag, tell
            // clients, refresh controls, set the interface idle and close it.
            KeepAwake.Stop();

            DS.bRunning = false;

            // Meters sends the meters stop notice; every other sub-mode sends the counting one.
            if (_CurrentMode == PictogramMode.Meters)
            {
                SSPictogramStopLogging_Meters();
            }
            else
            {
                SSPictogramStopLogging_IpCounting();
            }

            m_Parent.SetToolbarAndMenuState();

            m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.ProgramIdle);
            m_Parent.m_if.Close();

            // The sample timer is disabled and dropped, so starting again creates a new one.
            if (this._SampleTimer != null)
            {
                this._SampleTimer.Enabled = false;
            }
            this._SampleTimer = null;
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Exit Method
        /// </summary>
        public override void Exit()
        {
            // Restores the status bar font kept by the constructor, then stops the display.
            m_Parent.ResetStatusBar(this._StatusFont);
            StopDisplay();      // as the other modes: its menu leaves with it
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// Perform the initial read from the software
        /// </summary>
        public override bool InitialRead()
        {
            // Pending UI messages are processed before the interface is touched.
            Application.DoEvents();

            // Do a dummy read of the interface to get its remote I/O values
            // initialised
            bool bError = false;
            // A viewer reads no logger of its own: the sharer sends the readings.
            if (!SSClient.Started && m_Parent.m_if.Open() == true)
            {
                // Reads details and values without clearing overrides. The result is false on a
                // viewing client, when the interface will not open, or when the read fails, and
                // the interface is closed on every path.
                if (this.ReadSensorValues(false))
                {
                    bError = false;
                }
                else
                {
                    bError = true;
                }
            }
            else
            {
                bError = true;
            }
            m_Parent.m_if.Close();

            return !bError;
        }

        private void ReadConnectedSensors()
        {
            // ************************************************************
            // If interface already open, doesn't close
            // Timer tick opens an closes after first read -> should not close
            // 3rd party closes interface - used to here Open Old File
            // ************************************************************

            if (m_Parent.m_if.Open() == true)
            {
                // Updates details of changed sensors without reading values: a changed channel
                // takes the fData field's current content as reading, minimum and maximum. The
                // channel count is stored only when every channel was read.
                if (m_Parent.m_if.ReadAllChannels() == true)
                {
                    int NoOfChannels = m_Parent.m_if.GetCapabilities().nNumChannels;
                    bool bReadOk = true;

                    // Read the values in the channels in the interface and retrieve its values
                    for (int Channel = 0; Channel < NoOfChannels; Channel++)
                    {
                        if (m_Parent.m_if.GetAnalogueChannelInfo(Channel, out _strName, out _strUnits,
                                                                  out _fMin, out _fMax, out _nDps,
                                                                  out _nSensorClass, out _nSensorID, out _bIsNoSensor) == false)
                        {
                            bReadOk = false;
                            break;
                        }

                        // Check if sensor has changed
                        if (this._SensorDetails[Channel].bIsNoSensor != this._bIsNoSensor ||
                            this._SensorDetails[Channel].fRangeXMin != this._fMin ||
                            this._SensorDetails[Channel].fRangeXMax != this._fMax ||
                            this._SensorDetails[Channel].strUnits != this._strUnits ||
                            this._SensorDetails[Channel].strName != this._strName)
                        {
                            this._SensorDetails[Channel].strName = _strName;
                            this._SensorDetails[Channel].strUnits = _strUnits;
                            this._SensorDetails[Channel].fRangeXMin = _fMin;
                            this._SensorDetails[Channel].fRangeXMax = _fMax;
                            this._SensorDetails[Channel].nDps = _nDps;
                            this._SensorDetails[Channel].nSensorClass = _nSensorClass;
                            this._SensorDetails[Channel].fData = fData;
                            this._SensorDetails[Channel].fDataMin = fData;
                            this._SensorDetails[Channel].fDataMax = fData;
                            this._SensorDetails[Channel].bIsNoSensor = _bIsNoSensor;

                            this._SensorsChanged = true;
                        }

                    }

                    if (bReadOk)
                    {
                        _NumValidChannels = NoOfChannels;
                    }
                }
            }

            m_Parent.m_if.Close();
        }

        private bool ReadSensorValues(bool DoAllActions)
        {
            // Try and read all channels and get values
            // If all fails, do closing and exit this function
            if (m_Parent.m_if.ReadAllChannels() == false)
            {
                return false;
            }

            // Read the values in the channels in the interface and retrieve its values
            int NoOfChannels = m_Parent.m_if.GetCapabilities().nNumChannels;

            for (int Channel = 0; Channel < NoOfChannels; Channel++)
            {
                // The first failed channel ends the read with false, leaving earlier channels
                // already updated.
                if (m_Parent.m_if.GetAnalogueChannelInfo(Channel, out _strName, out _strUnits,
                                                          out _fMin, out _fMax, out _nDps,
                                                          out _nSensorClass, out _nSensorID, out _bIsNoSensor) == false)
                {
                    return false;
                }

                if (m_Parent.m_if.GetAnalogueCalibratedValue(Channel, out fData) == false)
                {
                    return false;
                }

                // Check if sensor has changed
                if (this._SensorDetails[Channel].bIsNoSensor != this._bIsNoSensor ||
                    this._SensorDetails[Channel].fRangeXMin != this._fMin ||
                    this._SensorDetails[Channel].fRangeXMax != this._fMax ||
                    this._SensorDetails[Channel].strUnits != this._strUnits ||
                    this._SensorDetails[Channel].strName != this._strName)
                {
                    this._SensorDetails[Channel].strName = _strName;
                    this._SensorDetails[Channel].strUnits = _strUnits;
                    this._SensorDetails[Channel].fRangeXMin = _fMin;
                    this._SensorDetails[Channel].fRangeXMax = _fMax;
                    this._SensorDetails[Channel].nDps = _nDps;
                    this._SensorDetails[Channel].nSensorClass = _nSensorClass;
                    this._SensorDetails[Channel].fData = fData;
                    this._SensorDetails[Channel].fDataMin = fData;
                    this._SensorDetails[Channel].fDataMax = fData;
                    this._SensorDetails[Channel].nSensorID = _nSensorID;
                    this._SensorDetails[Channel].bIsNoSensor = _bIsNoSensor;

                    this._SensorsChanged = true;
                    _SensorChanged[Channel] = true;
                    if (DoAllActions)
                    {
                        DS.Override_Clear(Channel);
                    }
                }
                else
                {
                    // Otherwise only the reading and the extremes move: with a minimum of 2.0 and
                    // a maximum of 5.0, a reading of 6.1 raises the maximum to 6.1.
                    this._SensorDetails[Channel].fData = fData;
                    if (this._SensorDetails[Channel].fData < this._SensorDetails[Channel].fDataMin)
                    {
                        this._SensorDetails[Channel].fDataMin = fData;
                    }
                    if (this._SensorDetails[Channel].fData > this._SensorDetails[Channel].fDataMax)
                    {
                        this._SensorDetails[Channel].fDataMax = fData;
                    }
                }
            }

            _NumValidChannels = NoOfChannels;

            return true;
        }


        private void RescaleConnectedSensors()
        {
            // Does nothing until pictograms exist, leaving the old tables in place.
            Control.ControlCollection ctrls = this._Pictogram.Pictograms;

            if (ctrls.Count == 0)
            {
                return;
            }

            // k walks every interface channel and nTmpChannel only connected ones, so overrides
            // are looked up in connected order, matching the DS numbering SetupNewChannels gives.
            // Channels without a sensor get a row of zeros.
            DS.OverrideData[] NewOverrides = new DS.OverrideData[8];
            DS.Override_GetOverrideArray(ref NewOverrides);
            int k = -1;
            int nTmpChannel = -1;
            float fUseMin = 0;
            float fUseMax = 100;

            foreach (SensorDetails sd in this._SensorDetails)
            {
                k++;
                _ReScaledUnits[k] = new float[this._NoOfSteps];

                if (sd.bIsNoSensor == false)
                {
                    nTmpChannel++;

                    // A NaN override bound means the sensor's own range is used.
                    if (float.IsNaN(NewOverrides[nTmpChannel].fMin))
                    {
                        fUseMin = sd.fRangeXMin;
                    }
                    else
                    {
                        fUseMin = NewOverrides[nTmpChannel].fMin;
                    }

                    if (float.IsNaN(NewOverrides[nTmpChannel].fMax))
                    {
                        fUseMax = sd.fRangeXMax;
                    }
                    else
                    {
                        fUseMax = NewOverrides[nTmpChannel].fMax;
                    }

                    // Lets spread things out.
                    float fTemp = 1;
                    // The step is range divided by step count, and row entry i is start + (i + 1)
                    // * step: range 0 to 100 with ten steps gives 10, 20, ... 100.
                    fTemp = (fUseMax - fUseMin) / (float)this._NoOfSteps;

                    float fTempStart = 0;

                    if (float.IsNaN(NewOverrides[nTmpChannel].fMin))
                    {
                        fTempStart = sd.fRangeXMin;
                    }
                    else
                    {
                        fTempStart = NewOverrides[nTmpChannel].fMin;
                    }

                    _ReScaledUnits[k][0] = fTempStart + fTemp;
                    for (int i = 1; i < this._NoOfSteps; i++)
                    {
                        _ReScaledUnits[k][i] = _ReScaledUnits[k][i - 1] + fTemp;
                    }
                }
            }
        }

        private void RescaleRetrievedSensors()
        {
            // Builds rows in DS channel order from each channel's default range, with no
            // overrides: range 20 to 40 gives 22, 24, ... 40.
            int nTmpChannel = 0;
            foreach (ChannelInfo ci in DS.alChannelInfo)
            {
                _ReScaledUnits[nTmpChannel] = new float[this._NoOfSteps];


                // Lets spread things out.
                float fTemp = 1;
                fTemp = (ci.fDefaultMax - ci.fDefaultMin) / (float)this._NoOfSteps;

                float fTempStart = ci.fDefaultMin;

                _ReScaledUnits[nTmpChannel][0] = fTempStart + fTemp;
                for (int i = 1; i < this._NoOfSteps; i++)
                {
                    _ReScaledUnits[nTmpChannel][i] = _ReScaledUnits[nTmpChannel][i - 1] + fTemp;
                }

                //This is ok as the bar graphs are not expected to be shown in the case of a retrieve
                nTmpChannel++;
            }
        }

        private void ReScaleValue(int Channel, float DataIn, out float DataOut)
        {
            // Update bars
            DataOut = 0;
            // Counts thresholds the value has passed. Below a threshold gives its index, equal to
            // one gives index + 1, above all gives the row length. With 10, 20, ... 100: 25 gives
            // 2, 30 gives 3, 5 gives 0 and 150 gives 10. NaN fails every comparison and also gives
            // 10.
            float[] fTempResultingValue = _ReScaledUnits[Channel];
            int i = 0;
            bool bFound = false;
            float fValue;

            foreach (object o in fTempResultingValue)
            {
                fValue = (float)o;

                if (DataIn < fValue)
                {
                    DataOut = i;
                    bFound = true;
                    break;
                }
                else if (DataIn == fValue)
                {
                    DataOut = i + 1;
                    bFound = true;
                    break;
                }
                i++;
            }

            if (!bFound) DataOut = i;
        }

        private void RescaleLiveData()
        {
            // Copies the live pictograms, clears the view and adds them back in the same order
            // with the same name, picture, title and colour, each showing its channel's last
            // reading on the new step table. Each Name must parse as an interface channel.
            ViewSubPictogram[] ord = this._Pictogram.CopyOfPictograms;
            this._Pictogram.RemoveAllPictograms();
            this._Pictogram.RedrawAll();

            foreach (ViewSubPictogram vsp in ord)
            {
                int i = Convert.ToInt32(vsp.Name);
                float DataOut = 0;

                this.ReScaleValue(i, this._SensorDetails[i].fData, out DataOut);

                this._Pictogram.AddPictogram(vsp.Name, vsp.ChannelImage, vsp.Title, vsp.ChannelColor);
                this._Pictogram.ShowReading(i, this._SensorDetails[i].fData, DataOut, this._SensorDetails[i].nDps, this._SensorDetails[i].strUnits);
            }

            this._Pictogram.RedrawAll();
        }

        private void RescaleSnapShotData()
        {
            bool RemoveAfter = false;

            // With no sort backup a temporary one is taken for this re-sort and dropped after, so
            // the next user sort makes its own. The last sort is repeated, redrawing every sample
            // on the new tables.
            if (_OriginalSnapShots == null)
            {
                _OriginalSnapShots = this._Pictogram.CopyOfPictograms;
                _SamplesTaken = _OriginalSnapShots.Length / _SelectedChannels;
                RemoveAfter = true;
            }

            if (_LastSortCritria == DialogSortData.SortCriteria.SampleNumber)
            {
                SortDataBySampleNumber();
            }
            else if (_LastSortCritria == DialogSortData.SortCriteria.SensorData)
            {
                SortDataBySensor(_LastSortOrder);
            }

            if (RemoveAfter)
            {
                _OriginalSnapShots = null;
                RemoveAfter = false;
            }
        }

        private void UpdatePictogramImages()
        {
            // Before sampling, pictogram index equals interface channel. After sampling, sample
            // sets follow each other DS.NumChannels apart, so channel i sits at i, i + n, i + 2n:
            // with three DS channels and two samples, channel 1 is at 1 and 4.
            if (_Pictogram.SampleNumber == 0)
            {
                for (int i = 0; i < this.m_Parent.m_if.GetCapabilities().nNumChannels; i++)
                {
                    if (_StoredChannels[i] != null)
                    {
                        _Pictogram.SetPictogramImage(i, _StoredChannels[i].UnscaledImage);
                    }
                }
            }
            else
            {
                int nCurrentPic = 0;
                int SampleModifier = DS.NumChannels;

                for (int i = 0; i < _StoredChannels.Length; i++)
                {
                    if (_StoredChannels[i] == null || _SensorIsSelected[i] == false)
                    {
                        continue;
                    }

                    nCurrentPic = i;
                    for (int j = 0; j < _Pictogram.SampleNumber; j++)
                    {
                        _Pictogram.SetPictogramImage(nCurrentPic, _StoredChannels[i].UnscaledImage);
                        // Sorted snapshots are shown again from their stored copies: those take the picture too
                        if (_OriginalSnapShots != null)
                        {
                            foreach (ViewSubPictogram vsp in _OriginalSnapShots)
                            {
                                if (vsp.Name == nCurrentPic.ToString()) vsp.ChannelImage = _StoredChannels[i].UnscaledImage;
                            }
                        }
                        nCurrentPic += SampleModifier;
                    }


                }
            }
        }

        private void SetupChannels()
        {
            // Rebuilds live channels while keeping pictures and titles the user chose: current
            // pictograms are cloned, the view cleared, and each connected channel added back,
            // reusing its clone when one exists.
            int nTotalIndex = -1;
            ViewSubPictogram[] vs = new ViewSubPictogram[this._Pictogram.Pictograms.Count];
            foreach (ViewSubPictogram vsp in this._Pictogram.Pictograms)
            {
                vs[++nTotalIndex] = this._Pictogram.ClonePictogram(vsp);
            }

            this._Pictogram.RemoveAllPictograms();
            _ColorIndex = 0;

            // Setup Max Items
            int nMaxItems = 0;
            for (int i = 0; i < this._SensorDetails.Length; i++)
            {
                if (_SensorDetails[i].bIsNoSensor == false && this._SensorIsSelected[i])
                {
                    nMaxItems++;
                }
            }
            // Capacity equals the number of connected and selected channels.
            this._Pictogram.MaxPictograms = nMaxItems;

            // Up to eight channels whose sensor is still present, in old pictogram order; -1 marks
            // empty slots.
            int[] anPreviouslySetup = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };
            int nInnerIndex = -1;
            int i2;

            foreach (ViewSubPictogram vsp in vs)
            {
                if (this._SensorDetails[Convert.ToInt32(vsp.Name)].bIsNoSensor == false)
                {
                    anPreviouslySetup[++nInnerIndex] = Convert.ToInt32(vsp.Name);
                }
                else
                {
                    // Clones of channels whose sensor has gone are dropped from the list.
                    i2 = GetViewSubPictogramIndex(Convert.ToInt32(vsp.Name), vs);
                    if (i2 != -1)
                    {
                        vs[i2] = null;
                    }
                }
            }

            // setup channels from InterfaceBase numchannels
            bool bMade = false;

            // Setup Channels
            InterfaceBase.Capabilities cap = this.m_Parent.m_if.GetCapabilities();
            for (int i = 0; i < cap.nNumChannels; i++)
            {
                if (this._SensorDetails[i].bIsNoSensor)
                {
                    continue;
                }

                for (int j = 0; j < anPreviouslySetup.Length; j++)
                {
                    if (anPreviouslySetup[j] == i)
                    {
                        i2 = GetViewSubPictogramIndex(i, vs);
                        if (i2 != -1)
                        {
                            ViewSubPictogram vsp = vs[i2];
                            // A reused clone keeps picture and title but takes a new colour.
                            this._Pictogram.AddPictogram(i.ToString(), vsp.ChannelImage, vsp.Title, this.GetNextChannelColor());
                            bMade = true;
                            break;
                        }
                    }
                }
                if (bMade)
                {
                    bMade = false;
                    // A reused channel moves the colour slot once more here, on top of the move in
                    // GetNextChannelColor.
                    _ColorIndex++;
                    continue;
                }

                Image img;
                // New sensors get their picture from the interface by channel.
                this.GetSensorImage(this._SensorDetails[i], i, out img);
                this._Pictogram.AddPictogram(i.ToString(), img, this._SensorDetails[i].strName, this.GetNextChannelColor());
            }

            // Reset the sensor changed system
            for (int i = 0; i < _SensorChanged.Length; i++)
            {
                // Once rebuilt, every per-channel change flag is cleared.
                _SensorChanged[i] = false;
            }
        }

        private int GetViewSubPictogramIndex(int ChannelNo, ViewSubPictogram[] Channels)
        {
            // Walks the array counting positions; null entries are skipped but still counted, and
            // the walk stops at the first entry whose Name parses to ChannelNo, returning its
            // position. An empty array gives -1.
            int i2 = -1;
            foreach (ViewSubPictogram v in Channels)
            {
                i2++;
                if (null == v)
                {
                    continue;
                }
                if (Convert.ToInt32(v.Name) == ChannelNo)
                {
                    break;
                }
            }
            return i2;
        }

        private void SetupChannelsFromRetrieve()
        {
            // Builds channels from the retrieved DS channels, relying on the one-to-one mapping
            // set by RetrievePictogramData, so DS channel i is interface channel i.
            _StoredChannels = new PictogramChannel[8];

            for (int i = 0; i < this._SensorIsSelected.Length; i++)
            {
                this._SensorIsSelected[i] = false;
            }

            _Pictogram.NoOfChannels = DS.NumChannels;

            int nLargestSize = 0;
            foreach (ChannelInfo ci in DS.alChannelInfo)
            {
                if (ci.nDataSize > nLargestSize)
                {
                    nLargestSize = ci.nDataSize;
                }
            }

            // Capacity covers every sample of every channel: 3 channels with at most 5 samples
            // allow 15 pictograms.
            _Pictogram.MaxPictograms = DS.NumChannels * nLargestSize;

            string ImageFileName = null;
            for (int i = 0; i < DS.NumChannels; i++)
            {
                ChannelInfo cci = (ChannelInfo)DS.alChannelInfo[i];
                // Details come from each DS channel's default name and range and the retrieved
                // sensor ID; _SensorDetails[i] must be set before MakeNewPictogramObject, which
                // copies it.
                SensorDetails sd = new SensorDetails();
                sd.strName = cci.strDefaultName;
                sd.strUnits = cci.strUnits;
                sd.nDps = cci.nDps;
                sd.fRangeXMin = cci.fDefaultMin;
                sd.fRangeXMax = cci.fDefaultMax;
                sd.nSensorClass = cci.nSensorClass;
                sd.bIsNoSensor = false;
                sd.nSensorID = _RetrievedSensorId[i];

                _SensorDetails[i] = sd;

                // The picture file name for the sensor ID is fetched, and the stored channel is
                // built from that file.
                PictogramObjects.GetSensorImage(_RetrievedSensorId[i], ref ImageFileName);
                PictogramChannel pc = MakeNewPictogramObject(i, _SensorDetails[i], ImageFileName);
                _StoredChannels[i] = pc;
            }

            this.AddSnapshotsFromRetrieve(nLargestSize);
        }

        private void SetupChannelsFromFile()
        {
            // Setup new channel configuration
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                DS.anChannelMap[i] = -1;
            }

            _StoredChannels = new PictogramChannel[8];

            int j = 0;
            for (int i = 0; i < this._RequiredSensors.Length; i++)
            {
                if (this._RequiredSensors[i] != null)
                {
                    if (this._SensorIsSelected.Length > i)
                    {
                        this._SensorIsSelected[i] = true;
                        DS.anChannelMap[i] = j++;
                        _SelectedChannels++;
                    }
                }
                else
                {
                    if (this._SensorIsSelected.Length > i)
                    {
                        this._SensorIsSelected[i] = false;
                    }
                    DS.anChannelMap[i] = -1;
                }
            }

            _Pictogram.NoOfChannels = _SelectedChannels;

            int MaxSize = 0;
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    int ChannelNo = DS.anChannelMap[i];
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[ChannelNo];

                    if (ci.nDataSize > MaxSize)
                    {
                        MaxSize = ci.nDataSize;
                    }

                    // Details use each DS channel's default name and range; the save writes no
                    // sensor ID, so it is 0.
                    SensorDetails sd = new SensorDetails();
                    sd.strName = ci.strDefaultName;
                    sd.strUnits = ci.strUnits;
                    sd.nDps = ci.nDps;
                    sd.fRangeXMin = ci.fDefaultMin;
                    sd.fRangeXMax = ci.fDefaultMax;
                    sd.nSensorClass = ci.nSensorClass;
                    sd.bIsNoSensor = false;
                    sd.nSensorID = 0;

                    _SensorDetails[i] = sd;

                    // The picture comes from the file name saved for the channel.
                    PictogramChannel pc = MakeNewPictogramObject(i, sd, _ImagesToLoad[i]);
                    _StoredChannels[i] = pc;
                }
            }

            // Every sample of every selected channel gets room, and the sample number and
            // _SamplesTaken become the longest channel's length.
            _Pictogram.MaxPictograms = _SelectedChannels * MaxSize;
            _Pictogram.SampleNumber = MaxSize;
            _SamplesTaken = MaxSize;

            this.AddSnapshotsFromFile(MaxSize);
        }

        private void AddSnapshotsFromFile(int NumOfSamples)
        {
            // The first sample set is added one pictogram per mapped channel, named by interface
            // channel and titled with the DS channel name; the view then adds the remaining sets.
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    int ChanNo = DS.anChannelMap[i];
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[ChanNo];
                    Image img = PictogramObjects.GetSensorImage(_ImagesToLoad[i]);
                    _Pictogram.AddPictogram(i.ToString(), img, ci.strName, this.GetNextChannelColor());
                }
            }

            int NoOfChannels = DS.NumChannels;
            _Pictogram.AddPictogramsFromFile(NoOfChannels, _SelectedChannels, NumOfSamples);

            // Loaded pictogram data always shows as snapshots.
            _CurrentMode = PictogramMode.Snapshot;
        }

        private void AddLabelsFromFile()
        {
            // Each loaded label goes to the pictogram whose index was read with it; the two lists
            // are in the same order.
            int[] anOwner = (int[])_LabelOwner.ToArray(typeof(int));

            int i = 0;
            foreach (ViewSubPictogram.LabelDetails ld in _LabelsToLoad)
            {
                _Pictogram.AddLabelFromFile(anOwner[i++], ld);
            }
        }

        private void AddSnapshotsFromRetrieve(int NumOfSamples)
        {
            // Pictograms are named by DS index, equal to interface channel after a pictogram
            // retrieve, and each channel is marked selected. The picture is looked up again by
            // retrieved sensor ID.
            int i = 0;
            String ImageFileName = null;
            Image img;

            foreach (ChannelInfo ci in DS.alChannelInfo)
            {
                img = PictogramObjects.GetSensorImage(_RetrievedSensorId[i], ref ImageFileName);

                _Pictogram.AddPictogram(i.ToString(), img, ci.strName, this.GetNextChannelColor());
                _SensorIsSelected[i++] = true;
            }

            int NoOfChannels = DS.NumChannels;
            _Pictogram.AddPictogramsFromFile(NoOfChannels, DS.NumChannels, NumOfSamples);
        }

        private void SetupNewChannels(ref ViewPictogram Pictograph)
        {
            // Remove any data drawn
            Pictograph.RemoveAllPictograms();
            _ColorIndex = 0;

            DS.Override_Clear();
            DS.NewData(DS.DataModeType.Timestamp, 11);

            _SelectedChannels = 0;
            // Connected channels are marked selected and counted; the count becomes both the
            // channel count and the capacity.
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (this._SensorDetails[i].bIsNoSensor == false)
                {
                    _SensorIsSelected[i] = true;
                    _SelectedChannels++;
                }
            }

            Pictograph.NoOfChannels = _SelectedChannels;
            Pictograph.MaxPictograms = _SelectedChannels;

            // For each connected channel: a fresh stored channel, the next DS channel with
            // overrides applied, and a pictogram named by channel number using the stored picture
            // and the sensor name. Channels without a sensor map to -1.
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (this._SensorDetails[i].bIsNoSensor)
                {
                    DS.anChannelMap[i] = -1;
                }
                else
                {
                    PictogramChannel pc = this.MakeNewPictogramObject(i, this._SensorDetails[i]);
                    _StoredChannels[i] = pc;

                    DS.anChannelMap[i] = DS.NumChannels;

                    string chName = this._SensorDetails[i].strName;
                    float min = this._SensorDetails[i].fRangeXMin;
                    float max = this._SensorDetails[i].fRangeXMax;
                    DS.Override_Override(DS.NumChannels, ref chName, ref min, ref max);

                    DS.AppendChannelFull(chName, this._SensorDetails[i].strName,
                        this._SensorDetails[i].strUnits,
                        min, max,
                        this._SensorDetails[i].fRangeXMin, this._SensorDetails[i].fRangeXMax,
                        this._SensorDetails[i].nDps, this._SensorDetails[i].nSensorClass);

                    Pictograph.AddPictogram(i.ToString(), pc.UnscaledImage, this._SensorDetails[i].strName, this.GetNextChannelColor());
                }
            }

        }

        public PictogramChannel MakeNewPictogramObject(int Channel, SensorDetails sd)
        {
            // Picks the picture by the sensor ID in sd, never opening the interface.
            // DetailsOfSensor is copied from _SensorDetails[Channel] rather than from sd, while
            // the list text uses sd's name; the list item starts checked and tagged with the
            // channel.
            Image ImageToUse; string ImageFileName;
            PictogramChannel pc = new PictogramChannel();
            GetSensorImage(sd, Channel, out ImageToUse, out ImageFileName);
            pc.ChannelIsSelected = true;
            pc.ChannelNumber = Channel;
            pc.ImageFileName = ImageFileName;
            pc.UnscaledImage = ImageToUse;
            pc.DetailsOfSensor = _SensorDetails[Channel];
            pc.ChannelListViewItem.Text = sd.strName;
            pc.ChannelListViewItem.Checked = true;
            pc.ChannelListViewItem.Tag = Channel;
            return pc;
        }

        public PictogramChannel MakeNewPictogramObject(int Channel, SensorDetails sd, String ImageFileName)
        {
            // Same as the other overload, with the picture loaded from a file name instead of a
            // sensor ID.
            PictogramChannel pc = new PictogramChannel();
            Image ImageToUse = PictogramObjects.GetSensorImage(ImageFileName);
            pc.ChannelIsSelected = true;
            pc.ChannelNumber = Channel;
            pc.ImageFileName = ImageFileName;
            pc.UnscaledImage = ImageToUse;
            pc.DetailsOfSensor = _SensorDetails[Channel];
            pc.ChannelListViewItem.Text = sd.strName;
            pc.ChannelListViewItem.Checked = true;
            pc.ChannelListViewItem.Tag = Channel;
            return pc;
        }

        private void UpdateMultiChannelPictograms()
        {
            float DataOut;
            int j = 0;

            // Each live pictogram's Name gives its interface channel; the latest reading is
            // stepped through that channel's table and shown with its value, decimal places and
            // units.
            foreach (ViewSubPictogram vsp in this._Pictogram.Pictograms)
            {
                j = Convert.ToInt32(vsp.Name);
                this.ReScaleValue(j, this._SensorDetails[j].fData, out DataOut);
                this._Pictogram.ShowReading(j, this._SensorDetails[j].fData, DataOut, this._SensorDetails[j].nDps, this._SensorDetails[j].strUnits);
            }

            // The status bar reading follows when value display is on.
            if (_DisplayRealValues)
            {
                UpdateRealValues();
            }
        }

        public void UpdateRealValues()
        {
            // With no pictogram chosen for values, the status text is cleared.
            if (_Pictogram.ValuesChannel == null)
            {
                this.m_Parent.SetToolbarStatusText("");
                return;
            }
            String strTemp = MT.LU("PICT_VAL_S1") + " ";

            String strFormat = "";
            // Decimals off rounds to whole numbers; on, the chosen pictogram's decimal places are
            // used. With 23.456 and two places, "{0:F2} " gives "23.46 ", and the units follow
            // after one more space.
            if (Mode_Pictogram._DisplayDecimals == false)
            {
                strFormat = "{0:F0}";
            }
            else
            {
                strFormat = "{0:F" + _Pictogram.ValuesChannel.DecimalPlaces.ToString() + "} ";
            }


            strTemp += String.Format(strFormat, _Pictogram.ValuesChannel.CurrentRealValue);
            strTemp = strTemp + " " + _Pictogram.ValuesChannel.Units;

            this.m_Parent.SetToolbarStatusText(strTemp);
        }


        public void StartMetersAndSnapShotLogging()
        {
            // Clears pictograms and, only when the sensors can be read, builds meter channels and
            // starts in Meters mode; layout resumes either way.
            this._Pictogram.SuspendLayout();

            // Remove any data drawn
            this._Pictogram.RemoveAllPictograms();

            // Force meters mode
            if (this.InitialRead())
            {
                int NoOfChannels = this.m_Parent.m_if.GetCapabilities().nNumChannels;

                SetupNewChannels(ref _Pictogram);
                RescaleConnectedSensors();

                this.CurrentPictogramMode = PictogramMode.Meters;
                this.Start();
            }
            this._Pictogram.ResumeLayout();
        }

        private void StartMeters()
        {
            // Needs at least one channel and an interface that opens and accepts pictogram mode;
            // each failure shows a message, and the interface is closed when it was opened.
            if (_SelectedChannels == 0)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S1"));
                return;
            }
            if (m_Parent.m_if.Open() == false)
            {
                // Cannot open software
                RTLHelp.RTLMessageBoxShow(MT.LU("PICSTART_S2"));
                return;
            }
            if (m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.ProgramPictogram) == false)
            {
                // Cannot open software
                RTLHelp.RTLMessageBoxShow(MT.LU("PICSTART_S2"));
                m_Parent.m_if.Close();
                return;
            }

            DS.bRunning = true;
            m_Parent.SetToolbarAndMenuState();

            // The start time is cut to the whole second: ticks are divided and multiplied by
            // 10,000,000, the number of ticks in a second.
            DS.dtStartTime = new DateTime(DateTime.Now.Ticks / 10000000L * 10000000L);
            m_Parent.SetDocumentTitleToTime();

            // A first read with DoAllActions clears overrides of changed channels, and the change
            // flag is lowered so the first tick does not rebuild what was just set up.
            ReadSensorValues(true);
            _SensorsChanged = false;

            SSPictogramStartLogging_Meters();

            // One tick runs at once so readings appear before the first 500 ms interval; the
            // interface stays open for the whole run.
            MetersTimer_Tick(this, new EventArgs());

            // ***Timer***
            _SampleTimer = new System.Windows.Forms.Timer();
            _SampleTimer.Tick += new EventHandler(this.MetersTimer_Tick);
            _SampleTimer.Interval = 500;
            _SampleTimer.Enabled = true;
        }

        /// <summary>
        /// Timer event for meters
        /// </summary>
        private void MetersTimer_Tick(object myObject, EventArgs e)
        {
            // Make sure we would get condition race.
            if (Interlocked.Exchange(ref _TimerLock, 1) != 0)
            {
                // A tick arriving while another runs is dropped rather than queued.
                return;
            }

            // Read connected sensors
            if (!ReadSensorValues(true))
            {
                // Unable to read sensors, stop and notify user
                Stop();
                // A failed read stops the run before the message shows; the lock is still released
                // below.
                RTLHelp.RTLMessageBoxShow(MT.LU("MM_S4"));
            }
            else
            {
                // Send new data
                SSPictogramSendChannelData_Meters(SSServer.ToClients.All);

                // If a new sensor is attached, create space
                if (this._SensorsChanged)
                {
                    // A changed sensor while running rebuilds channels and tables with the
                    // interface closed, then reopens it; SetupNewChannels also clears overrides.
                    if (DS.bRunning)
                    {
                        m_Parent.m_if.Close();
                        SetupNewChannels(ref _Pictogram);

                        RescaleConnectedSensors();

                        this._SensorsChanged = false;
                        m_Parent.m_if.Open();
                    }
                }

                // Update pictographs
                UpdateMultiChannelPictograms();
                _Pictogram.RedrawAll();
            }

            // end our lock
            Interlocked.Exchange(ref _TimerLock, 0);
        }

        private void AddSnapShot(object sender, EventArgs e)
        {
            // Adds one more sample set of _SelectedChannels pictograms and moves the live offset
            // on by DS.NumChannels, so readings now go to that new set.
            if (_InEvent)
            {
                return;
            }

            _InEvent = true;

            // Add Pictographs
            _Pictogram.MaxPictograms += _SelectedChannels;
            int NoOfChannels = DS.NumChannels;
            _Pictogram.AddSnapShot(NoOfChannels, _SelectedChannels);

            _SnapShotChannelOffset += NoOfChannels;

            _InEvent = false;
        }

        private void RemoveLiveData()
        {
            // Removes the last _SelectedChannels pictograms, the newest set, lowering the capacity
            // for each.
            int nIndex = _Pictogram.Pictograms.Count - 1;

            for (int i = 0; i < _SelectedChannels; i++)
            {
                _Pictogram.RemovePictogram(nIndex--);
                _Pictogram.MaxPictograms --;
            }

            _Pictogram.RedrawAll();
        }

        private void StartSnapshot()
        {
            // Like StartMeters, but without resetting the start time or informing clients, and
            // ticking SnapshotTimer_Tick every 500 ms.
            if (m_Parent.m_if.Open() == false)
            {
                // Cannot open software
                RTLHelp.RTLMessageBoxShow(MT.LU("MM_S3"));
                return;
            }
            if (m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.ProgramPictogram) == false)
            {
                // Cannot open software
                RTLHelp.RTLMessageBoxShow(MT.LU("MM_S3"));
                m_Parent.m_if.Close();
                return;
            }

            DS.bRunning = true;
            m_Parent.SetToolbarAndMenuState();

            SnapshotTimer_Tick(this, new EventArgs());

            _SampleTimer = new System.Windows.Forms.Timer();
            _SampleTimer.Tick += new EventHandler(this.SnapshotTimer_Tick);
            _SampleTimer.Interval = 500;
            _SampleTimer.Enabled = true;
        }

        private void SnapshotTimer_Tick(object sender, EventArgs e)
        {
            // Make sure we would get condition race.
            if (Interlocked.Exchange(ref _TimerLock, 1) != 0)
            {
                return;
            }

            // Read connected sensors
            if (!ReadSensorValues(true))
            {
                // Unable to read sensors, stop and notify user
                Stop();
                RTLHelp.RTLMessageBoxShow(MT.LU("MM_S4"));
            }
            else
            {
                // Readings go only to the newest sample set.
                UpdateSnapShotPictograms();
                _Pictogram.RedrawAll();
            }

            // end our lock
            Interlocked.Exchange(ref _TimerLock, 0);
        }

        private void UpdatePictogramsFromRetrieve()
        {
            // Pictograms are sample-major: sample i of channel j sits at j + i * n with n DS
            // channels, so with two channels sample 3 of channel 1 is index 7.
            int nCurrentPic = 0;
            float DataOut;
            int nSampleModifier = DS.NumChannels;

            int nLargestSize = 0;
            foreach (ChannelInfo ci in DS.alChannelInfo)
            {
                if (ci.nDataSize > nLargestSize)
                {
                    nLargestSize = ci.nDataSize;
                }
            }

            for (int i = 0; i < nLargestSize; i++)
            {
                for (int j = 0; j < nSampleModifier; j++)
                {
                    // Channels are walked by DS index, equal to interface channel after a
                    // retrieve.
                    if (this._SensorIsSelected[j])
                    {
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[j];
                        ReScaleValue(j, ci.fData[i], out DataOut);
                        _Pictogram.ShowReading(j + nCurrentPic, ci.fData[i], DataOut, ci.nDps, ci.strUnits);
                    }
                }
                nCurrentPic += nSampleModifier;
            }
        }

        private void UpdatePictogramsFromFile()
        {
            // Same layout as a retrieve, but each selected interface channel j is mapped to its DS
            // channel for the data, while the index still uses j plus sample times DS.NumChannels.
            int nCurrentPic = 0;
            float DataOut;
            int nSampleModifier = DS.NumChannels;

            int nLargestSize = 0;
            foreach (ChannelInfo ci in DS.alChannelInfo)
            {
                if (ci.nDataSize > nLargestSize)
                {
                    nLargestSize = ci.nDataSize;
                }
            }

            for (int i = 0; i < nLargestSize; i++)
            {
                for (int j = 0; j < this._SensorIsSelected.Length; j++)
                {
                    if (this._SensorIsSelected[j])
                    {
                        int nChannelVal = DS.anChannelMap[j];
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChannelVal];
                        ReScaleValue(j, ci.fData[i], out DataOut);
                        _Pictogram.ShowReading(j + nCurrentPic, ci.fData[i], DataOut, ci.nDps, ci.strUnits);
                    }
                }
                nCurrentPic += nSampleModifier;
            }
        }

        private void UpdateSnapShotPictograms()
        {
            // Update bars
            float DataOut;

            // Each selected channel's latest reading is stepped and shown on the newest set, at
            // channel plus _SnapShotChannelOffset.
            int NoOfChannels = this.m_Parent.m_if.GetCapabilities().nNumChannels;
            for (int i = 0; i < NoOfChannels; i++)
            {
                if (this._SensorIsSelected[i])
                {
                    ReScaleValue(i, this._SensorDetails[i].fData, out DataOut);
                    _Pictogram.ShowReading(i + _SnapShotChannelOffset, this._SensorDetails[i].fData, DataOut, this._SensorDetails[i].nDps, this._SensorDetails[i].strUnits);
                }
            }

            // Update real values
            if (_DisplayRealValues)
            {
                UpdateRealValues();
            }
        }

        private void RescaleAllPictograms()
        {
            for (int i = 0; i < DS.nNumberInterfaceSensorsPossible; i++)
            {
                int j = DS.anChannelMap[i];

                if (j >= 0)
                {
                    if (_SensorIsSelected[i])
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Force snapshot is used when counting samples remain, but counting is stopped
        /// it will take data using the last data samples received
        /// </summary>
        private void ForceSnapShot()
        {
            if (this.m_Parent.m_if.Open() == false)
            {
                return;
            }

            if (this.m_Parent.m_if.ReadAllChannels() == false)
            {
                // Unable to read interface
                Stop();
                m_Parent.m_if.Close();

            }
            DS.bDirty = true;

            int NoOfChannels = this.m_Parent.m_if.GetCapabilities().nNumChannels;
            int nChannel;
            float fData = default(float);
            for (int i = 0; i < NoOfChannels; i++)
            {
                // Each mapped channel gets one calibrated value appended at _SamplesTaken.
                nChannel = DS.anChannelMap[i];
                if (nChannel >= 0)
                {
                    if (m_Parent.m_if.GetAnalogueCalibratedValue(i, out fData) == false)
                    {
                        Stop();
                        return;
                    }

                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChannel];
                    ci.fData[_SamplesTaken] = fData;
                    ci.nDataSize++;
                    DS.alChannelInfo[nChannel] = ci;
                }
            }

            DS.atsTimeStamps[_SamplesTaken] = System.DateTime.Now - DS.dtStartTime;

            // When the sample count passes the display range, the range grows to the next multiple
            // of ten minus one: 12 samples give (22 / 10) * 10 - 1 = 19.
            if (_SamplesTaken > DS.nMaxDisplayReading)
            {
                DS.nMaxDisplayReading = (((int)(_SamplesTaken + 10) / 10) * MAX_SNAPSHOTS) - 1;
                DS.ResetTimeFormat();
            }

            // The time range likewise grows in whole tens of seconds: 23.4 s gives (23 + 10) / 10
            // * 10 = 30 s.
            if (DS.atsTimeStamps[_SamplesTaken].Ticks > DS.tsMaxDisplayTime.Ticks)
            {
                int nSeconds = (((int)(DS.atsTimeStamps[_SamplesTaken].Ticks / 10000000f) + 10) / 10) * MAX_SNAPSHOTS;
                DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, nSeconds, 0);
                DS.ResetTimeFormat();
            }

            _SamplesTaken++;
            m_Parent.m_if.Close();
        }

        private void TakeSnapShot()
        {
            // Make sure we would get condition race.
            if (Interlocked.Exchange(ref _TimerLock, 1) != 0)
            {
                // A timer tick holding the lock makes the snapshot return without storing
                // anything.
                return;
            }

            // Try and read all channels and get values
            // If all fails, do closing and exit this function
            if (this.m_Parent.m_if.ReadAllChannels() == false)
            {
                // Unable to read interface
                Stop();
            }
            else
            {
                // Reset file need saving flag
                DS.bDirty = true;

                // Do exit check - would be better outside loop but for belt and braces
                for (int i = 0; i < DS.anChannelMap.Length; i++)
                {
                    // Values come from the last reading each pictogram shows, not from a fresh
                    // interface value, so the stored sample matches the screen. Each mapped
                    // channel gets one value at _SamplesTaken.
                    int nChannel = DS.anChannelMap[i];

                    float fData = 0;
                    if (nChannel >= 0)
                    {
                        fData = _Pictogram.GetLastChannelValue(DS.NumChannels, i);
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChannel];
                        ci.fData[_SamplesTaken] = fData;
                        ci.nDataSize++;
                        DS.alChannelInfo[nChannel] = ci;
                    }
                }
                // The timestamp is the time elapsed since the run's start.
                DS.atsTimeStamps[_SamplesTaken] = System.DateTime.Now - DS.dtStartTime;

                // The display range grows exactly as in ForceSnapShot.
                if (_SamplesTaken > DS.nMaxDisplayReading)
                {
                    DS.nMaxDisplayReading = (((int)(_SamplesTaken + 10) / 10) * MAX_SNAPSHOTS) - 1;
                    DS.ResetTimeFormat();
                }

                if (DS.atsTimeStamps[_SamplesTaken].Ticks > DS.tsMaxDisplayTime.Ticks)
                {
                    int nSeconds = (((int)(DS.atsTimeStamps[_SamplesTaken].Ticks / 10000000f) + 10) / 10) * MAX_SNAPSHOTS;
                    DS.tsMaxDisplayTime = new TimeSpan(0, 0, 0, nSeconds, 0);
                    DS.ResetTimeFormat();
                }

                _SamplesTaken++;
            }

            // end our lock
            Interlocked.Exchange(ref _TimerLock, 0);
        }

        // ***************************************************************************
        // Methods that catch changes to the mode to allow information to be saved
        // ***************************************************************************


        // As a hacked item, it is preferable to call this start up code twice, otherwise
        // the minimum max counts do not work.
        public void StartCountingMode()
        {
            // Clears the channel map and sets both axis maxima from _BlockMaxCounts before the
            // sensors are read.
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                DS.anChannelMap[i] = -1;
            }

            _Pictogram.SuspendLayout();
            _Pictogram.RemoveAllPictograms();

            _Pictogram.XaxisScaleMax = _BlockMaxCounts[this._MaxCountsIndex];
            _Pictogram.YaxisScaleMax = _BlockMaxCounts[this._MaxCountsIndex];


            if (this.InitialRead() == true)
            {
                // Look through all the channels and find a SW_100, or a SW_EWSPP
                int SwitchesDetected;
                // Without a readable interface, layout resumes and nothing starts; with zero
                // switches nothing starts either.
                if (DetectPushSwitches(out SwitchesDetected) == false)
                {
                    _Pictogram.ResumeLayout();
                    return;
                }

                if (SwitchesDetected > 0)
                {
                    // Setup system
                    SetupCountingChannels();
                    RescaleConnectedSensors();
                    _CurrentMode = PictogramMode.IpCounting;
                    _Pictogram.RedrawAll();
                    _SelectedChannels = SwitchesDetected;

                    Start();
                }
            }
            _Pictogram.ResumeLayout();
        }

        private bool DetectPushSwitches(out int NoDetected)
        {
            // Clears every switch flag, then examines only the interface's channels A and B; every
            // other stored channel is emptied.
            NoDetected = 0;
            _SwitchPresent = new bool[8];

            if (this.InitialRead() == false)
            {
                return false;
            }

            string Name = default(string), Units = default(string);
            float RangeXMin = default(float), RangeXMax = default(float);
            int DPs = default(int);
            int SensorID = default(int);
            InterfaceBase.SensorClass Class = default(InterfaceBase.SensorClass);
            bool NoSensor = default(bool);

            // This array is constant through the system
            // It uses Hardware Enabled Channels only, regardless of the computer wizards
            // hence the use of Channel Choices

            this.m_Parent.m_if.GetCapabilities();
            int ChannelA = this.m_Parent.m_if.GetChannelANo();
            int ChannelB = this.m_Parent.m_if.GetChannelBNo();
            PictogramChannel PictoChannel;
            for (int i = 0; i < this._StoredChannels.Length; i++)
            {
                if (i != ChannelA && i != ChannelB)
                {
                    this._StoredChannels[i] = null;
                    continue;
                }

                // The interface is opened for each channel read.
                if (this.m_Parent.m_if.Open() == false)
                {
                    return false;
                }

                if (this.m_Parent.m_if.GetAnalogueChannelInfo(i, out Name, out Units,
                                                          out RangeXMin, out RangeXMax, out DPs,
                                                          out Class, out SensorID, out NoSensor) == false)
                {
                    return false;
                }
                this.m_Parent.m_if.Close();


                // Only these three sensor IDs count as push switches. A detected switch without a
                // stored channel gets a default one.
                if (SensorID == 105 || SensorID == 99 || SensorID == 317)
                {
                    NoDetected++;
                    _SwitchPresent[i] = true;

                    if (_StoredChannels[i] == null)
                    {
                        if (i == ChannelA)
                        {
                            PictoChannel = this.MakeNewPictogramObject(ChannelA, this._SensorDetails[ChannelA]);
                        }
                        else
                        {
                            PictoChannel = this.MakeNewPictogramObject(ChannelB, this._SensorDetails[ChannelB]);
                        }
                        this._StoredChannels[i] = PictoChannel;
                    }
                }
            }

            this.m_Parent.m_if.Close();
            return true;
        }

        private void SetupCountingChannels()
        {
            // Resets everything counting uses: pictograms, count arrays, colours, input channels
            // from the interface, counts, axis maxima from _BlockMaxCounts[0], DS data and the
            // edge buffers, so edges stored before are discarded.
            _Pictogram.RemoveAllPictograms();
            _Pictogram.ClearCountArrays();
            _ColorIndex = 0;


            _CurrentChannelA = this.m_Parent.m_if.GetChannelANo();
            _CurrentChannelB = this.m_Parent.m_if.GetChannelBNo();

            _ChannelA = this.m_Parent.m_if.GetChannelANo();
            _ChannelB = this.m_Parent.m_if.GetChannelBNo();

            this._CountValueA = 0;
            this._CountValueB = 0;

            // Setup Max Items
            _Pictogram.NoOfChannels = 0;
            _Pictogram.MaxPictograms = 0;

            _Pictogram.XaxisScaleMax = _BlockMaxCounts[0];
            _Pictogram.YaxisScaleMax = _BlockMaxCounts[0];

            // Add data setup for samples/interval
            DS.NewData(DS.DataModeType.Timestamp, 1000);
            _RawEdgeTimes = new double[_MaxEdges];
            _RawEdgeData = new byte[_MaxEdges];
            _NumRawEdges = 0;
            // The second DS.NewData call, with _MaxEdges, is the one that stays in effect.
            DS.NewData(DS.DataModeType.Timestamp, _MaxEdges);

            // setup channels from InterfaceBase numchannels

            InterfaceBase.Capabilities Cap = this.m_Parent.m_if.GetCapabilities();
            for (int i = 0; i < Cap.nNumChannels; i++)
            {
                // A channel is built only with a switch flag and a selected stored channel. The
                // check short-circuits, so a flagged channel must have a stored channel.
                if (this._SwitchPresent[i] == false || _StoredChannels[i].ChannelIsSelected == false)
                {
                    DS.anChannelMap[i] = -1;
                    continue;
                }

                // Add channel
                _Pictogram.NoOfChannels += 1;
                _Pictogram.MaxPictograms++;

                PictogramChannel pctemp = null;
                if (_StoredChannels[i] == null)
                {
                    pctemp = this.MakeNewPictogramObject(i, this._SensorDetails[i]);
                }

                // Mapped to the next DS channel, with overrides applied to the stored name and
                // sensor range.
                DS.anChannelMap[i] = DS.NumChannels;
                string chName = this._StoredChannels[i].ChannelListViewItem.Text;
                float min = this._SensorDetails[i].fRangeXMin;
                float max = this._SensorDetails[i].fRangeXMax;
                DS.Override_Override(DS.NumChannels, ref chName, ref min, ref max);

                DS.AppendChannelFull(chName, this._SensorDetails[i].strName,
                    this._SensorDetails[i].strUnits,
                    min, max,
                    this._SensorDetails[i].fRangeXMin, this._SensorDetails[i].fRangeXMax,
                    this._SensorDetails[i].nDps, this._SensorDetails[i].nSensorClass);

                if (_StoredChannels[i] == null)
                {
                    _Pictogram.AddPictogram(i.ToString(), pctemp.UnscaledImage, chName, this.GetNextChannelColor());
                }
                else
                {
                    // The pictogram is named by the stored channel number and uses its picture
                    // file and display name.
                    _Pictogram.AddPictogram(_StoredChannels[i].ChannelNumber.ToString(),
                        _StoredChannels[i].ImageFileName,
                        _StoredChannels[i].ChannelListViewItem.Text,
                        GetNextChannelColor());
                }
            }

            // Each input whose channel holds a switch is registered for counting on its own
            // channel.
            if (_SwitchPresent[_CurrentChannelA])
            {
                _Pictogram.AddChannelToCountArray(_CurrentChannelA, _CurrentChannelA);
            }

            if (_SwitchPresent[_CurrentChannelB])
            {
                _Pictogram.AddChannelToCountArray(_CurrentChannelB, _CurrentChannelB);
            }
        }
        // ---------------------------------------------------------------------------

        private void StartIpCounting()
        {
            // Needs channels, an open interface, pictogram mode and started timing; each failure
            // shows a message and closes the interface when it was opened.
            if (_SelectedChannels == 0)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("START_S1"));
                return;
            }
            if (m_Parent.m_if.Open() == false)
            {
                // Cannot open software
                RTLHelp.RTLMessageBoxShow(MT.LU("PICSTART_S1"));
                return;
            }
            if (m_Parent.m_if.IndicateProgramMode(InterfaceBase.ProgramMode.ProgramPictogram) == false)
            {
                // Cannot open software
                RTLHelp.RTLMessageBoxShow(MT.LU("PICSTART_S1"));
                m_Parent.m_if.Close();
                return;
            }

            if (m_Parent.m_if.Timing_Start() == false)
            {
                RTLHelp.RTLMessageBoxShow(MT.LU("PICSTART_S1"));
                m_Parent.m_if.Close();
                return;
            }
            DS.bRunning = true;
            // Samples restart from zero but raw edges are not cleared here, so a restart without a
            // new setup continues the same edge list.
            this._SamplesTaken = 0;
            m_Parent.SetToolbarAndMenuState();

            // The start time is set only when no edges exist, cut to the whole second as in
            // StartMeters.
            if (_NumRawEdges == 0)
            {
                DS.dtStartTime = new DateTime(DateTime.Now.Ticks / 10000000L * 10000000L);
            }
            m_Parent.SetDocumentTitleToTime();

            _CurrentMode = PictogramMode.IpCounting;
            _Pictogram.CurrentMode = PictogramMode.IpCounting;
            // Clients get the stored edges and the start notice.
            SSPictogramStartLogging_IpCounting();

            _SampleTimer = new System.Windows.Forms.Timer();
            _SampleTimer.Tick += new EventHandler(CountingTimerEvent);
            // Edges are polled every 50 ms, once straight away, while the machine is kept awake.
            _SampleTimer.Interval = 50;
            _SampleTimer.Enabled = true;
            _Pictogram.RedrawAll();

            CountingTimerEvent(this, new EventArgs());

            KeepAwake.Start();
        }
        // ---------------------------------------------------------------------------

        private void CountingTimerEvent(object sender, EventArgs e)
        {
            // Drains every pending edge in one tick, guarded against re-entry by _InEvent, which
            // every exit clears.
            if (this._InEvent)
            {
                return;
            }

            this._InEvent = true;
            bool dataFound = false;

            byte newdata = 0;
            double newtime = 0;

            while (true)
            {
                // A failed read stops counting and shows a message.
                if (m_Parent.m_if.Timing_ReadEdge(out dataFound, out newdata, out newtime) == false)
                {
                    Stop();
                    RTLHelp.RTLMessageBoxShow(MT.LU("LOGGING_S1"));

                    this._InEvent = false;
                    return;
                }

                if (dataFound == false)
                {
                    break;
                }

                DS.bDirty = true;

                // The buffer is checked before and after storing. The edge that fills it is still
                // stored and sent to clients, and the method stops before AddTimingData for it:
                // with 1999 edges stored, the next becomes the 2000th and ends the run.
                if (_NumRawEdges == _MaxEdges)
                {
                    Stop();
                    RTLHelp.RTLMessageBoxShow("The data storage is full.");

                    this._InEvent = false;
                    return;
                }

                _RawEdgeData[_NumRawEdges] = newdata;
                _RawEdgeTimes[_NumRawEdges] = newtime;
                _NumRawEdges++;

                // Each edge bumps the view's sample number and goes out to clients as a single
                // sample.
                _Pictogram.SampleNumber = _Pictogram.SampleNumber + 1;
                this.SSPictogramSendSample_IpCounting();

                // If we haven't run out of room yet
                if (_NumRawEdges == _MaxEdges)
                {
                    Stop();
                    RTLHelp.RTLMessageBoxShow("The data storage is full.");

                    this._InEvent = false;
                    return;
                }

                // AddTimingData returns false once the sample limit is hit, which also stops the
                // run.
                if(AddTimingData(newdata, newtime)==false)
                {
                    Stop();
                    this._InEvent = false;
                    return;
                }

                // We could release the cpu permanently here
                Thread.Sleep(1);
            }
            this._InEvent = false; 
        }
        // ---------------------------------------------------------------------------

        private bool AddTimingData(byte Data, double Time)
        {
            // Bit 0 of Data is input A and bit 1 input B: 0x03 means both high, 0x02 only B.
            bool anyTrigA = false;
            bool Ttrig_A = false;
            bool Ttrig_B = false;

            if ((Data & 0x01) > 0)
            {
                Ttrig_A = true;
            }
            else
            {
                Ttrig_A = false;
            }

            if ((Data & 0x02) > 0)
            {
                Ttrig_B = true;
            }
            else
            {
                Ttrig_B = false;
            }

            // A row is appended only when a pulse ended on either input.
            anyTrigA = SetTimingStates(Ttrig_A, Ttrig_B, Time);
            if (anyTrigA)
            {
                // Fill data
                DS.atsTimeStamps[_SamplesTaken] = _TimeStamp;

                // Every mapped channel gets a new row; A's channel takes A's pulse length and B's
                // channel B's, each 0 when that input did not just end a pulse. A pulse on A from
                // 1.2 s to 1.5 s gives A 0.3 and B 0 at time 1.35 s.
                int NoOfChannels = this.m_Parent.m_if.GetCapabilities().nNumChannels;
                for (int i = 0; i < NoOfChannels; i++)
                {
                    if (DS.anChannelMap[i] != -1)
                    {
                        int nChannel = DS.anChannelMap[i];
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChannel];
                        if (i == _ChannelA)
                        {
                            ci.fData[ci.nDataSize] = _ATransTime;
                        }
                        if (i == _ChannelB)
                        {
                            ci.fData[ci.nDataSize] = _BTransTime;
                        }
                        ci.nDataSize++;
                        DS.alChannelInfo[nChannel] = ci;
                    }
                }
                _SamplesTaken++;
                // Reaching _SetupNoOfSamples rows returns false, which ends the run.
                if (_SamplesTaken == _SetupNoOfSamples)
                {
                    return false;
                }
            }
            return true;
        }
        // ---------------------------------------------------------------------------

        private bool SetTimingStates(bool StatusA, bool StatusB, double Time)
        {
            bool AorBchanged = false;

            // The first edge's time becomes the zero point: a first edge at 52.0 s and the next at
            // 52.4 s give 0 and 0.4.
            if (_FirstEdge == true)
            {
                _EdgeStartTime = Time;
            }
            Time -= _EdgeStartTime;

            AorBchanged = SetAandBStates(StatusA, StatusB, Time);

            if (_FirstEdge == true)
            {
                _FirstEdge = false;
            }
            return (AorBchanged);
        }
        // ---------------------------------------------------------------------------

        private bool SetAandBStates(bool StatusA, bool StatusB, double Time)
        {
            bool bTransFound = false;
            // Pulse lengths are cleared on every call, so only an input that just fell reports
            // one.
            _ATransTime = 0;
            _BTransTime = 0;

            // An input without a channel (-1) is ignored.
            if (this._CurrentChannelA != -1)
            {
                switch (_AState)
                {
                    case StateType.S0:
                        // A high level starts a pulse and counts it at once, so counts move on the
                        // press rather than the release.
                        if (StatusA)
                        {
                            _ATempTime = Time;
                            _AState = StateType.S1;
                            this.IncrementChannelA();
                            _Pictogram.RedrawAll();
                        }
                        break;

                    case StateType.S1:
                        if (!StatusA)
                        {
                            // A low level ends the pulse: its length is the time spent high and
                            // the row's timestamp is its midpoint in 100 ns ticks. Rising at 2.0 s
                            // and falling at 2.6 s gives 0.6 s at 2.3 s, or 23,000,000 ticks.
                            _ATransTime = (float)(Time - _ATempTime);
                            double AverageTime = ((Time + _ATempTime) / 2);
                            _TimeStamp = new TimeSpan((long)(AverageTime * 1e7));
                            _AState = StateType.S0;
                            bTransFound = true;
                        }
                        break;
                }
            }
            if (_CurrentChannelB != -1)
            {
                switch (_BState)
                {
                    case StateType.S0:
                        if (StatusB)
                        {
                            _BTempTime = Time;
                            _BState = StateType.S1;
                            this.IncrementChannelB();
                            _Pictogram.RedrawAll();
                        }
                        break;

                    case StateType.S1:
                        if (!StatusB)
                        {
                            _BTransTime = (float)(Time - _BTempTime);
                            double AverageTime = ((Time + _BTempTime) / 2);
                            // If both inputs end a pulse on the same edge, B's midpoint is the one
                            // kept.
                            _TimeStamp = new TimeSpan((long)(AverageTime * 1e7));
                            _BState = StateType.S0;
                            bTransFound = true;
                        }
                        break;
                }
            }
            return bTransFound;
        }
        // ---------------------------------------------------------------------------

        private void RedrawEvent(object sender, EventArgs e)
        {
        }
        // ---------------------------------------------------------------------------

        /// <summary>
        /// This method is related to snapshot
        /// </summary>
        private void StopCounting()
        {
            // Disables the sample timer and stops the interface's timing; Stop does the rest.
            if (_SampleTimer != null)
            {
                _SampleTimer.Enabled = false;
            }
            m_Parent.m_if.Timing_Stop();
        }

        private void IncrementChannelA()
        {
            // Reads the shown count; at the axis top the axis is rescaled, which in pictogram and
            // block layouts may move counting to another channel and restart the shown value at 0.
            // The shown value then rises by one, as does the total. With a top of 10, block layout
            // shows 1 on the new channel, a bar graph shows 11.
            int AData = _Pictogram.GetCurrentValue(_CurrentChannelA);

            if (AData == GetScaleMax())
            {
                RescaleCountAxis(ref this._CurrentChannelA, ref AData);
            }

            _Pictogram.ShowReading(_CurrentChannelA, ++AData);
            _CountValueA++;
            DisplayCountStats();
        }
        // ---------------------------------------------------------------------------

        private void IncrementChannelB()
        {
            // Mirror of IncrementChannelA for input B.
            int BData = _Pictogram.GetCurrentValue(_CurrentChannelB);

            if (BData == GetScaleMax())
            {
                RescaleCountAxis(ref this._CurrentChannelB, ref BData);
            }

            _Pictogram.ShowReading(_CurrentChannelB, ++BData);
            _CountValueB++;
            DisplayCountStats();
        }
        // ---------------------------------------------------------------------------

        private int GetScaleMax()
        {
            // Horizontal layouts end at the X maximum and vertical ones at the Y maximum; any
            // other orientation falls back to MAX_SNAPSHOTS.
            switch (this._CurrentOrientation)
            {
                case ViewPictogram.Orientation.Horizontal:
                    return (int)this._Pictogram.XaxisScaleMax;

                case ViewPictogram.Orientation.Vertical:
                    return (int)this._Pictogram.YaxisScaleMax;

                default:
                    return MAX_SNAPSHOTS;
            }
        }
        // ---------------------------------------------------------------------------

        private void RescaleCountAxis(ref int ChannelToRescale, ref int CurrentValue)
        {
            // The view rescales by COUNT_CHANNEL_INCREMENT and may change the channel by ref.
            // Pictogram and block layouts register that channel for counting and restart the value
            // at zero, while bar graphs keep counting upward.
            this._Pictogram.RescaleForCounting(ref ChannelToRescale, COUNT_CHANNEL_INCREMENT);
            if (this.CurrentDisplayMode == ViewPictogram.DisplayMode.Pictogram || 
                this.CurrentDisplayMode == ViewPictogram.DisplayMode.BlockGraph)
            {
                this._Pictogram.AddChannelToCountArray(ChannelToRescale, ChannelToRescale);
                CurrentValue = 0; // Reset to Zero
            }
        }

        private void SetupCountingLayout(ViewPictogram.DisplayMode DisplayMode)
        {
            // Nothing to lay out without pictograms. Pictogram and block share one counting
            // layout, bar graphs have their own, and statistics are refreshed after.
            if (this._Pictogram.Pictograms.Count == 0)
            {
                return;
            }

            switch (DisplayMode)
            {
                case ViewPictogram.DisplayMode.Pictogram:
                case ViewPictogram.DisplayMode.BlockGraph:
                    this._Pictogram.SetupCountingForPictogram();
                    break;

                case ViewPictogram.DisplayMode.BarGraph:
                    this._Pictogram.SetupCountingForBarGraph();
                    break;
            }

            DisplayCountStats();
        }

        public void DisplayCountStats()
        {
            // Statistics need two channels in IpCounting; otherwise the text clears and the choice
            // returns to 0.
            if (_SelectedChannels < 2 || _CurrentMode != PictogramMode.IpCounting)
            {
                m_Parent.SetToolbarStatusText("");
                this._CountStatIndex = 0;
                return;
            }

            switch (_CountStatIndex)
            {
                case 0:
                    m_Parent.SetToolbarStatusText("");
                    break;
                case 1:
                    m_Parent.SetToolbarStatusText(String.Format(MT.LU("PICT_VAL_S2"), (this._CountValueA + this._CountValueB)));
                    break;
                case 2:
                    m_Parent.SetToolbarStatusText(String.Format(MT.LU("PICT_VAL_S3"), (this._CountValueA - this._CountValueB)));
                    break;
                case 3:
                    m_Parent.SetToolbarStatusText(String.Format(MT.LU("PICT_VAL_S4"), (this._CountValueB - this._CountValueA)));
                    break;
                case 4:
                    // Absolute difference: A 3 and B 7 give -4, shown as 4; zero stays 0.
                    int nDiff = (_CountValueA - _CountValueB);
                    if (nDiff < 1)
                    {
                        nDiff *= -1;
                    }
                    m_Parent.SetToolbarStatusText(String.Format(MT.LU("PICT_VAL_S5"), nDiff));
                    break;
                default:
                    return;
            }

        }
        // ---------------------------------------------------------------------------

        private bool RetrieveCountingData(InterfaceBase.RetrieveDataType nRetrieveData)
        {
            InterfaceBase.TimingRetrieveAction Action = default(InterfaceBase.TimingRetrieveAction);
            InterfaceBase.RetrieveTimingMode Mode = default(InterfaceBase.RetrieveTimingMode);
            float fParam1 = 0, fParam2 = 0, fParam3 = 0;
            int nParam1 = 0, nParam2 = 0, nParam3 = 0;

            // Counting state, a DS data set for _MaxEdges and a horizontal bar graph are set up
            // before anything is fetched.
            DS.nGraphAxis = DS.GraphAxisType.Reading;
            DS.NewData(DS.DataModeType.Timestamp, _MaxEdges);
            DS.bPreTriggerExists = false;

            _CurrentOrientation = ViewPictogram.Orientation.Horizontal;
            this.CurrentDisplayMode = ViewPictogram.DisplayMode.BarGraph;

            _CurrentMode = PictogramMode.IpCounting;

            _RawEdgeTimes = new double[_MaxEdges];
            _RawEdgeData = new byte[_MaxEdges];
            // Edge buffers are reset; retrieved edges go straight into DS channels rather than
            // into them.
            _NumRawEdges = 0;

            int NumEdges;
            System.DateTime StartTime;
            if (m_Parent.m_if.RetrieveDataSet_GetTimingInfo(out NumEdges, out StartTime))
            {
                // More edges than _MaxEdges are refused with a message, and the method ends with
                // false.
                if (NumEdges > _MaxEdges)
                {
                    RTLHelp.RTLMessageBoxShow(MT.LU("REMRET_S3"));
                }
                else
                {
                    // Correct startup time
                    DS.dtStartTime = StartTime;
                    if (m_Parent.m_if.RetrieveDataSet_GetTimingHeader(out Action, out Mode, out fParam1, out fParam2, out fParam3, out nParam1, out nParam2, out nParam3))
                    {
                        // Setup binary constants to seperate channels
                        byte btTInputAChannel = (byte)(1 << this.m_Parent.m_if.GetChannelANo());
                        byte btTInputBChannel = (byte)(1 << this.m_Parent.m_if.GetChannelBNo());


                        // Setup temp variables
                        double[] newtime = new double[NumEdges];
                        byte[] newdata = new byte[NumEdges];
                        for (int i = 0; i < NumEdges; i++)
                        {
                            if (!m_Parent.m_if.RetrieveDataSet_GetCountingSample(ref newtime[i], ref newdata[i]))
                            {
                                return false;
                            }
                        }

                        // Setup channel configuration
                        for (int i = 0; i < DS.anChannelMap.Length; i++)
                        {
                            DS.anChannelMap[i] = -1;
                        }

                        // Setup Counter Channels
                        this._SelectedChannels = 0;
                        switch (Mode)
                        {
                            case InterfaceBase.RetrieveTimingMode.A:
                                this._RetrievedSensorId = new int[1];
                                SetupCountingChannel(this.m_Parent.m_if.GetChannelANo());
                                break;

                            case InterfaceBase.RetrieveTimingMode.B:
                                this._RetrievedSensorId = new int[1];
                                SetupCountingChannel(this.m_Parent.m_if.GetChannelBNo());
                                break;

                            case InterfaceBase.RetrieveTimingMode.AB:
                                this._RetrievedSensorId = new int[2];
                                SetupCountingChannel(this.m_Parent.m_if.GetChannelANo());
                                SetupCountingChannel(this.m_Parent.m_if.GetChannelBNo());
                                break;
                        }


                        // Load Retrieved Data
                        int LoopCount = 0;
                        // Each edge adds one row: its time in ticks and, for each channel, 100
                        // when that input's bit is set and 0 when clear. With A on channel 0 and B
                        // on channel 2, 0x05 gives 100 to both.
                        foreach (byte cData in newdata)
                        {
                            // Get time
                            TimeSpan ei = new TimeSpan((long)(newtime[LoopCount] * 1e7));
                            DS.atsTimeStamps[LoopCount++] = ei;

                            switch (Mode)
                            {
                                case InterfaceBase.RetrieveTimingMode.A:
                                    ChannelInfo ii = (ChannelInfo)DS.alChannelInfo[0];
                                    if ((cData & btTInputAChannel) == btTInputAChannel)
                                    {
                                        ii.fData[ii.nDataSize] = 100.0f;
                                    }
                                    else
                                    {
                                        ii.fData[ii.nDataSize] = 0.0f;
                                    }
                                    ii.nDataSize++;
                                    DS.alChannelInfo[0] = ii;
                                    break;

                                case InterfaceBase.RetrieveTimingMode.B:
                                    ii = (ChannelInfo)DS.alChannelInfo[0];
                                    if ((cData & btTInputBChannel) == btTInputBChannel)
                                    {
                                        ii.fData[ii.nDataSize] = 100.0f;
                                    }
                                    else
                                    {
                                        ii.fData[ii.nDataSize] = 0.0f;
                                    }
                                    ii.nDataSize++;
                                    DS.alChannelInfo[0] = ii;
                                    break;

                                case InterfaceBase.RetrieveTimingMode.AB:
                                    ii = (ChannelInfo)DS.alChannelInfo[0];
                                    if ((cData & btTInputAChannel) == btTInputAChannel)
                                    {
                                        ii.fData[ii.nDataSize] = 100.0f;
                                    }
                                    else
                                    {
                                        ii.fData[ii.nDataSize] = 0.0f;
                                    }
                                    ii.nDataSize++;
                                    DS.alChannelInfo[0] = ii;

                                    ii = (ChannelInfo)DS.alChannelInfo[1];
                                    if ((cData & btTInputBChannel) == btTInputBChannel)
                                    {
                                        ii.fData[ii.nDataSize] = 100.0f;
                                    }
                                    else
                                    {
                                        ii.fData[ii.nDataSize] = 0.0f;
                                    }
                                    ii.nDataSize++;
                                    DS.alChannelInfo[1] = ii;
                                    break;
                            }
                        }
                        return true;
                    }
                }
            }

            // Unable to download - some error
            return false;
        }

        private void SetupCountingChannel(int Channel)
        {
            // Reads the retrieved channel's info, with its sensor ID going into the next slot of
            // _RetrievedSensorId, and picks title and postfix by whether the channel is input A or
            // B.
            int nChannelA = m_Parent.m_if.GetChannelANo();
            int nChannelB = m_Parent.m_if.GetChannelBNo();

            string strName = "";
            string strUnits = "";
            float fRangeMin = 0, fRangeMax = 0;
            int nDps = 0;
            InterfaceBase.SensorClass sc = default(InterfaceBase.SensorClass);

            m_Parent.m_if.RetrieveDataSet_GetAnalogueChannelInfo(Channel, out strName, out strUnits, out fRangeMin, out fRangeMax, out nDps, out sc, out this._RetrievedSensorId[_SelectedChannels]);

            string Title = "";
            string Postfix = "";

            if (Channel == nChannelA)
            {
                Title = MT.LU("CNT_TITLE_S1");
                Postfix = MT.LU("CNT_TITLE_S2") + " ";
            }
            else if (Channel == nChannelB)
            {
                Title = MT.LU("CNT_TITLE_S3");
                Postfix = MT.LU("CNT_TITLE_S4");
            }

            // A channel whose class is not push switch is stored as a counter named from postfix
            // and title, with units Counts, range 0 to 100 and one decimal place, and its sensor
            // ID becomes 319; a push switch keeps its own name, units and range with the title
            // appended.
            if (sc != InterfaceBase.SensorClass.ClassPushSwitch)
            {
                this._RetrievedSensorId[_SelectedChannels] = 319;
                DS.AppendChannel(Postfix + Title, "Counts", 0, 100, 1, InterfaceBase.SensorClass.ClassCounter);
            }
            else
            {
                DS.AppendChannel(strName + " " + Title, strUnits, fRangeMin, fRangeMax, nDps, sc);
            }
            // The interface channel maps to the next DS index.
            DS.anChannelMap[Channel] = _SelectedChannels++;
        }

        private void PostOpenCounting()
        {
            this._Pictogram.SuspendLayout();

            // Remove any data drawn
            this._Pictogram.RemoveAllPictograms();

            // Rebuilds counting from a loaded file: channels, counts and pictograms first, then
            // step tables and labels.
            _ColorIndex = 0;
            this._SelectedChannels = 0;
            this.SetupCountingFromFile();
            RescaleConnectedSensors();
            AddLabelsFromFile();

            this._Pictogram.ResumeLayout();
            this._Pictogram.RedrawAll();
        }

        private void SetupCountingFromFile()
        {
            // Setup new channel configuration
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                DS.anChannelMap[i] = -1;
            }

            this._SwitchPresent = new bool[8];
            _StoredChannels = new PictogramChannel[8];

            int j = 0;
            for (int i = 0; i < this._RequiredSensors.Length; i++)
            {
                if (this._RequiredSensors[i] != null)
                {
                    if (this._SensorIsSelected.Length > i)
                    {
                        this._SensorIsSelected[i] = true;
                        DS.anChannelMap[i] = j++;
                        _SelectedChannels++;
                        _SwitchPresent[i] = true;
                    }
                }
                else
                {
                    if (this._SensorIsSelected.Length > i)
                    {
                        this._SensorIsSelected[i] = false;
                    }
                    DS.anChannelMap[i] = -1;
                }
            }

            _Pictogram.NoOfChannels = _SelectedChannels;

            // Loaded counting data always shows as IpCounting.
            _CurrentMode = PictogramMode.IpCounting;
            this._Pictogram.CurrentMode = PictogramMode.IpCounting;

            // Overrides are read into an array with one slot per selected channel; a name override
            // there replaces the default name in the channel's details.
            DS.OverrideData[] NewOverrides = new DS.OverrideData[_SelectedChannels];
            DS.Override_GetOverrideArray(ref NewOverrides);

            int MaxSize = 0;
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    int ChannelNo = DS.anChannelMap[i];
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[ChannelNo];

                    if (ci.nDataSize > MaxSize)
                    {
                        MaxSize = ci.nDataSize;
                    }

                    SensorDetails sd = new SensorDetails();
                    sd.strName = ci.strDefaultName;
                    sd.strUnits = ci.strUnits;
                    sd.nDps = ci.nDps;
                    sd.fRangeXMin = ci.fDefaultMin;
                    sd.fRangeXMax = ci.fDefaultMax;
                    sd.nSensorClass = ci.nSensorClass;
                    sd.bIsNoSensor = false;
                    sd.nSensorID = 0;

                    if (ChannelNo < NewOverrides.Length)
                    {
                        if (NewOverrides[ChannelNo].strName != null)
                        {
                            sd.strName = NewOverrides[ChannelNo].strName;
                        }
                    }

                    _SensorDetails[i] = sd;

                    PictogramChannel pc = MakeNewPictogramObject(i, sd, _ImagesToLoad[i]);
                    _StoredChannels[i] = pc;
                }
            }

            this.AddCountingFromFile(_SelectedChannels);
        }

        private void AddCountingFromFile(int NoOfChannels)
        {
            // The first mapped channel becomes input A and the second input B, in interface order.
            // Each count is the number of rows above zero, which in saved counting data are the
            // rows where that input ended a pulse.
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    int ChanNo = DS.anChannelMap[i];
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[ChanNo];

                    if (this._ChannelA == -1)
                    {
                        this._ChannelA = i;
                        this._CurrentChannelA = i;
                        for (int j = 0; j < ci.nDataSize; j++)
                        {
                            if (ci.fData[j] > 0)
                            {
                                _CountValueA++;
                            }
                        }
                        this._Pictogram.AddChannelToCountArray(_CurrentChannelA, _CurrentChannelA);
                    }
                    else if (this._ChannelB == -1)
                    {
                        this._ChannelB = i;
                        this._CurrentChannelB = i;
                        for (int j = 0; j < ci.nDataSize; j++)
                        {
                            if (ci.fData[j] > 0)
                            {
                                _CountValueB++;
                            }
                        }
                        this._Pictogram.AddChannelToCountArray(_CurrentChannelB, _CurrentChannelB);
                    }

                    Image img = PictogramObjects.GetSensorImage(_ImagesToLoad[i]);
                    // Each mapped channel gets a pictogram named by interface channel, with the
                    // saved picture and the DS channel name.
                    _Pictogram.MaxPictograms += 1;
                    _Pictogram.AddPictogram(i.ToString(), img, ci.strName, this.GetNextChannelColor());
                }
            }

            // The layout for the current display is applied once every channel is in.
            SetupCountingLayout(_CurrentDisplay);
        }

        private void PostRetrieveCounting()
        {
            this._Pictogram.SuspendLayout();
            _Pictogram.RemoveAllPictograms();

            // Builds counting channels from retrieved DS data, with scales from default ranges.
            _ColorIndex = 0;
            SetupCountingFromRetrieve();
            this.RescaleRetrievedSensors();

            this._Pictogram.ResumeLayout();
            this._Pictogram.RedrawAll();
        }

        private void SetupCountingFromRetrieve()
        {
            this._SwitchPresent = new bool[8];
            this._SensorIsSelected = new bool[8];
            _StoredChannels = new PictogramChannel[8];

            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                // Every mapped channel is flagged as holding a switch.
                if (DS.anChannelMap[i] != -1)
                {
                    if (this._SensorIsSelected.Length > i)
                    {
                        this._SensorIsSelected[i] = true;
                        this._SwitchPresent[i] = true;
                    }
                }
            }

            _Pictogram.NoOfChannels = _SelectedChannels;
            _Pictogram.MaxPictograms = _SelectedChannels;

            _StoredChannels = new PictogramChannel[8];

            for (int i = 0; i < _SensorIsSelected.Length; i++)
            {
                _SensorIsSelected[i] = false;
            }

            string ImageFileName = null;
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    int ChannelNo = DS.anChannelMap[i];
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[ChannelNo];

                    SensorDetails sd = new SensorDetails();
                    sd.strName = ci.strDefaultName;
                    sd.strUnits = ci.strUnits;
                    sd.nDps = ci.nDps;
                    sd.fRangeXMin = ci.fDefaultMin;
                    sd.fRangeXMax = ci.fDefaultMax;
                    sd.nSensorClass = ci.nSensorClass;
                    sd.bIsNoSensor = false;
                    // Sensor IDs are looked up by DS index, the order SetupCountingChannel stored
                    // them in.
                    sd.nSensorID = this._RetrievedSensorId[ChannelNo];

                    _SensorDetails[i] = sd;

                    // The picture file for that ID is fetched, and the stored channel is built
                    // from it.
                    PictogramObjects.GetSensorImage(sd.nSensorID, ref ImageFileName);
                    PictogramChannel pc = MakeNewPictogramObject(i, sd, ImageFileName);
                    _StoredChannels[i] = pc;

                }
            }
            AddCountingFromRetrieve();
        }

        private void AddCountingFromRetrieve()
        {
            // The first mapped channel becomes A and the second B. Each count is the number of
            // rows holding 100, that is the edges where the input was high.
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    int nChannelNo = DS.anChannelMap[i];
                    ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[nChannelNo];

                    if (this._ChannelA == -1)
                    {
                        this._ChannelA = i;
                        this._CurrentChannelA = i;
                        for (int j = 0; j < ci.nDataSize; j++)
                        {
                            if (ci.fData[j] > 0)
                            {
                                _CountValueA++;
                            }
                        }
                        this._Pictogram.AddChannelToCountArray(_CurrentChannelA, _CurrentChannelA);
                    }
                    else if (this._ChannelB == -1)
                    {
                        this._ChannelB = i;
                        this._CurrentChannelB = i;
                        for (int j = 0; j < ci.nDataSize; j++)
                        {
                            if (ci.fData[j] > 0)
                            {
                                _CountValueB++;
                            }
                        }
                        this._Pictogram.AddChannelToCountArray(_CurrentChannelB, _CurrentChannelB);
                    }
                }
            }


            // Pictograms here are named by DS index, not by interface channel.
            _Pictogram.MaxPictograms = _SelectedChannels;
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (DS.anChannelMap[i] != -1)
                {
                    _Pictogram.AddPictogram(DS.anChannelMap[i].ToString(),
                        _StoredChannels[i].UnscaledImage,
                        _StoredChannels[i].DetailsOfSensor.strName,
                        GetNextChannelColor());
                }
            }

            // Retrieved counts always show as horizontal bar graphs.
            _CurrentOrientation = ViewPictogram.Orientation.Horizontal;
            CurrentDisplayMode = ViewPictogram.DisplayMode.BarGraph;
            SetupCountingLayout(this.CurrentDisplayMode);
        }
        // ---------------------------------------------------------------------------

        private void CountingMode_MouseDown(object sender, MouseEventArgs e)
        {
            // Handles a left click on a pictogram that is not selected; when its count has reached
            // the axis maximum for the current orientation, that axis grows by 5.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            ViewSubPictogram vsp = sender as ViewSubPictogram;
            if(vsp.PictogramSelected)
            {
                return;
            }

            float fSize = 0;
            if (this._Pictogram.GraphOrientation == ViewPictogram.Orientation.Horizontal)
            {
                fSize = this._Pictogram.XaxisScaleMax;
            }
            else
            {
                fSize = this._Pictogram.YaxisScaleMax;
            }

            int CurrentValue = _Pictogram.GetCurrentValue(Convert.ToInt32(vsp.Name));
            if (CurrentValue == (int)fSize)
            {
                if (this._Pictogram.GraphOrientation == ViewPictogram.Orientation.Horizontal)
                {
                    this._Pictogram.XaxisScaleMax += 5;
                }
                else
                {
                    this._Pictogram.YaxisScaleMax += 5;
                }
            }

            Control.ControlCollection Channels = _Pictogram.Pictograms;
            foreach (object o in Channels)
            {
                ViewSubPictogram current = (ViewSubPictogram)o;
                _Pictogram.RedrawAll();
            }
        }

        private void SortDataBySampleNumber()
        {
            // Rebuilds in sample order: for each sample, each mapped and selected channel takes
            // the next copy from _OriginalSnapShots, gets back the labels at the same index and
            // shows the DS value for that sample.
            int nIndex = -1;
            float DataOut = 0;
            _Pictogram.RemoveAllPictograms();
            _Pictogram.RedrawAll();
            for (int i = 0; i < _SamplesTaken; i++)
            {
                for (int j = 0; j < DS.anChannelMap.Length; j++)
                {
                    if (DS.anChannelMap[j] >= 0)
                    {
                        if (_SensorIsSelected[j])
                        {
                            ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[DS.anChannelMap[j]];
                            ReScaleValue(j, ci.fData[i], out DataOut);

                            ViewSubPictogram current = _OriginalSnapShots[++nIndex];
                            _Pictogram.AddPictogram(current.Name, current.ChannelImage, current.Title, current.ChannelColor);

                            ViewSubPictogram Temp = (ViewSubPictogram)_Pictogram.Pictograms[_Pictogram.Pictograms.Count - 1];
                            if (this._AllLabelDetails != null)
                            {
                                if (this._AllLabelDetails[nIndex] != null)
                                {
                                    foreach (ViewSubPictogram.LabelDetails ld in this._AllLabelDetails[nIndex])
                                    {
                                        Temp.AddLabel(ld);
                                    }
                                }
                            }

                            _Pictogram.ShowReading(Convert.ToInt32(current.Name), ci.fData[i], DataOut, ci.nDps, ci.strUnits);
                        }
                    }
                }
            }

            // One sample gets a divider above every pictogram but the first; more samples get one
            // at each sample group, so 12 pictograms over 4 samples give groups of 3 with dividers
            // at 3, 6 and 9.
            if (_SamplesTaken == 1)
            {
                SetDividerLines(DividerMode.Standard, _Pictogram.Pictograms.Count, 1);
            }
            else
            {
                SetDividerLines(DividerMode.SortBySampleNo, _Pictogram.Pictograms.Count / _SamplesTaken, _SamplesTaken);
            }

            _Pictogram.RedrawAll();
        }

        private void SortDataBySensor(DialogSortData.SortOrder Order)
        {
            // No order regroups the samples by channel unchanged; the other two orders sort each
            // channel's values.
            if (Order == DialogSortData.SortOrder.None)
            {
                SortDataBySampleOrder();
            }
            else if (Order == DialogSortData.SortOrder.MinMax)
            {
                SortDataByOrder(DialogSortData.SortOrder.MinMax);
            }
            else if (Order == DialogSortData.SortOrder.MaxMin)
            {
                SortDataByOrder(DialogSortData.SortOrder.MaxMin);
            }
        }

        private void SortDataBySampleOrder()
        {
            // Regroups by channel: channel position i takes copies i, i + S, i + 2S and so on,
            // where S is _SelectedChannels, so with 3 channels and 4 samples channel 0 takes
            // copies 0, 3, 6 and 9.
            _Pictogram.RemoveAllPictograms();
            _Pictogram.RedrawAll();
            int j;
            for (int i = 0; i < this._SelectedChannels; i++)
            {
                // The title comes from the stored channel whose DS index is i, found by reverse
                // lookup, and appears only on the first pictogram of the group.
                int ChannelIndex = this.FindChannelLocation(i);
                string ChannelTitle = this._StoredChannels[ChannelIndex].ChannelListViewItem.Text;

                j = i;
                for (int k = 0; k < this._SamplesTaken; k++)
                {
                    ViewSubPictogram vsp = this._OriginalSnapShots[j];
                    if (k == 0)
                    {
                        _Pictogram.AddPictogram(vsp.Name, vsp.ChannelImage, ChannelTitle, vsp.ChannelColor);
                    }
                    else
                    {
                        _Pictogram.AddPictogram(vsp.Name, vsp.ChannelImage, "", vsp.ChannelColor);
                    }

                    ViewSubPictogram Temp = (ViewSubPictogram)_Pictogram.Pictograms[_Pictogram.Pictograms.Count - 1];
                    if (this._AllLabelDetails[j] != null)
                    {
                        foreach (ViewSubPictogram.LabelDetails ld in this._AllLabelDetails[j])
                        {
                            Temp.AddLabel(ld);
                        }
                    }

                    // Values shown are those held by the copy, not reread from DS.
                    _Pictogram.ShowReading(Convert.ToInt32(vsp.Name), vsp.CurrentRealValue,
                    (float)vsp.CurrentArbValue, vsp.DecimalPlaces, vsp.Units);
                    j += _SelectedChannels;
                }
            }

            // Dividers separate channel groups: with 4 samples they sit at 4 and 8.
            if (_SamplesTaken == 1)
            {
                SetDividerLines(DividerMode.Standard, _Pictogram.Pictograms.Count, 1);
            }
            else
            {
                SetDividerLines(DividerMode.SortBySampleOrder, _Pictogram.Pictograms.Count / _SamplesTaken, _SamplesTaken);
            }

            _Pictogram.RedrawAll();
        }

        private void SortDataByOrder(DialogSortData.SortOrder Order)
        {
            // Per mapped and selected channel, sorts its first _SamplesTaken values and adds one
            // pictogram per value, named by running position; picture and colour come from that
            // channel's entry in the first sample set.
            _Pictogram.RemoveAllPictograms();
            _Pictogram.RedrawAll();

            float[] SortedData;
            int j = 0;
            float DataOut = 0;

            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                int ChanNo = DS.anChannelMap[i];

                if (ChanNo >= 0)
                {
                    if (this._SensorIsSelected[i] == true)
                    {
                        ChannelInfo ci = (ChannelInfo)DS.alChannelInfo[ChanNo];

                        SortFloatArray(ci.fData, _SamplesTaken, Order, out SortedData);
                        bool[] SampleUsed = new bool[SortedData.Length];

                        for (int k = 0; k < SortedData.Length; k++)
                        {
                            ViewSubPictogram vsp = this._OriginalSnapShots[ChanNo];

                            if (k == 0)
                            {
                                _Pictogram.AddPictogram((k + j).ToString(), vsp.ChannelImage, this._SensorDetails[i].strName, vsp.ChannelColor);
                            }
                            else
                            {
                                _Pictogram.AddPictogram((k + j).ToString(), vsp.ChannelImage, "", vsp.ChannelColor);
                            }

                            ViewSubPictogram Temp = (ViewSubPictogram)_Pictogram.Pictograms[_Pictogram.Pictograms.Count - 1];
                            // Labels follow each value to its sorted place: FindSampleIndex gives
                            // the original sample, and the label index is sample *
                            // _SelectedChannels + DS channel. Values 5, 2, 9 sorted MinMax become
                            // 2, 5, 9, taken from samples 1, 0 and 2.
                            int nSample = FindSampleIndex(ci.fData, SortedData[k], SampleUsed);
                            int nLabelIndex = nSample * this._SelectedChannels + ChanNo;
                            if (nSample >= 0 && this._AllLabelDetails[nLabelIndex] != null)
                            {
                                foreach (ViewSubPictogram.LabelDetails ld in this._AllLabelDetails[nLabelIndex])
                                {
                                    Temp.AddLabel(ld);
                                }
                            }

                            ReScaleValue(i, SortedData[k], out DataOut);
                            _Pictogram.ShowReading(k + j, SortedData[k], DataOut, this._SensorDetails[i].nDps, this._SensorDetails[i].strUnits);
                        }
                        // The running name advances by one sample count per channel.
                        j += this._SamplesTaken;
                    }
                }
            }

            if (_SamplesTaken == 1)
            {
                SetDividerLines(DividerMode.Standard, _Pictogram.Pictograms.Count, 1);
            }
            else
            {
                SetDividerLines(DividerMode.SortBySampleOrder, _Pictogram.Pictograms.Count / _SamplesTaken, _SamplesTaken);
            }

            _Pictogram.RedrawAll();
        }

        private void SortFloatArray(float[] RawData, int NoOfElements, DialogSortData.SortOrder Order, out float[] SortedData)
        {
            // Copies the first NoOfElements values and sorts the copy: MinMax ascending, MaxMin by
            // reversed comparison, None unchanged. float.CompareTo ranks NaN below every number,
            // so NaN values come first ascending and last descending.
            SortedData = new float[NoOfElements];
            List<float> Items = new List<float>(NoOfElements);
            for (int i = 0; i < NoOfElements; i++)
            {
                Items.Add(RawData[i]);
            }

            if (Order == DialogSortData.SortOrder.MinMax)
            {
                Items.Sort();
            }
            else if (Order == DialogSortData.SortOrder.MaxMin)
            {
                Items.Sort(delegate(float x, float y)
                {
                    return y.CompareTo(x);
                });
            }

            SortedData = Items.ToArray();
        }

        private int FindSampleIndex(float[] RawData, float Value, bool[] Used)
        {
            // Returns the first unused position holding Value and marks it used, so duplicates map
            // to different samples: 4, 4 give 0 then 1. Equals matches NaN with NaN, which == does
            // not. -1 when no unused match is left.
            for (int i = 0; i < Used.Length; i++)
            {
                if (!Used[i] && RawData[i].Equals(Value))
                {
                    Used[i] = true;
                    return i;
                }
            }
            return -1;
        }

        private int FindChannelLocation(int Number)
        {
            // Reverse of DS.anChannelMap: the interface channel whose DS index is Number, or -1.
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                if (Number == DS.anChannelMap[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private void SetDividerLines(DividerMode Mode, int NoOfChannels, int NoOfSamples)
        {
            // Every divider is cleared first, then top dividers mark the start of each group.
            foreach (ViewSubPictogram vs in this._Pictogram.Controls)
            {
                vs.ShowTopDivider = false;
                vs.ShowBottomDivider = false;
            }
            int i = 0;

            switch (Mode)
            {
                case DividerMode.Standard:
                    // Standard: every pictogram after the first.
                    for (; i < NoOfChannels; i++)
                    {
                        if (i != 0)
                        {
                            ViewSubPictogram vsp = (ViewSubPictogram)this._Pictogram.Controls[i];
                            vsp.ShowTopDivider = true;
                        }
                    }
                    break;

                case DividerMode.SortBySampleNo:
                    // SortBySampleNo: groups of NoOfChannels, so 3 channels over 4 samples mark 3,
                    // 6 and 9.
                    for (int j = 0; j < NoOfSamples; j++)
                    {
                        if (j == 0)
                        {
                            i += NoOfChannels;
                        }
                        else
                        {
                            ViewSubPictogram vsp = (ViewSubPictogram)this._Pictogram.Controls[i];
                            vsp.ShowTopDivider = true;
                            i += NoOfChannels;
                        }
                    }
                    break;

                case DividerMode.SortBySampleOrder:
                    // SortBySampleOrder: groups of NoOfSamples, so 3 channels over 4 samples mark
                    // 4 and 8.
                    for (int j = 0; j < NoOfChannels; j++)
                    {
                        if (j == 0)
                        {
                            i += NoOfSamples;
                        }
                        else
                        {
                            ViewSubPictogram vsp = (ViewSubPictogram)this._Pictogram.Controls[i];
                            vsp.ShowTopDivider = true;
                            i += NoOfSamples;
                        }
                    }
                    break;
            }
        }
    }
}
