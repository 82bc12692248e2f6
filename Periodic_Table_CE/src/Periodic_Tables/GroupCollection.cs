using System;
using System.Collections;

namespace Periodic_Tables
{
	/// <summary>
	/// Encapsulates a collection of Groups whose banners are drawn in the ElementPanel.
	/// </summary>
	public class GroupCollection : System.Collections.CollectionBase
	{
		public GroupCollection()
		{
		}
		/// <summary>
		/// Type Group accessor.
		/// This sets or returns a reference to a Group
		/// object.
		/// </summary>
		public Group this[int index]
		{
			get { return (Group)List[index]; }
			set { List[index] = value; }
		}
		/// <summary>
		/// Adds a reference to a Group object
		/// </summary>
		/// <param name="value"></param>
		public void Add(Group value)
		{
			// Adding does not redraw the panel. The banner appears the next time the table is
			// rebuilt.
			List.Add(value);
		}
	}
}
