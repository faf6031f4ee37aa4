/*
 * A blocking alert shown on the alert layer; OK closes it.
 */
using System.Collections.Generic;
using Lime;

namespace Match
{
	public class UnsupportedServerProgressVersion : Dialog
	{
		public UnsupportedServerProgressVersion() : base("Shell/SyncTip", "Show", Layer.Alert)
		{
			Root["BtnOk"].Clicked += Close;
		}

		/// <summary>
		/// Because this is an iterator, the dialog is created only when iteration starts, and it
		/// yields until the dialog disappears.
		/// </summary>
		public static IEnumerator<object> Show()
		{
			var view = new UnsupportedServerProgressVersion();
			yield return view.WaitForDisappear();
		}
	}
}
