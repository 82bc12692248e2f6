using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace JalreNex
{
  //*******************************************************
  public class MIRORIA_Dialog : Form
  //*******************************************************
  {
    /// <summary>
    /// Only created in OnLoad when m_bUseInputPanel is set; OnClosing relies on the same flag, so
    /// the flag must not change between load and close.
    /// </summary>
    InputPanel m_ip = null;

    /// <summary>
    /// Must be set before the form loads; setting it afterwards has no effect on placement and
    /// would make OnClosing touch a null panel.
    /// </summary>
    public bool m_bUseInputPanel = false;
    //***************************
    public MIRORIA_Dialog()
      //***************************
    {
    }
    //********************************
    protected override void OnLoad(EventArgs e)
      //********************************
    {
      bool bDeviceWithKeyboard = false;

      if (m_bUseInputPanel)
      {
        m_ip = new InputPanel();

        if (Vision.IsKeyboardConnected())
          // This device has a keyboard input unit.
          m_ip.Enabled = false;
        else
        {
          // This device does not have a keyboard.
          // So we must display the InputPanel. Which means moving the
          // dialog up.
          m_ip.Enabled = true;
          // Despite its name, this flag is true only when no keyboard is connected and the
          // on-screen panel is shown.
          bDeviceWithKeyboard = true;
        }
      }

      // Centres on the whole screen, e.g. a 240x320 screen and a 200x100 dialog give Left 20, Top
      // 110.
      Left = (Screen.PrimaryScreen.Bounds.Width - Width) / 2;
      Top = (Screen.PrimaryScreen.Bounds.Height - Height) / 2;

      if (bDeviceWithKeyboard)
      {
        // We have to set the height of the window, so that
        // the buttons can be visible, even when the InputPanel
        // is on the screen.
        int nOverhang = Bottom - m_ip.Bounds.Top;
        // If the dialog's bottom is at 300 and the panel top is at 240, the dialog is moved up by
        // 60.
        if (nOverhang > 0)
          Top -= nOverhang;

        // A dialog taller than the space above the panel is pinned to the top, so its lower part
        // may still be hidden.
        if (Top < 0)
          Top = 0;
      }

      // Placement happens before the base OnLoad, so Load handlers see the final position.
      base.OnLoad(e);
    }
    //*************************************
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
      //*************************************
    {
      // Turns off the panel that OnLoad enabled, so it does not stay up after the dialog closes.
      if (m_bUseInputPanel)
        m_ip.Enabled = false;

      base.OnClosing(e);
    }
    //*****************************************************
    public void SetLanguageOverride(params MessageSetting[] ams)
      //*****************************************************
    {
      foreach (MessageSetting ms in ams)
      {
        ComboBox combo = ms.m_control as ComboBox;
        // A combo box gets the text as a new item rather than its Text, so calling this twice adds
        // duplicate items.
        if (combo != null)
          combo.Items.Add(MT.LU(ms.m_strMessageID));
        else
          ms.m_control.Text = MT.LU(ms.m_strMessageID);
      }
    }
    //*****************************************************
    protected void SetFixedDialogFrame()
      //*****************************************************
    {
      // The frame of a dialog laid out in code: fixed size, no minimise or maximise box, not
      // in the taskbar, over its parent.
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
    }
    //**************************************
    public struct MessageSetting
      //**************************************
    {
      public MessageSetting(Control control, string strMessageID)
        //*************************************
      {
        m_control = control;
        m_strMessageID = strMessageID;
      }
      public Control m_control;
      public string m_strMessageID;
    }
    //*************************
    private void RTLS2(Control control, bool bSwap)
      //*************************
    {
      if (bSwap)
      {
        foreach (Control c in control.Controls)
        {
          // Mirrors each child horizontally inside its parent, e.g. width 188 and child Right 147
          // give Left 41.
          c.Left = control.Width - c.Right;
        }
      }

      foreach (Control c in control.Controls)
      {
        // Only an exact Panel type recurses; subclasses of Panel are not mirrored.
        if (c.GetType() == typeof(Panel))
          RTLS2(c, true);    // For a Panel control, we don't apply the styles, but just swap the controls.
      }
    }
    //*****************************
    public void ChangeToRTL(Control c)
      //*****************************
    {

      // The style is applied parent first, then to every descendant, so each native window gets
      // the layout flag.
      ApplyStyle(c);
      foreach (Control child in c.Controls)
      {
        ChangeToRTL(child);
      }
    }
    //*****************************
    private void ApplyStyle(Control c)
      //*****************************
    {
      // GWL_EXSTYLE = -20, WS_EX_LAYOUTRTL = 0x00400000L

      int nWindowInfo = Vision.GetWindowLong(c.Handle, -20);

      int nError;
      // A zero return can be a real zero style, so the error is only read, not acted on.
      if (nWindowInfo == 0)
      {
        nError = Vision.GetLastError();
      }

      // Existing extended styles are kept and the RTL layout bit is added.
      nWindowInfo = 0x00400000 |
                    nWindowInfo;

      if (Vision.SetWindowLong(c.Handle, -20, nWindowInfo) == 0)
      {
        nError = Vision.GetLastError();
      }

      // Forces a repaint so the new layout shows at once.
      c.Invalidate();
    }
  }
}
