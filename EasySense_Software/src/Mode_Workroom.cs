/*
 * Shows a browser of setup files and launches the one the user picks. The constructor scans up to
 * three configured folders into a tree: two Program Files based folders, then a My Documents based
 * one. The scan keeps only folders that contain, at any depth, a file with extension .sss, .ssg,
 * .sst or .ssi. Selecting a folder lists the matching files directly inside it, each shown by the
 * first line of its text and sorted by that text. A double-click on a file, or a file picked
 * through the Open Setup dialog, stores its path and any companion index.html on the parent frame
 * and then calls LaunchSetupFile.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
public class Mode_Workroom : ModeBase
{
	/// <summary>
	/// Folder tree: image 0 is the closed folder and image 1 is the open folder shown for the
	/// selected node.
	/// </summary>
	TreeView m_vdt;
	ListView m_vsl;
	Splitter m_splitter;
	/// <summary>
	/// When false, the companion HTML path is always cleared before a setup is launched.
	/// </summary>
	bool     m_bIncludeSetups;
	/// <summary>
	/// Re-entry guard for the double-click handler, so a second activation while one launch runs is
	/// ignored.
	/// </summary>
	bool     _EventInProgress;

    public Mode_Workroom(MainFrame parent, bool bIncludeSetups)
	  : base(parent)
	{
		
		DS.nProgMode = DS.ProgramModeType.Workroom;

		m_bIncludeSetups = bIncludeSetups;

		m_vdt = new TreeView();
		m_vdt.ImageList = new ImageList();
		m_vdt.ImageList.Images.Add(new Bitmap(this.GetType(), "Embedded_Pics.BmpClosedFolder.BMP"));
		m_vdt.ImageList.Images.Add(new Bitmap(this.GetType(), "Embedded_Pics.BmpOpenFolder.BMP"));
		m_vdt.ImageIndex = 0;
		m_vdt.SelectedImageIndex = 1;

		m_vsl = new ListView();
		m_vsl.SmallImageList = new ImageList();
		m_vsl.SmallImageList.Images.Add(Program.m_iconESSetup);
		m_vsl.SmallImageList.Images.Add(Program.m_iconSSLSetup);
		m_vsl.View = View.List;
		m_vsl.MultiSelect = false;

		m_vdt.AfterSelect   += new System.Windows.Forms.TreeViewEventHandler(m_vdt_AfterSelect);
		m_vsl.DoubleClick   += new System.EventHandler(m_vsl_DoubleClick);

		m_splitter = new Splitter();

		if (RTLHelp.RTL)
		{
            m_vdt.RightToLeft = RightToLeft.Yes;
            m_vdt.RightToLeftLayout = true;

            m_vsl.RightToLeft = RightToLeft.Yes;
            m_vsl.RightToLeftLayout = true;
        }

        this.m_vdt.Nodes.Clear();

        string strDirectoryPath;
        string strLocationV1;
        string strLocationV2, strProgramFiles;

        // A stored path that does not start with "[ProgramFiles]" is used as it is;
        // "[ProgramFiles]\Setups" gives "\Setups", and the leading separator is dropped so
        // Path.Combine does not discard the Program Files root.
        if (m_Parent.m_strMIRORIASetupDirectory.StartsWith("[ProgramFiles]", StringComparison.CurrentCultureIgnoreCase))
             {
                 strLocationV1 = m_Parent.m_strMIRORIASetupDirectory.Substring(14);
                 if (Path.IsPathRooted(strLocationV1))
                     strLocationV1 = strLocationV1.Substring(1);

                 // A 64-bit process reads ProgramFiles(x86), so the folder is looked up under the
                 // 32-bit Program Files root.
                 if (IntPtr.Size == 8)
                     strProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                 else
                     strProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles");

                 strDirectoryPath = Path.Combine(strProgramFiles, strLocationV1);
             }
             else
                 strDirectoryPath = m_Parent.m_strMIRORIASetupDirectory;

             string strPlace = strDirectoryPath;

             if (m_Parent.m_strMIRORIASetupDirectoryV2.StartsWith("[ProgramFiles]", StringComparison.CurrentCultureIgnoreCase))
             {
                 strLocationV2 = m_Parent.m_strMIRORIASetupDirectoryV2.Substring(14);
                 if (Path.IsPathRooted(strLocationV2))
                     strLocationV2 = strLocationV2.Substring(1);

                 if (IntPtr.Size == 8)
                     strProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                 else
                     strProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles");

                 strDirectoryPath = Path.Combine(strProgramFiles, strLocationV2);
             }
             else
                 strDirectoryPath = m_Parent.m_strMIRORIASetupDirectoryV2;

             // Tree order follows call order: the V2 folder becomes the first top node, then V1,
             // then the local folder. A folder that is missing or unreadable adds nothing.
             this.ReadDirectoryTreeToTree(strDirectoryPath, MT.LU("WR_S3"));

             this.ReadDirectoryTreeToTree(strPlace, MT.LU("WR_S1"));

             // "[MyDocuments]" is 13 characters; the same prefix rule and leading-separator trim
             // apply as for the Program Files paths.
             if (m_Parent.m_strLocalSetupDirectory.StartsWith("[MyDocuments]", StringComparison.CurrentCultureIgnoreCase))
             {
                 strLocationV1 = m_Parent.m_strLocalSetupDirectory.Substring(13);
                 if (Path.IsPathRooted(strLocationV1))
                     strLocationV1 = strLocationV1.Substring(1);

                 strDirectoryPath = Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                        strLocationV1);
             }
             else
                 strDirectoryPath = m_Parent.m_strLocalSetupDirectory;

             this.ReadDirectoryTreeToTree(strDirectoryPath, MT.LU("WR_S2"));

        // Selecting the first node raises AfterSelect, which fills the file list straight away.
        if (m_vdt.Nodes.Count > 0)
            m_vdt.SelectedNode = m_vdt.Nodes[0];
	}

	/// <summary>
	/// This mode draws no graph, so it reports an empty area.
	/// </summary>
	public override Rectangle GetGraphArea()
	{
		Rectangle rGraph = new Rectangle(0, 0, 0, 0);
		return rGraph;
	}

	public override void MakeThisMenu()
	{
		// Make The Popdown menus 

		this.AddMenuItem(Menu.TFile, MT.LU("MNU_F_POP"), null ,Menu.NullItem, LevelOptions.Index.Always);
		this.AddMenuItem(Menu.FHome, MT.LU("MNU_F_H"), new EventHandler(m_Parent.menuHome_Click) ,Menu.TFile, LevelOptions.Index.Always);
		this.AddMenuItem(Menu.Separator, null, null ,Menu.TFile, LevelOptions.Index.Always);
		this.AddMenuItem(Menu.FOpenSetup, "Open Setup", new EventHandler(this.OpenFileFromLocation) ,Menu.TFile, LevelOptions.Index.Always);
		this.AddMenuItem(Menu.Separator, null, null ,Menu.TFile, LevelOptions.Index.Always);
		this.AddMenuItem(Menu.FInterface, MT.LU("MNU_F_I"), new EventHandler(m_Parent.menuSelInt_Click) ,Menu.TFile, LevelOptions.Index.Interface);
		this.AddMenuItem(Menu.Separator, null, null ,Menu.TFile, LevelOptions.Index.Always);
		this.AddMenuItem(Menu.FExit, MT.LU("MNU_F_EX"), new EventHandler(m_Parent.menuExit_Click) ,Menu.TFile, LevelOptions.Index.Always);

		this.AddMenuItem(Menu.TSettings, MT.LU("MNU_S_POP"), null, Menu.NullItem, LevelOptions.Index.Always);
		this.AddMenuItem(Menu.SSensorConfig, MT.LU("MNU_S_SC"), new EventHandler(m_Parent.menuSensConf_Click), Menu.TSettings, LevelOptions.Index.SensorConfig);
		if (LanguageObjects.ShowLanguageMenu)
		{
			this.AddMenuItem(Menu.Separator, null, null, Menu.TSettings, LevelOptions.Index.Always);
			this.AddMenuItem(Menu.SSetLanguage, MT.LU("MNU_S_SETLAN"), new EventHandler(m_Parent.menuSetLanguage_Click), Menu.TSettings, LevelOptions.Index.Always);
		}
		
		// Must run before the Help popup is read from m_amenuItems below, which is indexed by the
		// Menu enum value.
		this.BaseMakeHelpMenu();

		//Add popup menus and their children to the menu strip
		this.m_msMain = new MenuStrip();
		this.m_msMain.Items.Add(this.m_amenuItems[(int)Menu.TFile]);
		this.m_msMain.Items.Add(this.m_amenuItems[(int)Menu.TSettings]);
		this.m_msMain.Items.Add(this.m_amenuItems[(int)Menu.THelp]);
		
		this.BaseAddLevelMenuItemAndRemovedDuplicateSeparators();
	}

	public override void SetMenuGreyStates()
	{
	
	}

	/// <summary>
	/// Fills the three arrays in ts.Items order, so each array needs at least as many entries as
	/// there are items. The foreach cast throws if an item is not a ToolStripButton. Only Home and
	/// Open Setup are visible, all items are enabled and none are checked.
	/// </summary>
	public override void GetToolBarState(ToolStrip ts, ref bool[] abVisible, ref bool[] abEnabled, ref bool[] abChecked)
	{
		bool bVisible;
		int i = 0;

		foreach (ToolStripButton o in ts.Items)
		{
			bVisible = false;
			if (o == this.m_Parent.m_tsbHome)
			{
				bVisible = true;
			}
			else
			{
				if (o == this.m_Parent.m_tsbOpenSetup)
				{
					bVisible = true;
				}
			}

			abVisible[i] = bVisible;
			++i;
		}

		i = 0;
		foreach (ToolStripButton o in ts.Items)
		{
			bVisible = true;
			abEnabled[i] = bVisible;
			++i;
		}

		i = 0;
		foreach (ToolStripButton o in ts.Items)
		{
			bVisible = false;
			abChecked[i] = bVisible;
			++i;
		}
	}
  
	public override void Exit()
	{
		StopDisplay();
		// Removing a freshly created delegate works because delegate equality compares target and
		// method.
		m_vdt.AfterSelect   -= new System.Windows.Forms.TreeViewEventHandler(m_vdt_AfterSelect);
		m_vsl.DoubleClick   -= new System.EventHandler(m_vsl_DoubleClick);

		m_vsl.Clear();
		m_vdt.Nodes.Clear();
	}

	/// <summary>
	/// WinForms docks the control added last first. In left-to-right layout the tree takes the left
	/// third, the splitter sits against it and the list fills the rest. In right-to-left layout the
	/// list takes two thirds on the left and the tree fills the right.
	/// </summary>
	public override void Redisplay()
	{
		m_Parent.CentrePanel.SuspendLayout();
		m_Parent.CentrePanel.Controls.Clear();
		m_Parent.CentrePanel.Focus();
		if (RTLHelp.RTL)
		{
			m_vsl.Dock = DockStyle.Left;
			m_vsl.Width = 2 * m_Parent.ClientRectangle.Width/3;
			m_splitter.Dock = DockStyle.Left;
			m_vdt.Dock = DockStyle.Fill;
			m_Parent.CentrePanel.Controls.AddRange(new Control[] {m_vdt, m_splitter, m_vsl});
		}
		else
		{
			m_vdt.Dock = DockStyle.Left;
			m_vdt.Width = m_Parent.ClientRectangle.Width/3;
			m_splitter.Dock = DockStyle.Left;
			m_vsl.Dock = DockStyle.Fill;
			m_Parent.CentrePanel.Controls.AddRange(new Control[] {m_vsl, m_splitter, m_vdt});
		}
		m_Parent.CentrePanel.ResumeLayout(true);
		base.Redisplay();
	}
  
	public override void Resize(object sender, EventArgs e)
	{
		// Keeps the tree at a third of the frame's client width as the frame is resized.
		m_vdt.Width = m_Parent.ClientRectangle.Width/3;
	}
  
	public override void HandleToolbar(object sender, System.EventArgs e)
	{
		if (sender == m_Parent.m_tsbOpenSetup)
		{
			this.OpenFileFromLocation(sender, e);
		}
	} 

	/// <summary>
	/// The companion HTML is expected in a folder named after the setup, next to it. For example,
	/// C:\S\Pend.sss gives C:\S\Pend\index.html.
	/// </summary>
	private void OpenFileFromLocation(object sender, EventArgs e)
	{
		System.Windows.Forms.OpenFileDialog fDlg = new System.Windows.Forms.OpenFileDialog();

		fDlg.Filter = "Setup Files (*.SSS)|*.sss";
		fDlg.FilterIndex = 1;

		fDlg.InitialDirectory = m_Parent.m_strSaveDataLocation; 

        fDlg.FileName = null;

		if (fDlg.ShowDialog() != DialogResult.OK)
			return;

		string strFullPath = fDlg.FileName; // This is the full path

        // Both parent fields are set before LaunchSetupFile is called.
        m_Parent.m_strSSLFileToLaunch = strFullPath;

		string strSetupName = Path.GetFileNameWithoutExtension(strFullPath);
		string strPath      = Path.GetDirectoryName(strFullPath);

		string strHTMLFile = Path.Combine(strPath, strSetupName);

		strHTMLFile = Path.Combine(strHTMLFile, "index.html");

		FileInfo fiHTML = new FileInfo(strHTMLFile);

		if (fiHTML.Exists)
		{
			m_Parent.m_strHTMLToOpen = strHTMLFile;
		}
		else
		{
            m_Parent.m_strHTMLToOpen = null;      
		}

		if (!m_bIncludeSetups)
		{
			m_Parent.m_strHTMLToOpen = null;
		}

        m_Parent.LaunchSetupFile();
	}

	private void m_vsl_ItemActivate(object sender, EventArgs e)
	{
		m_vsl_DoubleClick(sender, e);
	}

	/// <summary>
	/// MultiSelect is off, so slvi[0] is the single selected item. The handler relies on a
	/// selection existing when the double-click arrives.
	/// </summary>
	private void m_vsl_DoubleClick(object sender, EventArgs e)
	{
		if (_EventInProgress) return;
		_EventInProgress = true;

		ListView lvSender = (ListView)sender;
		ListView.SelectedListViewItemCollection slvi = lvSender.SelectedItems;

		ListViewItemWithFileName lviSelected = (ListViewItemWithFileName)slvi[0];

		string strFullPath = lviSelected.strFilename;

        m_Parent.m_strSSLFileToLaunch = strFullPath;

		// The HTML path is found the same way as in OpenFileDialog handling: <folder>\<name
		// without extension>\index.html.
		string strSetupName = Path.GetFileNameWithoutExtension(strFullPath);
		string strPath      = Path.GetDirectoryName(strFullPath);

		string strHTMLFile = Path.Combine(strPath, strSetupName);

		strHTMLFile = Path.Combine(strHTMLFile, "index.html");

		FileInfo fiHTML = new FileInfo(strHTMLFile);

		if (fiHTML.Exists)
		{
			m_Parent.m_strHTMLToOpen = strHTMLFile;
		}
		else
		{
            m_Parent.m_strHTMLToOpen = null;      
		}

		if (!m_bIncludeSetups)
		{
			m_Parent.m_strHTMLToOpen = null;
		}

        m_Parent.LaunchSetupFile();

		_EventInProgress = false;
	}

	/// <summary>
	/// Every node in the tree is one that AddDirectories kept, so strDirectory holds a real folder
	/// path. Only files directly in that folder are listed, not those in subfolders.
	/// </summary>
	private void m_vdt_AfterSelect(object sender, TreeViewEventArgs e)
	{
		ArrayList al;

		al = new ArrayList();
		TreeNodeWithLocation tnwlItem = (TreeNodeWithLocation)e.Node;
		string strDirectory = tnwlItem.strDirectory;

		DirectoryInfo di = new DirectoryInfo(strDirectory);

		FileInfo[] afi = di.GetFiles();

		ListViewItemWithFileName lviItem;

		foreach (FileInfo fi in afi)
		{
			if ((String.Compare(fi.Extension, ".sss", true) == 0) ||
				(String.Compare(fi.Extension, ".ssg", true) == 0) ||
				(String.Compare(fi.Extension, ".sst", true) == 0) ||
				(String.Compare(fi.Extension, ".ssi", true) == 0)
				)
			{
				lviItem = new ListViewItemWithFileName();
				lviItem.strFilename = fi.FullName;
				// Each matching file is opened to read its first line, which becomes the caption;
				// an empty file gives an empty caption.
				lviItem.Text = GetFirstLine(fi.FullName);

				// .sss files get image 0 and the other three extensions get image 1.
				if (String.Compare(fi.Extension, ".sss", true) == 0)
					lviItem.ImageIndex = 0;
				else
					lviItem.ImageIndex = 1;
				al.Add(lviItem);
			}
		}
		// ArrayList.Sort uses ListViewItemWithFileName.CompareTo, ordering the items by caption.
		al.Sort();

		m_vsl.Items.Clear();

		m_vsl.BeginUpdate();
		foreach (ListViewItemWithFileName lviI in al)
		{
			m_vsl.Items.Add(lviI);
		}
		m_vsl.EndUpdate();
	}

	/// <summary>
	/// No file loading or saving happens in this mode, so these hooks are empty and RetrieveData
	/// reports false.
	/// </summary>
	public override void PreOpen()
	{
	
	}

	public override  void LoadData(string strID, string[] strP)
	{

	}

	public override void PostOpen(ModeBase.OpenFileType nFileType)
	{
	
	}

	public override void  SaveData(System.IO.StreamWriter sw)
	{

	}

	public override void ReadOldFile(string strFileName)
	{

	}

	public override bool RetrieveData(InterfaceBase.RetrieveDataType nRetrieveData)
	{
		return false;
	}

	/// <summary>
	/// A throwaway node wraps the scan so the scanned root folder becomes its first child. That
	/// child is moved into m_vdt and renamed with strTopName.
	/// </summary>
	public void ReadDirectoryTreeToTree(string strLocation, string strTopName)
	{
		TreeNodeWithLocation tnwl = new TreeNodeWithLocation();

		if (!AddDirectories(strLocation, tnwl)) return;

		for (int i = 0; i < tnwl.Nodes.Count; i++)
			m_vdt.Nodes.Add(tnwl.Nodes[i]);

		if (m_vdt.Nodes.Count > 0)
		{	
			tnwl.Nodes[0].Text = strTopName;
		}
	}

	/// <summary>
	/// Recursive pruning scan. A folder's node is attached to tnAbove only if a subfolder was kept
	/// or the folder itself holds a file with one of the four extensions. For example, root R with
	/// subfolder A holding x.sss and an empty subfolder B keeps R and A and drops B. strDirectory
	/// is set only on kept nodes.
	/// </summary>
	private bool AddDirectories(string strLocation, TreeNodeWithLocation tnAbove)
	{
		DirectoryInfo di = new DirectoryInfo(strLocation);
		DirectoryInfo[] adi;
		TreeNodeWithLocation tnwlLocal;
		bool bReturn = false;

		try
		{
			// A missing or unreadable folder makes the scan return false, so nothing is added for
			// it.
			adi = di.GetDirectories();
		}
		catch
		{
			return false;
		}

		tnwlLocal = new TreeNodeWithLocation();
		tnwlLocal.Text = di.Name;

		foreach (DirectoryInfo diLocal in adi)
		{
			if (AddDirectories(diLocal.FullName, tnwlLocal)) 
                bReturn = true;
		}
		
		FileInfo[] afi = di.GetFiles();

		foreach (FileInfo fi in afi)
		{
			if ((String.Compare(fi.Extension, ".sss", true) == 0) ||
				(String.Compare(fi.Extension, ".ssg", true) == 0) ||
				(String.Compare(fi.Extension, ".sst", true) == 0) ||
				(String.Compare(fi.Extension, ".ssi", true) == 0)
				)
			{
				bReturn = true;
				// One matching file is enough to keep the folder, so the search stops there.
				break;
			}
		}

		if (bReturn)
		{
			tnAbove.Nodes.Add(tnwlLocal);
			tnwlLocal.strDirectory = strLocation;
		}

		return bReturn;
	}

	private string GetFirstLine(string strFullFileName)
	{
		string strRead;

		// Only the first line is read; a null from ReadLine, meaning an empty file, becomes "".
		using (StreamReader sr = new StreamReader(strFullFileName))
		{
			strRead = sr.ReadLine();
			if (strRead == null)
				strRead = "";
		}
		return strRead;
	}
}

/// <summary>
/// Tree node carrying the full folder path it stands for; it starts as an empty string until
/// AddDirectories sets it.
/// </summary>
public class TreeNodeWithLocation : TreeNode
{
	string m_strDirectory;

	public TreeNodeWithLocation()
	{
		m_strDirectory = "";
	}

	public string strDirectory
	{
		get	
		{
			return m_strDirectory;
		}
		set
		{
			m_strDirectory = value;
		}
	}
}

/// <summary>
/// List item carrying the full path of its setup file, while Text holds the displayed first line.
/// It is sortable through IComparable.
/// </summary>
public class ListViewItemWithFileName : ListViewItem, IComparable
{
	private string m_strFilename;

	public ListViewItemWithFileName()
	{
		m_strFilename = "";
	}

	public string strFilename
	{
		get
		{
			return m_strFilename;
		}
		set
		{
			m_strFilename = value;
		}
	}

	// IComparable implementation
	public int CompareTo(object obj)
	{
		if (obj is ListViewItemWithFileName)
		{
			ListViewItemWithFileName cm = (ListViewItemWithFileName)obj;
			// String.CompareTo is culture-sensitive, so the sort order follows the current
			// culture's rules for captions.
			return Text.CompareTo(cm.Text);
		}	
		else
			throw new Exception("Object is not ConfigMember.");
	}
}
}
