/*
 * Edits the logger name in a fixed dialog whose box takes at most MAX_NAME_LENGTH characters;
 * LoggerName reads and writes that box, and Enter or Escape close it as OK or Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisionBluetooth
{
	/// <summary>
	/// Settings of the Bluetooth logger: the name it advertises.
	/// </summary>
	public class SettingsDialog : System.Windows.Forms.Form
	{
		// The scan response holds the name after 6 header bytes, in 31 bytes.
		private const int MAX_NAME_LENGTH = 25;

		private System.Windows.Forms.Label NameLabel;
		private System.Windows.Forms.TextBox NameTextBox;
		private System.Windows.Forms.Button OKDialogButton;
		private System.Windows.Forms.Button CancelDialogButton;

		public string LoggerName
		{
			get { return NameTextBox.Text; }
			set { NameTextBox.Text = value; }
		}

		public SettingsDialog()
		{
			// Must run first, because LoggerName uses NameTextBox, which stays null until created
			// here.
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.NameLabel = new System.Windows.Forms.Label();
			this.NameTextBox = new System.Windows.Forms.TextBox();
			this.OKDialogButton = new System.Windows.Forms.Button();
			this.CancelDialogButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// NameLabel
			// 
			this.NameLabel.Location = new System.Drawing.Point(12, 16);
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Size = new System.Drawing.Size(90, 20);
			this.NameLabel.Text = "Logger name";
			// 
			// NameTextBox
			// 
			this.NameTextBox.Location = new System.Drawing.Point(108, 12);
			this.NameTextBox.MaxLength = MAX_NAME_LENGTH;
			this.NameTextBox.Name = "NameTextBox";
			this.NameTextBox.Size = new System.Drawing.Size(180, 21);
			this.NameTextBox.TabIndex = 0;
			// 
			// OKDialogButton
			// 
			this.OKDialogButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKDialogButton.Location = new System.Drawing.Point(60, 52);
			this.OKDialogButton.Name = "OKDialogButton";
			this.OKDialogButton.Size = new System.Drawing.Size(72, 24);
			this.OKDialogButton.TabIndex = 1;
			this.OKDialogButton.Text = "OK";
			// 
			// CancelDialogButton
			// 
			this.CancelDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelDialogButton.Location = new System.Drawing.Point(168, 52);
			this.CancelDialogButton.Name = "CancelDialogButton";
			this.CancelDialogButton.Size = new System.Drawing.Size(72, 24);
			this.CancelDialogButton.TabIndex = 2;
			this.CancelDialogButton.Text = "Cancel";
			// 
			// SettingsDialog
			// 
			this.AcceptButton = this.OKDialogButton;
			this.CancelButton = this.CancelDialogButton;
			this.ClientSize = new System.Drawing.Size(300, 100);
			this.ControlBox = false;
			this.Controls.Add(this.NameLabel);
			this.Controls.Add(this.NameTextBox);
			this.Controls.Add(this.OKDialogButton);
			this.Controls.Add(this.CancelDialogButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SettingsDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.ResumeLayout(false);
		}
	}
}
