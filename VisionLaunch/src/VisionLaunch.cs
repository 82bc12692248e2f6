/*
 * Runs a full-screen launcher form that lists the applications recorded in a text table on flash
 * storage, starts the chosen one, and installs, updates or removes applications from a USB disk.
 * On load, ReadAppsList passes the table's lines to ParseFile, which builds AppDetails records.
 * SetAppLanguage then picks each record's title for the current language, and the records are
 * sorted and shown with their shell icons. Launching blanks the screen, stops redrawing, starts
 * the process and closes the form when that process exits. Install, update and uninstall change
 * the files in the target directory and the table, then UpdateInstalledApps rebuilds the list from
 * the table.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace VisionLaunch
{
	/// <summary>
	/// Summary description for VisionLaunch.
	/// </summary>
	public class VisionLaunch : MIRORIA_Dialog
	{
		// Win32 stuff

		[DllImport("coredll.dll", EntryPoint="LoadIcon", SetLastError=true)]
		public extern static System.IntPtr LoadIcon(System.IntPtr hInstance, string lpIconName);

		private const uint IMAGE_ICON = 1;
		private const int LR_LOADFROMFILE = 0x00000010;

		[DllImport("coredll.dll", EntryPoint="LoadImage", SetLastError=true)]
		public static extern System.IntPtr LoadImage(
			System.IntPtr hInstance,
			string lpszName,
			uint uType,
			int cxDesired,
			int cyDesired,
			uint fuLoad);

		/// <summary>
		/// CheckFreeDiskSpace uses only the first output, the free bytes available to the caller.
		/// </summary>
		[DllImportAttribute("coredll.dll", EntryPoint="GetDiskFreeSpaceEx", SetLastError=true)]
		public static extern
			bool GetDiskFreeSpaceEx(
			string lpRootPathName,
			out  ulong lpFreeBytesAvailable,
			out  ulong lpTotalNumberOfBytes,
			out  ulong pTotalNumberOfFreeBytes);

		[DllImport("coredll.dll", EntryPoint="GetLastError", SetLastError=true)]
		public static extern int GetLastError();

		/// <summary>
		/// RemoveMenuItem_Click uninstalls only when the typed password equals this constant
		/// exactly, with an ordinal, case-sensitive comparison.
		/// </summary>
		const string PASSWORD = "<REMOVE_PASSWORD>" ;

		/// <summary>
		/// Root whose free space decides whether an install fits; the files themselves go to the
		/// target directory named in install.txt.
		/// </summary>
		private const string _InstallPath = @"\DataFlash";
		private const string _UsbPath = @"\USB Disk";
		/// <summary>
		/// Table of installed applications: read on load and after each change, appended to by
		/// AddToToc and rewritten by RemoveFromToc.
		/// </summary>
		private const string _AppsList = @"\DataFlash\Vision\Apps.txt";
		/// <summary>
		/// Scratch file that RemoveFromToc writes the trimmed table into before moving it over
		/// _AppsList.
		/// </summary>
		private const string _AppsListCopy = @"\DataFlash\AppsCopy.txt";
		private const string APP_TITLE_ID = "Title=";
		private const string APP_PATH_ID = "Path=";
		private const string APP_EXEC_ID = "Exec=";
		/// <summary>
		/// These characters delimit the values; the parsers use the last occurrence of each
		/// character in a line.
		/// </summary>
		private const char START = '=';
		private const char SEPARATOR = ',';
		private const char TERMINATOR = ';';

		/// <summary>
		/// GetIntKey reads values under this key; the launcher hides WIFI_APP_NAME unless
		/// WifiEnabled holds 1.
		/// </summary>
		private const string REGISTRY_LOCATION = @"HKEY_LOCAL_MACHINE\Software\MIRORIA\Wifi Software\Current Version";
		private const string WIFI_ENABLED = "WifiEnabled";
		private const string WIFI_APP_NAME = "VisionWifi.exe";

		/// <summary>
		/// Managed layout of the shell's file-information structure, with inline character buffers
		/// of fixed size so SHGetFileInfo can fill it in place.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SHFILEINFO {
			public System.IntPtr    hIcon;
			public System.IntPtr    iIcon;
			public uint    dwAttributes;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
			public string    szDisplayName;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
			public string    szTypeName;
		};

		//  member of the flags parameter value
		private const uint SHGFI_ICON = 0x000000100;     // get icon
		/// <summary>
		/// SHGFI_LARGEICON is zero, so asking for SHGFI_ICON alone yields the large icon.
		/// </summary>
		private const uint SHGFI_LARGEICON = 0x000000000;    // get large icon
		private const uint SHGFI_SMALLICON = 0x000000001;    // get small icon
		private const uint SHGFI_SELECTICON = 0x000040000;   // get selected icon

		[DllImport("coredll.dll", EntryPoint="SHGetFileInfo")]
		private static extern System.IntPtr SHGetFileInfo(
			string pszPath
			, uint dwFileAttributes 
			, ref SHFILEINFO psfi 
			, uint cbSizeFileInfo
			, uint uFlags);


		/// <summary>
		/// GetDC with a null window returns a device context for the whole screen, which
		/// DisplayBlankScreen paints on directly.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="GetDC", SetLastError=true)]
		private static extern System.IntPtr GetDC(System.IntPtr hWnd);

		[DllImport("coredll.dll", EntryPoint="GetDeviceCaps", SetLastError=true)]
		private static extern System.Int32 GetDeviceCaps(System.IntPtr hdc, System.Int32 nIndex);

		[DllImport("coredll.dll", EntryPoint="CreateSolidBrush", SetLastError=true)]
		private static extern System.IntPtr CreateSolidBrush(System.Int64 crColor);

		[DllImport("coredll.dll", EntryPoint="CreateRectRgn", SetLastError=true)]
		private static extern System.IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		[DllImport("coredll.dll", EntryPoint="FillRgn", SetLastError=true)]
		private static extern System.Boolean FillRgn(System.IntPtr hdc, System.IntPtr hrgn, System.IntPtr hbr);

		[DllImport("coredll.dll", EntryPoint="ReleaseDC", SetLastError=true)]
		private static extern System.Int32 ReleaseDC(
			System.IntPtr hWnd,
			System.IntPtr hDC
			);

		/// <summary>
		/// WM_SETREDRAW with wParam false stops a window from repainting; sending it with true
		/// allows painting again.
		/// </summary>
		private const int WM_SETREDRAW = 11;

		[DllImport("coredll", EntryPoint="SendMessage")]
		public static extern int SendMessage(
			IntPtr hWnd,	// handle to destination window
			int wMsg,	// message
			bool wParam,	// first message parameter
			int lParam	// second message parameter
			);
		// End Win32 stuff


		private System.Windows.Forms.ListView AppListView;
		private System.Windows.Forms.MainMenu _MainMenu ;
		public System.Windows.Forms.Label InfoLabel;
		private System.Windows.Forms.ImageList _AppIcons;
		private System.Windows.Forms.MenuItem _ExitMenuItem;
		private System.Windows.Forms.MenuItem _CloseMenuItem;
		private System.Windows.Forms.MenuItem _SettingsMenuItem;
		private System.Windows.Forms.MenuItem _InstallMenuItem;
		private System.Windows.Forms.MenuItem _RemoveMenuItem;

		/// <summary>
		/// Process started by the last launch; Process_Exited and Dispose kill it if it is still
		/// running.
		/// </summary>
		private System.Diagnostics.Process _AppToSpawn;

		/// <summary>
		/// Starts as an empty array rather than null because ResizeAppArray reads its Length before
		/// growing it.
		/// </summary>
		private AppDetails[] _Applications = new AppDetails[0] ;
		/// <summary>
		/// Subdirectories of the USB root, indexed by the Indexes array in FindAppsToInstall.
		/// </summary>
		private string[] _RootDirs;
		private string[] _SourceDirs;
		/// <summary>
		/// Candidates found on the USB disk; InstallMenuItem_Click sorts them by title so that
		/// list-box positions map straight onto this array.
		/// </summary>
		private AppDetails[] _AppsToInstall;
		/// <summary>
		/// Cleared when a launch begins and set again when the process exits or fails to start, so
		/// further activations are ignored in the meantime.
		/// </summary>
		private bool _LaunchEventEnabled = true;

		/// <summary>
		/// Running byte total that GetFileSize adds to; CheckTargetDiskSpace resets it to zero
		/// before each GetTotalSize walk.
		/// </summary>
		private double _TotalSize=0;

		// MT Constants
		private static int m_nCurrent ;
		/// <summary>
		/// Positions in m_alOptions of the option marked Default and of the option matching the
		/// current language, both set by InitLanguages.
		/// </summary>
		private static int m_nDefault ;
		private static uint m_nLocale ;
		/// <summary>
		/// InitLanguages sets this to true when it had to choose a default and more than one option
		/// exists.
		/// </summary>
		private static bool m_bRememberNotSet;
		/// <summary>
		/// Language name used to choose titles; InitLanguages overwrites it, and SetAppLanguage
		/// falls back when it is null.
		/// </summary>
		private string _CurrentLanguage ="";

		/// <summary>
		/// One language option: its objects directory, its language name and its locale id.
		/// </summary>
		public struct Dirs
		{
			// Globals required across MT Library
			public string m_strSubDir ;
			public string m_strLanguage ;
			public uint m_nLocale ;

			public Dirs( string strSubDir, string strLanguage, uint nLocale )
			{
				m_strSubDir = strSubDir ;
				m_strLanguage = strLanguage ;
				m_nLocale = nLocale ;
			}
		}

		/// <summary>
		/// Language options in the order InitLanguages found them; m_nCurrent and m_nDefault index
		/// into this list.
		/// </summary>
		ArrayList m_alOptions = new ArrayList();

		private bool	_WifiEnabled = false ;
		/// <summary>
		/// While this is true, OnPaint blanks the screen instead of drawing the form, which keeps
		/// the display black during a launch.
		/// </summary>
		private bool _BlankOverride = false;

		// End MT Constants

		private class AppDetails
		{
			/// <summary>
			/// Prefix that the four-argument AddDetails puts on relative targets, and that
			/// CheckIfInstalled adds before it compares paths.
			/// </summary>
			public const string ROOT = @"\";

			private string _Title;
			private string[] _Languages;
			private string[] _Titles;
			private string _TargetDir;
			private string _SourceDir;
			private string _Executable;
			private System.Drawing.Icon _Icon;

			public string Title
			{
				get{return _Title;}
				set{_Title = value;}
			}

			/// <summary>
			/// Languages and Titles are parallel arrays: Titles[i] is the title in Languages[i].
			/// </summary>
			public string[] Languages
			{
				get{return _Languages;}
			}

			public string[] Titles
			{
				get{return _Titles;}
			}

			public string TargetDirectory
			{
				get{return _TargetDir;}
			}

			public string Executable
			{
				get{return _Executable;}
			}

			public System.Drawing.Icon Icon
			{
				get{return _Icon;}
			}

			public string SourceDirectory
			{
				get{return _SourceDir;}
				set{_SourceDir = value;}
			}

			public void AddDetails(string Title, string Target, string Executable)
			{
				_Title = Title;
				_TargetDir = Target;
				_Executable = Executable;
			}

			public void AddDetails(string Title, string Target, string Executable, System.Drawing.Icon AppIcon)
			{
				_Title = Title;
				_TargetDir = Target;
				_Executable = Executable;
				_Icon = AppIcon;
			}

			/// <summary>
			/// Only this overload roots the target: Apps\Mail becomes \Apps\Mail, while \Apps\Mail
			/// stays unchanged. Records parsed from install.txt use this overload.
			/// </summary>
			public void AddDetails(string[] Languages, string[] Titles, string Target, string Executable)
			{
				_Languages = Languages;
				_Titles = Titles;

				if (!Path.IsPathRooted(Target))
					Target = Target.Insert(0, ROOT);

				_TargetDir = Target;
				_Executable = Executable;
			}

			/// <summary>
			/// Stores the target exactly as written, without rooting; ParseFile uses this overload
			/// for records from the installed-apps table.
			/// </summary>
			public void AddDetails(string[] Languages, string[] Titles, string Target, string Executable, System.Drawing.Icon AppIcon)
			{
				_Languages = Languages;
				_Titles = Titles;
				_TargetDir = Target;
				_Executable = Executable;
				_Icon = AppIcon;
			}

			/// <summary>
			/// Picks the title at the position of CurrentSetting in Languages. With Languages
			/// {English, French}, French gives index 1. German ends the loop at 2, which is past
			/// Titles, so Titles[0] is used. Both arrays must be set first.
			/// </summary>
			public void SetLanguage(string CurrentSetting)
			{
				int index = 0;

				foreach(string Language in _Languages)
				{
					if (Language == CurrentSetting)
					{
						break;
					}
					index++;
				}

				if (index < _Titles.Length)
					_Title = _Titles[index];
				else
					_Title = _Titles[0];
			}
		}

		/// <summary>
		/// Delegate for CloseLauncher, created once so that Process_Exited can pass it to Invoke.
		/// </summary>
		private delegate void LauncherCloseDelegate();
		LauncherCloseDelegate _LaunchCloseDelegate;
		private System.ComponentModel.IContainer components = null;

		public VisionLaunch()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Makes the form fill the primary screen; SizeControls fits the list to the same
			// bounds on load.
			this.Size = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
			_LaunchCloseDelegate = new LauncherCloseDelegate(CloseLauncher);
		}

		/// <summary>
		/// Fills the screen width and leaves room below the list for the docked label plus a
		/// 10-pixel margin. With a 272-pixel screen, a 20-pixel label and the list at y 28, the
		/// list is 214 pixels high.
		/// </summary>
		private void SizeControls()
		{
			AppListView.Width = Screen.PrimaryScreen.Bounds.Width;
			int h = Screen.PrimaryScreen.Bounds.Height - InfoLabel.Height - AppListView.Location.Y-10;
			AppListView.Height = h;
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// A launched process that is still running is killed when the form is disposed.
				if ( ( _AppToSpawn != null ) && ( _AppToSpawn.HasExited == false ) )
				{
					_AppToSpawn.Kill();
				}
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
			this.AppListView = new System.Windows.Forms.ListView();
			this._MainMenu = new System.Windows.Forms.MainMenu();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// AppListView
			//
			this.AppListView.HeaderStyle = ColumnHeaderStyle.None;
			this.AppListView.Location = new System.Drawing.Point(0, 28);
			this.AppListView.Name = "AppListView";
			this.AppListView.Size = new System.Drawing.Size(480, 206);
			this.AppListView.TabIndex = 7;
			//
			// InfoLabel
			//
			this.InfoLabel.Dock = DockStyle.Bottom;
			this.InfoLabel.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
			this.InfoLabel.Location = new System.Drawing.Point(0, 252);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(480, 20);
			this.InfoLabel.Text = "Visit our website";
			//
			// VisionLaunch
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(480, 272);
			this.ControlBox = false;
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.AppListView);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.Menu = _MainMenu;
			this.MinimizeBox = false;
			this.Name = "VisionLaunch";
			this.Text = "Applications";
			this.Load += new System.EventHandler(this.VisionLaunch_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void VisionLaunch_Load(object sender, System.EventArgs e)
		{
			// The order matters: the WiFi flag is read before the list filters on it, and
			// SetAppLanguage must fill each Title before the sort compares titles.
			SizeControls();

			_WifiEnabled = IsWifiEnabled();

			ReadAppsList(_AppsList);

			SetAppLanguage();

			// Sorts by display title. A launch later finds the record by that title, so with
			// duplicate titles the first one in this order wins.
			System.Array.Sort(_Applications, 
				delegate(AppDetails app1, AppDetails app2) { return app1.Title.CompareTo(app2.Title); } );

			_AppIcons = new ImageList();
			_AppIcons.ImageSize = new Size(32,32);

			// i counts only the items added, so item i gets image i: both lists grow together, and
			// a skipped WiFi entry adds to neither.
			int i=0;
			foreach(AppDetails App in _Applications)
			{
				// The empty branch skips the WiFi application when the registry flag is not 1.
				if ((App.Executable == WIFI_APP_NAME) && (!_WifiEnabled))
				{
				}
				else
				{
					ListViewItem item = new ListViewItem(App.Title);
					this.AppListView.Items.Add(item);
					this._AppIcons.Images.Add(App.Icon);
					this.AppListView.Items[i].ImageIndex = i++;
				}
			}
			this.AppListView.LargeImageList = _AppIcons;
			this.AppListView.Activation = ItemActivation.Standard;
			// Activating an item starts a launch.
			this.AppListView.ItemActivate +=new EventHandler(LaunchButton_Click);
			CreateMenu();
			InfoLabel.Text =MT.LU("DLG_WEB_S1");
		}

		/// <summary>
		/// Builds the menus: an exit popup holding Close and a settings popup holding Remove and
		/// Install. SuspendAppReDrawing clears these items, so the launch failure path calls this
		/// again to rebuild them.
		/// </summary>
		private void CreateMenu()
		{
			_CloseMenuItem = new MenuItem();
			_CloseMenuItem.Text = MT.LU("MNU_E_CLOSE");
			_CloseMenuItem.Click += new EventHandler(CloseMenuItem_Click);

			_ExitMenuItem = new MenuItem();
			_ExitMenuItem.Text = MT.LU("MNU_E_POP");
			_ExitMenuItem.MenuItems.Add(_CloseMenuItem);

			_InstallMenuItem = new MenuItem();
			_InstallMenuItem.Text = MT.LU("MNU_S_INSTALL");
			_InstallMenuItem.Click += new EventHandler(InstallMenuItem_Click);

			_RemoveMenuItem = new MenuItem();
			_RemoveMenuItem.Text = MT.LU("MNU_S_REMOVE");
			_RemoveMenuItem.Click += new EventHandler(RemoveMenuItem_Click);

			_SettingsMenuItem = new MenuItem();
			_SettingsMenuItem.Text = MT.LU("MNU_S_POP");
			_SettingsMenuItem.MenuItems.Add(_RemoveMenuItem);
			_SettingsMenuItem.MenuItems.Add(_InstallMenuItem);
			_SettingsMenuItem.Popup += new EventHandler(SettingsMenuItem_Popup);

			_MainMenu.MenuItems.Add(_ExitMenuItem);
			_MainMenu.MenuItems.Add(_SettingsMenuItem);
		}

		/// <summary>
		/// Resolves the selected item's title to its record, joins the target directory and
		/// executable into one path, and starts that file with exit events enabled.
		/// </summary>
		private void LaunchButton_Click(object sender, System.EventArgs e)
		{
			// Ignores activations while a launch is in progress.
			if (_LaunchEventEnabled == false)
				return;

			_LaunchEventEnabled = false;
			
			ListView.SelectedIndexCollection indexes = this.AppListView.SelectedIndices;
			if (indexes.Count == 0)
				return;

			int index = indexes[0];
			string AppTitle = this.AppListView.Items[index].Text;
			AppDetails Details;
			if (!GetAppDetails(AppTitle, out Details))
				return;

			string AppToLaunch = Path.Combine(Details.TargetDirectory, Details.Executable);
			_AppToSpawn = new System.Diagnostics.Process();
			_AppToSpawn.EnableRaisingEvents = true;
			_AppToSpawn.Exited += new EventHandler(Process_Exited);
			// The screen is blanked before and after redrawing is suspended, and OnPaint keeps it
			// black, so the form does not show while the new process starts.
			_BlankOverride = true;
			DisplayBlankScreen();
			SuspendAppReDrawing();
			DisplayBlankScreen();
			_AppToSpawn.StartInfo.FileName = AppToLaunch;
			
			// If the process fails to start, the form is repainted, its menu is rebuilt and
			// launching is allowed again before the error message shows.
			try
			{
				_AppToSpawn.Start();
			}
			catch (System.ComponentModel.Win32Exception)
			{
				// The program is missing or cannot run: the launcher shows itself again.
				_AppToSpawn = null;
				_BlankOverride = false;
				foreach(Control ctrl in this.Controls)
					this.ResumeDrawing(ctrl);
				this.ResumeDrawing(this);
				CreateMenu();
				_LaunchEventEnabled = true;
				MessageBox.Show(MT.LU("DLG_ERR_S2"), MT.LU("DLG_ERR_S1"));
			}
		}

		/// <summary>
		/// Runs when the launched process ends; the launcher then closes itself rather than showing
		/// the list again.
		/// </summary>
		private void Process_Exited(object sender, System.EventArgs e)
		{
			DisplayBlankScreen();
			if(!_AppToSpawn.HasExited)
			{
				_AppToSpawn.Kill();
			}
			_LaunchEventEnabled = true;
			// Invoke runs CloseLauncher on the form's own thread, since the Exited event may
			// arrive on a different thread.
			Invoke(_LaunchCloseDelegate);
		}

		/// <summary>
		/// Requires the USB directory and lists each installable application by title. After the
		/// user picks one, it updates that application in place when the same directory and
		/// executable are already installed, or otherwise installs it as new.
		/// </summary>
		private void InstallMenuItem_Click(object sender, System.EventArgs e)
		{
			if (!Directory.Exists(_UsbPath))
			{
				MessageBox.Show(MT.LU("DLG_USB_S1"));
				return;
			}

			// Enumerate the installation files
			FindAppsToInstall();

			int ii = 0;
			if (_AppsToInstall.Length == 0)
			{
				MessageBox.Show(MT.LU("DLG_APP_S1"));
				return;
			}

			// Show a list of ones to pick from
			InstallApp dlg = new InstallApp();

			// Present a list of app titles to install
			System.Array.Sort(_AppsToInstall, 
				delegate(AppDetails app1, AppDetails app2) { return app1.Title.CompareTo(app2.Title); } );
			foreach(AppDetails App in _AppsToInstall)
			{
				dlg.AppsListBox.Items.Add(_AppsToInstall[ii++].Title);
			}

			// Select the first one by default
			dlg.AppsListBox.SelectedItem = dlg.AppsListBox.Items[0];
			// SelectedIndex matches the position in _AppsToInstall because the box was filled in
			// order from the sorted array.
			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			// Get the detail for the target app
			AppDetails Details = _AppsToInstall[dlg.AppsListBox.SelectedIndex];

			// An application that is already installed keeps its table entry, so only its files
			// are replaced; a new one is copied and then appended to the table.
			if(CheckIfInstalled(Details))
			{
				UpdateApplication(Details);
			}

			else this.InstallApp(Details);
		}

		/// <summary>
		/// Requires the password dialog to return OK with the correct password, then uninstalls the
		/// selected application, found by its title.
		/// </summary>
		private void RemoveMenuItem_Click(object sender, System.EventArgs e)
		{
			// Require password
			RemoveApp dlg = new RemoveApp();
			dlg.ShowDialog();
			if (dlg.DialogResult != DialogResult.OK)
				return;
			
			if (dlg.Password != PASSWORD)
			{
				MessageBox.Show(MT.LU("DLG_PASS_S1"));
				return;
			}

			ListView.SelectedIndexCollection indexes = this.AppListView.SelectedIndices;
			if (indexes.Count == 0)
				return;

			int index = indexes[0];
			string AppName = this.AppListView.Items[index].Text;
			AppDetails Details;
			if (!GetAppDetails(AppName, out Details))
				return;

			UninstallApp(Details);

		}

		private void CloseMenuItem_Click(object sender, System.EventArgs e)
		{	
			Program._ExitCode = 0;
			Close();
		}

		/// <summary>
		/// Called through Invoke from Process_Exited; sets the same exit code as the Close menu
		/// item.
		/// </summary>
		private void CloseLauncher()
		{
			Program._ExitCode = 0;
			Close();
		}

		/// <summary>
		/// Remove is enabled only while a list item is selected, because removal acts on the
		/// selection.
		/// </summary>
		private void SettingsMenuItem_Popup(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection indexes = this.AppListView.SelectedIndices;
			if (indexes.Count == 0)
				_RemoveMenuItem.Enabled = false;
			else
				_RemoveMenuItem.Enabled = true;
		}

		/// <summary>
		/// Replaces a with a new array of newSize and copies the first min(old, new) elements.
		/// Growing {a,b} to 3 gives {a,b,null}, and size 0 gives a fresh empty array. Arrays handed
		/// out earlier are left unchanged.
		/// </summary>
		private static void ResizeStringArray(ref string[] a, int newSize)
		{
			Array newArray = Array.CreateInstance(
				a.GetType().GetElementType(), newSize);
			int min = Math.Min(a.Length, newSize);

			if (min > 0)
			{
				Array.Copy(a, newArray, min);
			}

			a = (string[]) newArray;
		}

		/// <summary>
		/// Same resize for int arrays; new slots are zero.
		/// </summary>
		private static void ResizeIntArray(ref int[] a, int newSize)
		{
			Array newArray = Array.CreateInstance(
				a.GetType().GetElementType(), newSize);
			int min = Math.Min(a.Length, newSize);

			if (min > 0)
			{
				Array.Copy(a, newArray, min);
			}

			a = (int[]) newArray;
		}

		/// <summary>
		/// Same resize for AppDetails arrays; new slots stay null until they are filled.
		/// </summary>
		private void ResizeAppArray(ref AppDetails[] a, int newSize)
		{
			Array newArray = Array.CreateInstance(
				a.GetType().GetElementType(), newSize);
			int min = Math.Min(a.Length, newSize);

			if (min > 0)
			{
				Array.Copy(a, newArray, min);
			}

			a = (AppDetails[]) newArray;
		}

		/// <summary>
		/// Loads the table's non-empty lines and appends each complete record to _Applications
		/// through ParseFile. Returns false if the file is missing, cannot be opened or fails to
		/// parse; records added before a failing line stay in _Applications.
		/// </summary>
		private bool ReadAppsList(string AppListFile)
		{
			string text = "";

			if (!File.Exists(AppListFile))
				return false;

			string[] FileList = new string[0];

			FileStream f;

			try
			{
				f = new FileStream(AppListFile, FileMode.Open);
			}
			catch
			{
				return false;
			}

			using( StreamReader l = new StreamReader(f))
			{
				// Peek returns -1 at the end of the stream, which ends the loop; empty lines are
				// skipped, so blank record separators never reach the parser.
				while (l.Peek() >= 0)
				{
					text = l.ReadLine();
					if((text == null)||(text == ""))
					{
						continue;
					}

					ResizeStringArray(ref FileList, FileList.Length + 1);
					FileList[FileList.Length-1] = text;
				}
			}

			if (!ParseFile(FileList))
				return false;

			return true;
		}

		/// <summary>
		/// Loads the language options, settles the current language, then sets each application's
		/// Title to its title in that language.
		/// </summary>
		private void SetAppLanguage()
		{
			 // Read all directories at the application root directory level
            //  that is prefixed with "objects".
			InitLanguages("\\DataFlash\\Vision");

			try
			{
				// When no current language is set, the default option's language is used; if that
				// lookup throws, English is used.
				if(_CurrentLanguage == null)
					_CurrentLanguage = ((Dirs)m_alOptions[m_nDefault]).m_strLanguage;
			}
			catch
			{
				_CurrentLanguage = "English";
			}

			for (int i = 0; i < _Applications.Length; i++)
			{
				int index = 0;

				// index ends at Languages.Length when the language is absent, so titles[index]
				// throws and the catch falls back to the first title. That title exists for every
				// parsed record, since ParseFile needs a non-empty title before it closes a
				// record.
				foreach(string Language in _Applications[i].Languages)
				{
					if (Language == _CurrentLanguage)
					{
						break;
					}
					index++;
				}

				string[] titles = _Applications[i].Titles;

				try
				{
					_Applications[i].Title = titles[index];
				}
				catch
				{
					_Applications[i].Title = titles[0];
				}
			}
		}

		/// <summary>
		/// Scans the objects* subdirectories of strAppLocation and reads each Language.txt for a
		/// Language name and an optional Default flag. Each named language is recorded as a Dirs
		/// option.
		/// </summary>
		private void InitLanguages(string strAppLocation)
		{
			string[] rgstr = Directory.GetDirectories(strAppLocation, "objects*");
			// The current language is read before the scan so that each file's language can be
			// matched against it.
			_CurrentLanguage = Language.CurrentLanugage;
			foreach (string str in rgstr)
			{
				string strLang = Path.Combine(str, "Language.txt");
				try
				{
					// Initialize the data specific to the MT library
					string strMTLanguage = null;
					bool bDefault = false;
					uint ndLocale = 1033 /* english locale id*/;
				
					// Parse the comma delimited Language.txt file
					CommaFileReader file = new CommaFileReader( CommaFileReader.FileType.Equals, strLang );
					while (file.Peek() >= 0)
					{
						string strParameter;
						string[] rgstrValue;
						string comment;
						file.ReadStringParameters( out strParameter, out rgstrValue, out comment );
						if (strParameter == null)
						{
							// blank or comment line - ignore
						}
						else if (string.Compare(strParameter,"Language",true)==0 )
						{
							strMTLanguage = rgstrValue[0] ;
							// m_alOptions.Count is the position this directory will take when it
							// is added below.
							if ( _CurrentLanguage == strMTLanguage )
								m_nCurrent = m_alOptions.Count ;
						}
						else if (string.Compare(strParameter,"Default",true)==0)
						{
							// Boolean.Parse accepts only True or False, in any letter case.
							bDefault = Boolean.Parse( rgstrValue[0] );
							if ( bDefault )
								m_nDefault = m_alOptions.Count ;
						}
					}

					// A file without a Language line adds no option, and a missing Language.txt is
					// passed over by the FileNotFoundException handler.
					if (!string.IsNullOrEmpty(strMTLanguage))
					{
						var dirs = new Dirs(str, strMTLanguage, ndLocale);
						// The order that we add these elements to the list is important, as we use
						//  the chosen element as an index into one big language table.
						m_alOptions.Add(dirs);
					}
				}
				catch (FileNotFoundException)
				{
				}
			}

			// Provide a default language selection.
			if ( m_alOptions.Count == 0 )
			{
				// Falls back to a single placeholder option, so m_alOptions is not empty after
				// this point.
				var dirs = new Dirs(Path.Combine(strAppLocation, "objects"), "Config Error", 1033);
				m_alOptions.Add(dirs);
				m_nDefault = 0;
			}
			// Select default
			if ( m_nCurrent < 0 )
			{
				// A Default index that lies past the end of the list falls back to the first
				// option.
				if ( m_nDefault < m_alOptions.Count )
					m_nCurrent = m_nDefault ;
				else
					m_nCurrent = 0 ;

				if( m_alOptions.Count < 2 )
					m_bRememberNotSet = false ;
				else
				{
					m_bRememberNotSet = true ;
				}
			
			}
		}

		// This method solely exists to enumerate the available applications
		private bool ReadAppsList(string AppListFile, out string[] FileList )
		{
			// FileList is set before any check, so it is an empty array rather than null on every
			// false return.
			FileList = new string[0];

			string text = "";

			if (!File.Exists(AppListFile))
				return false;

			FileStream f;

			try
			{
				f = new FileStream(AppListFile, FileMode.Open);
			}
			catch
			{
				return false;
			}

			using( StreamReader l = new StreamReader(f))
			{
				while (l.Peek() >= 0)
				{
					text = l.ReadLine();
					if((text == null)||(text == ""))
					{
						continue;
					}

					ResizeStringArray(ref FileList, FileList.Length + 1);
					FileList[FileList.Length-1] = text;
				}
			}

			return true;
		}

		/// <summary>
		/// Walks the lines, collecting a language and title from each Title line and keeping the
		/// latest Path and Exec values. Once a title, path and executable are all present, it
		/// stores a record with the collected lists and the executable's large icon, then starts
		/// the next record. A malformed line returns false, and records already added are kept.
		/// </summary>
		private bool ParseFile(string[] FileList)
		{
			string AppTitle = "";
			string AppPath = "";
			string AppName = "";
			System.Drawing.Icon AppIcon;

			string Title = "";
			string[] Languages = new string[0];
			string[] Titles = new string[0];

			for(int i = 0; i < FileList.Length; i++)
			{
				// Each key is found by substring search, so its position within the line does not
				// matter.
				if(!(FileList[i].IndexOf(APP_TITLE_ID) == -1))
				{
					if (!ParseTitle(FileList[i], out Title, out AppTitle))
						return false;
					ResizeStringArray(ref Languages, Languages.Length+1);
					Languages[Languages.Length-1] = Title;
					ResizeStringArray(ref Titles, Titles.Length+1);
					Titles[Titles.Length-1] = AppTitle;
				}

				if(!(FileList[i].IndexOf(APP_PATH_ID) == -1))
				{
					AppPath = ParseLine(FileList[i]);
					if (AppPath == "")
						return false;
				}

				if(!(FileList[i].IndexOf(APP_EXEC_ID) == -1))
				{
					AppName = ParseLine(FileList[i]);
					if (AppName == "")
						return false;
				}

				// A record closes on the first line where a title, path and executable are all
				// set, so Title lines after that point belong to the next record.
				if (AppTitle.Length > 0 &&
					AppPath.Length > 0 &&
					AppName.Length > 0)
				{
					string AppFilePath = Path.Combine(AppPath, AppName);
					AppIcon = GetSystemIconLarge(AppFilePath);
					AppDetails Temp = new AppDetails();
					Temp.AddDetails(Languages, Titles, AppPath, AppName, AppIcon);
					ResizeAppArray(ref _Applications, _Applications.Length + 1);
					_Applications[_Applications.Length-1] = Temp;

					// Resizing to zero swaps in new empty arrays, leaving the arrays just stored
					// in Temp untouched.
					ResizeStringArray(ref Languages, 0);
					ResizeStringArray(ref Titles, 0);
					AppTitle = "";
					AppPath = "";
					AppName = "";
				}
			}
			return true;
		}

		/// <summary>
		/// Parses an install.txt the same way, but each completed record overwrites AppToInstall,
		/// so the last complete record in the file is the one returned; no icon is loaded.
		/// </summary>
		private bool ParseFile(string[] FileList, out AppDetails AppToInstall)
		{
			AppToInstall = new AppDetails();

			string AppTitle = "";
			string AppPath = "";
			string AppName = "";

			string Title = "";
			string[] Languages = new string[0];
			string[] Titles = new string[0];


			for(int i = 0; i < FileList.Length; i++)
			{
				if(!(FileList[i].IndexOf(APP_TITLE_ID) == -1))
				{
					if (!ParseTitle(FileList[i], out Title, out AppTitle))
						return false;
					ResizeStringArray(ref Languages, Languages.Length+1);
					Languages[Languages.Length-1] = Title;
					ResizeStringArray(ref Titles, Titles.Length+1);
					Titles[Titles.Length-1] = AppTitle;
				}

				if(!(FileList[i].IndexOf(APP_PATH_ID) == -1))
				{
					AppPath = ParseLine(FileList[i]);
					if (AppPath == "")
						return false;
				}

				if(!(FileList[i].IndexOf(APP_EXEC_ID) == -1))
				{
					AppName = ParseLine(FileList[i]);
					if (AppName == "")
						return false;
				}

				if (AppTitle.Length > 0 &&
					AppPath.Length > 0 &&
					AppName.Length > 0)
				{
					AppToInstall.AddDetails(Languages, Titles, AppPath, AppName);

					ResizeStringArray(ref Languages, 0);
					ResizeStringArray(ref Titles, 0);
					AppTitle = "";
					AppPath = "";
					AppName = "";
				}
			}
			return true;
		}

		/// <summary>
		/// Splits a Title line into language and title. For Title=English,Vision Mail; the last '='
		/// is at 5 and the last ',' at 13, giving English; the text from 14 up to the ';' at 25
		/// gives Vision Mail. A comma inside the title moves the split to that comma.
		/// </summary>
		private bool ParseTitle(string Param, out string Language, out string Title)
		{
			int startIndex = 0;
			int endIndex = 0;
			Language = "";
			Title = "";

			for(int i = 0; i < Param.Length; i++)
			{
				if(Param[i] == START)
					startIndex = i + 1;
				if(Param[i] == SEPARATOR)
					endIndex = i;
			}

			// Fails when no comma follows the last equals sign, as in Title=English; which has no
			// comma.
			if (endIndex <= startIndex || endIndex == 0 || endIndex == Param.Length)
				return false;

			for(int i = startIndex; i < endIndex; i++)
				Language = Language + Param[i];

			for(int i = 0; i < Param.Length; i++)
			{
				if(Param[i] == SEPARATOR)
					startIndex = i + 1;
				if(Param[i] == TERMINATOR)
					endIndex = i;
			}

			if (endIndex <= startIndex || endIndex == 0)
				return false;

			for(int i = startIndex; i < endIndex; i++)
				Title = Title + Param[i];

			return true;
		}

		/// <summary>
		/// Returns the text between the last '=' and the last ';', or an empty string when no ';'
		/// follows the '='. For example, Path=\Apps\Mail; gives \Apps\Mail.
		/// </summary>
		private string ParseLine(string Param)
		{
			int startIndex = 0;
			int endIndex = 0;
			string Value = "";

			for(int i = 0; i < Param.Length; i++)
			{
				if(Param[i] == START)
					startIndex = i + 1;
				if(Param[i] == TERMINATOR)
					endIndex = i;
			}

			if (endIndex <= startIndex || endIndex == 0)
				return Value;

			for(int i = startIndex; i < endIndex; i++)
				Value = Value + Param[i];

			return Value;
		}

		/// <summary>
		/// Finds the first record whose current Title equals AppTitle; on a miss it returns false
		/// with a new empty AppDetails rather than null.
		/// </summary>
		private bool GetAppDetails(string AppTitle, out AppDetails Details)
		{
			Details = new AppDetails();
			foreach(AppDetails app in _Applications)
			{
				if (app.Title == AppTitle)
				{
					Details = app;
					return true;
				}
			}

			return false;
		}

		// This method gets a list of installable apps from the external media
		private void FindAppsToInstall()
		{
			// Rebuilds _AppsToInstall from the USB root. The first pass keeps the positions of
			// subdirectories that hold install.txt. The second pass reads and parses each of those
			// files, skips any that cannot be read or parsed, and stores each parsed record with
			// its title in the current language.
			int[] Indexes = new int[0];
			int i=0;
			// Look on the root, typically USB Disk
			string RootDir = _UsbPath;
			_SourceDirs = new string[0];
			_AppsToInstall = new AppDetails[0];

			// Enumerate directories found at the root
			_RootDirs = Directory.GetDirectories(RootDir);
			foreach(string Dir in _RootDirs)
			{
				if (File.Exists(Path.Combine(Dir, "install.txt")))
				{
					ResizeIntArray(ref Indexes, Indexes.Length + 1);
					Indexes[Indexes.Length-1] = i;
				}
				i++;
			}

			string InstallFile = "";

			for(i=0; i<Indexes.Length; i++)
			{
				InstallFile = Path.Combine(_RootDirs[Indexes[i]], "install.txt");
				string[] FileList;
				// Read text info file from the source directory
				if (!ReadAppsList(InstallFile, out FileList))
				{
				}
				// Parse the data and store it in a struct for later use
				else
				{
					AppDetails Details;

					if (!ParseFile(FileList, out Details))
						continue;

					Details.SetLanguage(_CurrentLanguage);
					// SourceDirectory holds the path of install.txt itself; the installers take
					// its directory name to find the files to copy.
					Details.SourceDirectory = InstallFile;
					ResizeAppArray(ref _AppsToInstall, _AppsToInstall.Length + 1);
					_AppsToInstall[_AppsToInstall.Length-1] = Details;
				}
			}
		}

		/// <summary>
		/// Looks up AppName among the USB candidates and reports, with a message, whether an
		/// installed record has the same target directory and executable.
		/// </summary>
		private bool CheckIfInstalledOld(string AppName)
		{
			AppDetails ResultDetails = new AppDetails();
			int i=0;
			foreach(AppDetails Details in _AppsToInstall)
			{
				if (Details.Title == AppName)
				{
					ResultDetails = Details;
					break;
				}
				i++;
			}

			if (ResultDetails.Title == null)
				return false;

			foreach(AppDetails Details in _Applications)
			{
				if (Details.TargetDirectory == ResultDetails.TargetDirectory &&
					Details.Executable == ResultDetails.Executable)
				{
					MessageBox.Show(MT.LU("DLG_INST_S1"));
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Installed records keep their table paths as written, while candidates were rooted by
		/// AddDetails, so each installed directory gets the same leading backslash before the
		/// comparison. The directory and the executable must both match.
		/// </summary>
		private bool CheckIfInstalled(AppDetails AppToInstall)
		{
			foreach(AppDetails Details in _Applications)
			{
				string testDir=Details.TargetDirectory;
				if(!Path.IsPathRooted(testDir))
					testDir = testDir.Insert(0, AppDetails.ROOT);

				if (testDir == AppToInstall.TargetDirectory &&
					Details.Executable == AppToInstall.Executable)
					return true;
			}

			return false;
		}

		/// <summary>
		/// The steps run in order and stop at the first failure: space check, target directory,
		/// copy, then table entry. The list is rebuilt only after the table has changed.
		/// </summary>
		private bool InstallApp(AppDetails AppToInstall)
		{
			// Check source files
			string SourceDir = AppToInstall.SourceDirectory;
			// SourceDirectory holds the install.txt path, so its directory is the folder to copy:
			// \USB Disk\Mail\install.txt gives \USB Disk\Mail.
			string SourcePath = Path.GetDirectoryName(SourceDir);

			// Check disk space
			if (!CheckTargetDiskSpace(_InstallPath, SourcePath))
				return false;

			// Make target directory
			Directory.CreateDirectory(AppToInstall.TargetDirectory);

			// Copy source to target
			if (!RecursiveCopy(SourcePath, AppToInstall.TargetDirectory))
				return false;

			// Update toc file
			if (!AddToToc(AppToInstall))
				return false;
			UpdateInstalledApps();
			return true;
		}

		/// <summary>
		/// Replaces an installed application's files. After the space check it deletes every file
		/// and subdirectory in the target, recreates the directory and copies the source in. The
		/// table entry is left as it is.
		/// </summary>
		private bool UpdateApplication( AppDetails AppToUpdate)
		{
			// Check source files
			string SourceDir = AppToUpdate.SourceDirectory;
			string SourcePath = Path.GetDirectoryName(SourceDir);

			// Check disk space
			if (!CheckTargetDiskSpace(_InstallPath, SourcePath))
				return false;

			// The old files are removed before copying because File.Copy in RecursiveCopy does not
			// overwrite existing files.
			DirectoryInfo dirItem = new DirectoryInfo(AppToUpdate.TargetDirectory);
			
			// Remove previous app files
			foreach (FileInfo file in dirItem.GetFiles())
				file.Delete();
			foreach (DirectoryInfo subDir in dirItem.GetDirectories()) 
				subDir.Delete(true);

			// Make target directory
			Directory.CreateDirectory(AppToUpdate.TargetDirectory);

			// Copy source to target
            if (!RecursiveCopy(SourcePath, AppToUpdate.TargetDirectory))
                return false;
            UpdateInstalledApps();
			return true;
		}

		/// <summary>
		/// Title-based form of InstallApp: finds the candidate named AppName, then runs the same
		/// space check, copy and table update.
		/// </summary>
		private bool InstallAppOld(string AppName)
		{
			AppDetails ResultDetails = new AppDetails();
			int i=0;
			string SourceDir = "";
			string SourcePath = "";
			foreach(AppDetails Details in _AppsToInstall)
			{
				if (Details.Title == AppName)
				{
					ResultDetails = Details;
					SourceDir = ResultDetails.SourceDirectory;
					SourcePath = Path.GetDirectoryName(SourceDir);
					break;
				}
				i++;
			}

			if (ResultDetails.Title == null)
				return false;

			// Check disk space
			if (!CheckTargetDiskSpace(_InstallPath, SourcePath))
				return false;

			// Make target directory
			Directory.CreateDirectory(ResultDetails.TargetDirectory);

			// Copy source to target
			if (!RecursiveCopy(SourcePath, ResultDetails.TargetDirectory))
				return false;

			// Update toc file
			if (!AddToToc(ResultDetails))
				return false;
			UpdateInstalledApps();
			return true;
		}

		/// <summary>
		/// Removes the table entry before deleting the directory; if the table cannot be opened,
		/// the files stay and false is returned.
		/// </summary>
		private bool UninstallApp(AppDetails AppToUninstall)
		{
			// Check for program
			if (!Directory.Exists(AppToUninstall.TargetDirectory))
				return false;

			// Update toc file
			if (!RemoveFromToc(AppToUninstall))
				return false;

			// Remove directory
			if (Directory.Exists(AppToUninstall.TargetDirectory))
				Directory.Delete(AppToUninstall.TargetDirectory, true);

			UpdateInstalledApps();
			return true;
		}

		/// <summary>
		/// Copies the files, then recreates each subdirectory and recurses into it. Relative names
		/// come from cutting off the source prefix and its separator: with source \USB Disk\Mail,
		/// the file \USB Disk\Mail\a.dat becomes a.dat under the target.
		/// </summary>
		private bool RecursiveCopy(string strSourceDir, string strDestDir)
		{
			// Copy over all files 
			foreach (string file in Directory.GetFiles(strSourceDir))
			{
				string fileName = file.Substring(strSourceDir.Length + 1);
				string destFile = Path.Combine(strDestDir, fileName);
				try
				{
					// File.Copy without the overwrite flag throws if the target file exists; any
					// copy error shows a message and returns false.
					File.Copy(file, destFile);
				}
				catch
				{
					MessageBox.Show(MT.LU("DLG_INST_S2"));
					return false;
				}
			}
				
			// Recurse all sub-directories
			foreach (string dir in Directory.GetDirectories(strSourceDir))
			{
				string sSrcDir = dir.Substring(strSourceDir.Length + 1);
				string destDir = Path.Combine(strDestDir, sSrcDir);
				Directory.CreateDirectory(destDir);
				RecursiveCopy(dir, destDir);
			}

			return true;
		}

		// Returns false of there is not enough space
		private bool CheckTargetDiskSpace(string DrivePath, string SourceDir)
		{
			// The source total must be strictly below the free bytes: 500 bytes of files with 500
			// bytes free fails the check.
			ulong FreeSpace = CheckFreeDiskSpace(DrivePath);
			// _TotalSize accumulates across calls, so it must be zeroed before the walk.
			_TotalSize = 0;
			double FileSpace = GetTotalSize(SourceDir);

			if (FileSpace >= FreeSpace)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Returns lpFreeBytesAvailable, the bytes available to the caller on DrivePath, from
		/// either branch.
		/// </summary>
		private ulong CheckFreeDiskSpace(string DrivePath)
		{
			ulong lpFreeBytesAvailable=0; 
			ulong lpTotalNumberOfBytes=0;
			ulong lpTotalNumberOfFreeBytes=0;

			if (!GetDiskFreeSpaceEx(
				DrivePath,
				out lpFreeBytesAvailable,
				out lpTotalNumberOfBytes,
				out lpTotalNumberOfFreeBytes) )
				{
					return lpFreeBytesAvailable;
				}

			return lpFreeBytesAvailable;
		}



		/// <summary>
		/// Adds one file's length in bytes to _TotalSize.
		/// </summary>
		private void GetFileSize(string path)
		{
			FileInfo i=new FileInfo(path);
			_TotalSize += i.Length;
		}

		/// <summary>
		/// Walks the directory and its subdirectories, adding each file's size to _TotalSize. It
		/// returns the field rather than a per-call sum, so the results of the recursive calls can
		/// be ignored, and the caller must zero the field first. Files of 100 and 50 bytes plus a
		/// subfolder holding 25 bytes give 175.
		/// </summary>
		public double GetTotalSize(string directory)
		{
			string[] files = Directory.GetFiles(directory);
			foreach(string file in files)
			{
				GetFileSize(file);
			}

			string[] subDirectories = Directory.GetDirectories(directory);
			foreach(string sub in subDirectories)
			{
				GetTotalSize(sub);
			}

			return _TotalSize;
		}

		/// <summary>
		/// Appends one record to the table, creating the file if it is absent: a blank line, one
		/// Title line per language, then Path and Exec. For the English title Mail in \Apps\Mail
		/// with mail.exe, the lines are Title=English,Mail; then Path=\Apps\Mail; then
		/// Exec=mail.exe;
		/// </summary>
		private bool AddToToc(AppDetails AppToInstall)
		{
			FileStream f;
			string text = "";

			try
			{
				f = new FileStream(_AppsList, FileMode.OpenOrCreate);
			}
			catch
			{
				return false;
			}

			using( StreamWriter l = new StreamWriter(f))
			{
				// Moving to the end before anything is written makes the writer append instead of
				// overwriting.
				f.Position = f.Length;

				text = "";
				l.WriteLine(text);

				// Languages and Titles are paired by index, so both arrays must have the same
				// length.
				for(int i = 0; i < AppToInstall.Languages.Length; i++)
				{
					text = APP_TITLE_ID +
						AppToInstall.Languages[i] + 
						SEPARATOR +
						AppToInstall.Titles[i] +
						TERMINATOR;
					l.WriteLine(text);
				}

				text = APP_PATH_ID + AppToInstall.TargetDirectory + TERMINATOR;
				l.WriteLine(text);

				text = APP_EXEC_ID + AppToInstall.Executable + TERMINATOR;
				l.WriteLine(text);
				l.Close();
			}

			return true;
		}

		/// <summary>
		/// Reads every table line and blanks the first line containing each of the record's Title
		/// lines and its Path and Exec lines. The remaining non-empty lines go to the copy file,
		/// then the table is deleted and the copy is moved into its place.
		/// </summary>
		private bool RemoveFromToc(AppDetails AppToRemove)
		{
			FileStream f;

			try
			{
				f = new FileStream(_AppsList, FileMode.Open);
			}
			catch
			{
				return false;
			}

			string text = "";
			string find = "";
			string[] FileList = new string[0];
			int j = 0;

			using( StreamReader l = new StreamReader(f))
			{
				while (l.Peek() >= 0)
				{
					text = l.ReadLine();
					ResizeStringArray(ref FileList, FileList.Length + 1);
					FileList[FileList.Length-1] = text;
				}
				l.Close();
			}
			
			for(int i=0; i < AppToRemove.Languages.Length; i++)
			{
				// The search text is exactly the line AddToToc writes, found by substring; each
				// search clears only its first hit, wherever that line is in the file.
				find = APP_TITLE_ID + 
					AppToRemove.Languages[i] +
					SEPARATOR +
					AppToRemove.Titles[i] +
					TERMINATOR;

				j = 0;
				while(j < FileList.Length)
				{
					if (FileList[j] == null)
					{
					}
					else if (!(FileList[j].IndexOf(find) == -1))
					{
						// Array.Clear sets the line to null, which later searches skip and the
						// writer leaves out.
						Array.Clear(FileList, j, 1);
						break;
					}
					j++;
				}
			}

			find = APP_PATH_ID + AppToRemove.TargetDirectory + TERMINATOR;

			j = 0;
			while(j < FileList.Length)
			{
				if (FileList[j] == null)
				{
				}
				else if (!(FileList[j].IndexOf(find) == -1))
				{
					Array.Clear(FileList, j, 1);
					break;
				}
				j++;
			}

			find = APP_EXEC_ID + AppToRemove.Executable + TERMINATOR;

			j = 0;
			while(j < FileList.Length)
			{
				if (FileList[j] == null)
				{
				}
				else if (!(FileList[j].IndexOf(find) == -1))
				{
					Array.Clear(FileList, j, 1);
					break;
				}
				j++;
			}

			// Create new file
			try
			{
				f = new FileStream(_AppsListCopy, FileMode.Create);
			}
			catch
			{
				return false;
			}

			using( StreamWriter l = new StreamWriter(f))
			{
				
				// Write out each line from array unless its blank
				j = 0;
				while(j < FileList.Length)
				{
					// Blank separator lines are dropped as well; ReadAppsList skips blank lines,
					// so parsing does not depend on them.
					if (!((FileList[j] == null) || (FileList[j] == "")))
						l.WriteLine(FileList[j]);
					j++;
				}

				l.Close();
			}

			// Delete old file and move new one in its place
			if (File.Exists(_AppsList))
				File.Delete(_AppsList);

			// After the delete, only the copy holds the table until this move renames it.
			if (File.Exists(_AppsListCopy))
				File.Move(_AppsListCopy, _AppsList);

			return true;
		}

		/// <summary>
		/// Rebuilds the list from the table after a change. It clears the list view and empties
		/// _Applications, because ParseFile only appends, then rereads, re-titles and re-sorts the
		/// records and pairs each shown item with its icon as on load.
		/// </summary>
		private void UpdateInstalledApps()
		{
	
			this.AppListView.Clear();

			ResizeAppArray(ref _Applications, 0);
			ReadAppsList(_AppsList);

			SetAppLanguage();

			System.Array.Sort(_Applications, 
				delegate(AppDetails app1, AppDetails app2) { return app1.Title.CompareTo(app2.Title); } );

			_AppIcons = new ImageList();
			_AppIcons.ImageSize = new Size(32,32);

			int i=0;
			foreach(AppDetails App in _Applications)
			{
				if ((App.Executable == WIFI_APP_NAME) && (!_WifiEnabled))
					continue;
				ListViewItem item = new ListViewItem(App.Title);
				this.AppListView.Items.Add(item);
				this._AppIcons.Images.Add(App.Icon);
				this.AppListView.Items[i].ImageIndex = i++;
			}
			this.AppListView.LargeImageList = _AppIcons;
			this.AppListView.Activation = ItemActivation.Standard;
			this.AppListView.ItemActivate +=new EventHandler(LaunchButton_Click);
			
		}

		/// <summary>
		/// Fills the whole screen black by drawing straight onto the screen device context, outside
		/// the form's own painting. GetDeviceCaps indexes 8 and 10 give the width and height in
		/// pixels, and CreateSolidBrush(0) is black.
		/// </summary>
		private void DisplayBlankScreen()
		{
			IntPtr hdc = GetDC(System.IntPtr.Zero);
			if (hdc == System.IntPtr.Zero)
				return;
			
			int scrWidth = GetDeviceCaps(hdc, 8);
			int scrHeight = GetDeviceCaps(hdc, 10);
    
			IntPtr blackBrush = CreateSolidBrush(0);
			IntPtr rgn = CreateRectRgn(0,0 , scrWidth, scrHeight);
			
			FillRgn(hdc, rgn, blackBrush);
			ReleaseDC(System.IntPtr.Zero, hdc);
		}

		/// <summary>
		/// While a launch is under way, repaint requests blank the screen instead of drawing the
		/// form.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (_BlankOverride)
			{
				DisplayBlankScreen();
			}
			else
				base.OnPaint(e);
		}

		/// <summary>
		/// Stops redrawing on the form and on each child control and clears the main menu, blanking
		/// the screen between steps so that none of the form shows through.
		/// </summary>
		private void SuspendAppReDrawing()
		{
			DisplayBlankScreen();
			this.SuspendDrawing(this);
			DisplayBlankScreen();
			_MainMenu.MenuItems.Clear();
			DisplayBlankScreen();
			foreach(Control ctrl in this.Controls)
				this.SuspendDrawing(ctrl);
			DisplayBlankScreen();
		}

		private void SuspendDrawing(Control parent)
		{
			SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
		}

		/// <summary>
		/// Re-enables redrawing and refreshes the control so it paints at once.
		/// </summary>
		private void ResumeDrawing(Control parent)
		{
			SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
			parent.Refresh();
		}

		/// <summary>
		/// Only a stored value of exactly 1 enables WiFi; a missing or unreadable value comes back
		/// as -1.
		/// </summary>
		private bool IsWifiEnabled()
		{
			int WifiEnabled = GetIntKey(WIFI_ENABLED);

			if (WifiEnabled != 1)
				return false;

			return true;
		}

		private static int GetIntKey(string Key)
		{
			try
			{
				// A missing value makes GetValue return null, and unboxing null to int throws; a
				// value that is not an integer throws on the cast. In either case the catch
				// returns -1.
				return (int)Registry.GetValue(REGISTRY_LOCATION, Key, null);
			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// Asks the shell for the file's small icon and wraps the returned handle in an Icon.
		/// </summary>
		private System.Drawing.Icon GetSystemIconSmall(string file)
		{
			SHFILEINFO shfi = new SHFILEINFO();
			IntPtr Result = SHGetFileInfo(file, 0x00000000,
				ref shfi, (uint)Marshal.SizeOf(shfi), SHGFI_ICON | SHGFI_SMALLICON);
			return System.Drawing.Icon.FromHandle(shfi.hIcon);
		}

		/// <summary>
		/// Same as GetSystemIconSmall but with SHGFI_ICON alone, which gives the large icon;
		/// ParseFile uses it for the 32-pixel list images.
		/// </summary>
		private System.Drawing.Icon GetSystemIconLarge(string file)
		{
			SHFILEINFO shfi = new SHFILEINFO();
			IntPtr Result = SHGetFileInfo(file, 0x00000000,
				ref shfi, (uint)Marshal.SizeOf(shfi), SHGFI_ICON);
			return System.Drawing.Icon.FromHandle(shfi.hIcon);
		}
	}
}
