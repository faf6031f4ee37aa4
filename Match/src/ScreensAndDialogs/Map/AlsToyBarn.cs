/*
 * Supplies the dialogue scenarios played before and after each key building on this map. The kbId
 * passed in starts at zero, so the switches run on kbId + 1 with cases 1 to 6, and any other id
 * falls back to the base map's scenario. Each scenario is an ordered list of cues, each naming a
 * character, the screen side and a localized string. One outro cue also gives its character widget
 * a task that sets up a stone idle animation.
 */
using System.Collections.Generic;
using Lime;

namespace Match.ScreensAndDialogs.Map
{
	class AlsToyBarn : Map
	{
		/// <summary>
		/// Dialogue shown before a key building; e.g. kbId 0 selects case 1, two lines spoken by
		/// Jessie on the left.
		/// </summary>
		public override KBDialogScenario GetIntroKBScenario(int kbId)
		{
			switch (kbId + 1)
			{
				case 1:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB1_Phrase1),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB1_Phrase2)
					);
				case 2:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB2_Phrase1),
						new KBDialogScenario.Cue(Character.Slinky, Side.Right, Strings.Meet_Jessie_KB2_Phrase2));
				case 3:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB3_Phrase1),
						new KBDialogScenario.Cue(Character.Rex, Side.Right, Strings.Meet_Jessie_KB3_Phrase2));
				case 4:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB4_Phrase1),
						new KBDialogScenario.Cue(Character.Bullseye, Side.Right, Strings.Meet_Jessie_KB4_Phrase2),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB4_Phrase3));
				case 5:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB5_Phrase1),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB5_Phrase2));
				case 6:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB6_Phrase1),
						new KBDialogScenario.Cue(Character.Rex, Side.Right, Strings.Meet_Jessie_KB6_Phrase2),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Meet_Jessie_KB6_Phrase3),
						new KBDialogScenario.Cue(Character.Rex, Side.Right, Strings.Meet_Jessie_KB6_Phrase4));
				default: return base.GetIntroKBScenario(kbId);
			}
		}

		/// <summary>
		/// Dialogue shown after a key building, chosen the same way as the intro.
		/// </summary>
		public override KBDialogScenario GetOutroKBScenario(int kbId)
		{
			switch (kbId + 1)
			{
				case 1:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Als_Toys_KB1_Phrase1),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Als_Toys_KB1_Phrase2));
				case 2:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Slinky, Side.Right, Strings.Als_Toys_KB2_Phrase1),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Als_Toys_KB2_Phrase2));
				case 3:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Rex, Side.Right, Strings.Als_Toys_KB3_Phrase1),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Als_Toys_KB3_Phrase2));
				case 4:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Rocky_Gibraltar, Side.Right, Strings.Als_Toys_KB4_Phrase1, false,
							ch => ch.LateTasks.Add(StoneIdleTask(ch), null)),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Als_Toys_KB4_Phrase2));
				case 5:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Wheezy, Side.Right, Strings.Als_Toys_KB5_Phrase1),
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Als_Toys_KB5_Phrase2));
				case 6:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, Strings.Als_Toys_KB6_Phrase1));
				default: return base.GetOutroKBScenario(kbId);
			}
		}

		/// <summary>
		/// Removes every AnimationBlender from the character's descendants before trying
		/// "Stone_Idle", so that animation runs with the blenders gone; the task finishes on its
		/// first step.
		/// </summary>
		private static IEnumerator<object> StoneIdleTask(Widget character)
		{
			foreach (var node in character.Descendants)
			{
				node.Components.Remove<AnimationBlender>();
			}
			character.TryRunAnimation("Stone_Idle");
			yield break;
		}
	}
}
