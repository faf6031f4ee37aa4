/*
 * Confirms sending a free life back to a friend: Yes runs onOk and then closes, No only closes.
 */
using System;
using Lime;
using Match.Social;

namespace Match
{
	public class SendLifeBack : Dialog
	{
		public SendLifeBack(SocialUser friend, Action onOk) : base("Shell/SendLifeBack", "Show", Layer.Dialog)
		{
			Root["Text"].Text = "[35]Sending a free life to {0} as a gratitude.".Localize(friend.Name);
			Root["BtnYes"].Clicked = () => { onOk.SafeInvoke(); Close(); };
			Root["BtnNo"].Clicked = () => { Close(); };
		}
	}
}
