/*
 * Builds the end-of-level recap dialog. It fills the score, coin and level-number labels, puts
 * each nonzero resource into a numbered slot, and picks a layout animation from the coin amount
 * and the slot count. It then copies the map snapshot onto placeholder images. The frame stays
 * hidden until FlyTask moves it in along a caller-supplied point, bumps it and wires the claim
 * button. FlyTask may then queue the first-resources tutorial, which waits for the dialog's
 * animations to stop before it highlights the first resource slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lime;
using Match.ScreensAndDialogs.Map;
using Match.Tutorial;

namespace Match.ScreensAndDialogs
{
	class LevelRecapDialog : Dialog
	{
		/// <summary>
		/// Called again on every frame of FlyTask, so the frame follows a point that may be moving.
		/// </summary>
		Func<Vector2> attachmentPos;
		Rewards rewards;
		City city;
		int levelIndex;

		public LevelRecapDialog(LevelIdentity levelIdentity, LevelInfo levelInfo, Rewards rewards, int coinsAmount, int score,
			int prevScore, Func<Vector2> attachmentPos, bool isHard)
			: base("Shell/LevelRecap", "Show", Layer.Dialog)
		{
			this.city = levelIdentity.City;
			this.levelIndex = levelIdentity.Index;
			this.attachmentPos = attachmentPos;
			this.rewards = rewards;
			if (isHard)
				Root.RunAnimation("HardLevel", "Difficulty");

			DailyEvent dailyEvent = rewards.dailyEvent;
			if (dailyEvent != null && dailyEvent.IsCompleted() && dailyEvent.IsGoldFever)
			{
				int rewardAmount = dailyEvent.GoldFeverReward;
			}

			Root["ScoreAmount"].Text = score.Localize();
			Root["CoinsAmount"].Text = coinsAmount.Localize();

			// With a sublevel, level index 2 and sublevel 0 show as "3-1"; without one, the label
			// shows "3".
			int? subIndex = levelIdentity.Sublevel;
			if (subIndex != null)
				Root["LevelNum"].Text = Root["LevelNum"].Text.Localize($"{levelIndex + 1}-{subIndex + 1}");
			else
				Root["LevelNum"].Text = Root["LevelNum"].Text.Localize(levelIndex + 1);

			Widget resourceGroupBounds = Root["RewardGroup"];
			// Counts the nonzero resources and names the slots ResGroup1, ResGroup2 and so on in
			// that order. The final count also picks the layout, so two resources plus coins give
			// "CoinsAndRes2".
			int resGroupIndex = 0;
			foreach (var kvp in rewards.resources.NonZeroResources)
			{
				resGroupIndex++;
				Widget resourceGroup = resourceGroupBounds["ResGroup" + resGroupIndex];
				foreach (var item in resourceGroup.DescendantsOf<Widget>())
				{
					resourceGroup["Amount"].Text = kvp.Value.Localize();
					// Only descendants whose id starts with "@Res" get the icon animation, and
					// resource types not listed in the switch run none.
					if (item.Id.StartsWith("@Res"))
						switch (kvp.Key)
						{
						case ResourceType.Resource1:
							item.RunAnimation("Res01");
							break;
						case ResourceType.Resource2:
							item.RunAnimation("Res02");
							break;
						case ResourceType.Resource3:
							item.RunAnimation("Res03");
							break;
						}
				}
			}
			if (coinsAmount > 0)
			{
				Root["CoinsAmount"].Text = coinsAmount.Localize();
				if (resGroupIndex > 0)
					resourceGroupBounds.RunAnimation($"CoinsAndRes{resGroupIndex}");
				else
					resourceGroupBounds.RunAnimation($"JustCoins");
			}
			else if (resGroupIndex > 0)
				resourceGroupBounds.RunAnimation($"NoCoinsRes{resGroupIndex}");
			else
				resourceGroupBounds.RunAnimation($"JustScore");

			foreach (var image in Root.DescendantsOf<Image>("MapPieceRenderToTextureHere"))
				Map.Map.Snapshot.ApplyOnImage(image);

			// Lifted to the modal layer and hidden, so it is not seen at its design position
			// before FlyTask places it.
			Root["LevelRecap"].Layer = (int)Layer.DialogModalWidget;
			Root["LevelRecap"].Visible = false;
			Root.Tasks.Add(FlyTask());
		}

		IEnumerator<object> FlyTask()
		{
			Widget frame = Root["LevelRecap"];
			Vector2 defaultPos = frame.Position;
			bool done = false;
			while (!done)
			{
				// Centers the frame vertically on the attachment point. For example, point Y 300
				// and height 200 give y 100. If y exceeds the design Y of 150, it is clamped to
				// 150 and the loop ends.
				float y = attachmentPos().Y - frame.Height / 2;
				if (y > defaultPos.Y)
				{
					y = defaultPos.Y;
					done = true;
				}
				frame.Position = new Vector2(defaultPos.X, y);
				frame.Visible = true;
				yield return null;
			}
			// The claim button is wired only after the bump, so the dialog cannot be closed
			// mid-flight. The IsShown check keeps a second tap from closing it twice.
			yield return frame.RunAnimation("Bump");
			Root["BtnClaim"].Clicked = () => {
				if (IsShown)
					Close();
			};

			int res1 = rewards.resources[ResourceType.Resource1];
			// Runs only if that tutorial has not been shown, the city is AndysRoom, the level
			// index is at most 3 and at least one Resource1 was collected.
			if (!TutorialType.MapViewFirstResources.IsShown() &&
				city == City.AndysRoom && levelIndex <= 3 && res1 > 0)
			{
				// The flag is set on the shared rewards object before the tutorial task is queued.
				rewards.FinishMapViewFirstResourcesTutorial = true;
				Root.Tasks.Add(ShowFirstResourcesTutorialTask(res1));
			}
		}

		IEnumerator<object> ShowFirstResourcesTutorialTask(int resourceCount)
		{
			// Waits until the root stops animating, so the highlight points at the slot's final
			// position.
			while (Root.IsRunning)
				yield return null;
			Widget highlightedWidget = Root["ResGroup1"];
			// Raised to the tutorial highlight layer so the slot shows above the heavy fade.
			highlightedWidget.Layer = (int)Layer.DialogTutorialHighlight;
			TutorialData tutorial = new TutorialData() {
				IsCentered = false,
				Position = TutorialData.PositionMode.Automatic,
				Text = "[]Good job! You have collected {0}<Res1> </Res1>at this level.".Localize(resourceCount),
				Accent = Accent.HeavyFade,
				HideCloseButton = true,
				HideGotItButton = false,
				HighlightPositionFunc = () => highlightedWidget.CalcCenterInSpaceOf(Root),
				BubbleWidgetOffsetFunc = w => highlightedWidget.CalcAABBInSpaceOf(Root).Height * Vector2.Down,
				BubbleLayer = Layer.DialogTutorialPopup,
			};
			var dialog = NewTutorialDialog(tutorial);
			// Limits input to the tutorial dialog, and the task then waits until that dialog
			// closes.
			dialog.Root.Input.RestrictScope();
			while (!dialog.IsClosed)
				yield return null;
		}
	}
}
