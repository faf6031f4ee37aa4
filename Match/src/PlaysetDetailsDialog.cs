/*
 * Shows one playset's details screen. It loads the set's artwork from its asset bundle, puts the
 * character and each item into a locked, unlocked or completed pose, and wires the buttons. It
 * then starts ShowNewTask, a coroutine that reveals anything not yet seen. For each reveal it
 * marks progress seen, saves, reapplies the poses and may go on to the item popup, tutorial hints
 * or the diagram dialog. animationsToWait is shared by that task and the action button so that
 * reveals and button-driven animations do not overlap, and RefreshCollectionProgress redraws the
 * progress bar after every state change.
 */
#pragma warning disable 642
#pragma warning disable 162
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using SpaceRanger;
using Match.Tutorial;

namespace Match
{
	public class PlaysetDetailsDialog : Dialog
	{
		/// <summary>
		/// When the set has something new, the dialog opens with the variant without UI, and
		/// ShowNewTask brings the UI in later with "UIShow".
		/// </summary>
		private static string ShowAnimation(PlaysetModel.PlaysetConfig @set)
		{
			return !@set.ExistsSomethingNew() ? "Show" : "ShowWithoutUI";
		}

		/// <summary>
		/// Tag for the item info coroutine, so that only one popup task can exist on Root.Tasks at
		/// a time.
		/// </summary>
		private readonly object infoTaskTag = new object();
		private readonly System.Action cityChangeHandler;
		private readonly PlaysetModel.PlaysetConfig @set;
		/// <summary>
		/// Read before any refresh overwrites the text, so it can be reused as the format for the
		/// bonus chapter percentage.
		/// </summary>
		private readonly string progressFormatString;
		private readonly string playsetPath;
		/// <summary>
		/// Index into the list of "Action" markers, advanced cyclically by BtnAction.
		/// </summary>
		private int currentCharAnimation;
		/// <summary>
		/// Set only by BtnBack, so the Closed handler can tell the playset list which way the
		/// dialog was dismissed.
		/// </summary>
		private bool closingByBackButton;

		private readonly Widget playsetContainer;
		/// <summary>
		/// Widgets whose animations must finish before the next reveal step. WaitForAnimationsTask
		/// empties it, and while it is non-empty BtnAction ignores taps.
		/// </summary>
		private List<Widget> animationsToWait;

		/// <summary>
		/// Filled only for the "Woody" set, and ShowInfoTask reads it only for that set.
		/// </summary>
		List<GiftBoxConfig> boxes;

		public PlaysetDetailsDialog(System.Action cityChangeHandler, PlaysetModel.PlaysetConfig @set, bool toRight = false)
			: base("Shell/PlaysetDetails", ShowAnimation(@set), Layer.Dialog)
		{ 
			this.cityChangeHandler = cityChangeHandler;
			this.@set = @set;
			progressFormatString = Root["PlayGroup/ProgressText"].Text;
			playsetPath = string.Format("Shell/Playsets/{0}", @set.BundleName);

			Closed += () =>
			{
				// Only the first visible PlaysetListDialog, if any, is notified.
				Dialog.VisibleDialogs.OfType<PlaysetListDialog>().FirstOrDefault()?.DetailsClosing(closingByBackButton);
			};

			Root["BtnBack"].Clicked += () =>
			{
				closingByBackButton = true;
				Close();
			};
			Root["BtnCancel"].Clicked += Close;

			playsetContainer = Root["PlaysetContainer"];
			// The placeholder child is disposed so the bundle's playset node becomes the
			// container's content.
			playsetContainer.FirstChild.UnlinkAndDispose();
			
			var playset = Node.CreateFromAssetBundle(playsetPath + "Playset");
			playset.PushToNode(playsetContainer);
			Root["PlaysetsNames"].RunAnimation(@set.Name);

			// Poses are applied from the seen flags, so unseen unlocks keep their earlier pose
			// until ShowNewTask reveals them.
			ShowInitialState(@set);

			Root.Tasks.Add(ShowNewTask());
			
			animationsToWait = new List<Widget>();

			playset.RunAnimation("Show");

			var itemInfo = Root["ItemInfo"];
			var playsetGroup = Root["Set"];

			var charAnimations = new List<string>();

			var animatedChar =  playsetGroup["AnimatedChar"];

			// Keeps Play markers whose id starts with "Action", in marker order; this list is the
			// cycle that BtnAction plays.
			foreach (var marker in animatedChar.Markers)
			{
				if (marker.Action != MarkerAction.Play)
				{
					continue;
				}

				if (string.IsNullOrEmpty(marker.Id))
				{
					continue;
				}

				if (marker.Id.StartsWith("Action"))
				{
					charAnimations.Add(marker.Id);
				}
			}

			if (charAnimations.Count > 0)
			{
				playsetGroup["BtnAction"].Clicked += () =>
				{
					if (animatedChar.IsRunning ||
					    animationsToWait.Any() ||
					    itemInfo.Visible ){
						return;
					}
					animatedChar.RunAnimation(charAnimations[currentCharAnimation]);
					// With 3 markers the index goes 0, 1, 2, 0.
					currentCharAnimation = (currentCharAnimation + 1) % charAnimations.Count;
				};
			}

			foreach (var it in @set.Items)
			{
				playsetGroup[it.Name]["BtnInformation"].Clicked += () =>
				{
					// Repeated taps while a popup is running are ignored instead of stacking
					// popups.
					if (!Root.Tasks.AnyTagged(infoTaskTag))
					{
						Root.Tasks.Add(ShowInfoTask(@set, it), infoTaskTag);
					}
				};
			}

			// For Woody, each item's label shows the unlocking level of the first AndysRoom gift
			// box whose reward names that item, and the label is hidden when no box matches. The
			// early return keeps the question marks visible only for this set.
			if (@set.Name == "Woody")
			{
				boxes = CityTools.GetConfig(City.AndysRoom).GiftBoxes.ToList().FindAll(a => a.Rewards.Any(b => b.Type == GiftBoxRewardType.Playset && b.Playset.Contains("Woody") ));

				foreach (var it in @set.Items)
				{
					var box = boxes.Find(c => c.Rewards.Any(b => b.Playset.Contains(it.Name)));
					
					if (box != null)
					{
						playsetGroup[it.Name]["LevelNumber"]["Number"].Text = "[]Level {0}".Localize(box.UnlockingLevel);
					}
					else
					{
						playsetGroup[it.Name]["LevelNumber"].Visible = false;
					}
				}
				
				return;
			}
			else
			{
				foreach (var widget in playsetGroup.Descendants.OfType<Widget>().Where(w => w.Id == "QuestionMark"))
				{
					widget.Visible = false;
				}
			}
		}

		/// <summary>
		/// Fills the item popup and waits for a tap. A locked item shows a hint: the unlocking
		/// level for Woody items with a matching box, otherwise generic text. An unlocked item
		/// shows its found date. With isNew the date reads "Found now", and "Empty" is played
		/// before "Show" and "Get" after it, so the item appears to be collected. The coroutine
		/// ends after "Hide" finishes.
		/// </summary>
		private IEnumerator<object> ShowInfoTask(PlaysetModel.PlaysetConfig @set, PlaysetModel.ItemConfig item, bool isNew = false)
		{
			var itemInfoGroup = Root["ItemInfoGroup"];
			var itemInfo = itemInfoGroup["ItemInfo"];

			itemInfoGroup["ItemName"].Text = item.LocalizableName;

			var info = itemInfoGroup.Find<SimpleText>("Info");
			var dateValue = itemInfoGroup.Find<SimpleText>("Date");

			var isItemUnlocked = item.IsUnlocked(@set);
			
			if (!isItemUnlocked)
			{
				itemInfo.RunAnimation("Info");
				var box = @set.Name == "Woody"
					? boxes.Find(c => c.Rewards.Any(b => b.Playset.Contains(item.Name)))
					: null;
				if (box != null)
				{
					info.Visible = false;
					var unlockingLevel = box.UnlockingLevel;
					
					var infoWoody = itemInfoGroup.Find<SimpleText>("InfoWoody");
					infoWoody.Text = "[]Play to level {0} to collect this toy!".Localize(unlockingLevel);
					infoWoody.Visible = true;
				}
				else
				{
					info.Text = "[]Keep playing to collect this piece.";
				}
			}
			else
			{
				itemInfo.RunAnimation("Got");
				// Converted to local time so the shown day matches the player's clock.
				var itemCollectionDate = item.GetProgress(@set).FoundDateTime.ToLocalTime();
				if (isNew)
				{
					dateValue.Text = "[]Found now";
				}
				else if (The.Application.CurrentCultureInfo.Name == "en")
				{
					string suffix;
					// Day mod 20 gives 1, 21 → "st"; 2, 22 → "nd"; 3, 23 → "rd"; 11 to 13 stay
					// "th". Day 31 gives 11 and would get "th", so it is overridden below.
					int modDay = itemCollectionDate.Day%20;
					switch (modDay)
					{
						case 1:
							suffix = "st";
							break;
						case 2:
							suffix = "nd";
							break;
						case 3:
							suffix = "rd";
							break;
						default:
							suffix = "th";
							break;
					}

					if (itemCollectionDate.Day == 31)
					{
						suffix = "st";
					}

					// Builds the full month name, a two-digit day and the suffix, followed by a
					// comma and the year.
					dateValue.Text = "[]Found {0}".Localize(itemCollectionDate.ToString("MMMM dd") + suffix + itemCollectionDate.ToString(", yyyy"));
				}
				else
				{
					string localizedDate = itemCollectionDate.ToString(The.Application.CurrentCultureInfo.DateTimeFormat.ShortDatePattern);
					dateValue.Text = "[]Found {0}".Localize(localizedDate);
				}
			}

			var textureWidget = Root["FitItemToContainer/Item01"];

			var serializableTexture = new SerializableTexture(item.Texture);
			textureWidget.Texture = serializableTexture;
			// Sized to the texture's own pixel size first, so FitToContainer scales it from its
			// natural proportions.
			textureWidget.Size = (Vector2)serializableTexture.ImageSize;
			textureWidget.FitToContainer();

			if (isItemUnlocked && isNew)
			{
				itemInfo.RunAnimation("Empty");
			}
			yield return itemInfoGroup.RunAnimation("Show");

			if (isItemUnlocked && isNew)
			{
				itemInfo.RunAnimation("Get");
			}

			// The popup stays until any press.
			while (!Input.WasMousePressed())
			{
				yield return null;
			}

			yield return itemInfoGroup.RunAnimation("Hide");
		}

		/// <summary>
		/// Reveal sequence. It plays the opening animation. If the set itself is unseen, it unlocks
		/// the character and then the items via a marker callback. Each newly found item then flies
		/// to its slot. A just-completed set plays its completion, and the task ends with the
		/// tutorial, diagram or UI follow-up.
		/// </summary>
		private IEnumerator<object> ShowNewTask()
		{
			// Materialized before anything is marked seen, so the loop below keeps its list.
			var newItems = @set.GetNewItems().ToList();

			yield return Root.RunAnimation(ShowAnimation(@set));

			var wasSomethingNew = false;
			var setGroup = Root["Set"];

			// Waits until none of the queued widgets is running, then empties the list so the next
			// step starts fresh and BtnAction works again.
			IEnumerator<object> WaitForAnimationsTask()
			{
				yield return Lime.Task.WaitWhile(() =>
				{
					return animationsToWait.Any(a => a.IsRunning);
				});

				animationsToWait.Clear();
			}

			void MarkAsSeen(PlaysetProgress.ItemProgress itemProgress)
			{
				// The achievement counter rises only when this single change turns the set from
				// complete-but-unseen into complete-and-seen, so it counts once per set.
				bool prevComplete = @set.IsComplete() && !@set.IsCompleteAndSeen();

				itemProgress.HasBeenSeen = true;

				if (prevComplete && @set.IsComplete() && @set.IsCompleteAndSeen())
				{
					The.Progress.Achievements.CompletedPlaysetsCount++;
				}

				The.ApplicationData.Save();

				ShowInitialState(@set);

				wasSomethingNew = true;
			}

			void ShowItems()
			{
				foreach (var it in @set.Items)
				{
					animationsToWait.Add(setGroup[it.Name]);
					setGroup[it.Name].RunAnimation("Unlock");

					RefreshCollectionProgress(@set);
				}
			}

			var charGroup = setGroup["CharGroup"];
			var spline = charGroup["FlyingRewards/Spline"];
			var endPoint = spline.Find<SplinePoint>("End");
			// Captured before any marking, because MarkAsSeen would make this false.
			bool isJustCompletedPlayset = @set.IsComplete() && !@set.IsCompleteAndSeen();
			var progress = @set.GetProgress();

			if( progress != null && !progress.HasBeenSeen ){
			
				charGroup.RunAnimation("Unlock");
				animationsToWait.Add(charGroup);
				// The marker fires inside the character's Unlock animation. ShowItems adds the
				// items to animationsToWait while the wait is already polling, so the wait also
				// covers their animations.
				charGroup.Markers["ShowItemsHere"].CustomAction = ShowItems;

				var reward = new GiftBoxReward
				{
					Type = GiftBoxRewardType.Playset,
					Playset = @set.Name
				};

				GiftBoxDialog.SetupRewardTemplate(charGroup["RewardTemplate"], reward, false);
				// The flying reward ends at the action button. The position is given as a fraction
				// of the spline's size.
				endPoint.Position = (setGroup["BtnAction"].CalcPositionInSpaceOf(spline) / spline.Size);

				yield return WaitForAnimationsTask();

				MarkAsSeen(progress);
			}

			foreach (var item in newItems)
			{
				charGroup.RunAnimation("AddNewItem");
				animationsToWait.Add(charGroup);
				// Reassigned each iteration so the marker targets the current item's slot; each
				// iteration captures its own item.
				charGroup.Markers["UnlockItemHere"].CustomAction = () =>
				{
					animationsToWait.Add(setGroup[item.Item1.Name]);
					setGroup[item.Item1.Name].RunAnimation("Complete");

					RefreshCollectionProgress(@set);
				};

				var reward = new GiftBoxReward
				{
					Type = GiftBoxRewardType.Playset,
					Playset = item.Item1.GetId(@set)
				};

				GiftBoxDialog.SetupRewardTemplate(charGroup["RewardTemplate"], reward, false);
				endPoint.Position = (setGroup[item.Item1.Name]["BtnInformation"].CalcPositionInSpaceOf(spline) / spline.Size);

				yield return WaitForAnimationsTask();

				MarkAsSeen(item.Item2);
			}

			if (isJustCompletedPlayset)
			{
				// Both animations run together, and the wait covers both.
				animationsToWait.Add(Root["SetComplete"].RunAnimation("Start"));
				animationsToWait.Add(charGroup.RunAnimation("Complete"));
				yield return WaitForAnimationsTask();
			}

			bool someSetIsCompleted = false;
			// Stops at the first complete set.
			for (var i = 0; i < PlaysetModel.PlaysetConfigs.Count && !someSetIsCompleted; i++)
			{
				if (PlaysetModel.PlaysetConfigs[i].IsComplete())
				{
					someSetIsCompleted = true;
				}
			}

			if (wasSomethingNew)
			{
				// True only if the first-details tutorial had not yet been shown. It is marked
				// shown at once, so it runs at most once.
				bool isTutorialDisplayed = !TutorialType.FirstPlaysetDetails.IsShown();
				TutorialType.FirstPlaysetDetails.SetAsShown();

				// With no complete set, the first time shows the popup for the first new item, two
				// hints and the diagram, then closes with the UI hidden and never reaches
				// "UIShow". Later times show only the diagram.
				if (!someSetIsCompleted)
				{
					Toolbox.LogCustomPlacement("Post_PlaysetPiece", Toolbox.CustomPlacementType.Default);
					if (isTutorialDisplayed)
					{
						if (newItems.Any())
						{
							yield return ShowInfoTask(@set, newItems.First().Item1, true);
						}

						yield return ShowFirstPlaysetPartTutorialTask();

						Root["UI"].Visible = false;
						Close();
						yield break;
					}
					else
					{
						yield return ShowDiagramTask();
					}
				}

				yield return Root.RunAnimation("UIShow");

				// On the first-time path the popup was already shown, so here it follows the UI
				// only when the tutorial had been seen before.
				if (!isTutorialDisplayed && newItems.Any())
				{
					yield return ShowInfoTask(@set, newItems.First().Item1, true);
				}
			}
		}

		/// <summary>
		/// Unseen unlock → everything locked. Complete and seen → everything completed. Otherwise
		/// the character is unlocked and each item is completed only once its unlock has been seen.
		/// </summary>
		private void ShowInitialState(PlaysetModel.PlaysetConfig @set)
		{
			var setGroup = Root["Set"];

			if (!@set.IsUnlockedAndSeen())
			{
				setGroup["CharGroup"].RunAnimation("Locked");
				foreach (var item in @set.Items)
				{
					setGroup[item.Name].RunAnimation("Locked");
				}
			}
			else if (@set.IsCompleteAndSeen())
			{
				setGroup["CharGroup"].RunAnimation("Completed");
				foreach (var item in @set.Items)
				{
					setGroup[item.Name].RunAnimation("Completed");
				}
			}
			else
			{
				setGroup["CharGroup"].RunAnimation("UnLocked");
				foreach (var item in @set.Items)
				{
					setGroup[item.Name].RunAnimation(item.IsUnlockedAndSeen(@set) ? "Completed" : "Unlocked");
				}
			}

			RefreshCollectionProgress(@set);
		}

		private IEnumerator<object> ShowFirstPlaysetPartTutorialTask()
		{
			var tutorialData = new TutorialData
			{
				IsCentered = false,
				HighlightPositionFunc = () => Root.Size * new Vector2(0.5f, 0.6f),
				Text = "[]Collect all the playset to unlock Woody's Story Levels!",
				Position = TutorialData.PositionMode.Bottom,
			};

			var dialog = NewTutorialDialog(tutorialData);

			// Each hint must close before the next one opens.
			yield return Task.WaitWhile(() => !dialog.IsClosed);

			tutorialData = new TutorialData
			{
				IsCentered = false,
				HighlightPositionFunc = () => Root.Size * new Vector2(0.5f, 0.6f),
				Text = "[]Keep playing to find all the other pieces.",
				Position = TutorialData.PositionMode.Bottom,
			};

			dialog = NewTutorialDialog(tutorialData);

			yield return Task.WaitWhile(() => !dialog.IsClosed);

			yield return ShowDiagramTask();
		}

		/// <summary>
		/// After the diagram dialog closes, the accelerometer is put under manual zero force while
		/// the progress bar is moved into Root and back. Its layer, position, parent and sibling
		/// index are saved first so it returns exactly where it was, and auto control is restored
		/// afterwards.
		/// </summary>
		private IEnumerator<object> ShowDiagramTask()
		{
			var diagram = new PlaysetsDiagramDialog();
			yield return diagram.WaitForClosed();
			var accelerometer = WidgetContext.Current.Root.Components.Get<AccelerometerComponent>();
			yield return accelerometer.ToManualForceControl(Vector2.Zero, 0.5f);
			var progressBarRoot = Root["Progress"];
			int progressLayer = progressBarRoot.Layer;
			var pos = progressBarRoot.Position;
			var oldParent = progressBarRoot.ParentWidget;
			int indexInParent = progressBarRoot.ParentWidget.Nodes.IndexOf(progressBarRoot);
			progressBarRoot.Position = progressBarRoot.CalcPositionInSpaceOf(Root);
			progressBarRoot.Layer = 33;
			progressBarRoot.Unlink();
			Root.PushNode(progressBarRoot);
			progressBarRoot.Layer = progressLayer;
			progressBarRoot.Position = pos;
			progressBarRoot.Unlink();
			oldParent.Nodes.Insert(indexInParent, progressBarRoot);
			yield return accelerometer.ToAutoForceControl(0.5f);
		}

		/// <summary>
		/// A locked set shows "Locked". A set that is complete and seen shows its bonus chapter
		/// state and points BtnPlay at that chapter. Otherwise the bar shows a fraction.
		/// </summary>
		private void RefreshCollectionProgress(PlaysetModel.PlaysetConfig @set)
		{
			if (!@set.IsUnlocked())
			{
				Root["PlayGroup"].RunAnimation("Locked");
				return;
			}

			if (@set.IsCompleteAndSeen())
			{
				if (!CityTools.IsCompleted(@set.BonusChapter))
				{
					Root["PlayGroup"].RunAnimation("SetComplete");
					Root["PlayGroup/ProgressText"].Text = string.Format(progressFormatString, CityTools.GetProgressPercent(@set.BonusChapter));
				}
				else
				{
					Root["PlayGroup"].RunAnimation("BonusChapterComplete");
				}

				// Assigned, not added, so repeated refreshes do not stack handlers.
				Root["BtnPlay"].Clicked = () => PlayBonusChapter(@set.BonusChapter);

				return;
			}

			Root["PlayGroup"].RunAnimation("InProgress");
			// Counts the character as a part. With 5 items of which 2 are seen: 3/6.
			var newPlayed = @set.GetUnlockedAndSeenItems().Count + 1;

			const int plusForStartPart = 1;
			var denominator = @set.Items.Length + plusForStartPart;

			var progress = Root["PlayGroup/Progress"];
			progress["Text"].Text = $"{newPlayed}/{denominator}";

			Marker markerStart;
			// The bar is posed by time between the "Progress" marker and the earliest marker after
			// it. For example, with start 1.0, end 2.0 and 3/6, the time is 1.5.
			if (progress.Markers.TryFind("Progress", out markerStart))
			{
				double startTime = markerStart.Time;
				var endTime = double.MaxValue;

				foreach (var marker in progress.Markers)
				{
					if (marker.Frame <= markerStart.Frame || !(endTime > marker.Time))
					{
						continue;
					}

					endTime = marker.Time;
				}

				float part = (float)newPlayed / denominator;
				progress.AnimationTime = startTime + part * (endTime - startTime);
			}
		}

		private void PlayBonusChapter(City city)
		{
			var mapLoaderOptions = new MapLoaderOptions
			{
				City = city,
				DeltaThreshold = 200,
				AfterFadeIn = () =>
				{
					// After the new map has faded in, the handler runs and this dialog closes.
					cityChangeHandler.SafeInvoke();
					Close();
				}
			};

			new MapLoader(mapLoaderOptions);
		}

		protected override bool HandleAndroidBackButton()
		{
			// Does not set closingByBackButton, and returns true to report the press as handled.
			Close();
			return true;
		}
	}
}
