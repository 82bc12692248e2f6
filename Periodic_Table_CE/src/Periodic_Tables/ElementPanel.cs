using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;

//
// Periodic Table Generic Element Panel
//
// This is a user control that is designed to be a graphical representation of the 
// periodic table of the elements. You are limited to choosing the type of elements you
// want to display ie: Real or Virtual not both.
//

namespace Periodic_Tables
{
	/// <summary>
	/// Summary description for ElementPanel.
	/// This is a user control that is designed to be a graphical representation of the 
	/// periodic table of the elements. You are limited to choosing the type of elements you
	/// want to display ie: Real or Virtual not both.
	/// </summary>
	public class ElementPanel : System.Windows.Forms.Control
	{
		/// <summary>
		/// The table is a grid of 10 rows by 19 columns. Every element, group and label position is
		/// a cell index in this grid.
		/// </summary>
		private const int cRows = 10;
		private const int cCols = 19;
		private const int cMinButtonSize = 22;
		private const int cCornerRadius = 4;
		/// <summary>
		/// Side of one square cell in pixels. SetSizes recomputes it, and every position is
		/// multiplied by it to get pixels.
		/// </summary>
		private int _Size = 0;
		private ElementCollection _Elements;
		private GroupCollection _Groups;
		private LabelCollection _Labels;
		private Point _WhichElement = new Point(0, 0);

		/// <summary>
		/// Zoom level of the hovered element. 1 means not zoomed; each timer tick adds 5, capped at
		/// 15, giving 1, 6, 11, 15. Each unit widens every side by 2 pixels.
		/// </summary>
		private int _ElementGrow = 1;

		private Bitmap _Table;
		private Bitmap _ImgBitmap = null;
		private System.Windows.Forms.Timer _Zoom;

		private Element _SelectedElement;
		private event ElementSelectedEventHandler _ElementSelectedClick;

		public ElementPanel()
		{
			_Elements = new ElementCollection();
			_Groups = new GroupCollection();
			_Labels = new LabelCollection();
			_Zoom = new Timer();
			// At 50 ms per tick, three ticks take the hovered element from 1 to full size.
			_Zoom.Interval = 50;
			_Zoom.Tick += new EventHandler(_Zoom_Tick);
			SetSizes();
			_Elements.Changed += new EventHandler(_Elements_Changed);
		}
		~ElementPanel()
		{
		}
		private void _Elements_Changed(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Paints straight onto the screen rather than invalidating, so only the enlarged tile is
		/// redrawn over what is already shown. Once at 15 the timer keeps running but draws
		/// nothing.
		/// </summary>
		private void _Zoom_Tick(object sender, EventArgs e)
		{
			if (_ElementGrow != 15)
			{
				_ElementGrow += 5;
				if (_ElementGrow > 15)
					_ElementGrow = 15;

				using (Graphics g = CreateGraphics())
				{
					DrawElement(g);
				}
			}
		}
		/// <summary>
		/// Allows you to get a reference to the ElementCollection.
		/// You can then add elements of type Element to the element panel.
		/// </summary>
		public ElementCollection Elements
		{
			get { return _Elements; }
		}
		/// <summary>
		/// Allows you to get a reference to the GroupCollection.
		/// You can then add groups of type Group to the element panel.
		/// </summary>
		public GroupCollection Groups
		{
			get { return _Groups; }
		}
		/// <summary>
		/// Allows you to get a reference to the LabelCollection.
		/// You can then add labels of type Label to the element panel.
		/// </summary>
		public LabelCollection Labels
		{
			get { return _Labels; }
		}
		/// <summary>
		/// ElementSelectedClick - returns a reference to the selected Element object.
		/// </summary>
		public event ElementSelectedEventHandler ElementSelectedClick
		{
			add { _ElementSelectedClick += value; }
			remove { _ElementSelectedClick -= value; }
		}

		// Render Portion

		/// <summary>
		/// Draws the client rect to the background
		/// and initializes the pen objects that will be
		/// needed to draw the text and graphics
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Null until the first resize has built the table bitmap.
			if (_Table != null)
				e.Graphics.DrawImage(_Table, 0, 0, ClientRectangle, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// This draws all the elements to background, and then 
		/// call the draw element routine to draw the selected
		/// element on top of the table.
		/// </summary>
		private void DrawTable()
		{
			if (_Table != null)
			{
				// Each resize allocates a bitmap the size of the control, so the previous one is
				// released first.
				_Table.Dispose();
				_Table = null;
			}

			_Table = new Bitmap(this.Width, this.Height);
			using (Graphics g = Graphics.FromImage(_Table))
			{
				g.FillRectangle(new SolidBrush(BackColor), ClientRectangle);

				int iCol, iRow;
				int iXPos, iYPos;
				Rectangle rcElement;
				Element oElement;

				for (iCol = 0; iCol < cCols; iCol++)
				{
					for (iRow = 0; iRow < cRows; iRow++)
					{
						iXPos = _Size * iCol;
						iYPos = _Size * iRow;
						rcElement = new Rectangle(iXPos, iYPos, _Size, _Size);
						// Returns the first element at this cell, so a second element with the
						// same position is never drawn.
						oElement = _Elements.Contains(iCol, iRow);
						if (oElement != null)
							DrawButton(g, rcElement, oElement.Color, oElement);
					}
				}

				for (int i = 0; i < _Groups.Count; i++)
				{
					if (_Groups[i].Visible)
					{
						int iGroupXPos, iGroupYPos;
						Rectangle rcGroup;
						iGroupXPos = _Size * _Groups[i].Position.X;
						iGroupYPos = _Size * _Groups[i].Position.Y;
						// A group banner spans three cells and is inset by cCornerRadius on every
						// side.
						rcGroup = new Rectangle(iGroupXPos, iGroupYPos, _Size * 3, _Size);
						rcGroup.Inflate(-cCornerRadius, -cCornerRadius);
						DrawButton(g, rcGroup, _Groups[i].Color, null);

						StringFormat format = new StringFormat();
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;

						Font Ionic = new Font(this.Font.Name, rcGroup.Height / 2.5F, FontStyle.Regular);
						g.DrawString(_Groups[i].Name, Ionic, new SolidBrush(Color.Black), rcGroup, format);
					}
				}

				for (int i = 0; i < _Labels.Count; i++)
				{
					if (_Labels[i].Visible)
					{
						int iLabelXPos, iLabelYPos;
						Rectangle rcLabel;
						iLabelXPos = _Size * _Labels[i].Position.X;
						iLabelYPos = _Size * _Labels[i].Position.Y;
						rcLabel = new Rectangle(iLabelXPos, iLabelYPos, _Size, _Size);

						StringFormat format = new StringFormat();
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;

						Font Ionic = new Font(this.Font.Name, rcLabel.Height / 2.5F, FontStyle.Regular);
						g.DrawString(_Labels[i].Name, Ionic, new SolidBrush(Color.Black), rcLabel, format);
					}
				}
			}
		}

		/// <summary>
		/// This is the element that gets drawn the bigger version
		/// that gets drawn to another bitmap, which gets then placed
		/// on top of hte table.
		/// </summary>
		/// <param name="g"></param>
		private void DrawElement(Graphics g)
		{
			// Nothing is drawn at zoom level 1; the table bitmap already shows the element.
			if (_SelectedElement != null && _ElementGrow != 1)
			{
				if (_ImgBitmap != null)
				{
					_ImgBitmap.Dispose();
					_ImgBitmap = null;
				}

				int XPos = _Size * _SelectedElement.Position.X;
				int YPos = _Size * _SelectedElement.Position.Y;
				Rectangle Loc = new Rectangle(XPos, YPos, _Size, _Size);
				// With _Size 33 and zoom 15 each side grows by 30, giving a 93 by 93 tile centred
				// on the cell.
				Loc.Inflate(_ElementGrow * 2, _ElementGrow * 2);

				_ImgBitmap = new Bitmap(Loc.Width, Loc.Height);
				Graphics graph = Graphics.FromImage(_ImgBitmap);
				try
				{
					DrawButton(graph, new Rectangle(0, 0, Loc.Width, Loc.Height), _SelectedElement.Color, _SelectedElement);
				}
				finally
				{
					if (graph != null)
						graph.Dispose();
				}
				// Shift the tile back inside the control with a 2 pixel margin. Left and top are
				// clamped last, so they win when the tile is larger than the control.
				if (Loc.Right > Width)
					Loc.Offset((Loc.Right - Width + 2) * -1, 0);
				if (Loc.Bottom > Height)
					Loc.Offset(0, (Loc.Bottom - Height + 2) * -1);
				if (Loc.Left < 0)
					Loc.X = 0;
				if (Loc.Top < 0)
					Loc.Y = 0;

				g.DrawImage(_ImgBitmap, Loc.Left, Loc.Top, this.ClientRectangle, GraphicsUnit.Pixel);


			}
		}

		#region zedit
		/// <summary>
		/// Draws the button which is the element on the table.
		/// Draws the background, then the text
		/// and then calls draw outer to create
		/// the border.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="rc"></param>
		/// <param name="clr"></param>
		/// <param name="ele"></param>
		private void DrawButton(Graphics g, Rectangle rc, Color clr, Element ele)
		{
			DrawBackground(g, rc, clr);
			if (ele != null)
				DrawText(g, rc, clr, ele);
			DrawOuterStroke(g, rc);
		}

		/// <summary>
		/// Displays the texts for an element 
		/// </summary>
		/// <param name="g"></param>
		/// <param name="rc"></param>
		/// <param name="clr"></param>
		/// <param name="ele"></param>
		void DrawText(Graphics g, Rectangle rc, Color clr, Element ele)
		{
			// Fonts for our button
			Font Symbol, Ionic, AtmNo, Weight;
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

			Symbol = new Font(this.Font.Name, rc.Height / 2.5F, FontStyle.Regular);
			// The asterisk in a symbol shows only at normal size. The name always drops it.
			string sym = (_ElementGrow == 1 ? ele.Symbol : ele.Symbol.Replace("*", ""));
			g.DrawString(sym,
						Symbol,
						new SolidBrush(Color.Black),
						rc,
						format);

			// Extra display for elements that are big enough
			if (rc.Height / cRows > 2)
			{
				// Reached only when rc.Height is at least 30, since integer division by cRows must
				// exceed 2. A 25 pixel cell shows only its symbol; zoomed to 85 pixels it also
				// shows number, weight and name.
				rc.Inflate(-2, -2);
				format.Alignment = StringAlignment.Far;
				format.LineAlignment = StringAlignment.Near;
				Weight = new Font(this.Font.Name, rc.Height / cRows, FontStyle.Regular);
				// Values of zero or less are not shown. The loader stores -1 for a blank weight or
				// number.
				if (ele.Weight > 0)
				{
					g.DrawString(ele.Weight.ToString(),
						Weight,
						new SolidBrush(Color.Black),
						rc,
						format);

				}

				format.Alignment = StringAlignment.Near;
				format.LineAlignment = StringAlignment.Near;
				AtmNo = new Font(this.Font.Name, rc.Height / cRows, FontStyle.Bold);
				if (ele.AtomicNo > 0)
				{
					g.DrawString(ele.AtomicNo.ToString(),
						AtmNo,
						new SolidBrush(Color.Black),
						rc,
						format);
				}

				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Far;
				Ionic = new Font(this.Font.Name, rc.Height / cRows, FontStyle.Bold);
				g.DrawString(ele.Name.Replace("*", ""),
					Ionic,
					new SolidBrush(Color.Black),
					rc,
					format);
			}
		}
		/// <summary>
		/// Draws the background for a element
		/// </summary>
		/// <param name="g"></param>
		/// <param name="rc"></param>
		/// <param name="clr"></param>
		void DrawBackground(Graphics g, Rectangle rc, Color clr)
		{
			// One pixel smaller, because DrawRectangle covers Width + 1 pixels. Fill and outline
			// then both stay inside rc.
			Rectangle rc2 = rc;
			rc2.Width--;
			rc2.Height--;
			g.FillRectangle(new SolidBrush(clr), rc2);
		}

		/// <summary>
		/// Border for elements
		/// </summary>
		/// <param name="g"></param>
		/// <param name="rc"></param>
		void DrawOuterStroke(Graphics g, Rectangle rc)
		{
			Rectangle rc2 = rc;
			rc2.Width--;
			rc2.Height--;
			g.DrawRectangle(new Pen(Color.Gray), rc2);
		}

		#endregion
		// Occurs when the ElementPanel loses focus.

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			_SelectedElement = null;
			Invalidate();
		}

		/// <summary>
		/// If the form resizes we need to redraw everything
		/// so we call DrawTable and that creates the background image to draw on.
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			int wh = 0;
			// 418 by 220 is 22 times 19 by 22 times 10, so a cell is never smaller than 22 pixels.
			if (Width < 418) Width = 418;
			if (Height < 220 + wh) Height = 220 + wh;
			// SetSizes must run before DrawTable, which reads _Size.
			SetSizes();
			DrawTable();
			Invalidate();
		}

		/// <summary>
		/// If you move the mouse through the elements and you need
		/// to create an animation for the selected element.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Integer division maps a pixel to its cell. With _Size 33, x = 70 is column 2.
			int x = Convert.ToInt32(e.X / _Size);
			int y = Convert.ToInt32(e.Y / _Size);
			Element ele = _Elements.Contains(x, y);
			bool bUpdate = false;

			if (ele != null)
			{
				if (ele != _SelectedElement)
				{
					// A newly hovered element restarts its zoom from 1. The redraw covers the
					// previous enlarged tile with the plain table.
					_ElementGrow = 1;
					_Zoom.Enabled = true;
					if (_ElementGrow == 1)
						bUpdate = true;
				}
				_SelectedElement = ele;
			}
			else
			{
				// Over an empty cell, repaint only if an enlarged tile is still showing.
				if (_ElementGrow != 1)
					bUpdate = true;
				_Zoom.Enabled = false;
				_ElementGrow = 1;
				_SelectedElement = null;
			}
			if (bUpdate)
				InternalInvalidate();
		}
		/// <summary>
		/// Draws the table and then the tile at once, in that order, instead of waiting for
		/// OnPaint.
		/// </summary>
		private void InternalInvalidate()
		{
			using (Graphics g = CreateGraphics())
			{
				if (_Table != null)
					g.DrawImage(_Table, 0, 0, ClientRectangle, GraphicsUnit.Pixel);
				DrawElement(g);
			}
		}

		/// <summary>
		/// If you click on an element in the panel the Click event
		/// is set and the selected element is returned to the calling class.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			// Reports the element last hovered. This is null after the mouse leaves the elements
			// or focus is lost.
			if (_SelectedElement != null && _ElementSelectedClick != null)
			{
				_ElementSelectedClick(this, new ElementSelectedEventArgs(_SelectedElement));

			}
		}

		#region Helper Functions for drawing

		/// <summary>
		/// Calculates the size of an individual element
		/// make sure that if the form gets resized that
		/// the element sizes are being adjusted acordinaly,
		/// so that the table can be scaled.
		/// </summary>
		private void SetSizes()
		{
			int w, h;
			// Example: 638 by 455 gives w = 33 and h = 45, so _Size = 33 and the grid fits the
			// narrower dimension.
			w = this.Width / cCols;
			h = this.Height / cRows;

			_Size = (w < h) ? w : h;
		}

		#endregion

		/// <summary>
		/// Draws the Table to the background, and then 
		/// calls an invalidate which causes a onPaint event.
		/// </summary>
		public void DoUpdate()
		{
			// Rebuilds the table bitmap from the current collections, so call it after changing
			// them.
			DrawTable();
			Invalidate();
		}
	}
}
