/*
 * Typed list of Element built on CollectionBase. Add, Insert and Remove raise Changed after the
 * list has been updated; setting an item through the indexer does not. The two Contains overloads
 * that return an Element scan in list order and give the first match or null.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Periodic_Tables
{
	/// <summary>
	/// Summary description for ElementCollection.
	/// </summary>
	public class ElementCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// Changed - raised when an element is added, inserted or removed.
		/// </summary>
		protected event EventHandler _Changed;
		/// <summary>
		/// Explicit accessors forward subscriptions to the protected _Changed field.
		/// </summary>
		public event EventHandler Changed
		{
			add { _Changed += value; }
			remove { _Changed -= value; }
		}


		public ElementCollection()
		{
		}
		public Element this[int index]
		{
			get
			{
				return (Element)List[index];
			}
			set
			{
				// Replacing an item here does not raise Changed.
				List[index] = value;
			}
		}

		public void Add(Element value)
		{
			List.Add(value);
			if (_Changed != null)
				_Changed(this, new EventArgs());
		}

		public int IndexOf(Element value)
		{
			return List.IndexOf(value);
		}
		public void Insert(int index, Element value)
		{
			List.Insert(index, value);
			if (_Changed != null)
				_Changed(this, new EventArgs());
		}
		public void Remove(Element value)
		{
			List.Remove(value);
			if (_Changed != null)
				_Changed(this, new EventArgs());
		}
		public bool Contains(Element value)
		{
			return (List.Contains(value));
		}
		/// <summary>
		/// Linear scan for the element whose Position equals (x, y); for (0, 0) it returns the
		/// first element placed in column 0, row 0, and null for an empty cell.
		/// </summary>
		public Element Contains(int x, int y)
		{
			foreach (Element value in InnerList)
			{
				Point p = value.Position;
				if (p.X == (int)x)
				{
					if (value.Position.Y == (int)y)
					{
						return value;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Uses ordinal, case-sensitive string equality, so "iron" does not match "Iron".
		/// </summary>
		public Element Contains(string name)
		{
			foreach (Element value in InnerList)
			{
				if (name == value.Name)
				{
					return value;
				}
			}
			return null;
		}
	}
}
