namespace EasySense_Software
{
	/// <summary>The three user levels, in the order of LevelOptions.Level (0 to 2).</summary>
	public enum Level
	{
		Basic = 0,
		Intermediate,
		Advanced
	}
}
