/*
 * Builds and drives the ordered list of key buildings on one city map. The constructor creates one
 * KeyBuilding per configured entry, queues a visual-state sync task for each on the map, hands out
 * resources and promotes the next building to unlock. ConstructKeyBuildingTask is the long
 * coroutine run once a building is paid for: it marks the data built, shows an optional dialog,
 * then plays camera flights, build and celebration animations, bullet reveals and an avatar flight
 * before calling the construction handler and re-syncing states. ResourceBarStickTask runs
 * alongside and pins the next building's resource bar to the UI resource bar. Building indices are
 * shared across the config list, the progress records and keyBuildings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lime;
using SpaceRanger;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.Map;
using Match.ScreensAndDialogs.SceneElements;
using Yuzu;
using Node = Lime.Node;

namespace Match
{
	public class KeyBuildings : IEnumerable<KeyBuilding>
	{
		/// <summary>
		/// Raised at the start of ConstructKeyBuildingTask and lowered once its dialog part is
		/// over.
		/// </summary>
		public static bool LockVisualState;

		private readonly City city;
		private readonly CityData cityData;
		private readonly CityConfig cityConfig;
		private readonly List<KeyBuilding> keyBuildings = new List<KeyBuilding>();
		/// <summary>
		/// Receives the "every building is now built" flag and the building index, and returns the
		/// coroutine awaited at the end of construction.
		/// </summary>
		private readonly Func<bool, int, IEnumerator<object>> kbConstructionHandler;
		private readonly Widget mapRoot;
		private readonly Widget map;
		private readonly Camera camera;
		private readonly Bullets bullets;
		private GiftBoxes giftBoxes;
		private Offers offers;

		private Map MapDialog => mapRoot.GetComponent<Map.MapInstanceComponent>().Map;

		public KeyBuilding this[int index] => keyBuildings[index];

		/// <summary>
		/// The first building whose unlocking level is reached and which is not yet built; null
		/// when there is none.
		/// </summary>
		public KeyBuilding Current => keyBuildings.FirstOrDefault(kb => kb.IsUnlockingLevelReached && !kb.Data.IsBuilt);

		/// <summary>
		/// Unlike Current, this ignores the unlocking level, so it can point at a building the
		/// player cannot build yet.
		/// </summary>
		public KeyBuilding NextToBuild => keyBuildings.FirstOrDefault(kb => !kb.Data.IsBuilt);

		/// <summary>
		/// Counts configured buildings whose unlocking level is at most the number of level
		/// records. For example, 12 levels and unlocking levels 5, 10 and 15 give 2.
		/// </summary>
		public static int OpenedCount(City city) =>
			CityTools.GetConfig(city).KeyBuildings.Count(kb => kb.UnlockingLevel <= city.Data(The.Progress).Levels.Count);

		/// <summary>
		/// Returns the index of the first unbuilt progress record, or -1 when every record is
		/// built.
		/// </summary>
		public static int NextToUnlock(City city)
		{
			var notBuilt = city.Data(The.Progress).KeyBuildings.FirstOrDefault(kb => !kb.IsBuilt);
			if (notBuilt == null)
				return -1;
			return city.Data(The.Progress).KeyBuildings.IndexOf(notBuilt);
		}

		public KeyBuildings(City city, Widget mapRoot, Widget map, Camera camera, Bullets bullets, GiftBoxes giftBoxes, Offers offers,
			FlyingStuff flyingStuff, bool isProgressAdvanced, Action<int> buyButtonHandler, Action<int> buildButtonHandler,
			Action<int> infoClickHandler, Func<bool, int, IEnumerator<object>> kbConstructionHandler,
			Func<int> getResourceHandler, Action<int> whereToGetResourcesHintHandler)
		{
			this.city = city;
			this.mapRoot = mapRoot;
			this.map = map;
			this.camera = camera;
			this.bullets = bullets;
			this.giftBoxes = giftBoxes;
			this.offers = offers;
			this.kbConstructionHandler = kbConstructionHandler;
			cityData = The.Progress.GetCityData(city);
			cityConfig = CityTools.GetConfig(city);
			map["Common"].TryRunAnimation("Arrived");
			// Iterates by config index, so keyBuildings[i] lines up with
			// cityConfig.KeyBuildings[i] and cityData.KeyBuildings[i], which the other methods
			// rely on.
			for (int i = 0; i < cityConfig.KeyBuildings.Count; i++) {
				var keyBuilding = new KeyBuilding(city, i, map, flyingStuff, buyButtonHandler, buildButtonHandler, infoClickHandler, getResourceHandler, whereToGetResourcesHintHandler);
				// The state-to-visual sync is queued as a map task rather than run here.
				map.Tasks.Add(keyBuilding.MakeStateAndVisualStateConsistent());
				keyBuildings.Add(keyBuilding);
			}
			// Has to run after the loop, because it indexes keyBuildings by config index.
			RefreshResources();
			UpdateStates(isProgressAdvanced);

			Current?.SetAvatar();
		}

		public IEnumerator<object> ResourceBarStickTask(KeyBuildings keyBuildings,
			ResourcesBar resourcesBar, CompoundPresenter compoundPresenter)
		{
			// The loop body exits at once, so this acts as an if: the task ends immediately when
			// every building is built.
			while (keyBuildings.NextToBuild == null)
			{
				yield break;
			}

			KeyBuilding kb = null;
			Widget uiResBar = null;
			Widget kbResBar = null;
			Vector2 kbResBarOldPosition = Vector2.Zero;
			Widget kbResBarParent = null;
			bool updated = false;

			// Captures the next building to build and both resource bars. It remembers the bar's
			// original position and parent so the bar can be put back, and lifts it to layer 24.
			void Update()
			{
				updated = true;
				kb = keyBuildings.NextToBuild;
				uiResBar = resourcesBar.Root["ResourcesContainer/Resources"];
				kbResBar = kb.Widget["Resources"];
				kbResBarOldPosition = kbResBar.Position;
				kbResBarParent = kbResBar.Parent.AsWidget;
				kbResBar.Layer = 24;
			}

			bool isDraggedAway = false;
			RenderSortContainerComponent renderSortComponent = null;
			var dragAwayPresenter = new DragAwayPresenter();
			// Does nothing when the value is unchanged. Going away detaches the bar's render-sort
			// component and adds the drag-away presenter. Coming back re-attaches that same
			// component and removes the presenter.
			void SetIsDraggedAwayer(bool value)
			{
				if (isDraggedAway == value)
					return;
				isDraggedAway = value;
				if (isDraggedAway) {
					renderSortComponent = kbResBar.Components.Get<RenderSortContainerComponent>();
					if (renderSortComponent != null)
						kbResBar.Components.Remove(renderSortComponent);
				}
				else if (renderSortComponent != null) {
					kbResBar.Components.Add(renderSortComponent);
					renderSortComponent = null;
				}
				dragAwayPresenter.SourceWidget = isDraggedAway ? kbResBar : null;
				if (isDraggedAway)
					compoundPresenter.Add(dragAwayPresenter);
				else
					compoundPresenter.Remove(dragAwayPresenter);
			}

			// Moves X from the old position toward the new one by the vertical distance travelled,
			// clamped between the two X values. For old (100,50) and new (200,80), x = 100+30 =
			// 130. For new (40,80), x = 100-30 = 70.
			static float Lerp(Vector2 oldPos, Vector2 newPos) {
				float x = oldPos.X;
				if (oldPos.X < newPos.X) {
					x += newPos.Y - oldPos.Y;
					x = Mathf.Clamp(x, oldPos.X, newPos.X);
				}
				else {
					x -= newPos.Y - oldPos.Y;
					x = Mathf.Clamp(x, newPos.X, oldPos.X);
				}
				return x;
			}

			Update();

			// Runs once per frame until every building is built.
			while (keyBuildings.NextToBuild != null) {
				// kb changes only when Update runs, so this block repeats every frame until
				// OnUnlocked fires. Unsubscribing before subscribing keeps Update attached once.
				if (kb != keyBuildings.NextToBuild) {
					updated = false;
					keyBuildings.NextToBuild.OnUnlocked -= Update;
					keyBuildings.NextToBuild.OnUnlocked += Update;
				}
				// No positioning happens until Update has captured the widgets of the current
				// building.
				if (updated) {
					Vector2 p = uiResBar.CalcPositionInSpaceOf(kbResBarParent);
					// When the UI bar lies above the bar's home position in the parent's space,
					// the bar returns home. Otherwise it follows the UI bar vertically, with X
					// eased by Lerp.
					if (p.Y < kbResBarOldPosition.Y) {
						kbResBar.Position = kbResBarOldPosition;
						SetIsDraggedAwayer(false);
					}
					else {
						kbResBar.Position = new Vector2(Lerp(kbResBarOldPosition, p), p.Y);
						SetIsDraggedAwayer(true);
					}
				}
				yield return null;
			}
			// Puts the render-sort component back and removes the presenter once no building is
			// left.
			SetIsDraggedAwayer(false);
		}

		public IEnumerator<object> ConstructKeyBuildingTask(int buildingId, KBDialogScenario kbDialogScenario, Action takeSnapshotAction, bool requiredReturnToLastBullet, Action timeToSaveHandler)
		{
			KeyBuilding kb = keyBuildings[buildingId];
			KeyBuildingData kbd = cityData.KeyBuildings[buildingId];
			LockVisualState = true;
			// The data is switched to built before any awaiting, so the save below already records
			// it.
			kbd.State = KbState.Built;
			kbd.VisualState = KbState.ReachedAndCollected;
			kb.Button["CurrentLevel"].TryRunAnimation("No");

			// Stays true only when no record is left unbuilt, that is, when this was the last
			// building.
			var firstTime = true;
			foreach (var record in cityData.KeyBuildings) {
				if (!record.IsBuilt) {
					firstTime = false;
					break;
				}
			}

			foreach (var giftBox in giftBoxes.GetAvailable()) {
				giftBox.Data.State = GiftBoxState.NotReached;
			}

			timeToSaveHandler.SafeInvoke();

			if (kbDialogScenario != null) {
				var kbDialog = new KBDialog(city, buildingId, kbDialogScenario);
				var dialog = kbDialog.Root;
				var kbWidget = keyBuildings[buildingId].Widget;
				// Centres the view on the building before the snapshot, so the dialog's background
				// shows it.
				camera.SetView(kbWidget.CalcPositionInSpaceOf(map), camera.ViewScale, camera.TargetScale);

				// The dialog is hidden while the snapshot is taken, so the picture holds only the
				// map.
				dialog.Visible = false;
				takeSnapshotAction();
				dialog.Visible = true;

				kbDialog.AssignMapSnapshot();
				yield return Task.WaitWhile(() => !kbDialog.IsClosed);

				Map.PlayCityMusic(city);

				yield return 0.25f;
			}

			LockVisualState = false;

			Marker showShadowsMarker = null;

			// Starting shadow backside switching when its owning window closes.
			if (kb.Widget.Markers.TryFind("ShowShadows", out showShadowsMarker)) {
				Marker myMarker = kb.Widget.Markers.TryFind("Act");
				Marker nextMarker = kb.Widget.Markers.TryFind("Complete");
				if (myMarker != null && nextMarker != null && showShadowsMarker.Frame > myMarker.Frame &&
					showShadowsMarker.Frame < nextMarker.Frame) {
					bool HoldShadowsVisibility = true;
					void SwitchShadowNode(Node shadow) {
						IEnumerator<object> ShadowTask() {
							// Hides the shadow until the marker fires, restores its saved
							// visibility and, if visible, fades its alpha in over 0.33 s. It then
							// resets the exact original colour.
							bool savedVisibility = shadow.ShadowNodeGetVisible();
							shadow.ShadowNodeSetVisible(false);
							yield return Task.WaitWhile(() => HoldShadowsVisibility);
							shadow.ShadowNodeSetVisible(savedVisibility);
							if (!shadow.ShadowNodeGetVisible())
								yield break;
							Vector4 originalColor = shadow.ShadowNodeGetColor().ToVector4();
							foreach (float factor in Task.SinMotion(0.33f, 0, 1)) {
								shadow.ShadowNodeSetColor(Color4.FromFloats(originalColor.X, originalColor.Y, originalColor.Z,
									originalColor.W * factor));
								yield return null;
							}
							shadow.ShadowNodeSetColor(Color4.FromFloats(
								originalColor.X, originalColor.Y, originalColor.Z, originalColor.W));
						}
						// LateTasks has to be used as they are evaluated after tasks of all buttons
						// and of Shadow node itself.
						// Tasks or Updaters would rewrite changes made when cur. kb window closes.
						kb.Widget.LateTasks.Add(ShadowTask());
					}
					// Releases every waiting shadow task at once, and unsubscribes itself so it
					// runs a single time.
					void StopKBWindowBackside() {
						HoldShadowsVisibility = false;
						showShadowsMarker.CustomAction -= StopKBWindowBackside;
					}
					kb.Widget.ForEachShadowNode(SwitchShadowNode);
					showShadowsMarker.CustomAction += StopKBWindowBackside;
				}
			}

			// Falls back to the whole building widget when it has no KBBuildFX child.
			Widget effect = kb.Widget.TryFind<Widget>("KBBuildFX") ?? kb.Widget;
			camera.ZoomAndFlyTo(effect);
			yield return Task.WaitWhile(() => camera.IsInFlight);

			yield return kb.BuildingAnimationTask();

			The.ApplicationData.Save();

			foreach (var keyBuilding in keyBuildings) {
				if (keyBuilding == kb) continue;
				keyBuilding.PlayAllTapAnimations();
			}

			var celebrationFX = new FullScreenCelebrationFX();
			yield return celebrationFX.AnimationTask();

			// kb building animation start
			var anim = $"KB{buildingId + 1:D2}";
			var markerName = $"ShowKB{buildingId + 2:D2}Here";
			Widget mapCommon = map["Common"];
			// Running the animation, updating by zero and stopping it leaves the map paused on the
			// animation's first frame.
			mapCommon.TryRunAnimation(anim);
			mapCommon.Update(0);
			mapCommon.IsRunning = false;
			// When the marker is reached mid-animation, states are refreshed so the next building
			// can show as unlocked.
			void RefreshStatesOnMarker() {
				UpdateStates(false);
				MakeStatesAndVisualStatesConsistent();
			}
			if (mapCommon.Markers.TryFind(markerName, out var marker))
				marker.CustomAction += RefreshStatesOnMarker;
			List<Bullets.Bullet> bulletsNotShownYet = null;
			Dictionary<int, List<Bullets.Bullet>> bulletsToLevelsMap = null;
			Bullets.Bullet returnTarget = null;

			Widget cameraWidget = mapCommon.TryFind<Widget>("Camera");
			object cameraTag = new object();
			// Only with a Camera widget do the bullets hand over their hidden ones. The first
			// becomes the avatar's return target, and the rest are set to ShowLocked.
			if (cameraWidget != null)
			{
				var tuple = bullets.GiveAPromiseThatYouWillShowHiddenBulletsByYourself();
				bulletsNotShownYet = tuple.Item1;
				bulletsToLevelsMap = tuple.Item2;
				if (bulletsNotShownYet?.Count > 0) {
					mapCommon.LateTasks.Add(MapDialog.ShowHiddenBulletsMonitoring(bulletsNotShownYet, bulletsToLevelsMap, mapCommon.Tasks));
					returnTarget = bulletsNotShownYet[0]; // First is the most left bullet.
					foreach (var bullet in bulletsNotShownYet) {
						// May cause pure behaviours when trying to show partially
						// visible balloon images...cause of "visible"-switching.
						if (bullet != returnTarget)
							bullet.RunContentAnimation("ShowLocked");
					}
				}
				mapCommon.TryRunAnimation(anim);
				// The tag lets the camera follow be stopped on its own after the animation.
				mapRoot.Tasks.Add(camera.FollowRibbonRollTask(cameraWidget), cameraTag);
			}

			var nextKB = buildingId + 1 < keyBuildings.Count ? keyBuildings[buildingId + 1] : null;
			if (nextKB != null)
				nextKB.Widget.RunAnimation("Show");

			// Returns true while the map animation is still running, so the wait below lasts until
			// it stops.
			bool IsCameraAnimationDone() {
				return mapCommon.IsRunning;
			}

			yield return Task.WaitWhile(IsCameraAnimationDone);

			// End of kb building animation
			mapRoot.Tasks.StopByTag(cameraTag);
			camera.SetCameraWidget(null);
			if (bulletsNotShownYet != null) {
				mapCommon.Tasks.StopByTag(bulletsNotShownYet);
				Map.EnsureHiddenBulletsAreShown(bullets, bulletsNotShownYet, bulletsToLevelsMap, mapCommon.Tasks);
			}
			if (city == City.AndysRoom && buildingId <= 2) {
				Toolbox.LogCustomPlacement($"Post_KB{buildingId + 1}", Toolbox.CustomPlacementType.Default);
			}

			yield return 1f;

			// Return to last bullet
			if (returnTarget == null && bullets.LastEnabled != null && requiredReturnToLastBullet) {
				camera.ZoomAndFlyTo(kb.Button);
				yield return Task.WaitWhile(() => camera.IsInFlight);
			}

			Widget avatar = null;
			if (returnTarget != null) {
				yield return NotificationPromt.ShowNotificationPromtIfRequired();
				
				// Avatar flying
				avatar = returnTarget.FlyAvatarFrom(kb, true);
				camera.ZoomAndFlyTo(kb.Widget["AvatarGroup"]);
				yield return Task.WaitWhile(() => camera.IsInFlight);
				avatar.Visible = true;
				avatar.Tasks.Add(LateCameraFollow(avatar["AvatarContainer"]), avatar);
				var white = avatar.Color.ToVector4();
				foreach (var whiteFactor in Task.SinMotion(0.5f)) {
					avatar.Color = Color4.FromFloats(white.X, white.Y, white.Z, white.W * whiteFactor);
					yield return null;
				}
				avatar.Color = Color4.FromFloats(white.X, white.Y, white.Z, white.W);

				yield return avatar;

				avatar.Tasks.StopByTag(avatar);
				camera.SetCameraWidget(null);
				avatar = null;
			}

			// Construction continues only once the map is the top dialog again.
			yield return Task.WaitWhile(() => !(Dialog.Top is Map));

			// Construction begin.
			yield return kbConstructionHandler(firstTime, buildingId);
			
			yield return 0.5f;
			
			// States are refreshed again after the handler, since it may have changed progress.
			UpdateStates(false);
			MakeStatesAndVisualStatesConsistent();

			The.ApplicationData.Save();
		}

		public void UpdateStates(bool isProgressAdvanced)
		{
			// Only the first unbuilt record can match NextToUnlock, so at most one Disabled record
			// is promoted to NextToUnlock per call.
			for (int i = 0; i < cityData.KeyBuildings.Count; i++) {
				var kb = cityData.KeyBuildings[i];
				if (!kb.IsBuilt && kb.State == KbState.Disabled) {
					if (i == NextToUnlock(city))
						kb.State = KbState.NextToUnlock;
				}

				if (!kb.IsBuilt && kb.State == KbState.NextToUnlock) {
					if (keyBuildings[i].IsUnlockingLevelReached) {
					}
				}
			}
		}

		public void MakeStatesAndVisualStatesConsistent()
		{
			// Re-syncs every building through map tasks, as the constructor does.
			keyBuildings.ForEach(k => map.Tasks.Add(k.MakeStateAndVisualStateConsistent()));
		}

		public void ShowCurrentVisualStates()
		{
			keyBuildings.ForEach(k => k.ShowCurrentVisualState());
		}

		public void SetEnableAll(bool value)
		{
			foreach(var buildingButton in keyBuildings) {
				buildingButton.Button.Enabled = value;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return keyBuildings.GetEnumerator();
		}

		public IEnumerator<KeyBuilding> GetEnumerator()
		{
			foreach (var b in keyBuildings)
				yield return b;
		}

		public void RefreshResources()
		{
			// A running pool: each building is handed the pool before its own cost is taken out,
			// and unbuilt buildings subtract their cost before later buildings receive it. With
			// 100 in stock and two unbuilt buildings costing 60 each, the first is handed 100 and
			// the second 40.
			var resources = new Resources(cityData.Resources.Values);
			for (int i = 0; i < cityConfig.KeyBuildings.Count; i++) {
				var buildingResourceCost = cityConfig.KeyBuildings[i].Cost;
				keyBuildings[i].SetResources(resources);
				if (!cityData.KeyBuildings[i].IsBuilt)
					resources.Substract(buildingResourceCost);
			}
		}

		public static int GetLevelForKB(City city, int index)
		{
			return CityTools.GetConfig(city).KeyBuildings[index].UnlockingLevel;
		}

		/// <summary>
		/// Matches either a building's widget or its button by reference; returns null when neither
		/// matches.
		/// </summary>
		public KeyBuilding FindKBByWidget(Node currentNodeUnderMouse)
		{
			return keyBuildings
				.FirstOrDefault(kb => ReferenceEquals(kb.Widget, currentNodeUnderMouse) || ReferenceEquals(kb.Button, currentNodeUnderMouse));
		}

		/// <summary>
		/// Waits two frames before binding the camera to the widget.
		/// </summary>
		IEnumerator<object> LateCameraFollow(Widget cameraWidget)
		{
			yield return null;
			yield return null;
			camera.SetCameraWidget(cameraWidget);
		}
	}
}
