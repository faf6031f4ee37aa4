/*
 * Saved state of one key building; IsBuilt holds once State reaches CompletedLevel or beyond.
 */
using Yuzu;

namespace Match
{
	public class KeyBuildingData
	{
		[YuzuMember] public KbState State;
		[YuzuMember] public KbState VisualState;
		[YuzuMember] public bool IsKbDialogIntroShown;
		[YuzuMember] public bool IsLevelForThisKBEverStarted;

		public bool IsBuilt => State >= KbState.CompletedLevel;
	}
}
