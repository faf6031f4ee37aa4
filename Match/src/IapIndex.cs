namespace Match
{
	/// <summary>
	/// Cast to int, a shop page's coin need: Coins asks for no particular amount, so every coin
	/// pack counts.
	/// </summary>
	public enum IapIndex
	{
		Coins = 0,
	}
}
