/*
 * Dialog form that shows strings in a single list box; AddStrings appends to whatever is already
 * listed and skips null and empty entries.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalreNex
{
    public class DialogPS : Form
    {
        public DialogPS()
        {
            InitializeComponent();
        }

        public void AddStrings(string[] astr)
        {
            string strP;
            foreach (string str in astr)
            {
                strP = str;
                if (!string.IsNullOrEmpty(strP))
                    listBox1.Items.Add(strP);
            }
        }
        private ListBox listBox1;

        #region DISPOSEPATTERN START
        // Dispose() calls Dispose(true)
        // Classes with native resources --> finalizer to call Dispose(false)
        // Dispose(bool)
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this form, so only the base dispose does work here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Location = new System.Drawing.Point(0, 3);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(409, 194);
            this.listBox1.TabIndex = 0;
            // 
            // DialogPS
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(412, 204);
            this.Controls.Add(this.listBox1);
            this.Name = "DialogPS";
            this.Text = "DialogPS";
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;
    }
}
