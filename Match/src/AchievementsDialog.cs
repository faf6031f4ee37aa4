/*
 * Builds a scrollable list with one slot per achievement, sorted by how close each one is to its
 * next tier. On a first visit where some achievement can level up, it also runs a tutorial that
 * points at a claim button. Each slot animates its progress bar from the last seen score to the
 * current score, saving the seen score as it goes. A slot offers a claim once the shown score
 * reaches the tier maximum. Claiming raises the tier, shows a gift box, applies its bonuses after
 * the box closes, then animates progress for the next tier. Debug helpers set scores directly and
 * reopen the dialog so every slot is rebuilt from fresh data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.Debug;
using Match.ScreensAndDialogs.SceneElements;
using Match.Tutorial;
using RainbowDash;

namespace Match
{
	public class AchievementsDialog : Dialog
	{
		readonly ListView listView;
		readonly List<AchievementSlot> slots = new List<AchievementSlot>();

		public AchievementsDialog() : base("Shell/Achievements", "Show")
		{
			// The template is detached from the scene so it is not shown itself; each slot gets
			// its own clone of it.
			var SlotTemplate = Root["SlotTemplate"];
			SlotTemplate.Unlink();
			listView = new ListView(Root["SlotsScroll"] as Frame);
			listView.Frame.ClipChildren = ClipMethod.None;
			listView.AddHeaderByTemplate(Root, "ShiftTemplate");

			foreach (var achievement in Achievement.List)
			{
				slots.Add(new AchievementSlot(achievement, SlotTemplate.Clone<Widget>(), this));
			}
			// Sorts by Priority, highest first. A slot at 0.8 of its next tier comes before one at
			// 0.2. Slots with no next tier have priority -1 and go last.
			slots.Sort(new AchievementSlotComparer());
			foreach (var slot in slots)
			{
				// Pins each slot's min and max size to its current size before the list takes it.
				slot.Widget.MinMaxSize = slot.Widget.Size;
				listView.Add(slot.Widget);
			}
			ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));
			Root["BtnCancel"].Clicked += Close;
			Root.Updating += Update;
			// The tutorial runs only if it has not been marked shown and at least one achievement
			// can level up right now.
			if (!TutorialType.Achievement.IsShown() && Achievement.CanAnyBeLeveledUp)
			{
				Root.Tasks.Add(FirstAchievementTask);
			}
		}

		void Update(float delta)
		{
			// Cheat: releasing W over a slot fills that achievement to its tier maximum in place,
			// without reopening the dialog.
			if (Cheats.Enabled && Input.WasKeyReleased(Key.W))
			{
				var slot = slots.FirstOrDefault(s => s.Widget.IsMouseInWidgetSpace());
				if (slot != null)
				{
					IncreaseAchievementTier(slot.Data, false, true);
				}
			}
		}

		public override void FillDebugMenuItems(Menu menu)
		{
			base.FillDebugMenuItems (menu);
			var achievementsSection = menu.Section("Achievements");
			var toNextTierSection = achievementsSection.SubSection("To next tier");
			var toNearNextTierSection = achievementsSection.SubSection("To near next tier");
			// Final-tier achievements get no entries. Labels show the current tier plus one, read
			// when the menu is filled.
			foreach (var achievement in Achievement.List.Where(a=>!a.IsFinalTier))
			{
				toNextTierSection.Item(string.Format("{0} to Tier {1}", achievement.Name, achievement.GetCurrentTier() + 1), () => { IncreaseAchievementTier(achievement, false); });
				toNearNextTierSection.Item(string.Format("Near {0} Tier {1}", achievement.Name, achievement.GetCurrentTier() + 1), () => { IncreaseAchievementTier(achievement, true); });
			}
			achievementsSection.Item("All to next tier", () => IncreaseAllAchievementTiers(false));
			achievementsSection.Item("All to near next tier", () => IncreaseAllAchievementTiers(true));
		}

		/// <summary>
		/// With almost set, the score stops one short of the maximum: a maximum of 50 becomes 49,
		/// so no claim is offered. Without a restart, slots keep their old view until they animate
		/// again.
		/// </summary>
		void IncreaseAchievementTier(Achievement achievement, bool almost, bool requiredRestart = true)
		{
			int maxScore = achievement.GetCurrentTierMaxScore() - (almost ? 1 : 0);
			achievement.SetCurrentScore(maxScore);
			if (requiredRestart)
			{
				ReopenDialog();
			}
		}

		/// <summary>
		/// The handler is attached before Close, so the replacement dialog is only built after this
		/// one has finished hiding.
		/// </summary>
		void ReopenDialog()
		{
			Hidden += () =>
			{
				var _ = new AchievementsDialog();
			};
			Close();
		}

		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}

		/// <summary>
		/// Picks the first slot, in sorted order, that can level up. The world is locked during the
		/// show animation and until that slot's progress animation makes its claim button available
		/// and visible. Then a finger hint points at the claim button, with scrolling off and input
		/// limited to that button. Clicking it closes the hint, after which every restriction is
		/// undone and the tutorial is marked shown.
		/// </summary>
		private IEnumerator<object> FirstAchievementTask()
		{
			var achievementSlot = slots.FirstOrDefault(s => s.Data.CanBeLeveledUp);
			if (achievementSlot == null)
			{
				yield break;
			}
			var firstTimeShowAnimation = Root["FirstTimeShow"];
			var dragAwayPresenter = new DragAwayPresenter { SourceWidget = achievementSlot.Widget };
			firstTimeShowAnimation.CompoundPostPresenter.Add(dragAwayPresenter);
			using (new LockingFrame(The.World))
			{
				yield return firstTimeShowAnimation.RunAnimation("Show");

				yield return Task.WaitWhile(() => !achievementSlot.IsClaimAvailable || !achievementSlot.ClaimButton.Visible);
			}
			// The inner green button is used for hint placement, so the finger and bubble follow
			// its centre and height in dialog space.
			var actualClaimButton = achievementSlot.ClaimButton["TemplateBtnGreen"];

			var data = new TutorialData
			{
				IsCentered = false,
				Position = TutorialData.PositionMode.Automatic,
				Accent = Accent.Disabled,
				Highlight = Highlight.FingerSingleTap,
				Text = null,
				HideCloseButton = true,
				HideGotItButton = true,
				PreferedHightlightAngle = -90,
				HighlightPositionFunc = () => { return actualClaimButton.CalcCenterInSpaceOf(Root); },
				BubbleWidgetOffsetFunc = (w) => { return Vector2.Down * 0.5f * actualClaimButton.CalcAABBInSpaceOf(Root).Height; },
				BubbleLayer = Layer.Dialog
			};
			var closed = false;
			var dialog = NewTutorialDialog(data);
			// The hint dialog closes either through the claim click wired below or by other means;
			// both set the flag.
			dialog.Hidden += () => { closed = true; };
			listView.CanScroll = false;
			achievementSlot.ClaimButton.Input.RestrictScope();
			achievementSlot.ClaimButton.Clicked += dialog.Close;
			yield return Task.WaitWhile(() => !closed);
			// The handlers are removed in reverse order of setup, so the claim button keeps
			// working normally after the tutorial.
			achievementSlot.ClaimButton.Clicked -= dialog.Close;
			achievementSlot.ClaimButton.Input.DerestrictScope();
			listView.CanScroll = true;
			dragAwayPresenter.SourceWidget = null;
			firstTimeShowAnimation.CompoundPostPresenter.Remove(dragAwayPresenter);
			TutorialType.Achievement.SetAsShown();
			firstTimeShowAnimation.RunAnimation("Hide");
		}

		private void IncreaseAllAchievementTiers(bool almost)
		{
			foreach (var achievement in Achievement.List.Where(a => !a.IsFinalTier))
			{
				IncreaseAchievementTier(achievement, almost, false);
			}
			ReopenDialog();
		}

		/// <summary>
		/// View of one achievement. visibleScore is the score currently drawn, which lags behind
		/// the real score until the progress task catches it up.
		/// </summary>
		class AchievementSlot
		{
			private readonly AchievementsDialog dialog;
			private readonly Widget progressWidget;
			private readonly SimpleText progressText;
			/// <summary>
			/// These are the time of the "Progress" marker and of the next later marker. The bar is
			/// drawn by setting the animation time between them. Without that marker both stay 0
			/// and the bar does not move.
			/// </summary>
			private readonly double progressAnimationStart;
			private readonly double progressAnimationEnd;
			private readonly RichText progressDescriptionText;
			private readonly string progressDescriptionTextTemplate;
			private float visibleScore;

			public Achievement Data { get; private set; }
			public Widget Widget { get; private set; }
			public Button ClaimButton { get; private set; }
			public float Priority { get;private set; }
			/// <summary>
			/// True while the claim state is shown. It is cleared by Claim so the next tier can
			/// show it again.
			/// </summary>
			public bool IsClaimAvailable { get; private set; }

			public AchievementSlot(Achievement data, Widget widget, AchievementsDialog dialog)
			{
				this.Data = data;
				this.Widget = widget;
				this.dialog = dialog;

				progressWidget = Widget["Progress"];
				progressText = progressWidget.Find<SimpleText>("Text");
				if (this.progressWidget.Markers.TryFind("Progress", out var progressAnimationStartMarker))
				{
					progressAnimationStart = progressAnimationStartMarker.Time;
					progressAnimationEnd = progressWidget.Markers.First(m => m.Time > progressAnimationStart).Time;
				}
				var specificDescription = Widget["SpecificDescription"];
				specificDescription.RunAnimation(Data.Name);
				progressDescriptionText = specificDescription.Find<RichText>("Description");
				// The localized template keeps a placeholder for the tier maximum. The text
				// animator is removed so the animation no longer drives the formatted text.
				progressDescriptionTextTemplate = progressDescriptionText.Text.Localize();
				if (progressDescriptionText.Animators.TryFind("Text", out var textAnimator))
				{
					progressDescriptionText.Animators.Remove(textAnimator);
				}

				// Starting from the last seen score means only the change since the previous visit
				// gets animated.
				visibleScore = Data.GetLastSeenScore();
				Widget.RunAnimation("Show");
				ClaimButton = Widget.Find<Button>("BtnClaim");
				ClaimButton.Clicked += this.Claim;

				Widget["SpecificName"].RunAnimation(Data.Name);
				Widget["SpecificPics"].RunAnimation(Data.Name);

				DisplayProgress();
				// Passing true picks the "Claim" animation instead of the "Achieve" animation used
				// when the score is reached live.
				DisplayClaimIfNeeded(true);
				var currentTier = Data.GetCurrentTier();
				// Tier markers add up: tier 3 switches on all three levels and also marks the slot
				// Done.
				if (currentTier >= 3)
				{
					Widget["Level3"].RunAnimation("On");
					Widget["SpecificPics/Level3"].RunAnimation("On");
					Widget["Slot"].RunAnimation("Done");
				}
				if (currentTier >= 2)
				{
					Widget["Level2"].RunAnimation("On");
					Widget["SpecificPics/Level2"].RunAnimation("On");
				}
				if (currentTier >= 1)
				{
					Widget["Level1"].RunAnimation("On");
					Widget["SpecificPics/Level1"].RunAnimation("On");
				}
				var nextScore = Data.GetNextTierScore();
				// Score divided by the next tier score, for example 30 / 60 = 0.5. No next tier
				// gives -1, which sorts last.
				Priority = nextScore.HasValue ? (float)Data.GetCurrentScore() / nextScore.Value : -1.0f;
				
				Widget.Tasks.Add(DisplayProgressSinceLastTimeTask);
			}

			void Claim()
			{
				// Repeated clicks do nothing once the achievement can no longer level up.
				if (!Data.CanBeLeveledUp)
				{
					return;
				}
				Data.IncreaseTier();
				IsClaimAvailable = false;
				dialog.Root.Tasks.Add(StartClaimWithGiftBox);
			}

			private void DisplayProgress()
			{
				int maxScore = Data.GetCurrentTierMaxScore();
				// The shown number is rounded and capped at the maximum. A visible 57.6 with
				// maximum 50 reads "50 / 50", and the bar is clamped to full.
				var displayScore = visibleScore.Round().Min(maxScore);
				progressText.Text = $"{displayScore} / {maxScore}";
				var progress = (visibleScore / maxScore).Clamp(0.0f, 1.0f);
				// For example, start 10, end 30 and progress 0.25 give time 15.
				progressWidget.DefaultAnimation.Time = progressAnimationStart + progress * (progressAnimationEnd - progressAnimationStart);
				progressDescriptionText.Text = string.Format(progressDescriptionTextTemplate, maxScore);
			}

			private void DisplayClaimIfNeeded(bool immediate)
			{
				// The assignment runs only when no claim is shown yet. The method returns if a
				// claim is already shown or is still not available, so the animations below play
				// once per change to available.
				if (IsClaimAvailable || !(IsClaimAvailable = CheckForClaimAvailability()))
				{
					return;
				}
				Widget["Slot"].RunAnimation(immediate ? "Claim" : "Achieve");
				// Tiers 0, 1 and 2 light Level1, Level2 and Level3; any other tier throws.
				switch (Data.GetCurrentTier())
				{
					case 0:
						Widget["Level1"].RunAnimation("Get");
						Widget["SpecificPics/Level1"].RunAnimation("Get");
						break;
					case 1:
						Widget["Level2"].RunAnimation("Get");
						Widget["SpecificPics/Level2"].RunAnimation("Get");
						break;
					case 2:
						Widget["Level3"].RunAnimation("Get");
						Widget["SpecificPics/Level3"].RunAnimation("Get");
						break;
					default:
						throw new ArgumentOutOfRangeException("GetCurrentTier");
				}
			}

			private IEnumerator<object> DisplayProgressSinceLastTimeTask()
			{
				yield return Widget;
				var maxScore = Data.GetCurrentTierMaxScore();
				// The target is capped at the tier maximum, so extra score never pushes the bar
				// past full.
				var currentScore = Data.GetCurrentScore().Min(maxScore);
				// Eases visibleScore toward the target over a duration of 1.5, redrawing and
				// re-checking the claim on every step.
				foreach (var currentProgress in Task.SinMotion(1.5f, visibleScore, (float)currentScore))
				{
					visibleScore = currentProgress;
					// Saving each rounded step lets a reopened dialog resume from the point the
					// animation reached.
					Data.SetLastSeenScore(visibleScore.Round());
					DisplayProgress();
					DisplayClaimIfNeeded(false);
					yield return null;
				}
			}

			bool CheckForClaimAvailability()
			{
				// Requires the rounded shown score to equal the maximum exactly, so a claim
				// appears only after the animation reaches full.
				return Data.CanBeLeveledUp && visibleScore.Round() == Data.GetCurrentTierMaxScore();
			}

			private IEnumerator<object> StartClaimWithGiftBox()
			{
				// Bonuses are applied only after the gift box closes, then saved together.
				var bonuses = ChestBonusConfig.ConvertPurchases(Data.GetCurrentTierReward(), 0, false);
				var giftBox = new GiftBoxDialog(bonuses, true, null);
				yield return Task.WaitWhile(() => !giftBox.IsClosed);
				foreach (var bonus in bonuses)
				{
					bonus.Apply();
				}
				ApplicationData.Instance.Save();
				Widget["Slot"].RunAnimation(Data.IsFinalTier ? "Done" : "InProgress");
				DisplayProgress();

				// Starts a new progress animation toward the score of the tier just reached.
				Widget.Tasks.Add(DisplayProgressSinceLastTimeTask);
			}
		}

		class AchievementSlotComparer : IComparer<AchievementSlot>
		{
			public int Compare(AchievementSlot lhs, AchievementSlot rhs)
			{
				// Negated so larger priorities sort first.
				return lhs.Priority.CompareTo(rhs.Priority) * -1;
			}
		}
	}
}
