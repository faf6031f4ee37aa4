/*
 * Supplies scripted intro and outro dialogs for this map's first six key buildings. Each dialog is
 * a list of cues that names a character, a screen side and text, and any other index uses the base
 * scenarios.
 */
using System.Collections.Generic;
using Lime;

namespace Match.ScreensAndDialogs.Map
{
	internal class PinballMachine : Map
	{
		public override KBDialogScenario GetIntroKBScenario(int kbId)
		{
			// Cases count from 1, so kbId 0 is case 1 and kbId 6 or more falls to default.
			switch (kbId + 1)
			{
				case 1:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				case 2:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Slinky, Side.Right, "[]")
					);
				case 3:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Rex, Side.Right, "[]")
					);
				case 4:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Bullseye, Side.Right, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				case 5:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")

					);
				case 6:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Rex, Side.Right, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Rex, Side.Right, "[]")
					);
				default:
					return base.GetIntroKBScenario(kbId);
			}
		}

		public override KBDialogScenario GetOutroKBScenario(int kbId)
		{
			switch (kbId + 1)
			{
				case 1:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				case 2:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Slinky, Side.Right, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				case 3:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Rex, Side.Right, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				case 4:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Rocky_Gibraltar, Side.Right, "[]", false, ch => {
						ch.LateTasks.Add(SetStoneIdle);
						IEnumerator<object> SetStoneIdle() {
							foreach (var i in ch.Descendants) {
								i.Components.Remove<AnimationBlender>();
							}
							ch.TryRunAnimation("Stone_Idle");
							yield break;
						}
					})
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				case 5:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Wheezy, Side.Right, "[]")
						,new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				case 6:
					return new KBDialogScenario(
						new KBDialogScenario.Cue(Character.Jessie, Side.Left, "[]")
					);
				default:
					return base.GetOutroKBScenario(kbId);
			}
		}
	}
}
