/*
 * Builds the game screen over several frames and then keeps per-level play statistics and handles
 * reshuffles when no moves remain. LoadDialog is a coroutine whose yields split the work across
 * frames. It sets up the pause menu and its hooks, backgrounds and panels, then the board and
 * controls, then subscriptions and background tasks, and sets IsInitialized last. The Register
 * methods raise counters in LevelPlaySummary; three of them do nothing once the summary has been
 * collected or during a bot test turn. HandleReshuffle checks that the board is static and has no
 * moves, sets state to Reshuffling, locks the board and plays the no-moves animation. When that
 * animation stops, Reshuffle shuffles the board, unlocks it and returns state to Idle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lime;
using Match.Analytics.Types;
using Match.Debug;
using Match.ScreensAndDialogs.OptionsDialog;
using Match.ScreensAndDialogs.SceneElements;
using Match.Testing;

namespace Match.ScreensAndDialogs.GameScreen
{
	public partial class GameScreen : Dialog
	{
		/// <summary>
		/// Cached once, so the same delegate instance is added to and removed from AnimationStopped
		/// and the removal can match an earlier subscription.
		/// </summary>
		private System.Action reshuffleHandler;

		/// <summary>
		/// Coroutine driven by the caller. Each yield return null lets a frame pass before the next
		/// stage. noCoinsReward switches the coin-tier animations to "No_Coins", and kbCharsConfig
		/// is used only on KB levels.
		/// </summary>
		public IEnumerator<object> LoadDialog(bool noCoinsReward, KBCharsConfig kbCharsConfig)
		{
			GameScreen gameScreen = this;
			yield return null;
			GameScreen.Instance = gameScreen;
			// One random draw per load, so with a configured probability of 0.3 about three loads
			// in ten enable final-bonus spawning.
			gameScreen.isFinalBonusSpawningEnabled = Mathf.RandomFloat() < The.Config.DirectorFinalBonusSpawningProbability;
			if (gameScreen.levelIdentity != null)
			{
				string str;
				// Tier is zero-based and shown one-based, so Tier 1 produces a label ending in
				// "(Tier 2)".
				str = string.Concat(new object[]
				{
					gameScreen.levelIdentity.ToString(),
					" (Tier ",
					gameScreen.Tier + 1,
					")"
				});
				Crashlytics.LastLevelPlayed = str;
			}
			else
			{
				Crashlytics.LastLevelPlayed = "undefined (Tier " + (gameScreen.Tier + 1).ToString() + ")";
			}
			// Tasks on this child are stopped and resumed with the in-game menu separately from
			// Root's own tasks.
			gameScreen.pausable = new Widget();
			gameScreen.pausable.Id = "PausableTasks";
			gameScreen.Root.AddNode(gameScreen.pausable);
			gameScreen.boardPlaceholder = gameScreen.Root["BoardPlaceholder"];
			gameScreen.boosterSelectInfo = gameScreen.Root["BoosterSelectInfo"];
			gameScreen.boosterSelectInfo.Layer = 3;
			Bot.UpdateGameScreenInstance(gameScreen);
			LevelPlaySummary.LoadSettings();
			gameScreen.UpdateLevelPlaySummaryIcon();
			gameScreen.lifeLoosingLockedByProgress = gameScreen.IsProgressAtFirstLevelsOfAndysRoom;
			// In frame-skip mode the UI groups are hidden and gears, particles and audio are
			// removed. ToList takes a snapshot first, because UnlinkAndDispose changes the tree
			// being enumerated.
			if (Bot.FrameSkipMode)
			{
				gameScreen.Root["UIBottomGroup"].Animators.Clear();
				gameScreen.Root["UIBottomGroup"].Visible = false;
				gameScreen.Root["UITopGroup"].Animators.Clear();
				gameScreen.Root["UITopGroup"].Visible = false;
				Enumerable.ToList<SplineGear>(Enumerable.OfType<SplineGear>(gameScreen.Root.Descendants)).ForEach(delegate(SplineGear w)
				{
					w.UnlinkAndDispose();
				});
				Enumerable.ToList<ParticleEmitter>(Enumerable.OfType<ParticleEmitter>(gameScreen.Root.Descendants)).ForEach(delegate(ParticleEmitter w)
				{
					w.UnlinkAndDispose();
				});
				Enumerable.ToList<Audio>(Enumerable.OfType<Audio>(gameScreen.Root.Descendants)).ForEach(delegate(Audio w)
				{
					w.UnlinkAndDispose();
				});
			}
			foreach (Widget current2 in gameScreen.Root.DescendantsOf<Widget>(null).Where((Widget w) => w.Id == "Char_Etch"))
			{
				Toolbox.SetEtchTexture(current2, Toolbox.EtchTexture.Shuffle, false);
			}
			if (gameScreen.levelInfos[gameScreen.currentLevelInfoIndex].IsHard)
			{
				gameScreen.Root.RunAnimation("HardLevel", "Difficulty");
				gameScreen.Root["GoalsAndLimits/Group"].RunAnimation("HardLevel", "Difficulty");
			}
			gameScreen.directorChartImage = new DirectorChartImage(gameScreen.Root);
			if (gameScreen.levelIdentity != null)
			{
				// The first power-up in UnlockLevels order that is free on this level becomes
				// FreePowerUp, and break stops the search there. If none is free, FreePowerUp is
				// left unchanged.
				using (IEnumerator<KeyValuePair<PowerUpType, int>> enumerator2 = PowerUps.UnlockLevels.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						KeyValuePair<PowerUpType, int> current4 = enumerator2.Current;
						if (PowerUps.IsFree(current4.Key, gameScreen.levelIdentity, null, false))
						{
							gameScreen.FreePowerUp = new PowerUpType?(current4.Key);
							break;
						}
					}
				}
			}
			Button inGameMenuButton;
			InGameMenuControl.ExitButtonType exitButtonType;
			VersionDisplay versionDisplay;
			Widget bg_Normal;
			Widget bg_KB;
			Widget bg_Event;
			yield return null;
			inGameMenuButton = gameScreen.Root.Find<Button>("BtnOptions");
			inGameMenuButton["CaptionGroup"].RunAnimation("GameS");
			// Quit is offered only on a first, unbeaten play of AndysRoom levels with Index 0 or 1
			// at tier 0 outside KB. Every other case gets Back.
			exitButtonType = ((gameScreen.city == City.AndysRoom && gameScreen.levelIdentity.Index <= 1 && gameScreen.Tier == 0 && gameScreen.hasntBeatenYet && !gameScreen.levelIdentity.IsKbLevel) ? InGameMenuControl.ExitButtonType.Quit : InGameMenuControl.ExitButtonType.Back);
			versionDisplay = new VersionDisplay(gameScreen.Root["Version"]);
			gameScreen.inGameMenuControl = new InGameMenuControl(gameScreen.Root["IngameMenu"], inGameMenuButton, new System.Action(gameScreen.BtnExitClick), false, exitButtonType, false, versionDisplay);
			inGameMenuButton.Layer = 28;
			gameScreen.inGameMenuControl.Scene.Root.Layer = 28;
			// The Root.Parent check skips the pause when the screen is no longer attached.
			// gameWasLastPlayed is stamped only if it is still null, so the first pause time is
			// kept.
			gameScreen.inGameMenuControl.WillShow += new System.Action(delegate()
			{
				if (gameScreen.Root.Parent != null)
				{
					gameScreen.gameWasLastPlayed = (gameScreen.gameWasLastPlayed ?? System.DateTime.UtcNow.ToJsonTimestampString());
					gameScreen.isInGameMenuVisible = true;
					gameScreen.board.Pause();
					gameScreen.Root.Tasks.Stop();
					gameScreen.pausable.Tasks.Stop();
					gameScreen.ControlElements.ForEach(delegate(SceneElement me)
					{
						me.OnPause(true);
					});
				}
			});
			// Resuming requires isInGameMenuVisible, so a hide without a matching show does not
			// resume the board. Root tasks stay stopped while BonusModel.IsUsing.
			gameScreen.inGameMenuControl.WillHide += new System.Action(delegate()
			{
				if (gameScreen.Root.Parent != null && gameScreen.isInGameMenuVisible)
				{
					gameScreen.gameWasLastPlayed = (gameScreen.gameWasLastPlayed ?? System.DateTime.UtcNow.ToJsonTimestampString());
					gameScreen.isInGameMenuVisible = false;
					gameScreen.board.Resume();
					if (!gameScreen.BonusModel.IsUsing)
					{
						gameScreen.Root.Tasks.Resume();
					}
					gameScreen.pausable.Tasks.Resume();
					gameScreen.ControlElements.ForEach(delegate(SceneElement me)
					{
						me.OnPause(false);
					});
				}
			});
			gameScreen.inGameMenuControl.OptionsShowing += new System.Action(delegate()
			{
				if (gameScreen.Root.Parent != null)
				{
					gameScreen.inGameMenuControl.Icon = IconType.InGameOptions;
				}
			});
			// These handlers are added after the ones above, so the pause-screen animations run
			// after the pause and resume logic.
			gameScreen.inGameMenuControl.WillShow += () => gameScreen.Root["PauseScreen"].RunAnimation("Show");
			gameScreen.inGameMenuControl.WillHide += () => gameScreen.Root["PauseScreen"].RunAnimation("Hide");
			gameScreen.inGameMenuControl.OptionsShowing += () => gameScreen.Root["IngameMenu"].Tasks.Add(HideInGameMenuButtonTask());
			// Hides the menu button while options are open and shows it again once a GameScreen is
			// the top dialog.
			IEnumerator<object> HideInGameMenuButtonTask()
			{
				inGameMenuButton.Visible = false;
				yield return Lime.Task.WaitWhile(() => !(Dialog.Top is GameScreen));
				inGameMenuButton.Visible = true;
			}
			gameScreen.Root["PauseScreen"].Layer = 27;
			// Tiers 0 to 2 with coins select "Coin_Tier_1" to "Coin_Tier_3". Higher tiers, KB
			// levels and no-coin loads fall to the else branch.
			if (gameScreen.Tier < 3 && !gameScreen.levelIdentity.IsKbLevel && !noCoinsReward)
			{
				gameScreen.Root["PauseScreen"]["BulletGroup"].RunAnimation("Coin_Tier_" + (gameScreen.Tier + 1).ToString());
				gameScreen.Root["LevelGroupOnScreen"].RunAnimation("Coin_Tier_" + (gameScreen.Tier + 1).ToString());
			}
			else
			{
				gameScreen.Root["PauseScreen"]["BulletGroup"].RunAnimation(gameScreen.levelIdentity.IsKbLevel ? "KB" : "No_Coins");
				gameScreen.Root["LevelGroupOnScreen"].RunAnimation("No_Coins");
			}
			if (!gameScreen.Info.noMusic)
			{
				gameScreen.StartMusic();
			}
			else
			{
				The.SoundManager.StopMusic(1f);
			}
			gameScreen.Root.RunAnimation("Def");
			bg_Normal = gameScreen.Root["BG_Normal"];
			bg_KB = gameScreen.Root["BG_KB"];
			bg_Event = gameScreen.Root["BG_Event"];
			Widget match3Front = bg_Normal["Match3Front"];
			Widget match3Back = bg_Normal["Match3Back"];
			Widget match3Back2 = bg_KB["Match3Back"];
			match3Front.ContentsPath = gameScreen.city.GetMatch3FrontScenePath();
			match3Back.ContentsPath = gameScreen.city.GetMatch3BackScenePath();
			match3Back2.ContentsPath = gameScreen.city.GetMatch3BackScenePath();
			match3Front.LoadExternalScenes(null);
			match3Back.LoadExternalScenes(null);
			match3Back2.LoadExternalScenes(null);
			gameScreen.topPanelNormal = gameScreen.Root["UITopGroup"];
			gameScreen.topPanelKB = gameScreen.Root["UITopGroupKB"];
			yield return null;
			if (gameScreen.Info.IsKbLevel && kbCharsConfig != null)
			{
				gameScreen.kbChars = new KBChars(gameScreen.topPanelKB["Characters"], kbCharsConfig);
			}
			gameScreen.topPanelNormal.Visible = !gameScreen.Info.IsKbLevel;
			gameScreen.topPanelKB.Visible = gameScreen.Info.IsKbLevel;
			gameScreen.topPanel = (gameScreen.Info.IsKbLevel ? gameScreen.topPanelKB : gameScreen.topPanelNormal);
			// Event cities always show the event background, whatever the KB flag.
			if (gameScreen.city.Meta().IsEvent)
			{
				bg_Normal.Visible = false;
				bg_KB.Visible = false;
				bg_Event.Visible = true;
			}
			else
			{
				bg_Normal.Visible = !gameScreen.Info.IsKbLevel;
				bg_KB.Visible = gameScreen.Info.IsKbLevel;
				bg_Event.Visible = false;
			}
			gameScreen.Root["TxtLevel"].Text = string.Format("{0}", gameScreen.levelTitle);
			gameScreen.Root["Number"].Text = gameScreen.levelTitle;
			gameScreen.turnToBonusFx = gameScreen.Root["TurnCountArrow"];
			// The arrow is detached from the scene but kept in its field.
			gameScreen.turnToBonusFx.Unlink();
			gameScreen.WoodyRoot.Visible = false;
			gameScreen.resourceRoot = gameScreen.Root["Resources"];
			gameScreen.resourceIcon = gameScreen.resourceRoot["ResIcon"];
			gameScreen.resourceAmountAni = gameScreen.resourceRoot["ResAmountAni"];
			gameScreen.resourceAmountText = gameScreen.resourceAmountAni["ResAmount"];
			// The board must be set up before it is attached, and the container is emptied first
			// so only the board view remains in it.
			yield return gameScreen.SetupBoard();
			gameScreen.boardContainer = (gameScreen.Root["BoardContainer"] as Frame);
			gameScreen.boardContainer.Nodes.Clear();
			gameScreen.board.Attach(gameScreen.boardContainer);
			yield return gameScreen.SetupControls();
			gameScreen.InitStoryStuff();
			// Woody and the resource icon are looked up earlier and during InitStoryStuff, so they
			// are disposed only after those steps in frame-skip mode.
			if (Bot.FrameSkipMode)
			{
				gameScreen.WoodyModel.UnlinkAndDispose();
				gameScreen.WoodyRoot.UnlinkAndDispose();
				gameScreen.WoodyViewport.UnlinkAndDispose();
				gameScreen.resourceIcon.UnlinkAndDispose();
			}
			RemoteStorage.CanShowPopups = false;
			The.Application.ShouldDisplayAdsHandler = new System.Func<bool>(gameScreen.ShouldDisplayAds);
			The.SocialManager.ProgressLoaded += new System.Action<bool, bool>(gameScreen.ProgressUpdated);
			Purchases.OnBonusAdded += new System.Action<ChestBonus>(gameScreen.BonusPurchasedHandler);
			Toolbox.LogCustomPlacement("level_started", Toolbox.CustomPlacementType.Default);
			gameScreen.UpdateLevelInfoIcon();
			gameScreen.OrientationChanged(true);
			int? kbIndex = gameScreen.levelIdentity.KbIndex;
			// True only when KbIndex has a value below zero and LockedKB reports an unlock in
			// progress. A null KbIndex compares as null, which is not true, so it gives false.
			gameScreen.HasSaltOnStart = ((kbIndex != null) ? new bool?(kbIndex.GetValueOrDefault() < 0) : null) == true && LockedKB.IsUnlocksKbInProgress(gameScreen.city, gameScreen.levelIdentity.Index);
			// Starting values come from the initial board. TotalBoardSpaces counts occupied cells
			// and is later only raised by UpdateTotalBoardSpaces.
			gameScreen.LevelPlaySummary.TotalSeenBonuses = gameScreen.board.EnumerateCells().Count((Cell c) => c.Item != null && c.Item.IsBonusOrFlash);
			gameScreen.LevelPlaySummary.TotalSeenMarbles = gameScreen.board.EnumerateCells().Count((Cell c) => c.Item != null && c.Item.IsMarble);
			gameScreen.LevelPlaySummary.TotalBoardSpaces = gameScreen.board.EnumerateCells().Count((Cell c) => c.Item != null);
			if (Cheats.Enabled)
			{
				// In cheat mode, a cell selection triggers the bonus button once, unless spawn
				// mode keeps the hook in place. The later handlers clear the saved checkpoint on
				// completion and save a new one after each turn when the bot is not running.
				gameScreen.board.OnCellSelected = new System.Action(delegate()
				{
					gameScreen.board.OnCellSelected = (Bot.SpawnModeOn ? gameScreen.board.OnCellSelected : null);
					gameScreen.BtnBonusClick();
				});
				gameScreen.LevelCompleted += delegate(object s, LevelCompleteArgs e)
				{
					Bot.SavedCheckpoint = null;
				};
				gameScreen.OnTurnEnded += delegate()
				{
					if (!Bot.Running)
					{
						Bot.SavedCheckpoint = new Bot.TurnCheckpoint(gameScreen.board);
						Bot.SaveCheckpoint(Bot.SavedCheckpoint, gameScreen.board, gameScreen);
					}
				};
			}
			// HandleLevelComplete is added first, so it runs before the summary is updated and
			// passed to achievements.
			gameScreen.LevelCompleted += new System.EventHandler<LevelCompleteArgs>(gameScreen.HandleLevelComplete);
			gameScreen.LevelCompleted += delegate(object s, LevelCompleteArgs e)
			{
				gameScreen.UpdateLevelPlaySummary();
				The.Progress.Achievements.OnLevelCompleted(e, gameScreen.LevelPlaySummary);
			};
			gameScreen.endOfLimitsState = new EndOfLimits.State();
			// The visual tasks are skipped in frame-skip mode. IsInitialized is set only after
			// every stage above has run.
			if (!Bot.FrameSkipMode)
			{
				gameScreen.Root.Tasks.Add(gameScreen.ClawVisualUpdateTask(), null);
				gameScreen.Root.Tasks.Add(gameScreen.WoodyAnimationsTask(), gameScreen.woodyAnimationsTaskTag);
				gameScreen.Root.Tasks.Add(gameScreen.LowMovesHighlightTask(), null);
			}
			gameScreen.IsInitialized = true;
			yield break;
		}

		/// <summary>
		/// Returns false when there is no soup.
		/// </summary>
		private bool IsSoupAcceptingDrops()
		{
			return this.soup != null ? this.soup.IsAcceptingDrops() : false;
		}

		private void DropIntoSoup(Vector2 pos, Widget itemWidget)
		{
			this.soup?.Drop(this.boardContainer, pos, itemWidget);
		}

		/// <summary>
		/// Uses the Drop goal whose GoalId matches the item and falls back to the first Drop goal.
		/// A drop capsule replaces the marble inside the flying animation and is detached from the
		/// item. Otherwise the marble gets the item's texture, scaled by the spline scale.
		/// </summary>
		private void FlyCornerstoneToGoal(Item item)
		{
			if (Bot.FrameSkipMode)
			{
				return;
			}
			BoardGoal goal = this.Goals.FirstOrDefault((BoardGoal g) => g.Type == GoalType.Drop && g.GoalId == item.GoalId);
			if (goal == null)
			{
				goal = this.Goals.First((BoardGoal g) => g.Type == GoalType.Drop);
			}
			ITexture texture;
			Vector2 size;
			this.board.GetItemTextureAndSize(item, out texture, out size, Board.MarbleTextureType.OnlyItem);
			Widget anim = this.flyingCornerstoneProto.Clone<Widget>();
			anim.Id = goal.SuspendedAnimationId;
			this.flyingAnimsContainer.AddNode(anim);
			Vector2 scale = this.PrepareFlyingSpline(anim, item.position, goal.View, null);
			Widget marble = anim["Marble"];
			Widget dropCapsule = item.DropCapsule;
			if (item.DropCapsule != null)
			{
				// While the bot runs, the capsule is unlinked from its current parent before being
				// added under the animation.
				if (Bot.Running && item.DropCapsule.Parent != null)
				{
					item.DropCapsule.Unlink();
				}
				marble.ParentWidget.AddNode(item.DropCapsule);
				item.DropCapsule.CenterOnParent();
				item.DropCapsule.Scale *= scale;
				if (item.DropCapsule.IsStopped && !Bot.FrameSkipMode)
				{
					item.DropCapsule.RunAnimation("Spin");
				}
				item.DropCapsule = null;
				marble.Unlink();
			}
			else
			{
				marble.Texture = texture;
				marble.Size = size * scale;
			}
			// Speed is a random 0.8 to 1.2 multiplied by the speed factor. With a factor of 1 and
			// a draw of 1.1, the longboard area stays fixed for 2.2.
			anim.AnimationSpeed = Mathf.RandomFloat(0.8f, 1.2f) * this.FlyingAnimationSpeedFactor;
			this.dontChangeLongboardAreaTimer = 2f * anim.AnimationSpeed;
			anim.Visible = true;
			anim.RunAnimation("Start");
			// The clone disposes itself when its animation stops.
			anim.AnimationStopped += new System.Action(anim.UnlinkAndDispose);
			if (dropCapsule != null)
			{
				this.OnCornerstoneDropped.SafeInvoke(dropCapsule, anim);
			}
		}

		/// <summary>
		/// Returns null in frame-skip mode, so callers must accept a null widget. The target is the
		/// first Eggs goal.
		/// </summary>
		private Widget FlyEggToGoal(Vector2 pos)
		{
			if (Bot.FrameSkipMode)
			{
				return null;
			}
			Widget anim = this.flyingEggProto.Clone<Widget>();
			anim.Id = GoalType.Eggs.ToString();
			Widget target = this.Goals.First((BoardGoal g) => g.Type == GoalType.Eggs).View;
			this.flyingAnimsContainer.AddNode(anim);
			anim.RunAnimation("Start");
			this.PrepareFlyingSpline(anim, pos, target, null);
			anim.AnimationStopped += new System.Action(anim.UnlinkAndDispose);
			anim.AnimationSpeed = Mathf.RandomFloat(0.8f, 1.2f) * this.FlyingAnimationSpeedFactor;
			this.dontChangeLongboardAreaTimer = 2f * anim.AnimationSpeed;
			return anim;
		}

		/// <summary>
		/// Every counted bonus raises its Earned counter; a horizontal bomb, for example, raises
		/// both the linear and horizontal counts. Bonuses from a match also raise the matching
		/// Created counter.
		/// </summary>
		private void RegisterBonusCreated(Item item, bool fromMatch)
		{
			if (this.levelPlaySummaryCollected)
			{
				return;
			}
			if (Bot.MadeTestTurn)
			{
				return;
			}
			this.LevelPlaySummary.TotalSeenBonuses++;
			switch (item.kind)
			{
				case ItemKind.ItemFlashBombKind:
					this.LevelPlaySummary.EarnedLightningBonuses++;
					break;
				case ItemKind.HorizontalBomb:
					this.LevelPlaySummary.EarnedLinearBonuses++;
					this.LevelPlaySummary.EarnedHorizontalLines++;
					break;
				case ItemKind.VerticalBomb:
					this.LevelPlaySummary.EarnedLinearBonuses++;
					this.LevelPlaySummary.EarnedVerticalLines++;
					break;
				case ItemKind.AreaBomb:
					this.LevelPlaySummary.EarnedBomb3x3Bonuses++;
					break;
				case ItemKind.Kite:
					this.LevelPlaySummary.EarnedKites++;
					break;
			}
			if (fromMatch)
			{
				switch (item.kind)
				{
					case ItemKind.AreaBomb:
						this.LevelPlaySummary.CreatedBombBonuses++;
						break;
					case ItemKind.HorizontalBomb:
					case ItemKind.VerticalBomb:
						this.LevelPlaySummary.CreatedLineBonuses++;
						break;
					case ItemKind.Kite:
						this.LevelPlaySummary.CreatedKiteBonuses++;
						break;
					case ItemKind.ItemFlashBombKind:
						this.LevelPlaySummary.CreatedLightningBonuses++;
						break;
				}
			}
		}

		/// <summary>
		/// Unlike RegisterTurn, this method and the two below apply no collected or test-turn
		/// guard.
		/// </summary>
		private void RegisterMarbleDropped()
		{
			this.LevelPlaySummary.TotalSeenMarbles++;
			this.LevelPlaySummary.TotalDroppedMarbles++;
		}

		private void RegisterMarbleMatch()
		{
			this.LevelPlaySummary.TotalMarbleMatches++;
		}

		/// <summary>
		/// Line bonuses are counted together whether horizontal or vertical, and kinds not listed
		/// only raise UsedBonusOnMarble.
		/// </summary>
		private void RegisterBonusUsedOnMarble(Item item)
		{
			if (this.levelPlaySummaryCollected)
			{
				return;
			}
			if (Bot.MadeTestTurn)
			{
				return;
			}
			this.LevelPlaySummary.UsedBonusOnMarble++;
			ItemKind kind = item.kind;
			if (kind == ItemKind.AreaBomb)
			{
				this.LevelPlaySummary.UsedBombBonuses++;
				return;
			}
			if (kind == ItemKind.HorizontalBomb || kind == ItemKind.VerticalBomb)
			{
				this.LevelPlaySummary.UsedLineBonuses++;
				return;
			}
			if (kind == ItemKind.Kite)
			{
				this.LevelPlaySummary.UsedKiteBonuses++;
				return;
			}
			if (kind == ItemKind.ItemFlashBombKind)
			{
				this.LevelPlaySummary.UsedLightningBonuses++;
			}
		}

		private void RegisterBonusUsedOnBonus(Item lhs, Item rhs)
		{
			this.LevelPlaySummary.UsedBonusOnBonus++;
		}

		/// <summary>
		/// A delay of zero or less runs the animation now; otherwise it is scheduled on the
		/// placeholder's tasks. The check is made when the animation would start, and without force
		/// it is skipped while another animation is playing.
		/// </summary>
		private void RunBoardPlaceholderAnimation(string ani, float delay, bool force)
		{
			if (delay <= 0f)
			{
				if (force || this.boardPlaceholder.IsStopped)
				{
					this.boardPlaceholder.RunAnimation(ani);
				}
				return;
			}
			this.boardPlaceholder.Tasks.Add(Lime.Task.Delay(delay, new System.Action(delegate()
			{
				if (force || this.boardPlaceholder.IsStopped)
				{
					this.boardPlaceholder.RunAnimation(ani);
				}
			})), null);
		}

		/// <summary>
		/// The new turn total is passed to the director chart, and the tutorial check is cleared so
		/// it runs again.
		/// </summary>
		private void RegisterTurn()
		{
			if (this.levelPlaySummaryCollected)
			{
				return;
			}
			if (Bot.MadeTestTurn)
			{
				return;
			}
			this.LevelPlaySummary.TurnsUsed++;
			this.directorChartImage.RegisterTurn(this.LevelPlaySummary.TurnsUsed);
			this.isTutorialChecked = false;
		}

		/// <summary>
		/// Keeps the largest occupied-cell count seen. With 60 recorded, a board of 64 sets 64, and
		/// a board of 58 leaves 60.
		/// </summary>
		private void UpdateTotalBoardSpaces()
		{
			this.isTutorialChecked = false;
			int boardSpaces = this.board.EnumerateCells().Count((Cell c) => c.Item != null);
			if (this.LevelPlaySummary.TotalBoardSpaces < boardSpaces)
			{
				this.LevelPlaySummary.TotalBoardSpaces = boardSpaces;
			}
		}

		/// <summary>
		/// The found-moves count is recorded before any guard returns. A reshuffle starts only when
		/// the board is static and not squeezed, no moves remain, goals are not already done, and
		/// no reshuffle is in progress. A temporary freeze is set only when time is not already
		/// frozen.
		/// </summary>
		private void HandleReshuffle(bool noMoves)
		{
			this.LastTimeFoundMovesCount = this.board.movesFinder.FoundMoves.Count;
			if (this.board.IsSqueezed)
			{
				return;
			}
			if (this.HaveNextLevel() && this.IsAllGoalsReached())
			{
				return;
			}
			if (this.board.IsLongboard && this.GetAreAllLongboardLocalGoalsComplete())
			{
				return;
			}
			if (!this.IsStatic())
			{
				return;
			}
			if (Bot.MadeTestTurn && !Bot.SpawnModeOn)
			{
				return;
			}
			if (!noMoves)
			{
				return;
			}
			if (this.state == GameScreen.State.Reshuffling)
			{
				return;
			}
			if (this.timeFrozen == GameScreen.TimeFrozenType.None)
			{
				this.timeFrozen = GameScreen.TimeFrozenType.Temporarily;
			}
			if (!Bot.MadeTestTurn)
			{
				this.LevelPlaySummary.ShufflesCount++;
			}
			this.state = GameScreen.State.Reshuffling;
			System.Action onAnimationStopped = this.reshuffleHandler ?? (this.reshuffleHandler = new System.Action(this.Reshuffle));
			Widget widget = this.Root["NoMovesAnimation"];
			// In frame-skip mode the animation is skipped and Reshuffle runs from a zero-delay
			// task on Root.
			if (Bot.FrameSkipMode)
			{
				this.board.Locked = true;
				this.Root.Tasks.Add(Lime.Task.Delay(0f, onAnimationStopped), null);
				return;
			}
			this.board.Locked = true;
			widget.RunAnimation("Start");
			// Any earlier subscription of the cached handler is removed first, so each stop of
			// this animation calls Reshuffle only once.
			widget.AnimationStopped -= onAnimationStopped;
			widget.AnimationStopped += onAnimationStopped;
		}

		/// <summary>
		/// A failed Shuffle marks the game stuck. Only a Temporarily freeze is lifted, so a freeze
		/// from elsewhere remains, and state returns to Idle either way.
		/// </summary>
		private void Reshuffle()
		{
			this.board.Locked = false;
			if (!Bot.MadeTestTurn)
			{
				this.numShuffles++;
			}
			if (!this.board.Shuffle(false))
			{
				this.isStuck = true;
			}
			if (this.timeFrozen == GameScreen.TimeFrozenType.Temporarily)
			{
				this.timeFrozen = GameScreen.TimeFrozenType.None;
			}
			this.state = GameScreen.State.Idle;
		}
	}
}
