namespace Periodic_Tables
{
	/// <summary>
	/// Encapsulates an element group (for example the alkali metals) whose coloured banner
	/// is drawn on top of the ElementPanel: a label whose Position is the banner's first cell
	/// (it spans three cells to the right) and whose Color the elements of the group take.
	/// </summary>
	public class Group : Label
	{
	}
}
