using System;
using System.Windows.Forms;

namespace JalreNex
{
	/// <summary>
	/// MT = MessageText ie Messages for errors etc.
	/// Keeps internal version of messages to enable easier, faster (?)
	/// access
	/// </summary>
	public class MT
	{
		private const int MAXERRORS = 10;
		private static string[] m_SortedIDs;
		private static string[] m_References;

		static MT()
		{
		}

        /// <summary>
        /// Initialise messages to be displayed
        /// </summary>
        /// <param name="IDArray">Array of id's of messages needed in this program</param>
        /// <param name="strFilename">File holding the message strings</param>
        public static void InitialiseMessageStrings( string[] IDArray, string strFilename )
        {
            // The strings are loaded from a file
            // Make internal lists for comparison
            m_SortedIDs = IDArray;
            // Sorting is required, not optional: both BinarySearch calls depend on ascending
            // order, and m_References is indexed by position in this sorted array. The sort
            // reorders the caller's array in place, because m_SortedIDs is the same array.
            Array.Sort( m_SortedIDs ); // Precaution 

            // And an array for the text
            m_References = new string[m_SortedIDs.Length];

            string strSkippedBuilt = "";
            int nSkippedFound = 0;
            string strNotFoundBuilt = "";
            int nNotFoundBuilt = 0;

            try
            {
                using( System.IO.StreamReader sr = new System.IO.StreamReader( strFilename ) ) // File of strings
                {
                    char[] achSep = "\t ".ToCharArray();
                    string strData;
                    while( ( strData = sr.ReadLine() ) != null )
                    {
                        // Get identifier and text
                        strData = strData.Trim();
                        if( strData.Length == 0 )
                        {
                            continue;
                        }
                        // A line whose first non-blank character is ';' is a comment.
                        if( strData.IndexOf( ';' ) == 0 )
                        {
                            continue;
                        }

                        // look for seperator
                        string strID;
                        string strText;
                        int nSeperatorLocation = strData.IndexOfAny( achSep );
                        // Separate
                        if( nSeperatorLocation != -1 )
                        {
                            strID = strData.Substring( 0, nSeperatorLocation );
                            // The text starts at the first tab or space and is then trimmed, so
                            // several separators or a mix of them are all accepted.
                            strText = strData.Substring( nSeperatorLocation ).Trim();
                        }
                        else
                        {
                            strID = strData;
                            strText = "";
                        }

                        // If the file lists an ID twice, the later line overwrites the earlier
                        // text. An ID listed twice in IDArray gets only one slot filled, so the
                        // other slot stays null and is reported as missing.
                        int n = Array.BinarySearch( m_SortedIDs, strID );

                        if( n >= 0 )
                        {
                            m_References[n] = strText;

                        }
                        else
                        {
                            // This is skipped, i.e. it's in the file but we don't use it
                            if( nSkippedFound == 0 )
                            {
                                strSkippedBuilt += "The following identifiers were in the file but not required\n\n";
                            }
                            if( nSkippedFound < MAXERRORS )
                            {
                                strSkippedBuilt += strID + " " + strText + "\n";
                                nSkippedFound++;
                            }
                            else if( nSkippedFound == MAXERRORS )
                            {
                                strSkippedBuilt += "Only first " + MAXERRORS + " errors shown......\n";
                                nSkippedFound++;
                            }
                        }
                    }
                }
            }
            catch( Exception oEx )
            {
                // Any read failure, such as a missing file, reaches the caller as an
                // ArgumentException that keeps only the message. The arrays have already been
                // replaced at this point, so LU returns "Message Error" for IDs that were not
                // loaded.
                throw new ArgumentException( oEx.Message );
            }

            for( int i = 0; i < m_References.Length; i++ )
            {
                // Null means that no file line matched this ID. An ID with no text after it is
                // stored as "", counts as found and is not reported.
                if( m_References[i] == null )
                {
                    // Not found
                    if( nNotFoundBuilt == 0 )
                    {
                        // A blank gap is added only when the skipped section is present, so the
                        // two sections are separated.
                        if( nSkippedFound > 0 )
                            strNotFoundBuilt += "\n\n";
                        strNotFoundBuilt += "The following identifiers were not in the file but are required:-\n\n";
                    }
                    if( nNotFoundBuilt < MAXERRORS )
                    {
                        strNotFoundBuilt += m_SortedIDs[i] + "\n";
                        nNotFoundBuilt++;
                    }
                    else if( nNotFoundBuilt == MAXERRORS )
                    {
                        strNotFoundBuilt += "Only first " + MAXERRORS + " errors shown......\n";
                        nNotFoundBuilt++;
                    }
                }
            }

            if( nSkippedFound > 0 || nNotFoundBuilt > 0 )
            {
                RTLHelp.RTLMessageBoxShow( strSkippedBuilt + strNotFoundBuilt, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        ///  Get message text associated with ID
        /// </summary>
        /// <param name="strID">The id to use for the lookup</param>
        /// <returns>The message</returns>
        public static string LU( string strID )
        {
            // This needs one of the Initialise methods to have run first; before that m_SortedIDs
            // is null.
            int nIndex = Array.BinarySearch( m_SortedIDs, strID );
            if( nIndex >= 0 )
            {
                // Found but never loaded, and not found at all, both give the same fallback text.
                if( m_References[nIndex] != null )
                    return m_References[nIndex];
                else
                    return "Message Error";
            }
            else
                return "Message Error";
        }

        /// <summary>
        /// Initialise message strings from an array in the program
        /// Each pair of entries contains the id followed by the message
        /// </summary>
        /// <param name="astrCombined">Ids and messages, alternating</param>
        public static void InitialiseMessageStringsFromProgram( string[] astrCombined )
        {
            int nTotal = astrCombined.Length / 2;
            m_SortedIDs = new string[nTotal];
            m_References = new string[nTotal];

            for( int i = 0; i < nTotal; i++ )
            {
                m_SortedIDs[i] = astrCombined[i * 2];
                m_References[i] = astrCombined[i * 2 + 1];
            }

            // The text array is sorted along with the IDs so that each text keeps the index of its
            // ID. With an odd-length input the last element is ignored, e.g. 5 entries give 2
            // pairs.
            Array.Sort( m_SortedIDs, m_References );
        }
	}
}
