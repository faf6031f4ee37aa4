/*
 * Builds and drives the level markers ("bullets") on a city map. Init runs as a coroutine and
 * replaces numbered placeholder widgets in a container with clones of a normal or hard template.
 * Each clone is wrapped in a Bullet that holds its level index, tier and button state, for main
 * levels and for branch sublevels. Once every bullet exists, their labels are packed into shared
 * render textures through RectAllocator. Bullets not yet reached are kept in hidden collections;
 * the hide call, the reveal call and the hand-over call share one flag, so each acts only when the
 * other state is current. The remaining methods look bullets up by level and optional sublevel to
 * run tier completion, zoom and avatar flight animations.
 */
using System;
using System.Collections.Generic;
using Lime;
using System.Linq;
using Match.ScreensAndDialogs.SceneElements;

namespace Match
{
    public class Bullets
    {
        /// <summary>
        /// Both templates load when a Bullets is constructed; Init clones one per level, depending
        /// on whether that level's chosen variant is hard.
        /// </summary>
        private readonly Frame template = (Frame)Node.CreateFromAssetBundle("Game/Bullet");
        private readonly Frame templateHard = (Frame)Node.CreateFromAssetBundle("Game/Bullet_Hard");

        /// <summary>
        /// Main-level bullets in placeholder order, so index i holds level i (0-based); GetBullet
        /// and the indexers rely on this.
        /// </summary>
        private readonly List<Bullet> bullets = new List<Bullet>();
        /// <summary>
        /// Branch bullets keyed by the 0-based index of the main level that unlocks the branch,
        /// each list ordered by sublevel.
        /// </summary>
        private readonly Dictionary<int, List<Bullet>> branchBullets = new Dictionary<int, List<Bullet>>();
        /// <summary>
        /// Bullets at or beyond the completed-level count, that is the next playable level and
        /// later ones, which can be hidden and later revealed.
        /// </summary>
        private readonly List<Bullet> hiddenBullets = new List<Bullet>();
        private readonly Dictionary<int, List<Bullet>> hiddenBranchBullets = new Dictionary<int, List<Bullet>>();

        /// <summary>
        /// True between EnsureHiddenBulletsAreHidden and the next reveal call; it guards both, so
        /// neither repeats its work.
        /// </summary>
        private bool isHiddenBulletsHidden;

        public int Count => bullets.Count;

        /// <summary>
        /// Returns null for an index past the end instead of throwing.
        /// </summary>
        public Bullet this[int index] => index >= Count ? null : bullets[index];

        public Bullet this[int index, int? subindex]
        {
            get { return GetBullet(index, subindex); }
        }

        /// <summary>
        /// LastEnabled is the last bullet that is both visible and has an enabled button;
        /// ShowHiddenTask uses it as the avatar's destination.
        /// </summary>
        public Bullet LastVisible => bullets.LastOrDefault(bullet => bullet.Visible);
        public Bullet LastEnabled => bullets.LastOrDefault(bullet => bullet.Visible && bullet.Enabled);

        /// <summary>
        /// The member count sizes the render chain builder in Init, and each value is the index
        /// SetRenderingLayers passes to CustomRenderOrderComponent, so both sides read their layers
        /// from this one enum.
        /// </summary>
        private enum BulletLayers
        {
            Shadow = 0,
            UnderRingEffects,
            Ring,
            Button,
            PressedButton,
            ButtonEffects,
            CoinsShadow,
            Text
        }

        public IEnumerator<object> Init(City city, Frame bulletsContainer, Action<int, int?> clickHandler, bool noCoins, GiftBoxes giftBoxes, bool noTiers, LevelsGroup levelsGroup)
        {

            // Visible levels run up to the first unbuilt key building's unlocking level. Example:
            // buildings unlock at 5 and 10 and the first is unbuilt. With 3 completed,
            // visibleLevels is 5; with exactly 5 completed it moves on to the second building's
            // 10. If every building is built, only completed levels are visible. Math.Min keeps
            // secondUnbuiltKbIndex inside the list when the first unbuilt building is the last
            // one.
            var cityData = The.Progress.GetCityData(city);
            var cityConfig = CityTools.GetConfig(city);
            var completedLevels = cityData.Levels.Count;
            var firstUnbuiltKb = cityData.KeyBuildings.FirstOrDefault(kb => !kb.IsBuilt);
            var firstUnbuiltKbIndex = cityData.KeyBuildings.IndexOf(firstUnbuiltKb);
            var secondUnbuiltKbIndex = Math.Min(firstUnbuiltKbIndex + 1, cityData.KeyBuildings.Count - 1);
            var visibleLevels = firstUnbuiltKb == null ? completedLevels : cityConfig.KeyBuildings[firstUnbuiltKbIndex].UnlockingLevel;
            if (completedLevels == visibleLevels && firstUnbuiltKb != null) {
                visibleLevels = cityConfig.KeyBuildings[secondUnbuiltKbIndex].UnlockingLevel;
            }

            // currentLevelIndex marks the bullet that carries the avatar. When completed equals
            // the first unbuilt building's unlocking level (e.g. 5), it steps back to 4, the last
            // completed level, while highlightedLevelIndex stays at 5, the next level.
            var currentLevelIndex = completedLevels;
            var highlightedLevelIndex = currentLevelIndex;
            if (firstUnbuiltKb != null && completedLevels == cityConfig.KeyBuildings[firstUnbuiltKbIndex].UnlockingLevel) {
                currentLevelIndex = cityConfig.KeyBuildings[firstUnbuiltKbIndex].UnlockingLevel - 1;
            }

            // With no key buildings firstUnbuiltKbIndex is -1; every configured level becomes
            // visible, and the noKBs test in the Bullet call short-circuits before that index is
            // read.
            var noKBs = !cityData.KeyBuildings.Any();
            if (noKBs) {
                visibleLevels = cityConfig.Levels.Count;
            }

            // Installs a custom render chain on the container with one slot per BulletLayers
            // value, matching the components each Bullet adds in SetRenderingLayers.
            var renderChainBuilder = new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderChainBuilder(bulletsContainer, Make.ListOfEnum<BulletLayers>().Count);

            bulletsContainer.RenderChainBuilder = renderChainBuilder;

            var i = 0;
            yield return null;
            // Walks the placeholders Bullet_1, Bullet_2, ... and stops at the first missing id;
            // level i uses Bullet_{i+1}. Each placeholder within visibleLevels is replaced by a
            // clone taking its position, scale and pivot; the others are only removed.
            while (true)
            {
                var bulletWidgetId = $"Bullet_{i + 1}";
                if (!(bulletsContainer.TryFindNode(bulletWidgetId) is Widget placeholder))
                {
                    break;
                }

                if (i < visibleLevels)
                {
                    // Tier comes from saved progress (0 for unplayed levels), clamped to 0..3, and
                    // picks the level variant. A tier beyond the variant list uses the last
                    // variant, e.g. tier 3 with three variants reads index 2.
                    var tier = (i < cityData.Levels.Count ? cityData.Levels[i].tier : 0).Clamp(0, 3);
                    var level = levelsGroup.GetLevel(i);
                    var isHard = level[Mathf.Clamp(tier, 0, (level.Count - 1))].IsHard;
                    var bulletWidget = (isHard ? templateHard : template).Clone<Widget>();
                    bulletWidget.Id = bulletWidgetId;
                    bulletWidget.Position = placeholder.Position;
                    bulletWidget.Scale = placeholder.Scale;
                    bulletWidget.Pivot = placeholder.Pivot;
                    bulletWidget.InsertBefore(placeholder);
                    // Enabled covers completed levels plus the next one (i <= completedLevels).
                    // The avatar shows on currentLevelIndex unless completed equals the first
                    // unbuilt building's unlocking level. When all buildings are built,
                    // visibleLevels equals currentLevelIndex, so no visible i reaches it and index
                    // -1 is never read.
                    var bullet = new Bullet(bulletWidget, i, null, tier,
                        cityConfig.Levels[i].KeyTier, i <= completedLevels,
                        i == currentLevelIndex &&
                        (noKBs || //No Key Buildings
                            (completedLevels != cityConfig.KeyBuildings[firstUnbuiltKbIndex].UnlockingLevel &&
                            !cityData.KeyBuildings[firstUnbuiltKbIndex].IsBuilt))
                            , clickHandler, noCoins, noTiers, isHard);
                    bullets.Add(bullet);

                    if (i == highlightedLevelIndex)
                    {
                        bullet.Highlight();
                    }

                    // The next level and any later visible ones are recorded as hidden, so the
                    // reveal sequence can fade them in.
                    if (i >= completedLevels)
                    {
                        hiddenBullets.Add(bullet);
                    }
                }
                // The placeholder is removed whether or not a bullet replaced it.
                placeholder.Unlink();
                i++;
            }

            yield return null;

            foreach (var branch in cityConfig.Branches)
            {
                // A branch is keyed by its unlocking main level, 0-based: a branch unlocked by
                // level 4 uses key 3 and placeholders Bullet_4.1, Bullet_4.2, and so on. Missing
                // or null branch progress is created in the city data here, so branchLevels is
                // never null below.
                var levelIndex = branch.UnlockingLevel - 1;
                if (!cityData.BranchLevels.ContainsKey(levelIndex) || cityData.BranchLevels[levelIndex] == null)
                {
                    cityData.BranchLevels[levelIndex] = new List<LevelStats>();
                }
                branchBullets[levelIndex] = new List<Bullet>();
                var branchLevels = cityData.BranchLevels[levelIndex];
                for (var subLevelIndex = 0; subLevelIndex < branch.Levels.Count; subLevelIndex++)
                {
                    var bulletWidgetId = $"Bullet_{levelIndex + 1}.{subLevelIndex + 1}";
                    if (!(bulletsContainer.TryFindNode(bulletWidgetId) is Widget placeholder))
                    {
                        // Stops this branch at its first missing placeholder; later branches are
                        // still processed.
                        break;
                    }

                    if (levelIndex < visibleLevels)
                    {
                        var tier = (subLevelIndex < branchLevels.Count ? branchLevels[subLevelIndex].tier : 0).Clamp(0, 3);
                        var level = levelsGroup.GetLevel(levelIndex, subLevelIndex);
                        // Branch variants are picked with the tier clamped to 0..2, whatever the
                        // variant count.
                        var isHard = level[Mathf.Clamp(tier, 0, 2)].IsHard;
                        var bulletWidget = (isHard ? templateHard : template).Clone<Widget>();
                        bulletWidget.Id = bulletWidgetId;
                        bulletWidget.Position = placeholder.Position;
                        bulletWidget.Scale = placeholder.Scale;
                        bulletWidget.Pivot = placeholder.Pivot;
                        bulletWidget.InsertBefore(placeholder);
                        // Branch bullets have no key tier (-1) and never carry the avatar. A
                        // sublevel is enabled once its unlocking main level is completed and it
                        // lies at most one past the played sublevels: with 2 played, sublevels 0,
                        // 1 and 2 are enabled and 3 is not.
                        var bullet = new Bullet(bulletWidget, levelIndex, subLevelIndex, tier, -1,
                            levelIndex < completedLevels && !(subLevelIndex > branchLevels.Count), false, clickHandler, noCoins, noTiers, isHard);

                        branchBullets[levelIndex].Add(bullet);
                        // Branch bullets that hang off a main level at or past the completed count
                        // are hidden too, in a list created on first use.
                        if (levelIndex >= completedLevels)
                        {
                            if (!hiddenBranchBullets.ContainsKey(levelIndex))
                            {
                                hiddenBranchBullets[levelIndex] = new List<Bullet>();
                            }
                            hiddenBranchBullets[levelIndex].Add(bullet);
                        }
                    }
                    placeholder.Unlink();
                }
            }

            foreach (var giftBox in giftBoxes)
            {
                // A gift box that is not yet reached is shown once its unlocking level is no more
                // than completedLevels + 1.
                if (giftBox.Data.State == GiftBoxState.NotReached && giftBox.Config.UnlockingLevel - 1 <= completedLevels)
                    giftBox.Show(false);
            }

            // Runs last because it packs the labels of all main and branch bullets together.
            BakeBulletTexts();
        }

        /// <summary>
        /// Packs each bullet's label rectangle, scaled by the window pixel scale, into a 1024x1024
        /// texture. When one fills up, a fresh texture is started and earlier bullets keep pointing
        /// at the old one. A label too big for an empty texture throws. Each bullet then receives
        /// its viewport through BakeText.
        /// </summary>
        private void BakeBulletTexts()
        {
            var allBullets = new List<Bullet>();
            allBullets.AddRange(bullets);
            allBullets.AddRange(from kv in branchBullets from b in kv.Value select b);
            var texture = new RenderTexture(1024, 1024, Format.RGBA8888);
            var rectAllocator = new RectAllocator(texture.ImageSize);
            ClearTexture(texture);
            foreach (var bullet in allBullets) {
                var size = (Size)(bullet.TextSize * The.Window.PixelScale);
                if (!rectAllocator.Allocate(size, out var viewport)) {
                    texture = new RenderTexture(1024, 1024, Format.RGBA8888);
                    rectAllocator = new RectAllocator(texture.ImageSize);
                    ClearTexture(texture);
                    if (!rectAllocator.Allocate(size, out viewport)) {
                        throw new InvalidOperationException("Bullet text does not fit into the bake texture.");
                    }
                }
                bullet.BakeText(texture, viewport);
            }
        }

        /// <summary>
        /// Queued with InvokeOnRendering so the target switch happens during rendering; it clears
        /// every channel to transparent black and then restores the previous target.
        /// </summary>
        private static void ClearTexture(RenderTexture t) {
            Window.Current.InvokeOnRendering(() => {
                t.SetAsRenderTarget();
                PlatformRenderer.Clear(ClearOptions.All, new Color4(0, 0, 0, 0));
                t.RestoreRenderTarget();
            });
        }

        /// <summary>
        /// Only main-level bullets get their avatar container refreshed; branch bullets are
        /// skipped.
        /// </summary>
        public void RefreshAvatar()
		{
			foreach (var bullet in bullets)
				new AvatarElement(bullet.Root["AvatarContainer"]).SetCurrentUserAvatar();
        }

		/// <summary>
		/// branchIndex is the position of the matching key in the dictionary's enumeration, not the
		/// key itself. It stays 0 and false is returned when no branch is keyed by that level
		/// index.
		/// </summary>
		public bool TryGetBranchIndexFor(int unlockingIndex, out int branchIndex)
		{
			var i = 0;
			branchIndex = 0;
			foreach (var item in branchBullets)
			{
				if (unlockingIndex == item.Key)
				{
					branchIndex = i;
					return true;
				}
				i++;
			}
			return false;
		}

		/// <summary>
		/// Relies on current being in the main list with a bullet before it.
		/// </summary>
		public Bullet GetPreviousBullet(Bullet current)
		{
			var index = bullets.IndexOf(current);
			return bullets[index - 1];
		}

        /// <summary>
        /// Covers main and branch bullets alike.
        /// </summary>
        public void SetEnabledAll(bool value)
        {
            bullets.ForEach(b => b.SetEnabled(value));
            branchBullets.Values.ToList().ForEach(bs => bs.ForEach(b => b.SetEnabled(value)));
        }

        /// <summary>
        /// Hides each hidden bullet and zeroes its alpha while keeping its RGB, so ShowHiddenBullet
        /// can fade it in from transparent. The flag makes repeat calls do nothing until a reveal
        /// clears it.
        /// </summary>
        public void EnsureHiddenBulletsAreHidden()
        {
            if (!isHiddenBulletsHidden)
            {
                isHiddenBulletsHidden = true;
                foreach (var b in hiddenBullets.Select(b => b.Root))
                {
                    b.Visible = false;
                    b.Color = new Color4(b.Color.R, b.Color.G, b.Color.B, 0);
                }
                foreach (var b in hiddenBranchBullets.SelectMany(keyValuePair => keyValuePair.Value).Select(b => b.Root))
                {
                    b.Visible = false;
                    b.Color = new Color4(b.Color.R, b.Color.G, b.Color.B, 0);
                }
            }
        }

        /// <summary>
        /// Clears the flag first, so a later hide call works again. The reveal animation runs only
        /// when there are hidden main-level bullets, and only those are faded in here.
        /// </summary>
        public IEnumerator<object> EnsureHiddenBulletsAreShown(bool zoomOnBullet, Camera camera)
        {
            if (isHiddenBulletsHidden)
            {
                isHiddenBulletsHidden = false;
                if (hiddenBullets.Any())
                {
                    yield return ShowHiddenTask(zoomOnBullet, camera);
                }
            }
        }

        /// <summary>
        /// For each bullet, the first visible coin under Collectibles/Coins plays "Attention" if it
        /// is idle, with a 0.15 yield after each start. A bullet with no visible coin makes First
        /// throw.
        /// </summary>
        public IEnumerator<object> BulletsHighlightControlTask(List<Bullet> bulletsToHighlight)
        {
            foreach (var b in bulletsToHighlight)
            {
                var coin = b.Root["Collectibles/Coins"].Nodes.First(n => n.AsWidget.Visible);
                if (!coin.IsRunning)
                {
                    coin.RunAnimation("Attention");
                    yield return 0.15f;
                }
            }
        }

        /// <summary>
        /// Fades hidden bullets in one after another, then flies the camera to the last enabled
        /// bullet. Once the flight ends, the avatar jumps there from the bullet before it, and the
        /// visible AvatarGroup is swapped.
        /// </summary>
        private IEnumerator<object> ShowHiddenTask(bool zoomOnBullet, Camera camera)
        {
            foreach (var bullet in hiddenBullets.Select(b => b.Root))
            {
                yield return ShowHiddenBullet(bullet);
            }            
            Bullet prevCurrentBullet = GetPreviousBullet(LastEnabled);  
            camera.ZoomAndFlyTo(LastEnabled.CameraCenter);
            yield return Task.WaitWhile(() => camera.IsInFlight);
            var flyingAvatar = LastEnabled.FlyAvatarFrom(prevCurrentBullet);
            LastEnabled.Root["AvatarGroup"].Visible = true;
            prevCurrentBullet.Root["AvatarGroup"].Visible = false;
            yield return flyingAvatar;
        }

        /// <summary>
        /// The parent is updated with zero time before the scale is read. Alpha and scale then
        /// follow the sine motion over 0.2 from 0 to 1: at v = 0.5, alpha is 127 and the scale is
        /// half the original; at v = 1, alpha is 255 and the scale is back to the original.
        /// </summary>
        public IEnumerator<object> ShowHiddenBullet(Widget widget)
        {
            widget.Visible = true;
            widget.Parent.Update(0);
            var size = widget.Scale;
            The.SoundManager.PlaySound("Bullet");
            foreach (var v in Task.SinMotion(0.2f, 0, 1))
            {
                var color = widget.Color;
                color.A = (byte)Mathf.Clamp((int)(v * 255), 0, 255);
                widget.Color = color;
                widget.Scale = size * v;
                yield return null;
            }
        }

        /// <summary>
        /// Hands the reveal to the caller: clears the flag and returns a copy of the hidden main
        /// list together with the hidden branch dictionary itself. Returns (null, null) when
        /// already revealed or when no main bullet is hidden; in the latter case the flag is still
        /// cleared.
        /// </summary>
        public (List<Bullet> bullets, Dictionary<int, List<Bullet>> branchBullets) GiveAPromiseThatYouWillShowHiddenBulletsByYourself()
        {
            if (isHiddenBulletsHidden)
            {
                isHiddenBulletsHidden = false;
                if (hiddenBullets.Any())
                {
                    return (hiddenBullets.ToList(), hiddenBranchBullets);
                }
            }
            return (null, null);
        }

        /// <summary>
        /// A null sublevel reads the main list at level. Otherwise branchBullets is keyed by the
        /// main level index and then indexed by sublevel. An unknown key or out-of-range index
        /// throws.
        /// </summary>
        public Bullet GetBullet(int level, int? sublevel)
        {
            if (sublevel == null)
            {
                return bullets[level];
            }
            return branchBullets[level][sublevel.Value];
        }

        /// <summary>
        /// Completion runs as a task on the bullet's root, so this returns before the animation
        /// ends.
        /// </summary>
        public void CompleteLevel(int level, int? sublevel, Func<bool> allowUnlockHandler, bool dontRunAnimation)
        {
            var bullet = GetBullet(level, sublevel);
            bullet.CompleteTier(allowUnlockHandler, dontRunAnimation);
        }

        public IEnumerator<object> ZoomInToBulletTask(int level, int? sublevel)
        {
            var bullet = GetBullet(level, sublevel);
            yield return bullet.ZoomInTask();
        }

        public IEnumerator<object> ZoomOutFromBulletTask(int level, int? sublevel)
        {
            var bullet = GetBullet(level, sublevel);
            yield return bullet.ZoomOutTask();
        }

        /// <summary>
        /// Moves every main bullet's coin icon to the tier after its current one; branch bullets
        /// are not touched.
        /// </summary>
        public void UnlockTiers()
        {
            bullets.ForEach(b => b.SetCoinsIcon());
        }

        /// <summary>
        /// One level marker: wraps a cloned widget with its button and tier, picks the animations
        /// for its state, and flies the avatar between markers.
        /// </summary>
        public class Bullet
        {
            public readonly Widget Root;
            private readonly Button button;
            private readonly Action<int, int?> clickHandler;
            private readonly int index;
            private readonly int? subIndex;
            /// <summary>
            /// The only progress value that changes after construction: 0 for unplayed, up to 3
            /// when all tiers are earned. CompleteTierTask raises it and can take it past 3.
            /// </summary>
            private int tier;
            private readonly int keyTier;
            private readonly bool noCoins;
            private readonly bool noTiers;
            private readonly bool isHard;
            /// <summary>
            /// Captured at the end of construction; BakeBulletTexts reads it to size this label's
            /// slot in the bake texture.
            /// </summary>
            private readonly Vector2 textSize;

            public bool Visible => Root.Visible;
            public bool Enabled => button.Enabled;
            public int Tier => tier;
            public int Index => index;
            public Widget CameraCenter => Root["CameraCenter"];
            public Vector2 TextSize => textSize;

            public Bullet(Widget root, int index, int? subIndex, int tier, int keyTier, bool isEnabled, bool isCurrent, Action<int, int?> clickHandler, bool noCoins, bool noTiers, bool isHard)
            {
                Root = root;
                this.index = index;
                this.subIndex = subIndex;
                // With tiers off, any played level (tier 1 or more) counts as fully done, tier 3.
                if (noTiers && tier >= 1)
                {
                    tier = 3;
                }
                this.tier = tier;
                this.keyTier = keyTier;
                this.clickHandler = clickHandler;
                this.noCoins = noCoins;
                this.noTiers = noTiers;
                this.isHard = isHard;
                button = root.Find<Button>("BulletButton");
                var avatarGroup = root["AvatarGroup"];
                // Every bullet starts disabled and locked-looking; only enabled ones are switched
                // on below.
                button.Enabled = false;
                RunContentAnimation("ShownLocked");
                root.RunAnimation("Show");
                // The label is the 1-based level number, or "level-sublevel" for branches, e.g.
                // index 3 with subIndex 1 gives "4-2".
                if (subIndex == null)
                {
                    root["Text"].Text = $"{index + 1}";
                }
                else
                {
                    root["Text"].Text = $"{index + 1}-{subIndex.Value + 1}";
                }

                if (isHard) {
                    Root["Light_Effect/Light_Effect"].RunAnimation("Start");
                    Root["Floor_Light_Effect/Mask_2Group"].RunAnimation("Start");
                }

                // The icon shows the tier the next play would earn, so tier 0 shows tier 1. The
                // collectible marker runs when keyTier is at or above the current tier; branch
                // bullets pass -1 and never run it.
                SetCoinsIcon(tier + 1);
                if (keyTier >= tier)
                {
                    Root["CollectibleInside"].RunAnimation("Yes");
                }
                avatarGroup.Visible = isCurrent;
                if (isEnabled)
                {
                    button.Enabled = true;
                    // Done means all three tiers are earned, or any completion for a branch.
                    // Otherwise the stage animation is the next tier, e.g. tier 1 plays "Stage_2".
                    // If the root carries a gift box animation for this level (its unlocking level
                    // minus one equals index), the animation waits for it to finish.
                    var done = this.tier >= 3 || (subIndex != null && this.tier > 0);
                    if (Lime.WidgetContext.Current.Root.Components.Contains<GiftBox.GiftBoxAnimationComponent>() &&
                        (Lime.WidgetContext.Current.Root.Components.Get<GiftBox.GiftBoxAnimationComponent>().UnlockingLevel - 1 == index))
                        root.Tasks.Add(WaitUntilGiftBoxAnimationEnded(() => RunContentAnimation(done? "Done_All" : $"Stage_{tier + 1}")));
                    else
                        RunContentAnimation(done ? "Done_All" : $"Stage_{tier + 1}");

                    button.Clicked = OnClick;
                }
                SetRenderingLayers();
                textSize = Root["Text"].Size;
            }

            /// <summary>
            /// Detaches the text group from the bullet and points the BakedText image at the
            /// viewport, with UVs equal to each corner divided by the texture size: viewport
            /// (0,0)-(64,32) in 1024x1024 gives UV0 (0,0) and UV1 (0.0625, 0.03125). The detached
            /// group and the viewport go to a SnapshotPresenter added to the root.
            /// </summary>
            public void BakeText(RenderTexture bakeTexture, IntRectangle viewport) {
                var text = Root["TextBakeGroup"];
                text.Unlink();
                var div = (Image)Root["BakedText"];
                div.Texture = bakeTexture;
                div.UV0 = (Vector2)viewport.A / (Vector2)bakeTexture.ImageSize;
                div.UV1 = (Vector2)viewport.B / (Vector2)bakeTexture.ImageSize;
                Root.CompoundPresenter.Add(new SnapshotPresenter(text, Root, bakeTexture, viewport, false, false));
            }

            /// <summary>
            /// Polls each frame until the gift box component is gone from the root, then plays
            /// "ShowBullet" to completion before running the action.
            /// </summary>
            private IEnumerator<object> WaitUntilGiftBoxAnimationEnded(Action action)
            {
                while (Lime.WidgetContext.Current.Root.Components.Contains<GiftBox.GiftBoxAnimationComponent>())
                {
                    yield return null;
                }
                yield return RunContentAnimationTask("ShowBullet");
                action();
            }

            public void OnClick()
            {
                clickHandler(index, subIndex);
            }

            public void SetEnabled(bool value)
            {
                button.Enabled = value;
            }

            public void CompleteTier(Func<bool>allowUnlockHandler, bool dontRunAnimation)
            {
                Root.Tasks.Add(CompleteTierTask(allowUnlockHandler, dontRunAnimation));
            }

            /// <summary>
            /// Locking hides the green check and its shadow; unlocking shows them.
            /// </summary>
            public void LockCompleteAnimation(bool value) {
                var starAndCoin = Root["StarAndCoin"];
                starAndCoin["Green_Check"].Visible = !value;
                starAndCoin["GreenCheckShadow"].Visible = !value;
            }

            /// <summary>
            /// Hands each node started by RunContentAnimation to the task runner in turn, before
            /// the task continues.
            /// </summary>
            public IEnumerator<object> RunContentAnimationTask(string animationId)
            {
                foreach (var item in RunContentAnimation(animationId))
                {
                    yield return item;
                }
            }

            /// <summary>
            /// Starts the same animation on StarAndCoin, RedButton and Ring, plus both light
            /// effects on hard bullets, and returns what each RunAnimation returned.
            /// </summary>
            public List<Node> RunContentAnimation(string animationId)
            {
                var list = new List<Node>
                {
                    Root["StarAndCoin"].RunAnimation(animationId),
                    Root["RedButton"].RunAnimation(animationId),
                    Root["Ring"].RunAnimation(animationId)
                };
                if (isHard) {
                    list.Add(Root["Light_Effect"].RunAnimation(animationId));
                    list.Add(Root["Floor_Light_Effect"].RunAnimation(animationId));
                }
                return list;
            }

            /// <summary>
            /// Unlike SetCoinsIcon(), uses the current tier rather than the next one, for both the
            /// icon and the stage animation.
            /// </summary>
            public void RefreshVisualsForCurrentTier()
            {
                SetCoinsIcon(tier);
                RunContentAnimation($"Stage_{tier}");
            }

            /// <summary>
            /// aniTier is the current tier, or 4 when the animation is skipped. Branch or tier-less
            /// bullets become tier 3 and animate stage 3 (4 for a branch with no animation). A
            /// tiered main bullet at tier 0 jumps straight to 3 with no animation. Otherwise, e.g.
            /// at tier 1: "Stage_1" plays, the task waits until allowUnlockHandler is null or
            /// returns true, then "Stage_1_Done", tier 2, the tier 2 icon and "Unlock_Stage_2".
            /// From tier 3 the tier becomes 4 and no unlock plays.
            /// </summary>
            private IEnumerator<object> CompleteTierTask(Func<bool> allowUnlockHandler, bool dontRunAnimation)
            {
                var aniTier = dontRunAnimation ? 4 : tier;
                SetCoinsIcon(tier);
                if (subIndex != null || noTiers)
                {
                    tier = 3;
                    aniTier = 3;
                }
                if ((subIndex != null) && dontRunAnimation)
                {
                    aniTier = 4;
                }
                if (tier == 0)
                {
                    tier = 3;
                }
                else
                {
                    RunContentAnimation($"Stage_{aniTier}");
                    yield return Task.WaitWhile(() => allowUnlockHandler != null && !allowUnlockHandler());
                    yield return RunContentAnimationTask($"Stage_{aniTier}_Done");
                    tier++;
                    if (tier <= 3)
                    {
                        SetCoinsIcon(tier);
                        yield return RunContentAnimationTask($"Unlock_Stage_{tier}");
                    }
                }
            }

            /// <summary>
            /// Shows the icon for the tier the next play would earn.
            /// </summary>
            public void SetCoinsIcon()
            {
                SetCoinsIcon(tier + 1);
            }

            /// <summary>
            /// Coins show unless they are disabled, and above tier 1 only when tiers are unlocked.
            /// An iconTier equal to keyTier + 1 shows the collectible instead of coins: with
            /// keyTier 2, iconTier 3 plays "Collectible" and iconTier 2 plays "Coin_Tier_2". Any
            /// other value outside 1..3 changes no animation.
            /// </summary>
            private void SetCoinsIcon(int iconTier)
            {
                var isTierLocked = LevelsGroup.IsTierLocked(The.Progress);
                Root["Collectibles"].Visible = !noCoins && (iconTier <= 1 || !isTierLocked);
                LockCompleteAnimation(isTierLocked);
                if (iconTier == keyTier + 1)
                {
                    Root["Collectibles"].RunAnimation("Collectible");
                }
                else if (iconTier >= 1 && iconTier <= 3)
                {
                    Root["Collectibles"].RunAnimation($"Coin_Tier_{iconTier}");
                }
            }

            /// <summary>
            /// Marks the current level; a bullet at tier 0 also animates its tier 1 coin and its
            /// current-bullet effect.
            /// </summary>
            public void Highlight()
            {
                Root["CurrentLevel"].TryRunAnimation("Yes");
                if (tier == 0)
                {
                    Root["Collectibles"]["Tier1"].TryRunAnimation("Current");
                    Root["CurrentBullet"].TryRunAnimation("Current");
                }
            }

            public IEnumerator<object> ZoomInTask()
            {
                yield return Root.RunAnimation("ZoomToGetRewards");
            }

            public IEnumerator<object> ZoomOutTask()
            {
                yield return Root.RunAnimation("ZoomBack");
            }

            /// <summary>
            /// Starts the avatar jump from the previous bullet's AvatarGroup; the overload below
            /// starts it from a key building's.
            /// </summary>
            public Widget FlyAvatarFrom(Bullet prevBullet, bool showMarkAtEnd = true)
            {
                return FlyAvatarFrom(prevBullet.Root["AvatarGroup"], showMarkAtEnd);
            }

            public Widget FlyAvatarFrom(KeyBuilding kb, bool showMarkAtEnd = true)
            {
                return FlyAvatarFrom(kb.Widget["AvatarGroup"], showMarkAtEnd);
            }

            /// <summary>
            /// Moves this bullet's SplinePointJumpStart to where the source avatar group sits in
            /// this AvatarGroup's space, divided by the point's parent size. It then sets the
            /// group's frame to the "Jump" marker. The widget that flies is this bullet's own
            /// AvatarGroup, not the source.
            /// </summary>
            public Widget PrepareAvatarForFlight(Lime.Widget avatarGroup)
            {
                var splinePoint = Root["AvatarGroup"].Find<SplinePoint>("SplinePointJumpStart");
                var position = avatarGroup.CalcPositionInSpaceOf(Root["AvatarGroup"]);
                var localPosition = position / splinePoint.Parent.AsWidget.Size;
                splinePoint.Position = localPosition;
                var flyingAvatar = Root["AvatarGroup"];
                flyingAvatar.AnimationFrame = flyingAvatar.Markers.Find("Jump").Frame;
                return flyingAvatar;
            }

            /// <summary>
            /// Plays the jump. When asked, the local handler runs "ShowMark" on the first stop and
            /// removes itself, so it fires only once.
            /// </summary>
            private Widget FlyAvatarFrom(Lime.Widget avatarGroup, bool showMarkAtEnd)
            {
                var flyingAvatar = PrepareAvatarForFlight(avatarGroup);
                flyingAvatar.RunAnimation("Jump");
                if (showMarkAtEnd)
                {
                    flyingAvatar.AnimationStopped += ShowMarkHandler;
                }
                return flyingAvatar;

                void ShowMarkHandler()
                {
                    flyingAvatar.RunAnimation("ShowMark");
                    flyingAvatar.AnimationStopped -= ShowMarkHandler;
                }
            }

            /// <summary>
            /// Tags bullet parts with their BulletLayers index; hard bullets also tag their
            /// combiner and circle effects.
            /// </summary>
            private void SetRenderingLayers()
            {
                Root["RingShadow"].Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.Shadow));
                Root["Ring/CurrentLevel/UnderRingEffect"].Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.UnderRingEffects));
                Root["Ring/Base/Base"].Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.Ring));
                Root["RedButton/Button"].Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.Button));
                if (isHard) {
                    Root.Find<ImageCombiner>("ButtonImageCombiner").Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.Button));
                    Root.Find<Image>("Yellow_Circle").Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.ButtonEffects));
                    Root.Find<Image>("Red_Circle").Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.ButtonEffects));
                }
                Root.Find<ImageCombiner>("PressedButtonCombiner").Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.PressedButton));
                Root["CurrentBullet/Effect"].Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.ButtonEffects));
                Root["StarAndCoin/CoinsShadow"].Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.CoinsShadow));
                Root["StarAndCoin/TextGroup"].Components.Add(new Match.ScreensAndDialogs.SceneElements.CustomRenderOrderComponent((int)BulletLayers.Text));
            }
        }

        /// <summary>
        /// Best-fit packer: keeps a list of free rectangles, starting with the whole image, and
        /// carves each allocation from the top-left corner of one of them.
        /// </summary>
        private class RectAllocator {
            /// <summary>
            /// Gets the ratio of the allocated area to the total area of the image.
            /// </summary>
            /// <returns>The packing rate.</returns>
            public double GetPackRate() {
                // allocatedSquare counts only the allocated sizes, not space lost to splitting.
                return (double)allocatedSquare / (double)totalSquare;
            }

            private int totalSquare;
            private int allocatedSquare;
            private List<IntRectangle> rects = new List<IntRectangle>();

            /// <summary>
            /// Creates a RectAllocator.
            /// </summary>
            /// <param name="size">Total size of the image to be packed.</param>
            public RectAllocator(Size size) {
                totalSquare = size.Width * size.Height;
                rects.Add(new IntRectangle(0, 0, size.Width, size.Height));
            }

            /// <summary>
            /// Allocates a rectangular area of a given size.
            /// </summary>
            /// <returns><c>true</c>, if rectangle was allocated, <c>false</c> otherwise.</returns>
            /// <param name="rect">Allocated rectangular. Empty if the allocation fails.</param>
            public bool Allocate(Size size, out IntRectangle rect) {
                // Picks the free rectangle that fits with the least leftover area. When nothing
                // fits, it returns false with an empty rect and changes nothing.
                int bestIndex = -1;
                IntRectangle rc;
                int minWastedArea = int.MaxValue;
                for (int i = 0; i < rects.Count; ++i) {
                    rc = rects[i];
                    if (rc.Width >= size.Width && rc.Height >= size.Height) {
                        int wastedArea = rc.Width * rc.Height - size.Width * size.Height;
                        if (wastedArea < minWastedArea) {
                            bestIndex = i;
                            minWastedArea = wastedArea;
                        }
                    }
                }
                if (bestIndex < 0) {
                    rect = IntRectangle.Empty;
                    return false;
                }
                rc = rects[bestIndex];
                rect = new IntRectangle(rc.A.X, rc.A.Y, rc.A.X + size.Width, rc.A.Y + size.Height);
                // Split choice traced: a 1024x1024 free rect and a 100x40 request. wasteHor is
                // 2*1024+1024-100 = 2972 and wasteVer is 2*1024+1024-40 = 3032, so the horizontal
                // split wins. The free rect becomes the full-width strip below,
                // (0,40)-(1024,1024), and the strip to the right, (100,0)-(1024,40), is added. The
                // vertical split instead keeps only the column below the allocation and adds the
                // full-height area to the right.
                int wasteHor = 2 * rc.Width + rc.Height - size.Width;
                int wasteVer = 2 * rc.Height + rc.Width - size.Height;
                if (wasteHor < wasteVer) {
                    rects[bestIndex] = new IntRectangle(rc.A.X, rc.A.Y + size.Height, rc.B.X, rc.B.Y);
                    rects.Add(new IntRectangle(rc.A.X + size.Width, rc.A.Y, rc.B.X, rc.A.Y + size.Height));
                } else {
                    rects[bestIndex] = new IntRectangle(rc.A.X, rc.A.Y + size.Height, rc.A.X + size.Width, rc.B.Y);
                    rects.Add(new IntRectangle(rc.A.X + size.Width, rc.A.Y, rc.B.X, rc.B.Y));
                }
                // Free rectangles are never merged or removed; zero-width ones left by an exact
                // fit stay in the list.
                allocatedSquare += size.Width * size.Height;
                return true;
            }
        }
    }
}
