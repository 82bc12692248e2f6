using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Diagnostics;
using JalreNex;

namespace CalroVan
{
	// Specifies overrides for the Caltable
	// This class and the EasySenseSensorOverideDefaults.txt file should be in the same directory
	// as the CalroVan dll.
	// If you open this file you'll be able to see all strings you need to include for your hardware
	internal class EasySenseSensorOverride
	{
        /// <summary>
        /// Holds the override table built by ReadInOverrideStrings. Lookups before a read leave
        /// m_bOverrideFileFound false and return NoOverrideFile.
        /// </summary>
        public EasySenseSensorOverride(bool bDebugMode)
        {
            m_bDebugMode = bDebugMode;
        }

		/// <summary>
		/// A missing file is not an error and means default names are used. Each NewSensor line
		/// closes the previous block and opens a new one, so Caltable, GeneralString and Range
		/// lines belong to the most recent NewSensor. A line with too few arguments throws
		/// IndexOutOfRangeException.
		/// </summary>
		public void ReadInOverrideStrings(string strFileName)
		{
			bool bFileExists = System.IO.File.Exists(strFileName);
			if(! bFileExists)
			{
				// If the file doesn't exists, it will just mean we use defualt behaviour - so exit and move on
				m_bOverrideFileFound = false;
			}
			else
			{
				m_bOverrideFileFound = true;
				using(CommaFileReader cfrSource = new CommaFileReader(CommaFileReader.FileType.MissingFileThrowsException,
																	  strFileName))
				{
                    // The lists must be created before any command is handled, because the block
                    // functions add to them. Reading a second file replaces the earlier table.
                    RIOS_StartWholeSystem();

                    while (cfrSource.Peek() >= 0)
                    {
                        string strCommand;
                        string[] astrArgs;
                        string strComments;
                        cfrSource.ReadStringParameters(out strCommand, out astrArgs, out strComments);
                        if (strCommand == null)
                        {
                            // do nothing - this must mean there was a blank line etc.
                        }
                        else if (string.Compare(strCommand, "NewSensor", true) == 0)
                        {
                            RIOS_FinishPreviousBlock();
                            RIOS_StartNewBlock(astrArgs[0], astrArgs[1]);
                        }
                        else if (string.Compare(strCommand, "Caltable", true) == 0)
                        {
                            RIOS_AddCalibrationString(astrArgs[0], astrArgs[1], astrArgs[2]);
                        }
                        else if (string.Compare(strCommand, "GeneralString", true) == 0)
                        {
                            RIOS_AddGeneralString(astrArgs[0]);
                        }
                        else if (string.Compare(strCommand, "Range", true) == 0)
                        {
                            RIOS_AddRangeString(astrArgs[0]);
                        }
                        else if (string.Compare(strCommand, "ExcludeSensorID", true) == 0)
                        {
                            RIOS_AddExclusion(astrArgs[0]);
                        }
                    }

                    // The last block has no following NewSensor to close it, so it is finished
                    // here before the sort.
                    RIOS_FinishPreviousBlock();
                    RIOS_FinishWholeSystem();
				}
			}
		}

        // -------------------------------  Reading in Functions -------------------------------

        private void RIOS_StartWholeSystem()
        {
            m_alMasterOverrideList = new ArrayList();
            m_alMasterRangeStrings = new ArrayList();
            m_alProductIDs = new ArrayList();

            m_alCalTableOverrides = new ArrayList();
            m_alRangeStrings = new ArrayList();

            m_bInABlock = false;

        }

        /// <summary>
        /// The product ID is only checked for duplicates. A duplicate is reported but still added,
        /// and an empty ID skips the check. A count that is not an integer is reported and treated
        /// as 0, so the later count checks will also complain.
        /// </summary>
        private void RIOS_StartNewBlock(string strProductID, string strNumRanges)
        {
            // This function is called when a new NewSensor block starts in the reading in of the EasySenseSensorOverideDefaults.txt file.
            // Get ready for a new set of caltable overrides.
            m_bInABlock = true;

            // Clear the caltable overrides ready for the next block, and set some variable to deal with the new range statements.
            m_alCalTableOverrides.Clear();
            m_alRangeStrings.Clear();
            m_ctors = new CalTableOverideRangeStrings();
           
            // Check that there is no overlap between the Product IDs.
            m_strLastProductID = strProductID;
            if (! string.IsNullOrEmpty(strProductID))
            {
                if (m_alProductIDs.IndexOf(strProductID) >= 0) MessageBox.Show("This productID is already in the list. ProductID=" + strProductID,
                                                                               "Read in Sensor Language Strings");
                m_alProductIDs.Add(strProductID);
            }

            // Evaluate the number of ranges.
            try
            {
                m_nNumRanges = int.Parse(strNumRanges);
            }
            catch
            {
                MessageBox.Show("The Number of Sensor Ranges could not be evaluated as an integer. String=" + strNumRanges + ". Product ID (unless internal!)=" + m_strLastProductID,
                                "Read in Sensor Language Strings");
                m_nNumRanges = 0;
            }
        }

		private void RIOS_AddCalibrationString(string strSensorID,string strName,string strUnit)
        {
            // This function is called for each caltable line read in of the EasySenseSensorOverideDefaults.txt file.
            // Add a new switch block.
            // Set correct information.
            CaltableOverride cActive = new CaltableOverride();

            // Evaluate the sensor ID
            int nSensorID = 0;
            // A sensor ID that is not an integer is reported and stored as 0, so the line still
            // joins the block.
            try
            {
                nSensorID = int.Parse(strSensorID);
            }
            catch
            {
                MessageBox.Show("This SensorID can't be evaluated as an integer. SensorID=" + strSensorID + ". Product ID (unless internal!)=" + m_strLastProductID,
                                "Read in Sensor Language Strings");
            }

            // Fill out the caltable line structure and add ot the list
            cActive.m_nSensorID = nSensorID;
            cActive.m_strLabel = strName;
            cActive.m_strUnits = strUnit;

            m_alCalTableOverrides.Add(cActive);
        }

        /// <summary>
        /// An exclusion goes straight into the master list with index 0 and no block. Lookups on
        /// that sensor then report AllTranslated without changing the name.
        /// </summary>
        private void RIOS_AddExclusion(string strSensorID)
        {
            CaltableOverride cActive = new CaltableOverride();

            int nSensorID = 0;
            try
            {
                nSensorID = int.Parse(strSensorID);
            }
            catch
            {
                MessageBox.Show("This SensorID can't be evaluated as an integer. SensorID=" + strSensorID + ". Product ID (unless internal!)=" + m_strLastProductID,
                                "Read in Sensor Language Strings");
            }

            cActive.m_nSensorID = nSensorID;
            cActive.m_bDoNotTranslate = true;

            m_alMasterOverrideList.Add(cActive);
        }

        private void RIOS_AddGeneralString(string str)
        {
            // Called when a general sensor statement is read in. e.g. 'EC Continuous'
            m_ctors.m_strGeneralString = str;
        }

        private void RIOS_AddRangeString(string str)
        {
            // Called when a range statement is read in e.g. '125mS'
            m_alRangeStrings.Add(str);
        }
		
		/// <summary>
		/// Returns at once when no NewSensor has opened a block. This matters for the final call
		/// after a file with no blocks.
		/// </summary>
		private void RIOS_FinishPreviousBlock()
		{
			if(! m_bInABlock) return;
				
			// Output an error if the number of caltable system entries isn't the same as the number of ranges supposed
			// to be in the entity.
			if(m_alCalTableOverrides.Count != m_nNumRanges) MessageBox.Show("The number of Calibration ranges does not match the number of specified ranges. Product ID (unless internal!)=" + m_strLastProductID,
				                                                            "Read in Sensor Language Strings");

            // Or if the number of range strings isn't the same as the number of ranges PROVIDING that there is more than one range
            if (m_nNumRanges > 1 && m_alRangeStrings.Count != m_nNumRanges) MessageBox.Show("The number of Calibration ranges does not match the number of specified sensor range string. Product ID (unless internal!)=" + m_strLastProductID,
                                                                            "Read in Sensor Language Strings");
            // Or if the number of caltables is 1 but range strings are specified (but again, only do this if something was actually written in the strings
            if(m_nNumRanges == 1 && m_alRangeStrings.Count != 0) MessageBox.Show("The number of Calibration ranges is one but there are sensor range strings. Product ID (unless internal!)=" + m_strLastProductID,
                                                                                 "Read in Sensor Language Strings");
            
            // Check sensor IDs are equal in this block.  i.e. don't override sensor ID 209 with 209 and set the approptiate overpass system bodge
            bool bSensorIDsTheSame = false;
            // If any two lines in the block share a sensor ID, every line in the block is marked
            // for lookup by sensor ID and index. Otherwise all indices stay 0.
            for(int n = 0; n < m_alCalTableOverrides.Count - 1; n++)
            {
                for(int m = n + 1; m < m_alCalTableOverrides.Count; m++)
                {
                    if(((CaltableOverride)(m_alCalTableOverrides[n])).m_nSensorID == ((CaltableOverride)(m_alCalTableOverrides[m])).m_nSensorID)
                    {
                        bSensorIDsTheSame = true;
                        break;
                    }
                }
            }


            // Set the bodge lookup on if it's required
            if(bSensorIDsTheSame)
            {
                for(int n = 0; n < m_alCalTableOverrides.Count; n++)
                {
                    // Set the look up as a bodge (so it will be looked up with the sensor id and the index)
                    ((CaltableOverride)(m_alCalTableOverrides[n])).m_bBodgeLookUp = true;
                    ((CaltableOverride)(m_alCalTableOverrides[n])).m_nIndex = n;
                }
            }
						
			// If no range string were specified, they'll be null, which means nothing will be found by the lookup functions
			CalTableOverideRangeStrings ctors = null;
			// A block with no Range lines hands null to its overrides, so its general string
			// cannot be looked up either.
			if(m_alRangeStrings.Count > 0)
			{
				m_ctors.m_astrRangeStrings = (string[])(m_alRangeStrings.ToArray(typeof(string)));
				ctors = m_ctors;
			}
			
			// Now go through all cal table overrides in the block and add them to the big list
            foreach (CaltableOverride coActive in m_alCalTableOverrides)
            {
                coActive.m_ctors = ctors;

                // Check for the same sensor IDs in the list.
                foreach (CaltableOverride coActiveF in m_alMasterOverrideList)
                {
                    // The key matches CompareTo. For example, sensor 209 at index 1 gives
                    // 209*65536+1 = 13697025. A duplicate is reported but still added.
                    if (coActiveF.m_nSensorID * 65536 + coActiveF.m_nIndex == coActive.m_nSensorID * 65536 + coActive.m_nIndex) MessageBox.Show("One of the IDs for this sensor is already in the list.  Product ID (unless internal!)=" + m_strLastProductID,
                                                                                                                                                 "Read in Sensor Language Strings");
                }

                m_alMasterOverrideList.Add(coActive);
            }
			
			// Also add this to the list of range strings
			if(ctors != null) m_alMasterRangeStrings.Add(ctors);

            m_bInABlock = false;
        }

        /// <summary>
        /// Sorting by that key puts each sensor's entries in ascending index order. The
        /// JustSensorID lookup relies on this because it takes the first match.
        /// </summary>
        private void RIOS_FinishWholeSystem()
        {
            // Sort the master list into ascending order.
            m_alMasterOverrideList.Sort();
        }

        // -------------------------------  Look Up Functions -------------------------------

        public enum LookupSpecified
        {
            JustSensorID,
            SensorIDAndRange
        }

		public enum ResultType{AllTranslated, ReDoWithRange, NotFound, NoOverrideFile};
        /// <summary>
        /// JustSensorID returns ReDoWithRange when the sensor needs a range, so the caller should
        /// repeat the call with SensorIDAndRange. strName and strUnits are changed only on a
        /// translation, and keep the caller's values otherwise.
        /// </summary>
        public void RIOS_GetCalibrationString(int nSensorID,
                                              int nRange,
                                              LookupSpecified nLookUpSpecifiedAs,
                                              ref string strName,
                                              ref string strUnits,
                                              out ResultType nResultType)
        {
			nResultType = ResultType.NotFound;
			
			
			if(! m_bOverrideFileFound)
			{
				nResultType = ResultType.NoOverrideFile;
			}
			else if(nLookUpSpecifiedAs == LookupSpecified.JustSensorID)
			{
				foreach(CaltableOverride coActive in m_alMasterOverrideList)
				{
					if(coActive.m_nSensorID == nSensorID)
					{
						if(coActive.m_bDoNotTranslate)
						{
							nResultType = ResultType.AllTranslated;
							return;
						}
						
						if(coActive.m_bBodgeLookUp)
						{
							// This still requires the range so return the level where the overpass system can fix it
							nResultType = ResultType.ReDoWithRange;
							return;
						}
						
						// Found
						strName = coActive.m_strLabel;
						strUnits = coActive.m_strUnits;
						nResultType = ResultType.AllTranslated;
						return;
					}
				}
			}
			else if(nLookUpSpecifiedAs == LookupSpecified.SensorIDAndRange)
			{
				foreach(CaltableOverride coActive in m_alMasterOverrideList)
				{
					// Entries that are not bodged have index 0, so with SensorIDAndRange only
					// range 0 matches them.
					if(coActive.m_nSensorID == nSensorID && coActive.m_nIndex == nRange)
					{
						if(coActive.m_bDoNotTranslate)
						{
							nResultType = ResultType.AllTranslated;
							return;
						}
						
						// Found
						strName = coActive.m_strLabel;
						strUnits = coActive.m_strUnits;
						nResultType = ResultType.AllTranslated;
						return;
					}
				}
			}
        }

        /// <summary>
        /// Sets which block later GetGeneralString and GetRangeString calls read from, using the
        /// first entry for this sensor. That entry is always the lowest index. An excluded sensor,
        /// or one that is not found, leaves no block, and those calls then return NotFound.
        /// </summary>
        public void RIOS_StartLookingUpRangeStrings(int nSensorID)
        {
            // Begin the range string lookup system
            // This kind of complex look up is required because the same sensor ID can appear in two
            // NewSensor blocks and in this case the range is required to select the one we want.
            //
            // So basically start lookup here to put the range strings in context.
            m_corsCurrent = null;

			// If there are no override strings, there will be none
			if(! m_bOverrideFileFound) return;
			
			// Find the block we're looking in
			foreach(CaltableOverride coActive in m_alMasterOverrideList)
			{
				if(coActive.m_nSensorID == nSensorID)
				{
					if(coActive.m_bDoNotTranslate) return; // it wouldn't get translated, so return
					m_corsCurrent = coActive.m_ctors;
					return;
					
					// Now we have the block, we'll just ask for each string in turn
				}
			}
		}

		public void RIOS_StopLookingUpRangeStrings()
		{
			// if nothign was found, set to null before any lookups
			m_corsCurrent = null;
		}

		public void RIOS_GetGeneralString(out string str,out ResultType nResultType)
		{
			nResultType = ResultType.NotFound;
			str = "";
			
			if(! m_bOverrideFileFound)
			{
				nResultType = ResultType.NoOverrideFile;
			}	
			else
			{
				if(m_corsCurrent == null) return;
				str = m_corsCurrent.m_strGeneralString;
				nResultType = ResultType.AllTranslated;
			}
		}

		public void RIOS_GetRangeString(int nRange,out string str,out ResultType nResultType)
		{
			nResultType = ResultType.NotFound;
			str = "";
			
			if(! m_bOverrideFileFound)
			{
				nResultType = ResultType.NoOverrideFile;
			}	
			else
			{
				if(m_corsCurrent == null) return;
				// Only the upper bound is checked. A negative nRange throws.
				if(nRange < m_corsCurrent.m_astrRangeStrings.Length)
				{
					// Range check passed, go for it
					str = m_corsCurrent.m_astrRangeStrings[nRange];
					nResultType = ResultType.AllTranslated;
				}
			}
		}


		// Used in the Master Switch List.
		public class CaltableOverride : IComparable
		{
            public int      m_nSensorID;
			public int      m_nIndex;
            public bool     m_bDoNotTranslate;
            public bool     m_bBodgeLookUp;
            public string   m_strLabel;
            public string   m_strUnits;
            public CalTableOverideRangeStrings m_ctors;

            /// <summary>
            /// The key overflows int for sensor IDs above 32767, and indices of 65536 or more
            /// collide with the next sensor ID.
            /// </summary>
            public int CompareTo(object obj)
            {
                if(obj is CaltableOverride)
                {
                    // For sorting purposes, combine the sensor ID and the range as an integer as Sensor IDs tend to be about a couple of hundred and as
                    // ranges are only about 5, so likely to be less they shouldn't clash
                    CaltableOverride co = (CaltableOverride)obj;
                    int n1 = this.m_nSensorID * 65536 + this.m_nIndex;
                    int n2 = co.m_nSensorID * 65536 + co.m_nIndex;
                    return n1.CompareTo(n2);
                }
                else throw new ArgumentException("object is not a CaltableOverride");
            }
        }

		// Used in the Block Switcher List
		public class CalTableOverideRangeStrings
		{
			public string   m_strGeneralString; // eg 'EC Cont'
			public string[] m_astrRangeStrings; // eg '29.7mS'
		}
		
		// Read in variables
        private bool            m_bOverrideFileFound;
        private ArrayList       m_alMasterOverrideList;
        private ArrayList       m_alMasterRangeStrings;
        private ArrayList       m_alProductIDs;
        private string          m_strLastProductID;
        private ArrayList       m_alCalTableOverrides;
        private CalTableOverideRangeStrings m_ctors;
        private ArrayList       m_alRangeStrings;
        private int             m_nNumRanges;
		private bool            m_bInABlock;
		private bool			m_bDebugMode;
		
		// Current range string lookup block
		private CalTableOverideRangeStrings m_corsCurrent;
	}

}
