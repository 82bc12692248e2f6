/*
 * Lets the user choose page orientation and colour mode for a print document. The constructor
 * builds the controls and replaces their placeholder texts with looked-up messages. ShowDialog
 * copies the document's orientation and colour into the radio buttons, shows the form modally, and
 * writes the choice back only when OK closes it.
 */
using System.Windows.Forms;
using System.Drawing;

namespace JalreNex
{
  //*****************************************
  public class PrintDialog : MIRORIA_Dialog
  //*****************************************
  {
    private MainMenu mainMenu1;
    private Button button1;
    private Button button2;
    private Panel panel1;
    private RadioButton radioButton2;
    private RadioButton radioButton1;
    private Label label1;
    private Panel panel2;
    private RadioButton radioButton3;
    private RadioButton radioButton4;
    private Label label2;

    /// <summary>
    /// Must be set before ShowDialog, which reads and writes the orientation and colour fields of
    /// its _dm.
    /// </summary>
    public PrintDocument  Document;
    public PrinterSettings PrinterSettings;

    public bool AllowSelection;
    public bool AllowSomePages;
    
    public bool UseEXDialog;

    //******************************************
    protected override void Dispose(bool disposing)
      //******************************************
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    //********************************
    private void InitializeComponent()
      //********************************
    {
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.button1 = new System.Windows.Forms.Button();
      this.button2 = new System.Windows.Forms.Button();
      this.panel1 = new System.Windows.Forms.Panel();
      this.radioButton2 = new System.Windows.Forms.RadioButton();
      this.radioButton1 = new System.Windows.Forms.RadioButton();
      this.label1 = new System.Windows.Forms.Label();
      this.panel2 = new System.Windows.Forms.Panel();
      this.radioButton3 = new System.Windows.Forms.RadioButton();
      this.radioButton4 = new System.Windows.Forms.RadioButton();
      this.label2 = new System.Windows.Forms.Label();
      this.panel1.SuspendLayout();
      this.panel2.SuspendLayout();
      this.SuspendLayout();
      // 
      // button1
      // 
      this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.button1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
      this.button1.Location = new System.Drawing.Point(202, 14);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(72, 20);
      this.button1.TabIndex = 0;
      this.button1.Text = "OK*";
      // 
      // button2
      // 
      this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.button2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
      this.button2.Location = new System.Drawing.Point(202, 40);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(72, 20);
      this.button2.TabIndex = 1;
      this.button2.Text = "Cancel*";
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.radioButton2);
      this.panel1.Controls.Add(this.radioButton1);
      this.panel1.Controls.Add(this.label1);
      this.panel1.Location = new System.Drawing.Point(3, 14);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(188, 82);
      // 
      // radioButton2
      // 
      this.radioButton2.Location = new System.Drawing.Point(18, 49);
      this.radioButton2.Name = "radioButton2";
      this.radioButton2.Size = new System.Drawing.Size(129, 20);
      this.radioButton2.TabIndex = 2;
      this.radioButton2.Text = "Landscape*";
      // 
      // radioButton1
      // 
      this.radioButton1.Location = new System.Drawing.Point(18, 23);
      this.radioButton1.Name = "radioButton1";
      this.radioButton1.Size = new System.Drawing.Size(129, 20);
      this.radioButton1.TabIndex = 1;
      this.radioButton1.Text = "Portrait*";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(100, 20);
      this.label1.Text = "Orientation*";
      // 
      // panel2
      // 
      this.panel2.Controls.Add(this.radioButton3);
      this.panel2.Controls.Add(this.radioButton4);
      this.panel2.Controls.Add(this.label2);
      this.panel2.Location = new System.Drawing.Point(3, 105);
      this.panel2.Name = "panel2";
      this.panel2.Size = new System.Drawing.Size(188, 82);
      // 
      // radioButton3
      // 
      this.radioButton3.Location = new System.Drawing.Point(18, 49);
      this.radioButton3.Name = "radioButton3";
      this.radioButton3.Size = new System.Drawing.Size(129, 20);
      this.radioButton3.TabIndex = 2;
      this.radioButton3.Text = "Colour*";
      // 
      // radioButton4
      // 
      this.radioButton4.Location = new System.Drawing.Point(18, 23);
      this.radioButton4.Name = "radioButton4";
      this.radioButton4.Size = new System.Drawing.Size(129, 20);
      this.radioButton4.TabIndex = 1;
      this.radioButton4.Text = "Monochrome*";
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(0, 0);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(100, 20);
      this.label2.Text = "Colour*";
      // 
      // PrintDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(288, 197);
      this.Controls.Add(this.panel2);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.button1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PrintDialog";
      this.Text = "PrintDialog **";
      this.panel1.ResumeLayout(false);
      this.panel2.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    private System.ComponentModel.IContainer components = null;

    //***************************
    public PrintDialog()
      //***************************
    {
      InitializeComponent();

      // Pairs each control with a message ID; SetLanguageOverride sets each control's Text from
      // MT.LU of that ID, replacing the starred designer texts.
      MessageSetting[] ams = new MessageSetting[]
      {
        new MessageSetting(this,        "DLG_PRNTV_TITLE"),
        new MessageSetting(button1,     "DLG_PRNTV_S1"),
        new MessageSetting(button2,     "DLG_PRNTV_S2"),
        new MessageSetting(label1,      "DLG_PRNTV_S3"),
        new MessageSetting(radioButton1,"DLG_PRNTV_S4"),
        new MessageSetting(radioButton2,"DLG_PRNTV_S5"),
        new MessageSetting(label2,      "DLG_PRNTV_S6"),
        new MessageSetting(radioButton4,"DLG_PRNTV_S7"),
        new MessageSetting(radioButton3,"DLG_PRNTV_S8"),
      };

      SetLanguageOverride(ams);

      UseEXDialog = false;

      PrinterSettings = new PrinterSettings();
    }
    //**************************************
    new public DialogResult ShowDialog()
      //**************************************
    {
      // Because this method is declared with new, it runs only through a PrintDialog reference; a
      // call through a Form reference reaches the base ShowDialog and skips the copy to and from
      // Document.
      DialogResult DR;

      // Orientation: 1 = portrait, 2 = landscape.
      // Colour: 1 = monochrome, 2 = colour.
      if (Document._dm.dmOrientation == 1)
        radioButton1.Checked = true;
      else
        radioButton2.Checked = true;
      // Any value other than 1 selects the other button, so an unexpected value such as 0 shows as
      // colour and is stored as 2 if the user keeps it and presses OK.
      if (Document._dm.dmColor == 1)
        radioButton4.Checked = true;
      else
        radioButton3.Checked = true;

      DR = base.ShowDialog();

      // Only button1 carries DialogResult.OK, so only it writes back; Cancel or closing the form
      // leaves the document unchanged.
      if (DR == DialogResult.OK)
      {
        if (radioButton1.Checked)
          Document._dm.dmOrientation = 1;
        else
          Document._dm.dmOrientation = 2;
        if (radioButton4.Checked)
          Document._dm.dmColor = 1;
        else
          Document._dm.dmColor = 2;
      }
      return DR;
    }
  }
}
