public static class Level
{
	/// <summary>
	/// The tutorials come before level 1 and are numbered 1 - numInitialTutorials up to 0.
	/// </summary>
	public const int numInitialTutorials = 3;
}
