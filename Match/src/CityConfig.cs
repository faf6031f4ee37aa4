/*
 * Holds one city's level layout (main levels, key buildings and branches) plus related content,
 * and caches loaded configs in static state. Get reads the JSON through CfgManager and Yuzu, adds
 * gift-box rewards and key-building dialogs from two companion text files (for any config other
 * than the pool file), and caches the result per City, or in one slot for a config loaded by name.
 * The editing methods change the data lists and keep each entry's Order equal to its 1-based
 * position. Save and WriteConfig serialize the data back. FindLevels and FindLevelTiers walk the
 * pool city, then either every city or the named config, yielding a TierIdentity per match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Yuzu;

using Func_PoolConfig =
    System.Func<Match.LevelIdentifier, bool>;
using Result_ByPool =
    System.Tuple<int, int>;

namespace Match {
	public class CityConfig {
		/// <summary>
		/// Members marked YuzuMember come from the JSON file. The plain public fields below have no
		/// attribute; ReadRewardsConfig and ReadDialogsConfig find them by name through reflection
		/// on public fields, so those text files can never target the list properties above.
		/// </summary>
		public class CityConfigData {
			[YuzuMember]
			public int Version;
			[YuzuMember]
			public List<LevelTierPackConfig> Levels { get; } =
				new List<LevelTierPackConfig>();
			[YuzuMember]
			public List<KeyBuildingTierPackConfig> KeyBuildings { get; } =
                new List<KeyBuildingTierPackConfig>();

			[YuzuMember]
			public List<MatchAroundConfig> RegularMatchArounds { get; } =
                new List<MatchAroundConfig>();

			[YuzuMember]
			public List<CollectibleDesc> Collectibles { get; } = 
                new List<CollectibleDesc>();

			[YuzuMember]
			public List<OfferConfig> Offers { get; } =
				new List<OfferConfig>();

			[YuzuMember]
			public List<BranchConfig> Branches { get; } =
                new List<BranchConfig>();

            /// <summary>
            /// Set by ReadRewardsConfig when a rewards-file key names this field;
            /// GiftBoxBoosterPacksOptions works the same way.
            /// </summary>
            public List<GiftBoxReward> FinalReward = new List<GiftBoxReward>();
            public List<GiftBoxReward> GiftBoxBoosterPacksOptions = new List<GiftBoxReward>();

            public List<GiftBoxConfig> GiftBoxes = new List<GiftBoxConfig>();

            /// <summary>
            /// ReadDialogsConfig replaces both dialog lists wholesale, and a key naming either
            /// field only acts as a section header there.
            /// </summary>
            public List<ScreensAndDialogs.KBDialogScenario> KbIntroDialogs =
                new List<ScreensAndDialogs.KBDialogScenario>();

            public List<ScreensAndDialogs.KBDialogScenario> KbOutroDialogs =
                new List<ScreensAndDialogs.KBDialogScenario>();
		}

		/// <summary>
		/// Matchers for TraverseLevels: each tests one tier pack and reports through tier which
		/// tier matched. Packs whose identifier equals LevelIdentifier.Dummy never match.
		/// </summary>
		private static class TraverseStrategy {
			public delegate bool Traverser<T>(
				TierPackConfig tierPackConfig,
				Func<T, bool> predicate,
				out int tier);

			public static bool ByTierPack(
				TierPackConfig tierPackConfig,
				Func<LevelIdentifier, bool> predicate,
				out int tier) {
				tier = 0;
				return !IsDummy(tierPackConfig) && predicate(tierPackConfig.Level);
			}

            public static bool ByTier(
                TierPackConfig tierPackConfig,
                Func<Guid, bool> predicate,
                out int tier) { 
                // Goes through the shared cache and stops at the first tier whose StatisticsKey
                // passes; if tiers 1 and 3 match, tier is 1.
                var tierPack = LoadTierPack(tierPackConfig);
                for (int i = 0; i < tierPack.Count; i++) {
					if (!IsDummy(tierPackConfig)
                        && predicate(tierPack[i].StatisticsKey)) {
						tier = i;
						return true;
					}
				}
				tier = 0;
				return false;
			}

			/// <summary>
			/// LevelIdentifier.Equals compares keys only, so any identifier sharing Dummy's key
			/// counts as a placeholder.
			/// </summary>
			private static bool IsDummy(TierPackConfig tierPackConfig) {
				return tierPackConfig.Level.Equals(LevelIdentifier.Dummy);
			}
		}

		/// <summary>
		/// Special City values made from negative numbers. Get redirects ExternalCity to the config
		/// last loaded by name, and TraverseCities visits PoolCity first.
		/// </summary>
		public const City PoolCity = (City)(-1);
		public const City ExternalCity = (City)(-2);
		public const City None = (City)(-3);
		public const City DMZ = (City)(-4);
		public const City BonusCountry = (City)(-5);

		/// <summary>
		/// Per-City cache filled by Get and Create and emptied by Invalidate; until then, callers
		/// share the same instance.
		/// </summary>
		private static Dictionary<City, CityConfig> internalConfigs =
			new Dictionary<City, CityConfig>();

        /// <summary>
        /// ReadConfig compares names against this exact string and skips the companion files for
        /// it.
        /// </summary>
        public const string PoolConfigFilename = "LevelsPool.json";

		public static readonly int CurrentVersion = 1;

		/// <summary>
		/// Версия, хранящаяся в файле конфигурации
		/// Сама конфигурация загружается по требованию
		/// </summary>
		public int Version { get { return data.Version; } }
		/// <summary>
		/// These views expose the live lists in data, so entries added by the editing methods show
		/// up immediately.
		/// </summary>
		public IReadOnlyList<LevelTierPackConfig> Levels {
			get { return data.Levels; }
		}
		public IReadOnlyList<KeyBuildingTierPackConfig> KeyBuildings {
			get { return data.KeyBuildings; }
		}
		public IReadOnlyList<MatchAroundConfig> RegularMatchArounds {
			get { return data.RegularMatchArounds; }
		}
		public IReadOnlyList<CollectibleDesc> Collectibles {
			get { return data.Collectibles; }
		}
		public IReadOnlyList<OfferConfig> Offers {
			get { return data.Offers; }
		}
		public IReadOnlyList<BranchConfig> Branches {
			get { return data.Branches; }
		}
        public IReadOnlyList<GiftBoxReward> FinalReward {
            get { return data.FinalReward; }
        }
        public IReadOnlyList<GiftBoxReward> GiftBoxBoosterPacksOptions
        {
            get { return data.GiftBoxBoosterPacksOptions; }
		}
        public IReadOnlyList<GiftBoxConfig> GiftBoxes
        {
            get { return data.GiftBoxes; }
        }
        public IReadOnlyList<ScreensAndDialogs.KBDialogScenario> KbIntroDialogs {
            get { return data.KbIntroDialogs; }
        }

        public IReadOnlyList<ScreensAndDialogs.KBDialogScenario> KbOutroDialogs
        {
            get { return data.KbOutroDialogs; }
        }

        /// <summary>
        /// Renumbers Order for main levels and key buildings from their list positions, overriding
        /// any stored Order; branch levels keep theirs.
        /// </summary>
        public CityConfig(CityConfigData cityConfigData) {
			data = cityConfigData;
			UpdateOrder(data.Levels);
			UpdateOrder(data.KeyBuildings);
		}

		/// <summary>
		/// Holds the object passed to the constructor without copying it, so edits also change the
		/// caller's CityConfigData.
		/// </summary>
		protected CityConfigData data;

		/// <summary>
		/// levelIndex is 0-based and UnlockingLevel is 1-based, so levelIndex 4 with sublevel 2
		/// returns the third level of the first branch whose UnlockingLevel is 5. First throws
		/// InvalidOperationException when no branch matches.
		/// </summary>
		public LevelTierPackConfig GetLevel(int levelIndex, int? sublevel) {
			if (sublevel.HasValue) {
				var branch = Branches.First(b => b.UnlockingLevel == levelIndex + 1);
				return branch.Levels[sublevel.Value];
			}

			return Levels[levelIndex];
		}

		public bool HasKeyTier(int levelIndex, int? sublevel) {
			return Levels[levelIndex].HaveKeyTier;
		}

		public int GetKeyTier(int levelIndex, int? sublevel) {
			return Levels[levelIndex].KeyTier;
		}

		public int GetSaltTier(int levelIndex) {
			return Levels[levelIndex].TierToUnlockKB;
		}

		/// <summary>
		/// Appends, so Order = Count + 1 agrees with UpdateOrder; with three levels, the new one
		/// gets Order 4.
		/// </summary>
		public LevelTierPackConfig AddLevel(LevelIdentifier levelId) {
			if (levelId == null || levelId.Equals(LevelIdentifier.Dummy)) {
				throw new ArgumentException(
					string.Format("Invalid {0}", "levelId"),
					"levelId");
			}
			
			var newLevel = new LevelTierPackConfig {
				Order = Levels.Count + 1,
				Level = levelId
			};
			data.Levels.Add(newLevel);

			return newLevel;
		}

		public KeyBuildingTierPackConfig AddKeyBuilding(
				LevelIdentifier kbLevelId) {
			if (kbLevelId == null || kbLevelId.Equals(LevelIdentifier.Dummy)) {
				throw new ArgumentException(
					string.Format("Invalid {0}", "kbLevelId"),
					"kbLevelId");
			}

			var newKb = new KeyBuildingTierPackConfig {
				Order = KeyBuildings.Count + 1,
				Level = kbLevelId
			};
			data.KeyBuildings.Add(newKb);

			return newKb;
		}

		/// <summary>
		/// Two branches may share an UnlockingLevel; every lookup uses First, so the earliest added
		/// wins.
		/// </summary>
		public BranchConfig AddBranch(int unlockingLevel) {
			var branch = new BranchConfig {
				UnlockingLevel = unlockingLevel
			};
			data.Branches.Add(branch);
			return branch;
		}

		public LevelTierPackConfig AddBranchLevel(
				LevelIdentifier branchLevelId,
				BranchConfig branch) {
			if (branchLevelId == null || branchLevelId.Equals(LevelIdentifier.Dummy)) {
				throw new ArgumentException(
					string.Format("Invalid {0}", "branchLevelId"),
					"branchLevelId");
			}

			var newLevel = new LevelTierPackConfig {
				Order = branch.Levels.Count + 1,
				Level = branchLevelId
			};
			branch.Levels.Add(newLevel);

			return newLevel;
		}

		/// <summary>
		/// Unlike AddLevel, this ignores null or Dummy without throwing. Inserting X at 1 into [A,
		/// B, C] gives [A, X, B, C], renumbered 1 to 4.
		/// </summary>
		public void InsertLevel(int index, LevelIdentifier levelId) {
			if (levelId == null || levelId.Equals(LevelIdentifier.Dummy)) {
				return;
			}

			data.Levels.Insert(index,
				new LevelTierPackConfig {
					Level = levelId
				});
			UpdateOrder(data.Levels);
		}

		/// <summary>
		/// Reads the identifier before removal so it can be returned; the entries after it move up
		/// one Order.
		/// </summary>
		public LevelIdentifier RemoveLevelAt(int index) {
			var prevLevelId = data.Levels[index].Level;
			data.Levels.RemoveAt(index);
			UpdateOrder(data.Levels);
			return prevLevelId;
		}

		/// <summary>
		/// Swaps only the identifier in place, so the entry's position and Order stay; the same
		/// holds for ReplaceLevelAt and ReplaceKeyBuildingAt.
		/// </summary>
		public LevelIdentifier ReplaceBranchLevelAt(
				int index,
				LevelIdentifier levelId,
				int branchUnlockingLevel) {
			var branch = data.Branches.First(b => b.UnlockingLevel == branchUnlockingLevel);
			var level = branch.Levels[index];
			var prevLevelId = level.Level;
			level.Level = levelId;

			return prevLevelId;
		}

		public LevelIdentifier ReplaceLevelAt(int index, LevelIdentifier levelId) {
			var level = data.Levels[index];
			var prevLevelId = level.Level;
			level.Level = levelId;
			return prevLevelId;
		}

		public LevelIdentifier ReplaceKeyBuildingAt(
				int index,
				LevelIdentifier kbId) {
			var kb = data.KeyBuildings[index];
			var prevLevelId = kb.Level;
			kb.Level = kbId;
			
			return prevLevelId;
		}

		/// <summary>
		/// Shrinking calls RemoveAt(length) repeatedly, because each removal shifts the tail down,
		/// and returns the removed identifiers in their former order: five levels cut to 3 return
		/// those at 0-based positions 3 and 4. Growing appends Dummy placeholders and returns an
		/// empty array, as does an unchanged length. Levels views the same list, so Count + 1 rises
		/// with each placeholder.
		/// </summary>
		public LevelIdentifier[] SetLevelsLength(int length) {
			if (data.Levels.Count > length) {
				var removedLevelIdentifiers =
					new LevelIdentifier[data.Levels.Count - length];
				for (int i = 0; i < removedLevelIdentifiers.Length; i++) {
					removedLevelIdentifiers[i] = data.Levels[length].Level;
					data.Levels.RemoveAt(length);
				}

				return removedLevelIdentifiers;
			} else {
				while (data.Levels.Count != length) {
					data.Levels.Add(new LevelTierPackConfig {
						Order = Levels.Count + 1,
						Level = LevelIdentifier.Dummy,
					});
				}
			}

			return new LevelIdentifier[0];
		}

		/// <summary>
		/// Same trimming and padding as SetLevelsLength, applied to key buildings.
		/// </summary>
		public LevelIdentifier[] SetKeyBuildingsLength(int length) {
			if (data.KeyBuildings.Count > length) {
				var removedLevelIdentifiers =
					new LevelIdentifier[data.KeyBuildings.Count - length];
				for (int i = 0; i < removedLevelIdentifiers.Length; i++) {
					removedLevelIdentifiers[i] = data.KeyBuildings[length].Level;
					data.KeyBuildings.RemoveAt(length);
				}

				return removedLevelIdentifiers;
			} else {
				while (data.KeyBuildings.Count != length) {
					data.KeyBuildings.Add(new KeyBuildingTierPackConfig {
						Order = KeyBuildings.Count + 1,
						Level = LevelIdentifier.Dummy,
					});
				}
			}

			return new LevelIdentifier[0];
		}

		/// <summary>
		/// Throws when city.IsDefined() is false. Only the in-memory cache is checked: a cached
		/// config is returned as it is, ignoring the version and sizes passed. Otherwise a new
		/// config is padded with Dummy entries and saved, which overwrites any existing file unless
		/// WriteConfig finds identical bytes. An IOException returns null and caches nothing.
		/// </summary>
		public static CityConfig Create(
				City city,
				int configVersion,
				int numberOfLevels,
				int numberOfKb) {
			if (!city.IsDefined()) {
				throw new ArgumentException(string.Format(
					"The '{0}' must be in-game city. See {1}",
					"city",
					typeof(City)));
			}

			CityConfig cityConfig;
			if (internalConfigs.TryGetValue(city, out cityConfig)) {
				return cityConfig;
			}

			cityConfig = new CityConfig(new CityConfigData {
				Version = configVersion
			});
			cityConfig.SetLevelsLength(numberOfLevels);
			cityConfig.SetKeyBuildingsLength(numberOfKb);

			try {
				cityConfig.Save(city);
			} catch (IOException) {
				return null;
			}

			internalConfigs.Add(city, cityConfig);

			return cityConfig;
		}

		/// <summary>
		/// ExternalCity goes to the name-based overload with the last external name, so it reads
		/// with onlyLocal true and returns null when no name is set. A forced reload replaces the
		/// cached instance, and earlier references keep the old one. FileNotFoundException returns
		/// null without caching, so the next call retries; other exceptions propagate.
		/// </summary>
		public static CityConfig Get(
				City city,
				bool onlyLocal = false,
				bool forceLoad = false) {
			if (city == ExternalCity) {
				return Get(externalConfigName, forceLoad);
			}

			if (forceLoad || !internalConfigs.ContainsKey(city)) {
				try {
					var cityConfig = ReadConfig(
						city.ConfigName(),
						onlyLocal);
					internalConfigs[city] = cityConfig;
				} catch (FileNotFoundException) {
					return null;
				}
			}
			return internalConfigs[city];
		}

		/// <summary>
		/// Single slot for a config loaded by name. Get(string) and SaveExternal set it, Invalidate
		/// clears it, and TraverseCities checks it.
		/// </summary>
		private static string externalConfigName = null;
		private static CityConfig externalConfig = null;

		/// <summary>
		/// Rereads when forced, when the slot is empty or when the name differs, so alternating two
		/// names reads from disk each time. A missing file empties the slot.
		/// </summary>
		public static CityConfig Get(
				string configName,
				bool forceLoad = false) {
			if (string.IsNullOrEmpty(configName)) {
				return null;
			}

			if (forceLoad
					|| externalConfig == null
					|| !externalConfigName.Equals(configName)) {
				try {
					externalConfig = ReadConfig(configName, true);
					externalConfigName = configName;
				} catch (FileNotFoundException) {
					externalConfig = null;
					externalConfigName = null;
				}
			}
			return externalConfig;
		}

		/// <summary>
		/// The next Get of either kind rereads from disk; instances already returned stay usable
		/// but are no longer shared.
		/// </summary>
		public static void Invalidate() {
			externalConfigName = null;
			externalConfig = null;
			internalConfigs.Clear();
		}

		/// <summary>
		/// Fills the slot before writing, so a later Get with the same name returns this instance
		/// without reading the file.
		/// </summary>
		public void SaveExternal(string configName) {
			externalConfigName = configName;
			externalConfig = this;
			WriteConfig(configName, data);
		}

        /// <summary>
        /// For ExternalCity, writes under the last external name and does nothing when none is set.
        /// Only the JSON is written; the rewards and dialogs text files are never written here.
        /// </summary>
        public void Save(City city) {
            if (city == ExternalCity) {
                if (!string.IsNullOrEmpty(externalConfigName))
                    WriteConfig(externalConfigName, data);
            } else {
                WriteConfig(city.ConfigName(), data);
            }
        }

        public static void SaveConfig(City city) {
            Get(city)?.Save(city);
        }

        private static CityConfig ReadConfig(
				string configName,
				bool onlyLocal) {
			CityConfigData configData;
			using (var stream = CfgManager
                    .OpenConfigFileRead(configName, onlyLocal)) {
				configData = (CityConfigData)YuzuWrapper
                    .ReadObject<CityConfigData>(stream, null);
			}

            // Companion names come from the text before the first dot, so "City1.json" leads to
            // "City1.txt" and "City1Dialogs.cfg". Exceptions from opening them reach the caller.
            if (configName != PoolConfigFilename) {
                configName = configName.Split('.')[0];
                ReadRewardsConfig(configName + ".txt", onlyLocal, ref configData);
                ReadDialogsConfig(configName + "Dialogs.cfg", onlyLocal, ref configData);
            }

            return new CityConfig(configData);
        }

        /// <summary>
        /// A key naming a scenario-list field of CityConfigData toggles isIntro, which starts
        /// false, so the first header selects intro and the next selects outro; it also resets the
        /// scenario index. A KBDialogScenario field key starts a new scenario in the current list.
        /// Any other key names a Cue field that is filled on the last cue.
        /// </summary>
        private static void ReadDialogsConfig(
                string dialogsConfigName,
                bool onlyLocal,
                ref CityConfigData configData) {
            var introScenarios = new List<ScreensAndDialogs.KBDialogScenario>();
            var outroScenarios = new List<ScreensAndDialogs.KBDialogScenario>();

            var isIntro = false;
            var curScenarioIdx = -1;

            using (var stream =
                    CfgManager.OpenConfigFileRead(dialogsConfigName, onlyLocal))
                using (var streamReader = new StreamReader(stream)) {
                var lineIndex = 0;
                // Reads until ReadLine returns null at the end of the stream.
                while (streamReader.ReadLine() is var line && line != null) {
                    lineIndex++;
                    var commentIndex = line.IndexOf("//");
                    if (commentIndex >= 0) {
                        line = line.Substring(0, commentIndex);
                    }

                    line = line.Trim();
                    if (line.Length == 0) {
                        continue;
                    }

                    // At most two parts keeps later colons in the value: "K: a: b" gives key K and
                    // value "a: b". Every non-blank line needs a colon, or keyValue[1] throws.
                    var keyValue = line.Split(new[] { ':' }, 2);
                    var key = keyValue[0].Trim();
                    var value = keyValue[1].Trim();
                    var field = typeof(CityConfigData).GetField(key);
                    if (field != null) {
                        if (field.FieldType == typeof(List<ScreensAndDialogs.KBDialogScenario>)) {
                            isIntro = !isIntro;
                            curScenarioIdx = -1;
                        }
                    } else {
                        field = typeof(ScreensAndDialogs.KBDialogScenario).GetField(key);
                        if (field != null) {
                            curScenarioIdx++;
                            if (isIntro) {
                                introScenarios.Add(new ScreensAndDialogs.KBDialogScenario());
                            } else {
                                outroScenarios.Add(new ScreensAndDialogs.KBDialogScenario());
                            }
                        } else {
                            field = typeof(ScreensAndDialogs.KBDialogScenario.Cue).GetField(key);
                            // An integer value sets Skip on the last cue whatever the key: "1"
                            // gives true, while "0" and "-1" give false.
                            if (int.TryParse(value, out var skip)) {
                                var skipVal = skip > 0;
                                if (isIntro) {
                                    introScenarios[curScenarioIdx].Cues.Last().Skip = skipVal;
                                } else {
                                    outroScenarios[curScenarioIdx].Cues.Last().Skip = skipVal;
                                }
                            } else if (Toolbox.TryParseEnum(value, out ScreensAndDialogs.Character heroicChar)) {
                                // new Cue
                                if (isIntro) {
                                    // Only a value that parses as a Character opens a cue, so each
                                    // cue's Character line must come before its Side, string or
                                    // Skip lines.
                                    introScenarios[curScenarioIdx].Cues.Add(new ScreensAndDialogs.KBDialogScenario.Cue());
                                } else {
                                    outroScenarios[curScenarioIdx].Cues.Add(new ScreensAndDialogs.KBDialogScenario.Cue());
                                }

                                // write field
                                if (isIntro) {
                                    field.SetValue(introScenarios[curScenarioIdx].Cues.Last(), heroicChar);
                                } else {
                                    field.SetValue(outroScenarios[curScenarioIdx].Cues.Last(), heroicChar);
                                }
                            } else if (Toolbox.TryParseEnum(value, out ScreensAndDialogs.Side heroicSide)) {
                                // write field
                                if (isIntro) {
                                    field.SetValue(introScenarios[curScenarioIdx].Cues.Last(), heroicSide);
                                } else {
                                    field.SetValue(outroScenarios[curScenarioIdx].Cues.Last(), heroicSide);
                                }
                            } else if (field.FieldType == typeof(string)) {
                                // write field
                                if (isIntro) {
                                    field.SetValue(introScenarios[curScenarioIdx].Cues.Last(), value);
                                } else {
                                    field.SetValue(outroScenarios[curScenarioIdx].Cues.Last(), value);
                                }
                            }
                        }
                    }
                }
                configData.KbIntroDialogs = introScenarios;
                configData.KbOutroDialogs = outroScenarios;
            }
        }

        /// <summary>
        /// Same line format as the dialogs reader. Keys resolve against CityConfigData fields
        /// first, then GiftBoxConfig fields, and must name one of them. An int key starts a new box
        /// and sets the value, which is 0 if unparsable. A reward-list key of GiftBoxConfig fills
        /// the current box and appends it, while one of CityConfigData goes straight into
        /// configData. So each box is an int line followed by its reward line.
        /// </summary>
        private static void ReadRewardsConfig(
                string txtConfigName,
                bool onlyLocal,
                ref CityConfigData configData) {
			using (var stream = CfgManager
                    .OpenConfigFileRead(txtConfigName, onlyLocal)) {
                var giftBoxes = new List<GiftBoxConfig>();

                using (var streamReader = new StreamReader(stream)) {

                    var lineIndex = 0;
                    var giftBoxConfig = new GiftBoxConfig();
                    while (streamReader.ReadLine() is var line && line != null) {
                        lineIndex++;
                        var commentIndex = line.IndexOf("//");
                        if (commentIndex >= 0) {
                            line = line.Substring(0, commentIndex);
                        }

                        line = line.Trim();
                        if (line.Length == 0) {
                            continue;
                        }

                        var keyValue = line.Split(new[] { ':' }, 2);
                        var key = keyValue[0].Trim();
                        var value = keyValue[1].Trim();
                        var field = typeof(CityConfigData).GetField(key) ??
                                    typeof(GiftBoxConfig).GetField(key);

                        if (field.FieldType == typeof(List<GiftBoxReward>)) {
                            var rewards = ReadGiftBoxRewards(keyValue);
                            if (field.DeclaringType == typeof(CityConfigData)) {
                                field.SetValue(configData, rewards);
                            } else {
                                field.SetValue(giftBoxConfig, rewards);
                                giftBoxes.Add(giftBoxConfig);
                            }
                        } else if (field.FieldType == typeof(int)) {
                            giftBoxConfig = new GiftBoxConfig();
                            int.TryParse(value, out var intVal);
                            field.SetValue(giftBoxConfig, intVal);
                        }
                    }
                }
                configData.GiftBoxes = giftBoxes;
            }
        }

        /// <summary>
        /// Adds one entry per comma-separated piece whatever TryParse returns, so "a, b, c" yields
        /// three entries in order.
        /// </summary>
        private static List<GiftBoxReward> ReadGiftBoxRewards(string[] keyValue) {
            List<GiftBoxReward> ret = new List<GiftBoxReward>();
            foreach (var str in keyValue[1].Split(',')) {
                GiftBoxReward.TryParse(str.Trim(), out var reward);
                ret.Add(reward);
            }

            return ret;
        }

        /// <summary>
        /// Serializes to memory and compares it with the existing file byte by byte, skipping '\r'
        /// on both sides. On a match nothing is written, so "a\r\nb" against "a\nb" causes no
        /// rewrite. Any exception while comparing, such as a missing file, is swallowed and leads
        /// to a full write from the start of the buffer.
        /// </summary>
        private static void WriteConfig(
				string configName,
				CityConfigData data) {
			using (var memStream = new MemoryStream()) {
				YuzuWrapper.WriteObject(memStream, data, YuzuWrapper.Format.JSON);
				try {
					using (var existStream = CfgManager
                            .OpenConfigFileRead(configName, true)) {
						memStream.Seek(0, SeekOrigin.Begin);
						while (true) {
							int memByte;
							do {
								memByte = memStream.ReadByte();
							} while (memByte == '\r');
							int existByte;
							do {
								existByte = existStream.ReadByte();
							} while (existByte == '\r');
							// Both streams ended together; if only one ends, -1 differs from the
							// other byte and the loop breaks to write.
							if (memByte == -1 && existByte == -1) {
								return;
							}
							if (memByte != existByte) {
								break;
							}
						}
					}
				} catch (Exception) {}
				using (var destStream = CfgManager
                        .OpenConfigFileWrite(configName)) {
					memStream.Seek(0, SeekOrigin.Begin);
					memStream.CopyTo(destStream);
				}
			}
		}

		/// <summary>
		/// For branch identities, finds the branch whose UnlockingLevel is Index + 1 and takes the
		/// entry at Sublevel. Key buildings use KbIndex, and all others use Levels[Index]. The pack
		/// comes from LevelsConfigCache.
		/// </summary>
		public static LevelInfoTierPack LoadTierPack(
				LevelIdentity levelIdentity,
				bool onlyLocal = false) {
			var cityConfig = Get(levelIdentity.City);

			if (levelIdentity.IsBranchLevel) {
				var branch = cityConfig.Branches.First(
					b => b.UnlockingLevel == levelIdentity.Index + 1);
				return LoadTierPack(
					branch.Levels[levelIdentity.Sublevel.Value],
					onlyLocal);
			}
			return LoadTierPack(
				levelIdentity.IsKbLevel
					? (TierPackConfig)cityConfig.KeyBuildings[
						levelIdentity.KbIndex.Value]
					: cityConfig.Levels[levelIdentity.Index],
				onlyLocal);
		}

		public static TierPackConfig GetTierPackConfig(LevelIdentity identity) {
			var cityConfig = Get(identity.City);

			return identity.IsKbLevel
				? (TierPackConfig)cityConfig.KeyBuildings[
					identity.KbIndex.Value]
				: cityConfig.Levels[identity.Index];
		}

		public static LevelInfoTierPack LoadTierPack(
				TierPackConfig config,
				bool onlyLocal = false) {
			return LevelsConfigCache.Instance.GetInfoTierPack(
				config,
				onlyLocal);
		}

		public static LevelInfoTierPack LoadTierPackFromDisk(
				LevelIdentity identity,
				bool onlyLocal = false) {
			return LoadTierPackFromDisk(
				GetTierPackConfig(identity),
				onlyLocal);
		}

		/// <summary>
		/// Passes Order - 1, the 0-based position, so Order 3 gives 2. Stamping Identifier and each
		/// tier's FileName lets CityConfigExtensions.Save write the pack back.
		/// </summary>
		public static LevelInfoTierPack LoadTierPackFromDisk(
				TierPackConfig tierPackConfig,
				bool onlyLocal = false) {
			var filename = tierPackConfig.Level.GetFilename();
			using (var stream = CfgManager.OpenLevelFileRead(
					filename,
					onlyLocal)) {
				var tierPack = LevelInfoTierPack.LoadTiers(
					stream,
					tierPackConfig.Order - 1,
					tierPackConfig is KeyBuildingTierPackConfig);
				tierPack.Identifier = tierPackConfig.Level;

				foreach (var info in tierPack) {
					info.FileName = filename;
				}

				return tierPack;
			}
		}

		/// <summary>
		/// Matches by key only. All searches are lazy: configs are loaded and scanned only as the
		/// sequence is enumerated.
		/// </summary>
		public static IEnumerable<TierIdentity> FindLevels(
				LevelIdentifier identifier) {
			return FindLevels(identifier.Equals);
		}

		public static IEnumerable<TierIdentity> FindLevels(
				Func_PoolConfig predicate) {
			return TraverseCities<LevelIdentifier>(
				TraverseStrategy.ByTierPack,
				predicate);
		}

        public static IEnumerable<TierIdentity> FindLevelTiers(
                Func<Guid, bool> predicate) {
            return TraverseCities<Guid>(
                TraverseStrategy.ByTier,
                predicate);
		}

		/// <summary>
		/// Assigns 1-based Order in list order: three entries get 1, 2 and 3.
		/// </summary>
		private static void UpdateOrder(
				IEnumerable<TierPackConfig> tierPackConfigs) {
			int order = 0;
			foreach (var tierPackConfig in tierPackConfigs) {
				tierPackConfig.Order = ++order;
			}
		}

		/// <summary>
		/// Checks the external slot only when enumeration gets past the pool. While a named config
		/// is loaded, only that config follows the pool; otherwise every city from
		/// CityTools.EnumerateCities does.
		/// </summary>
		private static IEnumerable<TierIdentity> TraverseCities<T>(
				TraverseStrategy.Traverser<T> traverser,
				Func<T, bool> predicate) {
			foreach (TierIdentity tierIdentity in
					TraverseCity(PoolCity, traverser, predicate)) {
				yield return tierIdentity;
			}
			if (externalConfig == null) {
				foreach (City city in CityTools.EnumerateCities()) {
					foreach (TierIdentity tierIdentity in
							TraverseCity(city, traverser, predicate)) {
						yield return tierIdentity;
					}
				}
			} else {
				foreach (TierIdentity tierIdentity in
						TraverseCity(ExternalCity, traverser, predicate)) {
					yield return tierIdentity;
				}
			}
		}

		/// <summary>
		/// A missing config yields nothing. Main levels pass their position as the second
		/// TierIdentity argument. Key buildings pass -1 there and their position third. Branch
		/// levels pass UnlockingLevel - 1 there and their position fourth. The tier comes last, so
		/// tier 2 of the second entry of the branch unlocked at 5 gives (city, 4, null, 1, 2).
		/// </summary>
		private static IEnumerable<TierIdentity> TraverseCity<T>(
				City city,
				TraverseStrategy.Traverser<T> traverser,
				Func<T, bool> predicate) {
			var config = Get(city);
			if (config == null) {
				yield break;
			}

			foreach (var levelInfo in TraverseLevels(config.Levels,
					traverser,
					predicate)) {
				yield return new TierIdentity(
					city,
					levelInfo.Item1,
					null,
					null,
					levelInfo.Item2);
			}

			foreach (var kbInfo in TraverseLevels(config.KeyBuildings,
					traverser,
					predicate)) {
                yield return new TierIdentity(
					city,
					-1,
					kbInfo.Item1,
					null,
					kbInfo.Item2);
			}

			foreach (var branch in config.Branches) {
				foreach (var levelInfo in TraverseLevels(branch.Levels,
						traverser,
						predicate)) {
					yield return new TierIdentity(
						city,
						branch.UnlockingLevel - 1,
						null,
						levelInfo.Item1,
						levelInfo.Item2);
				}
			}
		}

		/// <summary>
		/// Counts every entry, dummy or not, so a match at the third entry yields (2, tier).
		/// </summary>
		private static IEnumerable<Result_ByPool> TraverseLevels<T>(
			IEnumerable<TierPackConfig> source,
			TraverseStrategy.Traverser<T> traverser,
			Func<T, bool> predicate) {
			int level = 0; // Result_ByPool.Item1 / TierIdentity.Level
			foreach (var tierPackConfig in source) {
				int tier;
				if (traverser(tierPackConfig, predicate, out tier)) {
					yield return Tuple.Create(
						level,
						tier);
				}
				++level;
			}
		}
	}
}
