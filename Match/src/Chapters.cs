/*
 * Shows one chapter at a time from a fixed list, and lets the player page through it with the
 * previous and next buttons or open the chosen city. The constructor reads the widgets, keeps the
 * progress text's original text as a format string and opens the current city's chapter, falling
 * back to the first entry. ShowEpisode does all the display work: titles, pictures, background
 * order and the play panel state. The Play button leads to OpenCity, which loads the map and then
 * calls the handler passed in before closing the dialog.
 */
using Lime;
using System.Collections.Generic;

namespace Match
{
	public class Chapters : Dialog
	{
		class EpisodeData
		{
			public readonly City? City;
			public readonly string AnimationName;
			public readonly string BgGroup;

			public EpisodeData(City? city, string animationName, string bgGroup)
			{
				City = city;
				AnimationName = animationName;
				BgGroup = bgGroup;
			}
		}

		private readonly System.Action cityChangeHandler;
		/// <summary>
		/// The order here is the paging order. The last entry has no city, so it can never be
		/// played and shows the locked panel.
		/// </summary>
		private readonly List<EpisodeData> episodes = new List<EpisodeData> {
			new EpisodeData(City.AndysRoom, "AR", "BGAndysGroup"),
			new EpisodeData(City.PlanetPizza, "PP", "BGPlanetGroup"),
			new EpisodeData(City.GrandCanyon, "GC", "BGGrandCanyon"),
			new EpisodeData(null, "ComingSoon", null),
		};
		private readonly Widget titlesFrame;
		private readonly Widget picturesFrame;
		private readonly Widget backgroundsFrame;
		private readonly SimpleText progressText;
		private readonly string progressFormatString;
		/// <summary>
		/// Starts at -1 so that the first ShowEpisode call never matches it and always draws.
		/// </summary>
		private int currentIndex = -1;

		public Chapters(System.Action cityChangeHandler) : base("Shell/Chapters", "Show") {
			this.cityChangeHandler = cityChangeHandler;
			titlesFrame = Root["Title"];
			picturesFrame = Root["Pictures"];
			backgroundsFrame = Root["BG"];
			progressText = Root["PlayGroup"].Find<SimpleText>("ProgressText");
			// The text is read before ShowEpisode writes to it, so the format string is not lost
			// later.
			progressFormatString = progressText.Text;
			var currentCity = The.Progress.GetCurrentCity();
			var index = episodes.FindIndex(e => e.City == currentCity);
			ShowEpisode(index >= 0 ? index : 0);
			ScreensAndDialogs.Map.Map.Snapshot.ApplyOnImage(Root.Find<Image>("MapPieceRenderToTextureHere"));
			Root["BtnPrev"].Clicked += () => ShowEpisode(currentIndex - 1);
			Root["BtnNext"].Clicked += () => ShowEpisode(currentIndex + 1);
			Root["BtnBack"].Clicked += Close;
		}

		private void ShowEpisode(int index) {
			// Paging past either end clamps to the edge index, which then equals currentIndex and
			// returns early. For example, Prev on index 0 asks for -1, gets 0, and nothing is
			// replayed.
			index = Mathf.Clamp(index, 0, episodes.Count - 1);
			if (index == currentIndex) {
				return;
			}
			currentIndex = index;
			var episode = episodes[index];
			titlesFrame.TryRunAnimation(episode.AnimationName);
			titlesFrame.ApplyAnimationImmediately();
			picturesFrame.TryRunAnimation(episode.AnimationName);
			Widget bg;
			if (episode.BgGroup != null && backgroundsFrame.TryFind(episode.BgGroup, out bg)) {
				// move BG animation to front
				var parent = bg.Parent;
				bg.Unlink();
				parent.Nodes.Push(bg);
				bg.TryRunAnimation("Show");
			} else {
				// hide all shown BG groups
				var alreadyHidden = false;
				// Only the first shown group plays the animated Hide, and the rest jump straight
				// to Hidden.
				foreach (var node in backgroundsFrame.Nodes) {
					if (node.DefaultAnimation.RunningMarkerId == "Show") {
						if (!alreadyHidden) {
							alreadyHidden = true;
							node.TryRunAnimation("Hide");
						} else {
							node.TryRunAnimation("Hidden");
						}
					}
				}
			}
			// Assigning rather than adding replaces the previous chapter's handler, so one click
			// opens only the chapter now on screen.
			Root.Find<Button>("BtnPlay").Clicked = episode.City == null ? null : (System.Action)(() => OpenCity(episode.City.Value));
			if (episode.City == null || !episode.City.Value.IsUnlocked()) {
				Root["PlayGroup"].TryRunAnimation(episode.City == City.GrandCanyon ? "LockedBonusChapter" : "Locked");
				return;
			}
			if (episode.City.Value.IsCompleted()) {
				Root["PlayGroup"].TryRunAnimation("Done");
				return;
			}
			Root["PlayGroup"].TryRunAnimation("Play");
			// The progress percent is written only in the Play state. Locked and Done leave the
			// text as it was.
			progressText.Text = string.Format(progressFormatString, episode.City.Value.GetProgressPercent());
		}

		private void OpenCity(City city) {
			new MapLoader(new MapLoaderOptions {
				City = city,
				DeltaThreshold = 200f,
				AfterFadeIn = () => {
					// Runs after the fade-in, before the dialog closes itself.
					cityChangeHandler.SafeInvoke();
					Close();
				},
			});
		}

	}
}
