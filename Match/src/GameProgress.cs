/*
 * Holds one player's saved game state, serialized through Yuzu, and the rules that change parts of
 * it. Gold changes go through a control counter that the Gold setter checks once a load has
 * finished. Lives regenerate from a stored countdown and check time, and callers read them through
 * GetLivesByTime. Clone copies the state by writing it to JSON and reading it into a fresh
 * instance. Upgrade is run on a loaded profile to migrate it, normalize lives and grant the
 * starting gold once.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Com.Dalrivel.Bfglib.LorvozaGdpr;
using Match.Statistics;
using Yuzu;

namespace Match
{
	/// <summary>
	/// Need to be updated only if You breaks the serialization rules.
	/// </summary>
	public class GameProgress
	{
		/// <summary>
		/// New instances copy this value into SinceVersion.
		/// </summary>
		public const string LocalVersion = "2";

		// Operational data not related to gameplay, uses (de)serialization exceptions.
		[YuzuOptional] public bool IntroShown = false;

		[YuzuMember] public List<City> KnownCommonCities = new List<City>();



		private string playerName;

		[YuzuOptional]
		public string PlayerName
		{
			// Returns an empty string, never null, when no name has been stored.
			get { return playerName ?? string.Empty; }
			set { playerName = value; }
		}

		// Operational data, not used by game logic
		[YuzuMember] public DateTime AgeInputTime = DateTime.MinValue;

		[YuzuMember] public DateTime LastProgressAdvanceTimestamp = DateTime.MinValue;

		private int gold;

		/// <remarks>
		/// Use GoldShift() and GoldSet() methods to change gold value - they will properly synchronize incomingControl.
		/// </remarks>
		[YuzuMember]
		public int Gold
		{
			get { return gold; }
			set
			{
				// The warning fires only after deserialization has set
				// requiredGoldIncomingControl, so the loader writing Gold does not trigger it; any
				// direct write that leaves gold different from the control value afterwards does.
				gold = value;
				if (requiredGoldIncomingControl && gold != goldIncomingControl)
				{
					Console.WriteLine($"WARNING: Don't use The.Profile.Gold! Use {nameof(GoldShift)}() or {nameof(GoldSet)}() instead.\n" +
						$"[gold == {gold}, goldIncomingControl == {goldIncomingControl}]");
				}
			}
		}

		/// <summary>
		/// Expected gold value, kept in step by GoldShift and GoldSet; the Gold setter compares
		/// against it.
		/// </summary>
		private int goldIncomingControl;
		private bool requiredGoldIncomingControl;
		/// <summary>
		/// Set by the after-deserialization hook; until then RewardedVideoDailyViews skips its
		/// daily reset.
		/// </summary>
		private bool isDeserialized = false;

		/// <summary>
		/// Raises the control value before writing Gold, so the setter sees matching values: gold
		/// 100 and control 100 with GoldShift(20) gives control 120, then Gold 120, and no warning.
		/// </summary>
		public void GoldShift(int value)
		{
			goldIncomingControl += value;
			Gold += value;
		}

		/// <summary>
		/// The control value follows only when it already matched gold; writing the field directly
		/// bypasses the setter's warning.
		/// </summary>
		public void GoldSet(int value)
		{
			if (gold == goldIncomingControl) goldIncomingControl = value;
			gold = value;
		}

		[YuzuAfterDeserialization]
		private void AfterCoinsDeserialization()
		{
			// After a load, the loaded gold becomes the expected value and checking starts from
			// here.
			goldIncomingControl = Gold;
			requiredGoldIncomingControl = true;
			isDeserialized = true;
		}

		[YuzuMember] public bool StartGoldInitialized; // Save item changes required - can we rename this field ??

		/// <summary>
		/// Not a Yuzu member, so it is not saved or copied by Clone; Upgrade reads it and then
		/// clears it.
		/// </summary>
		public bool
			GoldNeedAfterWipeCheck; // Runtime only flag - NOT related to gameplay. Should be non-YuzuMember (not [YuzuMember]) field in save-load system...

		[YuzuMember]
		[YuzuObsolete]
		public bool BoosterEnergySelected;

		[YuzuMember]
		[YuzuObsolete]
		public bool BoosterLightningSelected;

		[YuzuMember]
		[YuzuObsolete]
		public bool BoosterKitesSelected;

		// Daily events
		[YuzuMember] public DateTime LatestAskFriendsForResourcesTimeStamp;

		[YuzuMember] public bool IsFacebookRewardLifeAchieved = false;

		[YuzuMember] public bool IsFacebookRewardMoneyAchieved = false;

		[YuzuMember] public bool IsAppRated;

		[YuzuMember] public DateTime? LastGoldFeverTimeStamp; // Circuit breaking Limit.

		[YuzuMember] public string Version;
		/// <summary>
		/// The daily reset uses the date of now tagged as UTC midnight. Example: a timestamp at
		/// midnight of day 1 and now at noon of day 2 is 1.5 days, so the count goes to zero and
		/// the timestamp becomes midnight of day 2; at 23:00 of day 1 nothing changes.
		/// </summary>
		[YuzuOptional] public int LastShownUpdateMessage;

		[YuzuOptional] public string SinceVersion = LocalVersion;

		[YuzuMember] public Dictionary<int, CityData> CityDataMap = new Dictionary<int, CityData>();

		[YuzuMember] public DateTime LastLifeCheckTime = DateTime.MinValue;

		[YuzuMember] public int SecondsUntilNextLife;

		[YuzuMember] public DateTime? InitializedTimeStamp;

		[YuzuMember] public bool CanOfferStarterPack;

		[YuzuMember] public bool StarterPackOffered;

		[YuzuMember] public int NumTransactions;

		[YuzuMember] public bool TrackingMoneyFromTheBeginning;

		[YuzuMember] public bool ShuffleIntroduced;

		[YuzuMember] public bool HasNewDailyEvent;

		[YuzuMember] public bool IsSevenDayPromoClaimed;

		[YuzuMember] public bool ArrivalsDetected;

		[YuzuMember] public bool StarterPackUnlocked;

		[YuzuMember] public DateTime LastTimeSeen = DateTime.MinValue;

		[YuzuMember] public bool KnownTimeShifter;

		[YuzuMember] public bool InviteFriendsRewardTaken;

		[YuzuMember] public DateTime RewardCalendarLastClaim;
		[YuzuMember] public int RewardCalendarProgression;
		[YuzuMember] public int DailyRewardAutoPopupCounter; // Experiment with sessions count

		[YuzuMember] public DateTime LastGameRunTimeStamp;

		[YuzuMember] public DateTime LastPurchaseTimeStamp = DateTime.MinValue;
		[YuzuOptional] public int LastPurchaseTier;

		[YuzuMember] public bool WoFFirstSpinPurchased = false;
		[YuzuMember] public bool WoFFirstSpinPurchasedRewarded = false;
		[YuzuMember] public DateTime WoFLastEndlessLivesGainedTimeStamp = DateTime.MinValue;

		[YuzuMember] public DateTime DiscountCouponUntil = DateTime.MinValue;
		[YuzuMember] public float DiscountCouponValue = 0f;

		[YuzuMember] public DateTime LastTimeGreetingsShown = DateTime.MinValue;

		#region Soup Design

		[YuzuMember] public LevelAttempt LastLevelWinInfo;
		[YuzuMember] public LevelAttempt LastLevelLoseInfo;
		[YuzuMember] public int CollectedSoupDrops = 0;
		[YuzuMember] public int RewardedSoupDrops = 0;
		[YuzuMember] public bool GotJackpotAfterIAP = false;

		[YuzuMember] public DateTime WoFLastSpin = DateTime.MinValue;

		[YuzuMember] public bool SoupKontagentStartCallSent;

		#endregion

		#region Resurrection System

		[YuzuMember] public bool IsCharOfferAccepted = false;

		#endregion

		#region Statistics

		/// <summary>
		/// Set of statistics that will fire at end-of-level.
		/// </summary>
		[YuzuMember]
		public LevelStash LevelStash;

		[YuzuMember] public int MaxHotStreak = 0;

		[YuzuMember] public int MaxColdStreak = 0;

		[YuzuMember] public int TotalCoinsEarned = 0;

		[YuzuMember] public int TotalCoinsSpent = 0;

		[YuzuMember] public int TotalPowerupsUsed = 0;

		[YuzuMember] public DateTime? FirstIAPDateTime = null;

		[YuzuMember] public DateTime? LastIAPDateTime = null;

		[YuzuMember] public string LastIAPId = "";

		[YuzuMember] public int IAPsCount = 0;

		[YuzuMember]
		public Dictionary<string, double> RealMoneySpent = new Dictionary<string, double>(); // Legacy.

		#endregion

		[YuzuMember] public bool LocalNotificationsConfirmationShownFirstTime = false;
		[YuzuMember] public int LocalNotificationsConfirmationCounter = 0;

		private int rewardedVideoDailyViews = 0;

		private void UpdateDailyNewsIfNecessary()
		{
			var now = TimeServer.GetTime();
			if ((now - RewardedVideoTimestamp).TotalDays > 1d)
			{
				rewardedVideoDailyViews = 0;
				RewardedVideoTimestamp = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
			}
		}

		[YuzuMember]
		public int RewardedVideoDailyViews
		{
			get
			{
				// Before a load completes the reset is skipped, so loaded values are stored as
				// read.
				if (isDeserialized) UpdateDailyNewsIfNecessary();
				return rewardedVideoDailyViews;
			}
			set
			{
				if (isDeserialized) UpdateDailyNewsIfNecessary();
				rewardedVideoDailyViews = value;
			}
		}
		[YuzuMember] public DateTime RewardedVideoTimestamp = DateTime.MinValue;
		[YuzuMember] public bool AlienRewardsConsumed;
		[YuzuMember] public bool AlienRewardsActivated;

		[YuzuMember] public Dictionary<VideoAdManager.VideoLocation, DateTime> AdVideoLastViews =
			new Dictionary<VideoAdManager.VideoLocation, DateTime>();

		/// <summary>
		/// Called on a new profile to stamp its creation time and enable the starter-pack offer and
		/// money tracking from the start.
		/// </summary>
		public void Init()
		{
			InitializedTimeStamp = TimeServer.GetTime(); // Local device time as default

			#region Init InAppOffers

			CanOfferStarterPack = true;

			#endregion

			#region Init Achievements

			TrackingMoneyFromTheBeginning = true;

			#endregion
		}

		[YuzuMember]
		public Dictionary<City, List<List<GiftBoxReward>>> ClaimedRewards = new Dictionary<City, List<List<GiftBoxReward>>>();


		#region Helper Methods

		/// <summary>
		/// True while the current city is AndysRoom and fewer than two level records exist there.
		/// </summary>
		public bool IsProgressAtUnskippableTutorialLevels
		{
			get
			{
				var City = GetCurrentCity();
				return City == City.AndysRoom
					&& City.Data(this).Levels.Count < 2;
			}
		}

		/// <summary>
		/// Returns zero both for a power-up never used and for one used just now; callers cannot
		/// tell them apart from the result alone.
		/// </summary>
		public TimeSpan GetTimeFromLastPowerUpUsing(PowerUpType powerUp)
		{
			if (!LastPowerUpUsingTimeStamp.ContainsKey(powerUp))
			{
				return TimeSpan.Zero;
			}

			return TimeServer.GetTime() - LastPowerUpUsingTimeStamp[powerUp];
		}

		public TimeSpan GetTimeFromLastBoosterUsing(BoosterType booster)
		{
			if (!LastBoosterUsingTimeStamp.ContainsKey(booster))
			{
				return TimeSpan.Zero;
			}

			return TimeServer.GetTime() - LastBoosterUsingTimeStamp[booster];
		}

		#region Accessors

		public CityData GetCityData(City city)
		{
			return city.Data(this);
		}

		#endregion

		#region Statistics

		/// <summary>
		/// Enumerates cities order-wise. Fast way to get notion, where You are in the game now.
		/// </summary>
		/// <returns></returns>
		public City GetCurrentCity()
		{
			var current = City.AndysRoom;
			foreach (var city in Toolbox.EnumerateAvailableCitiesInFlow())
			{
				if (!city.IsUnlockedInProgress(this))
				{
					continue;
				}

				current = city;

				if (!GetCityData(city).IsCityCompleted())
				{
					return city;
				}
			}

			return current;
		}

		public int GetMaxLives()
		{
			// Owning the AbilityLife permanent purchase switches to the larger lives cap.
			return IsPurchased(Purchase.AbilityLife)
				? The.Config.MaxLivesLifter
				: The.Config.MaxLivesNormal;
		}

		public int CalcCheckSum()
		{
			// UpdatedTimeStamp and LastTimeSeen are set to MinValue for the checksum and restored
			// afterwards, so changes to only those two fields do not change the sum.
			var tmpUp = UpdatedTimeStamp;
			var tmpLts = LastTimeSeen;
			UpdatedTimeStamp = DateTime.MinValue;
			LastTimeSeen = DateTime.MinValue;

			var sum = Lime.Serialization.CalcObjectCheckSum(null, this);

			UpdatedTimeStamp = tmpUp;
			LastTimeSeen = tmpLts;

			return sum;
		}

		/// <summary>
		/// A profile counts as empty when it has no positive gold and no level records in any
		/// available city.
		/// </summary>
		public bool IsEmpty()
		{
			if (Gold > 0)
			{
				return false;
			}

			foreach (var city in Toolbox.EnumerateAvailableCities())
			{
				if (GetCityData(city).Levels.Count > 0)
				{
					return false;
				}
			}

			return true;
		}

		public int CalcTotalLevelsCompleted()
		{
			int total = 0;
			foreach (var city in Toolbox.EnumerateAvailableCities())
			{
				total += GetCityData(city).Levels.Count;
			}

			return total;
		}

		#endregion // Statistics

		#region Purchase

		/// <summary>
		/// Members are stored in PermanentPurchases by their name string, so renaming a member
		/// makes saved purchases of it unreadable as that member.
		/// </summary>
		public enum Purchase
		{
			AbilityLife = 0, // Born as "IsLifter"
			StarterPack = 1,
		}

		[YuzuMember] public HashSet<string> PermanentPurchases = new HashSet<string>();

		public bool IsPurchased(Purchase purchaseId)
		{
			return PermanentPurchases.Contains(purchaseId.ToString());
		}

		public void SetPurchased(Purchase purchaseId)
		{
			PermanentPurchases.Add(purchaseId.ToString());
		}

		#endregion // Purchase

		#region Daily Events

		[YuzuMember] public List<string> PastDailyEvents = new List<string>();

		/// <summary>
		/// Keeps input order and any duplicates, dropping only words already in PastDailyEvents.
		/// </summary>
		public List<string> FilterDailyEvents(List<string> words)
		{
			var newList = new List<string>();
			foreach (var word in words)
			{
				if (!PastDailyEvents.Contains(word))
				{
					newList.Add(word);
				}
			}

			return newList;
		}

		#endregion // Daily Events

		#region Heuristics

		/// <summary>
		/// Trigger GoldFever cooldown from the moment of call
		///   and return that it haven't been on cooldown previously
		/// </summary>
		public bool TriggerGoldFever()
		{
			LastGoldFeverTimeStamp = TimeServer.GetTime();

			return true;
		}

		#endregion

		#region Misc Tweaks

		public void Upgrade(string owner)
		{
			// Migrate receives the first component of the parsed saved version; an unparseable
			// version skips migration.
			var version = Toolbox.TryParseVersion(Version);
			if (version != null)
			{
				Migrate(version[0]);
			}

			// Adding zero still clamps negative lives to 0, stops the timer when lives are at the
			// cap, and starts it when lives are below the cap with no countdown running.
			AddLives(0); // need to normalize the lives count

			if (Toolbox.IsNaN(GlobeScale)) GlobeScale = 1.15f;

			// Starting gold is granted once per profile. After a wipe it is added to existing gold
			// through GoldShift; otherwise GoldSet replaces the gold value with it.
			if (!StartGoldInitialized)
			{
				if (GoldNeedAfterWipeCheck)
				{
					GoldShift(The.Config.StartGoldAmount);
				}
				else
				{
					GoldSet(The.Config.StartGoldAmount);
				}

				Kontagent.FireGoldChangedEvent(Kontagent.Location.StartGame, The.Config.StartGoldAmount);
				StartGoldInitialized = true;
			}

			// The wipe flag only matters for this one Upgrade pass.
			GoldNeedAfterWipeCheck = false;
		}

		private void Migrate(int from)
		{
		}

		#endregion // Misc

		#region Internal work policy

		/// <summary>
		/// The copy holds only what Yuzu writes, so runtime-only fields such as
		/// GoldNeedAfterWipeCheck keep their defaults in the clone.
		/// </summary>
		public GameProgress Clone()
		{
			var clone = new GameProgress();

			var serialized = SaveToJson();

			clone.LoadFromJson(serialized);

			return clone;
		}

		private string SaveToJson()
		{
			using (var memstream = new MemoryStream())
			{
				YuzuWrapper.WriteObject(memstream, this, YuzuWrapper.Format.JSON);
				// Rewinds the stream after writing; without it the reader would start at the end
				// and return an empty string.
				memstream.Position = 0;

				using (var reader = new StreamReader(memstream))
				{
					var json = reader.ReadToEnd();
					return json;
				}
			}
		}

		private void LoadFromJson(string json)
		{
			YuzuWrapper.ReadObjectFromString(json, this);
		}

		#endregion // Internal work policy

		#region Life system

		private DateTime ClampTimeStamp(DateTime timeStamp, DateTime now)
		{
			return timeStamp > now ? now : timeStamp;
		}

		/// <summary>
		/// Lives never go below zero. Example: cap 5, lives 3, no countdown, AddLives(-1) gives 2
		/// lives and starts a full LifeAddPeriod countdown from now; if a countdown is already
		/// running it is left as is.
		/// </summary>
		public void AddLives(int count)
		{
			Lives = Math.Max(0, Lives + count);
			if (Lives >= GetMaxLives()) SecondsUntilNextLife = 0;
			else if (SecondsUntilNextLife == 0)
			{
				SecondsUntilNextLife = The.Config.LifeAddPeriod;
				LastLifeCheckTime = TimeServer.GetTime();
			}
		}

		/// <summary>
		/// Fills lives up to the current cap; does nothing when already at or above it.
		/// </summary>
		public void RestoreLives()
		{
			var diff = GetMaxLives() - Lives;
			if (diff > 0) AddLives(diff);
		}

		public bool CanRestoreLives()
		{
			return (GetMaxLives() - Lives) > 0;
		}

		/// <remarks>
		/// This probably best place to catch the situation when LastLifeCheckTime not setted.
		/// </remarks>
		public int GetLivesByTime(bool lifeOnLevelTaken = false)
		{
			var lifeCounter = GetMaxLives() - Lives;
			if (lifeOnLevelTaken)
			{
				lifeCounter--;
			}

			if (lifeCounter <= 0)
			{
				SecondsUntilNextLife = 0;
			}
			else if (SecondsUntilNextLife == 0)
			{
				SecondsUntilNextLife = The.Config.LifeAddPeriod;
				LastLifeCheckTime = TimeServer.GetTime();
			}
			else
			{
				var now = TimeServer.GetTime();
				// Example: period 1800, 600 seconds left, 2500 elapsed: secondsLeft is -1900, then
				// -100, then 1700, giving two lives. With three lives missing the countdown
				// becomes 1700; with exactly two missing it stops at 0.
				var timeElapsed = (int) (now - LastLifeCheckTime).TotalSeconds;
				var gainedLifes = 0;
				var secondsLeft = SecondsUntilNextLife - timeElapsed;
				// The loop ends only when LifeAddPeriod is positive.
				while (secondsLeft <= 0)
				{
					++gainedLifes;
					secondsLeft += The.Config.LifeAddPeriod;
				}

				gainedLifes = Math.Min(gainedLifes, lifeCounter);
				// When no life is gained, LastLifeCheckTime is left unchanged so elapsed time
				// keeps accumulating from the same point.
				if (gainedLifes > 0)
				{
					SecondsUntilNextLife = gainedLifes == lifeCounter ? 0 : secondsLeft;
					LastLifeCheckTime = now;
					Lives += gainedLifes;
					return gainedLifes;
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns -1 when lives are full or no countdown runs; the value can go negative when a
		/// life is overdue and GetLivesByTime has not yet been called to award it.
		/// </summary>
		public int GetSecondsUntilNextLife()
		{
			if (GetMaxLives() - Lives > 0 && SecondsUntilNextLife > 0)
			{
				var timeElapsed = (int)(TimeServer.GetTime() - LastLifeCheckTime).TotalSeconds;
				return SecondsUntilNextLife - timeElapsed;
			}

			return -1;
		}

		/// <summary>
		/// Example: 300 seconds to the next life, target 3 lives above the current count, period
		/// 1800: 300 + 2 * 1800 = 3900 seconds.
		/// </summary>
		public int GetSecondsUntilLivesRestored(int lives)
		{
			var counter = lives - Lives;
			if (counter > 0 && SecondsUntilNextLife > 0)
			{
				if (counter == 1) return GetSecondsUntilNextLife();
				return GetSecondsUntilNextLife() + (counter - 1) * The.Config.LifeAddPeriod;
			}

			return -1;
		}

		public int GetSecondsUntilAllLivesRestored()
		{
			return GetSecondsUntilLivesRestored(GetMaxLives());
		}

		/// <summary>
		/// Changed directly here and through AddLives and GetLivesByTime, which also keep the
		/// regeneration timer consistent.
		/// </summary>
		[YuzuMember] public int Lives = 5;

		#endregion // Life system

		#region Starter Pack

		/// <summary>
		/// MaxValue as default means the offer has no end time until one is set.
		/// </summary>
		[YuzuMember] public DateTime StarterPackOfferEndTime = DateTime.MaxValue;

		public bool CanOfferStarterPackInShop()
		{
			// A forced activation ignores every config rule and only requires that the pack has
			// not been bought.
			if (The.Application.StarterPackActiveForcedly)
			{
				return !IsPurchased(Purchase.StarterPack);
			}

			var isAvailable = true;
			var isActive = The.Config.StarterPackActive != 0;
			// When config limits the pack to non-payers, the profile's CanOfferStarterPack flag
			// must also be set.
			var isOffered = (The.Config.StarterPackOnlyForNonPayers == 0) || CanOfferStarterPack;
			// The completed-level count must fall within the configured minimum and maximum, both
			// inclusive.
			var isPlayed = (CalcTotalLevelsCompleted() >= The.Config.StarterPackMinLevels)
			               && (CalcTotalLevelsCompleted() <= The.Config.StarterPackMaxLevels);
			var isPurchased = IsPurchased(Purchase.StarterPack);
			var isContentDefined = The.Config.StarterPackContents.Count > 0;
			var isInTime = TimeServer.GetTime() < StarterPackOfferEndTime;

			return isAvailable && isActive && isOffered
			       && (isPlayed && !isPurchased)
			       && isContentDefined
			       && isInTime;
		}

		#endregion // Starter Pack

		#region Time frames for progress changes

		/// <summary>
		/// When travelling to a city still locked in flow but covered by a promo unlock effective
		/// now, the promo's full length and end time are recorded on that city's data.
		/// </summary>
		public void OnTravel(City to)
		{
			if (!to.IsUnlockedInFlow(this))
			{
				var cityTimedUnlock = to.PromoUnlock();
				if (cityTimedUnlock.IsEffective(TimeServer.GetTime(), this))
				{
					var addedTime = cityTimedUnlock.End - cityTimedUnlock.Begin;

					var cityData = to.Data(this);
					cityData.AddedTimeFromPromoUnlock = addedTime;
					cityData.PromoForWhichTimeWasAddedEnds = cityTimedUnlock.End;
				}
			}
		}

		#endregion // Cities Time Frames

		#region Set-cards serialization

		[YuzuMember] public int PlayerAge = -1;
		[YuzuMember] public bool IsFirstRun = true;

		[YuzuMember] public float GlobeScale = 1.15f;

		#endregion

		#region New Power-Ups

		[YuzuMember] public List<PowerUpType> UnlockedPowerUps { get; set; } = new List<PowerUpType>();
		[YuzuMember] public List<BoosterType> UnlockedBoosters { get; set; } = new List<BoosterType>();

		[YuzuMember] public Dictionary<ABTests, ABTestGroup> AbTestGroups = new Dictionary<ABTests, ABTestGroup>();

		[YuzuMember] public int BoosterEnergyCount = 3;
		[YuzuMember] public int BoosterLightningCount = 3;
		[YuzuMember] public int BoosterKitesCount = 3;

		[YuzuMember] public int PowerUpShovelCount = 3;
		[YuzuMember] public int PowerUpEarthquakeCount = 3;
		[YuzuMember] public int PowerUpWindCount = 3;
		[YuzuMember] public int PowerUpWaterfallCount = 3;
		[YuzuMember] public int PowerUpStripesCount = 3;
		[YuzuMember] public int PowerUpShuffleCount = 3;

		[YuzuMember] public Dictionary<PowerUpType, DateTime> LastPowerUpUsingTimeStamp =
			new Dictionary<PowerUpType, DateTime>();

		[YuzuMember] public Dictionary<BoosterType, DateTime> LastBoosterUsingTimeStamp =
			new Dictionary<BoosterType, DateTime>();

		#endregion

		#region Infinite Lives

		[YuzuMember] public DateTime InfiniteLivesUntil = DateTime.MinValue;
		[YuzuMember] public DateTime InfiniteLivesStarted = DateTime.MinValue;

		public long GetInfiniteLivesTimeLeft()
		{
			// Negative once the infinite-lives period has passed.
			return (long) (InfiniteLivesUntil - TimeServer.GetTime()).TotalSeconds;
		}

		public bool InfiniteLives()
		{
			return TimeServer.GetTime() < InfiniteLivesUntil;
		}

		#endregion

		public bool IsEndOfContent()
		{
			// Checks the last city in the configured order; a city with no key buildings counts as
			// finished, since All is true for an empty sequence.
			return Toolbox.Last(The.Config.CityOrder).Data(this).KeyBuildings.All(kb => kb.IsBuilt);
		}

		#region Discount Coupon
		 public bool HaveDiscountCoupon()
        {
            return TimeServer.GetTime() < DiscountCouponUntil;
        }
        #endregion

        #region Payers

        public DateTime GetPayerEndDate()
		{
			// The payer period lasts from the last purchase for a cooldown chosen by that
			// purchase's tier.
			return LastPurchaseTimeStamp + The.Config.GetPayerCooldown(LastPurchaseTier);
		}

		public bool IsPayer()
		{
			// Payer status needs the config switch equal to 1 and the current time inside the
			// payer period.
			return The.Config.PayersEnabled == 1 &&
			       TimeServer.GetTime() < GetPayerEndDate();
		}

		#endregion

		#region Soup Drops
		[YuzuMember] public DateTime SoupDropsDeactivatedUntil = DateTime.MinValue;
		
		[YuzuMember] public List<ChestBonus> SoupGivenRewards = new List<ChestBonus>();
		
		public bool AreSoupDropsUnlocked()
		{
			return false;
		}

		/// <summary>
		/// Drops are enabled only when unlocked and past any deactivation time.
		/// </summary>
		public bool AreSoupDropsEnabled()
		{
			if (!AreSoupDropsUnlocked())
				return false;

			if (TimeServer.GetTime() < SoupDropsDeactivatedUntil)
				return false;

			return true;
		}
		#endregion

		#region Peg Levels

		[YuzuMember] public PlaysetProgress PlaysetProgress = new PlaysetProgress();

		#endregion
		
		#region Onboarding Tips

		[YuzuMember] public HashSet<int> ShownTutorials = new HashSet<int>();
		[YuzuMember] public HashSet<int> ShownTips = new HashSet<int>();

		#endregion

		#region Level Progress

		[YuzuMember] public List<bool> LevelAttemptsResults = new List<bool>();

		#endregion

		#region Sale Creation
		[YuzuMember] public AchievementsData Achievements = new AchievementsData();
		[YuzuMember] public InboxData InboxData = new InboxData();

		#endregion

		#region Flow

		[YuzuMember]
		public DateTime UpdatedTimeStamp = DateTime.MinValue;

		#endregion
		
		#region Discount System

		/// <summary>
		/// An active coupon is not extended or revalued; a new one takes its value from the current
		/// gold.
		/// </summary>
		public void ActivateDiscountCoupon()
		{
			var duration = TimeSpan.FromSeconds(The.Config.DiscountCouponDuration);
			if (!HaveDiscountCoupon())
			{
				DiscountCouponUntil = TimeServer.GetTime() + duration;
				DiscountCouponValue = The.Config.CalcDiscountCouponValue(Gold);
			}
		}

		#endregion

		#region Soup Cheats

		public void ResetSoupDropsCheat()
		{
			CollectedSoupDrops = 0;
			RewardedSoupDrops = 0;

			SoupDropsDeactivatedUntil = DateTime.MinValue;

			// Clearing this flag lets the start event be sent again.
			SoupKontagentStartCallSent = false;
		}

		#endregion

		#region Customer Support

		/// <summary>
		/// For a common city, every common city whose enum value is lower is first filled
		/// completely, then the requested city is set up to the given level.
		/// </summary>
		public void CustomerSupportUpdateProgressTo(City currentCity, int level, bool completion)
		{
			var currentMeta = currentCity.Meta();
			if (currentMeta.IsCommon)
			{
				foreach (var indexCity in CityTools.EnumerateCities())
				{
					var indexMeta = indexCity.Meta();
					if (indexMeta.IsCommon && (indexCity < currentCity))
					{
						CustomerSupportCompleteCityLevels(indexCity, -1, true);
					}
				}
			}

			CustomerSupportCompleteCityLevels(currentCity, level, completion);
		}

		private void CustomerSupportCompleteCityLevels(City city, int levelToPresent, bool completePresentedLevel)
		{
			var cityData = GetCityData(city);
			var cityConfig = CityTools.GetConfig(city);

			var levelsGroup = new LevelsGroup(city);
			var loaded = levelsGroup.TryLoad();

			// If the levels fail to load, the city's bundle is attached and loading is tried once
			// more.
			var cityMeta = CityExtensions.GetMeta(city);
			if (!loaded && (cityMeta.Bundle != null) && cityMeta.Bundle.Attach())
			{
				loaded = levelsGroup.TryLoad();
			}

			if (loaded)
			{
				// -1 means all levels. Otherwise the presented level is counted only when it is
				// marked complete: levelToPresent 5 without completion gives 4 records, capped by
				// the loaded level count.
				var loadedLevelsForUse = levelToPresent == -1
					? levelsGroup.Count
					: Math.Min(levelsGroup.Count, levelToPresent - (completePresentedLevel ? 0 : 1));
				// Pads with tier-1 records up to the target; existing records are never removed or
				// changed.
				while (cityData.Levels.Count < loadedLevelsForUse)
				{
					cityData.Levels.Add(new LevelStats {tier = 1});
				}
			}

			for (var i = 0; i < cityConfig.KeyBuildings.Count; i++)
			{
				// Buildings unlocked at or after the presented level are left alone unless the
				// whole city is being completed.
				if ((cityConfig.KeyBuildings[i].UnlockingLevel >= levelToPresent) && (levelToPresent != -1)) continue;
				KeyBuildingData keyBuildingData;
				if (i < cityData.KeyBuildings.Count)
				{
					keyBuildingData = cityData.KeyBuildings[i];
				}
				else
				{
					keyBuildingData = new KeyBuildingData();
					cityData.KeyBuildings.Add(keyBuildingData);
				}

				cityData.KeyBuildings[i].State = KbState.Built;
				cityData.KeyBuildings[i].VisualState = KbState.Built;
			}
		}

		#endregion

		#region Coppa
		public bool IsUnderage()
		{
			// PlayerAge starts at -1, so a profile counts as underage until an age is set.
			return PlayerAge < The.Config.CoppaAge;
		}

		public void SetupPlayerAge(int age)
		{
			// Records the entered age and local input time, then tells the age gate whether the
			// age meets the configured threshold.
			The.Progress.PlayerAge = age;
			The.Progress.AgeInputTime = DateTime.Now;
			BfgAgeGate.AgeRequirementHasBeenMet(The.Progress.PlayerAge >= The.Config.CoppaAge);
		}
		#endregion //Coppa
		
		#region Level Identity
		
		/// <summary>
		/// Each level query here is answered by the city data of the level's own city.
		/// </summary>
		public bool IsLevelCompleted(LevelIdentity levelIdentity)
		{
			var cityData = GetCityData(levelIdentity.City);
			return cityData.IsLevelCompleted(levelIdentity);
		}

		public bool IsLevelCurrent(LevelIdentity levelIdentity)
		{
			var cityData = GetCityData(levelIdentity.City);
			return cityData.IsLevelCurrent(levelIdentity);
		}

		public bool IsLevelUnlocked(LevelIdentity levelIdentity)
		{
			var cityData = GetCityData(levelIdentity.City);
			return cityData.IsLevelUnlocked(levelIdentity);
		}

		public LevelStats GetLevel(LevelIdentity levelIdentity)
		{
			var cityData = GetCityData(levelIdentity.City);
			return cityData.GetLevel(levelIdentity);
		}

		#endregion

		#endregion
	}
}
