/*
 * Shows a text prompt on the alert layer with an OK button and an optional cancel button. Each
 * button closes the dialog and then runs its callback, and the Android back button acts as cancel.
 * The scene behind it keeps rendering and updating.
 */
using System;
using Lime;

namespace Match
{
	public class Confirmation : Dialog
	{
		private readonly Action onCancel;

		protected override bool DisableBackgroundRendering => false;

		protected override bool DisableBackgroundUpdating => false;

		public Confirmation(
			string text,
			Action onOk,
			bool cancelButtonVisible = true,
			Action onCancel = null,
			bool noHeader = false,
			string btnOkCustomText = null
		) : base ("Shell/Confirmation", "Show", Layer.Alert)
		{
			this.onCancel = onCancel;
            Root["Win"].RunAnimation(noHeader ? "NoHeader":"Def");
            Root["Text"].Text = text;
			Root["Text"].As<RichText>().Minify();
			if (btnOkCustomText != null)
			{
				Root["BtnOk"]["Caption"].Text = btnOkCustomText;
			}
			// Close comes first, so the callback runs with this dialog already closed.
			Root["BtnOk"].Clicked = () => {
				Close();
				onOk.SafeInvoke ();
			};
			Root["BtnCancel"].Visible = cancelButtonVisible;
			Root["BtnCancel"].Clicked = () => {
				Close();
				onCancel.SafeInvoke ();
			};
		}

		protected override bool HandleAndroidBackButton()
		{
			Close();
			onCancel.SafeInvoke();
			return true;
		}
	}
}
