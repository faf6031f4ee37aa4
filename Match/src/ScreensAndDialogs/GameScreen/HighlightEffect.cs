using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	/// <summary>
	/// A highlight in the scene that pulses the items of one kind (the extra combo hint); None
	/// stops it.
	/// </summary>
	public class HighlightEffect : Widget
	{
		public ItemKind KindToPulse { get; set; } = ItemKind.None;
	}
}
