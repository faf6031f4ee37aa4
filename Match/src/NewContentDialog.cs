/*
 * Offers a newly added city, with background and picture loaded from that city's transitions
 * folder. Both buttons record every configured city as known. OK loads the city if its bundle is
 * present and otherwise registers a download callback; Cancel reports false through ClosedEvent. A
 * static task waits until a given dialog is on top. It then opens an offer for each unknown city,
 * in configured order, before the first known city that is not completed, but only while the
 * transitions bundle is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lime;
using Exception = System.Exception;
using Match.Debug;
using Match.ScreensAndDialogs.SceneElements;
using Match.Statistics;
using RainbowDash;

namespace Match
{
	public class NewContentDialog : Dialog
	{
		public delegate void ClosedHandler(bool loaded);
		public event ClosedHandler ClosedEvent;

		public NewContentDialog(City city) : base("Shell/PromoNewScene", "Show")
		{
			Root["ChapterNames"].TryRunAnimation(city.ToString());
			Root["PicGroup"].RunAnimation("Def");
			Root["PicGroup"].RunAnimation("Specific");
			Root["BG (PutSpecificBGHere)"].Texture = new SerializableTexture($"Shell/Transitions/{city.FolderName()}/BG");
			Root["PicGroup"]["PicContainerGroup"]["PicContainer"]["Pic"].Texture = new SerializableTexture($"Shell/Transitions/{city.FolderName()}/Pic");
			Root["Win/BtnOk"].Clicked = () =>
			{
				The.Progress.KnownCommonCities = The.Config.CityOrder.ToList();
				TryLoadCity(city);
			};
			Root["Win/BtnCancel"].Clicked = () =>
			{
				The.Progress.KnownCommonCities = The.Config.CityOrder.ToList();
				ClosedEvent?.Invoke(false);
				Close();
			};
		}

		void TryLoadCity(City city)
		{
			if (MainMenu.CheckBundle(city))
			{
				// Listeners hear true before the map starts loading. The dialog itself closes only
				// just before the map loader fades out.
				ClosedEvent?.Invoke(true);
				new MapLoader(new MapLoaderOptions
				{
					City = city,
					BeforeFadeOut = map => { Close(); },
					DeltaThreshold = 200f
				});
			}
			else
			{
				// The dialog stays open while the bundle downloads. The callback only reports
				// errors.
				MainMenu.SetCitiesDownloadCallback(BundleDownloadFinished);
			}
		}

		void BundleDownloadFinished(bool cancelled, Exception error)
		{
			if (error != null)
			{
				new AlertDialog($"Error downloading city: {error.Message}");
			}
		}

		public static IEnumerator<object> CreateContentDialogIfNecessaryTask(Dialog dialog, ClosedHandler handler)
		{
			// An empty known list means no cities have been recorded yet: all are marked known and
			// no offer is made.
			if (The.Progress.KnownCommonCities.Count == 0)
			{
				The.Progress.KnownCommonCities = The.Config.CityOrder.ToList();
				yield break;
			}
			// Waits two frames, then until the given dialog is on top, before any offer opens.
			yield return null;
			yield return null;
			while (Dialog.Top != dialog)
			{
				yield return null;
			}
			foreach (var city in The.Config.CityOrder)
			{
				var cityIsConsideredKnown = The.Progress.KnownCommonCities.Contains(city);
				// The first known city that is not completed stops the scan, so later cities wait
				// for a future run.
				if (cityIsConsideredKnown && !city.IsCompleted())
				{
					break;
				}
				else if (!cityIsConsideredKnown && DLCBundles.Transitions.IsAttached)
				{
					var newContentDialog = new NewContentDialog(city);
					newContentDialog.ClosedEvent += handler;
				}
			}
		}
	}
}
