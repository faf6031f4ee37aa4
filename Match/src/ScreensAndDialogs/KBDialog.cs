/*
 * Shows a dialog in which characters on the left and right take turns speaking the lines of a
 * scenario's cues, then closes it. One constructor marks a key building's intro as shown and runs
 * the intro sequence, which sets IsPlayClicked before closing; the other runs the outro sequence
 * and only closes. Both place the first cue's character up front and start both character groups
 * hidden. ScenarioTask swaps characters in as cues need them, and for each cue it types text into
 * a bubble while waiting for a tap that stops the typing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs
{
	public class KBDialog : Dialog
	{
		public bool IsPlayClicked { get; private set; }

		bool closed;
		/// <summary>
		/// Marker names tried in order when a character is set up; the first one the character has
		/// becomes its default animation, so the outro prefers Happy01 and falls back to Idle01.
		/// </summary>
		readonly List<string> animations = new List<string>();
		List<BoardGoal> goals;
		Widget[] slots;
		/// <summary>
		/// Null until SetupCharacter places a character on that side; ScenarioTask compares cues
		/// against these to decide whether to rebuild.
		/// </summary>
		Character? currentLeftCharacter;
		Character? currentRightCharacter;

		public KBDialog(City city, int buildingId, KBDialogScenario scenario) : base("Shell/KBDialog", "Show", Layer.Dialog)
		{
			// An id past the end of the progress list yields no building, so the flag is set only
			// for ids within range.
			var kb = buildingId < city.Data(The.Progress).KeyBuildings.Count ? city.Data(The.Progress).KeyBuildings[buildingId] : null;
			if (kb != null) {
				kb.IsKbDialogIntroShown = true;
			}

			Root.Tasks.Add(IntroTask(scenario?.Cues));

			animations.Add("Idle01");

			var firstCue = scenario?.Cues.FirstOrDefault();
			if (firstCue != null) {
				SetupCharacter(firstCue.Side, firstCue.Character, firstCue.ShowHandler);
			}

			Root["CharLeftGroup"].RunAnimation("Hidden");
			Root["CharRightGroup"].RunAnimation("Hidden");

			OnOrientationChanged();
		}

		public KBDialog(KBDialogScenario scenario) : base("Shell/KBDialog", "Show", Layer.Dialog)
		{
			Root.Tasks.Add(OutroTask(scenario?.Cues));

			animations.Add("Happy01");
			animations.Add("Idle01");

			var firstCue = scenario?.Cues.FirstOrDefault();
			if (firstCue != null) {
				SetupCharacter(firstCue.Side, firstCue.Character, firstCue.ShowHandler);
			}

			Root["CharLeftGroup"].RunAnimation("Hidden");
			Root["CharRightGroup"].RunAnimation("Hidden");

			OnOrientationChanged();
		}

		void SetupCharacter(Side side, Character character, System.Action<Widget> showHandler)
		{
			switch (side) {
				case Side.Left:
					currentLeftCharacter = character;
					break;
				default:
					currentRightCharacter = character;
					break;
			}

			var characterObject = (Widget) Node.CreateFromAssetBundle($"Shell/Chars/Char_{character}");

			// The first child of each side's container acts as a template; every other child,
			// including a previously placed character, is removed, so a side holds one character
			// at a time.
			var parent = side == Side.Left ? (Widget) Root["CharLeft"] : Root["CharRight"];
			var template = (Widget) parent.Nodes[0];
			parent.Nodes.RemoveAll(n => n != template);
			parent.Nodes.Add(characterObject);
			characterObject.Position = template.Position;
			characterObject.Pivot = template.Pivot;
			characterObject.Pivot = template.Pivot;
			// The template's Trigger animator is cloned onto the new character so it carries the
			// same trigger animation.
			characterObject.Animators.Add(template.Animators["Trigger"].Clone());
			characterObject.Visible = true;
			template.Visible = false;

			showHandler.SafeInvoke(characterObject);


			// The left side runs UI_Right01 and the right side UI_Left01 on the Cameras animation.
			characterObject.RunAnimation(side == Side.Left ? "UI_Right01" : "UI_Left01", "Cameras");

			foreach (var animName in animations) {
				if (characterObject.Markers.Exists(m => m.Id == animName)) {
					characterObject.DefaultAnimation.Run(animName);
					break;
				}
			}

			(side == Side.Left ? Root["CharLeftGroup"] : Root["CharRightGroup"])
				.TryRunAnimation(side == Side.Left ? "Speak" : "Listen");
		}

		public void AssignMapSnapshot()
		{
			Map.Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHereGroup/MapPieceRenderToTextureHere"));
		}

		IEnumerator<object> IntroTask(List<KBDialogScenario.Cue> cues)
		{
			yield return Root;

			yield return ScenarioTask(cues);

			CloseAndPlay();
		}

		IEnumerator<object> OutroTask(List<KBDialogScenario.Cue> cues)
		{
			yield return Root;

			yield return ScenarioTask(cues);

			Close();
		}

		IEnumerator<object> ScenarioTask(List<KBDialogScenario.Cue> cues)
		{
			if (cues == null) {
				yield break;
			}

			var charLeftGroup = Root["CharLeftGroup"];
			var charRightGroup = Root["CharRightGroup"];
			var speechBubbleLeft = Root["SpeechBubble01Group"];
			var speechBubbleRight = Root["SpeechBubble02Group"];

			bool firstCueBlaat = true;
			// Stores last speaking character side.
			Side? lastSide = null;
			// Skipped cues are filtered out first, so they neither change characters nor count as
			// the first cue.
			foreach (var cue in cues.Where(c => !c.Skip)) {
				if (cue.Side == Side.Left) {
					// Rebuilds when the side is empty, shows a different character, or the cue has
					// its own show handler, so a handler runs even for the same character.
					if (!currentLeftCharacter.HasValue ||
						currentLeftCharacter.Value != cue.Character ||
						cue.ShowHandler != null) {
						SetupCharacter(Side.Left, cue.Character, cue.ShowHandler);
					}
				}
				if (cue.Side == Side.Right) {
					if (!currentRightCharacter.HasValue ||
						currentRightCharacter.Value != cue.Character ||
						cue.ShowHandler != null) {
						SetupCharacter(Side.Right, cue.Character, cue.ShowHandler);
					}
				}
				// Groups change only when the speaker's side changes. For cues Left, Left, Right:
				// the first shows the left group, the second does nothing, the third shows the
				// right group and hides the left.
				if (!lastSide.HasValue || cue.Side != lastSide.Value) {
					if (firstCueBlaat) {
						if (cue.Side == Side.Left) {
							charLeftGroup.TryRunAnimation("Show");
						} else {
							charRightGroup.TryRunAnimation("Show");
						}
					} else {
						charLeftGroup.TryRunAnimation(cue.Side == Side.Left ? "Show" : "Hide");
						charRightGroup.TryRunAnimation(cue.Side == Side.Right ? "Show" : "Hide");
					}
					lastSide = cue.Side;
				}
				var bubble = cue.Side == Side.Left ? speechBubbleLeft : speechBubbleRight;
				var bubbleText = (RichText)bubble["Text"];
				bubbleText.Text = cue.Text;
				// Zero hides the text until PrintTextTask types it out.
				bubbleText.MaxDisplayCharacters = 0;
				// Blank text plays with no bubble, but the cue still waits for a tap.
				bool withBubble = !string.IsNullOrWhiteSpace(cue.Text);
				var printTextTaskTag = new object();
				var showTapToSkip = false;

				IEnumerator<object> CuePlayingTask()
				{
					if (withBubble) {
						yield return bubble.RunAnimation("Show");

						yield return Toolbox.PrintTextTask(bubbleText, 50);
					}

					yield return 0.5f;
					if (withBubble) {
						bubble["SpeechBubble"].RunAnimation("Continue");
					}

					// The tap hint is flagged about 5.2 seconds after typing ends.
					yield return 4.7f;
					showTapToSkip = true;
				}

				IEnumerator<object> CueFinishingTask()
				{
					var tapGroup = Root["TapGroup"];

					while (!Input.WasMousePressed()) {
						if (showTapToSkip) {
							showTapToSkip = false;
							tapGroup?.TryRunAnimation("Show");
						}
						yield return null;
					}

					tapGroup?.TryRunAnimation("Def");
					// A tap before CuePlayingTask finishes stops it here, cutting off the typing
					// and its timers.
					Root.Tasks.StopByTag(printTextTaskTag);
					yield return null;
				}

				Root.Tasks.Add(CuePlayingTask, printTextTaskTag);
				yield return CueFinishingTask();
				if (withBubble) {
					yield return bubble.RunAnimation("Hide");
				}
				firstCueBlaat = false;
			}

			// Only the last speaker's group is still shown, so hiding it leaves both groups
			// hidden.
			if (lastSide.HasValue) {
				if (lastSide.Value == Side.Left) {
					charLeftGroup.TryRunAnimation("Hide");
				} else {
					charRightGroup.TryRunAnimation("Hide");
				}
			}
		}

		void CloseAndPlay()
		{
			IsPlayClicked = true;
			Close();
		}
	}
}
