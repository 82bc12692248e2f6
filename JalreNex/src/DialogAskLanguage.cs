/*
 * A fixed-size modal dialog whose list of language names is filled by SetOptions; the choice is
 * read and set as an index through Current. OK and Cancel close it with the matching DialogResult,
 * and Enter and Esc press them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace JalreNex
{
    /// <summary>
    /// Lets the user pick one of the installed languages; the names are shown as the language
    /// folders give them.
    /// </summary>
    public class DialogAskLanguage : MIRORIA_Dialog
    {
        private ListBox listLanguages;
        private Button OkButton;
        private Button CancelBtn;

        public DialogAskLanguage()
        {
            InitializeComponent();

            SetLanguageOverride(new MIRORIA_Dialog.MessageSetting(this, "MNU_S_SETLAN"));
        }

        /// <summary>
        /// Replaces the list with the given language names, in order.
        /// </summary>
        public void SetOptions(string[] astrOptions)
        {
            listLanguages.Items.Clear();
            foreach (string str in astrOptions)
                listLanguages.Items.Add(str);
        }

        /// <summary>
        /// The index of the selected language.
        /// </summary>
        public int Current
        {
            get
            {
                // -1 when nothing is selected, so callers must check it before indexing the
                // options.
                return listLanguages.SelectedIndex;
            }
            set
            {
                // -1 clears the selection; any other value must be below the item count.
                listLanguages.SelectedIndex = value;
            }
        }

        private void InitializeComponent()
        {
            this.listLanguages = new System.Windows.Forms.ListBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listLanguages
            // 
            this.listLanguages.Location = new System.Drawing.Point(8, 8);
            this.listLanguages.Name = "listLanguages";
            this.listLanguages.Size = new System.Drawing.Size(184, 108);
            this.listLanguages.TabIndex = 0;
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Location = new System.Drawing.Point(8, 124);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(88, 24);
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(104, 124);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(88, 24);
            this.CancelBtn.TabIndex = 2;
            this.CancelBtn.Text = "Cancel";
            // 
            // DialogAskLanguage
            // 
            this.AcceptButton = this.OkButton;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(200, 156);
            this.Controls.Add(this.listLanguages);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.CancelBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogAskLanguage";
            this.Text = "Language";
            this.ResumeLayout(false);
        }
    }
}
