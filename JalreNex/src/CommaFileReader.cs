using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

//
// bufferless version of csv reader and reading strings
//

namespace JalreNex
{
    /// <summary>
    /// Reads one settings line per call. In Equals mode a line is "ID=p0,p1,..." and in CommasOnly
    /// mode it is "p0,p1,...".
    /// </summary>
    public class CommaFileReader : StreamReader
    {
        public enum FileType
        {
            Equals,
            CommasOnly,
            // The names the callers use, each read as the format its files have.
            CommaFile = Equals,
            LOGGERDAT = Equals,
            VersionOld = Equals,
            DataHarvest = Equals,
            MissingFileThrowsException = Equals,
            DataExport = CommasOnly
        }
        FileType    m_nFt;
        string      [] m_strP;

        public CommaFileReader(FileType nFt, string strFileName)
            : base(strFileName)
        {
            m_nFt = nFt;
            m_strP = new string[4];
        }

        /// <summary>
        /// The returned array is shared and reused, so each call overwrites the values from the
        /// previous call. Copy them if they must be kept. Unused slots are null. At end of file
        /// ReadLine gives null and the method throws.
        /// </summary>
        public void ReadStringParameters(out string strID, out string[] strP, out string strFullParameter)
        {
            strID = null;
            strP = m_strP;
            int i;
            for (i = 0; i < strP.Length; i++)
                strP[i] = null;
            strFullParameter = null;

            string str = this.ReadLine();
            if (m_nFt == FileType.Equals)
            {
                i = str.IndexOf('=');
                // A line without '=' returns with every output null, so callers must check strID.
                if (i < 0)
                    return;
                strID = str.Substring(0, i);
                // strFullParameter keeps everything after the first '=', commas included. For
                // "A=1,2" it is "1,2".
                strFullParameter = str.Substring(i + 1);
                str = str.Substring(i + 1);
            }

            int p = 0;
            for (; true; p++)
            {
                // The buffer grows four slots at a time. A fifth field on "a,b,c,d,e" raises the
                // length from 4 to 8, and the larger size is kept for later calls.
                if (p == m_strP.Length)
                {
                    // if there are too many headers, we will allocate a bigger array then copy values
                    string[] strPnew = new string[m_strP.Length + 4];
                    for (i = 0; i < m_strP.Length; i++)
                        strPnew[i] = m_strP[i];
                    m_strP = strPnew;
                    for (i = p; i < m_strP.Length; i++)
                        m_strP[i] = null;
                    strP = m_strP;
                }
                i = str.IndexOf(',');
                if (i >= 0)
                {
                    strP[p] = str.Substring(0, i);
                    str = str.Substring(i + 1);
                }
                else
                {
                    // The last field takes the rest of the line, so a trailing comma yields an
                    // empty string, not null.
                    strP[p] = str;
                    break;
                }
            }
        }

        /// <summary>
        /// Escapes backslash, newline, carriage return and comma so a value fits in one
        /// comma-separated field. For example "a,b" becomes "a\cb" and "C:\new" becomes "C:\\new".
        /// </summary>
        public static string StringConvertToEscape(string str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n')
                    sb.Append("\\n");
                else if (str[i] == '\r')
                    sb.Append("\\r");
                else if (str[i] == ',')
                    sb.Append("\\c");
                else if (str[i] == '\\')
                    sb.Append("\\\\");
                else
                    sb.Append(str[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses the escapes in one pass from the left, so an escaped backslash before r, n or c
        /// stays a backslash. A backslash before any other character is kept as it is.
        /// </summary>
        public static string StringConvertFromEscape(string str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                char ch = i + 1 < str.Length ? str[i + 1] : '\0';
                if (str[i] == '\\' && (ch == 'r' || ch == 'n' || ch == 'c' || ch == '\\'))
                {
                    sb.Append(ch == 'r' ? '\r' : ch == 'n' ? '\n' : ch == 'c' ? ',' : '\\');
                    i++;
                }
                else
                    sb.Append(str[i]);
            }
            return sb.ToString();
        }
    }
}
