/*
 * Supplies interface selection and a sortable holder for COM port names. The InterfaceHandler
 * constructor ignores its arguments, SelectInterface returns OK without showing anything, and
 * NewInterface returns an EasySense interface on a COM port. ComPortHolder sorts ports by a
 * three-letter type prefix, then by the number after it.
 */
using System;
using System.Windows.Forms;

namespace CalroVan
{
	public class InterfaceHandler
	{
		/// <summary>
		/// Yes_ForceShow has the same value as ShowAlways, and FALSE the same as No_DontShow, so
		/// either name of a pair compares equal.
		/// </summary>
		public enum ShowDialogue{ShowAlways, ShowIfProblem, No_DontShow, Yes_ForceShow = ShowAlways, FALSE = No_DontShow}
		public enum InterfaceTypes{EasySense, FlashLogger, SenseAndControl, ExampleData, TerminalViewer};
		public enum PortType{ComPort, USBPort, Flash, undefined};
		
		public InterfaceHandler(string strModifier,string strAppStartupPath,InterfaceTypes[] anDesiredInterfaces)
		{
		
		}

		public DialogResult SelectInterface(ShowDialogue eSD)
		{	
			return DialogResult.OK;
		}

		public InterfaceBase NewInterface()
		{				
			// Each call builds a new InterfaceEasySense on Vision.ComPort with PortType.ComPort,
			// whatever interfaces were passed to the constructor.
			return new InterfaceEasySense(JalreNex.Vision.ComPort,PortType.ComPort);
		}

	}

	// Holds the friendly and device names of a COM port
	public class ComPortHolder : IComparable
	{
		public int CompareTo(object obj)
        {
            if(obj is ComPortHolder)
            {
                ComPortHolder cph = (ComPortHolder)obj;

                int nResult = 0;
				try
				{
					// Sort comport1 < comport2 < comport3 ... etc
                    // get com type: am expecting  UVW:Number => eg UVW:27
                    int nStart = -1;
                    for (int n = 0; n < this.m_strDeviceName.Length; n++)
                    {
                        if (Char.IsLetter(this.m_strDeviceName[n]))
                        {
                            // First letter found
                            nStart = n;
                            break;
                        }
                    }

					// Example: "COM12:" gives type "COM" and remainder "12:", the colon is
					// stripped, and the number is 12, so "COM3" sorts before "COM12" even though
					// it would sort after it as text.
					string strComType1 = this.m_strDeviceName.Substring(nStart,3);
                    string strCopy = this.m_strDeviceName.Substring(nStart + 3);
                    if (strCopy[strCopy.Length - 1] == ':') strCopy = strCopy.Substring(0, strCopy.Length - 1);
                    int nComNumber1 = int.Parse(strCopy);

                    nStart = -1;
                    for (int n = 0; n < cph.m_strDeviceName.Length; n++)
                    {
                        if (Char.IsLetter(cph.m_strDeviceName[n]))
                        {
                            // First letter found
                            nStart = n;
                            break;
                        }
                    }
					
					string strComType2 = cph.m_strDeviceName.Substring(nStart,3);
                    strCopy = cph.m_strDeviceName.Substring(nStart + 3);
                    if (strCopy[strCopy.Length - 1] == ':') strCopy = strCopy.Substring(0, strCopy.Length - 1);
                    int nComNumber2 = int.Parse(strCopy);					

					nResult = strComType1.CompareTo(strComType2);
					
					// The type prefix is compared as a string first, and the port number only
					// breaks ties.
					if(nResult == 0) nResult = nComNumber1.CompareTo(nComNumber2);
				}
				catch
				{
					// Any failure here becomes this exception, so a list holding such a name makes
					// Sort throw. Failures include a name with no letter (nStart stays -1), a name
					// with fewer than three characters from that letter, or a remainder that is
					// empty or not a number.
					throw new ArgumentException("Invalid comparison data");
				}
				
				return nResult;
            }
            else throw new ArgumentException("Object is not a ComPortHolder");
        }


		public string FriendlyName
		{
			get
			{
				return m_strFriendlyName;
			}
			set
			{
				m_strFriendlyName = value;
			}
		}

		public string DeviceName
		{
			get
			{
				return m_strDeviceName;
			}
			set
			{
				m_strDeviceName = value;
			}
		}


		private string m_strFriendlyName;
		private string m_strDeviceName;


	}


}
