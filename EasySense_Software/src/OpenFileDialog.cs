/*
 * Makes the shared picker into an open dialog: it sets localized texts for the title, labels and
 * OK button, and hides the action button. When the dialog closes with OK, it stays open and shows
 * a message if FileName does not name an existing file.
 */
using System.Drawing;
using System.Windows.Forms;
using JalreNex; 

using System.IO; 

namespace EasySense_Software
{
	public class OpenFileDialog : FileDialog
	{
		private System.ComponentModel.IContainer components;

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

		private void InitializeComponent()
		{
			this.SuspendLayout();

			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(414, 205);
			this.Name = "OpenFileDialog";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OpenFileDialog_Closing);
			this.ResumeLayout(false);

		}


		public OpenFileDialog( ) : base()
		{
			components = null; 
			InitializeComponent();

			MIRORIA_Dialog.MessageSetting[] astr = new MIRORIA_Dialog.MessageSetting[5]; 
			astr[0] = new MIRORIA_Dialog.MessageSetting( lblTitle, "DLG_OPEN_TITLE" ); 
			astr[1] = new MIRORIA_Dialog.MessageSetting( btnAction, "DLG_OPEN_S1" ); 
			astr[2] = new MIRORIA_Dialog.MessageSetting( btnOk, "DLG_OPEN_S2" ); 
			astr[3] = new MIRORIA_Dialog.MessageSetting( lblName, "DLG_OPEN_S3" ); 
			astr[4] = new MIRORIA_Dialog.MessageSetting( lblType, "DLG_OPEN_S4" ); 
			
			// SetLanguageOverride is passed control and key pairs; the action button gets one even
			// though it is hidden just below.
			SetLanguageOverride( astr ); 
			btnAction.Visible = false; 
		}

		private void OpenFileDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Setting e.Cancel keeps the form open so another file can be picked; a Cancel close
			// skips the check entirely.
			if (File.Exists( FileName ) == false && DialogResult == DialogResult.OK )
			{
				MessageBox.Show( MT.LU("DLG_OPEN_E2_S1"), MT.LU("DLG_OPEN_E2_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1 ); 
				e.Cancel = true; 
			}
		}
	}
}
