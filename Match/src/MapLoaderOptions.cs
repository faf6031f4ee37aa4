/*
 * Settings handed to MapLoader; MainMenu sets City, DeltaThreshold, AfterFadeIn as its Close, and
 * OnError for Play.
 */
using System;
using Match.ScreensAndDialogs.Map;

namespace Match
{
	public class MapLoaderOptions
	{
		public Action AfterFadeIn;
		public Action<Map> AfterFadeOut;
		public Action<Map> BeforeFadeOut;
		public City City;
		public int UnlockedNewCard = -1;
		public bool IsAdvanced = false;
		public int CheatShowCutscene = -1;
		public bool IgnoreChecksAndLoadFast = false;
		public Action OnError;
		public float DeltaThreshold;
	}
}
