/*
 * An alert that loads the "Shell/Alert" scene itself but stays off screen until AddToWorld plays
 * "Show". Its title is looked up as RichText. OK and back both hide it and raise Closed.
 */
using Lime;

namespace Match
{
	public class PrecontructedAlertDialog : Dialog
	{
		public event System.Action Closed = delegate {
		};

		public PrecontructedAlertDialog(string text)
		{
			LoadFromFile("Shell/Alert", Layer.Alert);
			RichText richText = Root.Find<RichText>("Title");
			richText.OverflowMode = TextOverflowMode.Ellipsis;
			richText.Text = text;
			// Plain assignment replaces any handler already on the button instead of adding one.
			Root["BtnOk"].Clicked = delegate
			{
				Hide("Hide");
				Closed();
			};
		}

		public void AddToWorld()
		{
			Show("Show");
		}

		protected override bool HandleAndroidBackButton()
		{
			Hide("Hide");
			Closed();
			return true;
		}
	}
}
