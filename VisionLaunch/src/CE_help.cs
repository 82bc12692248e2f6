/*
 * Supplies shared drawing objects plus simple toolbar and menu controls built on basic Windows
 * Forms types. Pens, Brushes, SystemBrushes and SystemPens each create fixed-colour objects once,
 * in a static constructor, and hand out those same instances, so callers must not dispose them.
 * ImageButton paints its image, or a greyscale copy when disabled, into an offscreen bitmap and
 * tracks the mouse to draw a pushed look. ToolStrip holds ToolStripButton and ToolStripLabel items
 * through ToolStripItemCollection, which loads each button's image from the strip's ImageList on
 * Add; PerformLayout then places the available items in one row.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace VisionLaunch
{
    /// <summary>
    /// Inside this namespace this class takes precedence over System.Drawing.Pens, so an
    /// unqualified Pens.Black in this file, as in ImageButton.OnPaint, resolves here.
    /// </summary>
    public static class Pens
    {
        static System.Drawing.Pen m_penBlack;
        static System.Drawing.Pen m_penLightGrey;
        static System.Drawing.Pen m_penWhite;

        /// <summary>
        /// Runs once, before the first property access, so every caller shares the same three pens.
        /// </summary>
        static Pens()
        {
            m_penBlack = new System.Drawing.Pen(System.Drawing.Color.Black);
            m_penLightGrey = new System.Drawing.Pen(System.Drawing.Color.LightGray);
            m_penWhite = new System.Drawing.Pen(System.Drawing.Color.White);
        }

        public static System.Drawing.Pen Black
        {
            get { return m_penBlack; }
        }

        public static System.Drawing.Pen LightGray
        {
            get { return m_penLightGrey; }
        }

        public static System.Drawing.Pen White
        {
            get { return m_penWhite; }
        }
    }

    public static class Brushes
    {
        static System.Drawing.Brush m_brushBlack;
        static System.Drawing.Brush m_brushYellow;
        static System.Drawing.Brush m_brushLightGrey;
        static System.Drawing.Brush m_brushWhite;

        static Brushes()
        {
            m_brushBlack = new System.Drawing.SolidBrush(Color.Black);
            m_brushYellow = new System.Drawing.SolidBrush(Color.Yellow);
            m_brushLightGrey = new System.Drawing.SolidBrush(Color.LightGray);
            m_brushWhite = new System.Drawing.SolidBrush(Color.White);
        }

        public static System.Drawing.Brush Black
        {
            get { return m_brushBlack; }
        }

        public static System.Drawing.Brush Yellow
        {
            get { return m_brushYellow; }
        }

        public static System.Drawing.Brush LightGray
        {
            get { return m_brushLightGrey; }
        }

        public static System.Drawing.Brush White
        {
            get { return m_brushWhite; }
        }
    }

    /// <summary>
    /// Uses fixed colours rather than the live system colour settings: caption and highlight are
    /// both blue, and caption text is white.
    /// </summary>
    public static class SystemBrushes
    {
        static System.Drawing.Brush m_brushActiveCaption;
        static System.Drawing.Brush m_brushActiveCaptionText;
        static System.Drawing.Brush m_brushHighlight;

        static SystemBrushes()
        {
            m_brushActiveCaption = new System.Drawing.SolidBrush(Color.Blue);
            m_brushActiveCaptionText = new System.Drawing.SolidBrush(Color.White);
            m_brushHighlight = new System.Drawing.SolidBrush(Color.Blue);
        }

        public static System.Drawing.Brush ActiveCaption
        {
            get { return m_brushActiveCaption; }
        }

        public static System.Drawing.Brush ActiveCaptionText
        {
            get { return m_brushActiveCaptionText; }
        }

        public static System.Drawing.Brush Highlight
        {
            get { return m_brushHighlight; }
        }
    }

    /// <summary>
    /// Pen counterparts of SystemBrushes, with the same fixed colours.
    /// </summary>
    public static class SystemPens
    {
        static System.Drawing.Pen m_penActiveCaption;
        static System.Drawing.Pen m_penActiveCaptionText;
        static System.Drawing.Pen m_penHighlight;

        static SystemPens()
        {
            m_penActiveCaption = new System.Drawing.Pen(Color.Blue);
            m_penActiveCaptionText = new System.Drawing.Pen(Color.White);
            m_penHighlight = new System.Drawing.Pen(Color.Blue);
        }

        public static System.Drawing.Pen ActiveCaption
        {
            get { return m_penActiveCaption; }
        }

        public static System.Drawing.Pen ActiveCaptionText
        {
            get { return m_penActiveCaptionText; }
        }

        public static System.Drawing.Pen Highlight
        {
            get { return m_penHighlight; }
        }
    }

    /// <summary>
    /// Button that draws an image on a flat face and shows a pressed look while held or while
    /// Pushed is set.
    /// </summary>
    public class ImageButton : Control
    {
        private Image m_image;
        /// <summary>
        /// Greyscale copy built by the Image setter and drawn instead of m_image when the control
        /// is disabled.
        /// </summary>
        private Bitmap m_imageGrey;
        /// <summary>
        /// Transient pushed look driven by the mouse, kept apart from the persistent m_bPushed; the
        /// button looks pushed if either is true.
        /// </summary>
        private bool m_bShowPushed;
        private bool m_bPushed;
        /// <summary>
        /// Created at the ClientSize of the first paint and reused by every later paint.
        /// </summary>
        private Bitmap m_bmpOffscreen;
        /// <summary>
        /// Last mouse position, which OnMouseMove uses to detect a crossing of the client edge.
        /// </summary>
        private Point m_pointPrevMouse;

        public ImageButton()
        {
            m_bShowPushed = false;
            m_bPushed = false;
            // Default size until an image is assigned, which resizes the button to fit it.
            Size = new Size(20, 20);
        }

        /// <summary>
        /// Left empty so the background is not erased before OnPaint; OnPaint covers the whole
        /// client area from the offscreen bitmap, which avoids flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {}

        public Image Image
        {
            get { return m_image; }
            set
            {
                m_image = value;
                // Adds 2 pixels on each side, so a 16x16 image gives a 20x20 button, with room for
                // the 1-pixel pushed offset and the frame.
                Size = new Size(m_image.Width + 4, m_image.Height + 4);
                m_imageGrey = new Bitmap(value);
                Rectangle rect = new Rectangle(0, 0, m_imageGrey.Width, m_imageGrey.Height);
                // Locking as 24bpp RGB gives a buffer of 3 bytes per pixel in B, G, R order,
                // whatever the source pixel format is.
                System.Drawing.Imaging.BitmapData bmpData = m_imageGrey.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

                IntPtr pImageBits = bmpData.Scan0 ;
                // Stride covers any padding at the end of each row, so the copy includes that
                // padding; for example, width 5 gives 15 pixel bytes and a stride of 16.
                int nTotalBytes = bmpData.Stride * m_imageGrey.Height;
                byte[] abImage = new byte[nTotalBytes];
                System.Runtime.InteropServices.Marshal.Copy(pImageBits, abImage, 0, nTotalBytes);

                // Walks each row in 3-byte BGR steps and converts each pixel to grey. The
                // weights add up to 256, so white stays 255. Stride padding bytes at the end of
                // each row are skipped.
                for (int nRow = 0; nRow < m_imageGrey.Height; nRow++)
                {
                    for (int i = nRow * bmpData.Stride; i < nRow * bmpData.Stride + m_imageGrey.Width * 3; i += 3)
                    {
                        // Pure red (B 0, G 0, R 255) gives 255*77 = 19635, and 19635/256 = 76, so
                        // red becomes a dark grey.
                        int nSum = (abImage[i + 2] * 77) + (abImage[i + 1] * 151) + (abImage[i] * 28);
                        abImage[i + 2] = abImage[i + 1] = abImage[i] = (byte)(nSum / 256);
                    }
                }

                // The grey bytes must be copied back before UnlockBits commits the buffer to the
                // bitmap.
                System.Runtime.InteropServices.Marshal.Copy(abImage, 0, pImageBits, nTotalBytes);
                m_imageGrey.UnlockBits(bmpData);
            }
        }

        /// <summary>
        /// Persistent state set by callers such as ToolStripButton.Checked; the mouse handlers
        /// never change it, and setting it does not repaint.
        /// </summary>
        public bool Pushed
        {
            get { return m_bPushed; }
            set { m_bPushed = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_bmpOffscreen == null)
            {
                m_bmpOffscreen = new Bitmap(ClientSize.Width, ClientSize.Height);
            }
            // Everything is drawn offscreen first and copied to the screen in one DrawImage, so a
            // half-drawn button is never shown.
            Graphics g = Graphics.FromImage(m_bmpOffscreen);
            g.Clear(BackColor);

            Brush brushClient;
            // A pushed or held button gets a white face; otherwise the face matches the parent's
            // background, so the button needs a Parent before it paints.
            if (m_bShowPushed || m_bPushed)
                brushClient = new System.Drawing.SolidBrush(Color.White);
            else
                brushClient = new System.Drawing.SolidBrush(Parent.BackColor);

            g.FillRectangle(brushClient, ClientRectangle);
            brushClient.Dispose();

            Image image;
            // Both images are null until Image is set, and then only the face and frame are drawn.
            if (Enabled)
                image = m_image;
            else
                image = m_imageGrey;

            if (image != null)
            {
                Rectangle r;
                // Centres the image; with the size set by the Image setter, (20-16)/2 gives a
                // 2-pixel inset.
                int x = (Width - image.Width) / 2;
                int y = (Height - image.Height) / 2;
                // Shifts the image 1 pixel right and down so it looks pressed.
                if (m_bShowPushed || m_bPushed)
                {
                    r = new Rectangle(x + (+1), y + (+1), image.Width, image.Height);
                }
                else
                {
                    r = new Rectangle(x, y, image.Width, image.Height);
                }
                System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes();
                // A low and high key of the same colour make every pixel of exactly that colour,
                // black here, transparent, so the face shows through.
                imageAttributes.SetColorKey(BackgroundImageColor(image), BackgroundImageColor(image));
                g.DrawImage(image, r, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
                imageAttributes.Dispose();
            }
            if (m_bShowPushed || m_bPushed)
            {
                // The frame is 1 pixel smaller because DrawRectangle draws the right and bottom
                // edges at x+width and y+height, which would fall just outside the client area.
                Rectangle r = ClientRectangle;
                r.Width -= 1;
                r.Height -= 1;
                g.DrawRectangle(Pens.Black, r);
            }
            g.Dispose();
            e.Graphics.DrawImage(m_bmpOffscreen, 0, 0);
            base.OnPaint(e);
        }

        /// <summary>
        /// Always black, so black is the transparent key for every image.
        /// </summary>
        Color BackgroundImageColor(Image image)
        {
            return Color.Black;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Capturing the mouse keeps move and up events coming to this button after the pointer
            // leaves it, so OnMouseMove can clear the pushed look and OnMouseUp always ends it.
            Capture = true;
            m_bShowPushed = true;
            Invalidate();
            // Seeds the previous position so the first move is compared against the press point.
            m_pointPrevMouse = new Point(e.X, e.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Releasing ends the transient look only; m_bPushed keeps its value.
            Capture = false;
            m_bShowPushed = false;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point pointMouse = new Point(e.X, e.Y);
            // Repaints only when the client edge is crossed between the previous and current
            // positions: moving in sets the pushed look and moving out clears it, while moves that
            // stay inside or outside cause no repaint.
            if (ClientRectangle.Contains(pointMouse) &&
                !ClientRectangle.Contains(m_pointPrevMouse))
            {
                m_bShowPushed = true;
                Invalidate();
            }
            else if (!ClientRectangle.Contains(pointMouse) &&
                ClientRectangle.Contains(m_pointPrevMouse))
            {
                m_bShowPushed = false;
                Invalidate();
            }
            m_pointPrevMouse = pointMouse;
        }
    }

    /// <summary>
    /// Toolbar button whose image is chosen by ImageIndex from the owning ToolStrip's ImageList,
    /// and whose Checked state is the base Pushed state.
    /// </summary>
    public class ToolStripButton : ImageButton
    {
        /// <summary>
        /// Read by ToolStripItemCollection.Add, so it must be set before the button is added for
        /// the right image to be loaded.
        /// </summary>
        private int m_nImageIndex;
        /// <summary>
        /// Defaults to false, so a new button stays hidden after ToolStrip.PerformLayout until
        /// Available is set to true.
        /// </summary>
        private bool m_bAvailable;

        public ToolStripButton()
        {
        }

        public int ImageIndex
        {
            set { m_nImageIndex = value; }
            get { return m_nImageIndex; }
        }

        public string ToolTipText
        {
            set {;}
        }
        public bool Available
        {
            get { return m_bAvailable; }
            set { m_bAvailable = value; }
        }

        /// <summary>
        /// Setting Checked does not repaint; ToolStrip.Invalidate(true) repaints the available
        /// items.
        /// </summary>
        public bool Checked
        {
            get { return Pushed;}
            set { Pushed = value; }
        }
    }

    /// <summary>
    /// Text box used as a toolbar label, 200 pixels wide and 20 high by default.
    /// </summary>
    public class ToolStripLabel : TextBox
    {
        /// <summary>
        /// Defaults to false, so a new label is hidden by PerformLayout until Available is set.
        /// </summary>
        private bool m_bAvailable;

        public ToolStripLabel()
        {
            this.Height = 20;
            this.Width = 200;
        }

        public bool Available
        {
            get { return m_bAvailable; }
            set { m_bAvailable = value; }
        }
    }

    /// <summary>
    /// Item collection of a ToolStrip that accepts only ToolStripButton and ToolStripLabel
    /// controls.
    /// </summary>
    public class ToolStripItemCollection : ControlCollection
    {
        private ToolStrip m_tsParent;

        public ToolStripItemCollection(Control owner)
            : base(owner)
        {
            // The owner must be a ToolStrip; any other control makes this cast throw
            // InvalidCastException.
            m_tsParent = (ToolStrip)owner;
        }

        public override void Add(Control value)
        {
            if (value as ToolStripButton != null)
            {
                // The image is loaded only when the strip already has an ImageList, so ImageList
                // must be assigned before items are added; an ImageIndex outside the list makes
                // the indexer throw.
                if (m_tsParent.ImageList != null)
                {
                    ((ToolStripButton)value).Image = m_tsParent.ImageList.Images[((ToolStripButton)value).ImageIndex];
                }
            }
            else if (value as ToolStripLabel == null)
            {
                // Any other control type is rejected before it joins the collection.
                throw new Exception("No a valid member of ToolStripCollection");
            }

            // Every item starts at (2,2); PerformLayout sets the real positions.
            value.Location = new Point (2,2);
            base.Add(value);
        }
    }

    /// <summary>
    /// Panel docked to the bottom of its parent, with a grey background and a black top line, that
    /// places its items in one row.
    /// </summary>
    public class ToolStrip : Panel
    {
        ImageList m_il;
        private ToolStripItemCollection m_container;

        public ToolStrip()
        {
            this.BackColor = System.Drawing.Color.LightGray;
            m_il = null;
            m_container = new ToolStripItemCollection(this);
            this.Size = new Size(240, 23);
            this.Dock = System.Windows.Forms.DockStyle.Bottom;
        }

        public ImageList ImageList
        {
            get { return m_il; }
            set 
            { 
                m_il = value ;
                // The strip's height follows the image height plus 7 pixels, so 16-pixel images
                // give 23, the same as the default height.
                this.Height = value.ImageSize.Height + 7;
            }
        }

        public bool ShowItemToolTips
        {
            set {;}
        }

        public Size ImageScalingSize
        {
            set {;}
        }

        public ToolStripItemCollection Items
        {
            get { return m_container; }
        }

        /// <summary>
        /// Must be called after Available changes. Hidden items take up no space. In right-to-left
        /// mode, items are placed leftward from the right, with the first item's right edge at x 478.
        /// </summary>
        new public void PerformLayout()
        {
            int nPos = 2;
            // 480 assumes a 480-pixel-wide screen; each item is placed with a 2-pixel margin
            // to its right.
            if (RTLHelp.RTL)
                nPos = 480;

            bool bAvailable;
            foreach (System.Windows.Forms.Control Item in Items)
            {
                // Anything other than a button or a label counts as unavailable and is hidden.
                if (Item as ToolStripButton != null)
                    bAvailable = ((ToolStripButton)Item).Available;
                else if (Item as ToolStripLabel != null)
                    bAvailable = ((ToolStripLabel)Item).Available;
                else
                    bAvailable = false;
                    
                if (bAvailable)
                {
                    // In right-to-left mode the position moves left before an item is placed;
                    // left-to-right places the item and then advances. With widths 20 and 200,
                    // left-to-right gives lefts of 2 and 24, and right-to-left gives 480-22 = 458,
                    // then 458-202 = 256.
                    if (RTLHelp.RTL)
                        nPos -= Item.Width + 2;
                    Item.Left = nPos;
                    Item.Top = 2;
                    if(!RTLHelp.RTL)
                        nPos += Item.Width + 2;
                             
                    Item.Visible = true;
                }
                else
                    Item.Visible = false;
            }
        }

        /// <summary>
        /// Draws a black line along the top edge, which separates the strip from the content above
        /// it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawLine(Pens.Black, this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Right, this.ClientRectangle.Top);
        }

        /// <summary>
        /// With true, repaints the available items as well as the strip; hidden items are skipped.
        /// </summary>
        public void Invalidate(bool bInvalidateChildren)
        {
            if (bInvalidateChildren)
            {
                bool bAvailable;
                foreach (Control Item in Items)
                {
                    if (Item as ToolStripButton != null)
                        bAvailable = ((ToolStripButton)Item).Available;
                    else if (Item as ToolStripLabel != null)
                        bAvailable = ((ToolStripLabel)Item).Available;
                    else
                        bAvailable = false;
                    if(bAvailable)
                        Item.Invalidate();
                }
            }
            base.Invalidate();
        }

    }

    /// <summary>
    /// Gives ContextMenu an Items property that returns its MenuItems collection.
    /// </summary>
    public class ContextMenuStrip : ContextMenu
    {
        public new MenuItemCollection Items
        {
            get { return MenuItems; }
        }
    }

    public class ToolStripMenuItem : MenuItem
    {
        private EventHandler m_ehCECopy;
        /// <summary>
        /// Because Click is a property here, both "item.Click = h" and "item.Click += h" go through
        /// the setter, since += becomes set(null + h). The handler is subscribed to the base Click
        /// event, and only the most recent one is kept for PerformClick.
        /// </summary>
        new public EventHandler Click
        {
            get { return null; }
            set { m_ehCECopy = value; base.Click += value; }
        }

        public void PerformClick()
        {
            // Calls the stored handler directly, without raising the base Click event for other
            // subscribers.
            m_ehCECopy(this, new EventArgs());
        }
    }

    public class ToolStripSeparator : MenuItem
    {
        public ToolStripSeparator()
        {
            // A menu item whose text is "-" is shown as a separator line rather than as a
            // selectable item.
            this.Text = "-";
        }
    }
}
