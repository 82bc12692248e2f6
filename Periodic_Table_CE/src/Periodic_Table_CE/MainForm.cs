/*
 * Loads Settings.xml from the program's folder when the form loads and fills the element panel's
 * label, group and element collections from it, then has the panel draw its table once. Every
 * value comes from the first attribute of a named child element: colours are "r,g,b" text and
 * positions are "x,y" grid cells. An element's colour is not stored with the element; it is looked
 * up in the Group section by the element's Group value. The menu closes the form or shows the
 * About dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Periodic_Tables;

namespace Periodic_Table_CE
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miExit;
		private Periodic_Tables.ElementPanel elementPanel1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Load runs before the form is first shown, so the panel already holds its data when it
		/// first paints.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			LoadSettings();
		}

		private void LoadSettings()
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// With no resolver, loading does not fetch external resources such as a referenced
			// DTD.
			doc.XmlResolver = null;
			string tot = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
			// CodeBase is a file: URI on the desktop framework; its local path is the program file.
			string path = System.IO.Path.GetDirectoryName(new System.Uri(tot).LocalPath);
			doc.Load(System.IO.Path.Combine(path, "Settings.xml"));
			// The path is relative to the document, so the root element must be named xml; only
			// the first Labels node is read, and a file without one just skips this section.
			System.Xml.XmlNodeList labelnode = doc.SelectNodes("xml/Labels");
			if (labelnode.Count > 0)
			{
				for (int i = 0; i < labelnode[0].ChildNodes.Count; i++)
				{
					System.Xml.XmlNode node = labelnode[0].ChildNodes[i];
					Periodic_Tables.Label lbl = new Periodic_Tables.Label();
					// Attributes[0] takes the first attribute whatever it is called, so attribute
					// order in the file matters, not attribute names.
					lbl.Name = node.SelectSingleNode("Name").Attributes[0].Value;
					lbl.Visible = System.Convert.ToBoolean(node.SelectSingleNode("Visible").Attributes[0].Value);
					string clr = node.SelectSingleNode("Color").Attributes[0].Value;
					// "255,0,0" splits into three parts and gives opaque red, since the
					// three-argument FromArgb sets alpha to 255; any fourth part is ignored.
					string[] rgb = clr.Split(new char[] { ',' });
					lbl.Color = Color.FromArgb(
						System.Convert.ToInt32(rgb[0]),
						System.Convert.ToInt32(rgb[1]),
						System.Convert.ToInt32(rgb[2]));
					// Positions are grid cells, not pixels: "2,1" means column 2, row 1, and the
					// panel multiplies them by its cell size.
					string pos = node.SelectSingleNode("Position").Attributes[0].Value;
					string[] xy = pos.Split(new char[] { ',' });
					lbl.Position = new Point(
						System.Convert.ToInt32(xy[0]), System.Convert.ToInt32(xy[1]));
					this.elementPanel1.Labels.Add(lbl);
				}
			}
			System.Xml.XmlNodeList grpnode = doc.SelectNodes("xml/Group");
			if (grpnode.Count > 0)
			{
				for (int i = 0; i < grpnode[0].ChildNodes.Count; i++)
				{
					System.Xml.XmlNode node = grpnode[0].ChildNodes[i];
					// Groups use the same Name, Visible, Color and Position layout as labels.
					Periodic_Tables.Group lbl = new Periodic_Tables.Group();
					lbl.Name = node.SelectSingleNode("Name").Attributes[0].Value;
					lbl.Visible = System.Convert.ToBoolean(node.SelectSingleNode("Visible").Attributes[0].Value);
					string clr = node.SelectSingleNode("Color").Attributes[0].Value;
					string[] rgb = clr.Split(new char[] { ',' });
					lbl.Color = Color.FromArgb(
						System.Convert.ToInt32(rgb[0]),
						System.Convert.ToInt32(rgb[1]),
						System.Convert.ToInt32(rgb[2]));
					string pos = node.SelectSingleNode("Position").Attributes[0].Value;
					string[] xy = pos.Split(new char[] { ',' });
					lbl.Position = new Point(
						System.Convert.ToInt32(xy[0]), System.Convert.ToInt32(xy[1]));
					this.elementPanel1.Groups.Add(lbl);
				}
			}
			System.Xml.XmlNodeList elenode = doc.SelectNodes("xml/Elements");
			if (elenode.Count > 0)
			{
				for (int i = 0; i < elenode[0].ChildNodes.Count; i++)
				{
					System.Xml.XmlNode node = elenode[0].ChildNodes[i];
					Periodic_Tables.Element ele = new Periodic_Tables.Element();
					ele.Name = node.SelectSingleNode("Name").Attributes[0].Value;
					ele.Symbol = node.SelectSingleNode("Symbol").Attributes[0].Value;
					string temp = node.SelectSingleNode("AtomicNo").Attributes[0].Value;
					// An empty value becomes -1; the panel only draws atomic numbers and weights
					// above zero, so -1 leaves them off the tile.
					ele.AtomicNo = (temp == "" ? -1 : System.Convert.ToInt32(temp));
					temp = node.SelectSingleNode("Weight").Attributes[0].Value;
					// Invariant culture makes "1.008" parse with a period as the decimal separator
					// on every device locale.
					ele.Weight = (temp == "" ? -1 : System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture));
					ele.Color = GetElementColor(doc, node.SelectSingleNode("Group").Attributes[0].Value);
					string pos = node.SelectSingleNode("Position").Attributes[0].Value;
					string[] xy = pos.Split(new char[] { ',' });
					ele.Position = new Point(
						System.Convert.ToInt32(xy[0]), System.Convert.ToInt32(xy[1]));
					ele.Simple = node.SelectSingleNode("Simple").Attributes[0].Value;
					ele.Advanced = node.SelectSingleNode("Advanced").Attributes[0].Value;
					this.elementPanel1.Elements.Add(ele);
				}
			}
			// All three collections are filled first and the table bitmap is built once at the
			// end.
			this.elementPanel1.DoUpdate();
		}

		/// <summary>
		/// Scans every child of the first Group node and matches the child's element name, not its
		/// Name value. For group "Metal" the child &lt;Metal&gt; with Color "192,192,192" gives
		/// silver; a later match replaces an earlier one, and no match leaves black.
		/// </summary>
		private Color GetElementColor(System.Xml.XmlDocument doc, string group)
		{
			Color clr = Color.Black;
			System.Xml.XmlNodeList grpnode = doc.SelectNodes("xml/Group");
			if (grpnode.Count > 0)
			{
				for (int i = 0; i < grpnode[0].ChildNodes.Count; i++)
				{
					System.Xml.XmlNode node = grpnode[0].ChildNodes[i];
					if (node.Name == group)
					{
						string tclr = node.SelectSingleNode("Color").Attributes[0].Value;
						string[] rgb = tclr.Split(new char[] { ',' });
						clr = Color.FromArgb(
							System.Convert.ToInt32(rgb[0]),
							System.Convert.ToInt32(rgb[1]),
							System.Convert.ToInt32(rgb[2]));
					}
				}
			}
			return clr;
		}

		private void miExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			// The using block disposes the dialog after ShowDialog returns.
			using (frmAbout frm = new frmAbout())
			{
				frm.ShowDialog();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miExit = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.elementPanel1 = new Periodic_Tables.ElementPanel();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.MenuItems.Add(this.miExit);
			this.menuItem1.Text = "F&ile";
			// 
			// miExit
			// 
			this.miExit.Text = "E&xit";
			this.miExit.Click += new System.EventHandler(this.miExit_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.menuItem3);
			this.menuItem2.Text = "H&elp";
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "&About";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// elementPanel1
			// 
			this.elementPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementPanel1.Font = new System.Drawing.Font("Tahoma", 8F);
			this.elementPanel1.Location = new System.Drawing.Point(0, 0);
			this.elementPanel1.Name = "elementPanel1";
			this.elementPanel1.Size = new System.Drawing.Size(638, 455);
			this.elementPanel1.TabIndex = 2;
			this.elementPanel1.Text = "elementPanel1";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(638, 455);
			this.Controls.Add(this.elementPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "Form1";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
