/*
 * Runs a borderless file picker with a folder tree on the left, a file list on the right, a file
 * name box and a filter combo. When the form loads, it builds the two root nodes, parses the
 * filter string, opens the initial folder and fills the name box. The tree fills in lazily: each
 * folder node carries a placeholder child until it is expanded. Display paths are rewritten to
 * storage paths by MapMemoryPath before any disk access. Typing in the name box rebuilds FileName
 * from the selected node, and a short timer returns focus to the name box after each tree
 * selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using JalreNex; 

// base class for file dialogs 

namespace EasySense_Software
{
	public partial class FileDialog : MIRORIA_Dialog
	{
		public enum FileType
		{
			DataFile,
			SetupFile
		}

		public FileType TypeOfFile
		{
			set
			{
				// The list is replaced, not added to, so only the last type set is hidden;
				// DataFile hides "User Files\Setup Files" and SetupFile hides "User Files\Data
				// Files", matched against display paths in tvDir_BeforeExpand.
				_ExclusionList = new string[1]; 
				if (value == FileType.DataFile )
					_ExclusionList[_ExclusionList.Length-1] = m_strSetupFilesDir; 
				if (value == FileType.SetupFile )
					_ExclusionList[_ExclusionList.Length-1] = m_strDataFilesDir; 
			}
		}
	
		private System.Windows.Forms.TextBox tbFileName;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		public System.Windows.Forms.TreeView tvDir;
		private System.Windows.Forms.ListBox lbFiles;
		private System.Windows.Forms.ComboBox cmbFilters;
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.tbFileName = new System.Windows.Forms.TextBox();
			this.lblTitle = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lbFiles = new System.Windows.Forms.ListBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.tvDir = new System.Windows.Forms.TreeView();
			this.btnAction = new System.Windows.Forms.Button();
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
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.btnOk.Location = new System.Drawing.Point(360, 5);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(20, 20);
			this.btnOk.TabIndex = 12;
			this.btnOk.Text = "OK*";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.btnCancel.Location = new System.Drawing.Point(386, 5);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(20, 20);
			this.btnCancel.TabIndex = 13;
			this.btnCancel.Text = "X";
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
			// btnAction
			// 
			this.btnAction.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.btnAction.Location = new System.Drawing.Point(272, 5);
			this.btnAction.Name = "btnAction";
			this.btnAction.Size = new System.Drawing.Size(82, 20);
			this.btnAction.TabIndex = 16;
			this.btnAction.Text = "New Folder*";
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
			this.Controls.Add(this.btnAction);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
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


		// allow for title resetting based on new context 
		public string Title
		{
			set 
			{ 
				lblTitle.Text = value; 
			}
		}

		public string FileName
		{
			get
			{
				return m_strFileName; 
			}
			set
			{
				m_strFileName = value; 
			}
		}

		public string Filter
		{
			set
			{
				m_strFilter = value; 
			}
		}

		public int FilterIndex
		{
			get
			{
				return m_nFilterIndex; 
			}
			set
			{
				m_nFilterIndex = value; 
			}
		}

		public string InitialDirectory
		{
			set
			{
				m_strInitalDir = value; 
				// m_strInitialNode keeps only the last path segment, e.g. "\DataFlash\User
				// Files\Data Files" gives "Data Files".
				m_strInitialNode = (string) m_strInitalDir.Clone(); 
				TrimName( ref m_strInitialNode ); 
			}
		}

		public bool AddExtension
		{
			set
			{
				m_bAddExtension = value; 
			}
		}

		private class NewFolderDialog : MIRORIA_Dialog
		{
			/// <summary>
			/// Storage path of the folder the new folder is created in, as mapped by the caller.
			/// </summary>
			private string m_strPath; 
			private string m_strNewFolderPath; 
			private string m_strNewFolderName;
			/// <summary>
			/// Stays at its default, DialogResult.None, unless one of the two buttons sets it, so
			/// closing any other way reads as not OK.
			/// </summary>
			private DialogResult m_Result; 

			public DialogResult Result
			{
				get 
				{
					return m_Result; 
				}
			}

			public string NewFolderPath
			{
				get 
				{
					return m_strNewFolderPath; 
				}
			}
			
			public string NewFolderName
			{
				get
				{
					return m_strNewFolderName; 
				}
			} 

			private System.Windows.Forms.Button btnOk = new Button(); 
			private System.Windows.Forms.Button btnCancel = new Button(); 
			private System.Windows.Forms.TextBox tbName = new TextBox(); 

			public NewFolderDialog( string strPath )
			{
				m_strPath = strPath; 
				ControlBox = false; 
				Text = MT.LU("DLG_OPEN_S5");
				FormBorderStyle = FormBorderStyle.Fixed3D; 
				Size = new Size(200, 100); 
				Location = new Point(140, 75); 
				
				Controls.Add(btnOk);
				btnOk.Click += new EventHandler(btnOk_Click); 
				btnOk.Text =MT.LU("DLG_OPEN_S6");
				btnOk.Location = new Point(25, 50); 

				Controls.Add(btnCancel); 
				btnCancel.Click += new EventHandler(btnCancel_Click);
				btnCancel.Text = MT.LU("DLG_OPEN_S7");
				btnCancel.Location = new Point(100, 50); 

				Controls.Add(tbName); 
				tbName.Width = 147; 
				tbName.Location = new Point( 25, 15); 
				tbName.Focus(); 
			}

			private void btnOk_Click(object sender, EventArgs e)
			{
				// On an existing name the message is shown and the dialog stays open so the name
				// can be changed; only a new name fills the result fields and closes.
				string strNewFolder = m_strPath + "\\" + tbName.Text; 
				if (Directory.Exists( strNewFolder ) )
				{
					MessageBox.Show( MT.LU("DLG_OPEN_E1_S1") , MT.LU("DLG_OPEN_E1_TITLE") ); 
				}
				else
				{
					m_Result = DialogResult.OK;
					m_strNewFolderPath = strNewFolder;
					m_strNewFolderName = tbName.Text; 
					Close();
				}
			}

			private void btnCancel_Click(object sender, EventArgs e)
			{
				m_Result = DialogResult.Cancel; 
				Close(); 
			}
		}

		protected string m_strFileName = ""; 
		protected string m_strFilter = ""; 
		protected string m_strInitalDir = ""; 
		protected string m_strInitialNode = ""; 
		protected int m_nFilterIndex = -1; 

		/// <summary>
		/// Storage root that "Memory Stick" maps to; it is also checked to decide whether that root
		/// node appears.
		/// </summary>
		private string m_strUsbDisk = "\\USB Disk";
		private string m_strTopDir = @"\DataFlash\User Files"; 
		/// <summary>
		/// The two entries below are display paths rooted at the "User Files" node, not storage
		/// paths, because they are compared with node paths.
		/// </summary>
		private string m_strDataFilesDir = @"User Files\Data Files"; 
		private string m_strSetupFilesDir = @"User Files\Setup Files";  

		protected System.Windows.Forms.Button btnAction;
		protected System.Windows.Forms.Button btnOk;
		protected System.Windows.Forms.Label lblName;
		protected System.Windows.Forms.Label lblType;
		protected System.Windows.Forms.Label lblTitle;
		protected string[] m_astrFilters;

		private bool m_bAddExtension;
		
		private TreeNode m_tnLastNode; 

		private System.Windows.Forms.Timer tmrFocus;
		
		
		// allows for dirs to be skipped 
		private string[] _ExclusionList = new string[0];
		/// <summary>
		/// Set while one subfolder is checked against the exclusion list and reset after a skip, so
		/// it is false again before the next subfolder.
		/// </summary>
		private bool _SkipDir = false; 

		private string _InitialFileName = ""; 

		public string InitialFileName
		{
			set
			{
				_InitialFileName = value; 
			}
		}

		// initialize 

		public FileDialog()
		{
			InitializeComponent();
			// have to do it this way because when dialog is initialized there are screen dimensions issues
			this.Size = new Size( Size.Width, Size.Height - 25 );  

			// user focus handling	
			tmrFocus = new Timer(); 
			// 5 ms is only long enough to let the current tree event finish before focus moves
			// back to the name box.
			tmrFocus.Interval = 5;  
			tmrFocus.Tick += new EventHandler( tmrFocus_Tick ); 
		}

		protected override void OnPaint(PaintEventArgs e) 
		{
			// make this form more asthetic 
			const uint BDR_RAISED = 0x0005; 
			// Draws a raised edge inset by one pixel, then a black one-pixel outline on the
			// outermost pixels, since the form has no border of its own.
			const uint BF_RECT = 0x000F; 

			Win32.RECT r = new Win32.RECT(); 
			r.left = 1; 
			r.top = 1; 
			r.right = this.ClientSize.Width - 1; 
			r.bottom = this.ClientSize.Height - 1;				
			
			IntPtr hdc = e.Graphics.GetHdc();
			
			Win32.DrawEdge( hdc, ref r, BDR_RAISED, BF_RECT );
				
			e.Graphics.ReleaseHdc( hdc ); 

			e.Graphics.DrawRectangle( Pens.Black, 0, 0, this.ClientSize.Width-1, this.ClientSize.Height-1 ); 

			base.OnPaint (e);

		}


		// dialog triggered populations of treeview and file list 

		public void PopulateTreeView()
		{
			// The "Dummy" child gives the root an expand button; tvDir_BeforeExpand replaces it
			// with the real subfolders. Nodes are appended without clearing, so this runs once per
			// form.
			tvDir.Nodes.Add( "User Files" );
			tvDir.Nodes[0].Nodes.Add("Dummy"); 
			
			if (CheckUsbDisk())
			{
				tvDir.Nodes.Add( "Memory Stick" );
				tvDir.Nodes[1].Nodes.Add("Dummy"); 
			}
		}

		public void PopulateFilterList()
		{		
			int n; 
			int nPipe = 0; 
			int nIndex = 0; 
			string strFilterName = ""; 
			string strFilterToken = ""; 
			string strBuffer = ""; 
    
			// The number of entries is half the pipe count rounded up, e.g. "Data|*.dat|All|*.*"
			// has 3 pipes, giving (3+1)/2 = 2 slots.
			strBuffer = (string) m_strFilter.Clone(); 
			for (int i=0; i<strBuffer.Length; i++)
			{
				if (strBuffer[i] == '|' )
					nPipe++; 
			}
			
			m_astrFilters = new string[(int)((nPipe+1)/2)]; 
    
			// actual break down 

			while (strBuffer.Length > 0)
			{
				// Each pass cuts one "name|pattern" pair off the front. The second pipe ends the
				// pair, and with no second pipe the rest of the buffer is the last pair.
				n = strBuffer.IndexOf('|'); 
				int n2 = strBuffer.IndexOf('|', n+1); 
				if (n2 > -1)
				{
					strFilterToken = strBuffer.Substring( 0, n2 ); 
					strBuffer = strBuffer.Remove( 0, strFilterToken.Length + 1); 
				}
				else
				{
					strFilterToken = strBuffer.Substring( 0, strBuffer.Length ); 
					strBuffer = ""; 
				}

				// Tracing "Data|*.dat|All|*.*": the first pass gives the name "Data" and the
				// pattern "*.dat", leaving "All|*.*"; the second pass gives "All" and "*.*" and
				// empties the buffer. The pattern starts at the first '*' after the pipe.
				strFilterName = strFilterToken.Substring( 0, strFilterToken.IndexOf('|')); 
				strFilterToken = strFilterToken.Remove( 0, strFilterToken.IndexOf('|')); 
				n = strFilterToken.IndexOf('*');
				
				m_astrFilters[nIndex] = strFilterToken.Substring( n, strFilterToken.Length - n); 
				cmbFilters.Items.Add( strFilterName ); 
				nIndex++;  
			}	
			
			// FilterIndex is 1-based like the desktop dialog, so 1 selects the first entry; a
			// value below 1, such as the default -1, also selects the first entry.
			cmbFilters.SelectedIndex = (m_nFilterIndex > 0) ? m_nFilterIndex-1 : (cmbFilters.Items.Count > 0 ? 0 : -1);
		}

		private bool CheckUsbDisk()
		{
			if (!Directory.Exists( m_strUsbDisk ) )
				return false; 
			else
				return true; 
		}


		// display assts
		private void MapMemoryPath( ref string strPath)
		{
			// Display names become storage paths, e.g. "User Files\Data Files" becomes
			// "\DataFlash\User Files\Data Files" and "Memory Stick\x" becomes "\USB Disk\x".
			if ( strPath.StartsWith("User Files")  )
				strPath = strPath.Replace( "User Files", m_strTopDir ); 
			else if ( strPath.StartsWith("Memory Stick")  )
				strPath = strPath.Replace( "Memory Stick", "\\USB Disk" );
		}

		private void GetSubDirs( string strPath, out string[] astrSubs)
		{
			astrSubs = null; 
			// Directory.GetDirectories returns full paths, so each one is cut to its folder name
			// to serve as node text.
			astrSubs = Directory.GetDirectories( strPath );  
			for (int i=0; i<astrSubs.Length; i++)
				TrimName( ref astrSubs[i] ); 
		}

		private void GetFiles( string strPath, out string[] astrFilesToShow )
		{
			astrFilesToShow = null; 
			GetFilteredList( strPath, out astrFilesToShow); 
		}

		private void TrimName( ref string strPath )
		{
			// E.g. "\DataFlash\User Files" becomes "User Files".
			char[] c = strPath.ToCharArray(); 
			// With no backslash or slash LastIndexOfAny gives -1 and the whole string is kept.
			int pos = strPath.LastIndexOfAny(new char[] { '\\', '/' }); 
			
			strPath = ""; 
			for (int i=(int)pos+1; i<c.Length; i++)
				strPath += c[i]; 
		}

		private void tvDir_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// clear the list 
			lbFiles.Items.Clear(); 

			// look in the node that was clicked on 
			string strPath = e.Node.FullPath;

			// hack to avoid 64 character path limit with CF writes 
			// have to rename tree nodes to display correctly on the platform, 
			// but still need full-duraion paths for writes to work
			MapMemoryPath( ref strPath);

			string[] astrFilesToShow; 

			// The timer is armed on both the empty and the filled path, so focus returns to the
			// name box either way.
			GetFiles( strPath, out astrFilesToShow);
			
			if (astrFilesToShow == null) 
			{
				tmrFocus.Enabled = true; 
				return;
			}

			for (int i=0; i<astrFilesToShow.Length; i++)
			{
				lbFiles.Items.Add( astrFilesToShow[i]); 
			}
			
			tmrFocus.Enabled = true;  
		}

		private void tvDir_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// This drops the placeholder, or any earlier children, so each expand rereads the
			// disk; a folder without subfolders is left with no children and no expand button.
			e.Node.Nodes.Clear(); 
           
			string strPath = e.Node.FullPath;

			// hack to avoid 64 character path limit with CF writes 
			// have to rename tree nodes to display correctly on the platform, 
			// but still need full-duraion paths for writes to work
			MapMemoryPath( ref strPath);

			string[] astrSubs; 
			
			GetSubDirs( strPath, out astrSubs);
			
			if (astrSubs.Length < 1) 
				return;
            
			int m = 0; 

			for (int i=0; i<astrSubs.Length; i++)
			{
				foreach( string as2 in _ExclusionList )
				{
					// Path.Combine joins the node's display path and the name, e.g. "User Files"
					// and "Setup Files" give "User Files\Setup Files", which can equal an
					// exclusion entry.
					if ( Path.Combine( e.Node.FullPath, astrSubs[i] ) == as2 ) 						
					{
						_SkipDir = true; 
						break; 
					}
				}

				if ( ! _SkipDir )
				{	e.Node.Nodes.Add( astrSubs[i]); 
					// m counts only the nodes that were added, so after a skipped folder it still
					// points at the node just added.
					e.Node.Nodes[m].Nodes.Add("Dummy"); 
					m++; 
				}
				else
					_SkipDir = false;  
			}
		}

		private void lbFiles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lbFiles.SelectedIndex != -1 )
				tbFileName.Text = lbFiles.SelectedItem.ToString(); 
		}

		// addt'l file api interface
		
		public void btnFolder_Click(object sender, System.EventArgs e)
		{	

			if (tvDir.SelectedNode == null )
				return; 

			// call nice new folder dialog 
			
			// look in the node that was clicked on 
			string strPath = tvDir.SelectedNode.FullPath;	
			
			MapMemoryPath( ref strPath);

			// ShowDialog blocks until the child closes; only an OK result with a name not already
			// on disk goes on to create the folder.
			NewFolderDialog folderdlg = new NewFolderDialog( strPath ); 
			folderdlg.ShowDialog(); 
			
			if (folderdlg.Result != DialogResult.OK )
				return; 

			// you have a dir name and a path name 
			Directory.CreateDirectory( folderdlg.NewFolderPath );
			// The new node gets a placeholder like the others, so it can be expanded later.
			TreeNode NewNode = new TreeNode( folderdlg.NewFolderName ); 
			NewNode.Nodes.Add("Dummy"); 

			tvDir.SelectedNode.Nodes.Add( NewNode ); 
			
			// reorder
			TreeNodeCollection TempColl = tvDir.SelectedNode.Nodes; 
			// The children are rebuilt rather than moved, so every sibling comes back collapsed
			// with only a placeholder.
			ReOrderNodes( ref TempColl ); 
		}

		public void btnDelete_Click(object sender, System.EventArgs e)
		{
			// With a file selected in the list, that file is deleted; with none selected, the
			// selected folder is deleted.
			if (lbFiles.SelectedIndex != -1 )
			{
				string sMessageBoxString; 

				string strToDelete = (string) lbFiles.Items[lbFiles.SelectedIndex].ToString();  
				
				sMessageBoxString = MT.LU("DLG_DELETE_E1_S1");
				sMessageBoxString += " ";
				sMessageBoxString += strToDelete; 
				
				// The empty statement means a Yes answer carries on, and any other answer returns
				// before deleting.
				if (MessageBox.Show( sMessageBoxString, MT.LU("DLG_DELETE_E1_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
					;
				else
					return; 
				
				// look in the node that was clicked on 
				string strPath = tvDir.SelectedNode.FullPath;	
				
				MapMemoryPath( ref strPath);

				File.Delete( Path.Combine(strPath, strToDelete) );  

				// select to the point then delete the selection sub dir 
				lbFiles.Items.Clear(); 
				// After the delete the list is read again from disk with the current filter.
				tbFileName.Text = "";

				string[] astrFilesToShow; 

				GetFiles( strPath, out astrFilesToShow);
			
				if (astrFilesToShow == null) 
					return;
				
				for (int i=0; i<astrFilesToShow.Length; i++)
				{
					lbFiles.Items.Add( astrFilesToShow[i]); 
				}
			}

			else if (lbFiles.SelectedIndex == -1 )
			{
				if (tvDir.SelectedNode == null )
					return; 

				// check for root dirs to preserve 
				if (tvDir.SelectedNode.Text == "User Files" || 
					tvDir.SelectedNode.Text == "Memory Stick" )
					return; 

				string strToDelete = tvDir.SelectedNode.FullPath; 
				
				TrimName( ref strToDelete); 
				
				string sMessageBoxString; 

				sMessageBoxString = MT.LU("DLG_DELETE_E2_S1");
				sMessageBoxString += " ";
				sMessageBoxString += strToDelete; 
				sMessageBoxString += " ";
				sMessageBoxString += MT.LU("DLG_DELETE_E2_S2"); 

				if (MessageBox.Show( sMessageBoxString, MT.LU("DLG_DELETE_E2_TITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == DialogResult.Yes )
					;
				else
					return;

 				// look in the node that was clicked on 
				string strPath = tvDir.SelectedNode.FullPath;
				
				MapMemoryPath( ref strPath);

				try
				{
					// The folder is deleted with everything inside it; if that throws, the node is
					// kept so the tree still matches the disk.
					Directory.Delete( strPath, true  );  
				}
				catch  // program cannot open folder:bailing 
				{
					return; 
				}

				// remove the node 
				tvDir.SelectedNode.Remove(); 
			}
		}

		private void ReOrderNodes(ref TreeNodeCollection tncReOrder)
		{
			// Each text is stored at its node's index, then the array is sorted with the default
			// string comparison and the collection is rebuilt in that order.
			string[] astr = new string[tncReOrder.Count]; 
			foreach(TreeNode tn in tncReOrder)
			{
				astr[tn.Index] = tn.Text; 
			}

			Array.Sort(astr); 

			tncReOrder.Clear(); 

			int n = 0; 
			foreach(string s in astr)
			{
				tncReOrder.Add( s );
				tncReOrder[n++].Nodes.Add("Dummy"); 
			}
		}

		private void tvDir_LostFocus(object sender, System.EventArgs e)
		{
			// store the last node and highlight
			if (tvDir.SelectedNode != null )
				tvDir.SelectedNode.BackColor = Color.LightGray; 
			// The gray back color keeps the selection visible once focus moves to the name box.
			m_tnLastNode = tvDir.SelectedNode; 
		}

		private void tvDir_GotFocus(object sender, System.EventArgs e)
		{
			// nuke last node selected 
			if (m_tnLastNode != null )
				m_tnLastNode.BackColor = Color.White; 

			// When the tree is focused again, the typed name and the list selection are cleared,
			// so the next choice starts fresh.
			tbFileName.Text = ""; 
			lbFiles.SelectedIndex = -1; 
		}

		private void tbFileName_TextChanged(object sender, System.EventArgs e)
		{
			if (tvDir.SelectedNode != null)
			{
				// assign the final filename on text box changes 
				m_strFileName = tvDir.SelectedNode.FullPath + @"\" + tbFileName.Text; 
				// FileName is the mapped storage path, e.g. node "User Files\Data Files" plus
				// "run1" gives "\DataFlash\User Files\Data Files\run1". With no node selected it
				// keeps its previous value.
				MapMemoryPath( ref m_strFileName); 
			}
		}

		private void cmbFilters_SelectedIndexChanged(object sender, System.EventArgs e)
		{	
			lbFiles.Items.Clear(); 

			if (tvDir.SelectedNode == null )
				return;

			// look in the node that was clicked on 
			string strPath = tvDir.SelectedNode.FullPath;			

			MapMemoryPath( ref strPath);

			// The combo index is 0-based and FilterIndex is 1-based, hence the +1; with no node
			// selected the method returns before this line.
			m_nFilterIndex = (int)(cmbFilters.SelectedIndex+1); 
			
			string[] astrFilesToShow; 
			GetFiles( strPath, out astrFilesToShow);
			
			if (astrFilesToShow == null) 
				return;
			
			for (int i=0; i<astrFilesToShow.Length; i++)
			{
				lbFiles.Items.Add( astrFilesToShow[i]); 
			}
		}

		private void FileDialog_Load(object sender, System.EventArgs e)
		{
			// The order matters: the tree nodes and filters must exist before the initial folder
			// is opened, and setting the name last lets TextChanged build FileName from whatever
			// node that selects.
			PopulateTreeView(); 
			PopulateFilterList(); 
			OpenInitial( m_strInitalDir );
			tbFileName.Text = _InitialFileName; 
			tbFileName.Focus(); 
			// Puts the caret after the initial name so typing appends to it.
			tbFileName.SelectionStart = tbFileName.Text.Length;  
		}

		private void tmrFocus_Tick(object sender, System.EventArgs e)
		{
			tmrFocus.Enabled = false; 
			tbFileName.Focus(); 
		}
	}
}
