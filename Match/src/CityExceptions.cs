/*
 * Maps each City value to its metadata, asset paths, config file names, unlock state and
 * per-key-building character pairs. CityExtensions builds its metadata table on the first GetMeta
 * call and throws at once if any City value lacks an entry, so a new city needs an entry there.
 * Most path helpers build on FolderName, which joins the city type's prefix, the city's index
 * within its type, and Id. Unlock checks chain back through earlier enum values, and they read or
 * create the city's progress record through Data, which can add entries to the GameProgress it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lime;
using Match.ScreensAndDialogs;
using Match.ScreensAndDialogs.Map;
using KBCharsConfig = Match.ScreensAndDialogs.GameScreen.KBCharsConfig;

namespace Match
{
	public class NotImplementedForCityException : Lime.Exception
	{
		/// <summary>
		/// Passes a format template with the city's Id as its argument.
		/// </summary>
		public NotImplementedForCityException(City city) : base("Not implemented for {0}", city.Id())
		{
		}
	}

	/// <summary>
	///     Contact info about city.
	/// </summary>
	public class CityMetadata
	{
		/// <summary>
		/// Both delegates run on every access rather than once, so Bundle and BundleSize each call
		/// bundleHandler again, and CreateMap builds a fresh map on each call.
		/// </summary>
		private readonly Func<DLCBundle>     bundleHandler;
		private readonly Func<ScreensAndDialogs.Map.Map> mapCreateHandler;

		/// <summary>
		///     Returns <code>null</code> if city is not bonus.
		/// </summary>
		public DLCBundle Bundle => bundleHandler.Invoke();

		/// <summary>
		///     Returns <code>0</code> if city is not bonus.
		/// </summary>
		public int BundleSize => Bundle?.Size ?? 0;

		/// <param name="localizationName">
		///     Name to show to user.
		/// </param>
		/// <param name="kontagentName">
		///     Name as in Kontagent, lower case, underscore.
		/// </param>
		public CityMetadata(string localizationName, string kontagentName,
			Func<ScreensAndDialogs.Map.Map> mapCreateHandler, Func<DLCBundle> bundleHandler)
		{
			this.mapCreateHandler = mapCreateHandler;
			this.bundleHandler    = bundleHandler;

			this.LocalizationName = localizationName;
			this.KontagentName    = kontagentName;
		}

		/// <summary>
		/// Returns whatever the factory gives; for the tutorial entry that is null.
		/// </summary>
		public ScreensAndDialogs.Map.Map CreateMap()
		{
			return mapCreateHandler.Invoke();
		}

		public readonly string LocalizationName;

		public readonly string KontagentName;
	}

	/// <summary>
	///     Whenever you will add new level pack, please provide CityMeta meta for it here.
	/// </summary>
	public static class CityExtensions
	{
		/// <summary>
		/// Null until the first GetMeta call, then filled by FillCityMetadata and not rebuilt.
		/// </summary>
		private static Dictionary<City, CityMetadata> metadata;

		private static void FillCityMetadata()
		{
			metadata = new Dictionary<City, CityMetadata>();

			// Factories that return null mark a city with no map (the tutorial) or no bundle; for
			// the latter, Bundle reads null and BundleSize reads 0.
			metadata[City.Tutorial] = new CityMetadata(
				"[]Tutorial", "tutorial",
				() => null,
				() => null);
			metadata[City.AndysRoom] = new CityMetadata(
				"[]Andy's room!", "andys_room",
				() => new AndysRoom(),
				() => null);

			// bonus packs

			metadata[City.PlanetPizza] = new CityMetadata(
				"[]Pizza Panic!", "planet_pizza",
				() => new PlanetPizza(),
				() => DLCBundles.PlanetPizza);
			metadata[City.GrandCanyon] = new CityMetadata(
				"[]Porkchop Express", "grand_canyon",
				() => new GrandCanyon(),
				() => DLCBundles.GrandCanyon);
			metadata[City.BonniesRoom] = new CityMetadata(
				"[]Bonnies Room", "bonnies_room",
				() => new BonniesRoom(),
				() => DLCBundles.BonniesRoom);
			metadata[City.AndysBackyard] = new CityMetadata(
				"[]Andys Backyard", "andys_backyard",
				() => new AndysBackyard(),
				() => DLCBundles.AndysBackyard);
			metadata[City.PinballMachine] = new CityMetadata(
				"[]Pinball Machine", "pinball_machine",
				() => new PinballMachine(),
				() => DLCBundles.PinballMachine);
			metadata[City.AlsToyBarn] = new CityMetadata(
				"[]Als Toy Barn", "als_toy_barn",
				() => new AlsToyBarn(),
				() => DLCBundles.AlsToyBarn);
			metadata[City.SpaceStation] = new CityMetadata(
				"[]Space Station", "space_station",
				() => new SpaceStation(),
				() => DLCBundles.SpaceStation);
			metadata[City.Forky] = new CityMetadata(
				"[]Forky", "forky",
				() => new Forky(),
				() => DLCBundles.Forky);
			metadata[City.BoEverest] = new CityMetadata(
				"[]Everest", "bo_everest",
				() => new BoEverest(),
				() => DLCBundles.BoEverest);

			// Checks that the table is complete: any value listed by Make.ListOfEnum without an
			// entry makes the first metadata lookup throw NotImplementedForCityException.
			foreach (var city in Make.ListOfEnum<City>())
			{
				if (metadata.ContainsKey(city) == false)
				{
					throw new NotImplementedForCityException(city);
				}
			}
		}

		public static CityMetadata GetMeta(this City city)
		{
			if (metadata == null)
			{
				FillCityMetadata();
			}

			// Indexing throws KeyNotFoundException for a value with no entry, such as an integer
			// cast to City that lies outside the enum.
			return metadata[city];
		}

		public static string GetConfigBase(this City city)
		{
			// Gives "folder/Id"; for example, a common city at normalized index 1 with Id City1
			// gives "01City1/City1".
			return string.Format("{0}/{1}", FolderName(city), Id(city));
		}

		public static bool IsAvailable(this City city)
		{
			// A null city order counts as not available instead of throwing.
			return The.Config.CityOrder?.Contains(city) ?? false;
		}

		public static bool TryGetNext(this City city, out City nextCity)
		{
			nextCity = City.Tutorial;
			// Neighbours come from the configured city order, not from enum values, and the out
			// value is Tutorial whenever false is returned. Example: with the order [A, B, C],
			// city B gives C and true, while city C gives false.
			if (The.Config.CityOrder.Contains(city))
			{
				var currentIndex = The.Config.CityOrder.IndexOf(city);
				if (currentIndex + 1 < The.Config.CityOrder.Count)
				{
					nextCity = The.Config.CityOrder[++currentIndex];
					return true;
				}
			}

			return false;
		}

		public static bool TryGetPrev(this City city, out City prevCity)
		{
			prevCity = City.Tutorial;
			// Works like TryGetNext in the other direction: the first city in the order, or a city
			// not in the order, gives false with Tutorial as the out value.
			if (The.Config.CityOrder.Contains(city))
			{
				var currentIndex = The.Config.CityOrder.IndexOf(city);
				if (currentIndex > 0)
				{
					prevCity = The.Config.CityOrder[--currentIndex];
					return true;
				}
			}

			return false;
		}

		public static string Id(this City city)
		{
			// The level pool (CityConfig.PoolCity) has no enum name and is stored as "PoolCity";
			// folder, config and mask paths all depend on this.
			return city == CityConfig.PoolCity ? "PoolCity" : city.ToString();
		}

		/// Например:
		/// Fun => Event01_Fun
		/// Planet-Pizza => Bonus06_Planet-Pizza
		/// City1 => 01City1
		public static string FolderName(this City city)
		{
			// Negative values fall back to AndysRoom's folder and never reach the type lookup with
			// their own value.
			if ((int) city < 0)
			{
				city = City.AndysRoom;
			}

			// The index is counted from the first value of the city's type, so each type numbers
			// its folders from zero; if a type started at value 10, a city with value 16 would get
			// "06".
			int index = city.GetNormalizedIndex();
			switch (city.Meta().Type)
			{
				case CityType.Common: return $"{index:00}{city.Id()}";
				case CityType.Bonus: return $"Bonus{index:00}_{city.Id()}";
				case CityType.Event: return $"Event{index:00}_{city.Id()}";
				default:
					// Reached for any CityType other than the three handled above.
					throw new ArgumentOutOfRangeException();
			}
		}

		public static string ConfigName(this City city)
		{
			// The pool city gets a fixed file name and skips the index lookup.
			if (city == CityConfig.PoolCity)
			{
				return "LevelsPool.json";
			}

			// Common cities put an underscore after the index, so index 3 with Id X gives
			// "03_X.json"; other types reuse the folder name, giving for example "Bonus06_X.json".
			if (city.Meta().IsCommon)
			{
				int index = city.GetNormalizedIndex();
				return $"{index:00}_{ city.Id()}.json";
			}

			// else
			{
				return city.FolderName() + ".json";
			}
		}

		public static bool TryCustomLoad(this City city)
		{
			return false;
		}

		public static SerializableTexture CreateMapMask(this City city, int bId)
		{
			return new SerializableTexture("Game/Levels/{0}/Data/BG/MapMasks/{1}", city.Id(), bId);
		}

		public static string GetLocalizationName(this City city, bool applyBrackets = false)
		{
			// Passes "ApplyBr" as the first argument when brackets are requested and an empty
			// string otherwise, with the metadata's display name as the text.
			return Toolbox.LocalizeEx(applyBrackets ? "ApplyBr" : "", city.GetMeta().LocalizationName);
		}

		public static string KeyBuildingName(this City city, int kbId)
		{
			return kbId.ToString();
		}

		public static CityData Data(this City city, GameProgress progress)
		{
			// Progress is keyed by the enum's integer value, so renumbering City would detach
			// saved data from its city.
			int cityKey = (int) city;
			// Get-or-create: a missing record is added to progress, so callers that only read
			// still change the GameProgress passed in.
			if (!progress.CityDataMap.TryGetValue(cityKey, out CityData data))
			{
				data = new CityData();
				progress.CityDataMap.Add(cityKey, data);
			}

			// Pads the key-building entries up to the config's count so callers can index them by
			// key-building id; extra entries are kept. Example: with 2 stored and 5 in the config,
			// three default entries are appended.
			var kbCoun = CityTools.GetConfig(city).KeyBuildings.Count;
			while (data.KeyBuildings.Count < kbCoun)
			{
				data.KeyBuildings.Add(new KeyBuildingData());
			}

			return data;
		}

		public static void CheatResetCurrentProgress(this City city, GameProgress progress)
		{
			// Replaces the record outright and also removes the city's claimed-rewards entry; Data
			// pads the fresh record on its next access.
			progress.CityDataMap[(int)city] = new CityData();
			progress.ClaimedRewards.Remove(city);
		}

		public static string MapScenePath(this City city)
		{
			// The scene path repeats the folder name, so folder "01X" gives
			// "Game/Locations/01X/01X".
			return $"Game/Locations/{city.FolderName()}/{city.FolderName()}";
		}

		public static string GetPath(this City city)
		{
			return $"Game/Locations/{city.FolderName()}/";
		}

		public static string GetCornerstonePrefix(this City city)
		{
			var folderName = city.FolderName();
			return $"Game/Locations/{folderName}/Data/CornerStones/";
		}

		public static string GetKBMovieScenePathPrefix(this City city)
		{
			var folderName = city.FolderName();
			// GetPath ends in a slash, so Path.Combine adds no second one, giving for example
			// "Game/Locations/01X/01XKB".
			return Path.Combine(GetPath(city), $"{folderName}KB");
		}

		public static string GetStoreBGPath(this City city)
		{
			return Path.Combine(GetPath(city), "HammStoreBG");
		}

		/// <summary>
		/// Picks one legacy match-around scene for the board, matched to the hit count shared by
		/// the board's unnamed match-arounds, then refreshes each match-around's visual. The level
		/// index seeds the random choice, so the same level and the same candidate list give the
		/// same scene on every call.
		/// </summary>
		public static void SetupLegacyMatchAroundWidget(this City city, Board board, LevelInfo info,
			LevelIdentity levelIdentity)
		{
			// а у нас в кбэ специально индекс левела кинули.
			var index = info.IsKbLevel && levelIdentity.IsKbLevel
				? levelIdentity.KbIndex.Value
				: levelIdentity.Index;

			if (board.NumMatchArounds() > 0)
            {
                var config = CityTools.GetConfig(city);
                var desiredHitCount = 0;
                foreach (var ma in board.MatchArounds)
                {
                    // Only match-arounds with no Id take part. The first nonzero LegacyHitCount
                    // sets the target and any later value that differs throws; for example, counts
                    // 3 and 3 give 3, while 3 and 4 throw.
                    if (ma.Id == null)
                    {
                        if (desiredHitCount == 0)
                        {
                            desiredHitCount = ma.LegacyHitCount;
                        }
                        else
                        {
                            if (desiredHitCount != ma.LegacyHitCount)
                            {
                                throw new InvalidDataException(
                                    $"matcharounds with different hit count on level {levelIdentity.Index} in city {city}");
                            }
                        }
                    }
                }

                // Zero means no unnamed match-around set a hit count, so no widget is created, but
                // the visual refresh below still runs.
                if (desiredHitCount != 0)
                {
                    MatchAroundConfig matchAroundToSpawn = null;
                    var andysRoomConfig = CityTools.GetConfig(City.AndysRoom);
                    // Candidates come from this city's and AndysRoom's regular lists, merged by
                    // Union, which drops duplicates, then filtered to the target hit count.
                    var availableMatchArounds = config.RegularMatchArounds.Union(andysRoomConfig.RegularMatchArounds)
                        .Where(i => i.HitCount == desiredHitCount);
                    if (availableMatchArounds.Count() != 0)
                    {
                        matchAroundToSpawn = availableMatchArounds.GetRandom(new Random(index));
                    }
                    else
                    {
                        // Falls back to the tutorial's list; First throws
                        // InvalidOperationException if that list has no entry with the target hit
                        // count either.
                        matchAroundToSpawn =
                            CityTools.GetConfig(City.Tutorial)
                                .RegularMatchArounds.First(i => i.HitCount == desiredHitCount);
                    }

                    board.LegacyMatchAroundWidget =
                        (Frame) Node.CreateFromAssetBundle(matchAroundToSpawn.ScenePath);
                    // Centres the pivot and names the node after the scene file, so
                    // "a/b/Ring.scene" becomes "Ring".
                    board.LegacyMatchAroundWidget.Pivot = Vector2.Half;
                    board.LegacyMatchAroundWidget.Id =
                        Path.GetFileNameWithoutExtension(matchAroundToSpawn.ScenePath);
                }

                // Runs for every match-around, named or not, whether or not a widget was created.
                foreach (var matchAround in board.MatchArounds)
                {
                    matchAround.UpdateVisual(board);
                    matchAround.UpdateVisualPosition(board);
                }
            }
		}

		/**
		 Provides proper info processing in 2 cases:
		 1) city in flow, it either was completed or not, but in any case it's allowed to play
		 2) city is bonus or event, has its own developer-pointed time restrictions
		*/
		public static bool IsUnlockedInProgress(this City city, GameProgress progress)
		{
			// flow unlocks naturally
			if (city.IsUnlockedInFlow(progress))
			{
				return true;
			}

			// Cities that are not unlocked in the flow split by type: bonus cities unlock once the
			// first playset config is complete, and any other type is treated as timed.
			if (city.Meta().Type == CityType.Bonus)
			{
				// bonuses are unlocked with pool
				return PlaysetModel.PlaysetConfigs[0].IsComplete();
			}
			else
			{
				// events can be timed
				DateTime currentDate = TimeServer.GetTime(false);
				CityData data        = city.Data(progress);
				// Open when the unlock is permanent or the server time is still before
				// UnlockedUntil; the Data call may create the record in progress.
				return data.UnlockedUntil.Permanently() || currentDate < data.UnlockedUntil;
			}
		}

		private static bool IsCompletedInFlow(this City city, GameProgress progress)
		{
			// Needs both completion and flow unlock, so with IsUnlockedInFlow it recurses through
			// earlier cities; && stops at the first city that is not completed.
			return city.Data(progress).IsCityCompleted() &&
			       city.IsUnlockedInFlow(progress);
		}

		public static bool IsUnlockedInFlow(this City city, GameProgress progress)
		{
			// Zero and negative values are outside the flow and return false before the defined
			// check.
			if (!city.IsInFlow())
			{
				return false;
			}

			if (!city.IsDefined())
			{
				throw new NotImplementedForCityException(city);
			}

			if (city.Meta().IsBonus)
			{
				return false;
			}

			if (city == City.AndysRoom)
			{
				return true;
			}

			// Unlock depends on the previous enum value being completed and itself unlocked. For
			// example, value 3 needs value 2 completed and unlocked, which in turn needs value 1,
			// and so on until AndysRoom returns true or some check fails.
			return ((City)((int)city - 1)).IsCompletedInFlow(progress);
		}

		public static CityUnlockRange PromoUnlock(this City city)
		{
			// Returns a default-constructed range; GetUnlockRemainingTime and IsUnlockedByPromo
			// query it.
			return new CityUnlockRange();
		}

		public static bool IsInFlow(this City city)
		{
			return (int) city > 0;
		}

		public static string PlayLevelToUnlockBoosterMessage(this City city, int level)
		{
			switch (city)
			{
				// Only AndysRoom has a message; any other city throws.
				case City.AndysRoom: return "[517]Play Level {0} to unlock!".Localize(level);
				default:
					throw new NotImplementedForCityException(city);
			}
		}

		/// Map char config per kbId
		private static readonly Dictionary<City, KBCharsConfig[]> kbCharsConfigs = new Dictionary<City, KBCharsConfig[]>
		{
			{
				City.AndysRoom,
				new[]
				{
					new KBCharsConfig
					{
						// The array position is the key-building id; an entry with only Left
						// leaves Right at its default. Cities missing from this table get null
						// from GetKBCharsConfig.
						Left  = Character.Woody,
						Right = Character.ToySoldier_Cap
					},
					new KBCharsConfig
					{
						Left  = Character.Woody,
						Right = Character.Slinky
					},
					new KBCharsConfig
					{
						Left  = Character.Rex,
						Right = Character.Hamm
					},
					new KBCharsConfig
					{
						Left  = Character.Woody,
						Right = Character.BoPeep
					},
					new KBCharsConfig
					{
						Left = Character.Woody,
					}
				}
			},
			{
				City.PlanetPizza,
				new[]
				{
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Rex
					},
					new KBCharsConfig
					{
						Left = Character.Buzz,
					},
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Woody
					},
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Hamm
					},
					new KBCharsConfig
					{
						Left = Character.Buzz,
					},
				}
			},
			{
				City.GrandCanyon,
				new[]
				{
					new KBCharsConfig
					{
						Left = Character.Woody,
					},
					new KBCharsConfig
					{
						Left  = Character.Woody,
						Right = Character.Bullseye
					},
					new KBCharsConfig
					{
						Left = Character.Woody,
					},
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Jessie
					},
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Woody
					},
					new KBCharsConfig
					{
						Left  = Character.Woody,
						Right = Character.Buzz
					}
				}
			},

			{
				City.BonniesRoom,
				new[]
				{
					new KBCharsConfig
					{
						Left  = Character.Pricklepants,
						Right = Character.Alien
					},
					new KBCharsConfig
					{
						Left  = Character.Pricklepants,
						Right = Character.Dolly
					},
					new KBCharsConfig
					{
						Left  = Character.Pricklepants,
						Right = Character.Rex
					},
					new KBCharsConfig
					{
						Left  = Character.Pricklepants,
						Right = Character.Slinky
					},
					new KBCharsConfig
					{
						Left = Character.Pricklepants,
					},

					new KBCharsConfig
					{
						Left = Character.Hamm,
					},
					new KBCharsConfig
					{
						Left = Character.Pricklepants,
					}
				}
			},
			{
				City.AndysBackyard,
				new[]
				{
					new KBCharsConfig
					{
						Left = Character.Jessie
					},
					new KBCharsConfig
					{
						Left = Character.Jessie,
					},
					new KBCharsConfig
					{
						Left  = Character.Jessie,
						Right = Character.Rex
					},
					new KBCharsConfig
					{
						Left  = Character.Jessie,
						Right = Character.Rocky_Gibraltar
					},
					new KBCharsConfig
					{
						Left = Character.Jessie,
					},
					new KBCharsConfig
					{
						Left = Character.Jessie,
					}
				}
			},
			{
				City.SpaceStation,
				new[]
				{
					new KBCharsConfig
					{
						Left  = Character.Combat_Carl,
						Right = Character.Rocky_Gibraltar
					},
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Trixie
					},
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Trixie
					},
					new KBCharsConfig
					{
						Left = Character.Combat_Carl,
						Right = Character.Mr_Shark
					},
					new KBCharsConfig
					{
						Left  = Character.Buzz,
						Right = Character.Zurg
					},
					new KBCharsConfig
					{
						Left = Character.Buzz,
					}
				}
			}
		};

		public static KBCharsConfig GetKBCharsConfig(this City city, int kbId)
		{
			// Returns null when the city has no table, such as PinballMachine, or when kbId is at
			// or past the end; AndysRoom with kbId 5 gives null because it lists entries 0 to 4.
			if (kbCharsConfigs.TryGetValue(city, out var kbConfigList))
			{
				if (kbId < kbConfigList.Length)
				{
					return kbConfigList[kbId];
				}
			}
			return null;
		}

        /// <summary>
        /// This and the next two scene paths all sit in the location folder given by FolderName.
        /// </summary>
        public static string GetIntroPath(this City city)
        {
            return $"Game/Locations/{city.FolderName()}/Intro";
        }

        public static string GetMatch3FrontScenePath(this City city)
        {
            return $"Game/Locations/{city.FolderName()}/Match3Front";
        }

        public static string GetMatch3BackScenePath(this City city)
        {
            return $"Game/Locations/{city.FolderName()}/Match3Back";
        }

        public static int GetNormalizedIndex(this City city)
        {
            // Meta comes from CityMetaExtensions and StartingIndex from CityTypeMetaExtensions;
            // the result is the city's offset within its type.
            var meta = CityMetaExtensions.Meta(city);
            int firstIndex = CityTypeMetaExtensions.Meta(meta.Type).StartingIndex;
            return (int)city - firstIndex;
        }
	}
}
