/*
 * Shows a two-page options dialog that changes a pictogram graph's background colour and lets the
 * user override each sensor channel's name, minimum, maximum and picture. The colour radio buttons
 * write straight to the live ViewPictogram. Closing without OK calls the same handler with the
 * button that was checked at start, which puts the original colour back. The sensor grid is
 * rebuilt from the override array, the sensor details and DS.anChannelMap each time its page is
 * selected. Cell edits, reset buttons and image picks write back into those same arrays, set the
 * changed flag and refresh the scale column. OverrideData, SetDefaults and UserImages must be
 * supplied before the dialog is shown, because the grid and the image picker read them; results
 * are left in OverrideData, SensorsChanged and NewImageIndex.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using JalreNex;

namespace EasySense_Software
{
    public class DialogDisplayOptionsPrimary : MIRORIA_Dialog
    {
        //-------------------------------------------------------------
        // ENUMERATOR TO DEFINE TABS
        //-------------------------------------------------------------
        public enum Tabs
        {
            /// <summary>
            /// The Load handler casts these values to int and uses them as the tab page index, so
            /// BackGroundTab must stay 0 and SensorTab 1 to match the order the pages are added to
            /// the tab control.
            /// </summary>
            BackGroundTab,
            SensorTab
        }

        private const float COLUMN_TEXT_MARGIN = 50f;   // Pixels
        private const string OverridenIndicator = "* "; // Appended to the displayed value if overridden

//*************************************************************
// DATA METHODS
//*************************************************************
        //-------------------------------------------------------------
        // VARIABLE DECLARATION
        //-------------------------------------------------------------

        // Declared outside a function in this file
        private ViewPictogram _Pictograph;                  //Reference to graph object

        /// <summary>
        /// This is the radio button that was checked when the dialog opened; on a non-OK close it
        /// is passed as the sender to the colour handler to restore that colour.
        /// </summary>
        private RadioButton  _OrginalGraphColor;        // Used to restore graph on cancel
        /// <summary>
        /// This array is indexed by channel location (the loop index x in RedrawSensorTab, or the
        /// result of FindChannelLocation), not by grid row.
        /// </summary>
        private Mode_Pictogram.SensorDetails[] _SensorDetails;      // Contains the current range and names
        /// <summary>
        /// This array is indexed by grid row, which is the mapped channel; a NaN fMin or fMax, or a
        /// null strName, means no override, so the sensor's own value is shown.
        /// </summary>
        private DS.OverrideData[] _OverrideDataArray;    // Current custom Min Max settings
        private float[] _DefaultMin;                    // Default Min for selected mode
        private float[] _DefaultMax;                    // Default Max for selected mode

        /// <summary>
        /// This array is indexed by grid row, the same as the override array, and is read for every
        /// number the grid formats.
        /// </summary>
        private int[] _DecimalPlaces;                   // Gets for each sensor by the calling program
        /// <summary>
        /// This list is indexed by grid row; picking a picture replaces the entry in place, so the
        /// change lands in the list the caller passed to SetDefaults.
        /// </summary>
        private ImageList _SensorImages;                // Gets images to use as per defined IP method
        /// <summary>
        /// This flag is only ever set to true here, by a name, min or max edit, a reset, or an
        /// image pick.
        /// </summary>
        private bool _SensorsChanged = false;   // Flag to indicate if the sensors have changed

        /// <summary>
        /// Defaults to the sensor page unless the constructor is given another tab.
        /// </summary>
        private Tabs _InitialTab = Tabs.SensorTab;      // Initial tab to display
        private ImageList _UserImages;      // Available images
        /// <summary>
        /// Holds eight slots, one per channel location; -1 means no new picture was chosen,
        /// otherwise the value is an index into UserImages.
        /// </summary>
        private int[] _NewImageIndex = { -1, -1, -1, -1, -1, -1, -1, -1 };  //Holds new image index

        // Names of the background colour buttons, in graph colour index order
        private string[] BackColorButton = {"ParrotButton","RoseButton","LavenderButton","WhiteButton","TurquoiseButton","GreenButton"};

	    /// <summary>
	    /// The getter returns the same array reference that was set, so edits made in the dialog
	    /// are already visible to whoever set it.
	    /// </summary>
	    public DS.OverrideData[] OverrideData
	    {
            // Allow the setting or retrieval of various override values
		    get {return _OverrideDataArray;}
		    set {_OverrideDataArray = value;}
	    }

	    /// <summary>
	    /// This is read-only from outside; it reports whether any grid edit, reset or image pick
	    /// happened while the dialog was open.
	    /// </summary>
	    public bool SensorsChanged
	    {
            // Allow querying if any sensor modipluations are done
		    get {return _SensorsChanged;}
	    }

        /// <summary>
        /// This property mirrors the checkbox directly, so it can be set before the dialog is
        /// shown.
        /// </summary>
        public bool DisplayRealValues
        {
            // Gets or sets the state of the Display Real Values checkbox
            get {return ValuesUnitsBox.Checked;}
            // Unlike the checkbox handler, this setter only enables or disables the decimals box
            // and leaves its checked state as it is.
            set
            {
                ValuesUnitsBox.Checked = value;
                DecimalsBox.Enabled = value;
            }  
        }

        public bool DisplayDecimals
        {
            // Gets or sets the state of the Decimals checkbox
            get {return DecimalsBox.Checked;}
            set {DecimalsBox.Checked = value;}
        }

        /// <summary>
        /// This list must be set before an image cell is double-clicked, because the picker is
        /// filled from it and the chosen index refers into it.
        /// </summary>
        public ImageList UserImages
        {
            set { _UserImages = value;}
        }

        /// <summary>
        /// This returns the live array; entries still at -1 were not changed.
        /// </summary>
        public int[] NewImageIndex
        {
            get { return _NewImageIndex;}
        }

//*************************************************************
// FUNCTION METHODS
//*************************************************************

        //--------------------------------------------------------------
        public DialogDisplayOptionsPrimary(ViewPictogram Pictograph, Mode_Pictogram.SensorDetails[] SensorDetails, Mode_Pictogram.PictogramMode CurrentMode,
                                           Tabs TabToDisplay)
        {
            // Constructs the form
            //--------------------------------------------------------------
            //  Parameters:
            //      ViewPictogram Pictograph:               Graph object pointer
            //      Mode_Pictogram.SensorDetails[] SensorDetails:    Has a list of sensors, their scales, and names
            //      PictMode CurrentMode:                   Used to determine which menus to display
            //      Tabs TabToDisplay                       Selects which tab is to be displayed
            //--------------------------------------------------------------
            InitializeComponent();

            SetLanguageOverride(new MessageSetting[]
            {
                // Tab Strip
                new MessageSetting(this,                "DLG_DOP_TITLE"),
                new MessageSetting(OkButton,            "DLG_PDOP_S1"),
                new MessageSetting(CancelButton,        "DLG_PDOP_S2"),
                new MessageSetting(BackGroundTab,       "DLG_PDOP_T1_S1"),
                new MessageSetting(BackColorGroupBox,   "DLG_PDOP_T1_S2"),
                new MessageSetting(ScaleTab,            "DLG_PDOP_T2_S1"),
                new MessageSetting(RangeResetButton,    "DLG_PDOP_T2_S2"),
                new MessageSetting(NameResetButton,     "DLG_PDOP_T2_S9"),
                new MessageSetting(ValuesUnitsBox,      "DLG_PDOP_T2_S3"),
                new MessageSetting(DecimalsBox,         "DLG_PDOP_T2_S4")
            });

            // Only the reference is kept, so colour clicks change the caller's graph at once.
            _Pictograph = Pictograph;       // Assign pictograph reference
            _SensorDetails = SensorDetails; // Assign Sensor Details reference
            _InitialTab = TabToDisplay;     // Determine which tab to display

			// SetupBackgroundTab reads _Pictograph, so it has to run after the reference is
			// stored.
			SetupBackgroundTab();
            // When this removes the sensor page, the grid is never drawn.
            SetVisibleTabs(CurrentMode);
            // Selecting the sensor page through this handler is what builds the grid, including
            // the selection made in the Load handler.
            DisplayTabControl.SelectedIndexChanged += new EventHandler(DisplayTabControl_SelectedIndexChanged );
            ValuesUnitsBox.CheckStateChanged += new System.EventHandler(ValuesUnitsBox_CheckedChanged);
            RangeResetButton.Click +=new EventHandler(RangeResetButton_Click );
            // The initial tab is applied in Load rather than here, once the form is about to
            // appear.
            this.Load += new EventHandler(DialogDisplayOptionsPrimary_Load);
        }

        //--------------------------------------------------------------
        private void DialogDisplayOptionsPrimary_Load(object sender, EventArgs e)
        {
            // Shows the appropriate tab and hooks up the grid events
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------

            DisplayTabControl.SelectedIndex = (int)_InitialTab; // Show the appropriate tab

            // Fire off the appropriate event if clicked on a cell
            SensorGridView.CellValidated += new DataGridViewCellEventHandler(SensorGridView_CellValidated);
            // The grid handlers are attached only after the initial tab selection, so a grid
            // rebuild triggered by that selection runs before they are in place.
            SensorGridView.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(SensorGridView_CellMouseDoubleClick);
        }

        //--------------------------------------------------------------
        private void SetupBackgroundTab()
        {
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------

			// Assign event handlers
			ParrotButton.Click +=new EventHandler(BackGroundButton_Clicked );
			RoseButton.Click +=new EventHandler(BackGroundButton_Clicked );
			LavenderButton.Click +=new EventHandler(BackGroundButton_Clicked );
			WhiteButton.Click +=new EventHandler(BackGroundButton_Clicked );
			TurquoiseButton.Click +=new EventHandler(BackGroundButton_Clicked );
			GreenButton.Click +=new EventHandler(BackGroundButton_Clicked );
			
            // Display Selection
			Control[] controls = BackGroundTab.Controls.Find(BackColorButton[(int)_Pictograph.GraphColorIndex], true);
			// The graph's colour index picks a name from BackColorButton by position; for example,
			// index 3 gives "WhiteButton". Find searches nested controls, and the first match is
			// taken.
			RadioButton rdo = (RadioButton) controls[0];
			rdo.Checked  = true;
			// This is remembered so that a non-OK close can restore this colour.
			_OrginalGraphColor = rdo;
        }

        //--------------------------------------------------------------
        private void SetVisibleTabs(Mode_Pictogram.PictogramMode CurrentMode)
        {
            // Sets up the tabs based on what mode is being used
            //--------------------------------------------------------------
            //  Parameters: current sesor mode being used
            //--------------------------------------------------------------

            // If it's IP Counting then remove the second tab
            if (CurrentMode == Mode_Pictogram.PictogramMode.IpCounting)
            {
                // Page 1 is the sensor scale page, because it is the second page added in
                // InitializeComponent.
                TabControl.TabPageCollection Tb = DisplayTabControl.TabPages;
                Tb.RemoveAt(1);
            }
        }

        //--------------------------------------------------------------
        private void BackGroundButton_Clicked(object sender, System.EventArgs e)
        {
            // Handles clicking of the groups radio buttons
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------
			if(sender == ParrotButton ) {_Pictograph.GraphSurfaceColor = ViewPictogram.GraphColor.Parrot;}
			else if(sender == RoseButton ) {_Pictograph.GraphSurfaceColor = ViewPictogram.GraphColor.Rose;}
			else if(sender == LavenderButton ) {_Pictograph.GraphSurfaceColor = ViewPictogram.GraphColor.Lavender;}
			else if(sender == WhiteButton ) {_Pictograph.GraphSurfaceColor = ViewPictogram.GraphColor.White;}
			else if(sender == TurquoiseButton ) {_Pictograph.GraphSurfaceColor = ViewPictogram.GraphColor.Turquoise;}
			else if(sender == GreenButton ) {_Pictograph.GraphSurfaceColor = ViewPictogram.GraphColor.Green;}
        }

        //--------------------------------------------------------------
        private void RedrawSensorTab()
        {
            // Redraw the tab that is displaying the sensor information
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------

            // Create Headers
            SensorGridView.Columns.Clear();
            // The false argument makes the cells hold Image values rather than icons; this column
            // shows each channel's picture and is the one the double-click handler acts on.
            DataGridViewImageColumn imgColumn = new DataGridViewImageColumn(false);
            imgColumn.HeaderText = MT.LU("DLG_PDOP_T2_S10");
            SensorGridView.Columns.Add(imgColumn);
            // Column order (picture, scale, name, min, max) is relied on by every Cells[n] index
            // and by the column switch in the validation handler.
            SensorGridView.Columns.Add("SensorScale", MT.LU("DLG_PDOP_T2_S5"));
            SensorGridView.Columns.Add("SensorName", MT.LU("DLG_PDOP_T2_S6"));
            SensorGridView.Columns.Add("SensorMin", MT.LU("DLG_PDOP_T2_S7"));
            SensorGridView.Columns.Add("SensorMax", MT.LU("DLG_PDOP_T2_S8"));
            
            // Widths are fixed because the designer disallows column resizing.
            SensorGridView.Columns[0].Width = 68;
            SensorGridView.Columns[1].Width = 68;
            SensorGridView.Columns[2].Width = 178;
            SensorGridView.Columns[3].Width = 68;
            SensorGridView.Columns[4].Width = 68;

            // The picture and scale columns are read-only, and the validation handler returns
            // early for read-only columns.
            SensorGridView.Columns[0].ReadOnly = true;
            SensorGridView.Columns[1].ReadOnly = true;

            // Have no selection of the pictograph scale
            SensorGridView.Columns[1].DefaultCellStyle.SelectionForeColor = Color.Black;
            // Selecting a scale cell therefore looks the same as an unselected one.
            SensorGridView.Columns[1].DefaultCellStyle.SelectionBackColor = Color.White;

            // Create rows
            SensorGridView.Rows.Add(8);

            // Set the Font of the header row
            SensorGridView.ColumnHeadersDefaultCellStyle.Font = new Font("Microsoft San Serif", 12);

            // Format the grids cells
            foreach(DataGridViewColumn ByColumn in SensorGridView.Columns)
            {
                // Font and sort mode are set after all five columns exist, so every column gets
                // them.
                ByColumn.DefaultCellStyle.Font = new Font("Microsoft San Serif", 12);
                ByColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // Set the height the rows
            foreach(DataGridViewRow ByRow in SensorGridView.Rows)
            {
                // Rows have a fixed height; the designer disallows row resizing.
                ByRow.Height = 25;
            }
            
            // Insert blank image placeholders to get rows to display cell on
            Image blankImage;
            foreach (DataGridViewRow ByRow in SensorGridView.Rows)
            {
                // Each row gets its own blank 32x32 bitmap, so rows with no sensor or no mapping
                // still show an image cell.
                blankImage = new Bitmap(32, 32);
                ByRow.Cells[0].Value = blankImage;
            }

            // Go through each sensor
            for(int x = 0; x < 8; x++)
            {
                // If it's got a sensor and not been remapped
                if(!_SensorDetails[x].bIsNoSensor && DS.anChannelMap[x] != -1)
                {
                    // Find correct grid row
                    DataGridViewRow ByRow = SensorGridView.Rows[DS.anChannelMap[x]];
                    // The grid row and the picture index are the mapped channel, while the sensor
                    // details stay indexed by x.
                    ByRow.Cells[0].Value = _SensorImages.Images[DS.anChannelMap[x]];

                    // Get the index
                    int Index = DS.anChannelMap[x];

                    // Determine the new min and max
                    float newMin, newMax;
                    // Min and max are resolved separately, so one can be overridden while the
                    // other keeps the sensor default.
                    if(float.IsNaN(_OverrideDataArray[Index].fMin))
                    {
                        // Get default values
                        newMin = _SensorDetails[x].fRangeXMin;
                    }
                    else
                    {
                        // Use user override values
                        newMin = _OverrideDataArray[Index].fMin;
                    }
                    if(float.IsNaN(_OverrideDataArray[Index].fMax ) )
                    {
                        newMax = _SensorDetails[x].fRangeXMax ;
                    }
                    else
                    {
                        newMax = _OverrideDataArray[Index].fMax;
                    }

                    // Update the scale
                    float value = (newMax - newMin) / 10;
                    // The scale is one tenth of the span; for example, min 0 and max 50 give 5,
                    // shown as "= 5" with that row's decimal places.
                    ByRow.Cells[1].Value = "= " + DS.fToS(value, _DecimalPlaces[Index]);

                    // A null name means no custom name, so the sensor's own name is shown.
                    if(_OverrideDataArray[Index].strName == null )
                    {
                        ByRow.Cells[2].Value = _SensorDetails[x].strName;
                    }
                    else
                    {
                        ByRow.Cells[2].Value = _OverrideDataArray[Index].strName;
                    }

                    // The min and max cells use the same NaN rule as the scale above, so all three
                    // always agree.
                    if(float.IsNaN(_OverrideDataArray[Index].fMin ))
                    {
                        ByRow.Cells[3].Value = DS.fToS(_SensorDetails[x].fRangeXMin, _DecimalPlaces[Index]);
                    }
                    else
                    {
                        ByRow.Cells[3].Value = DS.fToS(_OverrideDataArray[Index].fMin, _DecimalPlaces[Index]);
                    }

                    if(float.IsNaN(_OverrideDataArray[Index].fMax ))
                    {
                        ByRow.Cells[4].Value = DS.fToS(_SensorDetails[x].fRangeXMax, _DecimalPlaces[Index]);
                    }
                    else
                    {
                        ByRow.Cells[4].Value = DS.fToS(_OverrideDataArray[Index].fMax, _DecimalPlaces[Index]);
                    }
                }
            }

            // Get rid of selection, don't know why it is selected
            SensorGridView.ClearSelection();
        }

        //--------------------------------------------------------------
        private void SensorGridView_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Handles a double clicked cell
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------           

            // Return if not clicked on image
            if (e.ColumnIndex != 0) { return; }

            // Return if not valid index
            if (e.RowIndex < 0 || e.RowIndex >= _OverrideDataArray.Length) { return; }

            // Create the child window
            DialogPictographOptions chPictog = new DialogPictographOptions();

            // Add the images from the picture/image list handler
            int c = 0;
            // One list item is added per user image, and item i gets image index i.
            for (int i = 0; i < _UserImages.Images.Count; i++)
            {
                ListViewItem i1 = new ListViewItem();
                chPictog.ImageListView.Items.Add(i1);
                // Items[c] is evaluated before c++ takes effect, so the item at position c
                // receives index c and only then does c advance.
                chPictog.ImageListView.Items[c].ImageIndex = c++;
            }

            // The images we just added
            chPictog.ImageListView.LargeImageList = _UserImages;

            // The user activates one icon by a single click on it.
            chPictog.ImageListView.Activation = ItemActivation.Standard;

            // Display the form
            if (chPictog.ShowDialog() != DialogResult.OK) { return; }

            // Adjust the entry for the given cell
            Image imgUserImage = new Bitmap(_UserImages.Images[chPictog.ImageListView.SelectedIndices[0]], new Size(24, 24));
            // The chosen picture is scaled to 24x24 before it goes into the grid and the sensor
            // image list.
            SensorGridView.Rows[e.RowIndex].Cells[0].Value = imgUserImage;

            // Update sensor image
            _SensorImages.Images[e.RowIndex] = imgUserImage;

            // This maps the grid row back to the channel location, because _NewImageIndex is
            // indexed by location, not row.
            int nChannel = FindChannelLocation(e.RowIndex);     // Find correct list so can origi image later on

            // Save the new image index
            _NewImageIndex[nChannel] = chPictog.ImageListView.SelectedIndices[0];

            // The new picture choice is already recorded in _NewImageIndex; this flag only marks
            // that something changed.
            _SensorsChanged = true; // Flag as a change occuring
        }

        //--------------------------------------------------------------
        private void SensorGridView_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            // Handles thes events for the cell validated
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------           

            // Check if a cell has been selected, and omit read only columns
            if (SensorGridView.SelectedCells.Count == 0) { return; }
            // Validation also fires for the picture and scale columns; they are read-only, so they
            // stop here.
            if (SensorGridView.Columns[e.ColumnIndex].ReadOnly == true) { return; }

            // Go through our columns and fire events as necessary
            switch (e.ColumnIndex)
            {
                // The edited text is read from SelectedCells[0]; MultiSelect is off, so at most
                // one cell is selected.
                case 2: EditSensorName(e); break;
                case 3: EditSensorMin(e); break;
                case 4: EditSensorMax(e); break;

                // Any other column is ignored.
                default: return;
            }

            // Each edit method writes its own result back into the cell and into the override
            // array.
            return;
        }

        //--------------------------------------------------------------
        private void EditSensorName(DataGridViewCellEventArgs e)
        {
            // Lets the user edit a custom sensor name
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------           

            // Return if not valid index
            if (e.RowIndex >= _OverrideDataArray.Length) { return; }

            // Assign it if not empty
            try
            {
                // An empty cell has a null Value, so ToString throws; the catch leaves the
                // existing name unchanged.
                _OverrideDataArray[e.RowIndex].strName = SensorGridView.SelectedCells[0].Value.ToString();
            }
            catch(Exception)
            {
                // Do nothing    
            }
            
            // This flag is set even when the name was left unchanged by the catch above.
            _SensorsChanged = true;
        }

        //--------------------------------------------------------------
        private void EditSensorMin(DataGridViewCellEventArgs e)
        {
            // Lets the user edit a Minimum value
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------           

            // Return if not valid index
            if (e.RowIndex >= _OverrideDataArray.Length) { return; }

            // Sensor details are indexed by channel location, while overrides and decimal places
            // are indexed by row.
            int Location = FindChannelLocation(e.RowIndex);   // Find correct list channel uses

            // Get input
            string strMin = (string)SensorGridView.SelectedCells[0].Value;

            // Verify input
            float Result;
            try
            {
                // Text that is null or cannot be parsed throws here, and the catch uses the
                // sensor's default minimum instead.
                Result = float.Parse(strMin);
            }
            catch(Exception)
            {
                // Revert to default
                Result = _SensorDetails[Location].fRangeXMin;
            }

            // List our value is below default, limit it
            if (Result < _SensorDetails[Location].fRangeXMin)
            {
                // A value below the default minimum is raised to it; for example, with a default
                // of 0, typing -5 shows 0 and stores fMin = 0. The stored value is then a number,
                // no longer NaN.
                SensorGridView.SelectedCells[0].Value = DS.fToS(_SensorDetails[Location].fRangeXMin, _DecimalPlaces[e.RowIndex]);
                _OverrideDataArray[e.RowIndex].fMin = _SensorDetails[Location].fRangeXMin;
            }
            else
            {
                // Input must be valid, so write it back
                SensorGridView.SelectedCells[0].Value = DS.fToS(Result, _DecimalPlaces[e.RowIndex]);
                // The value is rewritten through DS.fToS, so the cell shows it with the row's
                // decimal places.
                _OverrideDataArray[e.RowIndex].fMin = Result;
            }

            // Redraw the scale
            UpdateScale(e.RowIndex, Location);

            // The scale cell has already been refreshed from the new minimum at this point.
            _SensorsChanged = true;     // Indicate a change occured
        }

        //--------------------------------------------------------------
        private void EditSensorMax(DataGridViewCellEventArgs e)
        {
            // Lets the user edit a Maximum value
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------           

            // Return if not valid index
            if (e.RowIndex >= _OverrideDataArray.Length) { return; }

            // Find correct list channel uses to index it
            int Location = FindChannelLocation(e.RowIndex);

            // Get input
            String strMax = (String)SensorGridView.SelectedCells[0].Value;

            // Verify input
            float Result;
            try
            {
                // Text that is null or cannot be parsed falls back to the sensor's default
                // maximum, mirroring EditSensorMin.
                Result = float.Parse(strMax);
            }
            catch (Exception)
            {
                // Revert to defaults
                Result = _SensorDetails[Location].fRangeXMax;
            }

            // List our value is above default, limit it
            if (Result > _SensorDetails[Location].fRangeXMax)
            {
                // A value above the default maximum is lowered to it; for example, with a default
                // of 100, typing 150 stores and shows 100.
                SensorGridView.SelectedCells[0].Value = DS.fToS(_SensorDetails[Location].fRangeXMax, _DecimalPlaces[e.RowIndex]);
                _OverrideDataArray[e.RowIndex].fMax = _SensorDetails[Location].fRangeXMax;
            }
            else
            {
                // Input must be valid, so write it back
                SensorGridView.SelectedCells[0].Value = DS.fToS(Result, _DecimalPlaces[e.RowIndex]);
                // The only bound checked is the default maximum; the new value is not compared
                // with the current minimum.
                _OverrideDataArray[e.RowIndex].fMax = Result;
            }

            // Redraw the scale
            UpdateScale(e.RowIndex, Location);

            // This is set on every pass through, even when the stored value matches what was
            // already there.
            _SensorsChanged = true;     // Indicate a change occured
        }

        //--------------------------------------------------------------
        private int FindChannelLocation(int Number)
        {
            // Given sensor channel number, finds the channel location that it maps to
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------
            for (int i = 0; i < DS.anChannelMap.Length; i++)
            {
                // Returns the first location whose mapped row equals Number; for example, with a
                // map that starts {2, 0, 1}, row 0 gives location 1.
                if (Number == DS.anChannelMap[i]) { return i; }
            }

            // -1 means no location maps to this row.
            return -1;
        }

        //--------------------------------------------------------------
        private void UpdateScale(int RowIndex, int ChannelLocation)
        {
            // Given row Index, and channel location, update the scale
            //--------------------------------------------------------------
            //  Parameters: Standard
            //--------------------------------------------------------------

            // Determine the new min and max
            float newMin, newMax;
            // A NaN override means the default from the sensor details at ChannelLocation is used.
            if (Single.IsNaN(_OverrideDataArray[RowIndex].fMin))
            {
                // No custom override, use default
                newMin = _SensorDetails[ChannelLocation].fRangeXMin;
            }
            else
            {
                // Use user override values;
                newMin = _OverrideDataArray[RowIndex].fMin;
            }

            if (Single.IsNaN(_OverrideDataArray[RowIndex].fMax))
            {
                // No custom override, use default
                newMax = _SensorDetails[ChannelLocation].fRangeXMax;
            }
            else
            {
                // Use user override values;
                newMax = _OverrideDataArray[RowIndex].fMax;
            }

            // Update the scale
            float value = (newMax - newMin) / 10;
            // This writes the same "= span/10" text that RedrawSensorTab produces, but for a
            // single row only.
            SensorGridView.Rows[RowIndex].Cells[1].Value = "= " + DS.fToS(value, _DecimalPlaces[RowIndex]);
        }

        //--------------------------------------------------------------
        public void SetDefaults(float[] DefaultMin, float[] DefaultMax, int[] DecimalPlaces, ImageList SensorImages)
        {
            // Stores the default values used by the form
            //--------------------------------------------------------------
            //  Parameters:
            //          float[] DefaultMin: imported default minimum setting
            //          float[] DefaultMax: imported default maximum values
            //          int[] DecimalPlaces: Number of decimal places to display
            //          ImageList SensorImages: Images to display within graph
            //--------------------------------------------------------------
            _DefaultMin = DefaultMin;
            // The default min and max are stored here, while the grid edits take their limits from
            // the sensor details.
            _DefaultMax = DefaultMax;
            // The decimal places and images must be set before the sensor page is drawn, because
            // RedrawSensorTab indexes both for every mapped row.
            _DecimalPlaces = DecimalPlaces;
            // The reference is kept, not copied, so picture changes made in the dialog show up in
            // the caller's ImageList.
            _SensorImages = SensorImages;
        }

        //----------------------------------------------------
        private void DisplayTabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Handles the draw up of the sensor tab
            //----------------------------------------------------
            //  Parameters:
            //      Standard
            //----------------------------------------------------
            // Draw the sensor tab when it is selected
            if (DisplayTabControl.SelectedTab == ScaleTab)
            {
                // The grid is rebuilt from scratch on every visit, so it always reflects the
                // current override array, including resets.
                RedrawSensorTab();
            }
        }

        //----------------------------------------------------
        private void ValuesUnitsBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Enables or disables the decimals setting
            //----------------------------------------------------
            //  Parameters:
            //      Standard
            //----------------------------------------------------
            if (ValuesUnitsBox.Checked == false) { DecimalsBox.Checked = false; }
            // Unchecking the real-values box also clears the decimals box, so decimals cannot stay
            // on while real values are off.
            DecimalsBox.Enabled = ValuesUnitsBox.Checked;
        }

        //----------------------------------------------------
        private void DialogDisplayOptionsPrimary_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // If we are closing the form with a cancel, we want to restore original colours
            //----------------------------------------------------
            //  Parameters:
            //      Standard
            //----------------------------------------------------
            if (this.DialogResult == DialogResult.OK) { return; }   // Only do this if cancelling out 

            //Go handle the same thing as if we clicked a colour
            BackGroundButton_Clicked(_OrginalGraphColor, new System.EventArgs());

        }

        //-------------------------------------------------------------
        private void RangeResetButton_Click(object sender, EventArgs e)
        {
            // Resets the override values back to default
            //-------------------------------------------------------------
            //  Parameters: Standard
            //-------------------------------------------------------------

            // Verify if a cell has been selected
            if (SensorGridView.SelectedCells.Count == 0)
            {
                // Without a selected cell there is no row to reset, so a localised message is
                // shown instead.
                RTLHelp.RTLMessageBoxShow(MT.LU("DLG_DOP_T4_S8"));
                return;
            }

            // Any column of the row can be selected; only the row is used.
            int RowIndex = SensorGridView.SelectedCells[0].RowIndex;
            // This guards rows beyond the override array.
            if(RowIndex >= OverrideData.Length) {return;}

            // NaN marks no override, so the sensor's own range is used again.
            OverrideData[RowIndex].fMin = float.NaN;
            OverrideData[RowIndex].fMax = float.NaN;
            // The whole grid is redrawn, which clears the selection and refreshes the min, max and
            // scale for that row.
            RedrawSensorTab();
            _SensorsChanged = true;
        }

        //----------------------------------------------------------
        private void NameResetButton_Click(object sender, EventArgs e)
        {
            // Resets to the default name
            //----------------------------------------------------------
            //  Parameters: Standard
            //----------------------------------------------------------

            // Verify if a cell has been selected
            if (SensorGridView.SelectedCells.Count == 0)
            {
                // This uses the same no-selection message as the range reset.
                RTLHelp.RTLMessageBoxShow(MT.LU("DLG_DOP_T4_S8"));
                return;
            }

            // Only the row of the selected cell matters.
            int RowIndex = SensorGridView.SelectedCells[0].RowIndex;
            if (RowIndex >= OverrideData.Length) { return; }

            // A null name makes RedrawSensorTab show the sensor's own name again.
            OverrideData[RowIndex].strName = null;
            RedrawSensorTab();
            _SensorsChanged = true;
        }

        //----------------------------------------------------------
        #region Windows Forms Designer generated code
        protected override void Dispose(bool disposing)
		{
			// Managed components are released only on an explicit dispose, not from a finalizer.
			if (disposing)
			{
				// The container may be null, so it is checked before disposing.
				if(components != null) {components.Dispose();}
			}
			// The base dialog then disposes the form itself and its controls.
			base.Dispose(disposing     );
		}

		// NOTE: The following procedure is required by the Windows Forms Designer
		// It can be modified using the Windows Forms Designer. 
		// Do not modify it using the code editor.
        private TabControl DisplayTabControl;
        private TabPage BackGroundTab;
        private Button OkButton;
        private Button CancelButton;
        private PictureBox ParrotPictueBox;
        private PictureBox YellowPictureBox;
        private PictureBox TurquoisePictureBox;
        private PictureBox WhitePictureBox;
        private PictureBox LavenderPictureBox;
        private PictureBox RosePictureBox;
		private GroupBox BackColorGroupBox;
		/// <summary>
		/// SetupBackgroundTab finds these radio buttons by their Name strings, so each Name set in
		/// InitializeComponent must match an entry in BackColorButton.
		/// </summary>
		private RadioButton ParrotButton;
		private RadioButton TurquoiseButton;
		private RadioButton WhiteButton;
		private RadioButton LavenderButton;
		private RadioButton RoseButton;
		private RadioButton GreenButton;
		private TabPage ScaleTab;
		private DataGridView SensorGridView;
		private Button RangeResetButton;
		private CheckBox ValuesUnitsBox;
		private CheckBox DecimalsBox;
		private Button NameResetButton;
		
        /// <summary>
        /// Dispose checks this container before disposing it.
        /// </summary>
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// This builds both tab pages and their controls, sets the OK and Cancel dialog results
		/// that FormClosing relies on, and attaches the FormClosing and name-reset handlers; the
		/// other handlers are attached in the constructor and in Load.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DialogDisplayOptionsPrimary));
            this.DisplayTabControl = new TabControl();
            this.BackGroundTab = new TabPage();
            this.YellowPictureBox = new PictureBox();
            this.TurquoisePictureBox = new PictureBox();
            this.WhitePictureBox = new PictureBox();
            this.LavenderPictureBox = new PictureBox();
            this.RosePictureBox = new PictureBox();
            this.ParrotPictueBox = new PictureBox();
            this.BackColorGroupBox = new GroupBox();
            this.GreenButton = new RadioButton();
            this.TurquoiseButton = new RadioButton();
            this.WhiteButton = new RadioButton();
            this.LavenderButton = new RadioButton();
            this.RoseButton = new RadioButton();
            this.ParrotButton = new RadioButton();
            this.ScaleTab = new TabPage();
            this.NameResetButton = new Button();
            this.ValuesUnitsBox = new CheckBox();
            this.DecimalsBox = new CheckBox();
            this.RangeResetButton = new Button();
            this.SensorGridView = new DataGridView();
            this.OkButton = new Button();
            this.CancelButton = new Button();
            this.DisplayTabControl.SuspendLayout();
            this.BackGroundTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.YellowPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TurquoisePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WhitePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LavenderPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RosePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ParrotPictueBox)).BeginInit();
            this.BackColorGroupBox.SuspendLayout();
            this.ScaleTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SensorGridView)).BeginInit();
            this.SuspendLayout();

            // 
            // DisplayTabControl
            //
            this.DisplayTabControl.Controls.Add(this.BackGroundTab);
            this.DisplayTabControl.Controls.Add(this.ScaleTab);
            this.DisplayTabControl.Location = new System.Drawing.Point(6, 8);
            this.DisplayTabControl.Name = "DisplayTabControl";
            this.DisplayTabControl.SelectedIndex = 0;
            this.DisplayTabControl.Size = new System.Drawing.Size(496, 330);
            this.DisplayTabControl.TabIndex = 0;

            // 
            // BackGroundTab
            // 
            this.BackGroundTab.BackColor = System.Drawing.SystemColors.Control;
            this.BackGroundTab.Controls.Add(this.YellowPictureBox);
            this.BackGroundTab.Controls.Add(this.TurquoisePictureBox);
            this.BackGroundTab.Controls.Add(this.WhitePictureBox);
            this.BackGroundTab.Controls.Add(this.LavenderPictureBox);
            this.BackGroundTab.Controls.Add(this.RosePictureBox);
            this.BackGroundTab.Controls.Add(this.ParrotPictueBox);
            this.BackGroundTab.Controls.Add(this.BackColorGroupBox);
            this.BackGroundTab.Location = new System.Drawing.Point(4, 22);
            this.BackGroundTab.Name = "BackGroundTab";
            this.BackGroundTab.Padding = new System.Windows.Forms.Padding(3);
            this.BackGroundTab.Size = new System.Drawing.Size(488, 304);
            this.BackGroundTab.TabIndex = 0;
            this.BackGroundTab.Text = "Background";

            // 
            // YellowPictureBox
            // 
            this.YellowPictureBox.BorderStyle = BorderStyle.FixedSingle;
            this.YellowPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("YellowPictureBox.Image")));
            this.YellowPictureBox.Location = new System.Drawing.Point(351, 169);
            this.YellowPictureBox.Name = "YellowPictureBox";
            this.YellowPictureBox.Size = new System.Drawing.Size(99, 99);
            this.YellowPictureBox.TabIndex = 5;
            this.YellowPictureBox.TabStop = false;
            this.YellowPictureBox.Tag = "Green";
            // 
            // TurquoisePictureBox
            // 
            this.TurquoisePictureBox.BorderStyle = BorderStyle.FixedSingle;
            this.TurquoisePictureBox.Image = ((System.Drawing.Image)(resources.GetObject("TurquoisePictureBox.Image")));
            this.TurquoisePictureBox.Location = new System.Drawing.Point(194, 169);
            this.TurquoisePictureBox.Name = "TurquoisePictureBox";
            this.TurquoisePictureBox.Size = new System.Drawing.Size(99, 99);
            this.TurquoisePictureBox.TabIndex = 4;
            this.TurquoisePictureBox.TabStop = false;
            this.TurquoisePictureBox.Tag = "Turquoise";
            // 
            // WhitePictureBox
            // 
            this.WhitePictureBox.BorderStyle = BorderStyle.FixedSingle;
            this.WhitePictureBox.ErrorImage = null;
            this.WhitePictureBox.Image = ((System.Drawing.Image)(resources.GetObject("WhitePictureBox.Image")));
            this.WhitePictureBox.Location = new System.Drawing.Point(35, 169);
            this.WhitePictureBox.Name = "WhitePictureBox";
            this.WhitePictureBox.Size = new System.Drawing.Size(99, 99);
            this.WhitePictureBox.TabIndex = 3;
            this.WhitePictureBox.TabStop = false;
            this.WhitePictureBox.Tag = "White";
            // 
            // LavenderPictureBox
            // 
            this.LavenderPictureBox.BorderStyle = BorderStyle.FixedSingle;
            this.LavenderPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("LavenderPictureBox.Image")));
            this.LavenderPictureBox.Location = new System.Drawing.Point(351, 29);
            this.LavenderPictureBox.Name = "LavenderPictureBox";
            this.LavenderPictureBox.Size = new System.Drawing.Size(99, 99);
            this.LavenderPictureBox.TabIndex = 2;
            this.LavenderPictureBox.TabStop = false;
            this.LavenderPictureBox.Tag = "Lavender";
            // 
            // RosePictureBox
            // 
            this.RosePictureBox.BorderStyle = BorderStyle.FixedSingle;
            this.RosePictureBox.Image = ((System.Drawing.Image)(resources.GetObject("RosePictureBox.Image")));
            this.RosePictureBox.Location = new System.Drawing.Point(194, 29);
            this.RosePictureBox.Name = "RosePictureBox";
            this.RosePictureBox.Size = new System.Drawing.Size(99, 99);
            this.RosePictureBox.TabIndex = 1;
            this.RosePictureBox.TabStop = false;
            this.RosePictureBox.Tag = "Rose";
            // 
            // ParrotPictueBox
            // 
            this.ParrotPictueBox.BorderStyle = BorderStyle.FixedSingle;
            this.ParrotPictueBox.Image = ((System.Drawing.Image)(resources.GetObject("ParrotPictueBox.Image")));
            this.ParrotPictueBox.Location = new System.Drawing.Point(35, 29);
            this.ParrotPictueBox.Name = "ParrotPictueBox";
            this.ParrotPictueBox.Size = new System.Drawing.Size(99, 99);
            this.ParrotPictueBox.TabIndex = 0;
            this.ParrotPictueBox.TabStop = false;	

            // 
            // BackColorGroupBox
            // 
            this.BackColorGroupBox.BackColor = System.Drawing.SystemColors.Control;
            this.BackColorGroupBox.Controls.Add(this.GreenButton);
            this.BackColorGroupBox.Controls.Add(this.TurquoiseButton);
            this.BackColorGroupBox.Controls.Add(this.WhiteButton);
            this.BackColorGroupBox.Controls.Add(this.LavenderButton);
            this.BackColorGroupBox.Controls.Add(this.RoseButton);
            this.BackColorGroupBox.Controls.Add(this.ParrotButton);
            this.BackColorGroupBox.Location = new System.Drawing.Point(6, 8);
            this.BackColorGroupBox.Name = "BackColorGroupBox";
            this.BackColorGroupBox.Size = new System.Drawing.Size(476, 290);
            this.BackColorGroupBox.TabIndex = 6;
            this.BackColorGroupBox.TabStop = false;
            this.BackColorGroupBox.Text = "Select Colour";

            // 
            // GreenButton
            // 
            this.GreenButton.AutoSize = true;
            this.GreenButton.Location = new System.Drawing.Point(389, 265);
            this.GreenButton.Name = "GreenButton";
            this.GreenButton.Size = new System.Drawing.Size(14, 13);
            this.GreenButton.TabIndex = 5;
            this.GreenButton.TabStop = true;
            this.GreenButton.UseVisualStyleBackColor = true;
            // 
            // TurquoiseButton
            // 
            this.TurquoiseButton.AutoSize = true;
            this.TurquoiseButton.Location = new System.Drawing.Point(232, 265);
            this.TurquoiseButton.Name = "TurquoiseButton";
            this.TurquoiseButton.Size = new System.Drawing.Size(14, 13);
            this.TurquoiseButton.TabIndex = 4;
            this.TurquoiseButton.TabStop = true;
            this.TurquoiseButton.UseVisualStyleBackColor = true;
            // 
            // WhiteButton
            // 
            this.WhiteButton.AutoSize = true;
            this.WhiteButton.Location = new System.Drawing.Point(73, 265);
            this.WhiteButton.Name = "WhiteButton";
            this.WhiteButton.Size = new System.Drawing.Size(14, 13);
            this.WhiteButton.TabIndex = 3;
            this.WhiteButton.TabStop = true;
            this.WhiteButton.UseVisualStyleBackColor = true;
            // 
            // LavenderButton
            // 
            this.LavenderButton.AutoSize = true;
            this.LavenderButton.Location = new System.Drawing.Point(389, 125);
            this.LavenderButton.Name = "LavenderButton";
            this.LavenderButton.Size = new System.Drawing.Size(14, 13);
            this.LavenderButton.TabIndex = 2;
            this.LavenderButton.TabStop = true;
            this.LavenderButton.UseVisualStyleBackColor = true;
            // 
            // RoseButton
            // 
            this.RoseButton.AutoSize = true;
            this.RoseButton.Location = new System.Drawing.Point(232, 125);
            this.RoseButton.Name = "RoseButton";
            this.RoseButton.Size = new System.Drawing.Size(14, 13);
            this.RoseButton.TabIndex = 1;
            this.RoseButton.TabStop = true;
            this.RoseButton.UseVisualStyleBackColor = true;
            // 
            // ParrotButton
            // 
            this.ParrotButton.AutoSize = true;
            this.ParrotButton.Location = new System.Drawing.Point(73, 125);
            this.ParrotButton.Name = "ParrotButton";
            this.ParrotButton.Size = new System.Drawing.Size(14, 13);
            this.ParrotButton.TabIndex = 0;
            this.ParrotButton.TabStop = true;
            this.ParrotButton.Tag = "Parrot";
            this.ParrotButton.UseVisualStyleBackColor = true;

            // 
            // ScaleTab
            // 
            this.ScaleTab.BackColor = System.Drawing.SystemColors.Control;
            this.ScaleTab.Controls.Add(this.NameResetButton);
            this.ScaleTab.Controls.Add(this.ValuesUnitsBox);
            this.ScaleTab.Controls.Add(this.DecimalsBox);
            this.ScaleTab.Controls.Add(this.RangeResetButton);
            this.ScaleTab.Controls.Add(this.SensorGridView);
            this.ScaleTab.Location = new System.Drawing.Point(4, 22);
            this.ScaleTab.Name = "ScaleTab";
            this.ScaleTab.Padding = new System.Windows.Forms.Padding(3);
            this.ScaleTab.Size = new System.Drawing.Size(488, 304);
            this.ScaleTab.TabIndex = 2;
            this.ScaleTab.Text = "Sensor Scale";

            // 
            // NameResetButton
            // 
            this.NameResetButton.Location = new System.Drawing.Point(15, 273);
            this.NameResetButton.Name = "NameResetButton";
            this.NameResetButton.Size = new System.Drawing.Size(188, 23);
            this.NameResetButton.TabIndex = 8;
            this.NameResetButton.Text = "Reset to Default Name";
            this.NameResetButton.UseVisualStyleBackColor = true;
            this.NameResetButton.Click += new System.EventHandler(this.NameResetButton_Click);
            // 
            // ValuesUnitsBox
            // 
            this.ValuesUnitsBox.Location = new System.Drawing.Point(217, 249);
            this.ValuesUnitsBox.Name = "ValuesUnitsBox";
            this.ValuesUnitsBox.Size = new System.Drawing.Size(251, 21);
            this.ValuesUnitsBox.TabIndex = 7;
            this.ValuesUnitsBox.Text = "Display Real Values and Units";
            this.ValuesUnitsBox.UseVisualStyleBackColor = true;
            this.ValuesUnitsBox.Visible = false;

            // 
            // DecimalsBox
            // 
            this.DecimalsBox.Location = new System.Drawing.Point(217, 273);
            this.DecimalsBox.Name = "DecimalsBox";
            this.DecimalsBox.Size = new System.Drawing.Size(251, 17);
            this.DecimalsBox.TabIndex = 6;
            this.DecimalsBox.Text = "Display Decimal Places";
            this.DecimalsBox.UseVisualStyleBackColor = true;
            // 
            // RangeResetButton
            // 
            this.RangeResetButton.Location = new System.Drawing.Point(15, 247);
            this.RangeResetButton.Name = "RangeResetButton";
            this.RangeResetButton.Size = new System.Drawing.Size(188, 23);
            this.RangeResetButton.TabIndex = 3;
            this.RangeResetButton.Text = "Reset to default Min Max";
            this.RangeResetButton.UseVisualStyleBackColor = true;

            // 
            // SensorGridView
            // 
            this.SensorGridView.AllowUserToAddRows = false;
            this.SensorGridView.AllowUserToDeleteRows = false;
            this.SensorGridView.AllowUserToResizeColumns = false;
            this.SensorGridView.AllowUserToResizeRows = false;
            this.SensorGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.SensorGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SensorGridView.GridColor = System.Drawing.SystemColors.WindowText;
            this.SensorGridView.Location = new System.Drawing.Point(15, 11);
            this.SensorGridView.MultiSelect = false;
            this.SensorGridView.Name = "SensorGridView";
            this.SensorGridView.RowHeadersVisible = false;
            this.SensorGridView.Size = new System.Drawing.Size(453, 230);
            this.SensorGridView.TabIndex = 0;	

            // 
            // OkButton
            // 
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Location = new System.Drawing.Point(346, 344);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;

            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Location = new System.Drawing.Point(427, 344);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(75, 23);
            this.CancelButton.TabIndex = 2;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;

            // 
            // DialogDisplayOptionsPrimary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(512, 376);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.DisplayTabControl);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogDisplayOptionsPrimary";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Display Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DialogDisplayOptionsPrimary_FormClosing);
            this.DisplayTabControl.ResumeLayout(false);
            this.BackGroundTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.YellowPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TurquoisePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WhitePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LavenderPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RosePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ParrotPictueBox)).EndInit();
            this.BackColorGroupBox.ResumeLayout(false);
            this.BackColorGroupBox.PerformLayout();
            this.ScaleTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SensorGridView)).EndInit();
            this.ResumeLayout(false);
		}

        #endregion
	}
}
