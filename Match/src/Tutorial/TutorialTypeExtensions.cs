namespace Match.Tutorial
{
	/// <summary>
	/// Whether a tutorial was shown is kept in the current progress (GameProgress.ShownTutorials).
	/// </summary>
	public static class TutorialTypeExtensions
	{
		public static bool IsShown(this TutorialType type)
		{
			return The.Progress.ShownTutorials.Contains((int)type);
		}

		public static void SetAsShown(this TutorialType type)
		{
			The.Progress.ShownTutorials.Add((int)type);
		}

		public static void Reset(this TutorialType type)
		{
			The.Progress.ShownTutorials.Remove((int)type);
		}
	}
}
