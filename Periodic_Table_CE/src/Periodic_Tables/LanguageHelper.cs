/*
 * Reads message.txt, opened relative to the current directory, into a table of id to text, and
 * GetString looks an id up, returning an empty string when it is unknown.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Periodic_Tables
{
	/// <summary>
	/// Loads tab separated message strings and looks them up by id.
	/// </summary>
	public class LanguageHelper
	{
		Hashtable _LangID;
		public LanguageHelper()
		{
			_LangID = new Hashtable();
		}
		public bool LoadLanguage()
		{
			bool bOk = true;
			try
			{
				using (System.IO.StreamReader sr = new System.IO.StreamReader("message.txt"))
				{
					string _line = "";
					while ((_line = sr.ReadLine()) != null)
					{
						// Blank lines and lines starting with ';' are skipped.
						if (_line.Length > 0 && _line.Substring(0, 1) != ";")
						{
							string[] tmp = _line.Split('\t');
							// Only lines with exactly one tab count: "101\tHello" stores "Hello"
							// under "101".
							if (tmp.Length == 2)
								_LangID.Add(tmp[0], tmp[1]);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any read error, or a repeated id that makes Hashtable.Add throw, stops loading
				// here; entries added before it stay and the method returns false.
				MessageBox.Show(ex.Message);
				bOk = false;
			}
			return bOk;
		}
		public string GetString(string id)
		{
			// The Hashtable indexer gives null for a missing key instead of throwing.
			object obj = _LangID[id];
			if (obj == null)
				return "";

			return obj.ToString();
		}
	}
}
