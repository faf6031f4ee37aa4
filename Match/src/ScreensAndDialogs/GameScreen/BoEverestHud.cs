/*
 * Drives a climbing progress HUD. Goal progress becomes a position from 0 to 1, the character
 * walks toward it at a fixed speed, and that position scrubs the root animation between its
 * "Progress" and "Complete" markers. The owner calls Update each frame, then LevelComplete and
 * EventComplete when a level or the event ends. Those two set an override that freezes Update
 * while a "Fall", "CompleteSubLevel" or "Start" animation plays, and IsAnimating reports when it
 * has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class BoEverestHud
	{
		private Widget root;
		private List<BoardGoal> goals;
		private int total;
		private float currentPosition;
		private Widget character;
		private Widget rope;
		private Marker ropeEndMarker;
		private int ropeSegment;

		private bool walking;
		private bool animationOverride;
		private bool animationOverrideStopped;

		private bool won;

		private double minTime;
		private double maxTime;

		private const float MinWalkDist = 0.16f;
		private const float WalkSpeed = 0.5f;

		public BoEverestHud(Widget container, List<BoardGoal> goals, int levelNum)
		{
			this.goals = goals;

			var hud = Node.CreateFromAssetBundle("Game/Locations/Event01_boEverest/Match3Hud").AsWidget;
			container.Nodes.Clear();
			container.AddNode(hud);
			hud.Size = container.Size;

			Dialog.ApplyOrientationAnimations(container);

			root = hud["Progress"];
			character = root["CharGroup"];
			rope = root["RopeAnimating"];
			// The rope segment is levelNum clamped to 0..3 plus one, so levelNum 5 picks marker
			// "End4". The rope and background below use 0..4 plus one, so the same levelNum runs
			// animation "5".
			ropeSegment = NumericExtensions.Clamp(levelNum, 0, 3) + 1;
			ropeEndMarker = rope.Markers["End" + ropeSegment];
				
			minTime = root.Markers["Progress"].Time;
			maxTime = root.Markers["Complete"].Time;
			levelNum = NumericExtensions.Clamp(levelNum, 0, 4) + 1;
			root["Rope"].RunAnimation(levelNum.ToString());
			root["BG"].RunAnimation(levelNum.ToString());

			root.RunAnimation("Idle");
			total = goals.Sum(g => g.Target);
		}

		public void Update(float delta)
		{
			if (animationOverride) {
				return;
			}

			var targetPosition = CalcTargetPosition();

			if (walking) {
				currentPosition += delta * WalkSpeed;
				if (currentPosition >= targetPosition) {
					currentPosition = targetPosition;
					if (!won) {
						character.RunAnimation("Idle");
					}
					StopRopeOscillation();
					walking = false;
				}
			} else {
				var walkDelta = targetPosition - currentPosition;
				// Walking starts only for a gap of at least 0.16, or for any positive gap once the
				// target is 1, so small gains are batched. At 0.5 per unit of delta, a walk from
				// 0.2 to 0.5 takes 0.6.
				if (walkDelta >= MinWalkDist || targetPosition == 1) {
					if (walkDelta > 0) {
						character.RunAnimation("Walk");
						StartRopeOscillation();
						walking = true;
					}
				}
			}

			// Example: with the markers at times 1 and 3, position 0.25 gives animation time 1.5.
			root.AnimationTime = (maxTime - minTime) * currentPosition + minTime;

			if (!walking && won) {
				animationOverride = true;
				character.RunAnimation("CompleteSubLevel");
				character.AnimationStopped += () => animationOverrideStopped = true;
			}
		}

		public bool IsAnimating => walking || (animationOverride && !animationOverrideStopped);

		public void LevelComplete(bool won)
		{
			if (animationOverride) {
				return;
			}
			
			if (won) {
				this.won = true;
				// Update(0) sees a target of 1, so it starts or continues a walk.
				// "CompleteSubLevel" plays only once that walk ends.
				Update(0);
			} else {
				walking = false;
				StopRopeOscillation();
				animationOverride = true;
				character.RunAnimation("Fall");
				character.AnimationStopped += () => animationOverrideStopped = true;
			}
		}

		public void EventComplete()
		{
			animationOverride = true;
			animationOverrideStopped = false;
			root.RunAnimation("Start");
			root.AnimationStopped += () => animationOverrideStopped = true;
		}

		private void StartRopeOscillation()
		{
			// Jump keeps the rope animation from halting at its end marker. StopRopeOscillation
			// sets it back to Stop, so the rope comes to rest there.
			ropeEndMarker.Action = MarkerAction.Jump;
			rope.RunAnimation("Start" + ropeSegment);
		}

		private void StopRopeOscillation()
		{
			ropeEndMarker.Action = MarkerAction.Stop;
		}

		private float CalcTargetPosition()
		{
			if (won || goals.All(g => g.IsCompleted)) {
				return 1;
			}

			var remain = goals.Sum(g => g.Target - g.GetCurrent(true, true));
			// Example: targets 10 and 20 with current 4 and 5 leave 21 of 30 remaining, giving
			// 0.3.
			return 1 - (float)remain / total;
		}
	}
}
