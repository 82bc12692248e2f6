using System;

namespace Periodic_Tables
{
	/// <summary>
	/// Extends the EventArgs class for ElementSelected.
	/// </summary>
	public class ElementSelectedEventArgs : EventArgs
	{
		/// <summary>
		/// The element that was under the mouse when the panel was clicked.
		/// </summary>
		private Element _Element;
		public ElementSelectedEventArgs(Element element)
		{
			_Element = element;
		}
		public Element Element
		{
			get { return _Element; }
		}
	}
}
