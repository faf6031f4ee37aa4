/*
 * Lists named flags that touch tutorials, testing, stats logging, progress reset and editor
 * settings.
 */
namespace Match
{
	public enum CommandLineFlag
	{
		ShowAllFriendsAsStuck,
		AllowToAskForResourcesAnyTime,
		ShowTutorialsEveryTime,
		AlwaysBeginWithTutorialCity,
		InitializeTesting,
		EnableStatsLogging,
		ResetGameProgress,
		TestFast,
		TestLocal,
		EnableDictionaryEditor,
		ResetMatch3EditorSettings,
	}
}
