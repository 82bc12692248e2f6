using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace MIRORIA.IO
{
	/// <summary>
	/// INI handler to store data from programs without using the Windows registry.
	/// 
	/// Example:
	/// 
	/// using MIRORIA.IO;
	/// IniFile iniHelp = new IniFile(iniPath +"\\TestSetting.ini");
	///              
	/// iniHelp.IniWriteValue("Tests", " test1","test 1 setting");
	/// iniHelp.IniWriteValue("Tests", " test2","test 2 setting");
	/// iniHelp.IniWriteValue("General", " test3","test 3 setting");
	///              
	/// MessageBox.Show(iniHelp.IniReadValue("Tests"," test1"));
	/// MessageBox.Show(iniHelp.IniReadValue("Tests" , "test2") );
	/// </summary>
	/// 
	public class IniFile  
	{
		/// <summary>
		/// Path to the INI file.
		/// </summary>
		public string path; 

		#region API declarations
		/// <summary>
		/// Without a CharSet these imports marshal strings as ANSI.
		/// </summary>
		[DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string section,string key,string val,string filePath); 
		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string section,string key,string def,StringBuilder retVal,int size,string filePath);
		#endregion

		/// <summary>
		/// INIFile Constructor.
		/// </summary>
		/// <param name="INIPath"></param>
		public IniFile(string INIPath)
		{
			path = INIPath;
		}
		/// <summary>
		/// Write Data to the INI File
		/// </summary>
		/// <param name="Section"></param>
		/// Section name
		/// <param name="Key"></param>
		/// Key Name
		/// <param name="Value"></param>
		/// Value Name
		public void IniWriteValue(string Section,string Key, string Value)
		{
			// The return value is ignored. A null value deletes the key and a null key deletes the
			// section. A path without a folder is looked up in the Windows directory.
			WritePrivateProfileString(Section,Key,Value,this.path);
		}
		/// <summary>
		/// Read Data Value From the Ini File
		/// </summary>
		/// <param name="Section"></param>
		/// <param name="Key"></param>
		/// <returns></returns>
		public string IniReadValue(string Section,string Key)
		{
			// Values longer than 254 characters are cut off. A missing section or key yields an
			// empty string, and the returned length is ignored.
			StringBuilder temp = new StringBuilder(255);
			
			int i = GetPrivateProfileString(Section,Key,"",temp,255,this.path);
			return temp.ToString();
		}        
	}
}
