/*
 * Holds the data shown for one element tile: text, atomic number, weight, colour and the grid cell
 * it sits in. All members are plain get/set properties over fields with starting values.
 */
using System.Drawing;

namespace Periodic_Tables
{
	/// <summary>
	/// Summary description for Element.
	/// </summary>
	public class Element
	{
		/// <summary>
		/// The settings loader stores -1 here when the file leaves the number empty.
		/// </summary>
		int _AtomicNo;
		float _Weight;
		string _Name = "";
		string _Symbol = "";
		/// <summary>
		/// Column and row in the table grid; ElementCollection.Contains(x, y) finds elements by
		/// this value.
		/// </summary>
		Point _Position = new Point(0, 0);
		string _Simple = "";
		string _Advanced = "";
		/// <summary>
		/// A new Color is Color.Empty until a colour is assigned.
		/// </summary>
		Color _Color = new Color();
		public Element()
		{
		}
		//To display this object as a string.
		public override string ToString()
		{
			// Returning the name makes list controls and debuggers show the element by name.
			return _Name;
		}
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		public string Symbol
		{
			get { return _Symbol; }
			set { _Symbol = value; }
		}
		public int AtomicNo
		{
			get { return _AtomicNo; }
			set { _AtomicNo = value; }
		}
		public float Weight
		{
			get { return _Weight; }
			set { _Weight = value; }
		}
		public Point Position
		{
			get { return _Position; }
			set { _Position = value; }
		}
		public string Simple
		{
			get { return _Simple; }
			set { _Simple = value; }
		}
		public string Advanced
		{
			get { return _Advanced; }
			set { _Advanced = value; }
		}
		public Color Color
		{
			get { return _Color; }
			set { _Color = value; }
		}
	}
}
