/*
 * Draws a single reading as a row or column of repeated icons, a solid bar, or a run of blocks,
 * together with user-placed text labels, divider lines and a selection highlight. The owning
 * ViewPictogram supplies the orientation, display mode, axis scale and current mode, and it
 * receives clicks and label menu actions. Drawing goes into an off-screen bitmap that RedrawAll
 * rebuilds in a fixed order: layout rectangles, clear, scale the icon, graph, dividers, labels,
 * highlight. OnPaint only copies that bitmap to the screen. DoPrinting reuses the same draw
 * methods on a printer Graphics and shifts each coordinate by the control's Location. Labels keep
 * positions proportional to the control size, so they follow resizes, and GetLabelsForSaving turns
 * them into text lines.
 */
namespace EasySense_Software
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Windows.Forms;
	using System.Collections;
	using System.Globalization;
	using System.ComponentModel;
	using System.Text;
	using JalreNex;

	public class ViewSubPictogram : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Margins in pixels between the control edge and _ImageArea, which UpdateImageRect
		/// applies. With a 400x64 control they give an image area at (10,2) of size 380x60.
		/// </summary>
		private const int SIDE_OFFSET			= 10;
		private const int BOTTOM_OFFSET			= 2;
		private const int TOP_OFFSET			= 2;
		private const int IMAGE_ICON_SIZE		= 64;
		/// <summary>
		/// Bars and blocks take this fraction of the image area's cross dimension and are centred
		/// in it. A 60-pixel-high area gives 42-pixel bars.
		/// </summary>
		private const float BAR_GRAPH_RATIO		= 0.7f;
		private const int TITLE_IMAGE_SPACING	= 10;

		private ViewPictogram			_Parent;
		/// <summary>
		/// Off-screen buffer and the Graphics that draws into it. ClearSurface replaces both, and
		/// DoPrinting points _g at the printer for the length of a print.
		/// </summary>
		private Bitmap					_SurfaceBmp;
		private Graphics				_g;
		private Image					_OriginalImage, _ScaledImage;
		/// <summary>
		/// Width divided by height of the channel image, held at a minimum of 1 by CalcAspectRatio.
		/// </summary>
		private float					_ImageAspectRatio;

		// Graph data
		private string				_Units			= "";
		/// <summary>
		/// Number of icons or blocks drawn, or the bar length in axis units. ShowReading sets it,
		/// and it is compared against the parent's axis maximum.
		/// </summary>
		private int 				_CurrentArbValue;
		private float				_CurrentRealValue;
		private int 				_Decimals;

		// Graph area
		private Rectangle			_ImageArea;
		private string				_Title			= "";
		private	Rectangle			_TitleArea, _TitleHotspot;
		private Font				_TitleFont;
		private Brush				_TitleBrush;

		private Color				_OriginalColor;
		private bool				_DrawTopDivider		= true;
		private bool				_DrawBottomDivider	= true;
		private bool				_TitleOn = true;

		private bool				_Selected = false;
		/// <summary>
		/// Gap left before each icon by the last pictogram draw, so that the icons spread across
		/// the whole image area.
		/// </summary>
		private int					_DeadSpaceOffset;

		private ContextMenu			_OptionsContextMenu;
		private bool				_ContextMenuIsOpen = false;
		private bool				_Printing = false;

		private string[]			_FileFilters = { "*.ico", "*.png", "*.jpg" };
		private Color				_HighlightColor = Color.Azure;
		/// <summary>
		/// Pixels added between consecutive blocks in block graph mode.
		/// </summary>
		private int					_BlockSpacing = 20;

		private Pen					_BarGraphOutLine = new Pen(Color.Black);
		private Brush				_BarGraphFill    = Brushes.Red;
		private bool				_DisplayChannelData = true;
		private Color 			_ChannelColor = Color.Red;
		private SizeF				_ActualTitleSize;
		private SolidBrush			_BarGraphBrush = new SolidBrush(Color.Red);

		private LabelDetailsCollection	_Labels = new LabelDetailsCollection();
		/// <summary>
		/// Label hit by the last right-click. ModifyLabel, RemoveLabel and MoveLabel act on it.
		/// </summary>
		private LabelDetails			_SelectedLabel;

		private Color[]		_BarBlendColors = new Color[11]{Color.FromArgb(43, 85, 255), Color.FromArgb(63, 101, 255), Color.FromArgb(84, 118, 255),
															Color.FromArgb(106, 135, 255), Color.FromArgb(127, 153, 255), Color.FromArgb(149, 170, 255),
															Color.FromArgb(170, 187, 255), Color.FromArgb(191, 204, 255), Color.FromArgb(213, 221, 255),
															Color.FromArgb(234, 238, 255), Color.FromArgb(255, 255, 255)};

		private float[]		_BarBlendPositions = new float[11] {0f, 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f};
		private bool 		_HighLightOn = false;

		private bool				_DisableAddText;
		private PictogramDisplay	_PictogramDisplayMode;

		private System.ComponentModel.IContainer components;

		public enum PictogramDisplay  { SingleLine, MultiLine }

		public PictogramDisplay PictogramDisplayMode
		{
			get { return _PictogramDisplayMode; }
			set { _PictogramDisplayMode = value; }
		}

		public Image ChannelImage
		{
			get { return this._OriginalImage; }
			set
			{
				// Order matters here. The aspect ratio and layout rectangles must be current
				// before ScaleImage sizes the thumbnail. A null image makes CalcAspectRatio throw.
				_OriginalImage = value;
				CalcAspectRatio();
				UpdateTitleRect();
				UpdateImageRect();
				ScaleImage();
			}
		}

		public int  PictogramWidth
		{
			// Stays 0 until ScaleImage has produced a thumbnail.
			get { return (_ScaledImage != null) ? _ScaledImage.Width : 0; }
		}

		public Rectangle ImageArea
		{
			get { return _ImageArea; }
		}

		public bool ShowTopDivider
		{
			set { _DrawTopDivider = value;	}
			get { return _DrawTopDivider; }
		}

		public bool ShowBottomDivider
		{
			set { _DrawBottomDivider = value; }
			get { return _DrawBottomDivider; }
		}

		public string Title 
		{
			set { this._Title = value; }
			get { return (_Title != null) ? _Title : ""; }
		}

		public Brush TitleBrush
		{
			get { return _TitleBrush; }
		}

		public Font TitleFont
		{
			get { return _TitleFont; }
		}

		public int	 CurrentArbValue
		{
			get { return this._CurrentArbValue; }
			set{ _CurrentArbValue = value; }
		}

		public float CurrentRealValue
		{
			get { return _CurrentRealValue; }
			set { _CurrentRealValue = value; }
		}

		public int DecimalPlaces
		{
			get { return _Decimals; }
			set{ _Decimals = value; }
		}

		public string Units
		{
			get { return _Units; }
			set{ _Units = value; }
		}

		public bool PictogramSelected
		{
			get { return _Selected; }
			set
			{
				// Only the highlight flag changes. The redraw then paints or omits the blue
				// border, and _Selected is updated afterwards.
				if (value == true)
				{
					HighlightOn(true);
					RedrawAll();
					_Selected = true;
				}
				else if (value == false)
				{
					HighlightOn(false);
					RedrawAll();
					_Selected = false;
				}
			}
		}

		public int DeadSpaceOffset
		{
			get { return _DeadSpaceOffset; }
		}

		public bool ContextMenuIsOpen
		{
			get { return _ContextMenuIsOpen; }
		}

		public Color GraphSurfaceColor
		{
			set 
			{ 
				// ClearSurface fills the buffer with BackColor, so the new colour appears on the
				// next RedrawAll.
				this.BackColor = value;
				_OriginalColor = value;
			}
		}

		public bool DividersOn
		{
			set
			{
				_DrawTopDivider = value;
				_DrawBottomDivider = value;
			}
		}

		public bool TitleOn
		{
			get { return _TitleOn; }
			set { _TitleOn = value; }
		}

		public Image PrintImage
		{
			// The screen buffer as last drawn, not the output of DoPrinting.
			get { return _SurfaceBmp; }
		}

		public Color ChannelColor
		{
			get { return _ChannelColor; }
			set
			{
				_ChannelColor = value;
				// A new brush is built on each change. All bar and block fills use _BarGraphBrush.
				_BarGraphBrush = new SolidBrush(_ChannelColor);
			}
		}

		public void DisableAddText(bool State)
		{
			_DisableAddText = State;
		}

		public ViewSubPictogram(ViewPictogram Parent)
		{
			// Set first: Mono scales the control (OnResize, which reads _Parent) in InitializeComponent.
			_Parent = Parent;
			// After InitializeComponent the title takes the control's own font and a black brush.
			// DrawLabels also uses that brush for label text.
			InitializeComponent();

			_TitleFont= this.Font;
			_TitleBrush = Brushes.Black;

			_OriginalColor = this.BackColor;
			// Double buffering avoids flicker when the bitmap is copied in OnPaint.
			this.DoubleBuffered = true;
			this.MouseClick +=new MouseEventHandler(ViewSubPictogram_MouseClick);
		}

		public void ClearControlSurface()
		{
			ClearSurface();
		}

		private void ClearSurface()
		{
			//<! Clears internal buffer
			try
			{
				// A new bitmap sized to the control is made on each redraw. A zero width or height
				// makes the Bitmap constructor throw. The empty catch then leaves the previous
				// bitmap and _g in place.
				GC.Collect();
				_SurfaceBmp = new Bitmap(this.Width, this.Height);
				_g = Graphics.FromImage(_SurfaceBmp);
				_g.Clear(this.BackColor);
			}
			catch {}
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			//<! Called when control is forced to update and refresh
			base.OnPaint(e);
			UpdateTitleRect();
			UpdateImageRect();
			// Nothing is drawn here. Changes made through properties such as Title or DividersOn
			// stay invisible until RedrawAll rebuilds _SurfaceBmp.
			if (_SurfaceBmp != null) e.Graphics.DrawImage(_SurfaceBmp, 0, 0);
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize (e);
			// Only the layout rectangles are updated. The buffer keeps its old size until the next
			// RedrawAll.
			UpdateTitleRect();
			UpdateImageRect();
		}

		public override void Refresh()
		{
			base.Refresh();
			// base.Refresh repaints the old buffer first. RedrawAll then rebuilds the buffer and
			// invalidates again.
			RedrawAll();
		}

		private void UpdateTitleRect()
		{
			_TitleArea.Location = new Point(0, 0);
			_TitleHotspot.Location = _TitleArea.Location;

			//<! Calc shape of class related to orentation
			if (_Parent.GraphOrientation == ViewPictogram.Orientation.Horizontal)
			{
				_TitleArea.Size = new Size(this.Width, (this.Height / 20) + 7);
				_TitleHotspot.Size = new Size(_TitleArea.Width / 4, _TitleArea.Height);
			}
			else
			{
				_TitleArea.Size = new Size(this.Width, this.Height / 40);
				_TitleHotspot.Size = new Size(_TitleArea.Width, _TitleArea.Height);
			}
		}

		private void UpdateImageRect()
		{

			_ImageArea.Location = new Point(SIDE_OFFSET, TOP_OFFSET);
			_ImageArea.Size = new Size(this.Width - (SIDE_OFFSET * 2), this.Height - (BOTTOM_OFFSET + TOP_OFFSET));
		}

		private bool AbortThumbnail()
		{
			// Callback that GetThumbnailImage requires. Returning false means thumbnail creation
			// is never cancelled.
			return false;
		}

		private void CalcAspectRatio()
		{
			_ImageAspectRatio = (float)_OriginalImage.Size.Width / _OriginalImage.Size.Height;
			// Portrait images (ratio below 1) are treated as square, so the scale methods size
			// them by their width alone.
			if (_ImageAspectRatio < 1) _ImageAspectRatio = 1;
		}

		private void ScaleImage()
		{
			// The orientation chooses which axis maximum divides the image area into icon slots.
			if (_Parent.GraphOrientation == ViewPictogram.Orientation.Horizontal)
			{
				ScaleHorzImage();
			}
			else
			{
				ScaleVertImage();
			}
		}

		private void ScaleHorzImage()
		{
			int NewWidth, NewHeight;
			Image.GetThumbnailImageAbort Callback;

			// With an empty image area the unscaled original is used, which keeps PictogramWidth
			// meaningful.
			if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0))
			{
				_ScaledImage = _OriginalImage;
				return;
			}

			// Each icon gets an equal share of the width. Example: width 380 and XaxisScaleMax 10
			// give 38. With ratio 1 the height is 38, which fits in 60, so the thumbnail is 38x38.
			// A ratio of 2 would give 38x19.
			NewWidth = (int)((float)_ImageArea.Width / _Parent.XaxisScaleMax);
			NewHeight = 0;
			Callback = new Image.GetThumbnailImageAbort(AbortThumbnail);
			
			try
			{
				NewHeight = (int)(NewWidth / _ImageAspectRatio);
				if (NewHeight <= _ImageArea.Height)
				{
					_ScaledImage = _OriginalImage.GetThumbnailImage(NewWidth, NewHeight, Callback, IntPtr.Zero);
				}
				else
				{
					// The width share is too tall for the strip, so the image is fitted to the
					// area height and the width is recomputed from the aspect ratio.
					NewHeight = _ImageArea.Height;
					NewWidth = (int)(NewHeight * _ImageAspectRatio);
					_ScaledImage = _OriginalImage.GetThumbnailImage(NewWidth, NewHeight, Callback, IntPtr.Zero);
				}
			}
			catch
			{
				_ScaledImage = _OriginalImage.GetThumbnailImage(1, 1, Callback, IntPtr.Zero);
			}
			finally
			{
				// Integer truncation can give 0, for example 380/500. In that case a 1x1 thumbnail
				// replaces whatever the try or catch produced.
				if ((NewWidth <= 0) || (NewHeight <= 0))
				{
					_ScaledImage = _OriginalImage.GetThumbnailImage(1, 1, Callback, IntPtr.Zero);
				}
			}
		}

		private void ScaleHorzImage(Image ImageToScale, Rectangle ImageArea)
		{
			int NewWidth, NewHeight;
			Image.GetThumbnailImageAbort Callback;

			if ((this.ImageArea.Height <= 0) || (this.ImageArea.Width <= 0))
			{
				_ScaledImage = ImageToScale;
				return;
			}

			NewWidth = (int)((float)ImageArea.Width / _Parent.XaxisScaleMax);
			NewHeight = 0;
			Callback = new Image.GetThumbnailImageAbort(AbortThumbnail);
			
			try
			{
				NewHeight = (int)(NewWidth / _ImageAspectRatio);
				if (NewHeight <= ImageArea.Height)
				{
					_ScaledImage = ImageToScale.GetThumbnailImage(NewWidth, NewHeight, Callback, IntPtr.Zero);
				}
				else
				{
					NewHeight = ImageArea.Height;
					NewWidth = (int)(NewHeight * _ImageAspectRatio);
					_ScaledImage = ImageToScale.GetThumbnailImage(NewWidth, NewHeight, Callback, IntPtr.Zero);
				}
			}
			catch
			{
				_ScaledImage = ImageToScale.GetThumbnailImage(1, 1, Callback, IntPtr.Zero);
			}
			finally
			{
				if ((NewWidth <= 0) || (NewHeight <= 0))
				{
					_ScaledImage = ImageToScale.GetThumbnailImage(1, 1, Callback, IntPtr.Zero);
				}
			}
		}

		private void ScaleVertImage()
		{
			int NewWidth, NewHeight;
			Image.GetThumbnailImageAbort Callback;

			// Unlike the horizontal case, an empty area keeps the previous _ScaledImage.
			if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0))  return;

			// Each icon gets an equal share of the height. Example: height 380 and YaxisScaleMax
			// 10 give 38. With ratio 2 the width would be 76. If the area is only 60 wide, the
			// width becomes 60 and the height 30.
			NewHeight = (int)((float)_ImageArea.Height / _Parent.YaxisScaleMax);
			NewWidth = 0;
			Callback = new Image.GetThumbnailImageAbort(AbortThumbnail);

			try
			{
				NewWidth = (int)(NewHeight  * _ImageAspectRatio);
				if (NewWidth <= _ImageArea.Width)
				{
					_ScaledImage = _OriginalImage.GetThumbnailImage(NewWidth, NewHeight, Callback, IntPtr.Zero);
				}
				else
				{
					NewWidth = _ImageArea.Width;
					NewHeight = (int)(NewWidth / _ImageAspectRatio);
					_ScaledImage = _OriginalImage.GetThumbnailImage(NewWidth, NewHeight, Callback, IntPtr.Zero);
				}
			}
			catch
			{
				_ScaledImage = _OriginalImage.GetThumbnailImage(1, 1, Callback, IntPtr.Zero);
			}
			finally
			{
				if ((NewWidth <= 0) || (NewHeight <= 0))
				{
					_ScaledImage = _OriginalImage.GetThumbnailImage(1, 1, Callback, IntPtr.Zero);
				}
			}
		}

		public void RedrawAll()
		{
			// The full rebuild sequence. Each step draws over the previous one, so the highlight
			// ends on top and the labels sit above the graph and dividers.
			UpdateTitleRect();
			UpdateImageRect();
			ClearSurface();
			ScaleImage();
			DrawImages();
			DrawDividers();
			DrawLabels();
			DrawHighlight();
			this.Invalidate();
		}

		private void DrawImages()
		{
			// Any display mode other than bar or block falls through to repeated icons.
			switch (_Parent.GraphDisplayMode)
			{
				case ViewPictogram.DisplayMode.BarGraph		: DrawBarGraphImage();	break;
				case ViewPictogram.DisplayMode.BlockGraph	: DrawBlockGraphImage();break;
				default										: DrawPictogramImages();break;
			}
		}

		private void DrawPictogramImages()
		{
			if (_Parent.GraphOrientation == ViewPictogram.Orientation.Horizontal)
			{
				DrawHorzPictogramImages();
			}
			else
			{
				DrawVertPictogramImages();
			}
		}

		private void DrawHorzPictogramImages()
		{
			if (_ScaledImage != null)
			{
				// Leftover width is shared as a gap before each icon. Example: area width 380,
				// icon width 30 and a scale of 10 leave 80 spare, so the gap is 8. The integer
				// cast of XaxisScaleMax must be nonzero, or this division throws.
				int ExtraSpace = _ImageArea.Width - (_ScaledImage.Width * (int)_Parent.XaxisScaleMax);
				_DeadSpaceOffset = ExtraSpace / (int)_Parent.XaxisScaleMax;
				int xLoc, yLoc;

				if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0)) return;

				//<! Calculate where to draw relation to the control
				for (int i = 0; i < _CurrentArbValue; i++)
				{
					// Icon i starts after i+1 gaps and i icons. With the example numbers, icon 0
					// is at x=18, icon 1 at 56, and icon 9 at 360, ending at 390 (the area's right
					// edge).
					xLoc = _ImageArea.Left + ((i + 1) * _DeadSpaceOffset) + (i * _ScaledImage.Width);
					// While printing, _g draws on the page, so control coordinates are shifted by
					// this control's Location within the printed layout.
					if (this._Printing) xLoc += this.Location.X;
					// Icons are vertically centred in the image area.
					yLoc = (_ImageArea.Height / 2) - (_ScaledImage.Height / 2) + _ImageArea.Top;
					if (this._Printing) yLoc += this.Location.Y;
					_g.DrawImage(_ScaledImage, new Rectangle(xLoc, yLoc, _ScaledImage.Width, _ScaledImage.Height));
				}
			}
		}

		private void DrawVertPictogramImages()
		{
			if (_ScaledImage != null)
			{
				// Same gap rule as the horizontal case, applied to height with YaxisScaleMax.
				int ExtraSpace = _ImageArea.Height - (_ScaledImage.Height * (int)_Parent.YaxisScaleMax);
				_DeadSpaceOffset = ExtraSpace / (int)_Parent.YaxisScaleMax;
				int xLoc, yLoc;

				if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0)) return;

				//<! Calculate where to draw relation to the control
				for (int i = 0; i < _CurrentArbValue; i++)
				{
					xLoc = ImageArea.Location.X + (ImageArea.Width / 2 - (_ScaledImage.Width / 2));
					if (this._Printing) xLoc += this.Location.X;
					// Icons stack upwards from the area's bottom. Icon i's top edge is i+1 gaps
					// and i+1 icon heights above ImageArea.Bottom.
					yLoc = ImageArea.Bottom - (((i + 1) * _DeadSpaceOffset) + ((i + 1) * _ScaledImage.Height));
					if (this._Printing) yLoc += this.Location.Y;
					_g.DrawImage(_ScaledImage, new Rectangle(xLoc, yLoc, _ScaledImage.Width, _ScaledImage.Height));
				}
			}
		}

		private void DrawBarGraphImage()
		{
			if (_Parent.GraphOrientation == ViewPictogram.Orientation.Horizontal)
			{
				DrawHorzBarGraphImage();
			}
			else
			{
				DrawVertBarGraphImage();
			}
		}

		private void DrawHorzBarGraphImage()
		{
			float Ratio;
			int	Width;
			Rectangle	Area;

			if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0))  return;

			// The bar length is the value's fraction of the axis range, applied to the whole
			// control width. Example: value 5 with range 0..10 gives 0.5, so a 400-wide control
			// gets a 200-pixel bar.
			Ratio = (float)_CurrentArbValue / (_Parent.XaxisScaleMax - _Parent.XaxisScaleMin);
			Width = (int)((float)this.Width * Ratio);

			Area = new Rectangle();

			if (!_Printing)
			{
				Area.Width = Width;
				Area.Height = (int)(_ImageArea.Height * BAR_GRAPH_RATIO);
				// Subtracting SIDE_OFFSET moves the bar start back to the control's left edge, x =
				// 0. The bar is 70% of the area height and centred: 42 high at y = 2 + 30 − 21 =
				// 11.
				Area.X = _ImageArea.X - SIDE_OFFSET;
				Area.Y = _ImageArea.Y + ((_ImageArea.Height/ 2) - (Area.Height / 2));
			}
			else
			{
				Area.Width = Width;
				Area.Height = (int)(_ImageArea.Height * BAR_GRAPH_RATIO);
				Area.X = this.Location.X + _ImageArea.X - SIDE_OFFSET;
				Area.Y = this.Location.Y + _ImageArea.Y + ((_ImageArea.Height/ 2) - (Area.Height / 2));
			}

			_g.DrawRectangle(this._BarGraphOutLine, Area);

			if (!_Printing)
			{
				// On screen the fill is inset by one pixel at the top-left, so the black outline
				// stays visible there. When printing, the fill covers the whole rectangle.
				_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X + 1, Area.Y + 1, Area.Width - 1, Area.Height - 1));
			}
			else
			{
				_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X, Area.Y, Area.Width, Area.Height));
			}
		}

		private void DrawVertBarGraphImage()
		{
			float Ratio;
			int	Height;
			Rectangle	Area;

			if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0)) return;

			Ratio = (float)_CurrentArbValue / (_Parent.YaxisScaleMax - _Parent.YaxisScaleMin);
			// The bar height is the value's fraction of the axis range applied to the image area
			// height. Example: 3 of 0..10 on a 380-high area gives 114.
			Height = (int)((float)ImageArea.Height * Ratio);

			Area = new Rectangle();

			if (!_Printing)
			{
				Area.Width = (int)(_ImageArea.Width * BAR_GRAPH_RATIO);
				Area.Height = Height;
				Area.X = _ImageArea.X + ((_ImageArea.Width / 2) - (Area.Width / 2));
				// Y is measured from this.Bottom, the control's bottom edge in its parent's
				// coordinates, and on screen it is raised a further BOTTOM_OFFSET*20 = 40 pixels.
				Area.Y = this.Bottom - Area.Height - BOTTOM_OFFSET * 20;
			}
			else
			{
				Area.Width = (int)(_ImageArea.Width * BAR_GRAPH_RATIO);
				Area.Height = Height;
				Area.X = this.Location.X + _ImageArea.X + ((_ImageArea.Width / 2) - (Area.Width / 2));
				Area.Y = this.Bottom - Area.Height;
			}

			_g.DrawRectangle(this._BarGraphOutLine, Area);

			if (!_Printing)
			{
				_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X + 1, Area.Y + 1, Area.Width - 1, Area.Height - 1));
			}
			else
			{
				_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X, Area.Y, Area.Width, Area.Height));
			}
		}

		private void DrawBlockGraphImage()
		{
			if (_Parent.GraphOrientation == ViewPictogram.Orientation.Horizontal)
			{
				DrawHorzBlockGraphImage();
			}
			else
			{
				DrawVertBlockGraphImage();
			}
		}

		private void DrawHorzBlockGraphImage()
		{
			int	BarWidth, Offset;
			Rectangle	Area;

			if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0))  return;

			// The area minus one spacing per slot is split evenly. Example: (380 − 10*20)/10 =
			// 18-pixel blocks.
			BarWidth = (_ImageArea.Width - (int)_Parent.XaxisScaleMax * _BlockSpacing) / (int)_Parent.XaxisScaleMax;
			Offset = _BlockSpacing;
			Area = new Rectangle();

			for (int i = 0; i < _CurrentArbValue; i++)
			{
				if (!_Printing)
				{
					Area.Width = BarWidth;
					Area.Height = (int)(_ImageArea.Height * BAR_GRAPH_RATIO);
					// Offset grows by _BlockSpacing for each block, so block i sits at area X +
					// i*18 + 20*(i+1). That gives 30, 68 and so on, and block 9 ends at 390.
					Area.X = _ImageArea.X + (i * BarWidth) + Offset;
					Area.Y = _ImageArea.Y + ((_ImageArea.Height/ 2) - (Area.Height / 2));
				}
				else
				{
					Area.Width = BarWidth;
					Area.Height = (int)(_ImageArea.Height * BAR_GRAPH_RATIO);
					Area.X = this.Location.X + _ImageArea.X + (i * BarWidth) + Offset;
					Area.Y = this.Location.Y + _ImageArea.Y + ((_ImageArea.Height/ 2) - (Area.Height / 2));
				}

				_g.DrawRectangle(this._BarGraphOutLine, Area);

				if (!_Printing)
				{
					_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X + 1, Area.Y + 1, Area.Width - 1, Area.Height - 1));
				}
				else
				{
					_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X, Area.Y, Area.Width, Area.Height));
				}

				Offset += _BlockSpacing;
			}
		}

		private void DrawVertBlockGraphImage()
		{
			int	BarHeight, Offset;
			Rectangle	Area;

			if ((ImageArea.Height <= 0) || (ImageArea.Width <= 0))	return;

			// Vertical counterpart of the block width. It splits the area height into
			// YaxisScaleMax blocks, each with its spacing.
			BarHeight = (_ImageArea.Height - (int)_Parent.YaxisScaleMax * _BlockSpacing) / (int)_Parent.YaxisScaleMax;
			Offset = _BlockSpacing;
			Area = new Rectangle();

			for (int i = 0; i < _CurrentArbValue; i++)
			{
				if (!_Printing)
				{
					Area.Width = (int)(_ImageArea.Width * BAR_GRAPH_RATIO);
					Area.Height = BarHeight;
					Area.X = _ImageArea.X + ((_ImageArea.Width / 2) - (Area.Width / 2));
					// Blocks stack upwards. Block i's top edge lies i blocks, i+1 spacings and one
					// block height above ImageArea.Bottom.
					Area.Y = _ImageArea.Bottom - (i * BarHeight) - Offset - BarHeight;
				}
				else
				{
					Area.Width = (int)(_ImageArea.Width * BAR_GRAPH_RATIO);
					Area.Height = BarHeight;
					Area.X = this.Location.X + _ImageArea.X + ((_ImageArea.Width / 2) - (Area.Width / 2));
					Area.Y = this.Location.Y + _ImageArea.Bottom - (i * BarHeight) - Offset - BarHeight;
				}

				_g.DrawRectangle(this._BarGraphOutLine, Area);

				if (!_Printing)
				{
					_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X + 1, Area.Y + 1, Area.Width - 1, Area.Height - 1));
				}
				else
				{
					_g.FillRectangle(_BarGraphBrush, new Rectangle(Area.X, Area.Y, Area.Width, Area.Height));
				}

				Offset += _BlockSpacing;
			}
		}

		private void DrawDividers()
		{
			if (_Parent.GraphOrientation == ViewPictogram.Orientation.Horizontal)
			{
				DrawHorzDividers();
			}
			else
			{
				DrawVertDividers();
			}
		}
		
		private void DrawHorzDividers()
		{
			if ((Height <= 0) || (Width <= 0))
			{
				return;
			}

			if (!_Printing)
			{
				// Horizontal layout: the top and bottom dividers are full-width lines one pixel
				// inside the control's top and bottom edges.
				if (_DrawTopDivider) _g.DrawLine(Pens.Black, new Point(0, 1), new Point(Width, 1));
				if (_DrawBottomDivider) _g.DrawLine(Pens.Black, new Point(0, Height - 1), new Point(Width, Height - 1));
			}
			else
			{
				// Work out correct offset into paper area for location of individual graphs
				if (_DrawTopDivider) _g.DrawLine(Pens.Black, 
					new Point(this.Location.X, this.Location.Y + 1), 
					new Point(this.Right, this.Location.Y + 1));

				if (_DrawBottomDivider) _g.DrawLine(Pens.Black, 
					new Point(this.Location.X, this.Bottom - 1), 
					new Point(this.Right, this.Bottom - 1));
			}
		}

		private void DrawVertDividers()
		{
			if ((Height <= 0) || (Width <= 0))
			{
				return;
			}

			if (!_Printing)
			{
				// Vertical layout: the top flag gives a line down the left edge, and the bottom
				// flag outlines the whole control.
				if (_DrawTopDivider) _g.DrawLine(Pens.Black, new Point(0, 0), new Point(0, this.Height));
				if (_DrawBottomDivider) _g.DrawRectangle(Pens.Black, new Rectangle(0, 0, this.Width, this.Height));
							
			}
			else
			{
				// Work out correct offset into paper area for location of individual graphs
				if (_DrawTopDivider) _g.DrawLine(Pens.Black, 
					new Point(this.Location.X, this.Location.Y), 
					new Point(this.Location.X, this.Bottom));

				if (_DrawBottomDivider) _g.DrawLine(Pens.Black, 
					new Point(this.Location.X + this.Width, this.Location.Y), 
					new Point(this.Location.X + this.Width, this.Height));
			}
		}

		private void DrawTitle()
		{
			if (!_TitleOn) return;
			if ((Height <= 0) || (Width <= 0)) return;

			try
			{
				ScaleStringToRect(_Title, ref _TitleFont, _TitleArea);
				_ActualTitleSize = _g.MeasureString(_Title, _TitleFont);

				if (!_Printing)
				{
					_g.DrawString(_Title, _TitleFont, _TitleBrush, new PointF(_TitleArea.Left, _TitleArea.Top));
				}
				else
				{
					// Work out correct offset into paper area for location of individual graphs
					_g.DrawString(_Title, _TitleFont, _TitleBrush, new PointF(Location.X, Location.Y));
				}
			}
			catch {}
		}

		private void ScaleStringToRect(string StringToScale, ref Font ScaledFont, Rectangle RectToFit)
		{
			// Changes font size so the width of the string is less than the specified wiidth .
			SizeF TitleSize;
			TitleSize = _g.MeasureString(StringToScale, ScaledFont);

			float	A = (float)RectToFit.Height / TitleSize.Height;
			ScaledFont = new Font(this.Font.Name, TitleSize.Height * A);

			while(_g.MeasureString(StringToScale, ScaledFont).Width > RectToFit.Width)
			{
				ScaledFont = new Font(this.Font.Name, ScaledFont.Size -1);
				if (ScaledFont.Size <= 0)
				{
					ScaledFont = new Font(this.Font.Name, 1);
					return;
				}
			}
		}

		private void DrawLabels()
		{
			if (_Labels.Count == 0) return;

			for (int i = 0; i < _Labels.Count; i++)
			{
				// Each label is positioned from its proportional location times the current
				// control size, so it moves with resizes.
				LabelDetails LD = _Labels[i];
				Rectangle TextRect;
				TextRect = new Rectangle();
				SizeF ActualSize;
				Rectangle LineRect;
				int	LineOffset = 0;

				foreach (string Line in LD.TextAsArray)
				{
					ActualSize = _g.MeasureString(Line, LD.LabelFont);
					// (int) truncates the measured width. The extra pixel keeps the layout
					// rectangle from wrapping or clipping the line's last glyph.
					LineRect = new Rectangle( new Point((int)(this.Size.Width * LD.LocationToParent.X),
													(int)(this.Size.Height * LD.LocationToParent.Y) + LineOffset),
													new Size((int)ActualSize.Width + 1, (int)ActualSize.Height));
					if (this._Printing)
					{	// Need to convert coordinates relative to this control into paper coordinates
						LineRect.X = LineRect.X + this.Location.X;
						LineRect.Y = LineRect.Y + this.Location.Y;
					}
					_g.DrawString(Line, LD.LabelFont, _TitleBrush, LineRect);
					// Lines stack downwards by their measured height plus the label's LineSpace,
					// for example 4 pixels.
					LineOffset += LineRect.Height + LD.LineSpace;

					if (LineRect.Width > TextRect.Width)
					{
						TextRect.Width = LineRect.Width;
					}

					TextRect.Height += LineRect.Height + LD.LineSpace;
				}

				// NOTE: Only the location of the first line is used
				TextRect.Location = new Point((int)(this.Size.Width * LD.LocationToParent.X),
					(int)(this.Size.Height * LD.LocationToParent.Y));
				TextRect.X -= 4;
				TextRect.Y -= 2;
			}
		}

		public void ShowReading(float RealReading, int ArbReading, int Decimals, string Units)
		{
			if (_Parent.GraphOrientation == ViewPictogram.Orientation.Horizontal)
			{
				// Readings above the axis maximum are ignored. The previous value stays and no
				// redraw happens.
				if (ArbReading > _Parent.XaxisScaleMax) return;
			}
			else
			{
				if (ArbReading > _Parent.YaxisScaleMax) return;
			}

			if (this._DisplayChannelData)
			{
				_CurrentArbValue = ArbReading;
				_CurrentRealValue = RealReading;
				_Decimals = Decimals;
				_Units = Units;
			}
			else
			{
				// With channel data switched off, only the icon or block count is zeroed, so
				// nothing is drawn. The real value, decimals and units keep their last values.
				_CurrentArbValue = 0;
			}

			RedrawAll();
		}

		private void ViewSubPictogram_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// A right-click opens the options menu. Any other button is passed to the parent,
				// which handles selection and reordering.
				ShowContextMenu(e);
			}
			else
			{
				_Parent.ViewSubPictogram_Click(this, e);
			}
		}

		private void Pictogram_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Called on mouse up for combobox click first
			PictogramSelected = false;
			_Parent.ClearAllHighlights();

			if (e.Button == MouseButtons.Right)
			{
				// Selected for searching
				this.PictogramSelected = true;
				ShowContextMenu(e);
			}
			else
			{
				// Selected for reordering - handled in subgraph and parent
			}
		}

		private void HighlightOn(bool On)
		{
			if (On)
			{
				_HighLightOn = true;
			}
			else
			{
				_HighLightOn = false;
			}
		}

		private void DrawHighlight()
		{
			if (!_HighLightOn)	return;

			// A 10-pixel blue pen centred on this rectangle gives a thick border, spanning about 5
			// pixels to each side of the line.
			Rectangle highlightrect = new Rectangle(1, 8, Width-1, Height-11);
			Pen highlightpen = new Pen(Color.Blue, 10);
			_g.DrawRectangle(highlightpen, highlightrect);
		}

		private void ShowContextMenu(MouseEventArgs e)
		{
			// A fresh menu is built on every click, so the items match whatever lies under the
			// pointer at that moment.
			_OptionsContextMenu = new ContextMenu();

			BuildContextMenu(e, ref _OptionsContextMenu);

			// The flag is set before Show, so the parent can read ContextMenuIsOpen while the menu
			// is up.
			_ContextMenuIsOpen = true;
			_OptionsContextMenu.Show(this, new Point(e.X, e.Y));
		}

		private void BuildContextMenu(System.Windows.Forms.MouseEventArgs e, ref System.Windows.Forms.ContextMenu MenuToBuild)
		{
			bool	LabelFound = false;

			// See if we're actually on a text label so we can offer different options for that
			foreach (LabelDetails LD in this._Labels)
			{
				// The hit test uses the label's proportional position at the current size and the
				// Area size measured when its text was set. The first label that contains the
				// point wins.
				Rectangle	LabelArea = new Rectangle(
					new Point((int)(this.Size.Width * LD.LocationToParent.X), (int)(this.Size.Height * LD.LocationToParent.Y)),
					LD.Area.Size);

				if (LabelArea.Contains(e.Location))
				{
					LabelFound = true;	
					// _SelectedLabel is only reassigned on a hit. The Modify, Delete and Move
					// handlers act on this stored label.
					this._SelectedLabel = LD;
					break;
				}
			}

			if (!LabelFound)
			{
				// Adding a label is offered only in Meters or Snapshot mode, and only when
				// DisableAddText has not switched it off. Editing the title is always offered when
				// no label is hit.
				if (_Parent.CurrentMode == Mode_Pictogram.PictogramMode.Meters
					|| _Parent.CurrentMode == Mode_Pictogram.PictogramMode.Snapshot)
				{
					if (!this._DisableAddText)
					{
						MenuItem AddLabelMenu = new MenuItem(MT.LU("GC_SM_S9"), new System.EventHandler(this._Parent.AddLabel));
						MenuToBuild.MenuItems.Add(AddLabelMenu);
					}
				}

				MenuItem EditTitleMenu = new MenuItem(MT.LU("GC_SM_S12"), new System.EventHandler(this._Parent.EditGraphTitle));
				MenuToBuild.MenuItems.Add(EditTitleMenu);
			}
			else
			{
				MenuItem ModifyLabelMenu;
				MenuItem DeleteLabelMenu;
				MenuItem MoveLabelMenu;

				// The three label actions are bound to this control's handlers. Those handlers
				// read _SelectedLabel, not the click position.
				ModifyLabelMenu = new MenuItem(MT.LU("GC_SM_S10"), new System.EventHandler(this.ModifyLabel));
				MenuToBuild.MenuItems.Add(ModifyLabelMenu);

				DeleteLabelMenu = new MenuItem(MT.LU("GC_SM_S11"), new System.EventHandler(this.RemoveLabel));
				MenuToBuild.MenuItems.Add(DeleteLabelMenu);

				MoveLabelMenu = new MenuItem(MT.LU("GC_SM_S16"), new System.EventHandler(this.MoveLabel));
				MenuToBuild.MenuItems.Add(MoveLabelMenu);
			}
		}

		private void ShowMenuItem_Click(object sender, System.EventArgs e)
		{
			if (this._DisplayChannelData)
			{
				this._DisplayChannelData = false;
				_Parent.ClearAllHighlights();
			}
			else if (!this._DisplayChannelData)
			{
				this._DisplayChannelData = true;
				_Parent.ClearAllHighlights();
			}
		}

		private bool CreateImageList(string[] ImageFiles, out ImageList ImageIcons)
		{ //Create an ImageIcons object for the Menu_button control

			ImageIcons = new ImageList();
			ImageIcons.ColorDepth = ColorDepth.Depth32Bit;
			ImageIcons.ImageSize = new Size(IMAGE_ICON_SIZE, IMAGE_ICON_SIZE);

			Image.GetThumbnailImageAbort Callback;
			Callback = new Image.GetThumbnailImageAbort(AbortThumbnail);
			Image Icon, IconThumbnail;

			foreach (string ImageFile in ImageFiles)
			{
				Icon = Image.FromFile(ImageFile);
				IconThumbnail = Icon.GetThumbnailImage(IMAGE_ICON_SIZE, IMAGE_ICON_SIZE, Callback, IntPtr.Zero);
				ImageIcons.Images.Add(IconThumbnail);
			}

			return true;
		}

		public void DoPrinting(Graphics g)
		{
			// The printer Graphics replaces _g, and _Printing turns on page offsets in each draw
			// method. The next RedrawAll gets a new _g from ClearSurface. The background clear and
			// the highlight are not part of the printout.
			_g = g;
			_Printing = true;

			ScaleImage();
			DrawImages();
			DrawDividers();
			DrawLabels();

			_Printing = false;
		}

		/**********************************************************************************************
		*	Hook up to Label list
		**********************************************************************************************/
		public void AddLabel(LabelDetails NewLabel)
		{
			_Labels.Add(NewLabel);
			// The new label appears at once because the buffer is rebuilt.
			RedrawAll();
		}

		public void ModifyLabel(object sender, System.EventArgs e)
		{
			this._Parent.ModifyLabel(this, this._SelectedLabel);
		}

		public void RemoveLabel(object sender, System.EventArgs e)
		{
			int	LabelIndex;

			// _SelectedLabel must still be in the list. Otherwise IndexOf gives -1 and RemoveAt
			// throws ArgumentOutOfRangeException.
			LabelIndex = this._Labels.IndexOf(this._SelectedLabel);
			this._Labels.RemoveAt(LabelIndex);

			RedrawAll();
		}

		public void MoveLabel(object sender, System.EventArgs e)
		{
			// This is complicated by needing to store all the Label details, then delete the label immediatley
			// This becasue the sub graph doesn't know about the main graph surface - abstraction problem.

			LabelDetails OldLabel = this._SelectedLabel;
			int	LabelIndex;

			LabelIndex = this._Labels.IndexOf(this._SelectedLabel);
			this._Labels.RemoveAt(LabelIndex);

			// The label is removed and the control redrawn before the parent gets the saved
			// details, so the label vanishes from its old spot while the move happens.
			RedrawAll();

			this._Parent.MoveLabel(this, OldLabel);
		}

		public LabelDetailsCollection GetAllLabelDetails()
		{
			// The cast requires the inner List to be a LabelDetailsCollection. Otherwise it throws
			// InvalidCastException.
			return (LabelDetailsCollection)this._Labels.AllDetails;
		}

		public void DrawGhostLabel(Point MouseLocation, Rectangle Area)
		{	//<!Temporarily draws the specified label - done on mouse moves to check new position of label

			//<!Use RedrawAll so we can do such a draw 
			//which by default leaves the graph's state as is and is the same as normal draw thus
			//no complicated device context management stuff is needed!
			UpdateTitleRect();
			// This is RedrawAll with one extra step: a light grey outline of the label's area
			// drawn at the mouse position, after the graph and before the dividers and labels.
			UpdateImageRect();
			ClearSurface();
			ScaleImage();
			DrawImages();

			_g.DrawRectangle(Pens.LightGray, new Rectangle(MouseLocation.X, MouseLocation.Y, Area.Width, Area.Height));

			DrawDividers();
			DrawLabels();
			DrawHighlight();
			this.Invalidate();
		}

		public void ClearGhostLabel()
		{
			// This rebuild leaves out the ghost outline. The final Refresh calls RedrawAll, so the
			// buffer is rebuilt a second time.
			ClearSurface();
			ScaleImage();
			DrawImages();
			DrawDividers();
			DrawLabels();
			DrawHighlight();
			Refresh();
		}

		public string[] GetLabelsForSaving()
		{
			string[]	LabelStrings = new string[this._Labels.Count];
			int	LabelIndex = 0;

			StringBuilder sb;

			foreach (LabelDetails Label in this._Labels)
			{
				sb = new StringBuilder();
				// InvariantCulture keeps the numbers culture-neutral. Example: a control named
				// Graph1 with a label at (50,20) in a 400x64 parent gives
				// "GraphParam=Graph1,TextPoint,50,20,400,64," followed by the escaped text.
				sb.AppendFormat((IFormatProvider)CultureInfo.InvariantCulture, 
					"GraphParam={0},TextPoint,{1},{2},{3},{4},",
					this.Name, Label.Location.X, Label.Location.Y,
					Label.ParentSize.Width, Label.ParentSize.Height);
				// The text is escaped, so commas or line breaks inside a label do not break the
				// comma-separated line.
				sb.Append(CommaFileReader.StringConvertToEscape(Label.Text));

				LabelStrings[LabelIndex++] = sb.ToString();
			}

			return LabelStrings;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "ViewSubPictogram";
			this.ResumeLayout(false);
		}


		/**********************************************************************************************
		*	Label classes
		**********************************************************************************************/
		public class LabelDetailsCollection : System.Collections.CollectionBase
		{
			/// <summary>
			/// Typed indexer over CollectionBase's inner list. An index out of range throws from
			/// the underlying list.
			/// </summary>
			public LabelDetails  this[int Index]
			{
				get
				{
					return ((LabelDetails) (List[Index]));
				}
				set
				{
					List[Index] = value;
				}
			}

			public int Add(LabelDetails value)
			{
				return(List.Add(value));   
			}

			public int IndexOf(LabelDetails value)
			{
				return(List.IndexOf(value));    
			}

			public LabelDetailsCollection AllDetails
			{
				get { return (LabelDetailsCollection)(object)List; }
			}
		}

		public class LabelDetails : System.Windows.Forms.Control	// do this to give us a rect and point type
		{
			private const string NEWLINE_CR = "\r\n";

			private string		_Text;
			private string[]	_TextArray;
			private Point		_Location;
			private Font		_Font;
			private Rectangle	_Area;	
			private int			_LineSpace;
			private Size		_ParentSize;
			private PointF		_LocationToParent;

			public LabelDetails(string NewText, Point Location, Size ParentSize)
			{
				this._TextArray = new string[0];
				this._Location = Location;
				this._ParentSize = ParentSize;
				// The position is stored as a fraction of the parent size. Example: (50,20) in
				// 400x64 gives (0.125, 0.3125), which draws at (100,40) once the control is
				// 800x128.
				this._LocationToParent = new PointF((float)this._Location.X / (float)ParentSize.Width, (float)this._Location.Y / (float)ParentSize.Height);
				this._Font = new Font ("Arial", 12 );
				// _Font must be set before Text, because the Text setter measures each line with
				// it in UpdateArea.
				this.Text = NewText;
				this._LineSpace = 4;
			}
			
			public new string Text
			{
				get { return this._Text; }
				set
				{
					// Setting the text splits it into lines first, then measures those lines to
					// refresh Area.
					this._Text = value;
					ParseTextString();
					UpdateArea();
				}
			}

			public string[] TextAsArray
			{
				// Returns the internal array itself, so changes made through it alter what
				// DrawLabels draws.
				get { return this._TextArray; }
			}

			public new Point Location
			{
				get { return this._Location; }
				set { this._Location = value; }
			}

			public Font LabelFont
			{
				get { return this._Font; }
				set { this._Font = value; }
			}

			public Rectangle Area
			{
				get { return this._Area; }
				set { this._Area = value; }
			}

			public int LineSpace
			{
				get { return this._LineSpace; }
			}

			public PointF LocationToParent
			{
				get { return this._LocationToParent; }
			}

			public Size ParentSize
			{
				get { return this._ParentSize; }
			}

			private void ParseTextString()
			{
				int	Index = 0, PrevIndex = 0;

				this._TextArray = new string[0];

				// The text is split only on CRLF, so a lone \n stays inside a line. Example:
				// "A\r\nB" gives ["A","B"], "\r\n\r\nB" gives ["","","B"], "A\r\n" gives ["A"] and
				// "" gives an empty array.
				while((Index = _Text.IndexOf(NEWLINE_CR, PrevIndex)) != -1)
				{
					string	Line = _Text.Substring(PrevIndex, Index - PrevIndex);
					Array.Resize(ref this._TextArray, this._TextArray.Length + 1);
					this._TextArray[this._TextArray.Length -1] = Line;
					PrevIndex = Index + NEWLINE_CR.Length;
				}

				if (PrevIndex < _Text.Length)
				{	//Don't forget last bit if theres no CRLF
					string	FinalLine = _Text.Substring(PrevIndex, _Text.Length - PrevIndex);
					Array.Resize(ref this._TextArray, this._TextArray.Length + 1);
					this._TextArray[this._TextArray.Length -1] = FinalLine;
				}
			}

			private void UpdateArea()
			{
				SizeF Size;
				Size = new SizeF();
				Rectangle	Area;
				Area = new Rectangle();

				// Measuring needs a Graphics. This is why LabelDetails derives from Control:
				// CreateGraphics on it supplies one.
				Graphics g = this.CreateGraphics();

				Area.X = _Location.X;
				Area.Y = _Location.Y;

				foreach (string Line in _TextArray)
				{
					Size = g.MeasureString(Line, _Font);

					// The area is as wide as the widest line. Its height is the sum of each line's
					// truncated height plus _LineSpace, starting at _Location.
					if (Size.Width > Area.Width)
					{
						Area.Width = (int)Size.Width;
					}

					Area.Height += (int)Size.Height + this._LineSpace;
				}

				_Area = Area;
			}
		}
	}
}
