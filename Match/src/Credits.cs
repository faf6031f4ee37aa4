/*
 * Scrolls the credits text on its own and lets the user drag it, wrapping it around whenever it
 * leaves the parent area. The OK button and the Android back button both close it and run the
 * optional callback, logging the close to the tracker.
 */
using Lime;
using System;

namespace Match
{
	public class Credits : Dialog
	{
		private Action onClose;
		private Widget scrollGroup;
		private Vector2? draggingStartMousePos;

		public Credits(
			Action onClose = null
		) : base ("Shell/Credits")
		{
			FtueTracker.Instance.Log(FtueTracker.Screen.Credits);
			this.onClose = onClose;
			// When the current language is "JP", every text style shrinks to 90% and gains one
			// unit of space after.
			if (The.Application.CurrentLanguage == "JP")
			foreach (var ts in Root.DescendantsOf<TextStyle>()) {
				ts.Size *= 0.9f;
				ts.SpaceAfter += 1;
			}

			scrollGroup = Root["CreditsScrollGroup"];
			var text = (RichText)Root["CreditsAll"];
			var height = text.MeasureText().Height;
			scrollGroup.Height = height + The.World.Height;
			text.Height = scrollGroup.Height;

			Root["BtnOk"].Clicked = OkButton_Clicked;
			Root.Updating += Update;
		}

		private void Update(float delta)
		{
			if (Input.WasMouseReleased()) {
				FtueTracker.Instance.Log(FtueTracker.Action.Drag_Text);
				draggingStartMousePos = null;
			} else if (Input.WasMousePressed()) {
				draggingStartMousePos = MousePosition;
			}

			if (draggingStartMousePos != null) {
				var newPos = MousePosition;
				// While the mouse is held, the group follows the vertical mouse movement since the
				// last frame; otherwise Y drops by 200 units per second.
				scrollGroup.Y += newPos.Y - draggingStartMousePos.Value.Y;
				draggingStartMousePos = newPos;
			} else {
				scrollGroup.Y -= delta * 200;
			}

			var parentWidget = scrollGroup.Parent.AsWidget;
			// Wraps across the parent: with parent height 600 and group height 2000, Y 601 becomes
			// -1999 and Y -2001 becomes 599.
			if (scrollGroup.Y > parentWidget.Height) {
				scrollGroup.Y -= parentWidget.Height + scrollGroup.Height;
			} else if (scrollGroup.Y < -scrollGroup.Height) {
				scrollGroup.Y += parentWidget.Height + scrollGroup.Height;
			}

			scrollGroup.X = parentWidget.Width / 2;
		}

		private void OkButton_Clicked()
		{
			FtueTracker.Instance.Log(FtueTracker.Action.Tap_Close);
			Close();
			onClose.SafeInvoke();
		}

		protected override bool HandleAndroidBackButton()
		{
			OkButton_Clicked();
			return true;
		}
	}
}
