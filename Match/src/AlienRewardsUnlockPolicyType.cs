namespace Match
{
	/// <summary>
	/// Values of Config.AlienRewardsUnlockPolicy. Any other value (0 by default) lets every reward
	/// be generated, opened or not.
	/// </summary>
	public static class AlienRewardsUnlockPolicyType
	{
		public const int OnlyNotOpenedRewards = 1;
		public const int OnlyNotOpenedRewardsAndUnlock = 2;
	}
}
