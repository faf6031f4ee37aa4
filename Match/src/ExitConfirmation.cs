/*
 * Asks the player to confirm leaving a level and, when a life is lost, shows the lives count going
 * from Lives + 1 to Lives. The closed flag lets only the first of OK, Cancel, Escape or the
 * Android back button act, and each of them runs exactly one callback.
 */
using System;
using Lime;

namespace Match
{
	public class ExitConfirmation : Dialog
	{
		private readonly Action onOk;
		private readonly Action onCancel;
		private bool closed;

		protected override bool DisableBackgroundRendering { get { return false; } }
		protected override bool DisableBackgroundUpdating { get { return false; } }

		public ExitConfirmation(bool loseLife, bool animate, Action onOk, Action onCancel)
			: base("Shell/ExitConfirmation", "Show", Layer.Alert)
		{
			this.onOk = onOk;
			this.onCancel = onCancel;
			Root["OldLivesCount"].Text = (The.Progress.Lives + 1).ToString();
			Root["NewLivesCount"].Text = The.Progress.Lives.ToString();
			Root["Win"].RunAnimation(loseLife ? "LoseLife" : "JustExit");
			Root["TextLose"].As<IText>()?.Minify();
			Root["BtnOk"].Clicked = () => {
				if (!closed) {
					closed = true;
					// When animated, OkClose runs only after the "LoseLifeFX" animation ends or
					// the player taps.
					if (loseLife && animate) {
						var fx = Root["Win"];
						fx.RunAnimation("LoseLifeFX");
						Root.Tasks.Add(AfterAnimationOrTap(fx, OkClose));
					} else {
						OkClose();
					}
				}
			};
			Root["BtnCancel"].Clicked = CancelButton_Clicked;
			Root.Updating += delta =>
			{
				if (Root.Input.WasKeyPressed(Key.Escape) && !closed)
				{
					// Consumes the key so other handlers do not also react to the same Escape.
					Root.Input.ConsumeKey(Key.Escape);
					closed = true;
					onCancel.SafeInvoke();
					Close();
				}
			};
		}

		/// <summary>
		/// Routes the back button through the cancel path and reports it as handled.
		/// </summary>
		protected override bool HandleAndroidBackButton()
		{
			CancelButton_Clicked();
			return true;
		}

		void CancelButton_Clicked() {
			if (!closed) {
				closed = true;
				onCancel.SafeInvoke();
				Close();
			}
		}

		void OkClose() {
			onOk?.Invoke();
			Close();
		}
	}
}
