/*
 * Lets the player type an age of one or two digits into a text field with a custom blinking caret,
 * and passes it to The.Progress.SetupPlayerAge when OK is clicked. The constructor sets up the
 * editor, the caret display and the OK button. A per-frame handler on the button enables it again
 * whenever the text changes. A task focuses the editor shortly after the dialog opens. Each
 * orientation change replaces the running LiftDialogTask for the window and the age field with a
 * new one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Lime;

namespace Match
{
	public class EnterAgeDialog : Dialog
	{
		private Editor editor;
		private Widget prevFocusedWidget;
		private Widget btnOk;

		/// <summary>
		/// Holds the current LiftDialogTask so the next orientation change can remove it before
		/// starting another.
		/// </summary>
		private Task liftTask;

		public EnterAgeDialog() : base("Shell/EnterAge")
		{
			var age = Root["Win/Age"] as SimpleText;
			age.HitTestTarget = true;
			// AcceptText admits only text that int.TryParse reads with NumberStyles.None, so no
			// sign, spaces or separators. With MaxLength 2, the possible values run from 0 to 99.
			var editorParams = new EditorParams() {
				SoftKeyboardType = SoftKeyboardType.Phone,
				MaxLength = 2,
				MaxLines = 1,
				AcceptText = (text) => { int r; return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out r); }
			};

			editor = new Editor(age, editorParams, age);
			new CaretDisplay(age, editor.CaretPos, new CaretParams {
				BlinkInterval = 0.4f,
				CaretPresenter = new NiceVerticalLineCaret { Thickness = 3, Color = new Color4(57, 111, 207) }
			});

			btnOk = Root["BtnOk"];
			var prevAgeText = string.Empty;
			// The text is checked again only when it differs from the last seen value. "" or "0"
			// disables OK, while "7" or "42" enables it.
			btnOk.Updated += (dt) => {
				if (prevAgeText != age.Text) {
					prevAgeText = age.Text;
					btnOk.Enabled = !string.IsNullOrEmpty(age.Text) && int.Parse(age.Text) != 0;
				}
			};
			btnOk.Enabled = false;
			btnOk.Clicked = () =>
			{
				The.Progress.SetupPlayerAge(int.Parse(age.Text));
				Close();
			};

			Root.Tasks.Add(ShowOnScreenKeyboardTask());
		}

		IEnumerator<object> ShowOnScreenKeyboardTask()
		{
			// Waits 0.5 before focusing the editor.
			yield return 0.5f;
			editor.FocusableWidget.SetFocus();
		}

		IEnumerator<object> UpdateFocusTask()
		{
			while (!IsTopDialog())
				yield return null;
			while (true) {
				if (prevFocusedWidget != Widget.Focused) {
					if (Widget.Focused == Root) {
						editor.FocusableWidget.SetFocus();
					}
					prevFocusedWidget = Widget.Focused;
				}
				yield return null;
			}
		}

		protected override void OnOrientationChanged()
		{
			// The previous lift task is removed and disposed first, so only one copy runs after
			// repeated rotations.
			if (liftTask != null) {
				Root.Tasks.Remove(liftTask);
				liftTask.Dispose();
			}
			liftTask = Root.Tasks.Add(LiftDialogTask(Root["Win"], Root["Win/Age"], 0));
			base.OnOrientationChanged();
		}

		public class NiceVerticalLineCaret : CustomPresenter, ICaretPresenter
		{
			public Vector2 Position { get; set; }
			public Color4 Color { get; set; }
			public bool Visible { get; set; }

			public float Thickness { get; set; } = 1;
			public float Width { get; set; }

			public override void Render(Node node)
			{
				if (Visible) {
					var widget = (SimpleText) node;
					widget.PrepareRendererState();
					// The caret runs from y 30 to y 170 at the caret's X. A positive Width offsets
					// the far corner to form a box.
					var p0 = new Vector2(Position.X, 30);
					var p1 = p0 + new Vector2(Width, 140);
					// A Width of zero or less draws a plain line; otherwise the same corners are
					// drawn as a rectangle outline.
					if (Width <= 0) {
						RendererWrapper.Current.DrawLine(p0, p1, Color, Thickness, LineCap.Butt);
					} else {
						RendererWrapper.Current.DrawRectOutline(p0, p1, Color, Thickness);
					}
				}
			}
		}
	}
}
