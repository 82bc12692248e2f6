#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace JalreNex
{
  public class RTLHelp
  {
    #region private fields

    /// <summary>
    /// Process-wide flag shared by every dialog; it is read when a dialog loads, so changing it
    /// does not re-mirror dialogs already loaded.
    /// </summary>
    static private bool m_bRTL = false;

    #endregion

    #region public RTL
    
    public static bool RTL
    {
      get
      {
        return m_bRTL;
      }
      set
      {
        m_bRTL = value;
      }
    }
    #endregion

    #region public RTLMessageBoxShow...
    /// <summary>
    /// Displays a message box, that can display a message string with respect to right-to-left settings, if necessary.
    /// </summary>
    /// <param name="str">The text to display in the message box.</param>
    /// <returns>One of the System.Windows.Forms.DialogResult values.</returns>
    public static DialogResult RTLMessageBoxShow(string str)
    {
      // All overloads forward straight to MessageBox.Show; the RTL flag is not consulted here.
      return MessageBox.Show(str);
    }
    /// <summary>
    /// Displays a message box, using a specified title bar string, that can display a message string with respect to right-to-left settings, if necessary.
    /// </summary>
    /// <param name="str">The text to display in the message box.</param>
    /// <param name="strTitle">The text to display in the message box's title bar.</param>
    /// <returns>One of the System.Windows.Forms.DialogResult values.</returns>
    public static DialogResult RTLMessageBoxShow(string str, string strTitle)
    {
      return MessageBox.Show(str, strTitle);
    }
    /// <summary>
    /// Displays a message box, using a specified title bar string and a set of message buttons, that can display a message string with respect to right-to-left settings, if necessary.
    /// </summary>
    /// <param name="str">The text to display in the message box.</param>
    /// <param name="strTitle">The text to display in the message box's title bar.</param>
    /// <param name="mbb">One of the System.Windows.Forms.MessageBoxButtons values that specifies which buttons to display in the message box.</param>
    /// <returns>One of the System.Windows.Forms.DialogResult values.</returns>
    public static DialogResult RTLMessageBoxShow(string str, string strTitle, MessageBoxButtons mbb)
    {
      // Icon defaults to None and the first button is the default one.
      return MessageBox.Show(str, strTitle, mbb, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
    }
    /// <summary>
    /// Displays a message box, using a specified title bar string, a set of message buttons, and an icon, that can display a message string with respect to right-to-left settings, if necessary.
    /// </summary>
    /// <param name="str">The text to display in the message box.</param>
    /// <param name="strTitle">The text to display in the message box's title bar.</param>
    /// <param name="mbb">One of the System.Windows.Forms.MessageBoxButtons values that specifies which buttons to display in the message box.</param>
    /// <param name="mbi">One of the System.Windows.Forms.MessageBoxIcon values that specifies which icon to display in the message box.</param>
    /// <returns>One of the System.Windows.Forms.DialogResult values.</returns>
    public static DialogResult RTLMessageBoxShow(string str, string strTitle, MessageBoxButtons mbb, MessageBoxIcon mbi)
    {
      return MessageBox.Show(str, strTitle, mbb, mbi, MessageBoxDefaultButton.Button1);
    }
    #endregion

    /// <summary>
    /// Only the first opening bracket is handled; a string without one, or with RTL off, is left
    /// unchanged.
    /// </summary>
    public static void CheckStringForBrackets(ref string str)
    {
      if (m_bRTL)
      {
        int indexOfBracket = str.IndexOf('(');
        if (indexOfBracket >= 0)
          str = String.Format("{0}\u200F{1}", str.Substring(0,indexOfBracket), str.Substring(indexOfBracket));
      }
    }
  }
}
