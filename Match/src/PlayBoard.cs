  /*
   * Holds the play state of a match board: score, power-up mode, spawn counters, timers, and the
   * callbacks the game screen hooks into. The constructor sets the default allowed marbles and a
   * hidden combo-highlight effect. OnCreate then lays the board out, finds spawner and deep-desert
   * cells, fills the board and starts the moves finder. Every new item goes through
   * GenerateRandomItem, whose counters decide whether it becomes a cornerstone, blocker bomb,
   * trash, time-bonus marble, mystery bag or plain marble. IsProcessingTurn, LockControl and the
   * IsFieldStatic checks report whether the board is still busy.
   */
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Lime;
  using Match.Testing;
  using Yuzu;
  
  namespace Match
  {
    public partial class PlayBoard : Board
    {
      public int Score { get; set; }
  
      /// <summary>
      /// Score not yet credited by a flying score effect is left out of the shown value; for
      /// example Score 150 with flyingScore 30 displays 120.
      /// </summary>
      public int DisplayScore => Score - flyingScore;
  
      public int FlyingScore
      {
        get { return flyingScore; }
      }
  
      public bool Locked { get; set; }
      
      public bool AtLeastOneTurnMade { get; private set; }
  
      public bool IsSqueezed { get; private set; }
      
      public int LackOfMovesCount { get; private set; }

      public Vector2 Center => boardCenter;

      public bool IsLockedByGameScreenAnimation { get; set; }

      public bool ShowingInitialization { get; set; }
      
      public MovesFinder movesFinder;
      public int ScoreMultiplier = 1;
      public const int ItemScore = 10;
      const float DefaultItemFallSpeed = 8;
      const float DefaultItemFallAcceleration = 10;
      const float DefaultItemFallMaxSpeed = 12;
      const float DefaultDieTime = 0.13f;
      const float DefaultTurnLimitDieTime = 0.6f;
      const float DefaultLineBreakSpeed = 0.08f;
      const float FallInterval = 0.06f;
      const float SquatTime = 2.0f;
      const float ItemRotationDamping = 5;
      const float ItemRotationSpringAcceleration = 100;
      const float ItemRotationStopSpeed = 10;
      const float BombImplosionEffectTime = 0.8f;
      const float FlashAndFlashEffectTime = 3.6f;
  
      /// <summary>
      /// Per-board copies of the default timings. InitSpawns and ResetPreviousSpawns copy
      /// ItemFallSpeed into each spawner's output speed.
      /// </summary>
      private float ItemFallSpeed = DefaultItemFallSpeed;
      private float ItemFallAcceleration = DefaultItemFallAcceleration;
      private float ItemFallMaxSpeed = DefaultItemFallMaxSpeed;
      private float DieTime = DefaultDieTime;
      private float TurnLimitDieTime = DefaultTurnLimitDieTime;
      private float LineBreakSpeed = DefaultLineBreakSpeed;
  
      /// <summary>
      /// tasks and softTasks both count toward IsProcessingTurn and IsFieldStatic2. Only tasks
      /// blocks LockControl, so pending soft tasks alone do not lock input.
      /// </summary>
      public readonly TaskList tasks = new TaskList();
      public readonly TaskList softTasks = new TaskList();
  
      public Action OnCellSelected;
  
      private List<ItemKind> allowedItemsReweightedByHelper = null;
      private readonly List<ItemKind> allowedItems = new List<ItemKind>();
  
      private Random trashingRng=new Random();

      private RenderChain renderChain = new RenderChain();
      private IntVector2 selectedCell = LogicBoard.InvalidCell;
  
      public int comboCounter = -2;
  
      private float matchTipTimer = -1;
      private float waveTimer = -1;
  
      public IntVector2 windSelectedCell = LogicBoard.InvalidCell;
      IntVector2 stripesSelectedCell = LogicBoard.InvalidCell;
      public int[] MatchedMarbles;
      public int TurnsMade;
  
      public int TrashPeriod;
      public int MysteryBagPeriod;
      private int trashSpawnCounter;

      public int stoneSpawnCounter;
  
      private int blockerBombSpawnCounter;
      private int mysteryBagSpawnCounter;
  
      private int idleSteps = 0;
      private bool mouseHold;
      private float mouseHoldTime = 0;
      
      public bool processingTurn;
      protected bool specialTurnForWalkers = false;
      public bool desertPieceDestroyed;
      public bool sandPieceDestroyed;
      public int deepDesertTurns;

      private bool pressedOnSelectedCell;

      /// <summary>
      /// Queued bubble sound actions, each paired with a float value.
      /// </summary>
      private List<(Action, float)> bubbleSoundsToPlay = new List<(Action, float)>();

      private float bonusPitch = 1.0f;
      private float bonusPitchTimer;

      public bool LockedByGameScreen;
  
      public int MaxSwappingPairs;
      
      public bool CheatLocked;
  
      public bool SpawnTimeBonuses;
      public SpawnControl SpawnControl;
  
      public TimeBonusActivatedCallback OnTimeBonus;
      public List<Item> blockerBombs;
      private Item prioritizedBlockerBomb;
      private List<IntVector2> spawns;
      private bool isTestMode;
      private Random testModeFrameRandom;
      private List<IntVector2> deepDeserts;
      public Action<bool> OnAllMovesFound;
  
      public Action<int> OnMulticombo;
      
      public Action BoltHit;
      
      public Action OnMarbleSpawned;
      
      public Action OnMarblesMatched;
  
      public Action<Item, bool> OnBonusSpawned;
      public Action<Item> OnFireBonus;
      public Action<Item, Item> OnFireBonusOnBonus;
      public Action<string, float, bool> OnFireBoardAnimation;
  
      public Action OnBeginTurn;
      public Action OnEndTurn;
      public int StoneSpawnInterval;
      public int SpawnMoreBlockerBomb;
  
      public int BlockerBombSpawnInterval;
      
      public int BlockerBombCapacity;
  
      public PowerUpType? PowerUpMode;
      
      public Action<IntVector2> PowerUpActivated;

      public Action<IntVector2, IntVector2> HandleWindPowerup;
  
      public CollectedResourceCallback CollectedResource;

      public Action<Vector2, Widget> CollectedSoupDrop;
      public Func<bool> CanCollectSoupDrop;

      public Action<HiddenObject> CollectedHiddenObject;

      private IntVector2 mouseCell;
      private Vector2 mouseClickPosition;
      int comboMarbleCounter;
  
      bool spawnedTimeBonus;
  
      public delegate bool MatchAroundCallback(MatchAround m);
      
      FoundMove? choosedMatchTip;

      private bool filling;
      private bool dummyTurn;
      private int itemsOnBoardBeforeCurrentTurnCount;

      private readonly MatchProcessor matchProcessor;

      public Func<bool> SuppressMatchTipsFunc;
      public bool AllowDoubleTapInSqueeze;

      public Func<Vector2, Widget> EggCollected;
      public Action<Item> CornerstoneDropped;
      
      public Action<Walker> WalkerCollected;
      
      public bool FinalCascadeActive = false;
      public Action TutorialConditionDone;

      public event Action AfterBlockerBombBlast;

      private int tick;
      private int numFlyingKeys;
      private const float BombBonusDestroySlowTime = 1.0f;
      private const float BombBonusDestroyFastTime = 0.66f;
      public const float KiteTakeOffTime = 0.5f;
      
      public IntVector2? ForceKiteTargetForTurial;
      public Func<ItemKind, bool> HaveItemGoalCallback = null;

      private const int GenericPriority = 666;
      private SavedCellState[,] savedCellStates;
      private const float FlashFailSafeTime = 10f;
      public Action<Widget> OnGameScreenBallAnimation;
      
      /// <summary>
      /// The handler is attached to each MatchAround in the list at the moment of subscribing. A
      /// MatchAround added to the list afterwards does not get it, and removing the handler only
      /// detaches it from the ones present at that time.
      /// </summary>
      public event Action<MatchAround> MatchAroundCompleted
      {
        add { foreach (var matchAround in MatchArounds) matchAround.Completed += value; }
        remove { foreach (var matchAround in MatchArounds) matchAround.Completed -= value; }
      }

      private Widget finalPowerUpHighlightWidget;
      public IntVector2 FinalPowerUpHighlightPos = LogicBoard.InvalidCell;
  
      /// <summary>
      /// Score points still travelling on screen. It is subtracted in DisplayScore and exposed
      /// read-only through FlyingScore.
      /// </summary>
      private int flyingScore = 0;
      public int ExplodedLineBombs;
      public int ExplodedAreaBombs;
      public int ExplodedKites;
      public int ExplodedLightningBombs;
      
      public int RemovedTrashCount;
      public int RemovedObstacleCount;
      public int RemovedWafflesCount;
      public int RemovedIceCount;
      public int RemovedWallCount;
      public int RemovedEggs;
  
      /// <summary>
      /// A null PowerUpMode means no power-up is armed, so this is false for every type.
      /// </summary>
      private bool IsInPowerUpMode(PowerUpType powerUp) => PowerUpMode != null && PowerUpMode.Value == powerUp;

      /// <summary>
      /// Returns whether the given power-up is armed after the call. Calling it with the armed type
      /// disarms it and returns false. Calling it with any other type replaces whatever was armed
      /// and returns true.
      /// </summary>
      public bool TogglePowerUpMode(PowerUpType powerUp)
      {
        if (IsInPowerUpMode(powerUp))
        {
          PowerUpMode = null;
          return false;
        }
  
        PowerUpMode = powerUp;
        return true;
      }
  
      /// <summary>
      /// Unlike TogglePowerUpMode, this never arms anything and leaves a different armed power-up
      /// untouched.
      /// </summary>
      public void DisablePowerUpMode(PowerUpType powerUp)
      {
        if (IsInPowerUpMode(powerUp))
          PowerUpMode = null;
      }
  
      public float MatchTipTimer;
  
      public SwapPriority? MaximumPriority;
      private float comboHighlightCandidateTimer;
      /// <summary>
      /// Both start at InvalidCell, which reads as no highlighted combo and no candidate.
      /// </summary>
      private PossibleMove comboHighlightPosition = new PossibleMove(LogicBoard.InvalidCell, false);
      private PossibleMove comboHighlightCandidate = new PossibleMove(LogicBoard.InvalidCell, false);

      public float GravityWaveInterval = 8f;

      private readonly HashSet<ItemKind> goalItemKinds = new HashSet<ItemKind>();
      
      public Func<GoalType, bool> IsGoalNotAchieved;
      public Func<GoalType, bool> IsSingleGoalLeft;
      public Func<int, int, int> CalcGoalBasedCellPriorityForKite;
      public Func<int, int, GoalType> GetGoalTypeForKite;
      
      public Func<Widget> GetScoreFlyingTarget;
      public Action OnScoreAdded;
      
      private readonly Dictionary<IntVector2, Widget> energeticHighlights = new Dictionary<IntVector2, Widget>();
      
      public bool IsFunMegaDropAllowed = false;
      private List<ItemKind> runningFlashBonuses = new List<ItemKind>();
      public bool IsForcedBonusSpawningEnabled = false;

      private KiteMoveParams rightKiteParams = new KiteMoveParams { RightLeaning = 1f, Speed = 1.2f, DelaySteps = 0 };
      private KiteMoveParams leftKiteParams = new KiteMoveParams { RightLeaning = -1f, Speed = 1.1f, DelaySteps = 1 };
      private KiteMoveParams middleKiteParams = new KiteMoveParams { RightLeaning = 0f, Speed = 1f, DelaySteps = 2 };
      private KiteMoveParams defaultKiteMoveParams = new KiteMoveParams { RightLeaning = 0f, Speed = 1f, DelaySteps = 0 };
      
      private float helperIntensity;

      /// <summary>
      /// Assigning a value clears IsHelperIntensityInvalidated, including when the value is
      /// unchanged.
      /// </summary>
      public float HelperIntensity
      {
        get { return helperIntensity; }
        set
        {
          IsHelperIntensityInvalidated = false;
          helperIntensity = value;
        }
      }

      public bool IsHelperIntensityInvalidated { get; private set; }
      public MysteryBagSpawnSet MysteryBagSpawns;
  
      #region PowerUps
      public List<Tornado> tornados;
      
      #region Tornado previous move vars
  
      float wallsWaveTimer;
      
      List<CellScore> cellScores;
      float? somethingLanded;
      #endregion
      #endregion
      
      #region ParallelMoves

      public bool DisableParallelMoves = false;
      public bool DisableParallelMovesInThisAreaOnly = false;
      public bool DisableParallelMovesForThisTurn = false;
      
      #endregion

      #region Sounds

      private bool playMatchSound;
      private int matchSoundIndex;
      private bool shouldPlaySliceSound;
      private bool playBubbleSounds;
      private bool playChainBreakSound;
      private bool playSandSound;
      private bool playSandAppearSound;
      private bool playWallBreakSound;
      private bool playBombOffSound;
      private bool playPaperTrashRemoveSound;
      private bool playStickerFallSound;
      private bool playGalantineSound;
      private bool playStickerRegenerateSound;
      private bool playWallDestroySound;
      private bool playRaspberrySound;
      #endregion
      
      #region COLOR_BOMB_LIMIT
      
      private int chainReactionCounter;
      
      #endregion COLOR_BOMB_LIMIT
      
      public float blockSpawnTimer;
      
      #region Guard Counter
      
      private int comboOpportunities;
      
      #endregion

      #region TurboComboHints

      public Action<ItemKind, ItemKind> OnStartExtraComboHighlight;
      public Action OnEraseComboHighlight;
      #endregion
      
      private readonly Widget comboHighlight;
      private bool isComboHighlightShown;
      
      private IntVector2 boardMins;
      private IntVector2 boardMaxs;
      private Vector2 boardCenter;
      
      /// <summary>
      /// The defaults set here hold until the caller changes them. SetAllowedItems("1236") yields
      /// the kinds ItemMarble1 offset by 0, 1, 2 and 5, and MatchTipTimer comes from the global
      /// config.
      /// </summary>
      public PlayBoard(int version) : base(version)
      {
        SetAllowedItems("1236");
  
        MatchedMarbles = new int[11];
        
        tornados = new List<Tornado>();
  
        cellScores = new List<CellScore>();
  
        movesFinder = new MovesFinder(this);
        
        blockerBombs = new List<Item>();
        
        matchProcessor = new MatchProcessor(this);
        
        MatchTipTimer = The.Config.MatchTipTimer;
        
        // The combo highlight is created once per board and started in its Hidden animation. It is
        // placed at (-1000, -1000) until a combo position is shown.
        comboHighlight = CreateEffect("ComboBorder", BoardLayer.ComboBorder);
        comboHighlight["Back_Shadow"].Layer = 23;
        comboHighlight.Position = new Vector2(-1000f);
        
        comboHighlight.RunAnimation("Hidden");
      }

      public bool IsItemKindAllowed(ItemKind kind)
      {
        return allowedItems.Contains(kind);
      }

      public List<ItemKind> AllowedItems => allowedItems;

      /// <summary>
      /// A digit d maps to ItemMarble1 + (d - 1), with d clamped to 1..11. So '0' also gives
      /// ItemMarble1, and '5' gives ItemMarble1 + 4. The three accented characters give ItemMarble9
      /// to ItemMarble11 directly. Any other character throws, so one bad character in a level
      /// string aborts SetAllowedItems.
      /// </summary>
      public static ItemKind CharToItem(char ch)
      {
        if (int.TryParse(ch.ToString(), out var index))
          return ItemKind.ItemMarble1 + index.Clamp(1, 11) - 1;
        if (ch == '\u00e0')
          return ItemKind.ItemMarble9;
        if (ch == '\u00e1')
          return ItemKind.ItemMarble10;
        if (ch == '\u00e2')
          return ItemKind.ItemMarble11;
        throw new Lime.Exception(string.Format("Can't convert char \"{0}\" to ItemKind.", ch));
      }

      public void SetAllowedItems(string itemChars)
      {
        // The list is cleared first, so an empty string leaves no allowed kinds. A repeated
        // character adds the same kind twice, which may weight that kind more in random picks.
        allowedItems.Clear();
        for (int i = 0; i < itemChars.Length; i++)
          allowedItems.Add(CharToItem(itemChars[i]));
      }

      /// <summary>
      /// Setting the random source to null here may make it be rebuilt when it is next needed. In
      /// test mode GenerateRandomItem skips every special spawn.
      /// </summary>
      public void EnableTestMode()
      {
        isTestMode = true;
        testModeFrameRandom = null;
      }
      
      /// <summary>
      /// The board counts as busy while any of these hold: idle steps remain, it is Locked, hard or
      /// soft tasks are queued, baffle-wall break lists are not empty, or a tornado is moving.
      /// </summary>
      public bool IsProcessingTurn()
      {
        return idleSteps != 0 || Locked || tasks.Count > 0 || softTasks.Count > 0 || baffleWallsBoard.AreBreakListsEmpty() == false || HasAnyMovingTornado();
      }
      
      /// <summary>
      /// Returns true, meaning input is blocked, when the game screen or the Locked flag holds the
      /// board, hard tasks remain, or a tornado moves. Pending wall breaks block input only while
      /// parallel moves are disabled by any of the three flags. Once none of those hold, input
      /// stays blocked only if parallel moves are disabled and idle steps remain. With parallel
      /// moves allowed, the player may act during idle steps.
      /// </summary>
      public bool LockControl()
      {
        var isParallelMovesDisabled = DisableParallelMoves || DisableParallelMovesInThisAreaOnly ||
                                DisableParallelMovesForThisTurn;

        if (!LockedByGameScreen 
            && !Locked 
            && tasks.Count <= 0 
            && (!isParallelMovesDisabled 
                || baffleWallsBoard.AreBreakListsEmpty()) 
            && !HasAnyMovingTornado()) 
          return isParallelMovesDisabled && idleSteps != 0;
        
        return true;
      }
      
      private bool HasAnyMovingTornado()
      {
        foreach (var tornado in tornados)
        {
          if (tornado.moving)
          {
            return true;
          }
        }
  
        return false;
      }
      
      private bool HasAnyMovingWalker()
      {
        foreach (var path in Paths)
        {
          foreach (var walker in path.Walkers)
          {
            if (walker.IsMoving)
              return true;
          }
        }

        return false;
      }
  
      /// <summary>
      /// The mouse position is taken into board space with the inverse of the frame transform. Cell
      /// indices use Floor, so positions left of or above the board give negative indices rather
      /// than 0. For example, x = -5 with a cell width of 64 gives -1. The result is also kept in
      /// mouseCell.
      /// </summary>
      public IntVector2 GetMouseCell()
      {
        var worldToLocal = frame.LocalToWorldTransform.CalcInversed();
        var pos = worldToLocal.TransformVector(frame.Input.MousePosition);
        
        mouseCell.X = (int)Math.Floor((pos.X / CellSize.X));
        mouseCell.Y = (int)Math.Floor((pos.Y / CellSize.Y));
        return mouseCell;
      }
  
      /// <summary>
      /// Picks the basis colour for a blocker bomb from the allowed kinds other than ItemMarble1 to
      /// ItemMarble3, using the logic RNG over indices 0..Count-1. Returns false with kind left as
      /// ItemRandom when no allowed kind qualifies.
      /// </summary>
      private bool TryGetRandomBlockerBombItemKind(out ItemKind kind)
      {
        kind = ItemKind.ItemRandom;
        if (allowedItems.Count > 0)
        {
          List<ItemKind> kinds =
            allowedItems.Where(ik => ik != ItemKind.ItemMarble1 && ik != ItemKind.ItemMarble2 && ik != ItemKind.ItemMarble3).ToList();
  
          if (kinds.Count > 0)
          {
            kind = kinds[Mathf.RandomInt(Toolbox.LogicRng, 0, kinds.Count - 1)];
            return true;
          }
        }
  
        return false;
      }
  
      /// <summary>
      /// Creates a random item with an exception of using the same kind as 'ignoreMarbleKind'.
      /// This is useful when the kinds of the currently falling marbles are already known, but we
      /// want to add more diversity in them during the next turns.
      /// </summary>
      public Item GenerateRandomItem(bool noSpecials, ItemKind ignoreMarbleKind = ItemKind.None, bool allowCornersone = true)
      {
        // Test mode returns a bare marble, so no spawn counter advances and no special item
        // appears.
        if (isTestMode)
          return new Item { kind = RandomMarbleKind(ItemKind.None) };
        
        Item item = new Item();
  
        if (!noSpecials)
        {
          // The stone counter advances even when allowCornersone is false. A call that forbids
          // cornerstones can therefore leave the counter at or past StoneSpawnInterval, and the
          // next allowed call spawns one at once.
          if (SpawnMoreStones > 0)
          {
            stoneSpawnCounter++;
            if (stoneSpawnCounter >= StoneSpawnInterval && allowCornersone == true)
            {
              stoneSpawnCounter = 0;
              SpawnMoreStones--;
              
              item.kind = ItemKind.ItemCornerstoneKind;
              item.CustomDropId = SpawningStoneCustomId;
              return item;
            }
          }

          // If no allowed kind qualifies as a basis, the counter keeps growing past the interval.
          // The bomb then appears on the first call after a qualifying kind is allowed.
          if (SpawnMoreBlockerBomb > 0)
          {
            blockerBombSpawnCounter++;
            if (blockerBombSpawnCounter >= BlockerBombSpawnInterval &&
                TryGetRandomBlockerBombItemKind(out var blockerBombBasisKind))
            {
              blockerBombSpawnCounter = 0;
              SpawnMoreBlockerBomb--;
              
              item.kind = ItemKind.ItemBlockerBombKind;
              item.blockerBombBasisItemKind = blockerBombBasisKind;
              InitBlockerBomb(item);
              return item;
            }
          }
  
          // Countdown example with TrashPeriod 5: a call at 0 resets the counter to 5 and yields a
          // normal item. The next five calls count 4, 3, 2, 1, 0, and the fifth returns trash and
          // resets to 5. With TrashPeriod 0 the counter is reset to 0 every time, so trash never
          // spawns.
          if (trashSpawnCounter > 0)
          {
            if (goalItemKinds.Contains(ItemKind.ItemTrash1Kind))
            {
              // When trash is a goal and fewer trash items are on the board than the configured
              // minimum, the countdown is cut to at most 2. Trash then arrives within two calls.
              var trashCount = EnumerateCells().Count(c => c.Item != null && c.Item.IsTrash);
              if (trashCount < The.Config.MinimumGoalMarbleCountOnBoard)
              {
                trashSpawnCounter = Math.Min(trashSpawnCounter, 2);
              }
            }
            trashSpawnCounter--;
            if (trashSpawnCounter == 0)
            {
              trashSpawnCounter = TrashPeriod;
              item.kind = ItemKind.ItemTrash1Kind;
              return item;
            }
          }
          else
          {
            trashSpawnCounter = TrashPeriod;
          }
        }
  
        // Special spawns above return before this point, so a cornerstone, blocker bomb or trash
        // item never also carries a time bonus or a mystery bag.
        item.kind = RandomMarbleKind(ignoreMarbleKind);
        
        // Only one time-bonus marble is made while spawnedTimeBonus stays set. Because it returns
        // here, that marble never also becomes a mystery bag.
        if (SpawnTimeBonuses && comboMarbleCounter >= The.Config.MatchedMarblesForTimeBonus && !spawnedTimeBonus)
        {
          spawnedTimeBonus = true;
          item.timeBonus = true;
          return item;
        }
  
        if (!noSpecials)
        {
          // The countdown advances only for kinds that can become a mystery bag. A kind that
          // cannot resets it to MysteryBagPeriod, just as a counter at 0 does, so one ineligible
          // marble restarts the wait. As with trash, a period of 0 means no mystery bags.
          if (mysteryBagSpawnCounter > 0 && CanMakeMysteryBoxFrom(item.kind))
          {
            mysteryBagSpawnCounter--;
            if (mysteryBagSpawnCounter == 0)
            {
              mysteryBagSpawnCounter = MysteryBagPeriod;
              item.modifier = ModType.MysteryBag;
              return item;
            }
          }
          else
          {
            mysteryBagSpawnCounter = MysteryBagPeriod;
          }
        }
  
        return item;
      }
      
      /// <summary>
      /// Lazily yields the moves whose priority equals the given value, in list order. Nothing is
      /// copied, so the list must not change while it is being enumerated.
      /// </summary>
      private static IEnumerable<FoundMove> MovesByPriority(List<FoundMove> foundMoves, int priority)
      {
        foreach (var m in foundMoves)
        {
          if (m.priority == priority)
            yield return m;
        }
      }
      
      /// <summary>
      /// Only cells that hold an item are checked. Empty or null cells never make the field
      /// non-static, whatever their state.
      /// </summary>
      public bool IsFieldStatic()
      {
        for (int x = 0; x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            if (cells[x, y] != null && cells[x, y].Item != null && cells[x, y].state != CellState.Idle)
              return false;
          }
        }
        return true;
      }
  
      /// <summary>
      /// Stricter than IsFieldStatic. It also waits for the block-spawn timer, wall breaks, both
      /// task lists, flying keys, moving walkers, fall locks, pending damage, blocker bombs whose
      /// collected count has not caught up with their progress, and items still on an auto-destroy
      /// timer.
      /// </summary>
      public bool IsFieldStatic2()
      {
        if (blockSpawnTimer > 0 || !baffleWallsBoard.AreBreakListsEmpty() || tasks.Count > 0 || softTasks.Count > 0 || numFlyingKeys > 0 || HasAnyMovingWalker())
          return false;
        
        for (int x = 0; x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            var c = cells[x, y];
            if (c != null && (
              c.lockedFromFallingTimer > 0 ||
              c.DamagePending ||
              (c.Item != null && 
                (
                  c.Item.blockerBombCollectedItems != c.Item.blockerBombProgress ||
                  c.state != CellState.Idle ||
                  c.Item.autoDestroyTimer > 0
                ))
              ))
            {
              return false;
            }
          }
        }
        return true;
      }

      private Widget gravityFXWidgetsContainer;
      private Widget gravityFXWidgetTemplate;
      private List<Widget> gravityFXWidgetsCache = new List<Widget>();

      // Removes all matching marbles on a new ones
      private void ReplaceMatchedItems(List<ItemKind>[,] restrictItemsMap)
      {
        // Limit on number of passes
        int maxNumPasses = 20;
        // Each pass first rerolls items whose kind is forbidden for their cell, where a null entry
        // in restrictItemsMap means no restriction. It then rerolls every non-predefined item in
        // each match region that FindMatches reports. Rerolls can create new matches, so passes
        // repeat until one changes nothing or 20 passes run out. After the 20th pass, matches or
        // forbidden kinds may remain.
        bool changedSomething = true;
        while (changedSomething && maxNumPasses > 0)
        {
          changedSomething = false;
          for (int x = 0; x < width; x++)
          {
            for (int y = 0; y < height; y++)
            {
              if (
                cells[x, y] != null &&
                cells[x, y].Item != null &&
                !cells[x, y].Item.predefined &&
                restrictItemsMap[x,y] != null &&
                restrictItemsMap[x,y].Contains(cells[x, y].Item.kind))
              {
                cells[x, y].Item.kind = RandomMarbleKind(ItemKind.None);
                changedSomething = true;
              }
            }
          }
          matchProcessor.FindMatches(
            (lt, rb) =>
            {
              for (int x = lt.X; x <= rb.X; x++)
              {
                for (int y = lt.Y; y <= rb.Y; y++)
                {
                  // Predefined items from the level layout keep their kind even inside a match.
                  // Only generated items are rerolled.
                  if (cells[x, y].Item != null && !cells[x, y].Item.predefined)
                  {
                    cells[x, y].Item.kind = RandomMarbleKind(ItemKind.None);
                    changedSomething = true;
                  }
                }
              }
            },
            true);
          maxNumPasses--;
        }
      }
  
      /// <summary>
      /// Checking IsValidCell first ends direction walks at the board edge or at a missing cell
      /// without indexing outside the array.
      /// </summary>
      private bool IsItemAt(int x, int y, ItemKind kind)
      {
        return IsValidCell(x, y) && cells[x, y].Item != null && cells[x, y].Item.kind == kind;
      }
  
      /// <summary>
      /// Counts the same-kind run starting at the neighbour in direction dir, not counting (x, y)
      /// itself, and stops at the first mismatch or invalid cell.
      /// </summary>
      private int CountItemsAtDirection(int x, int y, IntVector2 dir, ItemKind kind)
      {
        int result = 0;
        for ( ; ; )
        {
          x += dir.X;
          y += dir.Y;
          if (IsItemAt(x, y, kind))
            result++;
          else
            break;
        }
        return result;
      }
  
      /// <summary>
      /// True when the three other corners of the 2x2 square spanned by the offsets all hold the
      /// kind. Together with (x, y) they would complete a square.
      /// </summary>
      private bool AreItemsInQuad(int x, int y, int ofsx, int ofsy, ItemKind kind)
      {
        return IsItemAt(x + ofsx, y, kind) && IsItemAt(x, y + ofsy, kind) && IsItemAt(x + ofsx, y + ofsy, kind);
      }
  
      /// <summary>
      /// Resolves a placeholder random item, or a blocker bomb with a random basis, into a concrete
      /// marble kind that forms no match where it stands. Any other cell content throws
      /// ArgumentException. After 1000 rejected draws it throws instead of looping forever.
      /// </summary>
      private ItemKind CreateItemKindFromRandom(int x, int y)
      {
        Cell cell = cells[x, y];
        bool notColorCombination = (cell?.Item != null && cell.Item.kind == ItemKind.ItemBlockerBombKind && cell.Item.blockerBombBasisItemKind == ItemKind.ItemRandom);
        if (cell == null || cell.Item == null || !(cell.Item.kind == ItemKind.ItemRandom || notColorCombination))
        {
          throw new ArgumentException("The cell must contain random item or color bomb with a random item");
        }
        bool mysteryBag = cell.Item.modifier == ModType.MysteryBag;
  
        int retryCount = 0;
  
  		bool Makes4InARow = true;
  		bool Makes5InARow = true;
  		bool MakesShape = true;
          
  		ItemKind item;
        do
        {
          retryCount++;
          if (retryCount > 1000)
          {
            throw new Lime.Exception("Cannot create random marble without a match");
          }
          item = RandomMarbleKind(ItemKind.None);
          // Color bomb can be only with color marbles
          if (cell.Item.kind != ItemKind.ItemBlockerBombKind || item >= ItemKind.ItemMarble4)
          {
            // Do not allow different kinds of mystery bag, it should be only color marble
            if (!mysteryBag || CanMakeMysteryBoxFrom(item))
            {
              // The sums count neighbours on both sides of the cell. More than 1 means this marble
              // would complete a line of three or more. For example, two matching marbles to the
              // left and none to the right give 2 + 0 = 2, so the draw is rejected.
              Makes4InARow = CountItemsAtDirection(x, y, IntVector2.Left, item) + CountItemsAtDirection(x, y, IntVector2.Right, item) > 1; 
              Makes5InARow = CountItemsAtDirection(x, y, IntVector2.Down, item) + CountItemsAtDirection(x, y, IntVector2.Up, item) > 1;
              // Checks all four 2x2 squares containing the cell, one per diagonal direction.
              MakesShape = AreItemsInQuad(x, y, 1, 1, item);
              MakesShape = MakesShape || AreItemsInQuad(x, y, 1, -1, item);
              MakesShape = MakesShape || AreItemsInQuad(x, y, -1, 1, item);
              MakesShape = MakesShape || AreItemsInQuad(x, y, -1, -1, item);
            }
          }
        }
        while (Makes4InARow || Makes5InARow || MakesShape); // Retry if a match is found
        
          return item;
      }

      private void ActivateMysteryBagSpawn(MysteryBagSpawn spawn, IntVector2 cellPos)
      {
        // Whatever the cell held is discarded first, so each case starts from an empty, idle,
        // unblocked cell. Spawn values not listed in the switch leave it that way.
        var cell = GetCell(cellPos);
        
        // cleanup spawn zone
        cell.state = CellState.Idle;
        cell.Item = null;
        cell.blocked = CellBlocker.None;
        
        switch (spawn)
        {
          case MysteryBagSpawn.Chain:
            // Blockers that need an item underneath get a plain marble made with noSpecials true.
            // That stops this spawn from advancing the stone, blocker-bomb, trash or mystery-bag
            // counters.
            cell.Item = GenerateRandomItem(true);
            cell.blocked = CellBlocker.Chain;
            break;
          case MysteryBagSpawn.DoubleChain:
            cell.Item = GenerateRandomItem(true);
            cell.blocked = CellBlocker.DoubleChain;
            break;
          case MysteryBagSpawn.ObstacleLv1:
            cell.blocked = CellBlocker.Obstacle1;
            break;
          case MysteryBagSpawn.ObstacleLv2:
            cell.blocked = CellBlocker.Obstacle2;
            break;
          case MysteryBagSpawn.ObstacleLv3:
            cell.blocked = CellBlocker.Obstacle3;
            break;
          case MysteryBagSpawn.EvilStickerLv2:
            cell.blocked = CellBlocker.Sticker2;
            break;
          case MysteryBagSpawn.EvilStickerLv3:
            cell.blocked = CellBlocker.Sticker3;
            break;
          case MysteryBagSpawn.IceCube:
            cell.Item = GenerateRandomItem(true);
            cell.blocked = CellBlocker.IceCube3;
            break;
          case MysteryBagSpawn.Desert:
            cell.Item = GenerateRandomItem(true);
            cell.blocked = CellBlocker.Desert;
            break;
          case MysteryBagSpawn.GalantineLv1:
            cell.blocked = CellBlocker.Galantine1;
            break;
          case MysteryBagSpawn.GalantineLv2:
            cell.blocked = CellBlocker.Galantine2;
            break;
          case MysteryBagSpawn.GalantineLv3:
            cell.blocked = CellBlocker.Galantine3;
            break;
          case MysteryBagSpawn.Trash1:
            cell.Item = new Item { kind = ItemKind.ItemTrash1Kind };
            break;
          case MysteryBagSpawn.Trash2:
            cell.Item = new Item { kind = ItemKind.ItemTrash2Kind };
            break;
          case MysteryBagSpawn.Trash3:
            cell.Item = new Item { kind = ItemKind.ItemTrash3Kind };
            break;
          case MysteryBagSpawn.Trash4:
            cell.Item = new Item { kind = ItemKind.ItemTrash4Kind };
            break;
          case MysteryBagSpawn.HorLineBonus:
            cell.Item = new Item { kind = ItemKind.HorizontalBomb };
            // Bonus items report themselves through OnBonusSpawned with false as the second
            // argument and play their appear sound. The other cases raise no callback.
            OnBonusSpawned?.Invoke(cell.Item, false);
            The.SoundManager.PlaySound("LineAppear");
            break;
          case MysteryBagSpawn.VerLineBonus:
            cell.Item = new Item { kind = ItemKind.VerticalBomb };
            OnBonusSpawned?.Invoke(cell.Item, false);
            The.SoundManager.PlaySound("LineAppear");
            break;
          case MysteryBagSpawn.AreaBomb:
            cell.Item = new Item { kind = ItemKind.AreaBomb };
            OnBonusSpawned?.Invoke(cell.Item, false);
            The.SoundManager.PlaySound("BombAppear");
            break;
          case MysteryBagSpawn.Kite:
            cell.Item = new Item { kind = ItemKind.Kite };
            OnBonusSpawned?.Invoke(cell.Item, false);
            The.SoundManager.PlaySound("LineAppear");
            break;
          case MysteryBagSpawn.Lightning:
            cell.Item = new Item { kind = ItemKind.ItemFlashBombKind };
            OnBonusSpawned?.Invoke(cell.Item, false);
            The.SoundManager.PlaySound("LightningAppear");
            break;
        }

        // The final blocker is recorded as the cell's original blocker, which also covers cases
        // that set none.
        cell.originallyBlocked = cell.blocked;
        
        // A new item is placed straight at the cell centre, so it starts on its cell instead of at
        // a default position.
        if (cell.Item != null)
          cell.Item.position = CellCenter(cellPos);
      }

      /// <summary>
      /// Rebuilds the spawner list from scratch. Each non-null cell gets its spawner flag
      /// recomputed, and each spawner gets the board's current fall speed. The spawn history is
      /// then cleared through ResetPreviousSpawns.
      /// </summary>
      public void InitSpawns()
      {
        spawns = new List<IntVector2>();
        for (int x = 0; x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            var cell = cells[x, y];
            if (cell != null)
            {
              cell.spawner = IsSpawner(x, y);
              if (cell.spawner)
              {
                cell.spawnerOutputSpeed = ItemFallSpeed;
                spawns.Add(new IntVector2(x, y));
              }
            }
          }
        }
        ResetPreviousSpawns();
      }

      /// <summary>
      /// Relies on spawns having been built by InitSpawns. Before that call the list is null.
      /// </summary>
      private void ResetPreviousSpawns()
      {
        foreach (var spawn in spawns)
        {
          GetCell(spawn).previousSpawn1 = ItemKind.None;
          GetCell(spawn).previousSpawn2 = ItemKind.None;
          GetCell(spawn).spawnerOutputSpeed = ItemFallSpeed;
        }
      }

      /// <summary>
      /// Rebuilds the list of deep-desert cell positions from the current blockers. Cells that gain
      /// or lose that blocker later are not tracked until this runs again.
      /// </summary>
      public void InitDeepDeserts()
      {
        deepDeserts = new List<IntVector2>();
        for (int x = 0; x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            if (cells[x, y] != null && cells[x, y].blocked == CellBlocker.DeepDesert)
              deepDeserts.Add(new IntVector2(x, y));
          }
        }
      }

      /// <summary>
      /// Reassigns by reference, so every cell that pointed at the old waffle object now points at
      /// the new one.
      /// </summary>
      private void ReplaceWaffles(Waffle from, Waffle to)
      {
        for (int x = 0; x < width; x++)
        {
          for (int y = 0; y < height; y++)
          {
            if (cells[x, y] != null && cells[x, y].waffle == from)
              cells[x, y].waffle = to;
          }
        }
      }

      /// <summary>
      /// Setup order here: the board is laid out, teleport flags and fall sources are set,
      /// cornerstone targets are marked, spawners and deep deserts are found, and match-arounds
      /// learn their cells. Only then does Fill run. Afterwards spawns are cleaned up, the moves
      /// finder starts, and the tip and wave timers are set, with the wave timer at 7 when a fall
      /// direction was modified and 0 otherwise. Waffles whose cells are all filled are removed at
      /// once, path render options are locked in, and teleports are updated except in bot
      /// frame-skip mode.
      /// </summary>
      protected override void OnCreate()
      {
        base.OnCreate();
        SortMatchArounds();
        UpdateCellPositions();
        UpdateTeleportFlags();
        UpdateFallSources();
        MarkCornerstoneTargets();
        InitSpawns();
        InitDeepDeserts();
        foreach (var matchAround in MatchArounds)
          matchAround.UpdateCellsOnBoard(this);
        Fill();
        CleanUpSpawns();
        movesFinder.Start();
        matchTipTimer = 0;
        choosedMatchTip = null;
        waveTimer = haveModifiedFallDirection ? 7 : 0;
        UpdateBoardCenter();
        foreach (var waffle in GetAllWaffles())
        {
          if (waffle.NumFilledCells >= waffle.NumTotalCells)
            RemoveWaffle(waffle);
        }
        foreach (var path in Paths)
          path.LockedRenderOptions = GetPathRenderOptions(path);
        if (!Bot.FrameSkipMode)
          UpdateTeleports();
      }

      private void SortMatchArounds()
      {
        // Sorts by descending Y; for example, match-arounds at Y 2 and Y 5 end up with the Y 5 one
        // first. Lists with fewer than two entries are left alone.
        if (MatchArounds != null && MatchArounds.Count > 1)
          MatchArounds.Sort((a, b) => b.Position.Y - a.Position.Y);
      }

      private void UpdateBoardCenter()
      {
        // If CalcBoardMaxMins reports no bounds, the whole grid from (0, 0) to (Width - 1, Height
        // - 1) is used. The centre is then the midpoint between the centres of the two corner
        // cells; for example, bounds (0, 0) to (8, 8) give the centre of cell (4, 4).
        if (!CalcBoardMaxMins(out boardMins, out boardMaxs))
        {
          boardMins = IntVector2.Zero;
          boardMaxs = new IntVector2(Width - 1, Height - 1);
        }
        boardCenter = (CellCenter(boardMins) + CellCenter(boardMaxs)) * 0.5f;
      }
    }
  }
