/*
 * An About dialog that, once its controls are built, fills its two labels from the program's own
 * assembly metadata; the OK button closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Periodic_Table_CE
{
	/// <summary>
	/// The About box opened from Help > About: the program's name and version.
	/// </summary>
	public class frmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Button btnOK;

		public frmAbout()
		{
			// Must run first, because the labels filled below are only created here.
			InitializeComponent();
			// Name and version come from the program's own assembly.
			Assembly asm = typeof(frmAbout).Assembly;
			object[] product = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
			// Falls back to the assembly's simple name when no product attribute is declared.
			lblName.Text = (product.Length > 0 ? ((AssemblyProductAttribute)product[0]).Product : asm.GetName().Name);
			lblVersion.Text = "Version " + asm.GetName().Version.ToString();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.lblName.Location = new System.Drawing.Point(10, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(220, 25);
			this.lblName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblVersion
			// 
			this.lblVersion.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lblVersion.Location = new System.Drawing.Point(10, 45);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(220, 20);
			this.lblVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(85, 75);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(70, 24);
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// frmAbout
			// 
			this.AcceptButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(240, 110);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmAbout";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
