/*
 * Shows a soup counter filled by drops that fly from the game board into a landscape or portrait
 * soup group, whichever matches the orientation. Drop clones a flying-drop animation starting at
 * the source widget, and the drop is counted when the animation reaches its "Count" marker. A
 * visibility timer keeps the soup shown while drops arrive; Update hides it when the timer runs
 * out and then refuses new drops for a short time. The displayed goal is the first tier still
 * above the count, and it is recomputed only when the soup is shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;

namespace Match.ScreensAndDialogs.GameScreen
{
	public class Soup
	{
		private class FlyingDrop
		{
			public Lime.Widget Gfx;
			public bool Counted;
		}

		/// <summary>
		/// Ascending collection thresholds; past the last one there is no goal and the counter
		/// shows no "/tier" part.
		/// </summary>
		public static int[] Tiers = { 30, 70, 100, 150, 200 };
		public static int MaxTier => Tiers[Tiers.Length - 1];
		
		private Lime.Widget[] roots = new Lime.Widget[2];
		private Lime.Widget[] dropTemplates = new Lime.Widget[2];
		private Lime.Widget[] dropRenderingContainers = new Lime.Widget[2];

		private int currentRoot;
		private List<FlyingDrop> currentlyFlyingDrops = new List<FlyingDrop>();
		private float visibilityTimer = 0;
		private float countAnimationCooldownTimer = 0;
		// When animation attempts to dismiss delay new drops to avoid visual confusion.
		private float dontAcceptDropsTimer = 0;

		/// <summary>
		/// Drop lockout after the closing animation when the goal is reached, longer than the 0.4 s
		/// after an ordinary hide.
		/// </summary>
		private const float CloseTimerEnd = 1.5f;
		private const float HideTimerEnd = 0.4f;

		private const int RootLandscape = 0;
		private const int RootPortrait = 1;
		private int currentGoal;

		public Soup(Lime.Widget root)
		{
			roots[RootLandscape] = root["SoupLandscape"]["SoupGroup"];
			roots[RootPortrait] = root["SoupPortrait"]["SoupGroup"];

			for (int i = 0; i < roots.Length; i++)
			{
				dropTemplates[i] = roots[i]["FlyingDrop"];
				dropRenderingContainers[i] = roots[i]["DrawFlyingDropHere"];
			}

			currentRoot = The.Application.IsPortraitOrientation ? RootPortrait : RootLandscape;

			RefreshGoal();
			RefreshDropsCounter();
			root.Updating += Update;
		}

		public bool IsAcceptingDrops()
		{
			// Exact comparison works because Update clamps the timer to 0.
			return dontAcceptDropsTimer == 0;
		}

		public void Drop(Widget fromWidget, Vector2 fromPosition, Widget itemWidget)
		{
			var root = roots[currentRoot];
			var dropAni = dropTemplates[currentRoot].CloneInplace().AsWidget;
			var dropGroup = dropAni["MarbleGroup"];
			// Empties the cloned marble group so only the passed item widget is shown flying.
			dropGroup.Nodes.Clear();
			
			Matrix32 fromTransformToParent = fromWidget.CalcTransitionToSpaceOf(dropGroup);
			if (itemWidget != null)
			{
				dropGroup.AddNode(itemWidget);
				itemWidget.CenterOnParent();
				// Multiplying by the transform's axis lengths keeps the item at the on-screen size
				// it had at the source.
				itemWidget.Scale = itemWidget.Scale * new Vector2(fromTransformToParent.U.Length, fromTransformToParent.V.Length);
			}
			
			SplinePoint startPointWidget = dropAni.Find<SplinePoint>("StartPoint");
			Widget startPointParent = startPointWidget.Parent.AsWidget;
			// The start point is stored relative to its parent's size, so the transformed position
			// is divided by it.
			startPointWidget.Position = (fromWidget.CalcTransitionToSpaceOf(startPointParent) * fromPosition) / startPointParent.Size;
			dropAni.AnimationSpeed = Mathf.RandomFloat(0.8f, 1f);
			// Applies the new start position before the Start animation begins.
			dropAni.Update(0);			
			dropAni.RunAnimation("Start");

			FlyingDrop drop = new FlyingDrop()
			{
				Gfx = dropAni,
				Counted = false
			};

			// Removal returns false if OrientationChanged already disposed this drop, which
			// prevents disposing it twice.
			dropAni.AnimationStopped += () =>
			{
				// It can be that the animation was removed because the soup is being closed.
				if (currentlyFlyingDrops.Remove(drop))
				{
					dropAni.UnlinkAndDispose();
					RefreshDropsCounter();
				}
			};

			dropAni.Markers["Count"].CustomAction = () =>
			{
				drop.Counted = true;
				RefreshDropsCounter();

				// Avoid too often animations, as they may look weird.
				if (countAnimationCooldownTimer == 0)
				{
					root.RunAnimation("Count");
					countAnimationCooldownTimer = 0.35f;
					// In this case the animation is complete, we should dismiss not immediately.
					visibilityTimer = Mathf.Max(visibilityTimer, 0.7f);
				}
			};

			currentlyFlyingDrops.Add(drop);

			// The goal is recomputed only when the soup appears, so it stays fixed while drops
			// keep arriving.
			if (visibilityTimer <= 0)
			{
				roots[currentRoot].RunAnimation("Show");
				RefreshGoal();
			}
			// Slower drops keep the soup shown longer, e.g. speed 0.8 gives 1.2 / 0.8 = 1.5 s.
			visibilityTimer = Mathf.Max(visibilityTimer, 1.2f / dropAni.AnimationSpeed);
			RefreshDropsCounter();

			dropRenderingContainers[currentRoot].AddNode(new RenderProxyWidget(dropAni as Frame, root));
		}

		/// <summary>
		/// Drops in flight are discarded without a Count action; VisuallyCollected then equals the
		/// progress count. The matching root snaps to a shown or hidden state.
		/// </summary>
		public void OrientationChanged()
		{
			currentRoot = The.Application.IsPortraitOrientation ? RootPortrait : RootLandscape;
			foreach (var drop in currentlyFlyingDrops)
			{
				drop.Gfx.UnlinkAndDispose();
			}
			currentlyFlyingDrops.Clear();
			RefreshDropsCounter();
			for (int i = 0; i < roots.Length; i++)
			{
				bool shown = i == currentRoot && visibilityTimer > 0;
				roots[i].RunAnimation(shown ? "Shown" : "Hidden");
			}
		}

		private void Update(float delta)
		{
			if (visibilityTimer > 0)
			{
				visibilityTimer -= delta;
				if (visibilityTimer <= 0)
				{
					// Chooses the closing animation and longer lockout when the current tier is
					// reached.
					if (IsGoalReached())
					{
						roots[currentRoot].RunAnimation("ClosedHide");
						dontAcceptDropsTimer = CloseTimerEnd;
					}
					else
					{
						roots[currentRoot].RunAnimation("Hide");
						dontAcceptDropsTimer = HideTimerEnd;
					}
				}
			}

			countAnimationCooldownTimer = Mathf.Max(countAnimationCooldownTimer - delta, 0);
			dontAcceptDropsTimer = Mathf.Max(dontAcceptDropsTimer - delta, 0);
		}

		private bool IsGoalReached()
		{
			return currentGoal >= 0 && The.Progress.CollectedSoupDrops >= Tiers[currentGoal];
		}

		/// <summary>
		/// Progress already includes drops still flying, so uncounted ones are subtracted, e.g. 50
		/// collected with 3 flying, 1 of them counted, gives 48.
		/// </summary>
		private int VisuallyCollected => 
			The.Progress.CollectedSoupDrops - currentlyFlyingDrops.Count(d => !d.Counted);
		
		/// <summary>
		/// Picks the first tier above the displayed count, e.g. 48 gives index 1 (tier 70); 200 or
		/// more gives -1.
		/// </summary>
		private void RefreshGoal()
		{
			currentGoal = -1;
			int displaying = VisuallyCollected;
			for (int i = 0; i < Tiers.Length; ++i)
			{
				if (displaying < Tiers[i])
				{
					currentGoal = i;
					break;
				}
			}
		}

		private void RefreshDropsCounter()
		{
			// Both roots get the same text, e.g. "48/70", so an orientation switch shows the
			// current count.
			string counter = VisuallyCollected.Localize("N0");
			if (currentGoal >= 0)
				counter += "/" + Tiers[currentGoal];
			for (int i = 0; i < roots.Length; ++i)
			{
				roots[i]["SoupCounter"].Text = counter;
			}
		}
	}
}
