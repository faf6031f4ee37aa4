/*
 * Fills one object with game tuning values from text files of "Key: value" lines, plus helpers
 * that pick values by tier, pack index, split-test group or ad location. Reload loads, for four
 * base names, the plain file, the platform-suffixed files and, with cheats on, a QA file, so later
 * files overwrite earlier values. Load strips comments, honours TimeRange windows and buffers
 * ABTestStart/ABTestEnd blocks per test and group. It sends every other line to LoadLine, which
 * sets the public field named by the key according to its type. Buffered lines for the user's
 * current groups are replayed after each stream, and OnReload fires at the end.
 */
using Lime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Reflection;
using static Match.Purchases;

namespace Match
{
	public class Config
	{
		/// <summary>
		/// Although static, it can still be set from a file, since Type.GetField returns public
		/// static fields and FieldInfo.SetValue ignores the instance for them.
		/// </summary>
		public static string ForcedConditionalConfigId;

		/// <summary>
		/// Fields without initializers start at zero, null or false until a config line names them.
		/// LoadLine matches keys to field names exactly, so renaming a field makes its key in
		/// existing files report an invalid property instead of applying.
		/// </summary>
		public int DeliverCornerstoneScore; // Flash
		public int HitWallScore;
		public int DestroyWallScore;
		public int FillWaffleCellScore; // Wraps
		public int HitArmourScore;
		public int DestroyArmourScore; // Doors with eyes
		public int DestroyIceScore;
		public int FireLineBombScore; // Use Jack
		public int Fire3x3BombScore; // Use ABall
		public int FireKiteAndOtherBonusScore; // basic for other bonuses
		public int FireFlashBombScore; // when second Flash (kite + 3x3) explodes
		public int FireDoubleFlashBombScore; // upgraded second Flash (Super Sum) explodes
		public int FireDoubleLineBombScore; // first hor or ver jack explodes
		public int FireDouble3x3BombScore; // first ABall explodes
		public int FireLineAnd3x3BombScore; // first jack explodes
		public float MatchTipTimer;
		public float MatchTipAgainTimer;
		public int LifeAddPeriod;
		public int[] ShopCoinPackAmounts;
		/// <summary>
		/// Holds 1-based pack numbers parsed from a comma list such as "1, 2, 3"; IsCoinPackActive
		/// adds one to its 0-based index before searching here.
		/// </summary>
		public int[] ShopActiveCoinPacks;

		public int NumReplayableLevelsForDailyEvent;
		public int UserEventExpirationTime;
		public int MatchedMarblesForTimeBonus;

		public int FirstReturnNotificationTime;
		public int SecondReturnNotificationTime;
		public int ThirdReturnNotificationTime;

		/// <summary>
		/// These start as empty arrays, so readers see length 0 rather than null when no file sets
		/// them.
		/// </summary>
		public int[] ABTestingCoinPacks = new int[0];
		public int[] ABTestingProductPacks = new int[0];

		/// <summary>
		/// GetCoins reads this plain triple, or the B or C triple, depending on the TierPayouts
		/// group.
		/// </summary>
		public int GoldRewardTier1;
		public int GoldRewardTier2;
		public int GoldRewardTier3;
		public int GoldRewardTier1B;
		public int GoldRewardTier2B;
		public int GoldRewardTier3B;
		public int GoldRewardTier1C;
		public int GoldRewardTier2C;
		public int GoldRewardTier3C;

		public int FacebookRewardCoins;

		public int GoldFeverSymbolReward;
		public int DailyEventPowerUpReward;
		public int HardLevelReward;

		// Offers
		public int[] BoosterEnergyPackQuantities;
		/// <summary>
		/// Each offer is a quantities array, a prices array and a popular-pack value; the loader
		/// fills each array on its own, so matching lengths come only from the config files.
		/// </summary>
		public int[] BoosterEnergyPackPrices;
		public int BoosterEnergyPopularPack;

		public int[] BoosterLightningPackQuantities;
		public int[] BoosterLightningPackPrices;
		public int BoosterLightningPopularPack;

		public int[] BoosterKitesPackQuantities;
		public int[] BoosterKitesPackPrices;
		public int BoosterKitesPopularPack;

		public int[] UpgradeStripesPackQuantities;
		public int[] UpgradeStripesPackPrices;
		public int UpgradeStripesPopularPack;

		public int[] UpgradeEarthquakePackQuantities;
		public int[] UpgradeEarthquakePackPrices;
		public int UpgradeEarthquakePopularPack;

		public int[] UpgradeWindPackQuantities;
		public int[] UpgradeWindPackPrices;
		public int UpgradeWindPopularPack;

		public int[] UpgradeWaterfallPackPrices;
		public int[] UpgradeWaterfallPackQuantities;
		public int UpgradeWaterfallPopularPack;

		/// <summary>
		/// CalcDiscountCouponValue reads element 0 of this array, so it must hold at least one
		/// price whenever coupon values are computed.
		/// </summary>
		public int[] UpgradeShovelPackPrices;
		public int[] UpgradeShovelPackQuantities;
		public int UpgradeShovelPopularPack;

		public int[] UpgradeShufflePackPrices;
		public int[] UpgradeShufflePackQuantities;
		public int UpgradeShufflePopularPack;

		/// <summary>
		/// Deal values parse through ShopDeal.TryParse; a value that fails is reported and the deal
		/// keeps what it held before.
		/// </summary>
		public ShopDeal AbilityLifeDeal;
		public ShopDeal ProductPackDeal1;
		public ShopDeal ProductPackDeal2;
		public ShopDeal ProductPackDeal3;
		public ShopDeal ProductPackDeal4;
		public ShopDeal ProductPackDeal5;
		public ShopDeal ProductPackDeal6;
		public ShopDeal ProductPackDeal7;

		public ShopDeal CoinPackDeal1;
		public ShopDeal CoinPackDeal2;
		public ShopDeal CoinPackDeal3;
		public ShopDeal CoinPackDeal4;
		public ShopDeal CoinPackDeal5;
		public ShopDeal CoinPackDeal6;
		public ShopDeal CoinPackDeal7;

		public int StarterPackActive;
		public int StarterPackMinLevels;
		public int StarterPackMaxLevels;
		public int StarterPackDuration;
		public int StarterPackOnlyForNonPayers;
		/// <summary>
		/// This default stays in effect until a StarterPackDeal line parses successfully.
		/// </summary>
		public ShopDeal StarterPackDeal = new ShopDeal { PercentOff = 50, Until = DateTime.MaxValue };

		public int CoinContextSensitiveIAPs = 1;

		public int ShopOneTimeOfferProductPack;
		public int ShopMostPopularProductPack;
		public int ShopBestValueProductPack;
		
		public int BFGGiftingEnabledGoogle;
		public int BFGGiftingEnabledAmazon;
		public int BFGGiftingEnabledApple;
		public int ShowTimeToExpire;
		public int GameBoxEnabled;
		public int ChartboostCrossPromotionEnabled;

		// Ads: RewardedVideos
		public int RvReduceTimeEnabled;
		/// <summary>
		/// GetAdVideoCooldown and GetAdVideoMinLevelPlayed return these per-location values
		/// unchanged.
		/// </summary>
		public int RvReduceTimeCooldown;
		public int RvReduceTimeMinLevelPlayed;
		/// <summary>
		/// When a strict-scope value is 1, IsAdVideoAvailableForUser admits only users whose id is
		/// in the matching RaveIds list; any other value admits everyone.
		/// </summary>
		public int RvVideoReduceTimeStrictScope;
		/// <summary>
		/// IsAdVideoLocationEnabled treats only the value 1 as on, so 2 or -1 turn a location off
		/// just like 0.
		/// </summary>
		public int RvContinuePlayingEnabled;
		public int RvContinuePlayingCooldown;
		public int RvContinuePlayingMinLevelPlayed;
		public int RvContinuePlayingStrictScope;
		public int RvEnabledForPayers;
		public int RvTotalViewsPerDay;
		public int RvVideoMinApi;

		public float MysteryBagEvilStickerLv2SpawnWeight;
		public float MysteryBagEvilStickerLv3SpawnWeight;
		public float MysteryBagDesertSpawnWeight;

		public int PayersEnabled;
		/// <summary>
		/// Read as seconds by GetPayerCooldown, whose tier index is one lower than the number in
		/// these names: index 0 reads Tier1, index 5 reads Tier6.
		/// </summary>
		public int PayerCooldownTier1;
		public int PayerCooldownTier2;
		public int PayerCooldownTier3;
		public int PayerCooldownTier4;
		public int PayerCooldownTier5;
		public int PayerCooldownTier6;

		public float DirectorStartingCascadesDuration;
		public float DirectorStartingCascadesIntensity;
		public float DirectorStartingCascadesStopAtCompletion;
		public float DirectorEndingCascadesDuration;
		public float DirectorEndingCascadesIntensity;
		public float DirectorEndingCascadesStopAtCompletion;

		public float DirectorBlueStrategyDesiredLimit;
		public float DirectorBlueStrategySimplifyPerAttempt;
		public float DirectorGreenStrategyDesiredLimit;
		public float DirectorGreenStrategySimplifyPerAttempt;
		public float DirectorRedStrategyDesiredLimit;
		public float DirectorRedStrategySimplifyPerAttempt;
		public float DirectorPurpleStrategyDesiredLimit;
		public float DirectorPurpleStrategySimplifyPerAttempt;

		public int DirectorInvestmentsToSetHelperOnMaximum;
		public int DirectorAddToInvestmentsForRealCashPurchase;

		public int DirectorPreventCombosLongerThan;
		public int DirectorDisableIfCombosLongerThan;

		public int DirectorMakeHarderIfMovesMoreThan;
		public int DirectorMakeEasierIfMovesLessThan;
		public int DirectorMarblesThresholdToMakeEasierIfFewMoves;
		public float DirectorMakeHarderFactorPerMove;
		public float DirectorMakeEasierFactorPerMove;

		public float DirectorPenaltyPerBonus;
		public float DirectorPenaltyPerCleaver;
		public float DirectorFunMegaDropThreshold;
		public float DirectorFinalBonusSpawningProbability;
		/// <summary>
		/// Char arrays parse through Toolbox.TryParseCharArray from comma lists; a list that fails
		/// is reported and leaves the previous array in place.
		/// </summary>
		public char[] CoinPackCohortGroupA;
		public char[] CoinPackCohortGroupB;
		public char[] CoinPackCohortGroupC;
		public char[] ProductPackCohortGroupA;
		public char[] ProductPackCohortGroupB;
		public char[] ProductPackCohortGroupC;
		public char[] TierPayoutCohortGroupA;
		public char[] TierPayoutCohortGroupB;
		public char[] TierPayoutCohortGroupC;
		public char[] RvCohortGroupA;
		public char[] RvCohortGroupB;
		public char[] RvCohortGroupC;
		
		public int RvCohortIndexInRaveId;
		public int TierPayoutsCohortIndexInRaveId;
		public int ProductPackCohortIndexInRaveId;
		public int CoinPackCohortIndexInRaveId;

		public bool UnderAgeGateRewardedVideos;
		public bool UnderAgeGateLogin;
		public bool UnderAgeGateLogCustomEvents = true;
		public bool UnderAgeGateLogCustomPlacements;
		public bool UnderAgeGateCrossSellInterstitials;
		public bool UnderAgeGateNotifications;
		/// <summary>
		/// A config line for this key replaces the whole default list rather than adding to it.
		/// </summary>
		public List<IapKindForConfig> UnderAgeGateAllowedIAP = new List<IapKindForConfig> {
			IapKindForConfig.CoinPack1,
			IapKindForConfig.CoinPack2,
			IapKindForConfig.CoinPack3,
			IapKindForConfig.Pack1,
			IapKindForConfig.Pack2,
			IapKindForConfig.Pack3
		};

		public string FacebookLink;
		public string InstagramLink;
		public string YouTubeLink;
		public string TwitterLink;

		public int LowMovesHighlight;
		public int AllowExceptionsSuppression;
		public int AllowEndOfContentMessage;

		public int[] Owned3CharactersChanceOfCharacter;
		public int[] Owned3CharactersChanceOfPiece;
		public int[] Owned1or2CharactersChanceOfCharacter;
		public int[] Owned1or2CharactersChanceOfPiece;

		public int AlienRewardsEnabled;
		public int AlienRewardsLevels;
		/// <summary>
		/// Parsed with Enum.Parse, which is case-sensitive and also accepts numeric text.
		/// </summary>
		public City AlienRewardsCity;
		public DateTime AlienRewardsDateStart;
		public DateTime AlienRewardsDateEnd;
		public int AlienRewardsUnlockPolicy;

		/// <summary>
		/// Invoked at the end of every Reload and ReloadConditional, so handlers see the values
		/// after all files or replayed lines have been applied.
		/// </summary>
		public Action OnReload;

		/// <summary>
		/// Type.GetField does not return properties, so this and the properties below cannot be set
		/// from config files and keep their initializers unless code assigns them.
		/// </summary>
		public int SessionHistoryExpireInterval { get; set; } = 14;
		
		/// <summary>
		/// Flag to fully disable personalizing notifications
		/// </summary>
		public bool PersonalizedNotificationsEnabled { get; set; } = true;
		
		/// <summary>
		/// Expire time for local notifications in minutes
		/// </summary>
		public double NotificationExpireMinutes { get; set; } = 30;
		
		/// <summary>
		/// Dismiss count when push will be disabled for specified type
		/// </summary>
		public int DismissCountToDisableNotification { get; set; } = 3;

		// Do not reorder start
		public int RemoveIceCubeBlockerScore = 300;
		/// <summary>
		/// Initializers run before the constructor calls Reload, so these values survive whenever
		/// no file mentions their key.
		/// </summary>
		public int RemoveStickerBlockerScore = 500;
		public int RemoveTrashLv3ItemScore = 200;
		public int RemoveTrashLv2ItemScore = 300;
		public int RemoveTrashLv1ItemScore = 500;
		public int CollectTeblclothScorePreCell = 100;
		public int HitMatchAroundScore = 100;
		public int BerryScore = 100;
		public float DiscountCouponLowerShovelPriceRatio = 0.6f;
		public float DiscountCouponUpperShovelPriceRatio = 0.9f;
		public float DiscountCouponValue = 0.1f;
		public int DiscountCouponDuration = 24 * 60 * 60; // In seconds => Day
		public float BonusTime = 10;

		public float MapScaleMin = 1;
		public float MapScaleMax = 1;
	
		/// <summary>
		/// Obsolete with the error flag, so code that references it fails to build, yet GetField
		/// still finds it and a config line with this key is accepted.
		/// </summary>
		[Obsolete("Obsolete field", true)]
		public int MaxServerAvailableCities = 3;
		public int SocialRequestExpirationTime = 7 * 24 * 60 * 60; // 7 days by default.
		public int GiftExpirationTime = 7 * 24 * 60 * 60; // 7 days by default.
		public int RequestExpirationTime = 7 * 24 * 60 * 60; // 7 days by default.
		public int StartGoldAmount = 5;
		public int ScanGitHistoryDays = 4;
		/// <summary>
		/// Parsed from the literal text each time a Config is constructed.
		/// </summary>
		public BoardItemRatio DefaultBoardItemRatio = Match.BoardItemRatio.Parse("1, 3/2, 2, 3, 4, 5");
		public BoardTrashPeriodRatio DefaultBoardTrashPeriodRatio = Match.BoardTrashPeriodRatio.Parse("1.0, 1.333333, 1.5, 1.666666, 2.0, 2.5");
		public int MinimumGoalMarbleCountOnBoard = 3;

		/// <summary>
		/// Filled by keys made of a City member name followed by BoardItemRatio or
		/// BoardTrashPeriodRatio; each such line sets or overwrites one city's entry, and Reload
		/// never clears these dictionaries.
		/// </summary>
		public Dictionary<City, BoardItemRatio> BoardItemRatio = new Dictionary<City, BoardItemRatio>();
		public Dictionary<City, BoardTrashPeriodRatio> BoardTrashPeriodRatio =	new Dictionary<City, BoardTrashPeriodRatio>();

		public int SessionKeepAliveTimout = 30; // In seconds.
		public int SendCoins = 30;
		public int RevealTapAnimationRewardCoins = 3;
		public int RestoreLivesPrice = 249;
		public int MaxLivesNormal = 5;
		public int MaxLivesLifter = 7;
		// Do not reorder end

		public List<ChestBonusConfig> StarterPackContents = new List<ChestBonusConfig>();
		/// <summary>
		/// IsProductPackActive counts only the value 1 as active; the number in each name is one
		/// higher than the index that method and GetProductPackConfig take.
		/// </summary>
		public int ProductPack1Active = 1;
		public List<ChestBonusConfig> ProductPack1Contents = new List<ChestBonusConfig>();
		public int ProductPack2Active = 1;
		public List<ChestBonusConfig> ProductPack2Contents = new List<ChestBonusConfig>();
		public int ProductPack3Active = 1;
		public List<ChestBonusConfig> ProductPack3Contents = new List<ChestBonusConfig>();
		public int ProductPack4Active = 1;
		public List<ChestBonusConfig> ProductPack4Contents = new List<ChestBonusConfig>();
		public int ProductPack5Active = 1;
		public List<ChestBonusConfig> ProductPack5Contents = new List<ChestBonusConfig>();
		public int ProductPack6Active = 1;
		public List<ChestBonusConfig> ProductPack6Contents = new List<ChestBonusConfig>();
		public int ProductPack7Active = 1;
		public List<ChestBonusConfig> ProductPack7Contents = new List<ChestBonusConfig>();

		public int CheckLocalNoteInterval = 10 * 60 * 1000;            // 10 minutes in milliseconds
		public int CheckLocalNoteIntervalBackground = 30 * 60 * 1000;  // half hour in milliseconds


		public int GiftRequestDaysToLive = 7;
		public int FriendsInRequestList = 5;
		public int ShowRequestsFromSameFriend = 1;
		public int InboxGiftLimit = 50;
		public int InboxRequestLimit = 50;

		public int GameBoxUpdateInterval = 300;                 // 5 minutes in seconds
		public int GameBoxDoNotShowExpirationTimeMoreThanDays = 5 * 365;  // 5 years in days = 1825 days

		/// <summary>
		/// These go through the generic list branch: the value is split on commas and each item
		/// trimmed, so an empty value yields a list holding one empty string.
		/// </summary>
		public List<string> RvReduceTimeRaveIds = new List<string>();
		public List<string> RvContinuePlayingRaveIds = new List<string>();

		public int LivesSharedWithFriendsPerDay = 5;
		public int LivesRequestedFromFriendsPerDay = 5;

		public int FirstRunMainMenuSkipTimeSec = 2;

		public int HitBreakableWallLv1Score = 40;		
		public int HitBreakableWallLv2Score = 20;
		public int HitBreakableWallLv3Score = 20;
		public int ExtraMovesSmallGain = 5;
		public int ExtraMovesMediumGain = 5;
		public int ExtraMovesBigGain = 5;
		public int ExtraMovesSmallPrice = 90;
		public int ExtraMovesMediumPrice = 120;
		public int ExtraMovesBigPrice = 120;
		public int ExtraTimeSmallGain = 15;
		public int ExtraTimeMediumGain = 30;
		public int ExtraTimeBigGain = 45;
		public int ExtraTimeSmallPrice = 199;
		public int ExtraTimeMediumPrice = 299;
		public int ExtraTimeBigPrice = 399;
		public int RewardedVideoExtraMoves = 2;
	
		public int SpeedUpLivesRefillingInMinutes = 5;

		public int LightningLightningPriority = 10;  // max
		public int LightningBombPriority = 9;
		public int LightningLinePriority = 8;
		public int LightningKitePriority = 7;
		public int KiteKitePriority = 6;
		public int KiteBombPriority = 5;
		public int KiteLinePriority = 4;
		public int BombLinePriority = 3;
		public int BombBombPriority = 2;
		public int LineLinePriority = 1; // min

		public int TimesToShowExtraComboHighlight = 5;


		/// <summary>
		/// UnlockInfo values parse through UnlockInfo.TryParse; a value that fails leaves the field
		/// as it was, here UnlockInfo.Always unless a file set it earlier.
		/// </summary>
		public UnlockInfo MysteryBagChainUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagDoubleChainUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagObstacleLv1Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagObstacleLv2Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagObstacleLv3Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagEvilStickerLv2Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagEvilStickerLv3Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagIceCubeUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagDesertUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagGalantineLv1Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagGalantineLv2Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagGalantineLv3Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagTrash1Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagTrash2Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagTrash3Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagTrash4Unlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagVerLineBonusUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagHorLineBonusUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagAreaBombUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagKiteUnlock = UnlockInfo.Always;
		public UnlockInfo MysteryBagLightningUnlock = UnlockInfo.Always;

		public float MysteryBagBlockerSpawnWeight = 1;
		public float MysteryBagBonusSpawnWeight = 3;

		public float MysteryBagChainSpawnWeight = 1;
		public float MysteryBagDoubleChainSpawnWeight = 1;
		public float MysteryBagObstacleLv1SpawnWeight = 1;
		public float MysteryBagObstacleLv2SpawnWeight = 1;
		public float MysteryBagObstacleLv3SpawnWeight = 1;
		public float MysteryBagIceCubeSpawnWeight = 1;
		public float MysteryBagGalantineLv1SpawnWeight = 1;
		public float MysteryBagGalantineLv2SpawnWeight = 1;
		public float MysteryBagGalantineLv3SpawnWeight = 1;
		public float MysteryBagTrash1SpawnWeight = 1;
		public float MysteryBagTrash2SpawnWeight = 1;
		public float MysteryBagTrash3SpawnWeight = 1;
		public float MysteryBagTrash4SpawnWeight = 1;
		
		public float MysteryBagVerLineBonusSpawnWeight = 2;
		public float MysteryBagHorLineBonusSpawnWeight = 2;
		public float MysteryBagAreaBombSpawnWeight = 2;
		public float MysteryBagKiteSpawnWeight = 2;
		public float MysteryBagLightningSpawnWeight = 2;


		public int AchievementWinLevelsTier1Target = 25;
		/// <summary>
		/// A config line replaces a reward list whole; if any comma-separated entry fails
		/// ChestBonusConfig.TryParse, the field becomes an empty list instead of keeping this
		/// default.
		/// </summary>
		public List<ChestBonusConfig> AchievementWinLevelsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 1 }
		};
		public int AchievementWinLevelsTier2Target = 100;
		public List<ChestBonusConfig> AchievementWinLevelsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 3 }
		};
		public int AchievementWinLevelsTier3Target = 300;
		public List<ChestBonusConfig> AchievementWinLevelsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 5 }
		};

		public int AchievementCollectedBatteriesTier1Target = 1000;
		public List<ChestBonusConfig> AchievementCollectedBatteriesTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 20 }
		};
		public int AchievementCollectedBatteriesTier2Target = 10000;
		public List<ChestBonusConfig> AchievementCollectedBatteriesTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 50 }
		};
		public int AchievementCollectedBatteriesTier3Target = 50000;
		public List<ChestBonusConfig> AchievementCollectedBatteriesTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 100 }
		};

		public int AchievementActivatedRocketsTier1Target = 500;
		public List<ChestBonusConfig> AchievementActivatedRocketsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Kites, Amount = 2 }
		};
		public int AchievementActivatedRocketsTier2Target = 1000;
		public List<ChestBonusConfig> AchievementActivatedRocketsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Kites, Amount = 4 }
		};
		public int AchievementActivatedRocketsTier3Target = 5000;
		public List<ChestBonusConfig> AchievementActivatedRocketsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Kites, Amount = 8 }
		};

		public int AchievementActivatedJacksInBoxTier1Target = 1000;
		public List<ChestBonusConfig> AchievementActivatedJacksInBoxTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 1 }
		};
		public int AchievementActivatedJacksInBoxTier2Target = 5000;
		public List<ChestBonusConfig> AchievementActivatedJacksInBoxTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 3 }
		};
		public int AchievementActivatedJacksInBoxTier3Target = 20000;
		public List<ChestBonusConfig> AchievementActivatedJacksInBoxTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 5 }
		};

		public int AchievementActivatedBallsTier1Target = 1000;
		public List<ChestBonusConfig> AchievementActivatedBallsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 2 }
		};
		public int AchievementActivatedBallsTier2Target = 5000;
		public List<ChestBonusConfig> AchievementActivatedBallsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 4 }
		};
		public int AchievementActivatedBallsTier3Target = 20000;
		public List<ChestBonusConfig> AchievementActivatedBallsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Energy, Amount = 8 }
		};

		public int AchievementActivatedDiscoBallsTier1Target = 100;
		public List<ChestBonusConfig> AchievementActivatedDiscoBallsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 1 }
		};
		public int AchievementActivatedDiscoBallsTier2Target = 2000;
		public List<ChestBonusConfig> AchievementActivatedDiscoBallsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 2 }
		};
		public int AchievementActivatedDiscoBallsTier3Target = 5000;
		public List<ChestBonusConfig> AchievementActivatedDiscoBallsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 1 }
		};

		public int AchievementCompletedPlaysetsTier1Target = 3;
		public List<ChestBonusConfig> AchievementCompletedPlaysetsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 50 }
		};
		public int AchievementCompletedPlaysetsTier2Target = 10;
		public List<ChestBonusConfig> AchievementCompletedPlaysetsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 500 }
		};
		public int AchievementCompletedPlaysetsTier3Target = 50;
		public List<ChestBonusConfig> AchievementCompletedPlaysetsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 1000 }
		};

		public int AchievementDroppedJacksTier1Target = 30;
		public List<ChestBonusConfig> AchievementDroppedJacksTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Wind, Amount = 1 }
		};
		public int AchievementDroppedJacksTier2Target = 100;
		public List<ChestBonusConfig> AchievementDroppedJacksTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Wind, Amount = 2 }
		};
		public int AchievementDroppedJacksTier3Target = 200;
		public List<ChestBonusConfig> AchievementDroppedJacksTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Wind, Amount = 3 }
		};

		public int AchievementClearedBubbleWrapsTier1Target = 3000;
		public List<ChestBonusConfig> AchievementClearedBubbleWrapsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Shuffle, Amount = 1 }
		};
		public int AchievementClearedBubbleWrapsTier2Target = 10000;
		public List<ChestBonusConfig> AchievementClearedBubbleWrapsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Shuffle, Amount = 2 }
		};
		public int AchievementClearedBubbleWrapsTier3Target = 30000;
		public List<ChestBonusConfig> AchievementClearedBubbleWrapsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Shuffle, Amount = 3 }
		};

		public int AchievementDroppedMarblesTier1Target = 300;
		public List<ChestBonusConfig> AchievementDroppedMarblesTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 50 }
		};
		public int AchievementDroppedMarblesTier2Target = 1000;
		public List<ChestBonusConfig> AchievementDroppedMarblesTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 100 }
		};
		public int AchievementDroppedMarblesTier3Target = 5000;
		public List<ChestBonusConfig> AchievementDroppedMarblesTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 200 }
		};

		public int AchievementDroppedUFOsTier1Target = 150;
		public List<ChestBonusConfig> AchievementDroppedUFOsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 100 }
		};
		public int AchievementDroppedUFOsTier2Target = 3000;
		public List<ChestBonusConfig> AchievementDroppedUFOsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 300 }
		};
		public int AchievementDroppedUFOsTier3Target = 10000;
		public List<ChestBonusConfig> AchievementDroppedUFOsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 500 }
		};

		public int AchievementClearedSlimesTier1Target = 1500;
		public List<ChestBonusConfig> AchievementClearedSlimesTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 1 }
		};
		public int AchievementClearedSlimesTier2Target = 5000;
		public List<ChestBonusConfig> AchievementClearedSlimesTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 2 }
		};
		public int AchievementClearedSlimesTier3Target = 10000;
		public List<ChestBonusConfig> AchievementClearedSlimesTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 3 }
		};

		public int AchievementGotScoreInTotalTier1Target = 250000;
		public List<ChestBonusConfig> AchievementGotScoreInTotalTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 2 }
		};
		public int AchievementGotScoreInTotalTier2Target = 3000000;
		public List<ChestBonusConfig> AchievementGotScoreInTotalTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 4 }
		};
		public int AchievementGotScoreInTotalTier3Target = 10000000;
		public List<ChestBonusConfig> AchievementGotScoreInTotalTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Lightning, Amount = 6 }
		};

		public int AchievementCombinedTwoBonusesTimesTier1Target = 100;
		public List<ChestBonusConfig> AchievementCombinedTwoBonusesTimesTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.InfiniteLives, Amount = 10 }
		};
		public int AchievementCombinedTwoBonusesTimesTier2Target = 1000;
		public List<ChestBonusConfig> AchievementCombinedTwoBonusesTimesTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.InfiniteLives, Amount = 45 }
		};
		public int AchievementCombinedTwoBonusesTimesTier3Target = 10000;
		public List<ChestBonusConfig> AchievementCombinedTwoBonusesTimesTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.InfiniteLives, Amount = 60 }
		};

		public int AchievementCollectedGiftChestsTier1Target = 4;
		public List<ChestBonusConfig> AchievementCollectedGiftChestsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 20 }
		};
		public int AchievementCollectedGiftChestsTier2Target = 10;
		public List<ChestBonusConfig> AchievementCollectedGiftChestsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 50 }
		};
		public int AchievementCollectedGiftChestsTier3Target = 25;
		public List<ChestBonusConfig> AchievementCollectedGiftChestsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 100 }
		};

		public int AchievementFoundMapAnimationsTier1Target = 5;
		public List<ChestBonusConfig> AchievementFoundMapAnimationsTier1Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Shuffle, Amount = 1 }
		};
		public int AchievementFoundMapAnimationsTier2Target = 50;
		public List<ChestBonusConfig> AchievementFoundMapAnimationsTier2Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Shuffle, Amount = 2 }
		};
		public int AchievementFoundMapAnimationsTier3Target = 150;
		public List<ChestBonusConfig> AchievementFoundMapAnimationsTier3Reward = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Shuffle, Amount = 3 }
		};

		public int CoppaAge = 16;
		/// <summary>
		/// Filled by the generic list branch; names that fail Enum.Parse are reported and dropped
		/// while the rest keep their order.
		/// </summary>
		public List<City> CityOrder = new List<City>();

		public int MovesLeftForPowerUpHelper = 2;
		public int WoodyReactsToLowMoves = 3;
		public int LocalNotificationsConfirmationShowOnLevel = 12;
		public int LocalNotificationsConfirmationPeriod = 40;

		public int ComfortableFPS = 45;

		public float FlyingAnimationSpeedFactor = 1;
		public int NumLevelsToApplyFlyingAnimationSpeedFactor = 5;

		public List<ChestBonusConfig> AlienRewardsContents = new List<ChestBonusConfig> {
			new ChestBonusConfig { Type = ChestBonusType.Coins, Amount = 500 },
			new ChestBonusConfig { Type = ChestBonusType.Wind, Amount = 1 },
			new ChestBonusConfig { Type = ChestBonusType.Shovel, Amount = 1 },
			new ChestBonusConfig { Type = ChestBonusType.Shuffle, Amount = 1 },
			new ChestBonusConfig { Type = ChestBonusType.InfiniteLives, Amount = 60 }
		};

		/// <summary>
		/// Words that may stand alone on a line without a colon; any other colon-less line is
		/// reported as a syntax error and skipped.
		/// </summary>
		private static readonly string[] keywords = { "ABTestEnd" };

		/// <summary>
		/// Field initializers have already run, so loading only overrides those defaults.
		/// </summary>
		public Config()
		{
			Reload();
		}

		/// <summary>
		/// Reapplies the split-test lines buffered by the last Reload for the group ABTesting
		/// reports now, without reading any file. Values set earlier by another group's lines stay
		/// unless the new group's section sets the same keys.
		/// </summary>
		public void ReloadConditional()
		{
			LoadConditionalParameters();
			OnReload.SafeInvoke();
		}

		/// <summary>
		/// Each assignment replaces the previous value, so the last file naming a key wins, except
		/// that buffered split-test lines are replayed after every stream and so end up on top of
		/// plain lines.
		/// </summary>
		public void Reload(bool onlyLocal = false)
		{
			// The cohort table is kept across the streams of one Reload, so split-test sections
			// from files loaded earlier in Reload are replayed together with each stream's.
			cohortParameters = new Dictionary<ABTests, Dictionary<ABTestGroup, List<string>>>();
			// With cheats on, the order is Config.txt, Config.Android.txt, Config.Google.txt,
			// Config.QA.txt, then the same four variants for PromoConfig, ABConfig and
			// TechnicalConfig.
			foreach (var baseFileName in new[] { "Config", "PromoConfig", "ABConfig", "TechnicalConfig" })
			{
				TryLoad(baseFileName + ".txt", onlyLocal);
				foreach (var platformSuffix in GetActivePlatformSuffixes())
				{
					TryLoad(baseFileName + platformSuffix + ".txt", onlyLocal);
				}
				if (Globals.CheatsEnabled)
					TryLoad(baseFileName + ".QA.txt", onlyLocal);
			}
			OnReload.SafeInvoke();
		}

		private void TryLoad(string fileName, bool onlyLocal = false)
		{
			// The manager may return several files for one name, or none; each is opened and
			// parsed in list order.
			var fileList = CfgManager.GetConfigFileNames(fileName, onlyLocal);
			foreach (var file in fileList)
			{
				// The using block closes the stream even when parsing throws.
				using (var stream = CfgManager.OpenConfigFileRead(file, onlyLocal))
					Load(stream);
			}
		}

		private string[] GetActivePlatformSuffixes()
		{
			// A fixed list; files for other platform suffixes are never requested.
			return new[] {
				".Android",
				".Google",
			};
		}

		/// <summary>
		/// For each registered test that has buffered lines, replays the lines of the group the
		/// user is in now; they go through LoadLine with line number -1, so their error messages
		/// show -1.
		/// </summary>
		private void LoadConditionalParameters()
		{
			// Set at the start of each Reload, so it is null only before the first Reload has
			// begun.
			if (cohortParameters != null)
			{
				var testIds = ABTesting.GetRegisteredTestIds();
				foreach (var testId in testIds)
				{
					if (cohortParameters.ContainsKey(testId))
					{
						var parameters = cohortParameters[testId];
						var group = ABTesting.GetGroup(testId, this);
						// A group with no section in the files is skipped, even when other groups
						// of the same test have one.
						List<string> groupLines;
						if (!parameters.TryGetValue(group, out groupLines))
							continue;
						foreach (var line in groupLines)
						{
							// Stored lines are already free of comments and trimmed, so they are
							// split again exactly as Load split them.
							var keyValue = line.Split(new[] { ':' }, 2);
							LoadLine(this, -1, keyValue, line);
						}
					}
				}
			}
		}
		/// <summary>
		/// Per test and group, the raw lines seen between ABTestStart and ABTestEnd, in file order;
		/// shared by all streams of one Reload and replaced by the next one.
		/// </summary>
		private Dictionary<ABTests, Dictionary<ABTestGroup, List<string>>> cohortParameters;

		/// <summary>
		/// Reads one stream line by line; TimeRange and the split-test markers change how the
		/// following lines are handled, and both states are local, so they reset for the next file.
		/// </summary>
		private void Load(Stream stream)
		{
			// Server time, not the user's clock, decides whether a TimeRange window is open.
			var now = TimeServer.GetTime(useUserTime: false);
			var timeRangeFilter = false;
			List<(ABTests testId, ABTestGroup group)> testConfig = null;
			
			using (var reader = new StreamReader(stream))
			{
				var lineNum = 0;
				while (true)
				{
					lineNum++;
					var line = reader.ReadLine();
					if (line == null)
						break;
					// Everything from the first "//" on is dropped wherever it appears, e.g. "Key:
					// 5 // note" becomes "Key: 5".
					int commentPos = line.IndexOf("//");
					if (commentPos >= 0)
						line = line.Substring(0, commentPos);
					line = line.Trim();
					if (line.Length == 0)
						continue;
					// Splits at the first colon only, so "Key: a:b" gives key "Key" and value "
					// a:b". LoadLine receives the key part untrimmed, so "Key : 1" looks up a
					// field named "Key " and is reported as invalid.
					var keyValue = line.Split(new[] { ':' }, 2);
					if (keyValue.Length != 2)
					{
						// A keyword alone, such as "ABTestEnd", passes with a one-element array,
						// so only branches that never read keyValue[1] may handle it.
						if (!(keyValue.Length == 1 && keywords.Contains(keyValue[0])))
						{
							Console.WriteLine("Config syntax error at line {0} ({1})", lineNum, line);
							continue;
						}
					}
					var key = keyValue[0].Trim();

					// The value parses as CityUnlockRange; an unparsable range is reported and
					// leaves the current filter state unchanged.
					if (key == "TimeRange")
					{
						CityUnlockRange range;
						if (!CityUnlockRange.TryParse(keyValue[1].Trim(), out range))
						{
							Console.WriteLine("Invalid value for property \"{2}\" at line {0} ({1})", lineNum, line, key);
							continue;
						}
						// Both ends are inclusive: while now is before Begin or after End, the
						// following lines are skipped until another TimeRange line reopens the
						// window.
						timeRangeFilter = now < range.Begin || now > range.End;
					}

					// While a window is closed every line is skipped, ABTestStart and ABTestEnd
					// included, so any open split-test block stays open across that stretch.
					if (!timeRangeFilter)
					{
						// The value lists test/group pairs separated by commas; lines up to
						// ABTestEnd are buffered for every listed pair instead of being applied.
						if (key == "ABTestStart")
						{
							List<ABTestingConfig> abTestingConfigs;
							if (!TryParseABTestList(keyValue[1].Trim(), out abTestingConfigs))
							{
								Console.WriteLine("Invalid value(s) for char array property \"{2}\" at line {0} ({1})\nUse following syntax for array definition:\nArrayName: value1, value2, value3", lineNum, line, key);
								// A list that fails to parse stops reading this stream, so no line
								// after it in the file is read.
								return;
							}
							// A second ABTestStart before ABTestEnd replaces the current pairs;
							// blocks do not nest.
							testConfig = abTestingConfigs.Select(c => (c.Test, c.Group)).ToList();
						}
						else if (key == "ABTestEnd")
						{
							if (testConfig != null)
							{
								foreach (var conditionalConfig in testConfig)
								{
									// Entries are created even for an empty block, so the test and
									// group are recorded in the table.
									EnsureCohortParametersForTestGroup(conditionalConfig.testId, conditionalConfig.group);
								}
							}
							// From here on, lines are applied directly again.
							testConfig = null;
						}
						else
						{
							if (testConfig != null)
							{
								foreach (var (testId, testGroup) in testConfig)
								{
									EnsureCohortParametersForTestGroup(testId, testGroup);
									// One block can feed several groups of several tests. Keys are
									// not checked here; a bad key shows up only at replay, with
									// line number -1.
									cohortParameters[testId][testGroup].Add(line);
								}
							}
							else
							{
								// A plain line is applied at once with its real line number.
								LoadLine(this, lineNum, keyValue, line);
							}
						}
					}
				}
			}

			// Runs after every stream, so split-test values are reapplied on top of that file's
			// plain values.
			LoadConditionalParameters();
		}

		/// <summary>
		/// Creates whichever level of the table is missing; calling it again for the same pair
		/// leaves the existing list untouched.
		/// </summary>
		private void EnsureCohortParametersForTestGroup(ABTests test, ABTestGroup group)
		{
			if (!cohortParameters.ContainsKey(test))
			{
				cohortParameters.Add(test, new Dictionary<ABTestGroup, List<string>>());
			}
			if (!cohortParameters[test].ContainsKey(group))
			{
				cohortParameters[test].Add(group, new List<string>());
			}
		}

		/// <summary>
		/// Applies one key/value pair: per-city ratio keys are checked first, then the field is
		/// found and its type tried against a fixed sequence of branches, the first match parsing,
		/// assigning and returning. Failed parses print a message and leave the field as it was,
		/// except chest bonus lists, which become empty.
		/// </summary>
		static void LoadLine(Config config, int lineNum, string[] keyValue, string line)
		{
			if (line.Length == 0)
			{
				return;
			}
			var key = keyValue[0];
			const string boardItemRatioSuffix = "BoardItemRatio";
			const string boardTrashPeriodRatioSuffix = "BoardTrashPeriodRatio";
			const string underAgeGatePrefix = "UnderAgeGate";
			City city;
			BoardItemRatio cityBoardItemRatio;
			BoardTrashPeriodRatio cityBoardTrashPeriodRatio;

			// A key whose prefix before "BoardItemRatio" parses as a City stores that city's
			// ratio; if the prefix is not a City name, the key falls through to the ordinary field
			// lookup below. The value is passed untrimmed.
			if (key.EndsWith(boardItemRatioSuffix) &&
				Toolbox.TryParseEnum(key.Substring(0, key.Length - boardItemRatioSuffix.Length), out city))
			{
				if (Match.BoardItemRatio.TryParse(keyValue[1], out cityBoardItemRatio))
				{
					config.BoardItemRatio[city] = cityBoardItemRatio;
				}
				else
				{
					Console.WriteLine("Invalid value for property \"{2}\" at line {0} ({1})", lineNum, line, key);
				}
				return;
			}

			// The same scheme applies to per-city trash period ratios.
			if (key.EndsWith(boardTrashPeriodRatioSuffix) &&
				Toolbox.TryParseEnum(key.Substring(0, key.Length - boardTrashPeriodRatioSuffix.Length), out city))
			{
				if (Match.BoardTrashPeriodRatio.TryParse(keyValue[1], out cityBoardTrashPeriodRatio))
				{
					config.BoardTrashPeriodRatio[city] = cityBoardTrashPeriodRatio;
				}
				else
				{
					Console.WriteLine("Invalid value for property \"{2}\" at line {0} ({1})", lineNum, line, key);
				}
				return;
			}

			// Exact, case-sensitive match against public fields only.
			FieldInfo fieldInfo = typeof(Config).GetField(key);
			if (fieldInfo == null)
			{
				Console.WriteLine("Invalid property \"{2}\" at line {0} ({1})", lineNum, line, key);
				return;
			}

			// For bool fields only the exact text "Allow", after trimming, gives true; any other
			// text gives false. IAP lists use the generic list parser, which drops names that fail
			// Enum.Parse.
			if (key.StartsWith(underAgeGatePrefix))
			{
				if (fieldInfo.FieldType == typeof(bool))
				{
					var isAllowed = keyValue[1].Trim() == "Allow";
					fieldInfo.SetValue(config, isAllowed);
				}
				else if (fieldInfo.FieldType == typeof(List<IapKindForConfig>))
				{
					var iapList = ParseGenericList(keyValue[1], typeof(IapKindForConfig), lineNum, line, key);
					fieldInfo.SetValue(config, iapList);
				}
			}

			if (fieldInfo.FieldType == typeof(int))
			{
				int result;
				// A plain integer is tried first, then the time notation TryParseTime understands,
				// written "0d 0h 0m 0s" per the message below; e.g. "250" gives 250. int.TryParse
				// here uses the current culture.
				if (!int.TryParse(keyValue[1].Trim(), out result) && !Toolbox.TryParseTime(keyValue[1].Trim(), out result))
				{
					Console.WriteLine("Invalid value for integer property \"{2}\" at line {0} ({1})", lineNum, line, key);
					Console.WriteLine("(Use 0d 0h 0m 0s format for time-based properties)");
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			// Invariant culture: "0.6" parses on every device locale while "0,6" fails;
			// NumberStyles.Float allows a sign, an exponent and surrounding spaces but no
			// thousands separators.
			if (fieldInfo.FieldType == typeof(float))
			{
				float value;
				if (!float.TryParse(
						keyValue[1].Trim(), 
						NumberStyles.Float, 
						CultureInfo.InvariantCulture, 
						out value))
				{
					Console.WriteLine("Invalid value for float property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, value);
				return;
			}
			
			// Invariant culture with AdjustToUniversal, so a value carrying an offset is stored
			// converted to UTC.
			if (fieldInfo.FieldType == typeof(DateTime))
			{
				DateTime value;
				if (
					!DateTime.TryParse(
						keyValue[1].Trim(),
						CultureInfo.InvariantCulture, 
						DateTimeStyles.AdjustToUniversal,
						out value))
				{
					Console.WriteLine("Invalid value for DateTime property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, value);
				return;
			}

			// Enum.Parse is case-sensitive and accepts numeric text too; a name it rejects with
			// ArgumentException is reported and the field keeps its value.
			if (fieldInfo.FieldType.IsEnum)
			{
				try
				{
					fieldInfo.SetValue(config, Enum.Parse(fieldInfo.FieldType, keyValue[1].Trim()));
				}
				catch (ArgumentException)
				{
					Console.WriteLine("Invalid value for {3} property \"{2}\" at line {0} ({1})", lineNum, line, key, fieldInfo.FieldType.Name);
				}
				return;
			}

			if (fieldInfo.FieldType == typeof(char[]))
			{
				char[] result;
				if (!Toolbox.TryParseCharArray(keyValue[1].Trim(), out result))
				{
					Console.WriteLine("Invalid value(s) for integer array property \"{2}\" at line {0} ({1})", lineNum, line, key);
					Console.WriteLine("Use following syntax for array definition:");
					Console.WriteLine("ArrayName: value1, value2, value3");
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			// The whole remainder after the first colon, trimmed, so inner spaces and further
			// colons are kept.
			if (fieldInfo.FieldType == typeof(string))
			{
				var result = keyValue[1].Trim();
				fieldInfo.SetValue(config, result);
				return;
			}

			// Comma-separated integers such as "100, 250, 500"; a list that fails keeps the
			// previous array.
			if (fieldInfo.FieldType == typeof(int[]))
			{
				int[] result;
				if (!Toolbox.TryParseIntArray(keyValue[1].Trim(), out result))
				{
					Console.WriteLine("Invalid value(s) for integer array property \"{2}\" at line {0} ({1})", lineNum, line, key);
					Console.WriteLine("Use following syntax for array definition:");
					Console.WriteLine("ArrayName: value1, value2, value3");
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			if (fieldInfo.FieldType == typeof(float[]))
			{
				float[] result;
				if (!Toolbox.TryParseFloatArray(keyValue[1].Trim(), out result))
				{
					Console.WriteLine("Invalid value(s) for float array property \"{2}\" at line {0} ({1})", lineNum, line, key);
					Console.WriteLine("Use following syntax for array definition:");
					Console.WriteLine("ArrayName: value1, value2, value3");
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}

			if (fieldInfo.FieldType == typeof(ShopDeal))
			{
				ShopDeal result;
				if (!ShopDeal.TryParse(keyValue[1].Trim(), out result))
				{
					Console.WriteLine("Invalid value for shop deal property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			
			// All-or-nothing: one bad entry makes the whole field an empty list, and this message
			// names neither the key nor the line.
			if (fieldInfo.FieldType == typeof(List<ChestBonusConfig>))
			{
				var result = TryParseChestBonusList(keyValue[1].Trim());
				if (result == null)
				{
					Console.WriteLine("Invalid syntax for chest bonus list property");
					result = new List<ChestBonusConfig>();
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			if (fieldInfo.FieldType == typeof(CityUnlockRange))
			{
				CityUnlockRange result;
				if (!CityUnlockRange.TryParse(keyValue[1].Trim(), out result))
				{
					Console.WriteLine("Invalid value for city unlock range property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			if (fieldInfo.FieldType == typeof(BoardItemRatio))
			{
				BoardItemRatio result;
				// The value is passed without trimming, as in the per-city ratio branches.
				if (!Match.BoardItemRatio.TryParse(keyValue[1], out result))
				{
					Console.WriteLine("Invalid value for property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			if (fieldInfo.FieldType == typeof(BoardTrashPeriodRatio))
			{
				BoardTrashPeriodRatio result;
				if (!Match.BoardTrashPeriodRatio.TryParse(keyValue[1], out result))
				{
					Console.WriteLine("Invalid value for property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}

			if (fieldInfo.FieldType == typeof(ChestBonusConfig))
			{
				ChestBonusConfig result;
				
				if (!ChestBonusConfig.TryParse(keyValue[1], out result))
				{
					Console.WriteLine("Invalid value for property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			if (fieldInfo.FieldType == typeof(UnlockInfo))
			{
				UnlockInfo result;
				if (!UnlockInfo.TryParse(keyValue[1], out result))
				{
					Console.WriteLine("Invalid value for property \"{2}\" at line {0} ({1})", lineNum, line, key);
					return;
				}
				fieldInfo.SetValue(config, result);
				return;
			}
			
			
			// Reached only by types none of the branches above handled; covers generic lists such
			// as List<string> and List<City>, taking the element type from IList<T>. Arrays of
			// other element types are not generic types, so they reach the unsupported message.
			if (fieldInfo.FieldType.GetInterfaces()
				.Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)))
			{
				if (fieldInfo.FieldType.IsGenericType)
				{
					// For List<T> exactly one implemented interface matches, so the field is set
					// once.
					foreach (var i in fieldInfo.FieldType.GetInterfaces())
					{
						if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
						{
							var genericType = i.GetGenericArguments().First();
							fieldInfo.SetValue(config, ParseGenericList(keyValue[1].Trim(), genericType, lineNum, line, key));
						}
					}
					
					return;
				}
			}

			Console.WriteLine("Unsupported property type for {0}: {1}", key, fieldInfo.FieldType.Name);
		}

		/// <summary>
		/// Builds a List&lt;T&gt; for the runtime type t, splits on commas, trims each item, adds
		/// those ParseType accepts and reports the rest, so "A, Bad, C" yields two items. An empty
		/// value yields one empty item for strings and none for enums.
		/// </summary>
		private static IList ParseGenericList(string s, Type t, int lineNum, string line, string key)
		{
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t));
			
			foreach (var item in s.Split(',').Select(i => i.Trim()))
			{
				try
				{
					list.Add(ParseType(item, t));
				}
				catch (ArgumentException)
				{
					Console.WriteLine("Invalid value for {3} property \"{2}\" at line {0} ({1})", lineNum, line, key, t.Name);
				}
			}

			return list;
		}

		/// <summary>
		/// Enum.Parse throws ArgumentException for unknown names, which ParseGenericList catches;
		/// the NotImplementedException thrown for other types is not caught there.
		/// </summary>
		private static object ParseType(string item, Type t)
		{
			if (t.IsEnum)
			{
				return Enum.Parse(t, item);
			}

			if (t == typeof(string))
			{
				return item;
			}
			
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Returns all entries in order, or null as soon as one fails; an empty string becomes a
		/// single empty entry handed to ChestBonusConfig.TryParse.
		/// </summary>
		public static List<ChestBonusConfig> TryParseChestBonusList(string s)
		{
			var result = new List<ChestBonusConfig>();
			foreach (var i in s.Split(',').Select(i => i.Trim()))
			{
				ChestBonusConfig cb;
				if (ChestBonusConfig.TryParse(i, out cb))
				{
					result.Add(cb);
				}
				else
				{
					return null;
				}
			}

			return result;
		}
		
		/// <summary>
		/// Same all-or-nothing contract, reporting failure through the return value and leaving the
		/// out list null.
		/// </summary>
		public static bool TryParseABTestList(string s, out List<ABTestingConfig> abTestConfigList)
		{
			var result = new List<ABTestingConfig>();
			abTestConfigList = null;
			foreach (var i in s.Split(',').Select(i => i.Trim()))
			{
				ABTestingConfig abTestingConfig;
				if (ABTestingConfig.TryParse(i, out abTestingConfig))
				{
					result.Add(abTestingConfig);
				}
				else
				{
					return false;
				}
			}

			abTestConfigList = result;
			return true;
		}

		/// <summary>
		/// goldBunch 0 returns 0 with no hard-level bonus; 1 to 3 index the tier triple, e.g.
		/// goldBunch 2 in group B with isHardLevelReward true returns GoldRewardTier2B +
		/// HardLevelReward. Any other value throws.
		/// </summary>
		public int GetCoins(int goldBunch, bool isHardLevelReward = false)
		{
			// The plain tier values serve every group other than B and C.
			var goldPayouts = new int[] { GoldRewardTier1, GoldRewardTier2, GoldRewardTier3 };
			if (ABTesting.GetGroup(ABTests.TierPayouts, this) == ABTestGroup.B) {
				goldPayouts = new int[] { GoldRewardTier1B, GoldRewardTier2B, GoldRewardTier3B };
			} else if (ABTesting.GetGroup(ABTests.TierPayouts, this) == ABTestGroup.C) {
				goldPayouts = new int[] { GoldRewardTier1C, GoldRewardTier2C, GoldRewardTier3C };
			}

			var hardLevelReward = isHardLevelReward ? HardLevelReward : 0;
				
			switch (goldBunch)
			{
				case 0: return 0;
				case 1:
				case 2:
				case 3: return goldPayouts[goldBunch - 1] + hardLevelReward;
				default: throw new ArgumentOutOfRangeException(string.Format("Not defined coins for gold bunch {0}", goldBunch));
			}
		}

		/// <summary>
		/// Tier -1 means no cooldown; tiers 0 to 5 read PayerCooldownTier1 to Tier6 as seconds, so
		/// tier 2 returns TimeSpan.FromSeconds(PayerCooldownTier3).
		/// </summary>
		public TimeSpan GetPayerCooldown(int tier)
		{
			switch (tier)
			{
				case -1: return new TimeSpan();
				case 0: return TimeSpan.FromSeconds(PayerCooldownTier1);
				case 1: return TimeSpan.FromSeconds(PayerCooldownTier2);
				case 2: return TimeSpan.FromSeconds(PayerCooldownTier3);
				case 3: return TimeSpan.FromSeconds(PayerCooldownTier4);
				case 4: return TimeSpan.FromSeconds(PayerCooldownTier5);
				case 5: return TimeSpan.FromSeconds(PayerCooldownTier6);
				default: throw new ArgumentOutOfRangeException(string.Format("Not defined payer cooldown for tier {0}", tier));
			}
		}

		/// <summary>
		/// Returns a coupon value as a fraction of a price: DiscountCouponValue by default or, when
		/// gold sits between the lower and upper ratio of the first shovel price, the fraction of
		/// that price the player lacks. The result is rounded up to the next multiple of 0.1.
		/// </summary>
		public float CalcDiscountCouponValue(int gold)
		{
			var ret = DiscountCouponValue;

			var shovelPrice = UpgradeShovelPackPrices[0];
			// With shovel price 100 and ratios 0.6 and 0.9, gold 75 lies in [60, 90), so ret
			// becomes 25/100 = 0.25; gold 50 or 90 keeps the default.
			if (gold >= shovelPrice * DiscountCouponLowerShovelPriceRatio && gold < shovelPrice * DiscountCouponUpperShovelPriceRatio)
				ret = (shovelPrice - gold) / (float)shovelPrice;

			// Rounding trace: 0.25 gives 25, 25 % 10 = 5, 25 + 10 - 5 = 30, so 0.30; a value
			// already on a multiple of ten, such as 0.10, stays 0.10.
			var rounded = (ret * 100).Ceiling();
			ret = (((((rounded % 10) == 0) ? rounded : rounded + 10 - (rounded % 10))) / 100.0f);

			return ret;
		}

		/// <summary>
		/// Index 0 to 6 maps to ProductPack1Contents to ProductPack7Contents and returns that
		/// stored list itself; any other index throws InvalidOperationException.
		/// </summary>
		public List<ChestBonusConfig> GetProductPackConfig(int packIndex)
		{
			switch (packIndex)
			{
				case 0:
					return ProductPack1Contents;
				case 1:
					return ProductPack2Contents;
				case 2:
					return ProductPack3Contents;
				case 3:
					return ProductPack4Contents;
				case 4:
					return ProductPack5Contents;
				case 5:
					return ProductPack6Contents;
				case 6:
					return ProductPack7Contents;
			}

			throw new InvalidOperationException(
				string.Format("invalid product pack index {0}", packIndex));
		}

		/// <summary>
		/// Same 0-based mapping as GetProductPackConfig; only the value 1 counts as active, and
		/// other indexes throw.
		/// </summary>
		public bool IsProductPackActive(int packIndex)
		{
			switch (packIndex)
			{
				case 0:
					return ProductPack1Active == 1;
				case 1:
					return ProductPack2Active == 1;
				case 2:
					return ProductPack3Active == 1;
				case 3:
					return ProductPack4Active == 1;
				case 4:
					return ProductPack5Active == 1;
				case 5:
					return ProductPack6Active == 1;
				case 6:
					return ProductPack7Active == 1;
			}

			throw new InvalidOperationException(
				string.Format("invalid product pack index {0}", packIndex));
		}

		/// <summary>
		/// Coin packs are listed 1-based, so index 0 counts as active when the active list contains
		/// 1.
		/// </summary>
		public bool IsCoinPackActive(int packIndex)
		{
			return The.Config.ShopActiveCoinPacks.Contains(packIndex + 1);
		}

		/// <summary>
		/// Only ReduceTime and ContinuePlaying are mapped; any other location throws
		/// ArgumentOutOfRangeException, here and in the three methods below.
		/// </summary>
		public bool IsAdVideoLocationEnabled(VideoAdManager.VideoLocation location)
		{
			switch (location)
			{
				case VideoAdManager.VideoLocation.ReduceTime:
					return RvReduceTimeEnabled == 1;
				case VideoAdManager.VideoLocation.ContinuePlaying:
					return RvContinuePlayingEnabled == 1;
			}
			throw new ArgumentOutOfRangeException(nameof(location), location, null);
		}

		public int GetAdVideoCooldown(VideoAdManager.VideoLocation location)
		{
			switch (location)
			{
				case VideoAdManager.VideoLocation.ReduceTime:
					return RvReduceTimeCooldown;
				case VideoAdManager.VideoLocation.ContinuePlaying:
					return RvContinuePlayingCooldown;
			}
			throw new ArgumentOutOfRangeException(nameof(location), location, null);
		}

		public int GetAdVideoMinLevelPlayed(VideoAdManager.VideoLocation location)
		{
			switch (location)
			{
				case VideoAdManager.VideoLocation.ReduceTime:
					return RvReduceTimeMinLevelPlayed;
				case VideoAdManager.VideoLocation.ContinuePlaying:
					return RvContinuePlayingMinLevelPlayed;
			}
			throw new ArgumentOutOfRangeException(nameof(location), location, null);
		}

		/// <summary>
		/// A strict-scope value of 1 limits the video to users whose raveId is in that location's
		/// list; any other value returns true without looking at the list.
		/// </summary>
		public bool IsAdVideoAvailableForUser(VideoAdManager.VideoLocation location, string raveId)
		{
			switch (location)
			{
				case VideoAdManager.VideoLocation.ReduceTime:
					return RvVideoReduceTimeStrictScope != 1 || RvReduceTimeRaveIds.Contains(raveId);
				case VideoAdManager.VideoLocation.ContinuePlaying:
					return RvContinuePlayingStrictScope != 1 || RvContinuePlayingRaveIds.Contains(raveId);
			}
			throw new ArgumentOutOfRangeException(nameof(location), location, null);
		}

	}
}
