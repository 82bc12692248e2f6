/*
 * Runs a two-page modal wizard that chooses which sensor channels a pictogram display shows and
 * how it is drawn. Page one lists the channels in _StoredChannels as checkable icons. Meanwhile a
 * 500 ms timer re-reads the instrument through _Interface, compares each channel with the cached
 * _SensorDetails, and rebuilds the list and _StoredChannels when a sensor changes. The Range,
 * Picture and Name buttons act on the channel last clicked and write their results into the list
 * item and the stored channel. Page two records orientation and display mode. _InEvent is set when
 * the timer stops and cleared when it starts, which keeps ticks and clicks from overlapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	//===========================================================================================
	// Pictograph Display Configuration Wizard

	public class DialogPictographWizard : MIRORIA_Dialog
	{
		/// <summary>
		/// Number of wizard pages; SetPanelState clamps _PanelIndex to the range 1 to PANEL_COUNT
		/// and treats PANEL_COUNT as the last page.
		/// </summary>
		private const int PANEL_COUNT = 2;
		private const int IP_AUTO_DETECT_PANEL = 1;
		/// <summary>
		/// Detection poll period in milliseconds, the unit Windows Forms timers use for Interval.
		/// </summary>
		private const int DETECT_INTERVAL = 500;
		/// <summary>
		/// Side length of the blank default bitmap that GetSensorImage creates before asking
		/// PictogramObjects for the real image.
		/// </summary>
		private const int IMAGE_ICON_SIZE = 64;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.Button FinishButton;
		private System.Windows.Forms.Button NextButton;
		private System.Windows.Forms.Button BackButton;
		private System.Windows.Forms.Panel Panel1;
		private System.Windows.Forms.ListView ChannelListView;
		private System.Windows.Forms.Button NameButton;
		private System.Windows.Forms.Button PictureButton;
		private System.Windows.Forms.Button RangeButton;
		private System.Windows.Forms.GroupBox SensorsGroupBox;
		private System.Windows.Forms.Panel Panel2;
		private System.Windows.Forms.GroupBox DisplayTypeGroupBox;
		private System.Windows.Forms.RadioButton BarRadioButton;
		private System.Windows.Forms.RadioButton BlockRadioButton;
		private System.Windows.Forms.RadioButton PictogramRadioButton;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox OrientationGroupBox;
		private System.Windows.Forms.RadioButton VerticalRadioButton;
		private System.Windows.Forms.RadioButton HorizontalRadioButton;
		private System.Windows.Forms.PictureBox VerticalPictureBox;
		private System.Windows.Forms.PictureBox HorizontalPictureBox;

		private Mode_Pictogram _Parent;
		/// <summary>
		/// True while StopDetectTimer has the timer stopped. The tick and button handlers return at
		/// once while it is set, so a poll can't run during a dialog opened from a handler, and a
		/// second click is ignored until StartDetectTimer clears it.
		/// </summary>
		private bool _InEvent;
		private InterfaceBase _Interface;
		/// <summary>
		/// Position of the clicked item in ChannelListView, set on mouse click; it differs from
		/// _SelectedChannel when lower channels are missing from the list.
		/// </summary>
		private int _SelectedSensor;
		/// <summary>
		/// Channel number taken from the clicked item's tag and passed to the range dialog; stays 0
		/// when the tag can't be converted.
		/// </summary>
		private int _SelectedChannel;
		private System.Windows.Forms.Timer _DetectTimer;
		private string PICTOGRAM_ICONS_DIR;
		private bool _RangeChanged;
		/// <summary>
		/// Side length of the list icons; each image list built for ChannelListView uses it, so
		/// thumbnails and placeholders share one size.
		/// </summary>
		private int CHANNEL_LIST_VIEW_ICON_SIZE = 48;

		/// <summary>
		/// Scratch targets for GetAnalogueChannelInfo in ReadConnectedSensors; each read overwrites
		/// them before they are compared with _SensorDetails, so their initial values only matter
		/// before the first read.
		/// </summary>
		private string _strName = "";
		private string _strUnits = "";
		private float _fMin;
		private float _fMax = 100f;
		private int _nDps = 1;
		private int _nSensorID;
		private InterfaceBase.SensorClass _nSensorClass;
		private bool _bIsNoSensor = true;

		/// <summary>
		/// Last known details for up to 8 channels, indexed by channel number; ReadConnectedSensors
		/// compares each new read against these to find changes.
		/// </summary>
		private Mode_Pictogram.SensorDetails[] _SensorDetails;
		/// <summary>
		/// Set by ReadConnectedSensors when a channel differs from its cached details; the timer
		/// tick clears it after rebuilding the list.
		/// </summary>
		private bool _SensorsChanged;
		/// <summary>
		/// One flag per channel, cleared at the start of each read and set for channels whose
		/// details changed in that read; RepopulateListView builds new channel objects only for
		/// flagged channels.
		/// </summary>
		private bool[] _SensorMap = new bool[8];
		/// <summary>
		/// The caller's array, indexed by channel number and edited in place; a null entry means
		/// the channel has no object, and rebuilds here replace or null entries as sensors change.
		/// </summary>
		private Mode_Pictogram.PictogramChannel[] _StoredChannels;
		/// <summary>
		/// Count of checked items, added up in the FormClosing handler when the dialog closes with
		/// OK.
		/// </summary>
		private int _NoOfSelectedItems;
		private Mode_Pictogram.PictogramMode _CurrentMode;
		/// <summary>
		/// Current page, counted from 1.
		/// </summary>
		private int _PanelIndex = 1;
		/// <summary>
		/// Pending choices from page two, seeded from the parent's current settings and read back
		/// through NewDisplayMode and NewGraphOrientation.
		/// </summary>
		private ViewPictogram.DisplayMode _NewDisplayMode;
		private ViewPictogram.Orientation _NewGraphOrientation;

		protected override void Dispose(bool disposing)
			{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
			}

		#region Designer layout

		/// <summary>
		/// Builds the controls; Panel1 and Panel2 share location 0,0 and size 440 by 315, so only
		/// the one SetPanelState brings to front is visible.
		/// </summary>
		private void InitializeComponent()
			{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogPictographWizard));
			button1 = new System.Windows.Forms.Button();
			groupBox1 = new System.Windows.Forms.GroupBox();
			CancelButton = new System.Windows.Forms.Button();
			FinishButton = new System.Windows.Forms.Button();
			NextButton = new System.Windows.Forms.Button();
			BackButton = new System.Windows.Forms.Button();
			Panel1 = new System.Windows.Forms.Panel();
			ChannelListView = new System.Windows.Forms.ListView();
			NameButton = new System.Windows.Forms.Button();
			PictureButton = new System.Windows.Forms.Button();
			RangeButton = new System.Windows.Forms.Button();
			SensorsGroupBox = new System.Windows.Forms.GroupBox();
			Panel2 = new System.Windows.Forms.Panel();
			DisplayTypeGroupBox = new System.Windows.Forms.GroupBox();
			BarRadioButton = new System.Windows.Forms.RadioButton();
			BlockRadioButton = new System.Windows.Forms.RadioButton();
			PictogramRadioButton = new System.Windows.Forms.RadioButton();
			pictureBox3 = new System.Windows.Forms.PictureBox();
			pictureBox2 = new System.Windows.Forms.PictureBox();
			pictureBox1 = new System.Windows.Forms.PictureBox();
			OrientationGroupBox = new System.Windows.Forms.GroupBox();
			VerticalRadioButton = new System.Windows.Forms.RadioButton();
			HorizontalRadioButton = new System.Windows.Forms.RadioButton();
			VerticalPictureBox = new System.Windows.Forms.PictureBox();
			HorizontalPictureBox = new System.Windows.Forms.PictureBox();
			Panel1.SuspendLayout();
			Panel2.SuspendLayout();
			DisplayTypeGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(pictureBox3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(pictureBox2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
			OrientationGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(VerticalPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(HorizontalPictureBox)).BeginInit();
			SuspendLayout();
			//
			// button1
			//
			button1.Location = new System.Drawing.Point(278, -52);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(48, 48);
			button1.TabIndex = 17;
			button1.UseVisualStyleBackColor = true;
			//
			// groupBox1
			//
			groupBox1.Location = new System.Drawing.Point(1, 313);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new System.Drawing.Size(440, 8);
			groupBox1.TabIndex = 41;
			groupBox1.TabStop = false;
			//
			// CancelButton
			//
			CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CancelButton.Location = new System.Drawing.Point(350, 331);
			CancelButton.Name = "CancelButton";
			CancelButton.Size = new System.Drawing.Size(75, 23);
			CancelButton.TabIndex = 45;
			CancelButton.Text = "Cancel";
			//
			// FinishButton
			//
			FinishButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			FinishButton.Location = new System.Drawing.Point(269, 331);
			FinishButton.Name = "FinishButton";
			FinishButton.Size = new System.Drawing.Size(75, 23);
			FinishButton.TabIndex = 44;
			FinishButton.Text = "Finish";
			//
			// NextButton
			//
			NextButton.Location = new System.Drawing.Point(122, 331);
			NextButton.Name = "NextButton";
			NextButton.Size = new System.Drawing.Size(75, 23);
			NextButton.TabIndex = 43;
			NextButton.Text = "Next >";
			//
			// BackButton
			//
			BackButton.Location = new System.Drawing.Point(25, 331);
			BackButton.Name = "BackButton";
			BackButton.Size = new System.Drawing.Size(75, 23);
			BackButton.TabIndex = 42;
			BackButton.Text = "< Back";
			//
			// Panel1
			//
			Panel1.Controls.Add(ChannelListView);
			Panel1.Controls.Add(NameButton);
			Panel1.Controls.Add(PictureButton);
			Panel1.Controls.Add(RangeButton);
			Panel1.Controls.Add(SensorsGroupBox);
			Panel1.Location = new System.Drawing.Point(0, 0);
			Panel1.Name = "Panel1";
			Panel1.Size = new System.Drawing.Size(440, 315);
			Panel1.TabIndex = 52;
			//
			// ChannelListView
			//
			ChannelListView.Location = new System.Drawing.Point(19, 22);
			ChannelListView.Name = "ChannelListView";
			ChannelListView.Size = new System.Drawing.Size(406, 187);
			ChannelListView.TabIndex = 47;
			ChannelListView.UseCompatibleStateImageBehavior = false;
			//
			// NameButton
			//
			NameButton.Location = new System.Drawing.Point(25, 282);
			NameButton.Name = "NameButton";
			NameButton.Size = new System.Drawing.Size(149, 23);
			NameButton.TabIndex = 51;
			NameButton.Text = "Change Name";
			NameButton.UseVisualStyleBackColor = true;
			//
			// PictureButton
			//
			PictureButton.Location = new System.Drawing.Point(25, 253);
			PictureButton.Name = "PictureButton";
			PictureButton.Size = new System.Drawing.Size(149, 23);
			PictureButton.TabIndex = 50;
			PictureButton.Text = "Change Picture";
			PictureButton.UseVisualStyleBackColor = true;
			//
			// RangeButton
			//
			RangeButton.Location = new System.Drawing.Point(25, 224);
			RangeButton.Name = "RangeButton";
			RangeButton.Size = new System.Drawing.Size(149, 23);
			RangeButton.TabIndex = 49;
			RangeButton.Text = "Change Range";
			RangeButton.UseVisualStyleBackColor = true;
			//
			// SensorsGroupBox
			//
			SensorsGroupBox.Location = new System.Drawing.Point(10, 3);
			SensorsGroupBox.Name = "SensorsGroupBox";
			SensorsGroupBox.Size = new System.Drawing.Size(421, 215);
			SensorsGroupBox.TabIndex = 48;
			SensorsGroupBox.TabStop = false;
			SensorsGroupBox.Text = "Sensors";
			//
			// Panel2
			//
			Panel2.Controls.Add(DisplayTypeGroupBox);
			Panel2.Controls.Add(OrientationGroupBox);
			Panel2.Location = new System.Drawing.Point(0, 0);
			Panel2.Name = "Panel2";
			Panel2.Size = new System.Drawing.Size(440, 315);
			Panel2.TabIndex = 52;
			//
			// DisplayTypeGroupBox
			//
			DisplayTypeGroupBox.Controls.Add(BarRadioButton);
			DisplayTypeGroupBox.Controls.Add(BlockRadioButton);
			DisplayTypeGroupBox.Controls.Add(PictogramRadioButton);
			DisplayTypeGroupBox.Controls.Add(pictureBox3);
			DisplayTypeGroupBox.Controls.Add(pictureBox2);
			DisplayTypeGroupBox.Controls.Add(pictureBox1);
			DisplayTypeGroupBox.Location = new System.Drawing.Point(12, 160);
			DisplayTypeGroupBox.Name = "DisplayTypeGroupBox";
			DisplayTypeGroupBox.Size = new System.Drawing.Size(419, 148);
			DisplayTypeGroupBox.TabIndex = 1;
			DisplayTypeGroupBox.TabStop = false;
			DisplayTypeGroupBox.Text = "Display Type";
			//
			// BarRadioButton
			//
			BarRadioButton.Location = new System.Drawing.Point(288, 122);
			BarRadioButton.Name = "BarRadioButton";
			BarRadioButton.Size = new System.Drawing.Size(123, 17);
			BarRadioButton.TabIndex = 5;
			BarRadioButton.TabStop = true;
			BarRadioButton.Text = "Bar";
			BarRadioButton.UseVisualStyleBackColor = true;
			//
			// BlockRadioButton
			//
			BlockRadioButton.Location = new System.Drawing.Point(150, 122);
			BlockRadioButton.Name = "BlockRadioButton";
			BlockRadioButton.Size = new System.Drawing.Size(132, 17);
			BlockRadioButton.TabIndex = 4;
			BlockRadioButton.TabStop = true;
			BlockRadioButton.Text = "Block";
			BlockRadioButton.UseVisualStyleBackColor = true;
			//
			// PictogramRadioButton
			//
			PictogramRadioButton.Location = new System.Drawing.Point(25, 118);
			PictogramRadioButton.Name = "PictogramRadioButton";
			PictogramRadioButton.Size = new System.Drawing.Size(119, 24);
			PictogramRadioButton.TabIndex = 3;
			PictogramRadioButton.TabStop = true;
			PictogramRadioButton.Text = "Pictogram";
			PictogramRadioButton.UseVisualStyleBackColor = true;
			//
			// pictureBox3
			//
			pictureBox3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			pictureBox3.Location = new System.Drawing.Point(309, 55);
			pictureBox3.Name = "pictureBox3";
			pictureBox3.Size = new System.Drawing.Size(48, 48);
			pictureBox3.TabIndex = 2;
			pictureBox3.TabStop = false;
			//
			// pictureBox2
			//
			pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			pictureBox2.Location = new System.Drawing.Point(185, 55);
			pictureBox2.Name = "pictureBox2";
			pictureBox2.Size = new System.Drawing.Size(48, 48);
			pictureBox2.TabIndex = 1;
			pictureBox2.TabStop = false;
			//
			// pictureBox1
			//
			pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			pictureBox1.Location = new System.Drawing.Point(61, 55);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new System.Drawing.Size(48, 48);
			pictureBox1.TabIndex = 0;
			pictureBox1.TabStop = false;
			//
			// OrientationGroupBox
			//
			OrientationGroupBox.Controls.Add(VerticalRadioButton);
			OrientationGroupBox.Controls.Add(HorizontalRadioButton);
			OrientationGroupBox.Controls.Add(VerticalPictureBox);
			OrientationGroupBox.Controls.Add(HorizontalPictureBox);
			OrientationGroupBox.Location = new System.Drawing.Point(10, 6);
			OrientationGroupBox.Name = "OrientationGroupBox";
			OrientationGroupBox.Size = new System.Drawing.Size(421, 148);
			OrientationGroupBox.TabIndex = 0;
			OrientationGroupBox.TabStop = false;
			OrientationGroupBox.Text = "Orientation";
			//
			// VerticalRadioButton
			//
			VerticalRadioButton.Location = new System.Drawing.Point(283, 111);
			VerticalRadioButton.Name = "VerticalRadioButton";
			VerticalRadioButton.Size = new System.Drawing.Size(130, 21);
			VerticalRadioButton.TabIndex = 3;
			VerticalRadioButton.TabStop = true;
			VerticalRadioButton.Text = "Vertical";
			VerticalRadioButton.UseVisualStyleBackColor = true;
			//
			// HorizontalRadioButton
			//
			HorizontalRadioButton.Location = new System.Drawing.Point(36, 111);
			HorizontalRadioButton.Name = "HorizontalRadioButton";
			HorizontalRadioButton.Size = new System.Drawing.Size(151, 21);
			HorizontalRadioButton.TabIndex = 2;
			HorizontalRadioButton.TabStop = true;
			HorizontalRadioButton.Text = "Horizontal";
			HorizontalRadioButton.UseVisualStyleBackColor = true;
			//
			// VerticalPictureBox
			//
			VerticalPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			VerticalPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("VerticalPictureBox.Image")));
			VerticalPictureBox.Location = new System.Drawing.Point(311, 37);
			VerticalPictureBox.Name = "VerticalPictureBox";
			VerticalPictureBox.Size = new System.Drawing.Size(48, 48);
			VerticalPictureBox.TabIndex = 1;
			VerticalPictureBox.TabStop = false;
			//
			// HorizontalPictureBox
			//
			HorizontalPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			HorizontalPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("HorizontalPictureBox.Image")));
			HorizontalPictureBox.Location = new System.Drawing.Point(63, 37);
			HorizontalPictureBox.Name = "HorizontalPictureBox";
			HorizontalPictureBox.Size = new System.Drawing.Size(48, 48);
			HorizontalPictureBox.TabIndex = 0;
			HorizontalPictureBox.TabStop = false;
			//
			// DialogPictographWizard
			//
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(440, 366);
			Controls.Add(Panel1);
			Controls.Add(Panel2);
			Controls.Add(CancelButton);
			Controls.Add(FinishButton);
			Controls.Add(NextButton);
			Controls.Add(BackButton);
			Controls.Add(groupBox1);
			Controls.Add(button1);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DialogPictographWizard";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "DialogPictographWizard";
			Panel1.ResumeLayout(false);
			Panel2.ResumeLayout(false);
			DisplayTypeGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(pictureBox3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(pictureBox2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
			OrientationGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(VerticalPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(HorizontalPictureBox)).EndInit();
			ResumeLayout(false);
			}

		#endregion

		#region Constructors

		/// <summary>
		/// Builds the wizard around the caller's stored channel array, which it edits in place.
		/// Order matters: the controls must exist before SetLanguageOverride assigns their texts,
		/// and ReadConnectedSensors must fill _SensorDetails before the first tick compares against
		/// it.
		/// </summary>
		public DialogPictographWizard(Mode_Pictogram Parent, InterfaceBase Interface, Mode_Pictogram.PictogramChannel[] StoredChannels, Mode_Pictogram.PictogramMode CurrentMode)
			{
			PICTOGRAM_ICONS_DIR = PictogramObjects.LocalImagesDirectory;

			InitializeComponent();

			SetLanguageOverride(new MessageSetting []
				{
				new MessageSetting(this, "DLG_PIC_TITLE"),					
				new MessageSetting(BackButton, "DLG_PIC_S1"),
				new MessageSetting(NextButton, "DLG_PIC_S2"),
				new MessageSetting(FinishButton, "DLG_PIC_S3"),
				new MessageSetting(CancelButton, "DLG_PIC_S4"),
				
				new MessageSetting(SensorsGroupBox, "DLG_PIC_P1_S1"),
				new MessageSetting(RangeButton, "DLG_PIC_P1_S2"),
				new MessageSetting(PictureButton, "DLG_PIC_P1_S3"),
				new MessageSetting(NameButton, "DLG_PIC_P1_S4"),

				new MessageSetting(OrientationGroupBox, "DLG_PIC_P2_S1"),
				new MessageSetting(HorizontalRadioButton, "DLG_PIC_P2_S2"),
				new MessageSetting(VerticalRadioButton, "DLG_PIC_P2_S3"),
				new MessageSetting(DisplayTypeGroupBox, "DLG_PIC_P2_S4"),
				new MessageSetting(PictogramRadioButton, "DLG_PIC_P2_S5"),
				new MessageSetting(BlockRadioButton, "DLG_PIC_P2_S6"),
				new MessageSetting(BarRadioButton, "DLG_PIC_P2_S7")
				});

			_Parent = Parent;
			_Interface = Interface;
			_CurrentMode = CurrentMode;

			// One entry per channel for up to 8 channels; ReadConnectedSensors writes the fields
			// of each entry directly.
			_SensorDetails = new Mode_Pictogram.SensorDetails [8];
			_StoredChannels = StoredChannels;

			BackButton.Click += new EventHandler(BackButton_Click);
			NextButton.Click += new EventHandler(NextButton_Click);
			RangeButton.Click += new EventHandler(RangeButton_Click);
			PictureButton.Click += new EventHandler(PictureButton_Click);
			NameButton.Click += new EventHandler(NameButton_Click);

			FormClosing += new FormClosingEventHandler(DialogPictographWizard_FormClosing);

			// The first read compares against the empty cache, so each channel whose reported
			// details differ from it gets flagged as changed here.
			ReadConnectedSensors();

			// Clearing the flag after the initial read stops the first tick from rebuilding the
			// list just because the cache was filled; the list is built from the caller's stored
			// channels instead.
			_SensorsChanged = false;

			SetupListViewControl();
			SetInitialControlStates();
			
			// Paired with KeepAwake.Stop in the FormClosing handler.
			KeepAwake.Start();

			// The timer starts only after the list exists, since a tick may rebuild it.
			_DetectTimer = new System.Windows.Forms.Timer();
			_DetectTimer.Interval = DETECT_INTERVAL;
			_DetectTimer.Tick += new EventHandler(DetectTimer_Tick);
			// Starting also clears _InEvent, so the handlers begin active.
			StartDetectTimer();
			}

		/// <summary>
		/// Sets up checkbox selection with one selected item at a time and mouse-only navigation,
		/// then fills the list from _StoredChannels.
		/// </summary>
		private void SetupListViewControl()
			{
			// OneClick to use the item checkbox as a selection facility
			ChannelListView.Activation = ItemActivation.OneClick;

			// MouseClie to detect the closing of the checkbox
			ChannelListView.MouseClick += new MouseEventHandler(ChannelListView_MouseClick);
			// Swallowing keys keeps selection changes to mouse clicks, the only path that sets
			// _SelectedSensor and enables the option buttons.
			ChannelListView.KeyDown += new KeyEventHandler(ChannelListView_KeyDown);
			// An emptied selection disables the option buttons so they can't act on a stale
			// _SelectedSensor.
			ChannelListView.SelectedIndexChanged += new EventHandler(ChannelListView_SelectedIndexChanged);
			ChannelListView.CheckBoxes = true;
			ChannelListView.MultiSelect = false;

			// Now populate the control
			PopulateListView();
			}

		/// <summary>
		/// Both pages start with the option buttons disabled; they are enabled only after a sensor
		/// is clicked in the list.
		/// </summary>
		private void SetInitialControlStates()
			{
			// Set the parent of the two wizard panels
			Panel1.Parent = this;
			// Both panels sit at the same spot; SetPanelState picks the visible one by bringing it
			// to front.
			Panel2.Parent = this;

			// Dissable the back button - we are on the first page
			BackButton.Enabled = false;

			// Set the initial states of the two setting radio buttons
			// on the third panel
			HorizontalRadioButton.Click += new EventHandler(Panel3_RadioButton_Click);
			VerticalRadioButton.Click += new EventHandler(Panel3_RadioButton_Click);
			PictogramRadioButton.Click += new EventHandler(Panel3_RadioButton_Click);
			BlockRadioButton.Click += new EventHandler(Panel3_RadioButton_Click);
			BarRadioButton.Click += new EventHandler(Panel3_RadioButton_Click);

			// Mirrors the parent's orientation into the radio buttons and the pending value; an
			// orientation matching neither case leaves the pending value at its default.
			switch (_Parent.CurrentOrientation)
				{
				case ViewPictogram.Orientation.Horizontal:
					HorizontalRadioButton.Checked = true;
					_NewGraphOrientation = ViewPictogram.Orientation.Horizontal;
					break;

				case ViewPictogram.Orientation.Vertical:
					VerticalRadioButton.Checked = true;
					_NewGraphOrientation = ViewPictogram.Orientation.Vertical;
					break;
				}

			// Same for display mode: the matching button is checked and the pending value seeded,
			// and an unmatched mode leaves the default.
			switch (_Parent.CurrentDisplayMode)
				{
				case ViewPictogram.DisplayMode.Pictogram:
					PictogramRadioButton.Checked = true;
					_NewDisplayMode = ViewPictogram.DisplayMode.Pictogram;
					break;

				case ViewPictogram.DisplayMode.BlockGraph:
					BlockRadioButton.Checked = true;
					_NewDisplayMode = ViewPictogram.DisplayMode.BlockGraph;
					break;

				case ViewPictogram.DisplayMode.BarGraph:
					BarRadioButton.Checked = true;
					_NewDisplayMode = ViewPictogram.DisplayMode.BarGraph;
					break;
				}

			// Dissable the sensor option buttons
			RangeButton.Enabled = false;
			PictureButton.Enabled = false;
			NameButton.Enabled = false;
			}

		#endregion

		#region Detect Input/Output timer

		//
		// Detect Timer methods

		// Call from main loop to start processing
		public void StartInputDetection()
			{
			// Creates a fresh timer wired to the same tick handler and starts it; unlike
			// StartDetectTimer it does not change _InEvent.
			_DetectTimer = new System.Windows.Forms.Timer();
			_DetectTimer.Interval = DETECT_INTERVAL;
			_DetectTimer.Tick += new EventHandler(DetectTimer_Tick);
			_DetectTimer.Start();
			}

		// Start/Stop used when we go into a dialog from this level
		private void StopDetectTimer()
			{
			// With no timer, neither the stop nor the _InEvent change happens.
			if (_DetectTimer != null)
				{
				_DetectTimer.Stop();
				// Marks a handler as busy; ticks and option clicks that arrive meanwhile return
				// early.
				_InEvent = true;
				}
			}

		private void StartDetectTimer()
			{
			if (_DetectTimer != null)
				{
				_DetectTimer.Start();
				_InEvent = false;
				}
			}

		/// <summary>
		/// Polls the instrument once per tick, with the timer stopped during the read so ticks
		/// never overlap.
		/// </summary>
		private void DetectTimer_Tick(object sender, EventArgs e)
			{
			if (_InEvent)
				return;			// Exit if we are still in an event - don't reset

			// Make sure we stop
			StopDetectTimer();

			// The list is rebuilt only when the read fully succeeded and at least one channel
			// changed; a failed read leaves the list as it was.
			if (ReadConnectedSensors() && _SensorsChanged)
				{
				_SensorsChanged = false;
				RepopulateListView();
				}

			// Restarting clears _InEvent, so each path out of the tick leaves the handlers
			// enabled.
			StartDetectTimer();
			}

		#endregion

		#region Radio Button-click events

		/// <summary>
		/// Maps the clicked radio button to its setting; a sender that is none of the five buttons
		/// is ignored.
		/// </summary>
		private void Panel3_RadioButton_Click(object sender, EventArgs e)
			{
			RadioButton SenderButton = sender as RadioButton;

			if (SenderButton == HorizontalRadioButton)
				SetGraphOrientation(ViewPictogram.Orientation.Horizontal);

			else if (SenderButton == VerticalRadioButton)
				SetGraphOrientation(ViewPictogram.Orientation.Vertical);

			else if (SenderButton == PictogramRadioButton)
				SetGraphDisplayMode(ViewPictogram.DisplayMode.Pictogram);

			else if (SenderButton == BlockRadioButton)
				SetGraphDisplayMode(ViewPictogram.DisplayMode.BlockGraph);

			else if (SenderButton == BarRadioButton)
				SetGraphDisplayMode(ViewPictogram.DisplayMode.BarGraph);
			}

		//
		// Code for connected sensor optional settings buttons

		private void SetGraphOrientation(ViewPictogram.Orientation NewOrientation)
			{
			// Checks the matching radio button, so a call from code keeps the buttons in step with
			// the pending value.
			switch (NewOrientation)
				{
				case ViewPictogram.Orientation.Horizontal:
					HorizontalRadioButton.Checked = true;
					break;

				case ViewPictogram.Orientation.Vertical:
					VerticalRadioButton.Checked = true;
					break;
				}

			// The pending value is stored even when it matched no case above.
			_NewGraphOrientation = NewOrientation;
			}

		private void SetGraphDisplayMode(ViewPictogram.DisplayMode NewMode)
			{
			switch (NewMode)
				{
				case ViewPictogram.DisplayMode.Pictogram:
					PictogramRadioButton.Checked = true;
					break;

				case ViewPictogram.DisplayMode.BlockGraph:
					BlockRadioButton.Checked = true;
					break;

				case ViewPictogram.DisplayMode.BarGraph:
					BarRadioButton.Checked = true;
					break;
				}

			_NewDisplayMode = NewMode;
			}

		#endregion

		/// <summary>
		/// Per-item data held in ListViewItem.Tag by MakeListViewItems; ChannelNumber keeps the
		/// channel index as text, and the copy methods parse it back with Convert.ToInt32.
		/// </summary>
		public class ItemDetails
			{
			private string _ChannelNumber;
			private Image _ChannelImage;
			private string _ImageFileName;

			public string ChannelNumber
				{
				get { return _ChannelNumber; }
				set { _ChannelNumber = value; }
				}

			public Image ChannelImage
				{
				get { return _ChannelImage; }
				set { _ChannelImage = value; }
				}

			public string ImageFileName
				{
				get { return _ImageFileName; }
				set { _ImageFileName = value; }
				}

			public ItemDetails()
				{
				// Defaults describe channel 0 with a blank 128 by 128 bitmap and no file name.
				_ChannelNumber = "0";
				_ChannelImage = new Bitmap(128, 128);
				_ImageFileName = "";
				}
			}

		#region Generic component wizard handling code

		//
		// Generic methods for handling panel change in component editor wizard

		private void BackButton_Click(object sender, EventArgs e)
			{
			// SetPanelState clamps the index, so Back on page 1 stays on page 1.
			_PanelIndex--;
			SetPanelState();
			}

		private void NextButton_Click(object sender, EventArgs e)
			{
			_PanelIndex++;
			SetPanelState();
			}

		/// <summary>
		/// Clamps the page index and shows that page. Example: Next on page 2 raises the index to
		/// 3, which clamps back to 2, so page 2 stays shown with Next disabled.
		/// </summary>
		private void SetPanelState()
			{
			if (_PanelIndex < 1)
				_PanelIndex = 1;

			if (_PanelIndex > PANEL_COUNT)
				_PanelIndex = PANEL_COUNT;

			// set default states
			BackButton.Enabled = true;
			NextButton.Enabled = true;

			switch (_PanelIndex)
				{
				// Returning to page one resumes sensor polling and disables the option buttons, so
				// a sensor must be clicked again before Range, Picture or Name act.
				case 1:
					StartDetectTimer();
					Panel1.BringToFront();
					Refresh();
					DisableOptionButtons();
					BackButton.Enabled = false;
					break;

				// Polling stops on page two, so the list isn't rebuilt while it is hidden.
				case PANEL_COUNT:
					StopDetectTimer();
					Panel2.BringToFront();
					Refresh();
					NextButton.Enabled = false;
					break;
				}
			}

		#endregion

		#region Public properties

		/// <summary>
		/// Pending display mode from page two, seeded from the parent's current mode.
		/// </summary>
		public ViewPictogram.DisplayMode NewDisplayMode
			{
			get { return _NewDisplayMode; }
			}

		public ViewPictogram.Orientation NewGraphOrientation
			{
			get { return _NewGraphOrientation; }
			}

		/// <summary>
		/// Returns the live item collection of the list, not a copy.
		/// </summary>
		public ListView.ListViewItemCollection ConnectedSensors
			{
			get { return ChannelListView.Items; }
			}

		// This function is used to clone the listview items on entry to the wizard
		public ListViewItem[] CopyOfListViewItems
			{
			get
				{
				// Eight slots indexed by the channel number in each item's ItemDetails tag; slots
				// for channels not in the list stay null. Example: items for channels 1 and 4 fill
				// slots 1 and 4 only.
				ListViewItem[] Items = new ListViewItem[8];

				foreach (ListViewItem lvi in ChannelListView.Items)
					{
					ItemDetails Details = (ItemDetails)lvi.Tag;
					int Index = Convert.ToInt32(Details.ChannelNumber);
					Items[Index] = (ListViewItem)lvi.Clone();
					}

				return Items;
				}
			}

		// This function is used to clone the listview images on entry to the wizard
		public Image[] CopyOfListViewImages
			{
			get
				{
				// Images are copied by list position, not channel number, into 8 slots; each
				// non-null image is cloned, so the copies don't share the list's image objects.
				Image[] Images = new Image[8];

				for (int i = 0; i < ChannelListView.LargeImageList.Images.Count; i++)
					{
					if (ChannelListView.LargeImageList.Images[i] != null)
						Images[i] = (Image)ChannelListView.LargeImageList.Images[i].Clone();
					}

				return Images;
				}
			}

		public Mode_Pictogram.PictogramChannel[] StoredChannels
			{
			get { return _StoredChannels; }
			}

		public int[] SelectedSensors
			{
			get
				{
				// Sized to the checked count; Index starts at -1 and is pre-incremented, so the
				// first checked item lands in slot 0.
				int[] SensorIndexes = new int [ChannelListView.CheckedItems.Count];

				int Index = -1;

				foreach (ListViewItem lvi in ChannelListView.CheckedItems)
					{
					SensorIndexes[++Index] = Convert.ToInt32(lvi.Tag);
					}

				return SensorIndexes;
				}
			}

		public int NoOfSelectedItems
			{
			get	{ return _NoOfSelectedItems; }
			}

		#endregion

		#region ListViewOptions
		
		//
		// Support methods for connected sensors page

		private void PopulateListView()
			{
			ChannelListView.SuspendLayout();
			// Clearing and assigning new image lists restarts image indexes at 0 along with the
			// items.
			ChannelListView.Clear();
			ChannelListView.SmallImageList = new ImageList();
			ChannelListView.LargeImageList = new ImageList();

			// Make the images larger
			ChannelListView.LargeImageList.ImageSize = new Size(CHANNEL_LIST_VIEW_ICON_SIZE, CHANNEL_LIST_VIEW_ICON_SIZE);
			ChannelListView.LargeImageList.ColorDepth = ColorDepth.Depth32Bit;

			// Get capabilities
			int ChannelCount = _Interface.GetCapabilities().nNumChannels;

			// Only channels A and B are kept in IpCounting mode; the loop bound comes from the
			// instrument, so _StoredChannels must have at least that many entries.
			int ChannelA = _Interface.GetChannelANo();
			int ChannelB = _Interface.GetChannelBNo();

			for (int i = 0; i < ChannelCount; i++)
				{
				// A channel with no stored object gets neither an item nor an image.
				if (_StoredChannels[i] == null)
					continue;

				// Only include the sensors being used as the trigger
				if ((_CurrentMode == Mode_Pictogram.PictogramMode.IpCounting)
					&& (i != ChannelA) && (i != ChannelB))
					{
					// Excluded channels are deselected in the stored array but keep their object,
					// whereas RepopulateListView nulls them.
					_StoredChannels[i].ChannelIsSelected = false;
					}
				else
					{
					// Add image and set index
					ChannelListView.LargeImageList.Images.Add(_StoredChannels[i].ListViewImage);
					// The image goes in first and the item gets index Count-1, so item k uses
					// image k; GetCopyOfListViewItems relies on this. Example: listing channels 0
					// and 3 gives images 0 and 1, with the channel 3 item at position 1 on image
					// 1.
					_StoredChannels[i].ChannelListViewItem.ImageIndex = ChannelListView.LargeImageList.Images.Count - 1;

					// Add a copy of the stored item
					ChannelListView.Items.Add((ListViewItem)_StoredChannels[i].ChannelListViewItem.Clone());
					// The list holds a clone, so its checked state is copied from the stored
					// channel, and later edits to the list item don't reach _StoredChannels by
					// themselves.
					ChannelListView.Items[ChannelListView.Items.Count - 1].Checked = _StoredChannels[i].ChannelIsSelected;
					}
				}

			ChannelListView.ResumeLayout();
			}

		#region Functions for manually setting up the list view after closing the dialog

		// This function is used to add the listview items and the listview images on exit from the wizard
		// It relies heavily on the clone functions to ensure all the details are captured and copied 
		// across properly
		public void GetCopyOfListViewItems(out ListViewItem[] ClonedItems, out Image[] ClonedImages)
			{
			// Both arrays have 8 slots indexed by the channel number in each item's ItemDetails
			// tag; channels without an item leave null slots.
			ClonedItems = new ListViewItem [8];
			ClonedImages = new Image[8];

			foreach (ListViewItem lvi in ChannelListView.Items)
				{
				ItemDetails Details = (ItemDetails)lvi.Tag;
				int Index = Convert.ToInt32(Details.ChannelNumber);
				// The image is taken at the item's list position, which matches the item's own
				// image because items and images are added together.
				ClonedItems[Index] = (ListViewItem)lvi.Clone();

				// Clone also the image used by the item - we need to make sure to store the 
				// range-adjusted image, this has been stored in the list-view control
				ClonedImages[Index] = (Image)ChannelListView.LargeImageList.Images[lvi.Index].Clone();
				}
			}

		#endregion

		//
		// Function to manually find (and return the index of) an item in a list given its tag
		//
		private bool FindItemWithTag(ListView.ListViewItemCollection Items, string TagToFind, out int Index)
			{
			// Returns the position of the first item whose tag, cast to string, equals TagToFind;
			// with no match Index stays -1 and the result is false.
			Index = -1;
			foreach (ListViewItem lvi in Items)
				{
				if ((string)lvi.Tag == TagToFind)
					{
					Index = lvi.Index;
					return true;
					}
				}
			return false;
			}

		//
		// Function to manually insert an item in a sorted sequence order
		//
		private void AddItem(ListView.ListViewItemCollection Items, ListViewItem NewItem, ImageList CurrentImages, Image NewImage)
			{
			// With an empty collection the new item and its image both go to position 0 and the
			// method returns.
			int ItemTag = 0;

			// If no items in the collection just insert
			if (Items.Count == 0)
				{
				Items.Insert(0, NewItem);
				CurrentImages.Images[0] = NewImage;
				Items[0].ImageIndex = 0;
				return;
				}

			// Get the new item tag
			int NewTag = Convert.ToInt32(NewItem.Tag);

			// Otherwise each existing item's integer tag is compared with the new one, and the new
			// item and image are inserted at that tag minus one or plus one.
			foreach (ListViewItem lvi in Items)
				{
				ItemTag = Convert.ToInt32(lvi.Tag);

				if (NewTag < ItemTag)
					{
					Items.Insert(ItemTag - 1, NewItem);
					CurrentImages.Images[ItemTag - 1] = NewImage;
					Items[ItemTag - 1].ImageIndex = ItemTag - 1; ;
					}

				if (NewTag > ItemTag)
					{
					Items.Insert(ItemTag + 1, NewItem);
					CurrentImages.Images[ItemTag + 1] = NewImage;
					Items[ItemTag + 1].ImageIndex = ItemTag + 1; ;
					}
				}
			}

		/// <summary>
		/// Handles a click on a sensor by recording its position and channel, then asking the
		/// instrument whether its range can be set.
		/// </summary>
		private void ChannelListView_MouseClick(object sender, EventArgs e)
			{
			if (_InEvent)
				return;			// Exit if we are still in an event

			StopDetectTimer();

			ListView lv = sender as ListView;

			// Only acts when the click left an item selected; either way the interface is closed
			// and the timer restarted at the end.
			if (lv.SelectedIndices.Count != 0)
				{
				_SelectedSensor = lv.SelectedIndices[0];			// The ListView selection

				ListViewItem lvi = ChannelListView.Items[_SelectedSensor];

				_SelectedChannel = 0;

				try
					{
					// Channel number from the item's tag; if the conversion throws, channel 0 is
					// kept.
					_SelectedChannel = Convert.ToInt32(lvi.Tag);		// CH0 - CH11
					}
				catch
					{
					}

				// Control the option buttons
				if (!_Interface.Open())
					RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
				else
					{
					// A failed open or configurability query leaves the option buttons as they
					// were.
					bool IsConfigurable;

					// We now know which sensor is selected
					if (!_Interface.SensorIsConfigurable(_SelectedChannel, out IsConfigurable))
						RTLHelp.RTLMessageBoxShow("Communications error");
					else
						{
						// Can sensor limits be changed
						if (IsConfigurable)
							RangeButton.Enabled = true;
						else
							RangeButton.Enabled = false;

						// NOTE:	* Do not disable Picture or Iname for no-sensor
						//			* This allows the user to call these displays from the main menu
						//			  without having a sensor connected
						PictureButton.Enabled = true;
						NameButton.Enabled = true;
						}
					}
				}

			// Runs on every path, including when no item was selected and Open was never called.
			_Interface.Close();
			StartDetectTimer();
			}

		private void ChannelListView_KeyDown(object sender, KeyEventArgs e)
			{
			// Dissable key cursor movements - rely on mouse-click only
			e.Handled = true;
			}

		private void ChannelListView_SelectedIndexChanged(object sender, EventArgs e)
			{
			// No-item selected
			if (ChannelListView.SelectedIndices.Count == 0)
				DisableOptionButtons();
			}

		/// <summary>
		/// Opens the range dialog for the channel from the last list click.
		/// </summary>
		private void RangeButton_Click(object sender, EventArgs e)
			{
			if (_InEvent)
				return;			// Exit if we are still in an event

			StopDetectTimer();

			// Open and get the current settings
			if (!_Interface.Open())
				RTLHelp.RTLMessageBoxShow(MT.LU("SCONF_S1"));
			else
				{
				// NOTE: We do not call any display functions here 

				// Allow the user to configure the sensor
				DialogSetRange Dialog = new DialogSetRange(_Interface, _SelectedChannel);

				// On OK the interface is closed before ReadConnectedSensors, which opens and
				// closes it itself. The new range then counts as a change, and the rebuild gives
				// altered channels fresh objects.
				if (Dialog.ShowDialog() == DialogResult.OK)
					{
					_Interface.Close();

					// Re-read the sensor details
					ReadConnectedSensors();

					//
					// Update the list view
					//
					RepopulateListView();
					}
				}

			// Also runs after the OK path, so Close is called twice there.
			_Interface.Close();

			// Return focus to the list-view control
			ChannelListView.Focus();
			StartDetectTimer();
			}

		/// <summary>
		/// Lets the user pick an icon file for the clicked channel from thumbnails of every file
		/// PictogramObjects lists.
		/// </summary>
		private void PictureButton_Click(object sender, EventArgs e)
			{
			if (_InEvent)
				return;			// Exit if we are still in an event

			StopDetectTimer();

			string [] Files;

			// Get the list of icon files
			if (!PictogramObjects.GetFileListing(out Files))
				{
				// No file listing: resume polling and stop.
				StartDetectTimer();
				return;
				}

			// Get the list of icons as images in a list
			if (CreateImageList(Files, out ImageList PictogramIcons))
				{
				DialogPictographOptions Dialog = new DialogPictographOptions();
					
				// Add the icons into the list control
				int index = 0;
				// One blank item per file, with ImageIndex equal to its order, so item i shows the
				// thumbnail of Files[i] and a selected index maps straight back to a file.
				foreach (string Item in Files)
					{
					ListViewItem lvi = new ListViewItem();
					Dialog.ImageListView.Items.Add(lvi);
					// The left side is evaluated first, so the item position and ImageIndex both
					// use the value from before index advances.
					Dialog.ImageListView.Items[index].ImageIndex = index++;
					}
						
				// Set the large images list
				Dialog.ImageListView.LargeImageList = PictogramIcons;
				Dialog.ImageListView.Activation = ItemActivation.Standard;

				// Display the dialog
				if (Dialog.ShowDialog() == DialogResult.OK)
					{
					// Item(s) selected? Get first selection only
					ListView.SelectedIndexCollection Indexes = Dialog.ImageListView.SelectedIndices;

					// Only the first selection is used; with none, the channel is left unchanged.
					if (Indexes.Count > 0)
						{
						// Get the selected item
						ListViewItem lvi = ChannelListView.Items[_SelectedSensor];

						// The stored channel is indexed by the tag's channel number, while the
						// list image is replaced at the item's position.
						int myTag = Convert.ToInt32(lvi.Tag);

						// Get the selected image file
						int SelectedIndex = Indexes[0];

						// Update the tag and lvi objects
						_StoredChannels[myTag].UnscaledImage = Image.FromFile(Files[SelectedIndex]);
						_StoredChannels[myTag].ImageFileName = Files[SelectedIndex];

						// Update the listview image
						ChannelListView.LargeImageList.Images[lvi.Index] = _StoredChannels[myTag].ListViewImage;
						// Redraw so the replaced image shows.
						ChannelListView.Invalidate();
						}
					}
				}

			// Return focus to the list-view control
			ChannelListView.Focus();
			StartDetectTimer();
			}

		private void NameButton_Click(object sender, EventArgs e)
			{
			if (_InEvent)
				return;			// Exit if we are still in an event

			StopDetectTimer();

			// Uses the current selection; the button is only enabled after a click that selected
			// an item.
			int index = ChannelListView.SelectedIndices[0];

			DialogEditString Dialog = new DialogEditString(MT.LU("DLG_NAME_TITLE"));
			Dialog.strText = ChannelListView.Items[index].Text;

			if (Dialog.ShowDialog() != DialogResult.OK)
				{
				StartDetectTimer();
				return;
				}

			// Allow the user to configure the sensor
			ChannelListView.Items[index].Text = Dialog.strText;

			//
			// Since we are in pictogram mode we also want to 
			// update the stored channel object
			//
			ListViewItem lvi = ChannelListView.Items[index];
			// The list holds a clone of the stored item, so the new name is also written to the
			// stored channel's item; otherwise the next rebuild, which clones from the store,
			// would lose it.
			int Tag = Convert.ToInt32(lvi.Tag);
			_StoredChannels[Tag].ChannelListViewItem.Text = Dialog.strText;

			StartDetectTimer();
			}

		private void DisableOptionButtons()
			{
			RangeButton.Enabled = false;
			PictureButton.Enabled = false;
			NameButton.Enabled = false;
			}

		/// <summary>
		/// Returns false, with Files null, when the directory is missing; otherwise concatenates
		/// the matches of each filter in filter order, so a file matching two filters appears
		/// twice.
		/// </summary>
		private bool GetDirListing(string IconDirectory, out string[] Files)
			{
			Files = null;

			if (!Directory.Exists(IconDirectory))
				return false;

			// Get file listing for each file pattern - use arraylist for dynamic concatenation
			ArrayList MatchingFiles = new ArrayList();

			foreach (string Filter in PictogramObjects.FileFilters)
				MatchingFiles.AddRange(Directory.GetFiles(IconDirectory, Filter));

			Files = MatchingFiles.ToArray(typeof(string)) as string[];

			return true;
			}

		/// <summary>
		/// Builds 32-bit thumbnails of each file at PictogramObjects.IconSize; it returns true on
		/// every path, and a file that Image.FromFile can't load throws out of the method.
		/// </summary>
		private bool CreateImageList(string[] ImageFiles, out ImageList ImageIcons)
			{
			// Create the image list control
			ImageIcons = new ImageList();

			// Set list type to 32 bits per pixel
			ImageIcons.ColorDepth = ColorDepth.Depth32Bit;

			// Load images into icons
			int IconSize = PictogramObjects.IconSize;
			ImageIcons.ImageSize = new Size(IconSize, IconSize);

			// Prevent using images internal thumbnail
			Image.GetThumbnailImageAbort ThumbnailCallback = new Image.GetThumbnailImageAbort(AbortThumbnail);

			foreach (string item in ImageFiles)
				{
				Image tempImage = Image.FromFile(item);
				Image ThumbNail = tempImage.GetThumbnailImage(IconSize, IconSize, ThumbnailCallback, IntPtr.Zero);
				ImageIcons.Images.Add(ThumbNail);
				}

			return true;
			}

		/// <summary>
		/// Thumbnail abort callback; returning false never aborts.
		/// </summary>
		private bool AbortThumbnail()
			{
			return false;
			}

		private void DialogPictographWizard_FormClosing(object sender, FormClosingEventArgs e)
			{
			if (_DetectTimer != null)
				_DetectTimer.Stop();

			// The instrument connection is closed whether the dialog was accepted or cancelled.
			_Interface.Close();

			// Copy the selection state of each item when the wizard is accepted
			if (DialogResult == DialogResult.OK)
				{
				// Only an OK close copies check states back; a cancel keeps the stored selections,
				// though channel objects replaced by rebuilds stay replaced in the shared array.
				foreach (ListViewItem lvi in ChannelListView.Items)
					{
					int myTag = Convert.ToInt32(lvi.Tag);

					if (lvi.Checked)
						{
						_StoredChannels[myTag].ChannelIsSelected = true;
						// Adds one per checked item to the current count.
						_NoOfSelectedItems++;
						}
					else
						_StoredChannels[myTag].ChannelIsSelected = false;
					}
				}

			KeepAwake.Stop();
			}

		#endregion

		#region ConnectedSensors

		/// <summary>
		/// Reads each channel from the instrument and updates the cache, returning false if the
		/// open, the full read or any per-channel query fails. A failure partway through leaves
		/// earlier channels updated and their flags set.
		/// </summary>
		private bool ReadConnectedSensors()
			{
			// Clear the changed-sensor map for all channels
			for (int i = 0; i < _SensorMap.Length; i++)
				{
				_SensorMap[i] = false;
				}

			// Open connection to instrument
			if (!_Interface.Open())
				{
				_Interface.Close();
				return false;
				}

			// NB: We must call each time since sensors may have changed without us knowing
			if (!_Interface.ReadAllChannels())
				{
				_Interface.Close();
				return false;
				}

			// Get the details for each channel
			int ChannelCount = _Interface.GetCapabilities().nNumChannels;

			// Loops up to the instrument's channel count, so _SensorDetails and _SensorMap must
			// hold at least that many entries.
			for (int i = 0; i < ChannelCount; i++)
				{
				if (!_Interface.GetAnalogueChannelInfo(i, out _strName, out _strUnits, out _fMin, out _fMax, out _nDps, out _nSensorClass, out _nSensorID, out _bIsNoSensor))
					{
					_Interface.Close();
					return false;
					}

				// If all the range settings are the same do not process
				if ((_SensorDetails[i].bIsNoSensor != _bIsNoSensor)
					|| (_SensorDetails[i].fRangeXMin != _fMin)
					|| (_SensorDetails[i].fRangeXMax != _fMax)
					|| (_SensorDetails[i].strUnits != _strUnits)
					|| (_SensorDetails[i].nSensorID != _nSensorID)
					|| (_SensorDetails[i].strName != _strName))
					{
					// Reached when presence, range, units, ID or name differ; decimal places and
					// class are refreshed here, but a change in them alone is not detected.
					// Example: a range going from 0–100 to 0–50 with the same sensor ID lands
					// here.
					_SensorDetails[i].strName = _strName;
					_SensorDetails[i].nSensorID = _nSensorID;
					_SensorDetails[i].strUnits = _strUnits;
					_SensorDetails[i].fRangeXMin = _fMin;
					_SensorDetails[i].fRangeXMax = _fMax;
					_SensorDetails[i].nDps = _nDps;
					_SensorDetails[i].nSensorClass = _nSensorClass;
					// Live readings for the changed channel restart at zero.
					_SensorDetails[i].fData = 0.0f;
					_SensorDetails[i].fDataMin = 0.0f;
					_SensorDetails[i].fDataMax = 0.0f;
					_SensorDetails[i].bIsNoSensor = _bIsNoSensor;

					// When _RangeChanged is set, the first changed channel clears it instead of
					// being flagged, so that change alone does not trigger a rebuild.
					if (!_RangeChanged)
						{
						//
						// NOTE: _SensorMap is set to false before this loop,
						// changed channels are recorded in _SensorMap
						//
						_SensorsChanged = true;
						_SensorMap[i] = true;
						}
					else
						_RangeChanged = false;
					}
				}

			// Closes on success too, so each read is a full open, read and close cycle.
			_Interface.Close();
			return true;
			}

		/// <summary>
		/// Builds an image list and an 8-slot item array indexed by channel; index advances with i,
		/// so it always equals the channel number.
		/// </summary>
		private bool MakeListViewItems(out ImageList ListViewImages, out ListViewItem[] ListViewItems)
			{
			int index = -1;

			// Allocate and set the image size as larger
			ListViewImages = new ImageList();
			ListViewImages.ImageSize = new Size(CHANNEL_LIST_VIEW_ICON_SIZE, CHANNEL_LIST_VIEW_ICON_SIZE);
			ListViewImages.ColorDepth = ColorDepth.Depth32Bit;

			ListViewItems = new ListViewItem[8];
			Image ChannelImage;

			int ChannelCount = _Interface.GetCapabilities().nNumChannels;

			for (int i = 0; i < ChannelCount; i++)
				{
				index++;

				if (_SensorDetails[i].bIsNoSensor)
					{
					//
					// In this version we need to maintain a constant image index into the image array
					// otherwise all the icons to the left of this one are incrorectly displayed
					//
					ListViewItems[index] = null;
					// Example: with channels 0 and 2 connected and 1 empty, the images are channel
					// 0, blank, channel 2, so channel 2 still uses image 2.
					ListViewImages.Images.Add(new Bitmap(CHANNEL_LIST_VIEW_ICON_SIZE, CHANNEL_LIST_VIEW_ICON_SIZE));		// Black bitmap
					}
				else
					{
					string ImageFileName = "";
					
					// Get the image
					GetSensorImage(_SensorDetails[index], index, out ChannelImage, out ImageFileName);

					//
					// Manual Resizing of image
					//
					ItemDetails Details = new ItemDetails();
					Details.ChannelImage = ChannelImage;
					Details.ImageFileName = ImageFileName;

					//
					// Scale Image
					//
					Image.GetThumbnailImageAbort NewThumbnailCallback = new Image.GetThumbnailImageAbort(AbortThumbnail);
					// Thumbnail at list icon size; a null result ends the build with false,
					// leaving the images and items for earlier channels in the outputs.
					Image Thumbnail = ChannelImage.GetThumbnailImage(CHANNEL_LIST_VIEW_ICON_SIZE, CHANNEL_LIST_VIEW_ICON_SIZE, NewThumbnailCallback, IntPtr.Zero);

					if (Thumbnail == null)
						return false;

					ListViewImages.Images.Add(Thumbnail);

					ListViewItem item = new ListViewItem();
					item.Text = _SensorDetails[index].strName;
					Details.ChannelNumber = index.ToString();
					item.Tag = Details;
					item.Checked = true;		// Default to counting when connected

					ListViewItems[index] = item;
					}
				}

			return true;
			}

		/// <summary>
		/// The blank bitmap is replaced by what PictogramObjects returns for the sensor ID read
		/// from _SensorDetails at Channel; ImageFileName is passed by ref so PictogramObjects can
		/// fill it in.
		/// </summary>
		public void GetSensorImage(Mode_Pictogram.SensorDetails sd, int Channel, out Image ImageToUse, out string ImageFileName)
			{
			// Set default image (no sensor type)
			ImageToUse = new Bitmap(IMAGE_ICON_SIZE, IMAGE_ICON_SIZE);			// Black bitmap
			ImageFileName = "";

			int nId = _SensorDetails[Channel].nSensorID;
			ImageToUse = PictogramObjects.GetSensorImage(nId, ref ImageFileName);
			}

		/// <summary>
		/// Rebuilds the list and _StoredChannels from the cached sensor details and the change
		/// flags of the last read.
		/// </summary>
		public void RepopulateListView()
			{
			ChannelListView.SuspendLayout();
			// Clearing and assigning new image lists restarts image indexes at 0 along with the
			// items.
			ChannelListView.Clear();
			ChannelListView.SmallImageList = new ImageList();
			ChannelListView.LargeImageList = new ImageList();

			// Make the images larger
			ChannelListView.LargeImageList.ImageSize = new Size(CHANNEL_LIST_VIEW_ICON_SIZE, CHANNEL_LIST_VIEW_ICON_SIZE);
			ChannelListView.LargeImageList.ColorDepth = ColorDepth.Depth32Bit;

			// Get capabilities
			int ChannelCount = _Interface.GetCapabilities().nNumChannels;

			int ChannelA = _Interface.GetChannelANo();
			int ChannelB = _Interface.GetChannelBNo();
			//
			// NB: This function requires the connected sensor list be updated beforehand
			//
			for (int i = 0; i < ChannelCount; i++)
				{
				// A channel without a sensor loses its stored object, so it disappears from the
				// list and from what the caller reads back.
				if (_SensorDetails[i].bIsNoSensor)
					_StoredChannels[i] = null;
				else
					{
					// Only include the sensor being used as the trigger!!
					if ((_CurrentMode == Mode_Pictogram.PictogramMode.IpCounting)
						&& (i != ChannelA) && (i != ChannelB))
						{
							// Remove from stored channels since it is not required
							_StoredChannels[i] = null;
						}
					else
						{
						// A channel flagged in the last read gets a new object from the parent,
						// built from the fresh details, which replaces its previous stored object.
						if (_SensorMap[i])
							{
							//
							// This sensor set has changed - create a new object and add
							//
							Mode_Pictogram.PictogramChannel NewChannel = _Parent.MakeNewPictogramObject(i, _SensorDetails[i]);

							// Add image and set index
							ChannelListView.LargeImageList.Images.Add(NewChannel.ListViewImage);
							// Image index Count-1 keeps item k on image k, as in PopulateListView;
							// the new object's own item is added rather than a clone, unlike the
							// unchanged branch below.
							NewChannel.ChannelListViewItem.ImageIndex = ChannelListView.LargeImageList.Images.Count - 1;

							// Add the new item to the list-view item collection
							ChannelListView.Items.Add(NewChannel.ChannelListViewItem);

							// Update the stored object
							_StoredChannels[i] = NewChannel;
							}
						else
							{	
							//
							// Channel being kept as-is. Get existing stored values for this
							// channel and copy them to the new list view
							//

							// Add image and set index
							ChannelListView.LargeImageList.Images.Add(_StoredChannels[i].ListViewImage);
							// This branch reads _StoredChannels[i], so an unchanged channel's
							// entry must already exist.
							_StoredChannels[i].ChannelListViewItem.ImageIndex = ChannelListView.LargeImageList.Images.Count - 1;

							// Add the item
							ChannelListView.Items.Add((ListViewItem)_StoredChannels[i].ChannelListViewItem.Clone());
							// The list gets a clone, so its check state is copied from the stored
							// channel.
							ChannelListView.Items[ChannelListView.Items.Count - 1].Checked = _StoredChannels[i].ChannelIsSelected;
							} 
						}
					}
				}
			ChannelListView.ResumeLayout();
			}

		#endregion
		}
}
