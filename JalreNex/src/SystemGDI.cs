/*
 * Provides drawing and toolbar pieces shaped like desktop Windows Forms types. Pens, Brushes,
 * SystemBrushes and SystemPens create a fixed set of pens and brushes once and hand out the same
 * instances on every get. ImageButton draws through an offscreen bitmap, with a pushed look driven
 * by the mouse or the Pushed flag and a grey image copy shown while disabled. ToolStrip is a panel
 * whose item collection accepts only ToolStripButton and ToolStripLabel, assigns button images
 * from its ImageList and leaves placement to PerformLayout. The menu classes wrap ContextMenu and
 * MenuItem.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalreNex
{
    /// <summary>
    /// Each getter returns one shared Pen, so callers must not dispose or change it; doing so would
    /// affect every later user.
    /// </summary>
    public static class Pens
    {
        private static Pen m_penBlack;
        private static Pen m_penLightGrey;
        private static Pen m_penWhite;

        static Pens()
        {
            m_penBlack = new Pen(Color.Black);
            m_penLightGrey = new Pen(Color.LightGray);
            m_penWhite = new Pen(Color.White);
        }

        public static Pen Black
        {
            get
            {
                return m_penBlack;
            }
        }
        public static Pen LightGray
        {
            get
            {
                return m_penLightGrey;
            }
        }
        public static Pen White
        {
            get
            {
                return m_penWhite;
            }
        }

    }

    /// <summary>
    /// Same sharing rule as Pens: each getter returns a single shared brush.
    /// </summary>
    public static class Brushes
    {
        private static Brush m_brushBlack;
        private static Brush m_brushYellow;
        private static Brush m_brushLightGrey;
        private static Brush m_brushWhite;

        static Brushes()
        {
            m_brushBlack = new SolidBrush(Color.Black);
            m_brushYellow = new SolidBrush(Color.Yellow);
            m_brushLightGrey = new SolidBrush(Color.LightGray);
            m_brushWhite = new SolidBrush(Color.White);
        }

        public static Brush Black
        {
            get
            {
                return m_brushBlack;
            }
        }
        public static Brush Yellow
        {
            get
            {
                return m_brushYellow;
            }
        }
        public static Brush LightGray
        {
            get
            {
                return m_brushLightGrey;
            }
        }
        public static Brush White
        {
            get
            {
                return m_brushWhite;
            }
        }
    }

    /// <summary>
    /// Fixed colours, not read from system settings: caption and highlight are blue, caption text
    /// and window are white.
    /// </summary>
    public static class SystemBrushes
    {
        private static Brush    m_brushActiveCaption;
        private static Brush    m_brushActiveCaptionText;
        private static Brush    m_brushHighlight;
        private static Brush    m_brushWindow;

        static SystemBrushes()
        {
            m_brushActiveCaption = new SolidBrush(Color.Blue);
            m_brushActiveCaptionText = new SolidBrush(Color.White);
            m_brushHighlight = new SolidBrush(Color.Blue);
            m_brushWindow = new SolidBrush(Color.White);
        }

        public static Brush ActiveCaption
        {
            get
            {
                return m_brushActiveCaption;
            }
        }
        public static Brush ActiveCaptionText
        {
            get
            {
                return m_brushActiveCaptionText;
            }
        }
        public static Brush Highlight
        {
            get
            {
                return m_brushHighlight;
            }
        }
        public static Brush Window
        {
            get
            {
                return m_brushWindow;
            }
        }
    }

    public static class SystemPens
    {
        private static Pen      m_penActiveCaption;
        private static Pen      m_penActiveCaptionText;
        private static Pen      m_penHighlight;

        static SystemPens()
        {
            m_penActiveCaption = new Pen(Color.Blue);
            m_penActiveCaptionText = new Pen(Color.White);
            m_penHighlight = new Pen(Color.Blue);
        }

        public static Pen ActiveCaption
        {
            get
            {
                return m_penActiveCaption;
            }
        }
        public static Pen ActiveCaptionText
        {
            get
            {
                return m_penActiveCaptionText;
            }
        }
        public static Pen Highlight
        {
            get
            {
                return m_penHighlight;
            }
        }
    }

    /// <summary>
    /// Button control that shows an image drawn in OnPaint into a bitmap, then copied to the screen
    /// in one call. It looks pushed while the pointer is pressed over it or while Pushed is true.
    /// </summary>
    public class ImageButton : Control
    {
        private Image       m_image;
        private Bitmap      m_imageGrey;
        /// <summary>
        /// Set by the mouse handlers while the pointer is pressed inside; m_bPushed is the state
        /// callers set, and either one gives the pushed look.
        /// </summary>
        private bool        m_bShowPushed;
        private bool        m_bPushed;
        /// <summary>
        /// Created on the first paint at the client size at that moment, and reused for later
        /// paints.
        /// </summary>
        private Bitmap      m_bmpOffscreen;
        /// <summary>
        /// Last pointer position, compared with the new one to detect crossing into or out of the
        /// client area.
        /// </summary>
        private Point    m_pointPrevMouse;


        public ImageButton()
            : base()
        {
            m_bShowPushed = false;
            m_bPushed = false;
            this.Size = new Size(20, 20);
        }

        /// <summary>
        /// Left empty so the background is not erased; OnPaint covers the whole client area from
        /// the offscreen bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        #region MemberProperties
        public Image Image
        {
            get
            {
                return m_image;
            }
            set
            {
                m_image = value;
                // Adds 2 pixels on each side; a 16 by 16 image gives a 20 by 20 button.
                this.Size = new Size(m_image.Width + 4, m_image.Height + 4);

                // The grey copy is locked as 24 bits per pixel, so each pixel is three bytes in
                // blue, green, red order.
                m_imageGrey = new Bitmap(value);
                Rectangle rectangle = new Rectangle(0, 0, m_imageGrey.Width, m_imageGrey.Height);
                System.Drawing.Imaging.BitmapData bitmapdata = m_imageGrey.LockBits(rectangle, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                IntPtr intptr = bitmapdata.Scan0;
                int i = bitmapdata.Stride * m_imageGrey.Height;
                byte[] abyte0 = new byte[i];
                System.Runtime.InteropServices.Marshal.Copy(intptr, abyte0, 0, i);
                // Walks each row in 3-byte steps, skipping the padding bytes at the row ends. The
                // weights 77+151+28 add up to 256, so >>8 gives a grey value in the range 0..255.
                // Pure red 255 gives 76.
                for (int nRow = 0; nRow < m_imageGrey.Height; nRow++)
                {
                    for (int j = nRow * bitmapdata.Stride; j < nRow * bitmapdata.Stride + m_imageGrey.Width * 3; j += 3)
                    {
                        int k = (((int)abyte0[j + 2]) * 77 + ((int)abyte0[j + 1]) * 151 + ((int)abyte0[j]) * 28) >> 8;
                        abyte0[j + 2] = abyte0[j + 1] = abyte0[j] = (byte)k;
                    }
                }
                // Writing the bytes back before UnlockBits is what puts the grey pixels into
                // m_imageGrey; the array is only a copy.
                System.Runtime.InteropServices.Marshal.Copy(abyte0, 0, intptr, i);
                m_imageGrey.UnlockBits(bitmapdata);
            }

        }
        public bool Pushed
        {
            get
            {
                return m_bPushed;
            }
            set
            {
                m_bPushed = value;
            }
        }

        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            if (null == m_bmpOffscreen)
            {
                m_bmpOffscreen = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
            }
            Graphics g = Graphics.FromImage(m_bmpOffscreen);
            g.Clear(BackColor);
            Brush brush;
            // White fill marks the pushed state; otherwise the parent's background colour is used
            // so the button blends in.
            if (m_bShowPushed || m_bPushed)
                brush = new SolidBrush(Color.White);
            else
                brush = new SolidBrush(this.Parent.BackColor);
            g.FillRectangle(brush, this.ClientRectangle);
            brush.Dispose();

            Image imgGrey;
            if (this.Enabled)
                imgGrey = m_image;
            else
                imgGrey = m_imageGrey;

            if (imgGrey != null)
            {
                // Centres the image: a 24-pixel-wide button and a 20-pixel image give left 2, or 3
                // when pushed, because the pushed image shifts 1 pixel right and down.
                int nCenterLeft = (this.Width - imgGrey.Width) / 2;
                int nCenterTop = (this.Height - imgGrey.Height) / 2;
                Rectangle dest;
                if (m_bShowPushed || m_bPushed)
                {
                    dest = new Rectangle(nCenterLeft + 1, nCenterTop + 1, imgGrey.Width, imgGrey.Height);
                }
                else
                {
                    dest = new Rectangle(nCenterLeft, nCenterTop, imgGrey.Width, imgGrey.Height);
                }

                System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                // Low and high keys are both black, so every pure black pixel of the image is left
                // undrawn and the fill shows through.
                imageAttributes.SetColorKey(BackgroundImageColor(imgGrey), BackgroundImageColor(imgGrey));
                g.DrawImage(imgGrey, dest, 0, 0, imgGrey.Width, imgGrey.Height, GraphicsUnit.Pixel, imageAttributes);
                imageAttributes.Dispose();
            }
            if (m_bShowPushed || m_bPushed)
            {
                Rectangle rect = this.ClientRectangle;
                // Shrinks by one because DrawRectangle draws the right and bottom edges at x +
                // width and y + height, which would fall outside the bitmap.
                rect.Width -= 1;
                rect.Height -= 1;
                g.DrawRectangle(Pens.Black, rect);
            }
            g.Dispose();
            e.Graphics.DrawImage(m_bmpOffscreen, 0, 0);
            base.OnPaint(e);
        }

        /// <summary>
        /// Returns black whatever image is passed; OnPaint uses it as the colour key.
        /// </summary>
        private Color BackgroundImageColor(Image image)
        {
            return Color.Black;
        }

        #region OnMouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Capturing keeps mouse moves and the release coming to this control after the pointer
            // leaves it, so OnMouseMove can drop and restore the pushed look.
            this.Capture = true;
            m_bShowPushed = true;
            this.Invalidate();
            // Seeds the position that OnMouseMove compares against, so the first move after a
            // press is judged from the press point.
            m_pointPrevMouse = new Point(e.X, e.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.Capture = false;
            m_bShowPushed = false;
            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point pointMouse = new Point(e.X, e.Y);
            // Changes state only when the pointer crosses the client edge: entering shows pushed
            // and leaving clears it. Moves that stay inside or stay outside change nothing, and
            // the button state is not checked here.
            if (ClientRectangle.Contains(pointMouse) && !ClientRectangle.Contains(m_pointPrevMouse))
            {
                m_bShowPushed = true;
                this.Invalidate();
            }
            else if (!ClientRectangle.Contains(pointMouse) && ClientRectangle.Contains(m_pointPrevMouse))
            {
                m_bShowPushed = false;
                this.Invalidate();
            }
            m_pointPrevMouse = pointMouse;
        }
        #endregion

    }

    /// <summary>
    /// Toolbar button whose ImageIndex picks its image from the owning ToolStrip's ImageList when
    /// it is added; its Available flag decides whether PerformLayout shows it.
    /// </summary>
    public class ToolStripButton : ImageButton
    {
        /// <summary>
        /// Read once by ToolStripItemCollection.Add, so it must be set before the button is added;
        /// changing it later doesn't swap the image.
        /// </summary>
        private int     m_nImageIndex;
        /// <summary>
        /// Defaults to false, so PerformLayout keeps a button hidden until this is set true.
        /// </summary>
        private bool    m_bAvailable;

        public ToolStripButton()
        {
        }

        public int ImageIndex
        {
            get
            {
                return m_nImageIndex;
            }
            set
            {
                m_nImageIndex = value;
            }
        }
        public string ToolTipText
        {
            // The value is discarded; no tooltip is shown.
            set
            {
            }
        }
        public bool Available
        {
            get
            {
                return m_bAvailable;
            }
            set
            {
                m_bAvailable = value;
            }
        }
        /// <summary>
        /// Maps onto ImageButton.Pushed, so a checked button keeps the pushed look.
        /// </summary>
        public bool Checked
        {
            get
            {
                return Pushed;
            }
            set
            {
                Pushed = value;
            }
        }
    }

    /// <summary>
    /// Text box used as a toolbar label, 200 by 20 by default; like buttons, it needs Available set
    /// true before PerformLayout shows it.
    /// </summary>
    public class ToolStripLabel : TextBox
    {
        private bool m_bAvailable;

        public ToolStripLabel() : base()
        {
            Height = 20;
            Width = 200;
        }

        public bool Available
        {
            get
            {
                return m_bAvailable;
            }
            set
            {
                m_bAvailable = value;
            }
        }
    }

    public class ToolStripItemCollection : Control.ControlCollection
    {
        /// <summary>
        /// The constructor casts the owner to ToolStrip, so any other owner type makes the cast
        /// throw.
        /// </summary>
        private ToolStrip m_tsParent;

        public ToolStripItemCollection(Control owner)
            : base(owner)
        {
            m_tsParent = (ToolStrip)owner;
        }

        #region MethodPublic
        // necessary since Add and Remove in CE compact does not call OnLayout
        public override void Add(Control value)
        {
            ToolStripButton tsb = value as ToolStripButton;
            if (null != tsb)
            {
                if (null != m_tsParent.ImageList)
                {
                    tsb.Image = m_tsParent.ImageList.Images[tsb.ImageIndex];
                }
            }
            else
            {
                // Controls that are neither a ToolStripButton nor a ToolStripLabel are rejected
                // with an exception and not added.
                ToolStripLabel tsl = value as ToolStripLabel;
                if (null == tsl)
                    throw new Exception("No a valid member of ToolStripCollection");
            }
            // Every item starts at (2, 2); PerformLayout moves the items into their real places.
            value.Location = new System.Drawing.Point(2, 2);
            base.Add(value);
        }
        #endregion

    }

    /// <summary>
    /// Panel docked at the bottom, 240 by 23 by default. Items are not placed when added, so
    /// PerformLayout must be called after items are added or their Available flags change.
    /// </summary>
    public class ToolStrip : Panel
    {
        private ImageList               m_il;
        private ToolStripItemCollection m_container;

        public ToolStrip()
        {
            this.BackColor = Color.LightGray;
            m_il = null;
            m_container = new ToolStripItemCollection(this);
            this.Size = new Size(240, 23);
            this.Dock = DockStyle.Bottom;
        }
        #region MemberProperties

        public ImageList ImageList
        {
            get
            {
                return m_il;
            }
            set
            {
                m_il = value;
                // Adds 7 pixels to the image height; 16-pixel images give 23, the same as the
                // default height.
                this.Height = value.ImageSize.Height + (2 + 2 + 1 + 2);
            }
        }
        public bool ShowItemToolTips
        {
            // Accepts a value and discards it.
            set
            {
            }
        }
        public Size ImageScalingSize
        {
            // Accepts a value and discards it.
            set
            {
            }
        }
        public ToolStripItemCollection Items
        {
            get
            {
                return m_container;
            }
        }
        #endregion
        #region MethodPublic
        /// <summary>
        /// Places the available items in a row 2 pixels apart and hides the rest. In right-to-left
        /// mode they are placed leftward from the right, with the first item's right edge at x 478.
        /// </summary>
        public void PerformLayout()
        {
            // In right-to-left mode the running edge starts at 480, and each item's width plus 2
            // is subtracted before the item is placed. With 20-pixel buttons, left to right gives
            // 2, 24, 46; right to left gives 458, 436, 414.
            int left = 2;
            if (RTLHelp.RTL)
                left = 480;
            foreach (Control item in Items)
            {
                bool bAvailable;
                ToolStripButton tsb = item as ToolStripButton;
                if (null != tsb)
                {
                    bAvailable = tsb.Available;
                }
                else
                {
                    ToolStripLabel tsl = item as ToolStripLabel;
                    if (null != tsl)
                    {
                        bAvailable = tsl.Available;
                    }
                    else
                        bAvailable = false;
                }
                // Unavailable items, and any control of another type, are hidden and take no space
                // in the row.
                if (bAvailable)
                {
                    if (RTLHelp.RTL)
                        left -= item.Width + 2;
                    item.Left = left;
                    item.Top = 2;
                    if (!RTLHelp.RTL)
                        left += item.Width + 2;
                    item.Visible = true;
                }
                else
                    item.Visible = false;
            }
        }
        #endregion

        #region Overrides
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Draws a one-pixel black line across the top edge, separating the strip from the area
            // above it.
            e.Graphics.DrawLine(Pens.Black, ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Right, ClientRectangle.Top);
        }
        #endregion
        #region Methods Overridden
        /// <summary>
        /// With true, repaints only the items whose Available flag is set, then the strip; with
        /// false, only the strip is invalidated directly.
        /// </summary>
        public void Invalidate(bool bInvalidateChildren)
        {
            if (bInvalidateChildren)
            {
                foreach (Control item in Items)
                {
                    bool bAvailable;
                    ToolStripButton tsb = item as ToolStripButton;
                    if (null != tsb)
                    {
                        bAvailable = tsb.Available;
                    }
                    else
                    {
                        ToolStripLabel tsl = item as ToolStripLabel;
                        if (null != tsl)
                        {
                            bAvailable = tsl.Available;
                        }
                        else
                            bAvailable = false;
                    }
                    if (bAvailable)
                        item.Invalidate();
                }
            }
            base.Invalidate();
        }
        #endregion
    }


    public class ContextMenuStrip : ContextMenu
    {
        /// <summary>
        /// Returns the base MenuItems collection itself, so adding to Items adds menu entries.
        /// </summary>
        public Menu.MenuItemCollection Items
        {
            get
            {
                return MenuItems;
            }
        }
    }

    public class ToolStripMenuItem : MenuItem
    {
        private EventHandler     m_ehCECopy;

        /// <summary>
        /// Assigning adds the handler to the base Click event and remembers it for PerformClick;
        /// reading always gives null. Assigning twice leaves both handlers on Click, but
        /// PerformClick calls only the last one.
        /// </summary>
        public new EventHandler Click
        {
            get
            {
                return null;
            }
            set
            {
                m_ehCECopy = value;
                base.Click += value;
            }
        }

        /// <summary>
        /// Calls the remembered handler directly with a new empty EventArgs, without raising the
        /// base Click; Click must have been assigned first.
        /// </summary>
        public void PerformClick()
        {
            m_ehCECopy(this, new EventArgs());
        }
    }

    public class ToolStripSeparator : MenuItem
    {
        public ToolStripSeparator()
        {
            // A menu item whose text is "-" is shown as a separator line.
            Text = "-";
        }
    }

}
