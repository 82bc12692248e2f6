/*
 * Implements a modal file picker with a folder tree on the left, the selected folder's files on
 * the right, a name box and a file-type combo. The caller sets Filter, FilterIndex,
 * InitialDirectory and the other properties before showing it. The Load handler then builds the
 * tree, the type list and the starting folder, in that order. Folder nodes load lazily: each one
 * carries a "Dummy" child so it can be expanded, and BeforeExpand swaps that child for the real
 * subfolders. Tree paths are display names and go through MapMemoryPath before every file system
 * call, while the name box keeps FileName in step with the selected folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using JalreNex;

namespace VisionWifi
{
    public partial class FileDialog : MIRORIA_Dialog
    {
        #region Constructor / Destructor
        public FileDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.Size = new Size(Size.Width, Size.Height - 25);

            // The focus timer is created here rather than in InitializeComponent. It fires once, 5
            // ms after a folder is selected, to hand focus back to the name box (see
            // tmrFocus_Tick).
            tmrFocus = new Timer();
            tmrFocus.Interval = 5;
            tmrFocus.Tick += new EventHandler(this.tmrFocus_Tick);
        }

        #endregion

        #region Private/Protected Members
        protected string m_strFileName = "";
        protected string m_strFilter = "";
        protected string m_strInitalDir = "";
        protected string m_strInitialNode = "";
        protected int m_nFilterIndex = -1;
        private bool m_bAddExtension;
        /// <summary>
        /// m_strUsbDisk is the folder whose existence decides whether the "Memory Stick" root is
        /// shown. m_strTopDir replaces a leading "User Files" in tree paths.
        /// </summary>
        private string m_strUsbDisk = "\\USB Disk";
        private string m_strTopDir = "\\DataFlash\\User Files";
        /// <summary>
        /// Tree-relative paths, written the way a node's FullPath reads, that TypeOfFile uses to
        /// hide the other kind of file folder.
        /// </summary>
        private string m_strDataFilesDir = "User Files\\Data Files";
        private string m_strSetupFilesDir = "User Files\\Setup Files";
        /// <summary>
        /// The node that was selected when the tree last lost focus. It is shaded gray so the
        /// chosen folder stays visible while another control has focus.
        /// </summary>
        private TreeNode m_tnLastNode = null;
        /// <summary>
        /// Paths compared against each subfolder during expansion. The list stays empty until
        /// TypeOfFile is set, so by default nothing is hidden.
        /// </summary>
        private string[] _ExclusionList = new string[0];
        /// <summary>
        /// Per-subfolder flag. The exclusion scan in tvDir_BeforeExpand sets it, and it is cleared
        /// again once that folder has been skipped.
        /// </summary>
        private bool _SkipDir = false;
        private string _InitialFileName = "";
        new public enum FileType
        {
            DataFile,
            SetupFile
        }
        /// <summary>
        /// The pattern part of each Filter pair, index-aligned with the cmbFilters items, e.g.
        /// "*.txt" for the entry "Text".
        /// </summary>
        protected string[] m_astrFilters;
        private System.Windows.Forms.Timer tmrFocus;
        private System.Windows.Forms.TextBox tbFileName;
        private System.Windows.Forms.Button CancelButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Splitter splitter1;
        public System.Windows.Forms.TreeView tvDir;
        private System.Windows.Forms.ListBox lbFiles;
        private System.Windows.Forms.ComboBox cmbFilters;
        #endregion
		
        #region Public Members and Properties
        new protected System.Windows.Forms.Button OKButton;
        protected System.Windows.Forms.Label lblName;
        protected System.Windows.Forms.Label lblType;
        protected System.Windows.Forms.Label lblTitle;
        /// <summary>
        /// Write-only. It replaces the exclusion list with a single entry, so a data-file dialog
        /// hides the setup-files folder and a setup-file dialog hides the data-files folder.
        /// </summary>
        new public FileType TypeOfFile
        {
            set
            {
                _ExclusionList = new string[1];
                if (value == FileType.DataFile)
                    _ExclusionList[_ExclusionList.Length - 1] = m_strSetupFilesDir;
                if (value == FileType.SetupFile)
                    _ExclusionList[_ExclusionList.Length - 1] = m_strDataFilesDir;
            }
        }
        public string Title
        {
            set { lblTitle.Text = value; }
        }
        public string FileName
        {
            get { return m_strFileName; }
            set { m_strFileName = value; }
        }
        public string InitialFileName
        {
            set { _InitialFileName = value; }
        }
        public string Filter
        {
            set { m_strFilter = value; }
        }
        /// <summary>
        /// One-based: 1 selects the first filter entry. PopulateFilterList subtracts one to get the
        /// combo index, and cmbFilters_SelectedIndexChanged adds it back.
        /// </summary>
        public int FilterIndex
        {
            get { return m_nFilterIndex; }
            set { m_nFilterIndex = value; }
        }
        /// <summary>
        /// Keeps the full path in m_strInitalDir, which is passed to OpenInitial on load. Its last
        /// segment goes to m_strInitialNode, e.g. "User Files\Data Files" gives "Data Files".
        /// </summary>
        public string InitialDirectory
        {
            set
            {
                m_strInitalDir = value;

                m_strInitialNode = (string)m_strInitalDir.Clone();
                TrimName(ref m_strInitialNode);
            }
        }
        public bool AddExtension
        {
            set { m_bAddExtension = value; }
        }
        public Button ActionButton;
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds the "Memory Stick" root only when the USB folder exists. Its placeholder child
        /// shows an expand marker before any subfolders have been read.
        /// </summary>
        public void PopulateTreeView()
        {

            if (CheckUsbDisk() == true)
            {
                tvDir.Nodes.Add("Memory Stick");
                tvDir.Nodes[0].Nodes.Add("Dummy");
            }
        }

        /// <summary>
        /// Parses Filter as alternating name|pattern pairs. For "Text|*.txt|All|*.*" there are 3
        /// pipes, so (3+1)/2 = 2 slots. The first pass cuts at the second pipe, giving "Text|*.txt"
        /// and leaving "All|*.*", and the last pass takes the rest. An empty Filter gives a
        /// zero-length array and no combo items.
        /// </summary>
        public void PopulateFilterList()
        {
            int nSemiPosA, nSemiPosB;
            int nNumOfPipes = 0;
            int nFilterIndex = 0;
            string strName = "";
            string strFilter = "";
            string strCopy = "";

            // make a copy of delimited strings
            strCopy = (string)m_strFilter.Clone();

            // count the number of filters at least there's a pipe between each filter
            for (int x = 0; x < strCopy.Length; x++)
            {
                if (strCopy[x] == '|')
                    nNumOfPipes++;
            }

            // allocate an array of strings to hold the file extensions
            m_astrFilters = new string[(nNumOfPipes + 1) / 2];

            // add the filters to the combo box
            while (strCopy.Length > 0)
            {
                // These are the pipe inside the current pair and the pipe that ends it. When there
                // is no second pipe, this is the last pair.
                nSemiPosA = strCopy.IndexOf('|');
                nSemiPosB = strCopy.IndexOf('|', nSemiPosA + 1);
                if (nSemiPosB > -1)
                {
                    strFilter = strCopy.Substring(0, nSemiPosB);
                    // Drops the pair plus its trailing separator pipe, so the next pass starts at
                    // the next name.
                    strCopy = strCopy.Remove(0, strFilter.Length + 1);
                }
                else
                {
                    strFilter = strCopy.Substring(0, strCopy.Length);
                    strCopy = "";
                }

                // add filter name
                strName = strFilter.Substring(0, strFilter.IndexOf('|'));
                // The leading pipe is kept here. The pattern is then taken from the first '*'
                // onward, so anything before that star is ignored.
                strFilter = strFilter.Remove(0, strFilter.IndexOf('|'));

                // add filter string
                nSemiPosA = strFilter.IndexOf('*');
                m_astrFilters[nFilterIndex] = strFilter.Substring(nSemiPosA, strFilter.Length - nSemiPosA);

                // add string to combo box
                cmbFilters.Items.Add(strName);

                nFilterIndex++;
            }

            // this is one base
            cmbFilters.SelectedIndex = m_nFilterIndex - 1;
        }

        #endregion

        #region Private Methods
        private bool CheckUsbDisk()
        {
            if (Directory.Exists(m_strUsbDisk) == false)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Turns a tree path into a device path: "User Files\Data Files" becomes "\DataFlash\User
        /// Files\Data Files" and "Memory Stick\Logs" becomes "\USB Disk\Logs". Any other path is
        /// left unchanged.
        /// </summary>
        private void MapMemoryPath(ref string strPath)
        {
            //
            // Replace the "User Files" with "\\DataFlash\\User Files"
            //   or "Memory Stick" with "USB Disk"
            if (strPath.StartsWith("User Files"))
                strPath = strPath.Replace("User Files", m_strTopDir);
            else if (strPath.StartsWith("Memory Stick"))
                strPath = strPath.Replace("Memory Stick", "\\USB Disk");
        }

        /// <summary>
        /// Returns only the folder names, e.g. "\USB Disk\Logs" becomes "Logs". These become node
        /// texts, and FullPath adds the parents back.
        /// </summary>
        private void GetSubDirs(string strPath, out string[] astrSubs)
        {
            astrSubs = null;

            astrSubs = Directory.GetDirectories(strPath);
            for (int x = 0; x < astrSubs.Length; x++)
                TrimName(ref astrSubs[x]);
        }

        /// <summary>
        /// Leaves the result null when GetFilteredList yields no list. Every caller checks for null
        /// before filling lbFiles.
        /// </summary>
        private void GetFiles(string strPath, out string[] astrFilesToShow)
        {
            astrFilesToShow = null;
            GetFilteredList(strPath, out astrFilesToShow);
        }

        /// <summary>
        /// Keeps only the text after the last backslash or slash. A string with neither is returned
        /// unchanged, because LastIndexOfAny gives -1 and copying starts at 0.
        /// </summary>
        private void TrimName(ref string strPath)
        {
            char[] achPath = strPath.ToCharArray();

            int nLastSlash = strPath.LastIndexOfAny(new char[] { '\\', '/' });
            strPath = "";
            for (int x = nLastSlash + 1; x < achPath.Length; x++)
                strPath += achPath[x];
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Refills the file list for the selected folder. On both exits it starts the focus timer,
        /// so focus moves to the name box after this event has returned.
        /// </summary>
        private void tvDir_AfterSelect(object sender, TreeViewEventArgs e)
        {
            lbFiles.Items.Clear();

            string strPath = e.Node.FullPath;
            MapMemoryPath(ref strPath);

            string[] astrShow;
            GetFiles(strPath, out astrShow);

            if (astrShow == null)
            {
                // if it's empty then skip it
                tmrFocus.Enabled = true;
                return;
            }

            // add to list
            for (int x = 0; x < astrShow.Length; x++)
            {
                lbFiles.Items.Add(astrShow[x]);
            }

            tmrFocus.Enabled = true;
        }

        /// <summary>
        /// Replaces the placeholder child with the real subfolders. Each new node gets its own
        /// placeholder, so expansion continues one level at a time.
        /// </summary>
        private void tvDir_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Clear the dummy data
            e.Node.Nodes.Clear();

            string strPath = e.Node.FullPath;
            MapMemoryPath(ref strPath);
            string[] astrSubs;
            GetSubDirs(strPath, out astrSubs);
            // A folder with no subfolders is left with no children once the placeholder has been
            // cleared.
            if (astrSubs.Length < 1)
                return;

            // n counts only the nodes actually added, so Nodes[n] is the node just added even
            // after some folders were skipped.
            int n = 0;
            for (int x = 0; x < astrSubs.Length; x++)
            {
                foreach (string strPathExclusion in _ExclusionList)
                {
                    // Joins the node's tree path with the subfolder name, e.g. "User Files" plus
                    // "Setup Files", and compares the result with each exclusion entry.
                    if (Path.Combine(e.Node.FullPath, astrSubs[x]) == strPathExclusion)
                    {
                        _SkipDir = true;
                        break;
                    }
                }

                // The else branch resets the flag after a skip, so the next subfolder is judged on
                // its own.
                if (_SkipDir == false)
                {
                    e.Node.Nodes.Add(astrSubs[x]);
                    e.Node.Nodes[n].Nodes.Add("Dummy");
                    n++;
                }
                else
                    _SkipDir = false;
            }
        }

        /// <summary>
        /// Ignores the -1 raised when the selection is cleared, e.g. by tvDir_GotFocus, so only a
        /// real pick overwrites the name box.
        /// </summary>
        private void lbFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbFiles.SelectedIndex == -1)
                return;
            tbFileName.Text = lbFiles.SelectedItem.ToString();
        }

        #endregion

        #region Button Event Handlers
        /// <summary>
        /// Creates a subfolder under the selected node. The new node gets a placeholder child so it
        /// can be expanded later, and the siblings are then re-sorted by name.
        /// </summary>
        public void btnFolder_Click(object sender, EventArgs e)
        {
            if (tvDir.SelectedNode == null)
                return;

            string strPath = tvDir.SelectedNode.FullPath;
            MapMemoryPath(ref strPath);

            NewFolderDialog Dlg = new NewFolderDialog(strPath);
            Dlg.ShowDialog();

            if (Dlg.Result != DialogResult.OK)
                return;

            // Uses the full path the folder dialog built from the mapped path, so the folder is
            // created at the device location rather than at the display path.
            Directory.CreateDirectory(Dlg.NewFolderPath);

            //Add folder to tree
            TreeNode tn = new TreeNode(Dlg.NewFolderName);
            //Add blank subnode so can still expand to add more
            tn.Nodes.Add("Dummy");
            tvDir.SelectedNode.Nodes.Add(tn);

            //Re-order the tree so things don't look all mixed up.
            TreeNodeCollection tnc = tvDir.SelectedNode.Nodes;
            ReOrderNodes(ref tnc);
        }

        /// <summary>
        /// With a file selected, it asks for confirmation, deletes the file and reloads the list.
        /// With no file selected, it deletes the selected folder and everything in it, except the
        /// two root folders.
        /// </summary>
        public void btnDelete_Click(object sender, EventArgs e)
        {
            // Want to delete a file?
            if (lbFiles.SelectedIndex != -1)
            {
                string strFileName = lbFiles.Items[lbFiles.SelectedIndex].ToString();
                string strMessage = MT.LU("DLG_DELETE_E1_S1");
                strMessage += " ";
                strMessage += strFileName;
                if (MessageBox.Show(strMessage, MT.LU("DLG_DELETE_E1_TITLE"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    return;

                // Get the path to delete from
                string strPath = tvDir.SelectedNode.FullPath;
                // The list only ever holds the files of the selected node, so that node's mapped
                // path locates the file.
                MapMemoryPath(ref strPath);

                File.Delete(Path.Combine(strPath, strFileName));

                // Update file list
                lbFiles.Items.Clear();
                // Clears the name box, because the file it named no longer exists.
                tbFileName.Text = "";
                string[] asFilesToShow;
                GetFiles(strPath, out asFilesToShow);
                if (asFilesToShow == null)
                    return;
                for (int k = 0; k < asFilesToShow.Length; k++)
                {
                    lbFiles.Items.Add(asFilesToShow[k]);
                }
            }

            // Want to delete a folder and its contents (if they exist)?
            else if (lbFiles.SelectedIndex == -1)
            {
                // block deleting of general folders
                if (tvDir.SelectedNode == null ||
                    tvDir.SelectedNode.Text == "User Files" ||
                    tvDir.SelectedNode.Text == "Memory Stick")
                    return;

                // The confirmation shows only the last segment, e.g. "Logs" for "Memory
                // Stick\Logs".
                string strFolderName = tvDir.SelectedNode.FullPath;
                TrimName(ref strFolderName);
                string strMessage = MT.LU("DLG_DELETE_E2_S1");
                strMessage += " ";
                strMessage += strFolderName;
                strMessage += " ";
                strMessage += MT.LU("DLG_DELETE_E2_S2");
                if (MessageBox.Show(strMessage, MT.LU("DLG_DELETE_E2_TITLE"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                    return;

                // Get the path to delete from
                string strPath = tvDir.SelectedNode.FullPath;
                MapMemoryPath(ref strPath);

                //Delete the actual directory
                try
                {
                    // Deletes recursively. On failure the method returns before the node is
                    // removed, so the tree and the disk stay in step.
                    Directory.Delete(strPath, true);
                }
                catch
                {
                    return;
                }

                //Delete from view tree
                tvDir.SelectedNode.Remove();
            }
        }
        #endregion

        #region Misc

        /// <summary>
        /// Rebuilds a node collection sorted by text. Only the texts survive: each node is
        /// recreated with a fresh placeholder, so loaded subtrees are dropped and reload on the
        /// next expand. For "Beta", "Alpha", "Logs" the new order is Alpha, Beta, Logs.
        /// </summary>
        private void ReOrderNodes(ref TreeNodeCollection tncReOrder)
        {
            //Alphabatize the new nodes in the tree
            string[] NewNodes = new string[tncReOrder.Count];
            // Indexing by tn.Index puts each text at its current position before the sort.
            foreach (TreeNode tn in tncReOrder)
                NewNodes[tn.Index] = tn.Text;
            System.Array.Sort(NewNodes);

            //Clear and re-add the nodes in alpabetical order
            tncReOrder.Clear();

            int Counter = 0;
            foreach (string s in NewNodes)
            {
                tncReOrder.Add(s);
                // Counter tracks the index of the node just added, so each placeholder goes on the
                // right node.
                tncReOrder[Counter++].Nodes.Add("Dummy");
            }
        }

        #endregion

        #region Callbacks
        private void tvDir_LostFocus(object sender, EventArgs e)
        {
            m_tnLastNode = tvDir.SelectedNode;
            if (m_tnLastNode != null)
                m_tnLastNode.BackColor = System.Drawing.Color.LightGray;
        }

        /// <summary>
        /// Restores the shaded node's background and clears both the name box and the list
        /// selection. A fresh folder pick therefore starts with no file chosen.
        /// </summary>
        private void tvDir_GotFocus(object sender, EventArgs e)
        {
            if (m_tnLastNode != null)
                m_tnLastNode.BackColor = System.Drawing.Color.White;

            tbFileName.Text = "";
            lbFiles.SelectedIndex = -1;
        }

        /// <summary>
        /// Keeps FileName as a device path: node "User Files\Data Files" with text "run1" gives
        /// "\DataFlash\User Files\Data Files\run1". With no node selected, FileName keeps its last
        /// value.
        /// </summary>
        private void tbFileName_TextChanged(object sender, EventArgs e)
        {
            if (tvDir.SelectedNode != null)
            {
                m_strFileName = tvDir.SelectedNode.FullPath + @"\" + tbFileName.Text;
                MapMemoryPath(ref m_strFileName);
            }
        }

        /// <summary>
        /// Relists the current folder after the type changes. With no folder selected it returns
        /// after clearing the list, before FilterIndex is updated.
        /// </summary>
        private void cmbFilters_SelectedIndexChanged(object sender, EventArgs e)
        {
            // clear the list
            lbFiles.Items.Clear();

            // are we at the top node?

            if (tvDir.SelectedNode == null)
                return;

            string strPath = tvDir.SelectedNode.FullPath;
            MapMemoryPath(ref strPath);

            // Stores the choice back as one-based, so combo index 0 gives FilterIndex 1.
            m_nFilterIndex = cmbFilters.SelectedIndex + 1;

            // list only the files with selected extension
            string[] asFiles = null;
            GetFiles(strPath, out asFiles);

            if (asFiles == null)
                return;

            for (int x = 0; x < asFiles.Length; x++)
            {
                lbFiles.Items.Add(asFiles[x]);
            }
        }

        /// <summary>
        /// Builds the tree and the filter list before OpenInitial receives the starting directory.
        /// The initial name is set last, with the caret moved to the end of the text.
        /// </summary>
        private void FileDialog_Load(object sender, EventArgs e)
        {
            PopulateTreeView();

            PopulateFilterList();

            OpenInitial(m_strInitalDir);

            tbFileName.Text = _InitialFileName;
            tbFileName.Focus();
            tbFileName.SelectionStart = tbFileName.Text.Length;
        }

        /// <summary>
        /// One-shot: the timer disables itself on its first tick, then moves focus to the name box.
        /// </summary>
        private void tmrFocus_Tick(object sender, EventArgs e)
        {
            tmrFocus.Enabled = false;
            tbFileName.Focus();
        }

        #endregion

        #region Painting
        /// <summary>
        /// Draws a Win32 edge one pixel inside the client area, then a black rectangle on the
        /// outermost pixel, and finally runs the base painting.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Win32.RECT rect;
            //Setup the draw area
            rect = new Win32.RECT();
            rect.left = 1;
            rect.top = 1;
            rect.right = this.ClientSize.Width - 1;
            rect.bottom = this.ClientSize.Height - 1;

            //Wrap the buffer into an IntPtr and draw from it
            IntPtr hdc = e.Graphics.GetHdc();
            Win32.DrawEdge(hdc, ref rect, 5, 15);
            // The device context must be released before the Graphics object is used again for
            // DrawRectangle.
            e.Graphics.ReleaseHdc(hdc);

            //Draw the border around the control
            e.Graphics.DrawRectangle(JalreNex.Pens.Black, 0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);

            //Finish up the rest of whatever OnPaint does
            base.OnPaint(e);
        }
        #endregion

        #region Designer generated code
        private System.ComponentModel.IContainer components = null;

        #region Dispose
        /// <summary>
        /// Frees the designer components only when called with disposing true, then lets the base
        /// dialog dispose itself.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion


        /// <summary>
        /// Creates the controls and wires the handlers for the tree, list, name box and combo. The
        /// tree is docked left and the list fills the rest of the panel, with a splitter between
        /// them. OKButton and CancelButton carry the OK and Cancel dialog results.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.tbFileName = new System.Windows.Forms.TextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbFiles = new System.Windows.Forms.ListBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tvDir = new System.Windows.Forms.TreeView();
            this.ActionButton = new System.Windows.Forms.Button();
            this.lblType = new System.Windows.Forms.Label();
            this.cmbFilters = new System.Windows.Forms.ComboBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(10, 151);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(61, 20);
            this.lblName.Text = "Name*";
            // 
            // tbFileName
            // 
            this.tbFileName.Location = new System.Drawing.Point(60, 149);
            this.tbFileName.Name = "tbFileName";
            this.tbFileName.Size = new System.Drawing.Size(342, 23);
            this.tbFileName.TabIndex = 1;
            this.tbFileName.TextChanged += new System.EventHandler(this.tbFileName_TextChanged);
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(17, 6);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(237, 20);
            this.lblTitle.Text = "Put Title here*";
            // 
            // OKButton
            // 
            this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.OKButton.Location = new System.Drawing.Point(360, 5);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(23, 20);
            this.OKButton.TabIndex = 12;
            this.OKButton.Text = "OK";
            // 
            // CancelButton
            // 
            this.CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.CancelButton.Location = new System.Drawing.Point(386, 5);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(20, 20);
            this.CancelButton.TabIndex = 13;
            this.CancelButton.Text = "X";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lbFiles);
            this.panel1.Controls.Add(this.splitter1);
            this.panel1.Controls.Add(this.tvDir);
            this.panel1.Location = new System.Drawing.Point(17, 29);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(385, 114);
            // 
            // lbFiles
            // 
            this.lbFiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbFiles.Location = new System.Drawing.Point(201, 0);
            this.lbFiles.Name = "lbFiles";
            this.lbFiles.Size = new System.Drawing.Size(184, 114);
            this.lbFiles.TabIndex = 6;
            this.lbFiles.SelectedIndexChanged += new System.EventHandler(this.lbFiles_SelectedIndexChanged);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(198, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 114);
            // 
            // tvDir
            // 
            this.tvDir.Dock = System.Windows.Forms.DockStyle.Left;
            this.tvDir.Location = new System.Drawing.Point(0, 0);
            this.tvDir.Name = "tvDir";
            this.tvDir.Size = new System.Drawing.Size(198, 114);
            this.tvDir.TabIndex = 0;
            this.tvDir.LostFocus += new System.EventHandler(this.tvDir_LostFocus);
            this.tvDir.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvDir_BeforeExpand);
            this.tvDir.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvDir_AfterSelect);
            this.tvDir.GotFocus += new System.EventHandler(this.tvDir_GotFocus);
            // 
            // ActionButton
            // 
            this.ActionButton.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ActionButton.Location = new System.Drawing.Point(272, 5);
            this.ActionButton.Name = "ActionButton";
            this.ActionButton.Size = new System.Drawing.Size(82, 20);
            this.ActionButton.TabIndex = 16;
            this.ActionButton.Text = "New Folder*";
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(10, 176);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(37, 19);
            this.lblType.Text = "Type*";
            // 
            // cmbFilters
            // 
            this.cmbFilters.Location = new System.Drawing.Point(60, 175);
            this.cmbFilters.Name = "cmbFilters";
            this.cmbFilters.Size = new System.Drawing.Size(342, 23);
            this.cmbFilters.TabIndex = 22;
            this.cmbFilters.SelectedIndexChanged += new System.EventHandler(this.cmbFilters_SelectedIndexChanged);
            // 
            // FileDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(416, 210);
            this.ControlBox = false;
            this.Controls.Add(this.cmbFilters);
            this.Controls.Add(this.lblType);
            this.Controls.Add(this.ActionButton);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.tbFileName);
            this.Controls.Add(this.lblName);
            this.Font = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Regular);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FileDialog";
            this.Text = "FileDialog";
            this.Load += new System.EventHandler(this.FileDialog_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /// <summary>
        /// Small prompt for a new folder name under the given device path. Result stays at its
        /// default, DialogResult.None, unless a button sets it, so any other way of closing reads
        /// as not OK to btnFolder_Click.
        /// </summary>
        class NewFolderDialog : MIRORIA_Dialog
        {
            #region Private/Protected Members
            private string m_strPath;
            private string m_strNewFolderPath;
            private string m_strNewFolderName;
            private DialogResult m_Result;
            #endregion

            #region Public Methods and Properties
            public new DialogResult Result { get { return m_Result; } }
            public string NewFolderPath { get { return m_strNewFolderPath; } }
            public string NewFolderName { get { return m_strNewFolderName; } }
            public System.Windows.Forms.Button OkButton = new Button();
            public System.Windows.Forms.Button CancelButton = new Button();
            public System.Windows.Forms.TextBox NameTextbox = new TextBox();

            #endregion

            public NewFolderDialog(string strPath)
            {
                // Set path
                m_strPath = strPath;

                // Set window properties
                this.ControlBox = false;
                this.Text = MT.LU("DLG_OPEN_S5");
                this.FormBorderStyle = FormBorderStyle.Fixed3D;
                this.Size = new Size(200, 100);
                this.Location = new Point(140, 75);

                // Add children controls
                this.Controls.Add(this.OkButton);
                this.OkButton.Click += new EventHandler(this.btnOk_Click);
                this.OkButton.Text = MT.LU("DLG_OPEN_S6");
                this.OkButton.Location = new Point(25, 50);

                this.Controls.Add(this.CancelButton);
                this.CancelButton.Click += new EventHandler(this.btnCancel_Click);
                this.CancelButton.Text = MT.LU("DLG_OPEN_S7");
                this.CancelButton.Location = new Point(100, 50);

                this.Controls.Add(this.NameTextbox);
                this.NameTextbox.Width = 147;
                this.NameTextbox.Location = new Point(25, 15);
                this.NameTextbox.Focus();
            }

            private void btnOk_Click(object sender, EventArgs e)
            {
                // For "\DataFlash\User Files" and "Logs" the candidate is "\DataFlash\User
                // Files\Logs". If it already exists, a message is shown and the dialog stays open.
                string strNewFolderPath = m_strPath + @"\" + this.NameTextbox.Text;

                //Check if it already exists
                if (Directory.Exists(strNewFolderPath) == true)
                {
                    MessageBox.Show(MT.LU("DLG_OPEN_E1_S1"),
                        MT.LU("DLG_OPEN_E1_TITLE"));
                }
                else
                {
                    // Result, path and name are set only on success, so the caller should read the
                    // path and name only after checking Result.
                    m_Result = DialogResult.OK;
                    m_strNewFolderPath = strNewFolderPath;
                    m_strNewFolderName = this.NameTextbox.Text;
                    this.Close();
                }
            }

            private void btnCancel_Click(object sender, EventArgs e)
            {
                m_Result = DialogResult.Cancel;
                this.Close();
            }
        }
    }
}
