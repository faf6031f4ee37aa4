/*
 * Groups the tiers of one level into a pack that keeps the KB and branch flags the same across
 * every tier, and takes its identifier from the first tier's statistics key. Tiers are read from a
 * text stream in which each tier starts at a line beginning with "Tier", and are written back in
 * that same layout. Cloning writes the pack to memory, reads it back, gives each copied tier a new
 * statistics key and adds the copy to the shared cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lime;

namespace Match
{
	public class LevelInfoTierPack : IEnumerable<LevelInfo>, ICloneable
	{
		
		/// <summary>
		/// The pack owns this array; the indexer setter replaces an entry without re-applying the
		/// pack's KB or branch flags to it.
		/// </summary>
		private readonly LevelInfo[] tiers;
		private bool isKBLevel;
		private bool isBranchLevel;
		
		public int LevelIndex { get; set; } = -1;
		public LevelIdentifier Identifier { get; set; }

		public bool IsKBLevel
		{
			get { return this.isKBLevel; }
			set
			{
				this.isKBLevel = value;
				// Pushing the flag to every tier keeps the pack and its tiers in agreement.
				foreach (LevelInfo tier in this.tiers)
					tier.IsKbLevel = this.isKBLevel;
			}
		}

		public bool IsBranchLevel
		{
			get { return this.isBranchLevel; }
			set
			{
				this.isBranchLevel = value;
				foreach (LevelInfo tier in this.tiers)
					tier.IsBranchLevel = this.isBranchLevel;
			}
		}

		/// <summary>
		/// Reads only the first tier, so an empty pack throws here.
		/// </summary>
		public bool IsHard => this.tiers[0].IsHard;
		public int Count => this.tiers.Length;

		public LevelInfoTierPack(IEnumerable<LevelInfo> tiers, int levelIndex, bool isKB)
			: this(tiers, isKB)
		{
			LevelIndex = levelIndex;
		}

		public LevelInfoTierPack(params LevelInfo[] tiers)
			: this(tiers, null)
		{
		}

		/// <summary>
		/// When setIsKb is null, the KB flag is inferred from the tiers; an empty pack gets a
		/// random Guid as its identifier key.
		/// </summary>
		private LevelInfoTierPack(IEnumerable<LevelInfo> tiers, bool? setIsKb)
		{
			this.tiers = tiers.ToArray();
			
			var groupKey = this.tiers.Length == 0 ? Guid.NewGuid() : this.tiers[0].StatisticsKey;
			Identifier = new LevelIdentifier(groupKey);
			SetKB(setIsKb);
		}

		private void RecreateStatisticKeys()
		{
			foreach (var tier in this.tiers) 
				tier.StatisticsKey = Guid.NewGuid();
			// The identifier follows the first tier's new key, as in the constructor; this indexes
			// tiers[0] and so needs at least one tier.
			Identifier = new LevelIdentifier(this.tiers[0].StatisticsKey);
		}

		private void SetKB(bool? setIsKB)
		{
			if (this.tiers.Length == 0)
				return;
			if (setIsKB.HasValue) {
				IsKBLevel = setIsKB.Value;
				return;
			}
			var hasKb = false;
			var hasNonKb = false;
			foreach (var tier in this.tiers) {
				hasKb = hasKb || tier.IsKbLevel;
				hasNonKb = hasNonKb || !tier.IsKbLevel;
			}
			// With one KB tier and one non-KB tier, both flags end up true and this throws; if
			// every tier is KB, only hasKb is true and the pack becomes KB.
			if (hasKb == hasNonKb)
				throw new ArgumentException("all or no one tiers must be marked as KB");
			IsKBLevel = hasKb;
		}

		public LevelInfo this[int tier] {
			get => this.tiers[tier];
			set => this.tiers[tier] = value;
		}

		public static LevelInfoTierPack LoadTiers(Stream stream, int levelIndex = -1, bool isKB = false)
		{
			return new LevelInfoTierPack(LoadTiersProcess(stream), levelIndex, isKB);
		}
		/// <summary>
		/// A lazy iterator: the constructor's ToArray drives it, and the reader (with the stream)
		/// is disposed when enumeration ends. Each tier is yielded only once the next header or the
		/// end of the stream is reached, because LoadLevel reads that tier's body from the same
		/// reader.
		/// </summary>
		private static IEnumerable<LevelInfo> LoadTiersProcess(Stream stream)
		{
			using (var reader = new StreamReader(stream)) {
				LevelInfo levelInfo = null;
				while (true) {
					var readLine = reader.ReadLine();
					if (readLine == null)
						break;
					if (readLine.Length > 4) {
						if (readLine.Substring(0, 4) == "Tier") {
							if (levelInfo != null) {
								levelInfo.OnLoad();
								yield return levelInfo;
							}
							levelInfo = new LevelInfo();
							levelInfo.LoadLevel(reader);
						}
					}
				}
				
				if (levelInfo != null) {
					// OnLoad runs on the last tier here, as on earlier ones above.
					levelInfo.OnLoad();
					yield return levelInfo;
				}
			}
		}

		public void SaveTiers(TextWriter w)
		{
			for (var v = 0; v < this.tiers.Length; v++) {
				// Every tier takes the first tier's IsHard before it is written, so saved tiers
				// agree.
				this.tiers[v].IsHard = IsHard;
				// The 1-based header begins with "Tier", which is the prefix LoadTiersProcess
				// looks for.
				w.WriteLine($"Tier {v + 1}");
				this.tiers[v].SaveLevel(w);
			}
		}

		public void SaveTiers(Stream stream)
		{
			// Disposing the writer also closes the stream that was passed in.
			using (var sw = new StreamWriter(stream))
				SaveTiers(sw);
		}

		public override string ToString()
		{
			return $"{(this.IsKBLevel ? "[KB]" : "")}[{this.LevelIndex}]";
		}
		
		public IEnumerator<LevelInfo> GetEnumerator()
		{
			return this.tiers.AsEnumerable().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.tiers.GetEnumerator();
		}

		public LevelInfoTierPack Clone()
		{
			var tierPack = DeepCopy(this);
			tierPack.RecreateStatisticKeys();
			LevelsConfigCache.Instance.Add(tierPack);
			return tierPack;
		}
		private static LevelInfoTierPack DeepCopy(LevelInfoTierPack source)
		{
			var mem = new MemoryStream();
			// The writer is not disposed, because that would close mem before it is read back;
			// Flush moves the buffered text into mem first.
			var sw = new StreamWriter(mem);
			source.SaveTiers(sw);
			sw.Flush();
			mem.Position = 0;
			return LoadTiers(mem, source.LevelIndex, source.IsKBLevel);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
	}
}
