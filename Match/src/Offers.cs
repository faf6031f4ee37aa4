/*
 * Builds one OfferVisual for each offer in the city config, pairing it with the saved Offer that
 * has the same WidgetName and the Button of that name on the map. Missing saved entries are
 * created first. Each visual shows the chest's state, opens OfferDialog when the offer is unlocked
 * and untaken, and shows a timed tip bubble otherwise. The accept callback marks the saved offer
 * accepted before notifying the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs.Map;

namespace Match
{
	public class Offers
	{
		private readonly List<OfferVisual> visuals = new List<OfferVisual>();
		private readonly City city;
		private readonly CityData cityData;
		/// <summary>
		/// Takes the first untaken offer whose UnlockingLevel does not exceed the number of levels
		/// in the city data.
		/// </summary>
		public OfferVisual FirstReachableAndUntaken => visuals.FirstOrDefault(o => !o.Data.IsAccepted && !(o.Config.UnlockingLevel > cityData.Levels.Count));
		public IEnumerable<OfferVisual> Reachable => visuals.Where(o => o.Data.IsReachable(city));

		public int IndexOf(OfferVisual offer) => visuals.IndexOf(offer);

		public Offers(City city, Map map, Widget mapWidget, Action<OfferVisual> onOfferAccept, Action takeSnapshotHandler)
		{
			this.city = city;
			var cityConfig = city.GetConfig();
			cityData = city.Data(The.Progress);
			foreach (var offerConfig in cityConfig.Offers) {
				// Adds missing progress entries, so saved data grows to match the config; the
				// lookup below then always finds one.
				if(!cityData.Offers.Exists(o => o.WidgetName == offerConfig.WidgetName))
					cityData.Offers.Add(new Offer(offerConfig.WidgetName));
				var offerData = cityData.Offers.First(o => o.WidgetName == offerConfig.WidgetName);
				var offerVisual = new OfferVisual(city, offerData, offerConfig, map, mapWidget.Find<Button>(offerData.WidgetName), 
					onOfferAccept, takeSnapshotHandler);
				visuals.Add(offerVisual);
			}
		}
		public class OfferVisual
		{
			public readonly Offer Data;
			public readonly OfferConfig Config;
			public readonly Button Button;
			public readonly Widget Widget;
			private readonly Widget chest;
			public readonly City City;
			private bool bubbleIsShowing;
			private readonly Action<OfferVisual> onOfferAccept;
			private readonly Action takeSnapshotHandler;
			private readonly Map map;

			public OfferVisual(City city, Offer data, OfferConfig config, Map map, Button button, Action<OfferVisual> onOfferAccept, Action takeSnapshotHandler)
			{
				City = city;
				Data = data;
				Config = config;
				Widget = button.ParentWidget;
				Button = button;
				this.onOfferAccept = onOfferAccept;
				this.takeSnapshotHandler = takeSnapshotHandler;
				chest = Widget["ResChest"];
				this.map = map;
				button.RunAnimation("Def");
				button.Clicked = OnClick;
				UpdateView();
			}

			public List<Widget> GetChestBatteriesWidgets()
			{
				return chest.Descendants.OfType<Widget>().Where(d => d.Id == "Battery").ToList();
			}

			private void UpdateView()
			{
				chest.RunAnimation("Idle");
				// Unlocked untaken offers are flagged as introduced; accepted ones show an empty
				// chest with its batteries hidden.
				if (Data.IsUnlocked(City) && !Data.IsAccepted)
				{
					Data.IsIntroduced = true;
				}
				else if (Data.IsAccepted)
				{
					chest.RunAnimation("Empty");
					GetChestBatteriesWidgets().ForEach(w => w.Visible = false);
				}
				Widget.Visible = Data.IsReachable(City);
			}

			private void OnClick()
			{
				if (Data.IsUnlocked(City))
				{
					if (Data.IsAccepted)
						Widget.Tasks.Add(ShowTipForUsedOffer);
					else
					{
						var nextToUnlockKb =
							CityExtensions.Data(City, The.Progress).KeyBuildings.FirstOrDefault(kb => !kb.IsBuilt);
						// True when some key building is unbuilt and its resources are not yet
						// collected.
						var hasKbsToUnlock = nextToUnlockKb != null 
							&& (nextToUnlockKb.State != KbState.Collected) && nextToUnlockKb.State != KbState.ReachedAndCollected;
						// True only when every key building is built.
						var justOneKbRemained = nextToUnlockKb == null;
						// Taken before the dialog opens, ahead of any acceptance.
						takeSnapshotHandler();
						var dialog = new OfferDialog(City, Config, () => {
							Data.IsAccepted = true;
							onOfferAccept(this);
							chest.RunAnimation("StartOpen");
						}, hasKbsToUnlock, justOneKbRemained);
					}
				}
				else if (!Data.IsAccepted)
				{
					chest.RunAnimation("CantOpen");
					
					// First throws if no branch shares the offer's UnlockingLevel.
					var branchConfig = City.GetConfig().Branches.First(b => b.UnlockingLevel == Config.UnlockingLevel);
					Widget.Tasks.Add(ShowTipForOfferUnlocking(Config.UnlockingLevel, branchConfig.Levels.Count));
				}
			}

			private IEnumerator<object> ShowTipForOfferUnlocking(int levelToComplete, int levelBranchToComplete)
			{
				yield return ShowTipTask("Def", "[]Complete Level {0}-{1} to reach.".Localize(levelToComplete, levelBranchToComplete));
			}

			private IEnumerator<object> ShowTipForUsedOffer()
			{
				yield return ShowTipTask("AlotOfText", "[]This offer was used. Try to find other offers or collect batteries on the levels".Localize());
			}

			private IEnumerator<object> ShowTipTask(string animation, string text)
			{
				// The flag drops repeat clicks while a bubble is on screen and is cleared only
				// after Hide finishes.
				if (!bubbleIsShowing)
				{
					bubbleIsShowing = true;
					var bubble = Widget["OfferBubble"];
					var tip = bubble["Tip"];
					if (animation != null)
						bubble["TipGroup"].RunAnimation(animation);
					if (text != null)
						tip.Text = text;
					yield return bubble.RunAnimation("Show");
					// Keeps the bubble up for 3 seconds before hiding it.
					yield return 3;
					yield return bubble.RunAnimation("Hide");
					bubbleIsShowing = false;
				}
			}

			public bool IsReached()
			{
				var cityData = City.Data(The.Progress);
				// UnlockingLevel is one-based, so level 4 reads BranchLevels[3].
				var completedLevels = cityData.BranchLevels[Config.UnlockingLevel - 1];
				var cityConfig = City.GetConfig();
				var branchConfig = cityConfig.Branches.First(b => b.UnlockingLevel == Config.UnlockingLevel);
				// Example: a branch of 3 levels needs the main level completed, at least 3
				// entries, and each entry's index completed below.
				if (!cityData.IsLevelCompleted(Config.UnlockingLevel - 1) || completedLevels.Count < branchConfig.Levels.Count)
					return false;
				for (int i = 0; i < completedLevels.Count; i++)
					if (!cityData.IsLevelCompleted(Config.UnlockingLevel - 1, i))
						return false;
				return true;
			}
		}
	}
}
