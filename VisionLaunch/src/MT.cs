/*
 * Holds a table of message strings keyed by identifier. It is loaded either from a text file
 * checked against a list of required identifiers, or directly from identifier and text pairs
 * supplied by the program. The identifiers are kept sorted so LU can find each one by binary
 * search, and m_References holds the text at the same index. The file loader gathers unknown and
 * missing identifiers and reports them together in a single message box.
 */
using System;

namespace VisionLaunch
{
    public class MT
    {
        /// <summary>
        /// Limits each of the two error lists to 10 entries plus one "Only first" line.
        /// </summary>
        private const int MAXERRORS = 10;
        static string[] m_SortedIDs;
        static string[] m_References;

        public static void InitialiseMessageStrings(string[] IDArray, string strFilename)
        {
            // Sorts the caller's array in place, since m_SortedIDs refers to that same array.
            m_SortedIDs = IDArray;
            Array.Sort(m_SortedIDs);
            // Entries stay null until the file supplies them, and any still null afterwards are
            // reported as missing.
            m_References = new string[m_SortedIDs.Length];
            string strErrors = "";
            int nErrors = 0;
            string strNotfoundErrors = "";
            int nNotfoundErrors = 0;

            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(strFilename))
                {
                    char[] achTerminate = "\t ".ToCharArray() ;

                    string strLine;
                    while ((strLine = sr.ReadLine()) != null)
                    {
                        // Lines are trimmed first, so blank lines and lines starting with ';' are
                        // skipped even when they are indented.
                        strLine = strLine.Trim();
                        if (strLine.Length == 0)
                            continue;
                        if (strLine.IndexOf(';') == 0)
                            continue;

                        // The identifier ends at the first tab or space, and the trimmed remainder
                        // is the text. "MSG_OK   Continue" gives "MSG_OK" and "Continue"; a line
                        // with no gap gives empty text.
                        int nDelimiter = strLine.IndexOfAny(achTerminate);
                        string strID;
                        string strRef;

                        if (nDelimiter != -1)
                        {
                            strID = strLine.Substring(0, nDelimiter);
                            strRef = (strLine.Substring(nDelimiter)).Trim();
                        }
                        else
                        {
                            strID = strLine;
                            strRef = "";
                        }

                        int nIndex = Array.BinarySearch(m_SortedIDs, strID);

                        if (nIndex >= 0)
                        {
                            // If the file lists an identifier twice, the later line's text
                            // replaces the earlier one.
                            m_References[nIndex] = strRef;
                        }
                        else
                        {
                            if (nErrors == 0)
                                strErrors += "The following identifiers were in the file but not required\n\n";

                            // The counter goes one past MAXERRORS when the "Only first" line is
                            // added, so later unknown identifiers add nothing more.
                            if (nErrors < MAXERRORS)
                            {
                                strErrors += strID + " " + strRef + "\n";
                                nErrors++;
                            }
                            else if (nErrors == MAXERRORS)
                            {
                                strErrors = strErrors + "Only first " + MAXERRORS + " errors shown......\n";
                                nErrors++;
                            }

                        }
                    }
                }
            }

            catch (Exception e)
            {
                // Any error while reading, such as a missing file, is rethrown as an
                // ArgumentException that carries only the message; Program.Main catches it.
                throw new ArgumentException(e.Message);
            }

            for (int n = 0; n < m_References.Length; n++)
            {
                if (m_References[n] == null)
                {
                    if (nNotfoundErrors == 0)
                    {
                        // Adds a blank gap between the two lists when both have entries.
                        if (nErrors > 0)
                            strNotfoundErrors += "\n\n" ;
                        strNotfoundErrors += "The following identifiers were not in the file but are required:-\n\n";
                    }

                    if (nNotfoundErrors < MAXERRORS)
                    {
                        strNotfoundErrors += m_SortedIDs[n] + "\n";
                        nNotfoundErrors++;
                    }
                    else if (nNotfoundErrors == MAXERRORS)
                    {
                        strNotfoundErrors = strNotfoundErrors + "Only first " + MAXERRORS + " errors shown......\n";
                        nNotfoundErrors++;
                    }
                }
            }

            // The errors are only shown; the table stays loaded with whatever the file provided.
            if (nErrors > 0 || nNotfoundErrors > 0)
            {
                System.Windows.Forms.MessageBox.Show(strErrors + strNotfoundErrors, "Error", System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Must follow one of the Initialise methods, because before that m_SortedIDs is null and
        /// BinarySearch throws. Returns "Message Error" for an unknown identifier or one the file
        /// never filled.
        /// </summary>
        public static string LU(string strID)
        {
            int nIndex = Array.BinarySearch(m_SortedIDs, strID);
            if (nIndex >= 0)
            {
                if (m_References[nIndex] != null)
                    return m_References[nIndex];
                else
                    return "Message Error";
            }
            else
                return "Message Error";
        }
        /// <summary>
        /// Takes identifiers and texts in alternating order, so {"A","x","B","y"} gives two
        /// entries, and an odd trailing element is dropped by the integer division. Sorting with
        /// two arrays moves each text along with its identifier.
        /// </summary>
        static public void InitialiseMessageStringsFromProgram(string[] astrCombined)
        {
            int nTotal = astrCombined.Length / 2;

            m_SortedIDs = new string[nTotal];
            m_References = new string[nTotal];
            for (int i = 0; i < nTotal; i++)
            {
                m_SortedIDs[i] = astrCombined[i * 2];
                m_References[i] = astrCombined[(i * 2) + 1];
            }
           Array.Sort (m_SortedIDs, m_References);

        }
    }
}
