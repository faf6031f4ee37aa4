namespace Match.Tutorial
{
	/// <summary>
	/// Whether a tip was shown is kept in the current progress (GameProgress.ShownTips).
	/// </summary>
	public static class TipTypeExtensions
	{
		public static bool IsShown(this TipType type)
		{
			return The.Progress.ShownTips.Contains((int)type);
		}

		public static void SetAsShown(this TipType type)
		{
			The.Progress.ShownTips.Add((int)type);
		}
	}
}
