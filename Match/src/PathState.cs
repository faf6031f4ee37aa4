namespace Match
{
	/// <summary>
	/// Pieces of a walker path: the six joins of two sides, the four path starts, the four end
	/// caps and the target. Values index the board's path textures.
	/// </summary>
	public enum PathState
	{
		LeftUp,
		LeftRight,
		LeftDown,
		UpRight,
		UpDown,
		RightDown,
		StartLeft,
		StartUp,
		StartRight,
		StartDown,
		FinishDown,
		FinishLeft,
		FinishUp,
		FinishRight,
		Finish
	}
}
