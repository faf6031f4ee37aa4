/*
 * Static access point that gathers the application's shared singletons and services under short
 * names. Most properties forward to a type's Instance on every read. LevelCompleteSummaryDirector,
 * State and PlayerProfile are created once when the class initializes. Config is a plain field
 * that stays null until it is assigned.
 */
using Lime;

namespace Match
{
	static class The
	{
		public static Match.Config Config;
		public static LetterboxingWindowWidget World => Application.World;
		public static IWindow Window => Match.Application.Instance.Window;
		public static Match.Application Application => Match.Application.Instance;
		public static Match.ApplicationData ApplicationData => Match.ApplicationData.Instance;
		public static GameProgress Progress => Match.ApplicationData.Instance.Progress;
		public static SoundManager SoundManager => Match.SoundManager.Instance;
		public static Match.Social.SocialActionsManager SocialActionsManager => Social.SocialActionsManager.Instance;
		public static Social.SocialDatabase SocialDatabase => Social.SocialDatabase.Instance;
		public static SocialManager.ISocialManager SocialManager => Match.SocialManager.CommonSocialManager.Instance;
		public static GameHttpClient HttpClient => GameHttpClient.Instance;
		public static LevelCompleteSummaryDirector LevelCompleteSummaryDirector { get; } = new LevelCompleteSummaryDirector();
		public static GameState State { get; } = new GameState();
		public static PlayerProfile PlayerProfile { get; } = new PlayerProfile();
	}
}
