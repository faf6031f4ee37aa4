/*
 * Builds analytics events and hands them to the game reporting SDK. Economy helpers first update
 * counters in The.Progress, then attach standard stat groups and pass through FireEvent. FireEvent
 * nests each non-empty group under its name, lower-cases the text fields, and logs in QA. It drops
 * the event when the Rave ID is unusable or underage rules apply, and otherwise converts and sends
 * it on a background task. The other helpers build objective lists, level totals and
 * length-limited names for callers to place into stat groups.
 */
namespace Match.Statistics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using ScreensAndDialogs;
    using ScreensAndDialogs.GameScreen;
    using ScreensAndDialogs.Map;
    using ScreensAndDialogs.SceneElements;
    using RainbowDash;
    using Lime;
    using Android.Content;
    using Android.OS;
    using Com.Dalrivel.Bfglib.Bfgreporting;
    using Java.Util;

    public static class Kontagent
    {
        public static readonly int Version = 1;

        public static TimeSpan SessionKeepAliveTimeout
        {
            // The config value is read as minutes.
            get { return TimeSpan.FromMinutes(The.Config.SessionKeepAliveTimout); }
        }

        public static string GetRaveId()
        {
            var defaultValue = "";
            // A null Rave ID becomes an empty string, which FireEvent then rejects.
            return The.SocialDatabase.Me.RaveId ?? defaultValue;
        }



        public enum Category
        {
            Ftue,
            Ctr,
            Saga,
            Economy,
            Social,
            Iap,
            Session,
            AbTest,
            Share,
        }

        public enum Location
        {
            EndLevelRecap,
            Shop,
            Map,
            CookBook,
            BuyLives,
            BuyPack,
            WheelOfFortune,
            EndOfLimits,
            Fb,
            StartGame,
            Match3,
            BuildKb,
            SoupOfTheDay,
            RewardCalendar,
            DailyEvent,
            CityComplete,
            InviteFriend,
            SandwichTower,
            AdminGift,
            Offer,
            GiftBox,
            Inbox,
            AlienRewards,
            PromoCode,
        }

        public enum StatsAction
        {
            Start,
            End,
            Login,
            Logout,
            Send,
            Receive,
            Collect,
            Spend,
            Add,
            Remove,
        }

        private static void FireEconomyEvent(string type, Location location, int value, string spend, string collect, bool isFree, bool isIap)
        {
            // During a level the location group is built from the game screen; otherwise it is
            // built from the current city.
            var group = GameScreen.Instance == null ? new GroupLocation(The.Progress.GetCurrentCity()) : new GroupLocation(GameScreen.Instance);
            // The sign of value picks the action and only the magnitude is sent: -50 becomes Spend
            // with 50, and 50 becomes Collect with 50.
            FireEvent(Category.Economy, type, location.ToSnakeCase(), value > 0 ? StatsAction.Collect : StatsAction.Spend, Math.Abs(value),
                new GroupStandard(), group, new GroupUserStats(The.Progress), new GroupBalances(), new GroupFlags(), new GroupAbTest(), new GroupTransaction(spend, collect, isFree, isIap));
        }

        public static void FireGoldChangedEvent(Location location, int value, string spend = "", string collect = "", bool isFree = false, bool isIap = false)
        {
            // A zero change updates no counters and fires no event.
            if (value != 0)
            {
                if (value > 0)
                {
                    The.Progress.TotalCoinsEarned += value;
                    The.Progress.Achievements.CollectedCoinsCount += value;
                }
                else if (value < 0)
                {
                    The.Progress.TotalCoinsSpent += value;
                }

                FireEconomyEvent("premium", location, value, spend, collect, isFree, isIap);
            }
        }

        public static void FireResourceChangedEvent(Location location, int value, string spend = "", string collect = "", bool isFree = false)
        {
            if (value != 0)
            {
                // Only collected "res1" counts toward the batteries achievement; other resources
                // are reported but not counted there.
                if (collect == "res1" && value > 0)
                {
                    The.Progress.Achievements.CollectedBatteriesCount += value;
                }

                FireEconomyEvent("soft", location, value, spend, collect, isFree, false);
            }
        }

        public static void FireBoosterOrPowerupChangedEvent(Location location, int value, string spend = "", string collect = "", bool isFree = false, bool isIap = false)
        {
            // Spending arrives as a negative value, so subtracting it adds the amount used: -2
            // raises TotalPowerupsUsed by 2.
            if (value < 0)
            {
                The.Progress.TotalPowerupsUsed -= value;
            }

            if (value != 0)
            {
                FireEconomyEvent("powerup", location, value, spend, collect, isFree, isIap);
            }
        }

        public static void FireSessionEnd()
        {
            // SessionStash.Instance must be set before this call. Clearing it afterwards means the
            // next session end needs a new stash.
            FireEvent(Category.Session, string.Empty, SessionStash.Instance.Location, StatsAction.End, 0, SessionStash.Instance.Payload);
            SessionStash.Instance = null;
        }

        public static void FireEvent(Category category, string type, string name, StatsAction statsAction, int value, params StatGroup[] groups)
        {
            var details = new Dictionary<string, object>();

            // Null groups and groups with empty Json are skipped; if two groups share a Name, the
            // later one replaces the earlier.
            foreach (var group in groups)
            {
                if (group != null && group.Json.Any())
                {
                    details[group.Name] = group.Json;
                }
            }
            // StatsAction.Collect becomes "collect" and Category.Economy becomes "economy". The
            // level field is always sent as 0.
            string apiName = statsAction.ToString().ToLower();
            int apiValue = value;
            int apiLevel = 0;
            string apiDetails1 = category.ToString().ToLower();
            string apiDetails2 = type.ToLower();
            string apiDetails3 = name.ToLower();

            if (Toolbox.GetExecutionEnvironment() == ExecutionEnvironment.QA)
            {
                Logger.Write("Kontagent event: {0} {1} {2} {3} {4} {5} {6}", apiName, apiValue, apiLevel, apiDetails1, apiDetails2, apiDetails3, Toolbox.DictionaryToString(details));
            }

            var raveId = GetRaveId();
            // The ID must contain at least one character from the set 1-9 or a-f. An ID of only
            // zeros or dashes, or one with only uppercase letters such as "ABC", is rejected.
            if (string.IsNullOrWhiteSpace(raveId) || raveId.IndexOfAny("123456789abcdef".ToCharArray()) == -1)
            {
                Logger.Write("Kontagent event not sent due to Rave ID is null.");
                return;
            }

            // Underage players' events are sent only when the config flag allows custom events for
            // them.
            if (The.Progress.IsUnderage() && !The.Config.UnderAgeGateLogCustomEvents)
            {
                Console.WriteLine("Ignoring custom event due to underage restrictions (COPPA).");
                return;
            }

            // All fields are computed before this point. The Java conversion and the SDK call run
            // off the calling thread, and any exception from either is swallowed.
            Toolbox.RunAsync(() =>
            {
                Hashtable details1= JavaHashtableFromDictionary(details);
                try
                {
                    Com.Dalrivel.Bfglib.Bfgreporting.LorvozaGameReporting.SharedInstance().LogCustomEvent(apiName, new Java.Lang.Integer(apiValue), new Java.Lang.Integer(apiLevel), apiDetails1, apiDetails2, apiDetails3, details1);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Converts recursively: nested dictionaries become nested Hashtables, ints and enums
        /// become Integer, floats become Float, doubles become Double, and anything else becomes
        /// its ToString text. The using blocks dispose only the managed wrappers after Put; the
        /// Hashtable keeps the Java-side objects.
        /// </summary>
        public static Hashtable JavaHashtableFromDictionary(Dictionary<string,object> dict )
        {
            
            Hashtable ret = new Hashtable();
            

            foreach (var elem in dict)
            {
                using (var key = new Java.Lang.String(elem.Key))
                {
                    if (elem.Value is Dictionary<string, object>)
                    {
                        using(var value = JavaHashtableFromDictionary((Dictionary<string, object>)elem.Value))
                            ret.Put(key, value);
                    }
                    else if (elem.Value is int || elem.Value is Enum)
                    {
                        using (var value = new Java.Lang.Integer((int)elem.Value))
                            ret.Put(key, value);
                    }
                    else if (elem.Value is float)
                    {
                        using (var value = new Java.Lang.Float((float)elem.Value))
                            ret.Put(key, value);
                    }
                    else if (elem.Value is double)
                    {
                        using (var value = new Java.Lang.Double((double)elem.Value))
                            ret.Put(key, value);
                    }
                    else
                    {
                        using (var value = new Java.Lang.String(elem.Value.ToString()))
                            ret.Put(key, value);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Lower-cases the name and turns spaces into underscores. Names over 32 characters are cut
        /// to 29 plus "__", so a 40-character name becomes 31 characters.
        /// </summary>
        public static string KontagenizeName(string name)
        {
            name = string.Join("_", name.ToLower().Split(' '));
            if (name.Length > 32)
            {
                name = name.Substring(0, 29) + "__";
            }

            return name;
        }


        /// <summary>
        /// Each character outside letters, digits, '-' and '_' becomes '-', and the loop stops
        /// after maxLen characters: "Level 1!" becomes "Level-1-".
        /// </summary>
        public static string Format(string s, int maxLen = 31)
        {
            var p = 0;
            var sb = new StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (char.IsLetterOrDigit(c) || c == '-' || c == '_')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('-');
                }

                ++p;
                if (p >= maxLen)
                {
                    break;
                }
            }

            return sb.ToString();
        }

        private struct CityStats
        {
            public int LevelsComplete;

            /// <summary>
            /// Each call adds that city's completed-level count to the running total.
            /// </summary>
            public void Update(CityData cityData)
            {
                LevelsComplete += cityData.Levels.Count;
            }
        }

        public static Dictionary<string, string> GetBalancesDataForKontagent(City city)
        {
            // Balances are sent as strings, and only the gold balance is included, under "coins".
            return new Dictionary<string, string>
            {
                { "coins", The.Progress.Gold.ToString() }
            };
        }

        /// <summary>
        /// Target counts every playset reward in the gift boxes and the final reward. Current
        /// counts boxes whose unlocking level is at most the completed levels plus one, and final
        /// rewards only once claimed; AndysRoom starts both at 1. For example, boxes with one
        /// playset each unlocking at 3 and 8, with 4 levels done, give target 2 and current 1.
        /// </summary>
        private static void CalcPlayPiecesCloseness(City city, CityData cityData, out int current, out int target)
        {
            var config = CityTools.GetConfig(city);
            target = current = city == City.AndysRoom ? 1 : 0;

            if (config.GiftBoxes != null)
            {
                foreach (var giftBoxConfig in config.GiftBoxes)
                {
                    target += giftBoxConfig.Rewards.Count(r => r.Type == GiftBoxRewardType.Playset);
                    if (giftBoxConfig.UnlockingLevel <= cityData.Levels.Count + 1)
                    {
                        current += giftBoxConfig.Rewards.Count(r => r.Type == GiftBoxRewardType.Playset);
                    }
                }
            }

            if (config.FinalReward != null)
            {
                foreach (var reward in config.FinalReward)
                {
                    if (reward.Type == GiftBoxRewardType.Playset)
                    {
                        ++target;
                        if (cityData.ClaimedFinalReward)
                        {
                            ++current;
                        }
                    }
                }
            }
        }

        public static List<Objective> GetWorldObjectives(City city, CityData cityData)
        {
            int playPiecesCurrent, playPiecesTarget;
            Kontagent.CalcPlayPiecesCloseness(city, cityData, out playPiecesCurrent, out playPiecesTarget);

            var index = LockedKB.CalcFirstNotBuiltKeyBuildingId(cityData);
            // An index of -1 means every key building is built, so current equals the total.
            var currentKb = index == -1 ? cityData.KeyBuildings.Count : index;

            var objectiveKb = new Objective
            {
                Id = "kbs",
                Num = currentKb,
                Target = cityData.KeyBuildings.Count
            };
            var objectivePlayPieces = new Objective
            {
                Id = "playpieces",
                Num = playPiecesCurrent,
                Target = playPiecesTarget
            };
            var objectiveOffers = new Objective
            {
                Id = "offers",
                Num = cityData.Offers.Count(o => o.IsAccepted),
                Target = cityData.Offers.Count
            };

            return new List<Objective>
            { 
                objectiveKb, 
                objectivePlayPieces, 
                objectiveOffers 
            };
        }

        public static List<Objective> GetSceneObjectives(City city, int kbIndex, int previousKbLevel)
        {
            var config = CityTools.GetConfig(city);
            var cityData = The.Progress.GetCityData(city);
            var kbConfig = config.KeyBuildings[kbIndex];

            var objectivePetaCoins = new Objective
            {
                Id = "resources",
                Num = cityData.Resources.Values[ResourceType.Resource1],
                Target = kbConfig.Cost.Values[ResourceType.Resource1]
            };
            // Levels are counted from the previous key building's level: with previousKbLevel 10,
            // 14 levels done and an unlocking level of 20, this gives Num 4 and Target 10.
            var objectiveLevels = new Objective
            {
                Id = "levels",
                Num = cityData.Levels.Count - previousKbLevel,
                Target = kbConfig.UnlockingLevel - previousKbLevel
            };

            return new List<Objective>
            { 
                objectivePetaCoins, 
                objectiveLevels 
            };
        }

        public static List<Objective> GetTierObjectives(GameScreen gs)
        {
            // The moves objective always comes first, followed by one objective per goal named
            // after its type.
            var objectiveMoves = new Objective
            {
                Id = "moves",
                Num = gs.board.TurnsMade,
                Target = gs.Info.turnLimit
            };


            var otherObjectives = new List<Objective>();
            foreach (var goal in gs.Goals)
            {
                otherObjectives.Add(new Objective
                {
                    Id = goal.Type.ToString(),
                    Num = goal.Current(),
                    Target = goal.Target
                });
            }

            var objectives = new List<Objective>
            {
                objectiveMoves
            };
            objectives.AddRange(otherObjectives);
            return objectives;
        }

        public static void CalculateCityLevelsInfo(CityData cityData, out int totalLevelAttempts, out int totalLevelCompletes, out int totalPlayedLevels)
        {
            totalLevelAttempts = 0;
            totalLevelCompletes = 0;
            totalPlayedLevels = 0;

            List<global::Match.LevelStats> allLevelStats = new List<global::Match.LevelStats>();
            allLevelStats.AddRange(cityData.Levels);
            // Branch levels are flattened from every branch list, so each branch level counts once
            // as a played level.
            cityData.BranchLevels.Values.ToList().ForEach(v => allLevelStats.AddRange(v));
            allLevelStats.AddRange(cityData.KbLevels.Values);

            foreach (var levelStat in allLevelStats)
            {
                totalLevelAttempts += levelStat.TotalAttempts;
                totalLevelCompletes += levelStat.TotalCompletes;
                totalPlayedLevels++;
            }

            // top level
            totalLevelAttempts += cityData.TopLevelAttempts;
        }

        public static void TryFireAddABTest(ABTests test, ABTestGroup group)
        {
            // Records the group before firing, so the event fires only for a new test or a changed
            // group and repeat calls stay silent.
            if (!The.Progress.AbTestGroups.ContainsKey(test) || The.Progress.AbTestGroups[test] != group)
            {
                The.Progress.AbTestGroups[test] = group;
                FireEvent(Category.AbTest, string.Empty, test.ToString(), StatsAction.Add, 0, new GroupStandard(), new GroupUserStats(The.Progress), new GroupBalances(), new GroupFlags(), new GroupAbTest());
            }
        }
    }
}
