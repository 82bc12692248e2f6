using System.Drawing;

namespace Periodic_Tables
{
	/// <summary>
	/// Encapsulates an element group (for example the alkali metals) whose coloured banner
	/// is drawn on top of the ElementPanel. Elements of the group take its colour.
	/// </summary>
	public class Group
	{
		/// <summary>
		/// Defaults to false, so a group banner is drawn only once Visible is set.
		/// </summary>
		bool _Visible;
		string _Name = "";
		Color _Color = new Color();
		/// <summary>
		/// Measured in grid cells, not pixels. The banner starts in this cell and spans three
		/// cells to the right.
		/// </summary>
		Point _Position = new Point(0, 0);
		public Group()
		{
		}
		/// <summary>
		/// Returns or sets the name written in the group banner.
		/// </summary>
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		/// <summary>
		/// Returns or sets the colour of the banner.
		/// </summary>
		public Color Color
		{
			get { return _Color; }
			set { _Color = value; }
		}
		/// <summary>
		/// Sets the position of the banner. Each group
		/// starts at column 0 row 0.
		/// </summary>
		public Point Position
		{
			get { return _Position; }
			set { _Position = value; }
		}

		/// <summary>
		/// Returns or Sets the visiblity of the banner.
		/// </summary>
		public bool Visible
		{
			get { return _Visible; }
			set { _Visible = value; }
		}
	}
}
