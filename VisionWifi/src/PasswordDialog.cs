/*
 * Shows a form that collects a passphrase and, for WEP, a key index, and leaves both in public
 * text boxes for the caller to read. The OK and Cancel buttons carry matching dialog results. The
 * constructor saves the soft input panel's state and then turns it on, and closing the form
 * restores that state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace VisionWifi {
	public class PasswordDialog : Form {
		/// <summary>
		/// Holds whether the input panel was enabled before the constructor turned it on. The
		/// Closing handler reads it to decide whether to turn the panel back off.
		/// </summary>
		private bool IpWasEnabled = false;
		#region Designer Created Vars
		private InputPanel ip;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button CancelButton;
		public System.Windows.Forms.TextBox PassphraseTextbox;
		private System.Windows.Forms.Label WepKeyLabel;
		public System.Windows.Forms.TextBox WepKeyTextbox;
		public System.Windows.Forms.Label PassphraseLabel;
		#endregion
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public enum EncryptionType {
			NON_WEP,
			WEP,
			PASSWORD
		};

		public PasswordDialog(EncryptionType Type) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.ip = new InputPanel();
			this.IpWasEnabled = this.ip.Enabled;
			this.ip.Enabled = true;

			this.PassphraseLabel.Text = "Enter Password";
			// Only WEP shows the key-index row. NON_WEP and PASSWORD leave it hidden and disabled,
			// as InitializeComponent set it.
			if(Type == EncryptionType.WEP) {
				this.WepKeyLabel.Enabled = true;
				this.WepKeyLabel.Visible = true;
				this.WepKeyTextbox.Enabled = true;
				this.WepKeyTextbox.Visible = true;
			}
			this.PassphraseTextbox.Focus();
		}

		private void PasswordDialog_Closing(object sender, CancelEventArgs e) {
			if(!IpWasEnabled)
				ip.Enabled = false;
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.OkButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.PassphraseTextbox = new System.Windows.Forms.TextBox();
			this.PassphraseLabel = new System.Windows.Forms.Label();
			this.WepKeyLabel = new System.Windows.Forms.Label();
			this.WepKeyTextbox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.OkButton.Location = new System.Drawing.Point(31, 101);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(72, 20);
			this.OkButton.TabIndex = 0;
			this.OkButton.Text = "OK";
			// 
			// CancelButton
			// 
			this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.CancelButton.Location = new System.Drawing.Point(139, 101);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(72, 20);
			this.CancelButton.TabIndex = 1;
			this.CancelButton.Text = "Cancel";
			// 
			// PassphraseTextbox
			// 
			this.PassphraseTextbox.Location = new System.Drawing.Point(14, 33);
			this.PassphraseTextbox.Name = "PassphraseTextbox";
			this.PassphraseTextbox.Size = new System.Drawing.Size(213, 23);
			this.PassphraseTextbox.TabIndex = 2;
			// 
			// PassphraseLabel
			// 
			this.PassphraseLabel.Location = new System.Drawing.Point(14, 10);
			this.PassphraseLabel.Name = "PassphraseLabel";
			this.PassphraseLabel.Size = new System.Drawing.Size(214, 20);
			this.PassphraseLabel.Text = "Enter Passphrase";
			// 
			// WepKeyLabel
			// 
			this.WepKeyLabel.Enabled = false;
			this.WepKeyLabel.Location = new System.Drawing.Point(14, 69);
			this.WepKeyLabel.Name = "WepKeyLabel";
			this.WepKeyLabel.Size = new System.Drawing.Size(105, 20);
			this.WepKeyLabel.Text = "WEP Key Index";
			this.WepKeyLabel.Visible = false;
			// 
			// WepKeyTextbox
			// 
			this.WepKeyTextbox.Enabled = false;
			this.WepKeyTextbox.Location = new System.Drawing.Point(127, 66);
			this.WepKeyTextbox.Name = "WepKeyTextbox";
			this.WepKeyTextbox.Size = new System.Drawing.Size(100, 23);
			this.WepKeyTextbox.TabIndex = 5;
			this.WepKeyTextbox.Visible = false;
			// 
			// PasswordDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(242, 133);
			this.ControlBox = false;
			this.Controls.Add(this.WepKeyTextbox);
			this.Controls.Add(this.WepKeyLabel);
			this.Controls.Add(this.PassphraseLabel);
			this.Controls.Add(this.PassphraseTextbox);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.OkButton);
			this.Name = "PasswordDialog";
			this.Text = "Security Settings";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PasswordDialog_Closing);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
