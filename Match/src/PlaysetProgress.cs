/*
 * Serialized per-player record, via Yuzu members, of which playsets and items were found, when,
 * and whether the player has seen them, keyed by set Name or "Set.Item" ids. The static Items
 * property routes model queries to the live instance under The.Progress. A new instance starts
 * with the first configured set unlocked and seen, and Unlock adds unseen entries stamped with the
 * server time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yuzu;

namespace Match
{
	public class PlaysetProgress
	{
		/// <summary>
		/// Reads the global progress rather than this instance, so PlaysetModel queries always see
		/// The.Progress.
		/// </summary>
		public static Dictionary<string, ItemProgress> Items
		{
			get { return The.Progress.PlaysetProgress.ItemsProgress; }
		}

		public class ItemProgress
		{
			[YuzuMember]
			public bool HasBeenSeen;
			[YuzuMember]
			public DateTime FoundDateTime;
		}

		/// <summary>
		/// Covers set and item entries alike, and is true when there are no entries.
		/// </summary>
		public bool WasAllItemsSeen()
		{
			return ItemsProgress.Values.All(i => i.HasBeenSeen);
		}

		[YuzuMember]
		public Dictionary<string, ItemProgress> ItemsProgress = new Dictionary<string, ItemProgress>();

		public PlaysetProgress()
		{
			// Requires PlaysetConfigs to be non-empty, because First throws on an empty list.
			ItemsProgress.Add(PlaysetModel.PlaysetConfigs.First().Name, new ItemProgress()
			{
				HasBeenSeen = true,
				FoundDateTime = TimeServer.GetTime(false)
			});
		}

		public void Unlock(string playsetId)
		{
			PlaysetModel.ResolvePlaysetById(playsetId, out var set, out var item);
			Unlock(set, item);
		}

		/// <summary>
		/// New entries start with HasBeenSeen false, which makes ExistsSomethingNew true for the
		/// set. Unlocking an existing id only logs a warning and leaves its date unchanged.
		/// </summary>
		public void Unlock(PlaysetModel.PlaysetConfig set, PlaysetModel.ItemConfig item = null)
		{
			string id;
			ItemProgress progress;

			if (item != null)
			{
				id = item.GetId(set);
				progress = item.GetProgress(set);
			}
			else
			{
				id = set.Name;
				progress = set.GetProgress();
			}
			
			if (progress == null)
			{
				ItemsProgress.Add(id, new ItemProgress()
				{
					FoundDateTime = TimeServer.GetTime(false)
				});
			}
			else
			{
				Console.WriteLine($"WARNING: Playset item \"{id}\" was unlocked already!");
			}
		}
	}
}
