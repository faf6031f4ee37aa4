/*
 * Three fixed-message alerts built on AlertDialog. Each one adds its own OK handler with +=, so
 * the base handler, which hides the alert and raises Closed, still runs, and runs first. Two of
 * them also log a screen view when created; ServersAreUnreachableDialog logs only the OK tap.
 */
using Lime;

namespace Match
{
	public class NoInternetConnectionDialog : AlertDialog
	{
		public NoInternetConnectionDialog ()
			:base("[]No internet connection was found.\n\nPlease try again later.")
		{
			FtueTracker.Instance.Log (FtueTracker.Screen.No_Internet);
			var btnOk = Root ["BtnOk"];
			btnOk.Clicked += () => {
				FtueTracker.Instance.Log(FtueTracker.Action.Tap_Ok);
			};
		}
	}

	public class ServersAreUnreachableDialog : AlertDialog
	{
		public ServersAreUnreachableDialog()
		:base("[]Servers are down or unreachable.\n\nPlease try again later.")
		{
			var btnOk = Root ["BtnOk"];
			btnOk.Clicked += () => {
				FtueTracker.Instance.Log(FtueTracker.Action.Tap_Ok);
			};
		}
	}

	public class PurchasesUnavailableDialog : AlertDialog
	{
		public PurchasesUnavailableDialog()
		:base("[]You must be online and signed in to Google Play in order to make purchases.")
		{
			FtueTracker.Instance.Log (FtueTracker.Screen.Purchases_Unavailable);
			var btnOk = Root ["BtnOk"];
			btnOk.Clicked += () => {
				FtueTracker.Instance.Log(FtueTracker.Action.Tap_Ok);
			};
		}
	}
}
