/*
 * Password prompt dialog; OK and Cancel close it with the matching DialogResult, and the caller
 * then reads Password. The constructor localizes the title, label and buttons, then turns on the
 * soft input panel, noting whether it was already on so the Closing handler turns it off only if
 * this dialog enabled it.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.ComponentModel;

namespace VisionLaunch
{
	public class RemoveApp : MIRORIA_Dialog
	{
		private InputPanel ip;
		private MainMenu mainMenu1;
		private Label PasswordLabel;
		private TextBox PasswordTextbox;
		private Button OkButton;
		private Button CancelButton;

		private bool IpAlreadyEnabled = false;

		// Required designer variable.
		private System.ComponentModel.IContainer components = null;

		public RemoveApp()
		{
			InitializeComponent();
			this.SetLanguageOverride(new MessageSetting[]
				{
					new MessageSetting(this,"DLG_REM_TITLE"),
					new MessageSetting(this.PasswordLabel,"DLG_REM_S1"),
					new MessageSetting(this.OkButton,"DLG_REM_S2"),
					new MessageSetting(this.CancelButton,"DLG_REM_S3"),
				});
			ip = new InputPanel();
			// This must be read before the next line enables the panel, or the earlier state is
			// lost.
			if (ip.Enabled) IpAlreadyEnabled = true;
			ip.Enabled = true;
		}

		public string Password
		{
			get
			{
				return(PasswordTextbox.Text);
			}
		}

		private void RemoveApp_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(!IpAlreadyEnabled)
			ip.Enabled = false;
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.PasswordLabel = new System.Windows.Forms.Label();
			this.PasswordTextbox = new System.Windows.Forms.TextBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// PasswordLabel
			// 
			this.PasswordLabel.Location = new System.Drawing.Point(6, 9);
			this.PasswordLabel.Name = "PasswordLabel";
			this.PasswordLabel.Size = new System.Drawing.Size(261, 20);
			this.PasswordLabel.Text = "Enter Password";
			// 
			// PasswordTextbox
			// 
			this.PasswordTextbox.Location = new System.Drawing.Point(42, 42);
			this.PasswordTextbox.Name = "PasswordTextbox";
			this.PasswordTextbox.PasswordChar = '*';
			this.PasswordTextbox.Size = new System.Drawing.Size(186, 23);
			this.PasswordTextbox.TabIndex = 1;
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.OkButton.Location = new System.Drawing.Point(42, 87);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(72, 20);
			this.OkButton.TabIndex = 2;
			this.OkButton.Text = "OK";
			// 
			// CancelButton
			// 
			this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CancelButton.Location = new System.Drawing.Point(156, 87);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(72, 20);
			this.CancelButton.TabIndex = 3;
			this.CancelButton.Text = "Cancel";
			// 
			// RemoveApp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(270, 125);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.PasswordTextbox);
			this.Controls.Add(this.PasswordLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RemoveApp";
			this.Text = "Remove Application";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.RemoveApp_Closing);
			this.ResumeLayout(false);
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}
