/*
 * Modal dialog that lists data sets by date, time, type and description so the user can pick one
 * to retrieve, with a check box asking whether to erase it afterwards. The caller fills the list
 * through AddEntry, shows the dialog, then reads Selection and EraseAfterDownLoad; the Retrieve
 * and Cancel buttons close it with OK or Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace CalroVan
{
	public class DialogRetrieve : JalreNex.MIRORIA_Dialog
	{

        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ColumnHeader Date;
		private System.Windows.Forms.ColumnHeader Time;
        private System.Windows.Forms.ColumnHeader Type;
        private System.Windows.Forms.ColumnHeader Description;
		private System.Windows.Forms.Label labelCB1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if (disposing) 
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.listView1 = new System.Windows.Forms.ListView();
            this.Date = new System.Windows.Forms.ColumnHeader();
            this.Time = new System.Windows.Forms.ColumnHeader();
            this.Type = new System.Windows.Forms.ColumnHeader();
            this.Description = new System.Windows.Forms.ColumnHeader();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.labelCB1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Date,
            this.Time,
            this.Type,
            this.Description});
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(3, 3);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(237, 119);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // Date
            // 
            this.Date.Text = "Date";
            this.Date.Width = 60;
            // 
            // Time
            // 
            this.Time.Text = "Time";
            this.Time.Width = 60;
            // 
            // Type
            // 
            this.Type.Text = "Type";
            this.Type.Width = 60;
            // 
            // Description
            // 
            this.Description.Text = "Description";
            this.Description.Width = 60;
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(3, 128);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(27, 19);
            this.checkBox1.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.button1.Location = new System.Drawing.Point(19, 162);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 20);
            this.button1.TabIndex = 2;
            this.button1.Text = "Retrieve";
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.button2.Location = new System.Drawing.Point(146, 162);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(72, 20);
            this.button2.TabIndex = 3;
            this.button2.Text = "Cancel";
            // 
            // labelCB1
            // 
            this.labelCB1.Location = new System.Drawing.Point(28, 128);
            this.labelCB1.Name = "labelCB1";
            this.labelCB1.Size = new System.Drawing.Size(209, 31);
            this.labelCB1.Text = "Erase the data set from the logger after it has been retrieved";
            // 
            // DialogRetrieve
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 185);
            this.Controls.Add(this.labelCB1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.listView1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogRetrieve";
            this.Text = "DialogRetrieve";
            this.ResumeLayout(false);

		}
		#endregion

		public DialogRetrieve()
		{
			components = null;
			InitializeComponent();

			// Localised text is applied after InitializeComponent because the controls must
			// already exist, and it replaces the design-time captions.
			SetLanguageOverride(new JalreNex.MIRORIA_Dialog.MessageSetting[]
			{
                new MessageSetting(this,"DLG_I_RET_TITLE"),
                new MessageSetting(button1,"DLG_I_RET_S1"),
				new MessageSetting(button2,"DLG_I_RET_S2"),
                new MessageSetting(labelCB1,"DLG_I_RET_S3"),
            });
			Date.Text = (MT.LU("DLG_I_RET_S4"));
			Time.Text = (MT.LU("DLG_I_RET_S5"));
            Type.Text = (MT.LU("DLG_I_RET_S6"));
            Description.Text = (MT.LU("DLG_I_RET_S7"));
		}

        /// <summary>
        /// The three arrays are read in parallel by index, so astrType and astrDescription must be
        /// at least as long as adt. Each call appends after earlier entries and selects the first
        /// row it adds.
        /// </summary>
        public void AddEntry(DateTime[] adt, string[] astrType, string[] astrDescription)
        {
			for(int i=0;i<adt.Length;i++)
			{
				ListViewItem lvi = new ListViewItem(new string[] { adt[i].ToLongDateString(),adt[i].ToLongTimeString(),astrType[i],astrDescription[i]});
				if(i==0)lvi.Selected = true;
				listView1.Items.Add(lvi);
			}
		}

        private void listView1_DoubleClick(object sender, System.EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }


        /// <summary>
        /// Index of the first selected row, or -1 when nothing is selected. For example, after one
        /// AddEntry call with no user change it is 0.
        /// </summary>
        public int Selection
		{
			get
			{
				ListView.SelectedIndexCollection sic = listView1.SelectedIndices;
				if(sic.Count == 0)return -1;
				return sic[0];
			}
		}

        public bool EraseAfterDownLoad
		{
			get
			{
				return checkBox1.Checked;
			}
		}
	}
}
