namespace Match.Scenario.Types
{
	/// <summary>
	/// The strategy the director settled on for one play of a level; Off when it does not steer.
	/// </summary>
	public enum StrategyResult
	{
		Off,
		Linear,
		HelpThenLinear,
		Liver,
	}
}
