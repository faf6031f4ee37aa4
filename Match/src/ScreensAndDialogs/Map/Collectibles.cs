/*
 * Builds the map's collectible quests and shows each one's progress bubble; each quest is tied to
 * a key building and counts key-tier results over a run of levels. The constructor walks the
 * configs from last to first, so each collectible's range runs from its key building's unlocking
 * level up to where the next range starts. It also records which collectible owns each key-tier
 * level. Tier completions reach the owning visual through levelToCollectibleMap. Building
 * construction unlocks the visual whose range starts at that building's level. Claiming a reward
 * marks the save data and calls back to the owner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Match.RewardDialogs;

namespace Match.ScreensAndDialogs.Map
{
    public class Collectibles : IEnumerable<Collectibles.CollectibleVisual>
    {
        /// <summary>
        /// Returns the list's struct enumerator, so foreach over Collectibles does not box; the two
        /// interface versions below forward to it.
        /// </summary>
        public List<CollectibleVisual>.Enumerator GetEnumerator()
        {
            return collectibles.GetEnumerator();
        }

        IEnumerator<CollectibleVisual> IEnumerable<CollectibleVisual>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// One collectible on the map: it derives a status from unlocked, the counts and the saved
        /// rewarded flag, and drives its widget and bubble to match.
        /// </summary>
        public class CollectibleVisual
        {
            private enum Status
            {
                NotShownYet,
                Collecting,  // Показан, но не завершен
                Reward,      // Выполнен, но награда не забрана
                Done         // Выполнен, награда забрана
            }

            private readonly City city;
            private readonly Widget group;
            public readonly CollectibleDesc Сonfig;
            public readonly Widget Root;
            private readonly ITexture storyIcon;
            private readonly Widget bubbleGroup;
            private readonly Collectible data;
            public readonly int BaseLevel;
            private Status status;
            private bool unlocked;
            private readonly System.Action<CollectibleVisual> claimRewardHandler;
            private readonly Camera camera;

            /// <summary>
            /// collected and target are fixed at construction; only IsWaitingForFlyingItem changes
            /// the count that is shown.
            /// </summary>
            private readonly int collected;
            private readonly int target;
            /// <summary>
            /// While true, one item fewer is counted, so the counter rises only when the flying
            /// item lands.
            /// </summary>
            public bool IsWaitingForFlyingItem;

            public CollectibleVisual(
                City city,
                Widget root,
                Collectible data,
                int baseLevel,
                int collected,
                int target,
                bool unlocked,
                CollectibleDesc сonfig,
                System.Action<CollectibleVisual> claimRewardHandler,
                Camera camera)
            {
                this.city = city;
                Root = root;
                this.data = data;
                Сonfig = сonfig;
                BaseLevel = baseLevel;
                this.unlocked = unlocked;
                this.collected = collected;
                this.target = target;
                this.claimRewardHandler = claimRewardHandler;
                this.camera = camera;

                // Removes the "Trigger" animator before running Def.
                root.Animators.Remove(root.Animators["Trigger"]);
                root.RunAnimation("Def");

                group = root.ParentWidget;
                storyIcon = new SerializableTexture($"Locations/{city.FolderName()}/QuestIcons/{сonfig.QuestIcon}");
                bubbleGroup = root["CollectibleBubble"];
                bubbleGroup.Layer = 17;
                bubbleGroup["Text"].Text = $"{collected} / {target}";
                UpdateStatus();

                // Slot count is the non-zero resources plus one if gold is paid; gold plus two
                // resources runs "Reward03".
                var rewardCount = сonfig.Reward.NonZeroResources.Count();
                if (сonfig.RewardGold > 0)
                    rewardCount++;
                bubbleGroup["Rewards"].RunAnimation($"Reward{rewardCount:00}");
                var i = 0;
                // Gold takes slot 01, so resource slots start at 02; a Gun shows Res1 and any
                // other resource Res2.
                if (сonfig.RewardGold > 0)
                    i++;
                foreach (var r in сonfig.Reward.NonZeroResources)
                {
                    i++;
                    var rg = bubbleGroup["Rewards"][$"Reward{i:00}"];
                    switch (r.Key)
                    {
                        case ResourceType.Gun:
                            rg.RunAnimation($"Res1");
                            break;
                        default:
                            rg.RunAnimation($"Res2");
                            break;
                    }
                }

                root.Clicked = OnClick;
            }

            public void UpdateStatus()
            {
                // For example, collected 3 and target 3 with an item still flying shows "2 / 3"
                // and stays Collecting.
                var newCollected = collected - (IsWaitingForFlyingItem ? 1 : 0);
                bubbleGroup["Text"].Text = $"{newCollected} / {target}";

                // Order of checks: locked hides everything, below target is Collecting, and at or
                // above target is Done if rewarded, else Reward.
                if (!unlocked)
                    status = Status.NotShownYet;
                else if (newCollected < target)
                    status = Status.Collecting;
                else if (data.IsRewarded)
                    status = Status.Done;
                else
                    status = Status.Reward;

                switch (status)
                {
                    case Status.NotShownYet:
                        Root.Visible = false;
                        bubbleGroup.Visible = false;
                        break;
                    case Status.Collecting:
                        if (data.IsIntroduced)
                        {
                            group.TryRunAnimation("ShowOfferBubbleHere");
                            bubbleGroup.RunAnimation("Shown");
                            bubbleGroup["Info"].RunAnimation("Text");
                        }
                        else
                        {
                            // First appearance: after the two timed waits, plays the group's Show
                            // and opens the bubble when it stops, or at once if the group has no
                            // Show animation.
                            IEnumerator<object> tf()
                            {
                                yield return 2f;
                                yield return 1f;

                                void onAppearAnimFinish()
                                {
                                    // Unsubscribes itself, so the bubble opens only once.
                                    group.AnimationStopped -= onAppearAnimFinish;
                                    bubbleGroup.RunAnimation("Show");
                                }

                                if (group.TryRunAnimation("Show"))
                                    group.AnimationStopped += onAppearAnimFinish;
                                else
                                    onAppearAnimFinish();
                            }

                            Root.Tasks.Add(tf());
                            // Set at once, before the delayed task runs, so later UpdateStatus
                            // calls take the plain Shown branch.
                            data.IsIntroduced = true;
                        }

                        break;
                    case Status.Reward:
                        group.TryRunAnimation("ShowOfferBubbleHere");
                        bubbleGroup.RunAnimation("Shown");
                        bubbleGroup["Info"].RunAnimation("Reward");
                        break;
                    case Status.Done:
                        group.TryRunAnimation("ShowOfferBubbleHere");
                        bubbleGroup.Visible = false;
                        break;
                }
            }

            private void OnClick()
            {
                // Clicks in any other status do nothing.
                if (status == Status.Reward)
                {
                    new ClaimRewards(
                        city,
                        Сonfig,
                        Match.Statistics.Kontagent.Location.Map,
                        () =>
                        {
                            // On claim, the saved flag moves the status to Done, and the owner's
                            // handler runs last.
                            data.IsRewarded = true;
                            UpdateStatus();
                            claimRewardHandler(this);
                        });
                }
            }

            public void Unlock()
            {
                unlocked = true;
                Root.Visible = true;
                bubbleGroup.Visible = true;
                UpdateStatus();
            }
        }

        private readonly CityData cityData;
        private readonly CityConfig cityConfig;
        private readonly List<CollectibleVisual> collectibles = new List<CollectibleVisual>();
        /// <summary>
        /// Maps each key-tier level index to a position in collectibles, which holds the visuals in
        /// reverse config order.
        /// </summary>
        private readonly Dictionary<int, int> levelToCollectibleMap = new Dictionary<int, int>();

        public Collectibles(City city, Widget mapWidget, System.Action<CollectibleVisual> claimRewardHandler, Camera camera)
        {
            cityConfig = city.GetConfig();
            cityData = city.Data(The.Progress);

            // Upper bound of the current range: it starts at the total level count and drops to
            // each collectible's base level. With 30 levels, and buildings unlocking at 10 and 20,
            // the ranges are 20..29 and 10..19.
            var minLevel = cityConfig.Levels.Count;
            foreach (var config in cityConfig.Collectibles.Reverse())
            {
                // KbId is one-based here.
                var baseLevel = cityConfig.KeyBuildings[config.KbId - 1].UnlockingLevel;
                int target = 0;
                int collected = 0;
                for (int i = baseLevel; i < minLevel; ++i)
                {
                    if (cityConfig.Levels[i].HaveKeyTier)
                    {
                        levelToCollectibleMap[i] = collectibles.Count;
                        ++target;
                        // A key-tier level counts as collected only when its saved tier is above
                        // KeyTier; a level with no saved entry counts toward target only.
                        if (cityData.Levels.Count > i && cityData.Levels[i].tier > cityConfig.Levels[i].KeyTier)
                            ++collected;
                    }
                }
                minLevel = baseLevel;
                var unlocked = cityData.KeyBuildings[config.KbId - 1].IsBuilt;
                // Creates a save entry the first time a widget name is seen, so First below always
                // finds one.
                if (cityData.Collectibles.All(c => c.WidgetName != config.WidgetName))
                    cityData.Collectibles.Add(new Collectible(config.WidgetName));
                var collectible = cityData.Collectibles.First(c => c.WidgetName == config.WidgetName);
                collectibles.Add(new CollectibleVisual(
                    city,
                    mapWidget[config.WidgetName],
                    collectible,
                    baseLevel,
                    collected,
                    target,
                    unlocked,
                    config,
                    claimRewardHandler,
                    camera));
            }
        }

        public void HandleTierCompletion(
            FlyingStuff flyingStuff, int level, int? sublevel, bool isKeyTier, Bullets bullets)
        {
            // Non-key tiers and levels outside every range are ignored, and the flight's
            // completion callback is empty.
            if (isKeyTier)
            {
                if (levelToCollectibleMap.ContainsKey(level))
                    flyingStuff.FlyCollectible(level, sublevel, collectibles[levelToCollectibleMap[level]], () => { }, bullets);
            }
        }

        public void ShowQuestIcons()
        {
        }

        public void HandleKeyBuildingConstruction(int kbId)
        {
            // kbId is used directly as a zero-based index. The visual whose BaseLevel equals that
            // building's unlocking level is unlocked, and nothing happens if none matches.
            var kbConfig = cityConfig.KeyBuildings[kbId];
            collectibles.FirstOrDefault(c => c.BaseLevel == kbConfig.UnlockingLevel)?.Unlock();
        }
    }
}
