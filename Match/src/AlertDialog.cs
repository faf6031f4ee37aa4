/*
 * Shows a modal alert with one message and an OK button; OK and the Android back button both hide
 * it with the "Hide" animation and then raise Closed. The static helpers choose which alert to
 * build for a download failure or for a lack of coins.
 */
using System;
using Lime;

namespace Match
{
	public class AlertDialog : Dialog
	{
		/// <summary>
		/// Starts with an empty handler, so Closed() can be invoked without a null check.
		/// </summary>
		public event System.Action Closed = delegate {
		};

		/// <summary>
		/// Returning false keeps the screen behind the alert rendering while the alert is up.
		/// </summary>
		protected override bool DisableBackgroundRendering {
			get {
				return false;
			}
		}

		public AlertDialog(string text) : base ("Shell/Alert", "Show", Layer.Alert)
		{
			var headerWidget = Root ["Header"] as SimpleText;
			headerWidget.OverflowMode = TextOverflowMode.Ellipsis;
			headerWidget.Text = string.Empty;
			var textWidget = Root ["Title"] as SimpleText;
			textWidget.OverflowMode = TextOverflowMode.Ellipsis;
			textWidget.Text = text;
			var btnOk = Root ["BtnOk"];
			btnOk.Clicked += () => {
				Hide("Hide");
				Closed ();
			};
		}

		protected override bool HandleAndroidBackButton ()
		{
			Hide ("Hide");
			Closed ();
			return true;
		}

		/// <summary>
		/// An IOException gets the disk-space message. Any other error gets the retry message if
		/// the network is available, and the no-connection dialog if it isn't.
		/// </summary>
		public static AlertDialog ShowDownloadError(System.Exception error)
		{
			if (error is System.IO.IOException) {
				return new AlertDialog("[4026]Not enough disk space. Free some to continue download!");
			}
			else if(Toolbox.IsNetworkAvailable ()){
				return new AlertDialog ("[1796]There was a download error. Please try downloading again.");
			}
			else{
				return new NoInternetConnectionDialog ();
			}
		}

		public static void ShowNotEnoughCoinsAlert()
		{
			// The new dialog is neither stored nor shown explicitly, so anything it does comes
			// from its construction.
			new AlertDialog("[]You don't have enough coins");
		}
	}
}
