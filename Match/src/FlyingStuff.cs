/*
 * Animates coins, resources, stars, collectibles and rewards flying from where they appear to the
 * widgets that count them, using Lime widgets and coroutines. The constructor detaches prototype
 * widgets from their containers. Each public Fly or Drop method then clones a prototype, sets the
 * Start and End points of its spline, and queues an iterator on the container's task list. Two
 * pieces of state are shared: the pending gold incomes and CurrentlyFlyingResources. Flights lower
 * both at animation markers and clear or remove them when they end. Refresh handlers are called at
 * each such change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using static Match.ScreensAndDialogs.Map.Collectibles;
using Match.ScreensAndDialogs.SceneElements;

namespace Match
{
	public class FlyingStuff
	{
		private readonly Widget flyingGoldProto;
		private readonly Widget flyingTapGoldProto;
		private readonly Widget flyingSingleResourceProto;
		private readonly Widget flyingResourcesContainer;
		private readonly Widget flyingResourceOnMapContainer;
		private readonly Widget flyingCollectibleProto;
		private readonly Widget flyingRewardProto;
		private readonly Widget flyingRewardFromFadeProto;
		private readonly Widget stopFx;
		private readonly Widget res01FlyingTarget;
		private readonly Widget res02FlyingTarget;
		private readonly Widget res03FlyingTarget;
		private readonly Widget flyingStarsProto;
		private readonly TaskList tasks;
		private readonly TaskList lateTasks;
		private readonly Widget playsetsButton;
		private readonly Widget livesIndicator;
		/// <summary>
		/// Filled and unlinked in the constructor; no flight in this class clones from it.
		/// </summary>
		private readonly Dictionary<ResourceType, Widget> flyingResourceProtos = new Dictionary<ResourceType, Widget>();
		/// <summary>
		/// Incomes whose coins are still in the air. PrepareFlight adds an income and FlyGoldTask's
		/// finish removes it.
		/// </summary>
		private readonly List<DefferedGoldIncome> defferedGoldIncomes = new List<DefferedGoldIncome>();

		/// <summary>
		/// Sums the Gold still left on pending incomes. Each coin landing lowers an income's Gold,
		/// so this total shrinks during a flight and drops to zero once every income is removed.
		/// </summary>
		public int DefferedGoldIncome => defferedGoldIncomes.Aggregate(0, (gold, income) => gold + income.Gold);

		/// <summary>
		/// Amounts that are still in flight. Drop and chest flights subtract from it piece by
		/// piece; FlyTask and FlyRewardTask clear it when they end.
		/// </summary>
		public Resources CurrentlyFlyingResources { get; private set; }
		/// <summary>
		/// Checks only the main task list, so the late tasks and the check mark's drag task do not
		/// count.
		/// </summary>
		public bool IsSomethingFlying => tasks.Any();
		public delegate void OnStartFlyingDelegate(Widget flyingStuff, int index, int drop, Vector2 position);

		public FlyingStuff(FlyngStuffOptions options)
		{
			flyingResourcesContainer = options.FlyingResourcesContainer;
			flyingResourceOnMapContainer = options.FlyingResourceOnMapContainer;
			livesIndicator = options.LivesIndicator;
			stopFx = options.StopFx;
			res01FlyingTarget = options.Res01FlyingTarget;
			res02FlyingTarget = options.Res02FlyingTarget;
			res03FlyingTarget = options.Res03FlyingTarget;
			playsetsButton = options.PlaysetsButton;
			tasks = flyingResourcesContainer.Tasks;
			lateTasks = flyingResourcesContainer.LateTasks;
			flyingStarsProto = options.FlyingStars["StarsAni"];
			// Each prototype is unlinked so it never shows itself and serves only as a template
			// for Clone.
			flyingStarsProto.Unlink();

			flyingGoldProto = flyingResourcesContainer["FlyingGold"];
			flyingGoldProto.Unlink();
			flyingTapGoldProto = flyingResourcesContainer["FlyingGoldTapAni"];
			flyingTapGoldProto.Unlink();

			flyingResourceProtos[ResourceType.Resource1] = flyingResourcesContainer["FlyingRes1"];
			flyingResourceProtos[ResourceType.Resource2] = flyingResourcesContainer["FlyingRes2"];
			flyingResourceProtos.Values.ToList().ForEach(w => w.Unlink());

			flyingSingleResourceProto = flyingResourcesContainer["FlyingResSingle"];
			flyingSingleResourceProto.Unlink();
			flyingCollectibleProto = flyingResourcesContainer["FlyingCollectible"];
			flyingCollectibleProto.Unlink();
			flyingRewardProto = flyingResourcesContainer["FlyingRewards"];
			flyingRewardProto.Unlink();
			flyingRewardFromFadeProto = flyingResourcesContainer["FlyingRewardsFromFade"];
			flyingRewardFromFadeProto.Unlink();
			CurrentlyFlyingResources = new Resources();
		}

		/// <summary>
		/// Coins start from every visible "Coin" under the level's Collectibles/Coins that uses the
		/// Silhuette shader. If none match, FlyCoins calls onFinish at once.
		/// </summary>
		public void FlyBulletsCoins(DefferedGoldIncome income, int level, int? sublevel, System.Action moneyRefreshHandler, System.Action onFinish, Bullets bullets)
		{
			var coins = new List<Widget>();
			foreach (var w in bullets[level, sublevel].Root["Collectibles/Coins"].DescendantsOf().Where(w => w.Id == "Coin" && w.Visible && w.GloballyVisible && w.Shader == ShaderId.Silhuette))
			{
				coins.Add(w);
			}
			FlyCoins(income, coins, moneyRefreshHandler, onFinish, 0);
		}

		public void FlyTapCoins(DefferedGoldIncome income, Vector2 worldPosition, System.Action moneyRefreshHandler, System.Action onFinish, Widget attachToWidget, int layer = 0)
		{
			// An income of zero or less creates no widgets and finishes immediately.
			if (income.Gold <= 0)
			{
				onFinish.SafeInvoke();
				return;
			}
			var flyingGold = flyingTapGoldProto.Clone();
			flyingGold.Layer = layer;
			var checkMark = flyingGold["Check"];

			DragAwayPresenter checkMarkDragAwayPresenter;
			// The presenter stays on attachToWidget until the flight's finish callback removes it.
			attachToWidget.CompoundPostPresenter.Add(checkMarkDragAwayPresenter = new DragAwayPresenter
			{
				SourceWidget = checkMark
			});

			var path = checkMark.Animators["Position"];
			// The clone is attached for a moment so that its LocalToWorldTransform is in container
			// space when the tap point is converted; FlyGoldTask attaches it again later.
			flyingResourcesContainer.AddNode(flyingGold);
			var posInParent = flyingGold.LocalToWorldTransform.CalcInversed().TransformVector(worldPosition);

			var attachedCheckMarkPosition = attachToWidget.LocalToWorldTransform.CalcInversed().TransformVector(worldPosition);
			flyingGold.Unlink();

			// Moves the first key onto the tap point and mirrors every later key's offset from the
			// first key. For example, keys (10,0) and (30,0) with posInParent (100,100) become
			// (100,100) and (80,100).
			var pos = (Vector2)path.Keys.First().Value;
			foreach (var key in path.Keys)
			{
				key.Value = posInParent + pos - (Vector2)key.Value;
			}

			// The offset from the check mark to the centroid of the three coin slots. It is added
			// to the tap point so that the coin places gather around the slots rather than the
			// check mark.
			var checkMarkPositionRatio = (flyingGold["@Res1"].Position + flyingGold["@Res2"].Position + flyingGold["@Res3"].Position) / 3
											- checkMark.Position;

			// At most three coins fly, whatever the amount of gold; FlyGoldTask splits the gold
			// among them.
			var coinsCount = Math.Min(income.Gold, 3);

			var placesSource = stopFx;
			var center = placesSource.ParentWidget.LocalToWorldTransform.CalcInversed().TransformVector(worldPosition) + checkMarkPositionRatio;
			// With one gold the radius is zero, so the single place sits exactly at the center.
			// Otherwise it is three quarters of stopFx's scaled size.
			var radius = income.Gold > 1 ? placesSource.Size * placesSource.Scale * 1.5f * 0.5f : Vector2.Zero;

			var baseAngle = 0f;
			// Each place advances the angle by 0.4 to 1.2 of an even step. With 2 coins the step
			// is 180°, so the second place lies 144° to 432° around from the start.
			var angleStep = 360f / coinsCount;
			var coinsPlaces = new List<Widget>();
			for (var i = 0; i < coinsCount; i++)
			{
				var cp = placesSource.Clone();
				cp.AddToNode(placesSource.Parent);
				baseAngle += angleStep * Mathf.RandomFloat(0.4f, 1.2f);
				// The place is pushed along the rotated up vector to 80–100% of the radius, and it
				// is hidden and halved in scale because it only marks a start point.
				cp.Position = center + Vector2.RotateDeg(Vector2.Up, baseAngle) * radius * Mathf.RandomFloat(0.8f, 1f);
				cp.Scale *= 0.5f;
				cp.Visible = false;
				coinsPlaces.Add(cp);
			}

			// After the coins land, the drag presenter is removed and stopFx plays "Collected" if
			// it is idle, before onFinish runs.
			tasks.Add(FlyGoldTask(flyingGold, income, coinsPlaces, stopFx, moneyRefreshHandler, () =>
			{
				attachToWidget.CompoundPostPresenter.Remove(checkMarkDragAwayPresenter);
				if (stopFx.IsStopped)
				{
					stopFx.RunAnimation("Collected");
				}
				onFinish.SafeInvoke();
			}));

			checkMark.LateTasks.Add(DragTask());

			// Each frame this keeps the check mark on the tap point as that point is carried along
			// by attachToWidget. It converts the stored local point to world space and then into
			// flyingGold's space. The loop never ends on its own.
			IEnumerator<object> DragTask()
			{
				while (true)
				{
					var globalPos = attachToWidget.LocalToWorldTransform.TransformVector(attachedCheckMarkPosition);
					checkMark.Position = flyingGold.LocalToWorldTransform.CalcInversed().TransformVector(globalPos);
					yield return null;
				}
			}

			lateTasks.Add(ClearCoinsPlacesTask());

			// Disposes the temporary place clones in a single step and then ends.
			IEnumerator<object> ClearCoinsPlacesTask()
			{
				foreach (var place in coinsPlaces)
				{
					place.UnlinkAndDispose();
				}
				yield break;
			}
		}

		public void FlyCoins(DefferedGoldIncome income, List<Widget> widgets, System.Action moneyRefreshHandler, System.Action onFinish, int layer = 0)
		{
			if (widgets.Any())
			{
				var gold = flyingGoldProto.Clone();
				gold.Layer = layer;
				tasks.Add(FlyGoldTask(gold, income, widgets, stopFx, moneyRefreshHandler, () =>
				{
					if (stopFx.IsStopped)
					{
						stopFx.RunAnimation("Collected");
					}
					onFinish.SafeInvoke();
				}));
			}
			else
			{
				onFinish.SafeInvoke();
			}
		}

		/// <summary>
		/// For each non-zero resource, five icons are launched back toward the key building's
		/// matching icon, each 0.1–0.2 s after the previous one. Only the fifth carries onFinish,
		/// so onFinish runs once per non-zero resource. The return value is that fixed count of
		/// five.
		/// </summary>
		public int FlyResources(Resources resources, KeyBuilding kb, System.Action resourcesRefreshHandler, System.Action onFinish)
		{
			foreach (var resource in resources.NonZeroResources)
			{
				var startFlyTime = 0f;
				// Any resource other than Resource1 maps to the building's "Resource2" child.
				var resourceIndex = resource.Key == ResourceType.Resource1 ? 1 : 2;
				var keyBuildingResourceIcon = kb.Widget[$"Resource{resourceIndex}"]["ResourceIcon"];

				// Waits d seconds, then runs t as a nested coroutine, which staggers the launches.
				IEnumerator<object> delay(float d, IEnumerator<object> t)
				{
					yield return d;
					yield return t;
				}

				for (var i = 0; i < 5; i++)
				{
					tasks.Add(delay(startFlyTime,FlySingleResourceBackTask(flyingSingleResourceProto.Clone(), keyBuildingResourceIcon, resource.Key, resourcesRefreshHandler, i == 4 ? onFinish : () => {})));
					startFlyTime += Mathf.RandomFloat(0.1f, 0.2f);
				}
			}
			return 5;
		}

		/// <summary>
		/// Each reward widget is reparented into its own flying clone and sent to the target for
		/// its reward type.
		/// </summary>
		public void FlyRewards(List<(Widget, GiftBoxRewardType)> rewardWidgetsAndTypes)
		{
			foreach (var r in rewardWidgetsAndTypes)
			{
				var startFlyTime = 0f;

				IEnumerator<object> delay(float d, IEnumerator<object> t)
				{
					yield return d;
					yield return t;
				}

				for (var i = 0; i < 1; i++)
				{
					tasks.Add(delay(startFlyTime,FlyRewardTask(flyingRewardProto.Clone(), r.Item1, GetFlyTarget(r.Item2))));
					startFlyTime += Mathf.RandomFloat(0.1f, 0.2f);
				}
			}
		}

		/// <summary>
		/// Only InfiniteLives and Playset have targets; any other type throws.
		/// </summary>
		private Widget GetFlyTarget(GiftBoxRewardType type)
		{
			switch (type)
			{
				case GiftBoxRewardType.InfiniteLives:
					return livesIndicator;
				case GiftBoxRewardType.Playset:
					return playsetsButton;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public void FlyAlienVO(Widget source, Widget target)
		{
			IEnumerator<object> Fly()
			{
				var animation = flyingRewardFromFadeProto.Clone();
				// Layer 36 is set before attaching; the prototype's own layer is replaced.
				animation.Layer = 36;
				flyingResourcesContainer.AddNode(animation);
				var spline = animation["Spline"];
				// Spline points use coordinates normalized to the spline's size, so each converted
				// center is divided by spline.Size.
				spline.Find<SplinePoint>("Start").Position = source.CalcCenterInSpaceOf(spline) / spline.Size;
				spline.Find<SplinePoint>("End").Position = target.CalcCenterInSpaceOf(spline) / spline.Size;
				// Update(0) applies the new points before the "Start" animation is run.
				animation.Update(0);
				animation.RunAnimation("Start");
				yield return animation;
				animation.Unlink();
			}

			tasks.Add(Fly());
		}

		/// <summary>
		/// Drops from the root of the given level's bullet widget.
		/// </summary>
		public void DropResources(Resources resources, int level, int? sublevel, KeyBuilding kb, System.Action resourcesRefreshHandler, System.Action onFinish, Bullets bullets, OnStartFlyingDelegate onStartFlying)
		{
			DropResources(resources, bullets[level, sublevel].Root, kb, resourcesRefreshHandler, onFinish, onStartFlying);
		}

		public void DropResources(Resources resources, Widget dropLayer, KeyBuilding kb, System.Action resourcesRefreshHandler, System.Action onFinish, OnStartFlyingDelegate onStartFlying)
		{
			// Without a key building there is no target, so onFinish runs at once and no sound
			// plays.
			if (kb == null)
			{
				onFinish();
				return;
			}
			The.SoundManager.PlaySound("BatteryBulletExplode");
			CurrentlyFlyingResources = new Resources(resources.Values);
			foreach (var resource in resources.NonZeroResources)
			{
				// Each non-zero resource drops at most 10 marbles. The same onFinish is passed to
				// every marble, so it is called once per landed marble.
				DropResources(dropLayer, kb, NumericExtensions.Min(resource.Value, 10), resource.Key, resourcesRefreshHandler, onFinish, onStartFlying);
			}
		}

		public void FlyResourcesFromChest(Resources resources, List<Widget> flyingWidgets, KeyBuilding kb, System.Action resourcesRefreshHandler, System.Action onFinish)
		{
			// Without a key building, onFinish runs immediately and CurrentlyFlyingResources is
			// left as it was.
			if (kb == null)
			{
				onFinish();
				return;
			}
			CurrentlyFlyingResources = new Resources(resources.Values);
			var partsCount = flyingWidgets.Count;

			// Resource1 total split evenly across the flying widgets; the deductions below are
			// derived from this share.
			var partFloat = (float)CurrentlyFlyingResources[ResourceType.Resource1] / partsCount;
			var flyingFloat = (float)CurrentlyFlyingResources[ResourceType.Resource1];

			IEnumerator<object> delay(float d, IEnumerator<object> t)
			{
				yield return d;
				yield return t;
			}

			foreach (var resource in resources.NonZeroResources)
			{
				var startFlyTime = 0f;
				var substractedCount = 0;

				foreach (var flyingWidget in flyingWidgets)
				{
					var isSubstractred = false;

					// Every widget flies once for each non-zero resource, staggered 0.1–0.2 s
					// apart. The share subtraction in the start callback uses only Resource1.
					tasks.Add(
                        delay(startFlyTime,
                        FlySingleResourceTask(
							flyingSingleResourceProto.Clone(),
							flyingWidget, 
							kb, 
							Vector2.One, 
							resource.Key,
							() =>
							{
								// Hide widget when it starts flyring, do not wait till resource reaches target
								flyingWidget.Visible = false;
								//calc refresh resource amount when 1st resource ain fly
								if (!isSubstractred)
								{
									substractedCount += 1;
									isSubstractred = true;
									// Sets the remaining amount to round(total − k × share) after
									// the k-th start. For example, 10 split over 3 widgets leaves
									// 7, then 3, then 0, so the deductions are 3, 4 and 3.
									var currentPartPartFloat = CurrentlyFlyingResources[ResourceType.Resource1] - (flyingFloat - substractedCount * partFloat).Round();
									var res = new Resources();
									res.Add(ResourceType.Resource1, currentPartPartFloat);
									if (CurrentlyFlyingResources.IsEnoughToBuy(res))
									{
										CurrentlyFlyingResources.Substract(res);
									}
									// Once every widget has started, the remainder is cleared so
									// no leftover from rounding stays.
									if (substractedCount == partsCount)
									{
										CurrentlyFlyingResources.Clear();
									}
								}
								resourcesRefreshHandler.SafeInvoke();
							}, 
							() =>
							{
								flyingWidget.Unlink();
							}, 
							onFinish
						)));
					startFlyTime += Mathf.RandomFloat(0.1f, 0.2f);
				}
			}
		}

		public void FlyStar(int level, int? sublevel, Widget flyTarget, System.Action onFinish, Bullets bullets)
		{
            // The star flies with a no-op refresh handler. FlyTask still clears
            // CurrentlyFlyingResources at the marker and when it ends.
            tasks.Add(FlyTask(flyingStarsProto.Clone(), bullets[level, sublevel].Root, flyTarget, () => {}, onFinish));
        }
        
        public void FlyCollectible(int level, int? sublevel, CollectibleVisual collectible, System.Action onFinish, Bullets bullets)
        {
	        // The collectible is flagged as waiting before the flight and unflagged by the refresh
	        // callback, with UpdateStatus called after each change.
	        collectible.IsWaitingForFlyingItem = true;
	        collectible.UpdateStatus();
            tasks.Add(FlyCollectibleTask(flyingCollectibleProto.Clone(), bullets[level, sublevel].Root["Collectibles/Collectibles"], collectible.Root["CollectibleContainer"], () =>
            {
	            collectible.IsWaitingForFlyingItem = false;
	            collectible.UpdateStatus();
            }, onFinish));
        }
        
        private IEnumerator<object> FlyCollectibleTask(Widget animation, Widget flyFrom, Widget flyTo, System.Action collectedRefreshHandler, System.Action onFinish)
        {
	        try
	        {
		        // The clone is pushed into the node three parents above flyTo, so the target
		        // widget needs at least three widget ancestors.
		        flyTo.ParentWidget.ParentWidget.ParentWidget.PushNode(animation);
				animation.Layer = 18;
		        var spline = animation["Spline"];
		        var start = animation["@Res1"];
		        start.Visible = true;
		        var transition = flyTo.CalcTransitionToSpaceOf(start.ParentWidget);
		        // The last scale key is sized so that the icon ends the flight matching flyTo's
		        // on-screen size.
		        start.Animators["Scale"].Keys.Last().Value = transition.ToTransform2().Scale * flyTo.Scale * flyTo.Size / start.Size;
		        spline.Find<SplinePoint>("Start").Position = flyFrom.CalcPositionInSpaceOf(spline) / spline.Size;
		        spline.Find<SplinePoint>("End").Position = flyTo.CalcPositionInSpaceOf(spline) / spline.Size;
		        animation.Update(0);
		        animation.RunAnimation("Start");
		        animation.Markers["RefreshResourcesHere"].CustomAction = collectedRefreshHandler;
		        yield return animation;
	        }
	        finally
	        {
		        // The refresh callback runs here as well as at the marker, so it can run twice and
		        // must tolerate repeated calls.
		        collectedRefreshHandler();
                animation.Unlink();
                onFinish.SafeInvoke();
            }
        }

		IEnumerator<object> FlyTask(Widget animation, Widget flyFrom, Widget flyTo, System.Action resourcesRefreshHandler, System.Action onFinish)
		{
			resourcesRefreshHandler();
			try
			{
				flyingResourcesContainer.AddNode(animation);
				var spline = animation["Spline"];
				for (var i = 0; i < 5; i++)
				{
					var img = animation[$"@Res{i + 1}"];
					img.Visible = true;
					var transition = flyTo.CalcTransitionToSpaceOf(img.ParentWidget);
					// Each slot's final scale maps its Icon size onto flyTo's size as seen from
					// that slot's parent.
					img.Animators["Scale"].Keys.Last().Value = transition.ToTransform2().Scale * flyTo.Scale * flyTo.Size / img["Icon"].Size;
				}

				spline.Find<SplinePoint>("Start").Position = flyFrom.CalcPositionInSpaceOf(spline) / spline.Size;
				spline.Find<SplinePoint>("End").Position = flyTo.CalcPositionInSpaceOf(spline) / spline.Size;
				animation.Update(0);
				animation.RunAnimation("Start");
				animation.Markers["RefreshResourcesHere"].CustomAction = () =>
				{
					CurrentlyFlyingResources.Clear();
					resourcesRefreshHandler();
				};
				yield return animation;
			}
			finally
			{
				CurrentlyFlyingResources.Clear();
				resourcesRefreshHandler();
				animation.Unlink();
				onFinish.SafeInvoke();
			}
		}

		IEnumerator<object> FlyGoldTask(Widget animation, DefferedGoldIncome income, List<Widget> flyFrom, Widget flyTo, System.Action moneyRefreshHandler, System.Action onFinish)
		{
			// Integer division: 10 gold from 3 coins gives 3 per coin. The 1 left over stays on
			// the income until FinishAction removes the income.
			var oneCoinGoldPart = income.Gold / flyFrom.Count;
			// Registers the income as pending unless a caller already did, so the refresh below
			// already sees it.
			PrepareFlight(income);
			void FinishAction()
			{
				defferedGoldIncomes.Remove(income);
				moneyRefreshHandler();
				animation.Unlink();
				onFinish.SafeInvoke();
			}
			try
			{
				moneyRefreshHandler();
				flyingResourcesContainer.AddNode(animation);
				var res = flyTo["Res"];
				var n = 0;
				foreach (var from in flyFrom)
				{
					n++;
					var spline = animation[$"Spline{n}"];
					var start = animation[$"@Res{n}"];
					start.Visible = true;
					var transitionTo = res.CalcTransitionToSpaceOf(start.ParentWidget);
					var transitionFrom = from.CalcTransitionToSpaceOf(start.ParentWidget);
					var scaleAnim = start.Animators["Scale"];
					// The first two scale keys hold the source's scale so the coin starts at its
					// on-screen size; the last key matches the target.
					scaleAnim.Keys.First().Value = transitionFrom.ToTransform2().Scale;
					scaleAnim.Keys.Skip(1).First().Value = transitionFrom.ToTransform2().Scale;
					scaleAnim.Keys.Last().Value = transitionTo.ToTransform2().Scale * res.Scale;
					spline.Find<SplinePoint>("Start").Position = from.CalcPositionInSpaceOf(spline) / spline.Size;
					spline.Find<SplinePoint>("End").Position = res.CalcPositionInSpaceOf(spline) / spline.Size;
					void refresh()
					{
						income.Gold -= oneCoinGoldPart;
						moneyRefreshHandler();
					}
					animation.Markers[$"MoneyRefresh{n}"].CustomAction = refresh;
					// The source is hidden for 0.25 s while its coin takes off, then shown again.
					from.Opacity = 0;
				}
				animation.Update(0);
				animation.RunAnimation("Start");
				
				yield return 0.25f;
				
				foreach (var from in flyFrom)
				{
					from.Opacity = 1;
				}
				
				yield return animation;
			}
			finally
			{
				// The finish runs even when the coroutine is disposed early, so the income never
				// stays pending after the task ends.
				FinishAction();
			}
		}

		/// <summary>
		/// The start is given as a position already in spline space and is divided by spline.Size
		/// here; only the end point comes from a widget.
		/// </summary>
		IEnumerator<object> FlySingleResourceTask(Widget animation, Vector2 flyFromPos, Widget flyTo, float rotation, Vector2 scale, ResourceType resource,  System.Action resourcesRefreshHandler, System.Action onStart, System.Action onFinish)
		{
			try
			{
				flyingResourceOnMapContainer.AddNode(animation);
				onStart();
				var spline = animation["Spline"];
				var img = animation["Res"];

				var scaleAnim = img.Animators["Scale"];

				img.Animators["Rotation"].Keys.First().Value = rotation;
				scaleAnim.Keys.First().Value = scale;
				// The icon ends the flight at flyTo's world size, computed from its
				// LocalToWorldTransform.
				scaleAnim.Keys.Last().Value = flyTo.LocalToWorldTransform.ToTransform2().Scale * flyTo.Size / animation["Res/Icon"].Size;

				var splineStart = spline.Find<SplinePoint>("Start");
				var splineEnd = spline.Find<SplinePoint>("End");

				splineStart.Position = flyFromPos / spline.Size;
				splineEnd.Position = flyTo.CalcPositionInSpaceOf(spline) / spline.Size;

				// The flight's height measured against the root's height, both in normalized
				// spline units. A value above 1 means the path is taller than the screen.
				var splineHeight = splineStart.Position.Y - splineEnd.Position.Y;
				var containerHeight = flyingResourceOnMapContainer.GetRoot().AsWidget.Size.Y / spline.Size.Y;
				var splineRatio = splineHeight / containerHeight;

				// For tall paths, the tangents point straight up and the flight is slowed to
				// 0.75/ratio until RefreshResourcesHere. For example, a ratio of 3.4 gives a speed
				// of about 0.22.
				if (splineRatio > 1)
				{
					splineStart.TangentAngle = splineEnd.TangentAngle = -90f;
					animation.Markers["StartFly"].CustomAction = () =>
					{
						animation.AnimationSpeed = 0.75f / splineRatio;
					};
					var marker = animation.Markers["RefreshResourcesHere"];
					marker.CustomAction += () =>
					{
						animation.AnimationSpeed = 1;
					};
					var frame = animation.Markers["Enlarge"].Frame;
					// If the scale animation has a key on the Enlarge frame, its value is replaced
					// with 0.75.
					var resScale = animation["Res"].Animators["Scale"].Keys.Where(k => k.Frame == frame);
					if (resScale.Any())
					{
						((Keyframe<Vector2>)resScale.First()).Value = Vector2.One * 0.75f;
					}
					// Adds (int)ratio − 1 points at even steps in Y with random X, inserted before
					// the last node so that End stays last. A ratio of 3.4 adds two points, at 1/3
					// and 2/3 of the height.
					for (var i = 0; i < (int)splineRatio - 1; i++)
					{
						var sp = new SplinePoint
						{
							Position = new Vector2(Mathf.RandomFloat(0.2f, 0.8f), splineStart.Y + (splineEnd.Y - splineStart.Y) * ((i + 1f) / (int)splineRatio)),
							TangentWeight = 1.25f,
							TangentAngle = -90f,
						};
						spline.Nodes.Insert(spline.Nodes.Count - 1, sp);
					}
				}
				animation.Update(0);
				animation.RunAnimation("Start");
				var marker2 = animation.Markers["RefreshResourcesHere"];
				// Appended after the speed reset, so both run at the marker. The handler runs
				// again in finally.
				marker2.CustomAction += resourcesRefreshHandler;
				yield return animation;
			}
			finally
			{
				resourcesRefreshHandler();
				animation.Unlink();
				onFinish.SafeInvoke();
			}
		}

		IEnumerator<object> FlySingleResourceTask(Widget animation, Widget flyFrom, KeyBuilding kb, Vector2 scale, ResourceType resource, System.Action resourcesRefreshHandler, System.Action onStart, System.Action onFinish)
		{
			// A clone with no parent is attached only long enough to measure flyFrom in its
			// spline's space, and is then detached. The nested task attaches it again.
			var alreadyOnBoard = animation.Parent != null;
			if (!alreadyOnBoard)
			{
				flyingResourceOnMapContainer.AddNode(animation);
			}
			var position = flyFrom.CalcPositionInSpaceOf(animation["Spline"]);
			var rotation = flyFrom.Rotation;
			if (!alreadyOnBoard)
			{
				animation.Unlink();
			}
			// The target is always the building's Resource1 icon, whatever the resource type.
			yield return FlySingleResourceTask(animation, position, kb.Widget["Resource1/ResourceIcon"], rotation, scale, resource, resourcesRefreshHandler, onStart, onFinish);
		}

		IEnumerator<object> FlySingleResourceBackTask(Widget animation, Widget flyTo, ResourceType resource, System.Action resourcesRefreshHandler, System.Action onFinish)
		{
			var fryingResourceWidgets = new Dictionary<ResourceType, Widget>
			{
				{ResourceType.Resource1, res01FlyingTarget},
				{ResourceType.Resource2, res02FlyingTarget},
				{ResourceType.Resource3, res03FlyingTarget},
			};

			// Each flight starts from the HUD icon of its resource type. A type missing from this
			// map throws KeyNotFoundException.
			var flyFrom = fryingResourceWidgets[resource]["ResIcon/Res"];
			var finished = false;
			void FinishOnce()
			{
				if (finished) return;
				finished = true;
				onFinish.SafeInvoke();
			}

			try
			{
				flyingResourcesContainer.AddNode(animation);
				var spline = animation["Spline"];
				var picture = animation["Res"];
				var transition = flyTo.CalcTransitionToSpaceOf(picture.ParentWidget);
				var scaleAnim = picture.Animators["Scale"];
				if (resource == ResourceType.Resource2)
				{
					// Switches the picture to its Resource2 look and updates it before the Icon
					// size is read for the scaling below.
					picture.RunAnimation("Res02");
					picture.Update(0);
				}
				scaleAnim.Keys.Last().Value = transition.ToTransform2().Scale * flyTo.Scale * flyTo.Size / picture["Icon"].Size;

				spline.Find<SplinePoint>("Start").Position = flyFrom.CalcPositionInSpaceOf(spline) / spline.Size;
				spline.Find<SplinePoint>("End").Position = flyTo.CalcPositionInSpaceOf(spline) / spline.Size;
				animation.Update(0);
				animation.RunAnimation("Start");
				animation.Markers["RefreshResourcesHere"].CustomAction = resourcesRefreshHandler;
				// onFinish runs once, here or in finally, whichever comes first.
				animation.Markers["DisappearHere"].CustomAction = FinishOnce;
				yield return animation;
			}
			finally
			{
				resourcesRefreshHandler();
				animation.Unlink();
				FinishOnce();
			}
		}

		IEnumerator<object> FlyRewardTask(Widget animation, Widget flyWhat, Widget flyTo)
		{
			try
			{
				flyingResourcesContainer.AddNode(animation);
				var spline = animation["Spline"];
				var holder = animation["@Res1"];
				// Reads the start point before the widget is moved, while it is still in its own
				// parent.
				var startPosition = flyWhat.CalcPositionInSpaceOf(spline);
				flyWhat.Unlink();
				var placeholder = holder.Nodes[0].AsWidget;
				flyWhat.Position = placeholder.Position;
				placeholder.Unlink();
				flyWhat.PushToNode(holder);
				// The widget takes the placeholder's position inside the holder. Its own animators
				// are cleared so they cannot move it while the spline carries it.
				flyWhat.Animators.Clear();
				spline.Find<SplinePoint>("Start").Position = startPosition / spline.Size;
				spline.Find<SplinePoint>("End").Position = flyTo.CalcPositionInSpaceOf(spline) / spline.Size;
				animation.Update(0);
				animation.RunAnimation("Start");
				yield return animation;
			}
			finally
			{
				CurrentlyFlyingResources.Clear();
				// Unlinking the clone also takes the reparented reward widget off screen with it.
				animation.Unlink();
			}
		}

		public void PrepareFlight(DefferedGoldIncome income)
		{
			// The flag stops an income from being added twice when a caller prepares it before
			// FlyGoldTask does.
			if(income.WasTakeIntoAccount) return;
			defferedGoldIncomes.Add(income);
			income.WasTakeIntoAccount = true;
		}

		public void PrepareFlight(Resources resources)
		{
			// Copies the values, so later subtractions do not change the caller's Resources.
			CurrentlyFlyingResources = new Resources(resources.Values);
		}

		void DropResources(Widget dropLayer, KeyBuilding keyBuilding, int drop, ResourceType resourceType, System.Action resourcesRefreshHandler, System.Action onFinish, OnStartFlyingDelegate onStartFlying)
		{
			var rnd = new Random();
			ITexture marble = null;

			if (resourceType == ResourceType.Resource1)
			{
				marble = new SerializableTexture("Shell/Board/Items/Marble01");
			}
			else
			{
				marble = new SerializableTexture("Shell/Board/Items/Marble04");
			}

			// The same per-piece share scheme as the chest flight, but split over the marbles of
			// this resource type.
			var partFloat = (float)CurrentlyFlyingResources[ResourceType.Resource1] / drop;
			var flyingFloat = (float)CurrentlyFlyingResources[ResourceType.Resource1];
			var substractedCount = 0;

			var index = 0;
			for (var i = 0; i < drop; i++)
			{
				var scale = Mathf.RandomFloat(0.7f, 0.8f);
				var img = new Image(marble)
				{
					Pivot = Vector2.Half,
					Size = (Vector2)marble.ImageSize,
					Scale = new Vector2(scale, scale)
				};
				var pos = dropLayer.Size * new Vector2(0.4f, 0.4f) + new Vector2(Mathf.RandomFloat(-30, 30), Mathf.RandomFloat(-20, 20));
				img.Position = pos;
				img.Layer = 8;
				// Marbles go to the front of the node list; their shadows are added at the end.
				dropLayer.Nodes.Insert(0, img);

				var shadow = new Image("Shell/Particles/Blink") { Pivot = Vector2.Half, Size = new Vector2(145, 82) };
				dropLayer.Nodes.Add(shadow);

				var bounces = 0;
				var timeBeforeCollect = Mathf.RandomFloat(0.3f, 0.5f);
				var velocity = new Vector2(Mathf.RandomFloat(-120, 120), Mathf.RandomFloat(-550, -250));
				var ground = pos.Y + Mathf.RandomFloat(50, 200);
				img.Updating += delta =>
				{
					velocity.Y += 700 * delta;
					pos += velocity * delta;
					if (pos.Y > ground && velocity.Y > 0)
					{
						pos.Y = ground;
						// Each bounce keeps 70% of the horizontal speed and reverses 40% of the
						// vertical speed. Only the first bounce plays a sound, at a volume of
						// 0.75–1.25 and a pitch of 0.8–1.4.
						velocity = velocity * new Vector2(0.7f, -0.4f);
						if (bounces == 0)
						{
							var volume = (float) rnd.NextDouble() * 0.5f + 0.75f;
							var pitch = (float) rnd.NextDouble() * 0.6f + 0.8f;
							The.SoundManager.PlaySound($"BatterySmallDropOnWood{rnd.Next(1, 6)}", null, 0, 50, volume, 0.5f, pitch);
						}
						bounces++;
					}
					img.Position = pos;
					var dist = Mathf.Abs(pos.Y - ground);
					// The shadow shrinks and fades with height. At 225 above the ground its scale
					// is 0.85 × 0.5 ≈ 0.43 and its alpha is about 0.22.
					var shadowScale = 0.85f * Mathf.Clamp(1 - dist / 450, 0.5f, 1f);
					shadow.Position = new Vector2(pos.X, ground + 20);
					shadow.Scale = new Vector2(shadowScale, shadowScale);
					shadow.Color = Color4.FromFloats(0, 0, 0, 0.5f * Mathf.Clamp(1 - dist / 400f, 0, 1f));

					// The flight's refresh callback keeps the flag from the frame that launched
					// it, so each marble subtracts its share at most once.
					var isSubstractred = false;

					// Once timeBeforeCollect drops to zero or below, this branch is skipped, so
					// each marble launches exactly one flight even though its handler keeps
					// running.
					if (bounces > 4 && timeBeforeCollect > 0)
					{
						timeBeforeCollect -= delta;
						if (timeBeforeCollect <= 0)
						{
							var transitionRatio = dropLayer.CalcTransitionToSpaceOf(flyingResourceOnMapContainer);
							// The position is converted into the flying container's space before
							// it is passed as the flight's start.
							pos = transitionRatio * pos;
							transitionRatio.T = Vector2.Zero;
							var flyingStuff = flyingSingleResourceProto.Clone();

							onStartFlying?.Invoke(flyingStuff, index, drop, pos);

							var flyingScale = img.CalcTransitionToSpaceOf(flyingResourceOnMapContainer).ToTransform2().Scale * 
											  img.Scale * 
											  img.Size / flyingStuff["Res/Icon"].Size;

							var cloneShadow = flyingStuff["Blink"];
							index++;

							tasks.Add(FlySingleResourceTask(flyingStuff, pos, keyBuilding.Widget["Resource1/ResourceIcon"], 0, flyingScale, resourceType, () => {
								if (!isSubstractred)
								{
									isSubstractred = true;
									substractedCount += 1;
									var currentPartPartFloat = CurrentlyFlyingResources[ResourceType.Resource1] - (flyingFloat - substractedCount * partFloat).Round();
									var res = new Resources();
									res.Add(ResourceType.Resource1, currentPartPartFloat);
                                    if (CurrentlyFlyingResources.IsEnoughToBuy(res))
                                    {
	                                    CurrentlyFlyingResources.Substract(res);
                                    }
									if (substractedCount == drop)
									{
										CurrentlyFlyingResources.Clear();
									}
								}
								resourcesRefreshHandler();
							}, () =>
							{
								// When the flight starts, the clone's shadow takes over the
								// dropped shadow's place and size, and then the marble and its
								// shadow are removed.
								var transition = shadow.CalcTransitionToSpaceOf(cloneShadow.ParentWidget);
								cloneShadow.Position = transition.TransformVector(shadow.Pivot * shadow.Size);
								cloneShadow.Scale = transition.ToTransform2().Scale * shadow.Size / cloneShadow.Size;
								img.Unlink();
								shadow.Unlink();
							}, () =>
							{
								resourcesRefreshHandler();
								onFinish();
							}));
						}
					}
				};
			}
		}
	}
}
