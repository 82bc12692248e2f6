/*
 * Provides the shared frame for one sensor's display panel: a captioned child form whose body each
 * subclass paints through DrawSection. Callers push values in with SetDetails or the single
 * setters, which only store state; the panel shows them at its next paint. OnPaint and DoPrinting
 * both size m_fontScaled to the target rectangle, call DrawSection, then dispose that font, so
 * subclasses may use it only inside DrawSection. Opening the right-click menu raises
 * OnChangeRangeHandler with the last mouse-down point, and the caption is rebuilt from channel,
 * name and units whenever one of them changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using JalreNex;
using CalroVan;

namespace EasySense_Software
{
	public abstract class ViewSectionBase : System.Windows.Forms.Form
	{
		/// <summary>
		/// Readings and scale limits start as NaN, which the subclasses treat as nothing to draw
		/// yet; the min/max reading pair is drawn only while m_bShowMinMax is set.
		/// </summary>
		protected float m_fData;
		protected float m_fMinData;
		protected float m_fMaxData;
		protected float m_fMinScale;
		protected float m_fMaxScale;

		protected string m_strName;
		protected string m_strUnits;
		protected InterfaceBase.SensorClass m_nSensorClass;
		protected int m_nNDP;
		protected bool m_bShowMinMax;
		protected Color m_colour;
		protected int m_nChannel;
		public delegate void ChangeRangeEventHandler(object sensor, System.Windows.Forms.MouseEventArgs e);
		public event ChangeRangeEventHandler OnChangeRangeHandler;
		/// <summary>
		/// Client coordinates of the last mouse press, reported as the position when the context
		/// menu opens.
		/// </summary>
		private Point m_ptMouseDown;
		ContextMenu contextMenu1;
		public string strSectionType = "";

		protected abstract void DrawSection (Graphics g, Rectangle rect);
		private bool m_bOldFullScreen;

		/// <summary>
		/// WM_MOVING carries in LParam the rectangle the window is about to occupy; overwriting it
		/// with the current window rectangle keeps the panel in place while its caption is dragged,
		/// and a result of 1 marks the message handled.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			const int WM_MOVING = 0x0216;
			if (m.Msg == WM_MOVING)
				{
				Win32.RECT r = new Win32.RECT();
				Win32.GetWindowRect(m.HWnd, ref r);
				Rectangle screenRect = new Rectangle(r.left, r.top, r.right -r.left, r.bottom - r.top);
				r = (Win32.RECT) Marshal.PtrToStructure(m.LParam, typeof(Win32.RECT));
				r.left = screenRect.Left;
				r.top = screenRect.Top;
				r.right = screenRect.Right;
				r.bottom = screenRect.Bottom;
				Marshal.StructureToPtr(r,m.LParam, true);
				m.Result = (IntPtr)1;
				}
			base.WndProc(ref m);
		}
	
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Acts only when the maximized state flips, so ordinary resizes neither raise nor
			// repaint the panel; a newly maximized panel is brought in front of its siblings.
			bool bFullScreen = this.FullScreen;
			if (m_bOldFullScreen != bFullScreen)
				{
				m_bOldFullScreen = bFullScreen;
				if (bFullScreen)
					BringToFront();
				Invalidate();
				}
		}
		
		public ViewSectionBase()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			// A non-top-level form can be added to a parent control like an ordinary child.
			this.TopLevel = false;
			if (RTLHelp.RTL)
				{
				RightToLeft = RightToLeft.Yes;
				RightToLeftLayout = true;
				}
			DoubleBuffered = true;
			Font = new Font(Font.Name, 12.0f, Font.Style);
			m_bOldFullScreen = false;
			BackColor = Color.White;
			m_fData = float.NaN;
			m_fMinData = float.NaN;
			m_fMaxData = float.NaN;
			m_fMinScale = float.NaN;
			m_fMaxScale = float.NaN;
			m_bShowMinMax = false;
			m_colour = Color.Black;
			contextMenu1 = new ContextMenu();
			contextMenu1.Popup += new EventHandler(contextMenu1_Popup);
			ContextMenu = contextMenu1;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			this.m_ptMouseDown = new Point(e.X, e.Y);
			base.OnMouseDown (e);
		}

		void contextMenu1_Popup(object sender, EventArgs e)
		{
			// The handler gets a synthetic right-button event at the stored press point, so it can
			// tell where on the panel the menu was requested.
			if (OnChangeRangeHandler != null)
				{
				MouseEventArgs args = new MouseEventArgs(MouseButtons.Right, 1, this.m_ptMouseDown.X, this.m_ptMouseDown.Y, 1);
				OnChangeRangeHandler(this, args);	// tell application to handle new range
				}
		}

		public bool FullScreen
		{
			get
				{
				if (WindowState == FormWindowState.Maximized)
					return true;
				else
					return false;
				}
			set
				{
				if (value == true)
					WindowState = FormWindowState.Maximized;
				else
					WindowState = FormWindowState.Normal;
				}
		}

		public bool ShowMinMax
		{
			set {m_bShowMinMax = value;}
		}

		public Color DisplayColor
		{
			get {return m_colour;}
			set {m_colour = value;}
		}

		public int nChannel
		{
			get {return m_nChannel;}
			set {m_nChannel = value; SetNewFormTitle();}
		}

		public void SetDetails(string strName, string strUnits, float fRangeMin, float fRangeMax,
									int nNDP, InterfaceBase.SensorClass nSensorClass, float fData, float fDataMin, float fDataMax)
		{
			m_strName = strName;
			m_strUnits = strUnits;
			m_fMinScale = fRangeMin;
			m_fMaxScale = fRangeMax;
			m_nNDP = nNDP;
			m_nSensorClass = nSensorClass;
			m_fData = fData;
			m_fMinData = fDataMin;
			m_fMaxData = fDataMax;
			SetNewFormTitle();
		}

		public void SetScaleMinMax(float fMin, float fMax)
		{
			m_fMinScale = fMin;
			m_fMaxScale = fMax;
		}

		public void SetUnits(string strUnits)
		{
			m_strUnits = strUnits;
			SetNewFormTitle();
		}

		public void SetTitle(string strTitle)
		{
			m_strName = strTitle;
			SetNewFormTitle();
		}

		public void SetData(float fData)
		{
			m_fData = fData;
		}

		public void SetNdp(int nNdp)
		{
			m_nNDP = nNdp;
		}

		private void SetNewFormTitle()
		{
			// Channel 0, name Temp and units °C give "1) Temp (°C)"; returning on an unchanged
			// text skips the forced caption repaint below.
			string strText = string.Format("{0}) {1} ({2})", nChannel + 1, m_strName, m_strUnits);
			if (this.Text == strText)
				return;
			this.Text = strText;
			// Mono paints a section's caption again only when its window state is set: a new text
			// alone keeps the caption drawn first (a viewer's sections get their details after Show).
			this.WindowState = this.WindowState;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			CalculateScaledFont(g, this.ClientRectangle);
			DrawSection(g, this.ClientRectangle);
			m_fontScaled.Dispose();
			base.OnPaint(e);
		}

		/// <summary>
		/// Prints the panel into rect: a framed caption bar one and a half 'X' heights tall holding
		/// the form text (anchored at the right edge under RTL), a divider line, then the section
		/// body in the remaining area inset by one pixel.
		/// </summary>
		public void DoPrinting(Graphics g, Rectangle rect)
		{
			g.DrawRectangle(Pens.Black, rect.Left, rect.Top, rect.Width-1, rect.Height-1);
			Font font = new Font(Font.Name, 12.0f, Font.Style);
			SizeF sizeX = g.MeasureString("X", font);
			int nOffsetX = (int)(sizeX.Width * 0.5);
			int nOffsetY = (int)(sizeX.Height * 0.25);
			int nTitleHeight = (int)(1.5 * sizeX.Height);

			string strText = Text;
			g.FillRectangle(SystemBrushes.ActiveCaption, new Rectangle(rect.Left + 1, rect.Top + 1, rect.Width - 3, nTitleHeight-2));
			if (RTLHelp.RTL)
				{
				StringFormat sf = new StringFormat(StringFormatFlags.DirectionRightToLeft);
				g.DrawString(strText, font, SystemBrushes.ActiveCaptionText, rect.Right - nOffsetX, rect.Top + nOffsetY, sf);
				}
			else
				{
				g.DrawString(strText, font, SystemBrushes.ActiveCaptionText, rect.X + nOffsetX, rect.Top + nOffsetY);
				}
			font.Dispose();
			g.DrawLine(Pens.Black, rect.Left, rect.Top + nTitleHeight, rect.Right - 1, rect.Top + nTitleHeight);
			Rectangle r = rect;
			r.Y += nTitleHeight;
			r.Height -= nTitleHeight;
			r.Inflate(-1,-1);
			CalculateScaledFont(g, r);	// because printer has higher DPI
			DrawSection(g, r);
			m_fontScaled.Dispose();
		}

		protected Font m_fontScaled;

		/// <summary>
		/// Picks a font so that about 10 'X' heights fit rect's height and 30 'X' widths fit its
		/// width, taking the tighter ratio and never going below 6 points. Example: a 10×20 'X' in
		/// a 300×200 rect gives both ratios 1, so the 12-point base stays 12; a 150×200 rect halves
		/// the width ratio and yields 6. The caller must dispose the new font.
		/// </summary>
		private void CalculateScaledFont(Graphics g, Rectangle rect)
			{
			SizeF size = g.MeasureString("X", this.Font);
			float fTimesHigh = (float)rect.Height / (10 * size.Height);
			float fTimesWide = (float)rect.Width / (30 * size.Width);
			float fTimes = Math.Min(fTimesHigh, fTimesWide);
			float fScaledSize = this.Font.Size * fTimes;
			if (fScaledSize < 6)		// must be at least this big to be readable
				fScaledSize = 6;
			m_fontScaled = new Font(this.Font.Name, fScaledSize, this.Font.Style);
			}


		}
	}
