/*
 * Static catalogue of playsets, each with its items, asset bundle and bonus chapter city. Unlock
 * and seen state is never stored here; each query reads PlaysetProgress.Items, keyed by the set
 * Name or by "Set.Item" ids built by ItemConfig.GetId. Further helpers turn dotted ids back into
 * configs, find an item by name, and search city configs for the reward that grants an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match
{
	public static class PlaysetModel
	{
		/// <summary>
		/// Name is the progress key for the set and the prefix of every item id in it.
		/// </summary>
		public class PlaysetConfig
		{
			public string Name;
			public string LocalizableName;
			public string BundleName;
			public ItemConfig[] Items;
			public City BonusChapter;
			public bool IsAvailableForPlayer;

			public bool IsUnlocked()
			{
				return PlaysetProgress.Items.ContainsKey(Name);
			}

			public bool IsUnlockedAndSeen()
			{
				return PlaysetProgress.Items.TryGetValue(Name, out var item) && item.HasBeenSeen;
			}

			/// <summary>
			/// An empty Items array would make this equal to IsUnlocked, since All is true on an
			/// empty sequence.
			/// </summary>
			public bool IsComplete()
			{
				return IsUnlocked() && Items.All(i => i.IsUnlocked(this));
			}

			public bool IsCompleteAndSeen()
			{
				// The set entry and every item entry must exist and have HasBeenSeen set.
				return IsUnlockedAndSeen() && Items.All(i => i.IsUnlockedAndSeen(this));
			}

			public List<(ItemConfig, PlaysetProgress.ItemProgress)> GetNewItems()
			{
				return EnumerateNewItems().ToList();
			}

			/// <summary>
			/// True if the set entry exists but is unseen, or if any unlocked item is unseen. Item
			/// entries count even when the set entry is missing: with "Buzz" absent and an unseen
			/// "Buzz.Item01" present, the result is true.
			/// </summary>
			public bool ExistsSomethingNew()
			{
				if (PlaysetProgress.Items.TryGetValue(Name, out var item) && !item.HasBeenSeen)
				{
					return true;
				}

				return EnumerateNewItems().Any();
			}

			public List<(ItemConfig, PlaysetProgress.ItemProgress)> GetUnlockedItems()
			{
				return EnumerateUnlockedItems().ToList();
			}

			public List<(ItemConfig, PlaysetProgress.ItemProgress)> GetUnlockedAndSeenItems()
			{
				// The dialog's progress counter is built from the length of this list.
				return EnumerateUnlockedItems().Where(i => i.Item2.HasBeenSeen).ToList();
			}

			private IEnumerable<(ItemConfig, PlaysetProgress.ItemProgress)> EnumerateNewItems()
			{
				return EnumerateUnlockedItems().Where(item => !item.Item2.HasBeenSeen);
			}

			/// <summary>
			/// Lazy, in Items order; items with no progress entry are skipped, and the dictionary
			/// is read afresh on each enumeration.
			/// </summary>
			private IEnumerable<(ItemConfig, PlaysetProgress.ItemProgress)> EnumerateUnlockedItems()
			{
				foreach (var i in Items)
				{
					var progress = i.GetProgress(this);
					if (progress != null)
					{
						yield return (i, progress);
					}
				}
			}

			/// <summary>
			/// Returns null when the set is not unlocked.
			/// </summary>
			public PlaysetProgress.ItemProgress GetProgress()
			{
				PlaysetProgress.Items.TryGetValue(Name, out var progress);
				return progress;
			}
		}

		public class ItemConfig
		{
			public string Name;
			public string LocalizableName;
			public string Info;
			public string Texture;

			/// <summary>
			/// Set "Woody" with item "Item02" gives "Woody.Item02", the same form
			/// ResolvePlaysetById splits on '.'.
			/// </summary>
			public string GetId(PlaysetConfig playsetConfig)
			{
				return $"{playsetConfig.Name}.{Name}";
			}

			public bool IsUnlocked(PlaysetConfig playsetConfig)
			{
				return PlaysetProgress.Items.ContainsKey(GetId(playsetConfig));
			}

			public bool IsUnlockedAndSeen(PlaysetConfig playsetConfig)
			{
				return PlaysetProgress.Items.TryGetValue(GetId(playsetConfig), out var progress) && progress.HasBeenSeen;
			}

			public PlaysetProgress.ItemProgress GetProgress(PlaysetConfig playsetConfig)
			{
				PlaysetProgress.Items.TryGetValue(GetId(playsetConfig), out var progress);
				return progress;
			}

			/// <summary>
			/// Walks every City value except CityConfig.None in enum order and returns the first
			/// match. A final reward match reports the city's level count, and a gift box match
			/// reports that box's UnlockingLevel. The final reward is checked before the gift boxes
			/// of the same city. Returns null when no reward grants the item.
			/// </summary>
			public (City city, int unlockingLevel)? SearchUnlockingLevel(PlaysetConfig playsetConfig)
			{
				var itemId = GetId(playsetConfig);

				foreach (var city in Make.ListOfEnum<City>().Where(c => c != CityConfig.None))
				{
					var cityConfig = CityTools.GetConfig(city);

					if (cityConfig.FinalReward != null)
					{
						if (cityConfig.FinalReward.Any(reward => reward.Type == GiftBoxRewardType.Playset && reward.Playset == itemId))
						{
							return (city, cityConfig.Levels.Count);
						}
					}
					
					foreach (var box in cityConfig.GiftBoxes)
					{
						if (box.Rewards.Any(reward => reward.Type == GiftBoxRewardType.Playset && reward.Playset == itemId))
						{
							return (city, box.UnlockingLevel);
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// List order matters: the first entry is the set a new PlaysetProgress pre-unlocks.
		/// BonusChapter values may repeat across sets.
		/// </summary>
		public static List<PlaysetConfig> PlaysetConfigs = new List<PlaysetConfig>()
		{
			new PlaysetConfig()
			{
				// BundleName and each item's Texture share the folder "Shell/Playsets/" +
				// BundleName, the same root the list dialog builds for Avatar and Sky images.
				Name = "Woody",
				BundleName = "01Woody",
				LocalizableName = "📌Sheriff Woody",
				BonusChapter = City.GrandCanyon,
				IsAvailableForPlayer = true,
				Items = new ItemConfig[]
				{
					new ItemConfig()
					{
						Name = "Item01",
						LocalizableName = "📌Wagon",
						Info = "📌Fun fact about Wagon",
						Texture = "Shell/Playsets/01Woody/Item01"
					},
					new ItemConfig()
					{
						Name = "Item02",
						LocalizableName = "📌Sheriff",
						Info = "📌Fun fact about Sheriff",
						Texture = "Shell/Playsets/01Woody/Item02"
					},
					new ItemConfig()
					{
						Name = "Item03",
						LocalizableName = "📌Bank",
						Info = "📌Fun fact about Bank",
						Texture = "Shell/Playsets/01Woody/Item03"
					}
				}
			},
			new PlaysetConfig()
			{
				Name = "Buzz",
				BundleName = "02Buzz",
				LocalizableName = "📌Space Ranger Buzz",
				BonusChapter = City.SpaceStation,
				IsAvailableForPlayer = true,
				Items = new ItemConfig[]
				{
					new ItemConfig()
					{
						Name = "Item01",
						LocalizableName = "📌Ship",
						Info = "📌Fun fact about Ship",
						Texture = "Shell/Playsets/02Buzz/Item01"
					},
					new ItemConfig()
					{
						Name = "Item02",
						LocalizableName = "📌Star Command HQ",
						Info = "📌Fun fact about Star Command HQ",
						Texture = "Shell/Playsets/02Buzz/Item02"
					},
					new ItemConfig()
					{
						Name = "Item03",
						LocalizableName = "📌Sign",
						Info = "📌Fun fact about Sign",
						Texture = "Shell/Playsets/02Buzz/Item03"
					}
				}
			},
			new PlaysetConfig()
			{
				Name = "Jessie",
				BundleName = "03Jessie",
				LocalizableName = "📌Cowgirl Jessie",
				BonusChapter = City.GrandCanyon,
				IsAvailableForPlayer = true,
				Items = new ItemConfig[]
				{
					new ItemConfig()
					{
						Name = "Item01",
						LocalizableName = "📌House",
						Info = "📌Fun fact about House",
						Texture = "Shell/Playsets/03Jessie/Item01"
					},
					new ItemConfig()
					{
						Name = "Item02",
						LocalizableName = "📌Train Depot",
						Info = "📌Fun fact about Train Depot",
						Texture = "Shell/Playsets/03Jessie/Item02"
					},
					new ItemConfig()
					{
						Name = "Item03",
						LocalizableName = "📌Train",
						Info = "📌Fun fact about Train",
						Texture = "Shell/Playsets/03Jessie/Item03"
					}
				}
			},
			new PlaysetConfig()
			{
				Name = "Forky",
				BundleName = "04Forky",
				LocalizableName = "📌Sir Forky",
				BonusChapter = City.Forky,
				IsAvailableForPlayer = false,
				Items = new ItemConfig[]
				{
					new ItemConfig()
					{
						Name = "Item01",
						LocalizableName = "📌Witch Hut",
						Info = "📌Fun fact about Witch Hut",
						Texture = "Shell/Playsets/04Forky/Item01"
					},
					new ItemConfig()
					{
						Name = "Item02",
						LocalizableName = "📌Potion",
						Info = "📌Fun fact about Potion",
						Texture = "Shell/Playsets/04Forky/Item02"
					},
					new ItemConfig()
					{
						Name = "Item03",
						LocalizableName = "📌Castle",
						Info = "📌Fun fact about Castle",
						Texture = "Shell/Playsets/04Forky/Item03"
					}
				}
			}
		};

		/// <summary>
		/// "Jessie" yields the set and a null item, and "Jessie.Item03" yields both. Segments after
		/// the second are ignored. An unknown set or item name throws instead of returning null.
		/// </summary>
		public static void ResolvePlaysetById(string playsetId, out PlaysetConfig set, out ItemConfig item)
		{
			var itemInfo = playsetId.Split('.');
			string setId = itemInfo[0];
			string itemId = itemInfo.Length > 1 ? itemInfo[1] : null;
			set = PlaysetConfigs.FirstOrDefault(pc => pc.Name == setId);
			if (set == null)
			{
				throw new Exception($"There is no playset \"{setId}\".");
			}

			if (itemId == null)
			{
				item = null;
			}
			else
			{
				item = set.Items.FirstOrDefault(i => i.Name == itemId);
				if (item == null)
				{
					throw new Exception($"There is no item \"{itemId}\" in playset \"{setId}\".");
				}
			}
		}

		public static bool IsUnlockedOnModel(this ItemConfig config)
		{
			// Здесь можно описать условия разлочки по дате, платформе и т.п.
			return true;
		}

		/// <summary>
		/// Matches on item Name alone, and the shown sets all reuse Item01 to Item03, so the first
		/// set in list order wins: "Item02" returns the first set's item.
		/// </summary>
		public static ItemConfig FindItem(string name)
		{
			foreach (var setConfig in PlaysetConfigs)
			{
				foreach (var itemConfig in setConfig.Items)
				{
					if (itemConfig.Name == name)
					{
						return itemConfig;
					}
				}
			}

			return null;
		}
	}
}
