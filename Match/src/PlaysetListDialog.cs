/*
 * Shows the player's discovered playsets as a horizontal strip of slots, in the order they were
 * found, followed by locked filler slots. The constructor clones one slot per discovered set from
 * a template, and RefreshSlots then sets each slot from progress as locked, in progress with a
 * counter and bar, or complete with a bonus chapter play button. Tapping a slot opens
 * PlaysetDetailsDialog. DetailsClosing either shows this dialog again with fresh slots or closes
 * it. Leaving for another city records the origin city on the world as a
 * PreviouslyVisitedCityComponent and calls cityChangeHandler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lime;
using Match.ScreensAndDialogs.Map;
using Match.ScreensAndDialogs.SceneElements;
using Yuzu;

namespace Match
{
	public class PlaysetListDialog : Dialog
	{
		private readonly Action cityChangeHandler;
		private readonly City fromCity;
		/// <summary>
		/// Only the slots for discovered sets are keyed here, so RefreshSlots never touches the
		/// filler slots added by AddLockedSlots.
		/// </summary>
		private ListView listView;
		private readonly Dictionary<PlaysetModel.PlaysetConfig, Widget> slots = new Dictionary<PlaysetModel.PlaysetConfig, Widget>();
		/// <summary>
		/// Set inside the map loader's AfterFadeIn and never cleared in this class, so once a bonus
		/// chapter load has faded in, further play taps are ignored.
		/// </summary>
		private bool isStartingBonusChapter;
		/// <summary>
		/// Kept after being unlinked from the layout so AddLockedSlots can clone it later,
		/// including from the debug menu.
		/// </summary>
		private Widget slotTemplate;

		public PlaysetListDialog(Action cityChangeHandler, City fromCity, PlaysetModel.PlaysetConfig playsetConfig = null) : base("Shell/PlaysetList", "Show", Layer.Dialog)
		{
			this.cityChangeHandler = cityChangeHandler;
			this.fromCity = fromCity;
			Toolbox.LogCustomPlacement("playsets_open", Toolbox.CustomPlacementType.Default);
			Root["BtnCancel"].Clicked += Close;
			ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));
			var template = Root["SlotTemplate"];
			slotTemplate = template;
			// Detached so the template itself is not shown among the slots; only its clones are
			// added to the list.
			template.Unlink();
			listView = new ListView((Frame)Root["SlotsScroll"], ScrollDirection.Horizontal, false);
			listView.Frame.ClipChildren = ClipMethod.None;
			listView.Content.RenderChainBuilder = new ScrollViewWithoutIsOnScreenTestRenderChainBuilder()
			{
				Owner = listView.Content
			};
			// The header goes in before any slot, so it sits at the start of the strip.
			listView.AddHeaderByTemplate(Root, "ShiftTemplate");

			// Ordering by FoundDateTime puts the earliest found set first.
			foreach (var item in The.Progress.PlaysetProgress.ItemsProgress.OrderBy(ip => ip.Value.FoundDateTime).ToList())
			{
				// Progress keys for items have the form "Set.Item", which matches no configured
				// set Name, so only set entries find a config and item entries are skipped by the
				// null check below.
				var set = PlaysetModel.PlaysetConfigs.Find(pc => pc.Name == item.Key);
				if (set == null)
				{
					continue;
				}

				var slot = template.Clone<Widget>();
				// Pins min and max size to the template size so the list cannot stretch or shrink
				// the slot.
				slot.MinMaxSize = slot.Size;
				listView.Add(slot);
				var iconsRoot = "Shell/Playsets/" + set.BundleName + "/";
				var charGroup = slot["CharGroup"];
				slot["NewItem"].RunAnimation("Loop");
				slot["Button"].Clicked = () => ShowDetails(set);
				charGroup["Avatar"].As<Image>().Texture = new SerializableTexture(iconsRoot + "Avatar");
				charGroup["Sky"].As<Image>().Texture = new SerializableTexture(iconsRoot + "Sky");
				charGroup["Name"].As<SimpleText>().Text = set.LocalizableName;
				slots[set] = slot;

				// Without an explicit config, the first set in discovery order that has anything
				// new is opened automatically on top of this dialog.
				if (playsetConfig == null && set.ExistsSomethingNew())
				{
					playsetConfig = set;
				}
			}

			RefreshSlots();
			// Ten always-locked placeholders follow the real slots.
			AddLockedSlots(10);

			if (playsetConfig != null)
			{
				// Passing true hides this dialog while the details are shown; DetailsClosing shows
				// it again.
				ShowDetails(playsetConfig, true);
			}
		}

		protected override bool HandleAndroidBackButton()
		{
			Close();
			return true;
		}

		/// <summary>
		/// The callback handed to the details dialog closes this dialog, records fromCity on the
		/// world unless Contains reports it present, and only then calls cityChangeHandler.
		/// </summary>
		private void ShowDetails(PlaysetModel.PlaysetConfig set, bool requiredHideDialog = false)
		{
			new PlaysetDetailsDialog(() =>
			{
				Close();
				var previouslyVisitedCityComponent = new PreviouslyVisitedCityComponent()
				{
					City = fromCity
				};
				if (!The.World.Components.Contains(previouslyVisitedCityComponent))
				{
					The.World.Components.Add(previouslyVisitedCityComponent);
				}

				cityChangeHandler.SafeInvoke();
			}, set, false);
			Root.Hidden = requiredHideDialog;
		}

		/// <summary>
		/// A close by back button returns to the list and re-reads progress so changes made while
		/// the details were open show up; any other close shuts this dialog as well.
		/// </summary>
		public void DetailsClosing(bool byBackButton)
		{
			if (byBackButton)
			{
				Root.Hidden = false;
				RefreshSlots();
			}
			else
			{
				Close();
			}
		}

		/// <summary>
		/// Buttons are enabled only for sets that are unlocked and seen, so an unlocked but unseen
		/// set stays locked-looking until it is marked seen.
		/// </summary>
		private void RefreshSlots()
		{
			foreach (var slot in slots)
			{
				var set = slot.Key;
				var widget = slot.Value;
				bool unlocked = set.IsUnlockedAndSeen();
				widget.Find<Button>("Button").Enabled = unlocked;
				widget["NewItem"].Visible = set.ExistsSomethingNew();

				if (set.IsCompleteAndSeen())
				{
					// Which completion animation plays depends on whether the set's bonus chapter
					// city is already completed.
					widget["Slot"].RunAnimation(!CityTools.IsCompleted(set.BonusChapter) ? "SetComplete" : "BonusChapterComplete");
					widget["BtnPlay"].Clicked = () => PlayBonusChapter(set.BonusChapter);
				}
				else if (unlocked)
				{
					widget["Slot"].RunAnimation("InProgress");
					// Both counts add one for the set itself. For a set with 3 items and 1 seen
					// item the text is "2/4".
					int currentItemCount = set.GetUnlockedAndSeenItems().Count + 1;
					int itemCount = set.Items.Length + 1;
					var progress = widget["Progress"];
					progress["Text"].Text = $"{currentItemCount}/{itemCount}";

					// The bar is placed between the "Progress" marker and the earliest-timed
					// marker on a later frame. With the 2/4 example, percent is 0.5, so the time
					// is halfway between the two markers.
					if (progress.Markers.TryFind("Progress", out var currentMarker))
					{
						double currentTime = currentMarker.Time;
						double nextTime = double.MaxValue;

						foreach (var marker in progress.Markers)
						{
							if (marker.Frame > currentMarker.Frame)
							{
								if (nextTime > marker.Time)
								{
									nextTime = marker.Time;
								}
							}
						}
						float percent = currentItemCount / (float)itemCount;
						progress.AnimationTime = currentTime + percent * (nextTime - currentTime);
					}
				}
				else
				{
					widget["Slot"].RunAnimation("Locked");
				}
			}
		}

		/// <summary>
		/// The flag check blocks a new start only after a previous load has reached AfterFadeIn.
		/// </summary>
		private void PlayBonusChapter(City city)
		{
			if (isStartingBonusChapter)
			{
				return;
			}

			new MapLoader(new MapLoaderOptions()
			{
				City = city,
				DeltaThreshold = 200,
				AfterFadeIn = () =>
				{
					isStartingBonusChapter = true;
					cityChangeHandler.SafeInvoke();

					var previouslyVisitedCityComponent = new PreviouslyVisitedCityComponent()
					{
						City = fromCity
					};

					if (!The.World.Components.Contains(previouslyVisitedCityComponent))
					{
						The.World.Components.Add(previouslyVisitedCityComponent);
					}

					Close();
				}
			});
		}

		/// <summary>
		/// Filler slots get no click handlers and are not tracked in slots, so they stay in the
		/// Locked state.
		/// </summary>
		private void AddLockedSlots(int count)
		{
			var template = slotTemplate;

			for (int i = 0; i < count; i++)
			{
				var slot = template.Clone<Widget>();
				slot.MinMaxSize = slot.Size;
				listView.Add(slot);
				slot["Slot"].RunAnimation("Locked");
				slot["NewItem"].Visible = false;
			}
		}

		public override void FillDebugMenuItems(RainbowDash.Menu menu)
		{
			base.FillDebugMenuItems(menu);
			menu.Section("Playsets management")
				.Item("Add 10 playsets", () => AddLockedSlots(10));
		}
	}
}
