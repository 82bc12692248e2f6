namespace Periodic_Tables
{
	/// <summary>
	/// Raised by ElementPanel.ElementSelectedClick with the element that was clicked.
	/// </summary>
	public delegate void ElementSelectedEventHandler(object sender, ElementSelectedEventArgs e);
}
