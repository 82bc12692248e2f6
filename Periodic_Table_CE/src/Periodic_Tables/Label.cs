using System.Drawing;

namespace Periodic_Tables
{
	/// <summary>
	/// Encapsulates a simple label which will be printed and or displayed on top 
	/// of the ElementPanel.
	/// </summary>
	public class Label
	{
		/// <summary>
		/// Defaults to false, so a label is drawn only once Visible is set.
		/// </summary>
		bool _Visible;
		string _Name = "";
		Color _Color = new Color();
		/// <summary>
		/// Measured in grid cells, not pixels. The label text is centred in that one cell.
		/// </summary>
		Point _Position = new Point(0, 0);
		public Label()
		{
		}
		/// <summary>
		/// Returns or sets the name of the string to be displayed
		/// in the panel.
		/// </summary>
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		/// <summary>
		/// Returns or sets the color that the string will be drawn.
		/// </summary>
		public Color Color
		{
			get { return _Color; }
			set { _Color = value; }
		}
		/// <summary>
		/// Sets the position of the label. Each label
		/// starts at column 0 row 0.
		/// </summary>
		public Point Position
		{
			get { return _Position; }
			set { _Position = value; }
		}

		/// <summary>
		/// Returns or Sets the visiblity of the string.
		/// </summary>
		public bool Visible
		{
			get { return _Visible; }
			set { _Visible = value; }
		}
	}
}
