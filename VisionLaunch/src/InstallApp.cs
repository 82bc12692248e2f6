/*
 * Dialog that lists applications in a public list box and closes with OK or Cancel through the
 * buttons' DialogResult values. Its title, label and button texts are passed to
 * SetLanguageOverride together with message IDs.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace VisionLaunch
{
	public class InstallApp : MIRORIA_Dialog
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label InstallLabel;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.Button CancelButton;
        public System.Windows.Forms.ListBox AppsListBox;
		private System.ComponentModel.IContainer components = null;

		public InstallApp()
		{
			// The controls must exist before the override list below refers to them.
			InitializeComponent();

            // translation for strings that don't appear in the main form.
            SetLanguageOverride(new MIRORIA_Dialog.MessageSetting[]{
                new MIRORIA_Dialog.MessageSetting(this,"DLG_INST_TITLE"),
                new MIRORIA_Dialog.MessageSetting(InstallLabel,"DLG_INST_S1"),
                new MIRORIA_Dialog.MessageSetting(OkButton,"DLG_INST_S2"),
                new MIRORIA_Dialog.MessageSetting(CancelButton,"DLG_INST_S3")
            }) ;

        }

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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.InstallLabel = new System.Windows.Forms.Label();
			this.AppsListBox = new System.Windows.Forms.ListBox();
			this.OkButton = new System.Windows.Forms.Button();
			this.CancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// InstallLabel
			// 
			this.InstallLabel.Location = new System.Drawing.Point(3, 9);
			this.InstallLabel.Name = "InstallLabel";
			this.InstallLabel.Size = new System.Drawing.Size(376, 20);
			this.InstallLabel.Text = "Select the applications to install";
			// 
			// AppsListBox
			// 
			this.AppsListBox.Location = new System.Drawing.Point(17, 32);
			this.AppsListBox.Name = "AppsListBox";
			this.AppsListBox.Size = new System.Drawing.Size(347, 130);
			this.AppsListBox.TabIndex = 1;
			// 
			// OkButton
			// 
			this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OkButton.Location = new System.Drawing.Point(27, 168);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(124, 30);
			this.OkButton.TabIndex = 2;
			this.OkButton.Text = "OK";
			// 
			// CancelButton
			// 
			this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButton.Location = new System.Drawing.Point(230, 168);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(124, 30);
			this.CancelButton.TabIndex = 3;
			this.CancelButton.Text = "Cancel";
			// 
			// InstallApp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(382, 212);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.OkButton);
			this.Controls.Add(this.AppsListBox);
			this.Controls.Add(this.InstallLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstallApp";
			this.Text = "Install Applications";
			this.ResumeLayout(false);

		}
		#endregion

	}
}
