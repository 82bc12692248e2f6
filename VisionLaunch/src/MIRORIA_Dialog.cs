/*
 * Base form for dialogs. On load, if the right-to-left flag in RTLHelp is set, it mirrors controls
 * inside panels, then centers itself on the primary screen. Subclasses call SetLanguageOverride
 * after building their controls to swap in localized texts.
 */
using System;
using System.Windows.Forms;

namespace VisionLaunch
{
	public class MIRORIA_Dialog : Form
	{
		public bool m_bUseInputPanel;
		public struct MessageSetting
		{
			public Control m_control;
			public string m_strMessageID;
			public MessageSetting(Control control,string strMessageID)
			{
				this.m_control = control;
				this.m_strMessageID = strMessageID;
			}
		}
		public MIRORIA_Dialog():base()
		{
			this.m_bUseInputPanel = false;
		}
		protected override void OnLoad(EventArgs e)
		{
			if (JalreNex.RTLHelp.RTL)
				RTLS2(this, false);
			this.Left = (Screen.PrimaryScreen.Bounds.Width - this.Width) / 2;
			this.Top = (Screen.PrimaryScreen.Bounds.Height - this.Height) / 2; 
			base.OnLoad (e);
		}
		public void SetLanguageOverride(MessageSetting[] ams)
		{
			// A ComboBox gets the looked-up text appended as an item; any other control has its
			// Text replaced.
			foreach (MessageSetting ms in ams)
				if (ms.m_control as ComboBox == null)
					ms.m_control.Text = MT.LU(ms.m_strMessageID);
				else
					(ms.m_control as ComboBox).Items.Add(MT.LU(ms.m_strMessageID));
		}
		/// <summary>
		/// OnLoad starts this with bSwap false, so top-level controls stay put and only children of
		/// panels are mirrored as Left = parent width − Right (panel width 200, child Left 10 and
		/// width 50 → Left 140). Only controls whose exact type is Panel are recursed into.
		/// </summary>
		private void RTLS2(Control control, bool bSwap)
		{
			Control ctrlRunner;
			if (bSwap)
				foreach (object objCtrl in control.Controls)
				{
					ctrlRunner = (Control) objCtrl;
					ctrlRunner.Left = control.Width - ctrlRunner.Right;
				}
			foreach (object objCtrl in control.Controls)
			{
				ctrlRunner = (Control) objCtrl;
				if (ctrlRunner.GetType() == typeof(Panel))
					RTLS2(ctrlRunner, true);
			}
		}
	}
}
