/*
 * Password prompt for screen calibration that masks typed characters and closes with
 * DialogResult.OK from its button, after which callers read EnteredPassword. It turns the Windows
 * CE soft input panel on while it is open. When it closes, it turns the panel off again only if
 * the panel was off before it opened.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.ComponentModel;

namespace JalreNex
{
    public class DialogPassword : MIRORIA_Dialog
    {
        private InputPanel ip;
        MainMenu mainMenu1;
        TextBox PasswordTextbox;
        Label PasswordLabel;
        private Button OkButton;
        /// <summary>
        /// True when the input panel was already on at construction, so closing the dialog leaves
        /// it on.
        /// </summary>
        bool IpAlreadyEnabled = false;


        public DialogPassword()
        {
            InitializeComponent();

            // Passes this form, the label and the button to the base dialog, each paired with its
            // own message key.
            SetLanguageOverride(new MIRORIA_Dialog.MessageSetting[] {
                new MIRORIA_Dialog.MessageSetting(this, "DLG_CALIBPASS_TITLE"),
                new MIRORIA_Dialog.MessageSetting(PasswordLabel, "DLG_CALIBPASS_S1"),
                new MIRORIA_Dialog.MessageSetting(OkButton, "DLG_CALIBPASS_S2")});


            ip = new InputPanel();
            if (ip.Enabled)                   //Remember whether input panel is enabled
                IpAlreadyEnabled = true;
            ip.Enabled = true;                //Enable inputpanel for user
        }

        public string EnteredPassword
            {
                get
                {
                    // Read after the dialog returns; this is the typed text itself, not the masked
                    // characters shown on screen.
                    return PasswordTextbox.Text;
                }
            }

            private void DialogPassword_Closing(object sender, CancelEventArgs e)
            {
                if (!IpAlreadyEnabled)       //if before the input panel was not enabled
                    ip.Enabled = false;
            }

            #region DISPOSEPATTERN START

            // Dispose() calls Dispose(true)
            // Classes with native resources --> finalizer to call Dispose(false)

            // Dispose(bool)

            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            #endregion

            private void InitializeComponent()
            {
                this.mainMenu1 = new System.Windows.Forms.MainMenu();
                this.PasswordTextbox = new System.Windows.Forms.TextBox();
                this.PasswordLabel = new System.Windows.Forms.Label();
                this.OkButton = new System.Windows.Forms.Button();
                this.SuspendLayout();
                // 
                // PasswordTextbox
                // 
                this.PasswordTextbox.Location = new System.Drawing.Point(46, 34);
                this.PasswordTextbox.Name = "PasswordTextbox";
                this.PasswordTextbox.PasswordChar = '*';
                this.PasswordTextbox.Size = new System.Drawing.Size(176, 23);
                this.PasswordTextbox.TabIndex = 0;
                // 
                // PasswordLabel
                // 
                this.PasswordLabel.Location = new System.Drawing.Point(3, 9);
                this.PasswordLabel.Name = "PasswordLabel";
                this.PasswordLabel.Size = new System.Drawing.Size(263, 20);
                this.PasswordLabel.Text = "Enter password for calibration";
                // 
                // OkButton
                // 
                this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.OkButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
                this.OkButton.Location = new System.Drawing.Point(72, 71);
                this.OkButton.Name = "OkButton";
                this.OkButton.Size = new System.Drawing.Size(124, 20);
                this.OkButton.TabIndex = 2;
                this.OkButton.Text = "OK";
                // 
                // DialogPassword
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
                this.AutoScroll = true;
                this.ClientSize = new System.Drawing.Size(269, 109);
                this.Controls.Add(this.OkButton);
                this.Controls.Add(this.PasswordLabel);
                this.Controls.Add(this.PasswordTextbox);
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "DialogPassword";
                this.Text = "Screen Calibration";
                this.Closing += new System.ComponentModel.CancelEventHandler(this.DialogPassword_Closing);
                this.ResumeLayout(false);

            }


        private System.ComponentModel.IContainer components = null;
    }
}
