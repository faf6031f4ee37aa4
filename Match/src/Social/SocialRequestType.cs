/*
 * Social request kinds, each tagged through SocialRequest with a request key and a message text.
 * The coin gift texts hold a {0} slot, and the fixed gifts also pass their amount, from 10 to 500,
 * as a third attribute argument.
 */
namespace Match.Social
{
	public enum SocialRequestType
	{
		[SocialRequest("invite_friend", "[]Come Play the game with me!")]
		Invite,
		[SocialRequest("send_life", "[3]Here is a free life from me.")]
		SendLife,
		[SocialRequest("request_life", "[4]I'm out of lives, can you send me some?")]
		AskForLife,
		[SocialRequest("send_coins_10", "[]Here's {0} more coins!", 10)]
		Send10Coin,
		[SocialRequest("send_coins_50", "[]Here's {0} more coins!", 50)]
		Send50Coins,
		[SocialRequest("send_coins_100", "[]Here's {0} more coins!", 100)]
		Send100Coins,
		[SocialRequest("send_coins_300", "[]Here's {0} more coins!", 300)]
		Send300Coins,
		[SocialRequest("send_coins_500", "[]Here's {0} more coins!", 500)]
		Send500Coins,
		/// <summary>
		/// This one shares the coin text but passes no amount to the attribute, unlike the fixed
		/// gifts above.
		/// </summary>
		[SocialRequest("send_coins_config", "[]Here's {0} more coins!")]
		SendConfigCoins,
		[SocialRequest("request_money", "[10]I'm out of funds. Send me some coins.")]
		AskForCoins
	}
}
