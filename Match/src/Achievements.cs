/*
 * Holds the Play Games achievement ids, grouped into city coin sets, and a serializable record of
 * gameplay counters. AchievementsData keeps a triple per statistic: a running count, a last-seen
 * count and a tier. In this code only OnLevelCompleted writes to that record, adding a won level's
 * summary totals to the running counts. The static Achievements class and AchievementsData share
 * no state; the id tables are plain static arrays read by index.
 */
using Match.Analytics.Types;
using Match.ScreensAndDialogs;
using Yuzu;

namespace Match
{
    /// <summary>
    /// Static container for achievement id constants and the per-city coin id tables; it holds no
    /// per-player state.
    /// </summary>
    public static class Achievements
    {
        #region migration
        /// <summary>
        /// Play Games achievement ids
        /// </summary>
        public const string ResourceMagnateAchievementId = "worldsagaF2P10_resourcemagnate";
        public const string BrokerAchievementId = "worldsagaF2P10_broker";
        public const string PrivateJetAchievementId = "worldsagaF2P10_privatejet";

        private const int ResolveRequestCode = 9001;

        public static void Initialize()
        {
        }

        public static void Connect()
        {
        }

        public static void ReportAchievement(string achievementId, float progress = 100f)
        {
        }

        public static void ResetAchievements()
        {
        }

        /// <summary>
        /// Entries follow the numbering in their trailing comments, so index 0 is coin 01 and index
        /// 11 is coin 12; inserting or removing an entry shifts the id of every later coin.
        /// </summary>
        public static string[] SydneyCoinAchievementsIds = new string[]
        {
            "worldsagaF2P10_maritimebell", // 01 Maritime Bell
            "worldsagaF2P10_chinatown", // 02 Chinatown Ornamental Gate
            "worldsagaF2P10_royal", // 03 Royal Botanic Garden
            "worldsagaF2P10_flyinghigh", // 04 Flying High
            "worldsagaF2P10_regent", // 05 Regent Bird
            "worldsagaF2P10_codex", // 06 Codex Formatum
            "worldsagaF2P10_goldenwattle", // 07 Golden Wattle
            "worldsagaF2P10_officer", // 08 Officer of the Order of Australia
            "worldsagaF2P10_flagkeeper", // 09 Flagkeeper
            "worldsagaF2P10_setsails", // 10 Set Sails
            "worldsagaF2P10_stargazer", // 11 Stargazer
            "worldsagaF2P10_connectingshores" // 12 Connecting Shores
        };

        public static string[] TokyoCoinAchievementsIds = new string[]
        {
            "worldsagaF2P10_latebloomer", // 01 Late Bloomer
            "worldsagaF2P10_spiritualseeker", // 02 Spiritual Seeker
            "worldsagaF2P10_goodcatch", // 03 Good Catch
            "worldsagaF2P10_blackbelt", // 04 Black Belt
            "worldsagaF2P10_shoptilyoudrop", // 05 Shop ...til You Drop
            "worldsagaF2P10_fasttracker", // 06 Fast Tracker
            "worldsagaF2P10_emperorsenvy", // 07 Emperor’s Envy
            "worldsagaF2P10_dancedance", // 08 Dance, Dance ...
            "worldsagaF2P10_highandmighty", // 09 High and Mighty
            "worldsagaF2P10_rainbowbright", // 10 Rainbow Bright
            "worldsagaF2P10_wheelturner", // 11 Wheel-Turner
            "worldsagaF2P10_treetopper" // 12 Treetopper
        };

        public static string[] SanFranciscoCoinAchievementsIds = new string[]
        {
            "worldsagaF2P10_artiste", // 01 Artiste
            "worldsagaF2P10_balancer", // 02 Balancer
            "worldsagaF2P10_peak", // 03 Peak of Good Fortune
            "worldsagaF2P10_spectator", // 04 Spectator of Milestone Swim
            "worldsagaF2P10_oaklandraver", // 05 Oakland Raver
            "worldsagaF2P10_crabby", // 06 Crabby Cracker
            "worldsagaF2P10_lostislander", // 07 Lost Islander
            "worldsagaF2P10_hotchocolate", // 08 Hot Chocolate
            "worldsagaF2P10_artpatron", // 09 Art Patron
            "worldsagaF2P10_ethereal", // 10 Ethereal Conservator
            "worldsagaF2P10_swimmer", // 11 The First Swimmer
            "worldsagaF2P10_tolltaker" // 12 Toll Taker
        };

        /// <summary>
        /// Holds 15 ids where the other city sets hold 12, so code reading these tables should use
        /// each array's own length rather than a shared constant.
        /// </summary>
        public static string[] NewYorkCoinAchievementsIds = new string[]
        {
            "worldsagaF2P10_paradeleader", // 01 Parade Leader
            "worldsagaF2P10_elephantapproved", // 02 Elephant Approved
            "worldsagaF2P10_showstopper", // 03 Showstopper
            "worldsagaF2P10_bigattraction", // 04 Big Attraction
            "worldsagaF2P10_persistentpatron", // 05 Persistent Patron
            "worldsagaF2P10_onemanband", // 06 One-Man-Band
            "worldsagaF2P10_pressedfortime", // 07 Pressed for Time
            "worldsagaF2P10_lavieboheme", // 08 La Vie Boheme
            "worldsagaF2P10_trainspotter", // 09 Train Spotter
            "worldsagaF2P10_droppedtheball", // 10 Dropped the Ball
            "worldsagaF2P10_skyscraperscholar", // 11 Skyscraper Scholar
            "worldsagaF2P10_decadentdecorator", // 12 Decadent Decorator
            "worldsagaF2P10_goingonce", // 13 Going Once
            "worldsagaF2P10_gothicrevivalist", // 14 Gothic Revivalist
            "worldsagaF2P10_friendofliberty" // 15 Friend Of Liberty
        };

        /// <summary>
        /// Paris, London and Rome use opaque ids with no readable name beside them, so an entry's
        /// position is the only link to its coin; keep the order when editing.
        /// </summary>
        public static string[] ParisCoinAchievementsIds = new string[]
        {
            "CgkIrdqyyu8eEAIQQQ",
            "CgkIrdqyyu8eEAIQQg",
            "CgkIrdqyyu8eEAIQQw",
            "CgkIrdqyyu8eEAIQRA",
            "CgkIrdqyyu8eEAIQRQ",
            "CgkIrdqyyu8eEAIQRg",
            "CgkIrdqyyu8eEAIQRw",
            "CgkIrdqyyu8eEAIQSA",
            "CgkIrdqyyu8eEAIQSQ",
            "CgkIrdqyyu8eEAIQSg",
            "CgkIrdqyyu8eEAIQSw",
            "CgkIrdqyyu8eEAIQTA"
        };

        public static string[] LondonCoinAchievementsIds = new string[]
        {
            "CgkIrdqyyu8eEAIQNA",
            "CgkIrdqyyu8eEAIQNQ",
            "CgkIrdqyyu8eEAIQNg",
            "CgkIrdqyyu8eEAIQNw",
            "CgkIrdqyyu8eEAIQOA",
            "CgkIrdqyyu8eEAIQOQ",
            "CgkIrdqyyu8eEAIQOg",
            "CgkIrdqyyu8eEAIQOw",
            "CgkIrdqyyu8eEAIQPA",
            "CgkIrdqyyu8eEAIQPg",
            "CgkIrdqyyu8eEAIQPw",
            "CgkIrdqyyu8eEAIQQA"
        };

        /// <summary>
        /// Declared readonly, so the array reference can't be replaced, though its elements can
        /// still be assigned; the other city tables lack even that.
        /// </summary>
        public static readonly string[] RomeCoinAchievementsIds = new string[]
        {
            "CgkIrdqyyu8eEAIQTQ",
            "CgkIrdqyyu8eEAIQTg",
            "CgkIrdqyyu8eEAIQTw",
            "CgkIrdqyyu8eEAIQUA",
            "CgkIrdqyyu8eEAIQUQ",
            "CgkIrdqyyu8eEAIQUg",
            "CgkIrdqyyu8eEAIQUw",
            "CgkIrdqyyu8eEAIQVA",
            "CgkIrdqyyu8eEAIQVQ",
            "CgkIrdqyyu8eEAIQVg",
            "CgkIrdqyyu8eEAIQVw",
            "CgkIrdqyyu8eEAIQWA"
        };

        #endregion
    }

    // This class is going to save statistics about achievements between app launches.
    public class AchievementsData
    {
        #region migration
        /// <summary>
        /// Each statistic is stored as a Count, LastSeenCount and Tier triple, all marked for Yuzu
        /// serialization so they are written and read with the saved data.
        /// </summary>
        [YuzuMember] public int CollectedCoinsCount;
        [YuzuMember] public int CollectedCoinsLastSeenCount;
        [YuzuMember] public int CollectedCoinsTier;

        [YuzuMember] public int CollectedBatteriesCount;
        [YuzuMember] public int CollectedBatteriesLastSeenCount;
        [YuzuMember] public int CollectedBatteriesTier;

        [YuzuMember] public int WinLevelsCount;
        [YuzuMember] public int WinLevelsLastSeenCount;
        [YuzuMember] public int WinLevelsTier;

        [YuzuMember] public int CompletedPlaysetsCount;
        [YuzuMember] public int CompletedPlaysetsLastSeenCount;
        [YuzuMember] public int CompletedPlaysetsTier;

        [YuzuMember] public int ActivatedKitesCount;
        [YuzuMember] public int ActivatedKitesLastSeenCount;
        [YuzuMember] public int ActivatedKitesTier;

        [YuzuMember] public int ActivatedLineBombsCount;
        [YuzuMember] public int ActivatedLineBombsLastSeenCount;
        [YuzuMember] public int ActivatedLineBombsTier;

        [YuzuMember] public int ActivatedAreaBombsCount;
        [YuzuMember] public int ActivatedAreaBombsLastSeenCount;
        [YuzuMember] public int ActivatedAreaBombsTier;

        [YuzuMember] public int ActivatedLightningsCount;
        [YuzuMember] public int ActivatedLightningsLastSeenCount;
        [YuzuMember] public int ActivatedLightningsTier;

        [YuzuMember] public int DroppedJacksCount;
        [YuzuMember] public int DroppedJacksLastSeenCount;
        [YuzuMember] public int DroppedJacksTier;

        [YuzuMember] public int ClearedTilesCount;
        [YuzuMember] public int ClearedTilesLastSeenCount;
        [YuzuMember] public int ClearedTilesTier;

        [YuzuMember] public int DroppedMarblesCount;
        [YuzuMember] public int DroppedMarblesLastSeenCount;
        [YuzuMember] public int DroppedMarblesTier;

        [YuzuMember] public int DroppedUFOsCount;
        [YuzuMember] public int DroppedUFOsLastSeenCount;
        [YuzuMember] public int DroppedUFOsTier;

        [YuzuMember] public int ClearedSlimesCount;
        [YuzuMember] public int ClearedSlimesLastSeenCount;
        [YuzuMember] public int ClearedSlimesTier;

        /// <summary>
        /// Named with InTotal rather than Count, unlike the other groups, yet it plays the same
        /// running-total role in OnLevelCompleted.
        /// </summary>
        [YuzuMember] public int GotScoreInTotal;
        [YuzuMember] public int GotScoreInTotalLastSeen;
        [YuzuMember] public int GotScoreInTotalTier;

        /// <summary>
        /// Uses Times instead of Count in its names; the running value is raised by the summary's
        /// UsedBonusOnBonus.
        /// </summary>
        [YuzuMember] public int CombinedTwoBonusesTimes;
        [YuzuMember] public int CombinedTwoBonusesLastSeenTimes;
        [YuzuMember] public int CombinedTwoBonusesTier;

        [YuzuMember] public int CollectedGiftChestsCount;
        [YuzuMember] public int CollectedGiftChestsLastSeenCount;
        [YuzuMember] public int CollectedGiftChestsTier;

        [YuzuMember] public int FoundMapAnimationsCount;
        [YuzuMember] public int FoundMapAnimationsLastSeenCount;
        [YuzuMember] public int FoundMapAnimationsTier;

        /// <summary>
        /// Adds a finished level's results to the running counts, and only for a win. The counters
        /// for coins, batteries, playsets, gift chests and map animations, and every LastSeen and
        /// Tier field, are left unchanged by this method.
        /// </summary>
        public void OnLevelCompleted(ScreensAndDialogs.GameScreen.LevelCompleteArgs args, LevelPlaySummary summary)
        {
            if (args.IsWon)
                WinLevelsCount++;

            // Returning on a loss keeps a failed level's summary out of every total below, so a
            // lost level changes no field at all; the win counter was already raised above.
            if (!args.IsWon)
            return;

            // Each summary value is added as it is, with no clamping; for example, a won level
            // with CreatedKiteBonuses of 2 and Score of 1500 raises ActivatedKitesCount by 2 and
            // GotScoreInTotal by 1500, and a negative value would lower its total.
            ActivatedKitesCount += summary.CreatedKiteBonuses;
            ActivatedLineBombsCount += summary.CreatedLineBonuses;
            ActivatedAreaBombsCount += summary.CreatedBombBonuses;
            ActivatedLightningsCount += summary.CreatedLightningBonuses;
            DroppedJacksCount += summary.CornerstoneScore;
            ClearedTilesCount += summary.TileScore;
            // The summary field feeding each counter differs in name from the counter it feeds, so
            // check this mapping before changing either side.
            DroppedMarblesCount += summary.TotalMatchAroundDamage;
            DroppedUFOsCount += summary.RemovedGalantineEggs;
            ClearedSlimesCount += summary.RemovedGalantine;
            GotScoreInTotal += summary.Score;
            CombinedTwoBonusesTimes += summary.UsedBonusOnBonus;
        }
        #endregion
    }
}
