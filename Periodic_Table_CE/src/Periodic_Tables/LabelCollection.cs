using System;
using System.Collections;

namespace Periodic_Tables
{
	/// <summary>
	/// Encapsulates a collection of Labels which will either be drawn in the ElementPanel
	/// or used to draw a string to a printer document.
	/// </summary>
	public class LabelCollection : System.Collections.CollectionBase
	{
		public LabelCollection()
		{
		}
		/// <summary>
		/// Type Label accessor.
		/// This sets or returns a reference to a Label
		/// object.
		/// </summary>
		public Label this[int index]
		{
			// The cast throws InvalidCastException if a non-Label was stored through the untyped
			// IList.
			get { return (Label)List[index]; }
			set { List[index] = value; }
		}
		/// <summary>
		/// Adds a reference to a Label object
		/// </summary>
		/// <param name="value"></param>
		public void Add(Label value)
		{
			// Adding does not redraw the panel. The label appears the next time the table is
			// rebuilt.
			List.Add(value);
		}
		/// <summary>
		/// Gets the index in the string collection of
		/// the reference to the Label object.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns> 
		public int IndexOf(Label value)
		{
			// Returns -1 when the label is absent.
			return List.IndexOf(value);
		}
		/// <summary>
		/// Inserts a reference to a Label object into the
		/// collection of string at the 'index' computed.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void Insert(int index, Label value)
		{
			List.Insert(index, value);
		}
		/// <summary>
		/// Removes a reference to a Label object from the collection.
		/// </summary>
		/// <param name="value"></param>
		public void Remove(Label value)
		{
			// Matches by reference, since Label does not override Equals. CollectionBase throws
			// ArgumentException if the label is not present.
			List.Remove(value);
		}
		/// <summary>
		/// Checks the whole collection to see if the Label object
		/// is present.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool Contains(Label value)
		{
			return List.Contains(value);
		}
	}
}
