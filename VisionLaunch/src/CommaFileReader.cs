/*
 * Reads text files line by line, splitting each line into an identifier and comma-separated
 * parameters, and converts strings to and from an escaped form that fits in a single
 * comma-separated field. In Equals mode each line is split at its first '=' into an identifier and
 * parameter text; CommasOnly mode splits the whole line. ReadStringParameters refills one shared
 * array on every call, so each read overwrites the parameters returned by the previous one.
 */
using System;
using System.Text;

namespace VisionLaunch
{
    public class CommaFileReader : System.IO.StreamReader
    {
        private FileType m_nFt;
        private string[] m_strP;

        public CommaFileReader(FileType nFt, string strFileName)
            : base(strFileName)
        {
            m_nFt = nFt;
            m_strP = new string[4];
        }

        /// <summary>
        /// "Language=English,true" gives strID "Language", strFullParameter "English,true", strP[0]
        /// "English" and strP[1] "true", with later slots null. In Equals mode, a line without '='
        /// returns with strID null.
        /// </summary>
        public void ReadStringParameters(out string strID, out string[] strP, out string strFullParameter)
        {
            strID = null;
            strP = m_strP;
            strFullParameter = null;
            int nPos;
            for (int i = 0; i < strP.Length; i++) strP[i] = null;

            string strLine = ReadLine();
            if (m_nFt == FileType.Equals)
            {
                nPos = strLine.IndexOf('=');
                if (nPos < 0) return;
                strID = strLine.Substring(0, nPos);
                strFullParameter = strLine.Substring(nPos + 1);
                strLine = strLine.Substring(nPos + 1);
            }
            int nParam = 0;
            for (;;)
            {
                // Grows the array before slot nParam is written, so a fifth parameter fits;
                // existing entries are copied and strP is repointed to the new array.
                if (nParam == m_strP.Length)
                {
                    string[] astrGrown = new string[m_strP.Length + 4];
                    for (int j = 0; j < m_strP.Length; j++) astrGrown[j] = m_strP[j];
                    m_strP = astrGrown;
                    for (int j = nParam; j < m_strP.Length; j++) m_strP[j] = null;
                    strP = m_strP;
                }
                nPos = strLine.IndexOf(',');
                if (nPos >= 0)
                {
                    strP[nParam] = strLine.Substring(0, nPos);
                    strLine = strLine.Substring(nPos + 1);
                }
                else
                {
                    strP[nParam] = strLine;
                    return;
                }
                nParam++;
            }
        }

        /// <summary>
        /// Escaping newline, carriage return and comma keeps an escaped value on one line and in
        /// one field.
        /// </summary>
        public static string StringConvertToEscape(string str)
        {
            StringBuilder sbEscaped = new StringBuilder();
            foreach (char ch in str)
            {
                if (ch == '\n')
                    sbEscaped.Append("\\n");
                else if (ch == '\r')
                    sbEscaped.Append("\\r");
                else if (ch == ',')
                    sbEscaped.Append("\\c");
                else
                    sbEscaped.Append(ch);
            }
            return sbEscaped.ToString();
        }

        /// <summary>
        /// Undoes the escapes in the order \r, \n, \c, and each pass replaces every occurrence of
        /// its escape.
        /// </summary>
        public static string StringConvertFromEscape(string str)
        {
            str = ReplaceEscape(str, "\\r", "\r");
            str = ReplaceEscape(str, "\\n", "\n");
            str = ReplaceEscape(str, "\\c", ",");
            return str;
        }

        private static string ReplaceEscape(string str, string strEscape, string strReplacement)
        {
            int nFound;
            while ((nFound = str.IndexOf(strEscape)) >= 0)
            {
                // Cuts out the 2-character escape and splices in the replacement, so "a\cb"
                // becomes "a,b".
                str = str.Substring(0, nFound) + strReplacement + str.Substring(nFound + 2, str.Length - nFound - 2);
            }
            return str;
        }

        public enum FileType
        {
            Equals = 0,
            CommasOnly = 1
        }
    }
}
