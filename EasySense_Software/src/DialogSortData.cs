/*
 * A modal dialog in which the user chooses to sort by sample number or by sensor data and, for
 * sensor data, whether values run min to max or max to min. The constructor builds the controls,
 * stores the previous choice in the two fields and calls SetupControls to show it. The change
 * handlers write each new choice back into the same fields, which the caller reads through the
 * properties. The two radio buttons sit in different group boxes, so WinForms does not make them
 * exclusive and the handlers do it themselves.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JalreNex;


namespace EasySense_Software
{
	public class DialogSortData : MIRORIA_Dialog
    {
		/// <summary>
		/// Chosen with SampleButton or SensorButton.
		/// </summary>
		public enum SortCriteria
		{
			SampleNumber = 0,
			SensorData
		}

		/// <summary>
		/// None means neither order check box is checked.
		/// </summary>
		public enum SortOrder
		{
			None = 0,
			MinMax,
			MaxMin
		}

		#region My own instance variables

		private SortCriteria _SortingCritera;
		private SortOrder _SortingOrder;

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SortBySampleGroupBox = new System.Windows.Forms.GroupBox();
			this.SampleButton = new System.Windows.Forms.RadioButton();
			this.SensorButton = new System.Windows.Forms.RadioButton();
			this.SortBySensorGroupBox = new System.Windows.Forms.GroupBox();
			this.MinMaxCheckbox = new System.Windows.Forms.CheckBox();
			this.MaxMinCheckbox = new System.Windows.Forms.CheckBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.SortBySampleGroupBox.SuspendLayout();
			this.SortBySensorGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// SortBySampleGroupBox
			// 
			this.SortBySampleGroupBox.Controls.Add(this.SampleButton);
			this.SortBySampleGroupBox.Location = new System.Drawing.Point(9, 12);
			this.SortBySampleGroupBox.Name = "SortBySampleGroupBox";
			this.SortBySampleGroupBox.Size = new System.Drawing.Size(200, 52);
			this.SortBySampleGroupBox.TabIndex = 0;
			this.SortBySampleGroupBox.TabStop = false;
			this.SortBySampleGroupBox.Text = "Sort By";
			// 
			// SampleButton
			// 
			this.SampleButton.Location = new System.Drawing.Point(6, 19);
			this.SampleButton.Name = "SampleButton";
			this.SampleButton.Size = new System.Drawing.Size(188, 24);
			this.SampleButton.TabIndex = 0;
			this.SampleButton.Text = "Sample Number";
			this.SampleButton.UseVisualStyleBackColor = true;
			// 
			// SensorButton
			// 
			this.SensorButton.Location = new System.Drawing.Point(6, 19);
			this.SensorButton.Name = "SensorButton";
			this.SensorButton.Size = new System.Drawing.Size(188, 24);
			this.SensorButton.TabIndex = 1;
			this.SensorButton.Text = "Sensor";
			this.SensorButton.UseVisualStyleBackColor = true;
			// 
			// SortBySensorGroupBox
			// 
			this.SortBySensorGroupBox.Controls.Add(this.SensorButton);
			this.SortBySensorGroupBox.Controls.Add(this.MinMaxCheckbox);
			this.SortBySensorGroupBox.Controls.Add(this.MaxMinCheckbox);
			this.SortBySensorGroupBox.Location = new System.Drawing.Point(9, 70);
			this.SortBySensorGroupBox.Name = "SortBySensorGroupBox";
			this.SortBySensorGroupBox.Size = new System.Drawing.Size(200, 120);
			this.SortBySensorGroupBox.TabIndex = 1;
			this.SortBySensorGroupBox.TabStop = false;
			this.SortBySensorGroupBox.Text = "Sort By";
			// 
			// MinMaxCheckbox
			// 
			this.MinMaxCheckbox.Location = new System.Drawing.Point(24, 79);
			this.MinMaxCheckbox.Name = "MinMaxCheckbox";
			this.MinMaxCheckbox.Size = new System.Drawing.Size(170, 24);
			this.MinMaxCheckbox.TabIndex = 1;
			this.MinMaxCheckbox.Text = "Min to Max";
			this.MinMaxCheckbox.UseVisualStyleBackColor = true;
			// 
			// MaxMinCheckbox
			// 
			this.MaxMinCheckbox.Location = new System.Drawing.Point(24, 49);
			this.MaxMinCheckbox.Name = "MaxMinCheckbox";
			this.MaxMinCheckbox.Size = new System.Drawing.Size(170, 24);
			this.MaxMinCheckbox.TabIndex = 0;
			this.MaxMinCheckbox.Text = "Max to Min";
			this.MaxMinCheckbox.UseVisualStyleBackColor = true;
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(50, 199);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(119, 23);
			this.OkButton.TabIndex = 2;
			this.OkButton.Text = "OK";
			this.OkButton.UseVisualStyleBackColor = true;
			// 
			// DialogSortData
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(219, 234);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.SortBySensorGroupBox);
			this.Controls.Add(this.SortBySampleGroupBox);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogSortData";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sort Data";
			this.SortBySampleGroupBox.ResumeLayout(false);
			this.SortBySensorGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox SortBySampleGroupBox;
		private System.Windows.Forms.GroupBox SortBySensorGroupBox;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.RadioButton SensorButton;
		private System.Windows.Forms.RadioButton SampleButton;
		private System.Windows.Forms.CheckBox MinMaxCheckbox;
		private System.Windows.Forms.CheckBox MaxMinCheckbox;
		#endregion

        #region constructors

		public DialogSortData(SortCriteria LastSortCriteria, SortOrder LastSortOrder)
			: base()
		{
			InitializeComponent();
			SortingCriteria = LastSortCriteria;
			SortingOrder = LastSortOrder;
			// Must follow the two assignments above, because SetupControls reads the fields they
			// set.
			SetupControls();
		}

        #endregion

		#region Attribute Methods
		public SortCriteria SortingCriteria
		{
			get { return _SortingCritera; }
			set { _SortingCritera = value; }
		}
		public SortOrder SortingOrder
		{
			get { return _SortingOrder; }
			set { _SortingOrder = value; }
		}
		#endregion

		#region Control Event Methods
		//********************************************************************
		/// <summary>
		///     Set up the sort controls from the current criteria and order
		/// </summary>
		private void SetupControls()
		{
			// Clearing and disabling first leaves both order boxes blank and greyed when the
			// criteria is SampleNumber, whatever order was passed in.
			MinMaxCheckbox.Checked = false;
			MaxMinCheckbox.Checked = false;
			MinMaxCheckbox.Enabled = false;
			MaxMinCheckbox.Enabled = false;

			switch (_SortingCritera)
			{
				case SortCriteria.SampleNumber:
					SampleButton.Checked = true;
					break;
				case SortCriteria.SensorData:
					{
						SensorButton.Checked = true;
						MinMaxCheckbox.Enabled = true;
						MaxMinCheckbox.Enabled = true;

						switch (_SortingOrder)
						{
							case SortOrder.None:
								break;
							case SortOrder.MinMax:
								{
									MinMaxCheckbox.Checked = true;
									break;
								}
							case SortOrder.MaxMin:
								{
									MaxMinCheckbox.Checked = true;
									break;
								}

						}
						break;
					}
			}

			// Handlers are attached only after the Checked assignments above, so the initial state
			// does not run them.
			MinMaxCheckbox.CheckStateChanged += new EventHandler(CheckBox_CheckStateChanged);
			MaxMinCheckbox.CheckStateChanged += new EventHandler(CheckBox_CheckStateChanged);
			SampleButton.CheckedChanged += new EventHandler(RadioButton_CheckedChanged);
			SensorButton.CheckedChanged += new EventHandler(RadioButton_CheckedChanged);
		}
		//********************************************************************
		/// <summary>
		///     Keep only the sending check box checked and update the sort order
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		//********************************************************************
		private void CheckBox_CheckStateChanged(object sender, EventArgs e)
		{

			// Both boxes can only be checked when the sender has just been checked, so clearing
			// both and re-checking the sender keeps at most one checked. These assignments
			// re-enter this handler, and this outer call then sets the order from the final state.
			// For example, with MinMax checked, checking MaxMin leaves only MaxMin checked and
			// sets MaxMin.
			if (MinMaxCheckbox.Checked && MaxMinCheckbox.Checked)
			{
				MinMaxCheckbox.Checked = false;
				MaxMinCheckbox.Checked = false;
				CheckBox SenderChecBox = sender as CheckBox;
				SenderChecBox.Checked = true;
			}

			// Unchecking the only checked box gives None.
			if (!MinMaxCheckbox.Checked && !MaxMinCheckbox.Checked)
			{
				_SortingOrder = SortOrder.None;
				return;
			}

			if (MinMaxCheckbox.Checked)
			{
				_SortingOrder = SortOrder.MinMax;
				return;
			}

			if (MaxMinCheckbox.Checked)
			{
				_SortingOrder = SortOrder.MaxMin;
				return;
			}

		}
		//********************************************************************
		/// <summary>
		///     Update the sort criteria and enable the order check boxes
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		//********************************************************************
		private void RadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Same pairing as the check boxes: the button just checked wins and the other is
			// cleared.
			if (SampleButton.Checked && SensorButton.Checked)
			{
				SampleButton.Checked = false;
				SensorButton.Checked = false;
				RadioButton SenderRadioButton = sender as RadioButton;
				SenderRadioButton.Checked = true;
			}

			// The order boxes are greyed but keep their check state, and _SortingOrder is left
			// unchanged.
			if (SampleButton.Checked)
			{
				_SortingCritera = SortCriteria.SampleNumber;
				MinMaxCheckbox.Enabled = false;
				MaxMinCheckbox.Enabled = false;
				return;
			}

			if (SensorButton.Checked)
			{
				_SortingCritera = SortCriteria.SensorData;
				MinMaxCheckbox.Enabled = true;
				MaxMinCheckbox.Enabled = true;
				// When the user switches back to sensor data, the order is rebuilt from whichever
				// box is still checked.
				_SortingOrder = MinMaxCheckbox.Checked ? SortOrder.MinMax : (MaxMinCheckbox.Checked ? SortOrder.MaxMin : SortOrder.None);
			}
		}
		#endregion
	}
}
