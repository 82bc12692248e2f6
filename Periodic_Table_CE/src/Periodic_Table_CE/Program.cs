using System;
using System.Windows.Forms;

namespace Periodic_Table_CE
{
	/// <summary>
	/// Summary description for Program.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main()
		{
			// Blocks until the main form closes.
			Application.Run(new MainForm());
		}
	}
}
