/*
 * Shows a dialog with one check box per channel name passed in, up to eight, so the user can pick
 * which channels to retrieve. The constructor fills the boxes from the names and flags, and the
 * caller reads the ticks back through GetChannelSelection once the dialog closes. A channel whose
 * flag is false starts unchecked and disabled, so it can never be selected.
 */
using System.Drawing;
using System.Windows.Forms;
using JalreNex;

namespace CalroVan
{
	/// <summary>
	/// Summary description for DialogChooseChannels.
	/// </summary>
	public class DialogChooseChannels : MIRORIA_Dialog
	{
		/// <summary>
		/// Count of channels shown, capped at eight; it is also the length of the array that
		/// GetChannelSelection returns.
		/// </summary>
		private int m_nNumChannels;
		private CheckBox[] m_checkBoxes;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.CheckBox checkBox4;
		private System.Windows.Forms.CheckBox checkBox5;
		private System.Windows.Forms.CheckBox checkBox6;
		private System.Windows.Forms.CheckBox checkBox7;
		private System.Windows.Forms.CheckBox checkBox8;
		// On Windows CE the title bar's OK confirmed the choice; the desktop needs a button.
		private System.Windows.Forms.Button buttonOK;
		
		public DialogChooseChannels(string [] astrNames, bool [] abRetrieve)
		{
			components = null;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			SetLanguageOverride(new MessageSetting(this, "DLG_I_CC_TITLE"),
				new MessageSetting(this.label1, "DLG_I_CC_S2"),
				new MessageSetting(this.buttonOK, "DLG_I_RET_S1"));
			int i;

			// Built after InitializeComponent because the check box fields stay null until it
			// runs; index i holds the box for channel i.
			m_checkBoxes = new CheckBox[8];
			m_checkBoxes[0] = checkBox1;
			m_checkBoxes[1] = checkBox2;
			m_checkBoxes[2] = checkBox3;
			m_checkBoxes[3] = checkBox4;
			m_checkBoxes[4] = checkBox5;
			m_checkBoxes[5] = checkBox6;
			m_checkBoxes[6] = checkBox7;
			m_checkBoxes[7] = checkBox8;
			// With ten names the count is capped at 8; with three names, boxes 4 to 8 are hidden
			// by the next loop.
			m_nNumChannels = astrNames.Length;
			if (m_nNumChannels > 8)
				m_nNumChannels = 8;
			for (i = m_nNumChannels; i < 8; i++)
				m_checkBoxes[i].Visible = false;
			for (i = 0; i < m_nNumChannels; i++)
			{
				m_checkBoxes[i].Text = astrNames[i];
				// abRetrieve must be at least as long as the capped name count, or this throws.
				m_checkBoxes[i].Checked = abRetrieve[i];
				if (abRetrieve[i] == false)
                    m_checkBoxes[i].Enabled = false;
			}
		}
		/// <summary>
		/// Gives one flag per shown channel, so any names past the eighth get no entry.
		/// </summary>
		public void GetChannelSelection(out bool[] abRetrieve)
		{
			abRetrieve = new bool[m_nNumChannels];
			for (int i = 0; i < m_nNumChannels; i++)
				abRetrieve[i] = m_checkBoxes[i].Checked;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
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
			this.label1 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.checkBox4 = new System.Windows.Forms.CheckBox();
			this.checkBox5 = new System.Windows.Forms.CheckBox();
			this.checkBox6 = new System.Windows.Forms.CheckBox();
			this.checkBox7 = new System.Windows.Forms.CheckBox();
			this.checkBox8 = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(234, 20);
			this.label1.Text = "Choose the channels you wish to retrieve";
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(3, 23);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(234, 20);
			this.checkBox1.TabIndex = 1;
			this.checkBox1.Text = "checkBox1";
			// 
			// checkBox2
			// 
			this.checkBox2.Location = new System.Drawing.Point(3, 46);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(234, 20);
			this.checkBox2.TabIndex = 2;
			this.checkBox2.Text = "checkBox2";
			// 
			// checkBox3
			// 
			this.checkBox3.Location = new System.Drawing.Point(3, 69);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(234, 20);
			this.checkBox3.TabIndex = 3;
			this.checkBox3.Text = "checkBox3";
			// 
			// checkBox4
			// 
			this.checkBox4.Location = new System.Drawing.Point(3, 92);
			this.checkBox4.Name = "checkBox4";
			this.checkBox4.Size = new System.Drawing.Size(234, 20);
			this.checkBox4.TabIndex = 4;
			this.checkBox4.Text = "checkBox4";
			// 
			// checkBox5
			// 
			this.checkBox5.Location = new System.Drawing.Point(3, 115);
			this.checkBox5.Name = "checkBox5";
			this.checkBox5.Size = new System.Drawing.Size(234, 20);
			this.checkBox5.TabIndex = 5;
			this.checkBox5.Text = "checkBox5";
			// 
			// checkBox6
			// 
			this.checkBox6.Location = new System.Drawing.Point(3, 138);
			this.checkBox6.Name = "checkBox6";
			this.checkBox6.Size = new System.Drawing.Size(234, 20);
			this.checkBox6.TabIndex = 6;
			this.checkBox6.Text = "checkBox6";
			// 
			// checkBox7
			// 
			this.checkBox7.Location = new System.Drawing.Point(3, 161);
			this.checkBox7.Name = "checkBox7";
			this.checkBox7.Size = new System.Drawing.Size(234, 20);
			this.checkBox7.TabIndex = 7;
			this.checkBox7.Text = "checkBox7";
			// 
			// checkBox8
			// 
			this.checkBox8.Location = new System.Drawing.Point(3, 184);
			this.checkBox8.Name = "checkBox8";
			this.checkBox8.Size = new System.Drawing.Size(234, 20);
			this.checkBox8.TabIndex = 8;
			this.checkBox8.Text = "checkBox8";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.buttonOK.Location = new System.Drawing.Point(84, 210);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 20);
			this.buttonOK.TabIndex = 9;
			this.buttonOK.Text = "OK";
			// 
			// DialogChooseChannels
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 236);
			this.AutoScroll = true;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.checkBox3);
			this.Controls.Add(this.checkBox4);
			this.Controls.Add(this.checkBox5);
			this.Controls.Add(this.checkBox6);
			this.Controls.Add(this.checkBox7);
			this.Controls.Add(this.checkBox8);
			this.Controls.Add(this.buttonOK);
			this.AcceptButton = this.buttonOK;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogChooseChannels";
			this.Text = "DialogChooseChannels";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
