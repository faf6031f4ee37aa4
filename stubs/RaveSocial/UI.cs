// Stand-in for the RaveSocial SDK UI: toasts go to the implementation the game sets; scenes are not shown.
using Android.Content;

namespace CO.Ravesocial.Sdk.UI
{
	public interface IRaveToastDisplay : Android.Runtime.IJavaObject
	{
		void ShowToast(Context context, string message);
		void ShowWelcomeUserToast(Context context, string userName);
	}

	public static class RaveToast
	{
		public static IRaveToastDisplay Implementation { get; private set; }

		public static void SetImplementation(IRaveToastDisplay implementation)
		{
			Implementation = implementation;
		}
	}
}

namespace CO.Ravesocial.Sdk.UI.Scenes
{
	public interface ILoginSceneListener : Android.Runtime.IJavaObject
	{
		void OnSceneComplete(bool isAnonymous, bool isAccountCreated, string providerType, bool cancelled, RaveException exception);
	}
}

namespace CO.Ravesocial.Bigfishscenepack
{
	using CO.Ravesocial.Sdk;

	public class BigFishSignUpData : Java.Lang.Object
	{
	}

	public interface IBigFishSceneCompleteListener : Android.Runtime.IJavaObject
	{
		void OnSceneComplete(RaveCallbackResult result, BigFishSignUpData signUpData, RaveException exception);
	}
}
