namespace Match
{
	/// <summary>
	/// Draw order of screen layers, counting up from 1; Locking and ExitConfirmation are fixed at
	/// 97 and 98 to stay above all others.
	/// </summary>
	public enum Layer
	{
		First = 1,
		GoalCompletionAni,
		BoosterInfo,
		BoardPopupHack,
		FlyingKite,
		Scores,
		FlyingMarbleShadow,
		FlyingMarble,
		ChainBreakEffect,
		LevelComplete,
		PowerUpEffect,
		ScoresOverPowerUpEffect,
		MaxLocalDialogLayer,
		CityMapTouchArea,
		CityMapInner,
		CityMapKbBuildBtnAni,
		CityMapCharacterBubbles,
		CityTopMost,
		Screen,
		ScreenTutorial,
		ScreenTutorialPopup,
		ScreenTutorialHighlight,
		CityTransition,
		Dialog,
		JumpingWoody,
		LevelRecap,
		PauseScreen,
		IngameMenu,
		OverDialog,
		DialogResBar,
		DialogTutorial,
		DialogTutorialPopup,
		DialogTutorialHighlight,
		Options,
		Alert,
		OverInterface,
		Crossfade,
		LevelGoals,
		LevelGoalsFlyingItem,
		Cheat,
		Debug,
		Locking = 97,
		ExitConfirmation = 98,
	} 
}
