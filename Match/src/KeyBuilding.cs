/*
 * Drives one key building on the city map through its progress states, keeping the saved State and
 * the shown VisualState apart so that visual transitions can lag behind and play as coroutines.
 * ShowCurrentVisualState applies the visuals for VisualState once; later changes arrive via
 * SetResources or state changes and are animated by MakeStateAndVisualStateConsistent queued on
 * Widget.Tasks. That coroutine may advance State further (to Collected, then ReachedAndCollected)
 * and recurse. Button clicks route to the injected handlers by State. The button's "Trigger"
 * keyframes are removed or put back depending on state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using SpaceRanger;

namespace Match
{
	public class KeyBuilding
	{
		/// <summary>
		/// Raised after the FarAhead to NextToUnlock transition has finished its Show and
		/// UnlockStage animations.
		/// </summary>
		public event Action OnUnlocked;

		/// <summary>
		/// Copy of the resources last passed to SetResources; only IsEnoughResourcesToBuy reads it.
		/// </summary>
		private readonly Resources resources = new Resources();

		private readonly KeyBuildingTierPackConfig config;
		public readonly KeyBuildingData Data;
		/// <summary>
		/// key building index starting with 0!
		/// </summary>
		private readonly int id;
		private readonly City city;
		private readonly Widget map;
		private readonly Widget kbtv;
		public readonly Widget Widget;
		public readonly Button Button;
		private readonly Action<int> buildButtonHandler;
		private readonly Action<int> infoButtonHandler;
		private readonly Action<int> buyButtonHandler;
		private readonly FlyingStuff flyingStuff;
		private readonly Func<int> getResourceHandler;
		private readonly Action<int> whereToGetResourcesHintHandler;
		/// <summary>
		/// Trigger keyframes captured at construction so RestoreButtonTriggers can put them back
		/// after ClearButtonTriggers empties the animator.
		/// </summary>
		private List<IKeyframe> savedTriggers;

		public bool IsEnoughResourcesToBuy => resources.IsEnoughToBuy(config.Cost);
		/// <summary>
		/// Compares the zero-based id with the opened count, e.g. id 2 with 3 opened gives true.
		/// </summary>
		public bool IsUnlockingLevelReached => id < KeyBuildings.OpenedCount(city);

		public int Index => id;
		public int UnlockingLevel => config.UnlockingLevel;
		public int Cost => config.Cost[ResourceType.Resource1];

		public KeyBuilding(City city, int id, Widget map, FlyingStuff flyingStuff, Action<int> buyButtonHandler, Action<int> buildButtonHandler,
			Action<int> infoButtonHandler, Func<int> getResourceHandler, Action<int> whereToGetResourcesHintHandler)
		{
			this.city = city;
			this.id = id;
			this.map = map;
			// Scene names are one-based, so id 0 maps to "Building_1Ani".
			Widget = map[$"Building_{id + 1}Ani"];
			Button = (Button)Widget["KBTV/KBTV"];
			this.buyButtonHandler = buyButtonHandler;
			this.buildButtonHandler = buildButtonHandler;
			this.infoButtonHandler = infoButtonHandler;
			this.flyingStuff = flyingStuff;
			this.getResourceHandler = getResourceHandler;
			this.whereToGetResourcesHintHandler = whereToGetResourcesHintHandler;
			var cityData = city.Data(The.Progress);
			config = city.GetConfig().KeyBuildings[id];
			Data = cityData.KeyBuildings[id];
			kbtv = Widget["KBTV/KBTV/KBTV"];
			kbtv["AvatarGroup"].Visible = false;
			
			kbtv["Resources"]["Resource1"].Find<SimpleText>("Cost").OverflowMode = TextOverflowMode.Minify;
			UpdateResourcesLeftToUnlock();
			Button.Clicked += delegate { ButtonClickHandler(); };
			
			// Must be captured before ShowCurrentVisualState, which may clear these keys;
			// otherwise the saved list would be empty and nothing could be restored.
			savedTriggers = Button.FirstChild.Animators.First(a => a.TargetPropertyPath == "Trigger").Keys.ToList();
			ShowCurrentVisualState();
		}

		// restore some animations after visible state changed
		public void ShowCurrentVisualState()
		{
			// "Yes" marks the building whose unlocking level equals the current level count,
			// unless it is already built.
			Button["CurrentLevel"].TryRunAnimation(config.UnlockingLevel
				== city.Data(The.Progress).Levels.Count && Data.VisualState != KbState.Built ? "Yes" : "No");
			switch (Data.VisualState)
			{
				case KbState.FarAhead:
					RestoreButtonTriggers();
					kbtv.Visible = false;
					Widget.RunAnimation("Hidden");
					break;
				case KbState.NextToUnlock:
					ClearButtonTriggers();
					kbtv.Visible = true;
					Widget.Visible = true;
					Widget.RunAnimation("Def");
					kbtv.RunAnimation("StageUnlocked");
					// The resources may already cover the cost, so State is advanced and the
					// transition is queued rather than played here.
					if (LeftToCollect() == 0)
					{
						Data.State = KbState.Collected;
						Widget.Tasks.Add(MakeStateAndVisualStateConsistent);
					}
					break;
				case KbState.Collected:
					ClearButtonTriggers();
					kbtv.Visible = true;
					Widget.Visible = true;
					Widget.RunAnimation("Def");
					kbtv.RunAnimation("Unlocked");
					if (IsReached())
					{
						Data.State = KbState.ReachedAndCollected;
						Widget.Tasks.Add(MakeStateAndVisualStateConsistent);
					}
					break;
				case KbState.ReachedAndCollected:
					RestoreButtonTriggers();
					kbtv.Visible = true;
					Widget.Visible = true;
					Widget.RunAnimation("Def");
					kbtv.RunAnimation("Unlocked");
					break;
				case KbState.Built:
					ClearButtonTriggers();
					Widget["AvatarGroup"].Visible = false;
					map["Common"].TryRunAnimation($"KB{id + 1:D2}Unlocked");
					Widget.RunAnimation("Complete");
					kbtv.RunAnimation("Done");
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Removing the keys stops the button's trigger-driven animation; the cache is reset
		/// because the key list changed.
		/// </summary>
		private void ClearButtonTriggers()
		{
			var animator = Button.FirstChild.Animators.First(a => a.TargetPropertyPath == "Trigger");
			if (animator.Keys.Count != 0)
			{
				animator.Keys.Clear();
				animator.ResetCache();
			}
		}

		private void RestoreButtonTriggers()
		{
			var animator = Button.FirstChild.Animators.First(a => a.TargetPropertyPath == "Trigger");
			// Only refills an empty animator, so repeated calls never duplicate keys.
			if (animator.Keys.Count == 0)
			{
				foreach (var savedTrigger in savedTriggers) animator.Keys.Add(savedTrigger);
				animator.ResetCache();
			}
		}

		/// <summary>
		/// Does nothing while KeyBuildings.LockVisualState is set. prevVisualState is fixed for the
		/// whole run, so at most one transition block below matches even when a nested call
		/// advances State further.
		/// </summary>
		public IEnumerator<object> MakeStateAndVisualStateConsistent()
		{
			if (Data.State == Data.VisualState || KeyBuildings.LockVisualState) yield break;
			var prevVisualState = Data.VisualState;
			Data.VisualState = Data.State;

			if (config.UnlockingLevel == city.Data(The.Progress).Levels.Count && Data.VisualState != KbState.Built)
			{
				if (!Button["CurrentLevel"].IsRunning)
				{ // this is to prevent setting to default frame
					Button["CurrentLevel"].TryRunAnimation("Yes");
				}
			}
			else
			{
				Button["CurrentLevel"].TryRunAnimation("No");
			}
			if (prevVisualState == KbState.FarAhead && Data.State == KbState.NextToUnlock)
			{
				ClearButtonTriggers();
				kbtv.Visible = true;
				if (string.IsNullOrEmpty(Widget.CurrentAnimation) || Widget.CurrentAnimation == "Hidden")
				{
					Widget.RunAnimation("Show");
				}
				if (Widget.Id == "Building_1Ani")
				{
					var soundsFolder = kbtv.Folders.First(f => f.Id == "Sounds");
					// Sets to zero the volume of the nodes after the Sounds folder marker within
					// the folder's item range, only for the first building.
					for (var i = soundsFolder.Index + 1; i < soundsFolder.ItemCount + soundsFolder.Index; i++)
					{
						(kbtv.Nodes[i] as Audio).Volume = 0f;
					}
				}
				yield return kbtv.RunAnimation("Show");
				yield return kbtv.RunAnimation("UnlockStage");
				OnUnlocked.SafeInvoke();
				if (LeftToCollect() == 0)
				{
					Data.State = KbState.Collected;
					yield return MakeStateAndVisualStateConsistent();
				}
			}

			if (prevVisualState == KbState.NextToUnlock && Data.State == KbState.Collected)
			{
				kbtv.Visible = true;
				ClearButtonTriggers();
				// Waits until no resource is still flying so the Unlock animation plays after the
				// collected resources land.
				yield return Task.WaitWhile(() => !flyingStuff.CurrentlyFlyingResources.IsEmpty);
				yield return kbtv.RunAnimation("Unlock");
				if (IsReached())
				{
					Data.State = KbState.ReachedAndCollected;
					yield return MakeStateAndVisualStateConsistent();
				}
			}

			if (prevVisualState == KbState.Collected && Data.State == KbState.ReachedAndCollected)
			{
				RestoreButtonTriggers();
			}

			if (prevVisualState == KbState.ReachedAndCollected && Data.State == KbState.Built)
			{
				Widget["AvatarGroup"].Visible = false;
				kbtv.RunAnimation("Done");
				ClearButtonTriggers();
			}
		}

		/// <summary>
		/// Copies State into VisualState whatever the values, then plays the avatar hide, building
		/// and completion animations in order.
		/// </summary>
		public IEnumerator<object> BuildingAnimationTask()
		{
			if (Data.State == Data.VisualState)
				yield break;
			Data.VisualState = Data.State;
			yield return kbtv.RunAnimation("AvatarHide");
			kbtv["AvatarGroup"].Visible = false;
			yield return Widget.RunAnimation("Act");
			yield return kbtv.RunAnimation("KBBuilded");
			ClearButtonTriggers();
		}
		
		private int LeftToCollect()
		{
			// Example: cost 500 with 320 held gives 180; holding 600 gives 0, never a negative.
			return Math.Max(config.Cost[ResourceType.Resource1] - getResourceHandler(), 0);
		}

		private void UpdateResourcesLeftToUnlock()
		{
			// The held amount is capped at the cost, so 600 of 500 shows "500/500", both numbers
			// in locale N0 format.
			kbtv["Resources"]["Resource1"].Find<SimpleText>("Cost").Text =
				$"{Math.Min(getResourceHandler(), config.Cost[ResourceType.Resource1]).Localize("N0")}/{config.Cost[ResourceType.Resource1].Localize("N0")}";
			if (Data.State == KbState.ReachedAndCollected)
			{
				city.Data(The.Progress).Resources.Clear();
				Statistics.Kontagent.FireResourceChangedEvent(Statistics.Kontagent.Location.BuildKb,
					-city.Data(The.Progress).Resources[ResourceType.Resource1], "res1", "");
			}
		}

		public void SetResources(Resources newResources)
		{
			// The label reads getResourceHandler, not newResources.
			UpdateResourcesLeftToUnlock();
			resources.Clear();
			resources.Add(newResources);
			var cost = config.Cost[ResourceType.Resource1];
			// Clamped to 0..cost so the battery fraction below stays within 0..1.
			var achieved = getResourceHandler().Clamp(0, cost);
			if (achieved >= cost)
			{
				var enough = kbtv["Resources"]["Resource1"];
				// Skips rerunning when already at the "Enough" marker, so the animation is not
				// restarted on every update.
				if (enough.DefaultAnimation.RunningMarkerId != "Enough")
					enough.RunAnimation("Enough");
			}
			var battery = kbtv["BatteryProgress"];
			var startTime = battery.Markers["Progress"].Time;
			// The bar spans from the "Progress" marker to the first Stop marker after it.
			var endTime = battery.Markers.First(m => m.Action == MarkerAction.Stop && m.Time > startTime).Time;
			// Relies on KbState ordering: only states declared before Collected show partial
			// progress.
			if (Data.State < KbState.Collected)
			{
				// Example: start 1.0, end 3.0, 250 of 500 collected gives time 2.0; IsRunning
				// false then freezes that frame.
				battery.AnimationTime = startTime + (endTime - startTime) * ((float)achieved / cost);
				battery.IsRunning = false;
			}
			if (LeftToCollect() == 0 && Data.State == KbState.NextToUnlock)
			{
				Data.State = KbState.Collected;
				Widget.Tasks.Add(MakeStateAndVisualStateConsistent);
			}
		}

		public void ForceClick()
		{
			ButtonClickHandler();
		}

		private void ButtonClickHandler()
		{
			The.SoundManager.PlaySound("BulletClick");
			// When reached and nothing is left to collect, nothing but the sound happens; in
			// FarAhead too, only the sound plays.
			if (Data.State == KbState.NextToUnlock || Data.State == KbState.Collected)
			{
				if (IsReached())
				{
					if (LeftToCollect() > 0) {
						whereToGetResourcesHintHandler(LeftToCollect());
					}
				}
				else // not reached => show not reached dialog
				{
					new ResourcesDiagramDialog(UnlockKbDiagramType.Battery);
				}
			}
			else if (Data.State == KbState.ReachedAndCollected)
			{
				buildButtonHandler(Index);
			}
			else if (Data.State == KbState.Built)
			{
				infoButtonHandler(Index);
			}
		}

		private bool IsReached()
		{
			// Example: UnlockingLevel 5 is reached with 5 or more levels; the "CurrentLevel" mark
			// needs exactly 5.
			return city.Data(The.Progress).Levels.Count >= config.UnlockingLevel;
		}

		public Widget PrepareAvatarForFlight(Bullets.Bullet bullet)
		{
			var buildingAvatarPos = Widget["AvatarGroup"].Find<SplinePoint>("SplinePointJumpStart");
			var avatarPos = bullet.Root["AvatarGroup"].CalcPositionInSpaceOf(Widget["AvatarGroup"]);
			// The world position is divided by the parent size because the spline point is placed
			// in coordinates relative to that size.
			buildingAvatarPos.Position = avatarPos / buildingAvatarPos.Parent.AsWidget.Size;
			var flyingAvatar = Widget["AvatarGroup"];
			flyingAvatar.Visible = true;
			// Raised while flying; the handler below drops it back to 0 when the animation stops.
			flyingAvatar.Layer = 17;
			flyingAvatar.AnimationFrame = flyingAvatar.Markers.Find("Jump").Frame;
			flyingAvatar.AnimationStopped += () => {
				flyingAvatar.Layer = 0;
			};
			// Both handlers are added again on each call.
			flyingAvatar.AnimationStopped += PlayAllTapAnimations;
			return flyingAvatar;
		}

		public Widget FlyAvatarFrom(Bullets.Bullet bullet)
		{
			var flyingAvatar = PrepareAvatarForFlight(bullet);
			flyingAvatar.RunAnimation("Jump");
			return flyingAvatar;
		}

		public void PlayAllTapAnimations()
		{
			PlayAllTapAnimations(Widget);
		}

		/// <summary>
		/// Fires the tap animation of every globally visible Button under the widget that has a
		/// TapAnimationComponent.
		/// </summary>
		public static void PlayAllTapAnimations(Widget kbWidget)
		{
			foreach (
				var tapComponent in kbWidget.Descendants.OfType<Button>().Where(b => b.GloballyVisible)
					.Select(b => b.Components.Get<TapAnimationComponent>()).Where(c => c != null))
			{
				tapComponent.TryRunAnimation(true);
			}
		}

		public void SetAvatar()
		{
			Widget["AvatarGroup"].Visible = true;
		}
	}
}
