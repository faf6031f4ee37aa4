/*
 * Links the map's two travel portal widgets to the neighbouring cities. Once a portal can open, a
 * per-frame task watches the camera overdrag and fills the portal's progress bar; reaching the
 * "Go" marker or clicking the button starts loading the target city. The next-city portal opens
 * only after the current city is completed, and with no defined next city it shows a coming-soon
 * state that can lead to an end-of-content dialog. A shared isWaitingForDownload flag blocks a
 * second load and pauses progress until the load fades in or fails.
 */
#pragma warning disable CS0649
using Lime;
using System.Collections.Generic;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.Map;

namespace Match
{
	public class TravelPortals
	{
		readonly Widget map;
		readonly City city;
		readonly Camera camera;
		readonly TaskList cityTasks;
		readonly System.Action onTravel;

		/// <summary>
		/// Set by OpenCity and cleared by the loader's fade-in or error callback; both portal tasks
		/// read it.
		/// </summary>
		bool isWaitingForDownload;
		/// <summary>
		/// Stays false while the city is incomplete, so a later call can still open the portal;
		/// once true, further calls add no second task.
		/// </summary>
		bool wasNextCityPortalOpened;
		bool wasPrevCityPortalOpened;

		public Lime.Widget TravelToNextWidget { get; private set; }
		public Lime.Widget TravelToPrevWidget { get; private set; }

		public TravelPortals(Widget map, City city, Camera camera, TaskList cityTasks, System.Action onTravel)
		{
			this.map = map;
			this.city = city;
			this.camera = camera;
			this.cityTasks = cityTasks;
			this.onTravel = onTravel;

			OpenNextCityPortal();
			OpenPrevCityPortal();
		}

		public void OpenNextCityPortal()
		{
			if (wasNextCityPortalOpened) {
				return;
			}
			
			TravelToNextWidget = map.TryFind<Lime.Widget>("TravelToNext");
			if (TravelToNextWidget != null && city.IsCompleted()) {
				wasNextCityPortalOpened = true;

				if (city.TryGetNext(out City nextCity) && nextCity.IsDefined()) {
					map.Tasks.Add(PortalMonitoringTask(TravelToNextWidget, nextCity, 
						() => camera.IsOverdraggedToTop));
				} else {
					TravelToNextWidget["Arrow"].Visible = false;
					TravelToNextWidget["ChapterName"].Visible = false;
					TravelToNextWidget["ComingSoon"].Visible = true;
					TravelToNextWidget.RunAnimation("Show");

					// Any nonzero value enables the end-of-content button and its one-time
					// automatic display.
					if (The.Config.AllowEndOfContentMessage != 0) {

						CityData cityData = The.Progress.GetCityData(city);
						TravelToNextWidget["Button"].Clicked = () => cityTasks.Add(EndOfContentTask(cityData));
						
						// The automatic display waits until the top dialog is a Map with no
						// significant activity; while the top is not a Map, the null falls back to
						// true and it keeps waiting.
						if (!cityData.EndOfContentShown) {
							IEnumerator<object> WaitAndShowEndOfContent()
							{
								yield return Task.WaitWhile(() => ((Dialog.Top as Match.ScreensAndDialogs.Map.Map)?.ExistAnySignificantActivity() ?? true));
								cityTasks.Add(EndOfContentTask(cityData));
							}
							map.Tasks.Add(WaitAndShowEndOfContent);
						}
					}
				}
			}
		}

		void OpenPrevCityPortal()
		{
			if (wasPrevCityPortalOpened) {
				return;
			}

			TravelToPrevWidget = map.TryFind<Lime.Widget>("TravelToPrev");
			if (TravelToPrevWidget != null && city.TryGetPrev(out City prevCity) && prevCity.IsDefined()) {
				wasPrevCityPortalOpened = true;
				map.Tasks.Add(PortalMonitoringTask(TravelToPrevWidget, prevCity,
					() => camera.IsOverdraggedToBottom));
			}
		}
		
		IEnumerator<object> PortalMonitoringTask(Widget root, City portalTo, System.Func<bool> overdraggedHandler)
		{
			root.RunAnimation("Show");
			root["Button"].Clicked = () => OpenCity(portalTo);
			root["ChapterName"].TryRunAnimation(portalTo.ToString());
			Widget group = root["TravelProgressGroup"];
			group.Visible = true;
			Widget progressBar = root["TravelProgress"];
			double targetTime = progressBar.Markers["Go"].Time;
			
			bool isInOverdrag = false;
			float progressTime = 0;
			while (true) {
				if (overdraggedHandler()) {
					// The first overdragged frame only resets progress and shows the group, and
					// later frames add Delta; with a "Go" marker at 1.0 and 60 fps, the load
					// starts after about 60 frames.
					if (isInOverdrag && !isWaitingForDownload) {
						progressTime += Task.Current.Delta;
						progressBar.AnimationTime = progressTime;
						// This fires on every frame past the target, but OpenCity returns early
						// while a load is pending.
						if (progressTime > targetTime) {
							OpenCity(portalTo);
						}
					} else {
						progressTime = 0;
						isInOverdrag = true;
						group.RunAnimation("Show");
					}
				} else if (isInOverdrag) {
					group.RunAnimation("Hide");
					isInOverdrag = false;
				}
				yield return null;
			}
		}

		void OpenCity(City portalToCity)
		{
			if (isWaitingForDownload) {
				return;
			}

			isWaitingForDownload = true;

			new MapLoader(new MapLoaderOptions {
				City = portalToCity,
				DeltaThreshold = 200,
				AfterFadeIn = () => {
					isWaitingForDownload = false;
					onTravel.SafeInvoke();
				},
				OnError = () => {
					isWaitingForDownload = false;
				},
			});
		}

		IEnumerator<object> EndOfContentTask(CityData cityData)
		{
			var mapScreen = (Match.ScreensAndDialogs.Map.Map) Dialog.Top;

			var endOfContentDialog = new Match.ScreensAndDialogs.EndOfContent {
				Root = { IsSkipUpdate = true, Hidden = true }
			};

			var teaserCenter = endOfContentDialog.Root["ComingSoon/Teaser"].CalcPositionInSpaceOf(The.World);
			
			// The camera target places the portal's teaser at the vertical centre of the world;
			// for example, a world height of 1000 and a dialog teaser at 400 give an offset of
			// 100, so a portal teaser at 3000 targets 3100.
			float worldCenter = The.World.Height * 0.5f;
			float yOffset = worldCenter - teaserCenter.Y;
			
			var teaserPos = TravelToNextWidget["ComingSoon/Teaser"].CalcPositionInSpaceOf(map).Y;
			float targetPos = teaserPos + yOffset;
			
			using (new LockingFrame(The.World)) {
				camera.ZoomAndFlyTo(new Lime.Vector2(map.Width * .5f, targetPos), -1);
				yield return Task.WaitWhile(() => camera.IsInFlight);
			}

			// The flag is saved only the first time, so the automatic display does not repeat.
			if (!cityData.EndOfContentShown) {
				cityData.EndOfContentShown = true;
				The.ApplicationData.Save();
			}

			// The dialog stays hidden and skips updates until the snapshot is applied, and the
			// task ends when the dialog closes.
			mapScreen.TakeMapSnapshot();
			endOfContentDialog.ApplyMapSnapshot();
			endOfContentDialog.Root.IsSkipUpdate = false;
			endOfContentDialog.Root.Hidden = false;
			yield return Task.WaitWhile(() => !endOfContentDialog.IsClosed);
		}
	}
}
