/*
 * Finds the language folders under an application directory, picks one and remembers the choice in
 * a registry value. Init scans every subfolder whose name starts with "objects" and reads its
 * Language.txt. Each file that names a language adds a folder and language entry, and the last
 * recorded language, or else the flagged default, becomes current. GetObjectLocation then builds
 * paths inside the current folder, so Init must run first. ReadRegKey and WriteRegKey read and
 * write string values under a single registry key and swallow any error.
 */
using System;
using System.Text;

namespace VisionLaunch
{
    public static class Language
    {
        private static string m_strRegLoc = "HKEY_LOCAL_MACHINE\\Software\\MIRORIA\\EasySense Software\\Current Version" ;
        /// <summary>
        /// Index into m_alOptions of the selected folder; it stays -1 until Init picks one.
        /// </summary>
        private static int m_nCurrent = -1;
        /// <summary>
        /// Index of the folder whose file says Default=true; if several do, the last one read wins.
        /// </summary>
        private static int m_nDefault = 0;
        private static System.Collections.ArrayList m_alOptions = new System.Collections.ArrayList();

        private struct Dirs
        {
            public Dirs(string strSubDir, string strLanguage)
            {
                m_strSubDir = strSubDir;
                m_strLanguage = strLanguage;
            }

            public string m_strSubDir;
            public string m_strLanguage;
        }

        /// <summary>
        /// Changes the key used by later ReadRegKey and WriteRegKey calls, including the read in
        /// Init, so it must be set before Init to take effect there.
        /// </summary>
        public static string RegistryLocation
        {
            set { m_strRegLoc = value; }
        }

        public static bool MultiLanguage
        {
            get
            {
                if (m_alOptions.Count > 1)
                    return true;

                return false;

            }
        }

        /// <summary>
        /// Reads the registry on each access, so it returns the stored value rather than the folder
        /// chosen through m_nCurrent.
        /// </summary>
        public static string CurrentLanugage
        {
            get
            {
                return ReadRegKey("Language");
            }
        }

        public static void Init(string strApp)
        {
            // A missing strApp makes GetDirectories throw out of Init.
            string[] astrObjectDirs = System.IO.Directory.GetDirectories(strApp, "objects*");
            string strRecordedLanguage = ReadRegKey("Language");

            foreach(string strObjLoc in astrObjectDirs)
            {
                string strLanguageFile = System.IO.Path.Combine(strObjLoc, "Language.txt") ;
                try
                {
                    string strLang = null ;
                    bool bDefault = false;

                    // Resolves to the nested Language.CommaFileReader, not to the namespace-level
                    // class of the same name.
                    using (CommaFileReader cfr = new CommaFileReader(CommaFileReader.FileType.Equals, strLanguageFile))
                    {
                        while (cfr.Peek() >= 0)
                        {
                            string strID;
                            string[] strP;
                            string strFullParameter;
                            cfr.ReadStringParameters(out strID, out strP, out strFullParameter);

                            if (strID == null)
                                continue; // ignore invalid line

                            if (string.Compare(strID, "Language", true) == 0)
                            {
                                // Count is the index this folder will get when it is appended
                                // below; for example, the third folder with a language gets index
                                // 2. The Default branch uses the same rule.
                                strLang = strP[0];
                                if (strRecordedLanguage == strLang) // set this as current if last recorded one.
                                    m_nCurrent = m_alOptions.Count; 
                            }
                            else if (string.Compare(strID, "Default", true) == 0)
                            {
                                // Accepts only "true" or "false", in any case; any other text
                                // makes bool.Parse throw FormatException, which the catch below
                                // does not handle.
                                bDefault = bool.Parse(strP[0]);
                                if (bDefault)
                                    m_nDefault = m_alOptions.Count; 
                            }
                        }
                    }
                    // A folder is listed only if its file has a non-empty Language value.
                    if (!string.IsNullOrEmpty(strLang))
                    {
                        Language.Dirs ld = new Dirs(strObjLoc, strLang);
                        m_alOptions.Add(ld);
                    }
                }
                catch (System.IO.FileNotFoundException)
                {
                }
            }

            // hard default if no suitable data is there.
            if (m_alOptions.Count == 0)
            {
                // Points at the plain "objects" folder with a placeholder language name, so
                // GetObjectLocation still has an entry at index 0.
                Language.Dirs ld = new Dirs(System.IO.Path.Combine(strApp, "objects"), "Config Error");
                m_alOptions.Add(ld);
                m_nDefault = 0;
            }
            // select default if none selected
            if (m_nCurrent < 0)
            {
                // Falls back to index 0 when the default index lies past the end of the list.
                if (m_nDefault < m_alOptions.Count)
                    m_nCurrent = m_nDefault;
                else
                    m_nCurrent = 0;
            }
        }


        /// <summary>
        /// Splits lines and escapes strings the same way as the namespace-level CommaFileReader;
        /// Init uses this copy.
        /// </summary>
        internal class CommaFileReader : System.IO.StreamReader
        {
            public CommaFileReader(FileType nFt, string strFileName)
                :base(strFileName)
            {
                m_nFt = nFt;
                m_strP = new string[4] ;
            }

            private FileType m_nFt;
            private string[] m_strP;

            public void ReadStringParameters(out string strID, out string[]strP, out string strFullParameter)
            {
                strID = null;
                strP = m_strP;
                strFullParameter = null;
                int nPos ;
                for(int i=0;i<strP.Length;i++) strP[i] = null ;
    
                string strLine = ReadLine();
                if (m_nFt == FileType.Equals)
                {
                    nPos = strLine.IndexOf('=');
                    if(nPos<0)return;
                    strID = strLine.Substring(0,nPos);
                    strFullParameter = strLine.Substring(nPos+1);
                    strLine = strLine.Substring(nPos+1);
                }
                int n = 0;
                for(;;)
                {
                    if(n == m_strP.Length)
                    {
                        string[] astrP = new string[m_strP.Length+4];
                        for (int j = 0; j < m_strP.Length; j++) astrP[j] = m_strP[j];
                        m_strP = astrP;
                        for (int j = n; j < m_strP.Length; j++) m_strP[j] = null;
                        strP = m_strP;
                    }
                    nPos = strLine.IndexOf(',');
                    if(nPos>=0)
                    {
                        strP[n]=strLine.Substring(0,nPos);
                        strLine = strLine.Substring(nPos+1);
                    }
                    else
                    {
                        strP[n] = strLine ;
                        return ;
                    }
                    n++ ;
                }
            }

            public static string StringConvertToEscape(string str)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for(int i=0;i<str.Length;i++)
                {
                    if(str[i]=='\n')
                        sb.Append("\\n") ;
                    else if(str[i] == '\r')
                        sb.Append("\\r");
                    else if(str[i] == ',')
                        sb.Append("\\c");
                    else
                        sb.Append(str[i]);
                }
                return sb.ToString();
            }

            public static string StringConvertFromEscape(string str)
            {
                int nBack ;
                while((nBack=str.IndexOf("\\r"))>=0)
                {
                    str = str.Substring(0,nBack) + "\r" + str.Substring(nBack+2,str.Length-nBack-2);
                }
                while((nBack=str.IndexOf("\\n"))>=0)
                {
                    str = str.Substring(0,nBack) + "\n" + str.Substring(nBack+2,str.Length-nBack-2);
                }
                while((nBack=str.IndexOf("\\c"))>=0)
                {
                    str = str.Substring(0,nBack) + "," + str.Substring(nBack+2,str.Length-nBack-2);
                }		
                return str;			
            }
            public enum FileType
            {
                Equals = 0,
                CommasOnly = 1
            }

        }

        /// <summary>
        /// Returns null when the key or value is absent, when the value is not a string (the cast
        /// throws), or on any other error.
        /// </summary>
        public static string ReadRegKey(string strKey)
        {
            try
            {
                return (string)Microsoft.Win32.Registry.GetValue(m_strRegLoc, strKey, null);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any error is swallowed, so a failed write goes unreported.
        /// </summary>
        public static void WriteRegKey(string strKey, string strValue)
        {
            try
            {
                Microsoft.Win32.Registry.SetValue(m_strRegLoc, strKey, strValue, Microsoft.Win32.RegistryValueKind.String);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Needs Init to have run, because m_nCurrent is -1 before that and would make the lookup
        /// throw.
        /// </summary>
        public static string GetObjectLocation(string strFileName)
        {
            string strObjDir = ((Dirs)m_alOptions[m_nCurrent]).m_strSubDir;

            return System.IO.Path.Combine(strObjDir, strFileName);
        }
    }
}
