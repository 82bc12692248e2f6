/*
 * A fixed Retry/Cancel dialog whose buttons end it with DialogResult.OK or Cancel. Enter picks
 * Retry and Escape cancels, and with no control box the user must choose one of them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VisionBluetooth
{
	/// <summary>
	/// Shown when no Bluetooth module answers on its port: Retry (OK) looks for it again, Cancel gives up.
	/// </summary>
	public class InsertDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label MessageLabel;
		private System.Windows.Forms.Button RetryButton;
		private System.Windows.Forms.Button CancelDialogButton;

		public InsertDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.MessageLabel = new System.Windows.Forms.Label();
			this.RetryButton = new System.Windows.Forms.Button();
			this.CancelDialogButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// MessageLabel
			// 
			this.MessageLabel.Location = new System.Drawing.Point(12, 12);
			this.MessageLabel.Name = "MessageLabel";
			this.MessageLabel.Size = new System.Drawing.Size(276, 60);
			this.MessageLabel.Text = "The Bluetooth module was not found. Insert the module and press Retry.";
			// 
			// RetryButton
			// 
			this.RetryButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.RetryButton.Location = new System.Drawing.Point(60, 84);
			this.RetryButton.Name = "RetryButton";
			this.RetryButton.Size = new System.Drawing.Size(72, 24);
			this.RetryButton.TabIndex = 0;
			this.RetryButton.Text = "Retry";
			// 
			// CancelDialogButton
			// 
			this.CancelDialogButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelDialogButton.Location = new System.Drawing.Point(168, 84);
			this.CancelDialogButton.Name = "CancelDialogButton";
			this.CancelDialogButton.Size = new System.Drawing.Size(72, 24);
			this.CancelDialogButton.TabIndex = 1;
			this.CancelDialogButton.Text = "Cancel";
			// 
			// InsertDialog
			// 
			this.AcceptButton = this.RetryButton;
			this.CancelButton = this.CancelDialogButton;
			this.ClientSize = new System.Drawing.Size(300, 132);
			this.ControlBox = false;
			this.Controls.Add(this.MessageLabel);
			this.Controls.Add(this.RetryButton);
			this.Controls.Add(this.CancelDialogButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "InsertDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Bluetooth";
			this.ResumeLayout(false);
		}
	}
}
