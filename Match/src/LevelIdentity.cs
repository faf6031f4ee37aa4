/*
 * Identifies a level by city and zero-based index, optionally as a KB level or a branch sublevel,
 * and prints it with one-based numbers.
 */
using Lime;
using System;

namespace Match
{
	public class LevelIdentity
	{ 
		public readonly City City;
		public readonly int Index;
		public readonly int? KbIndex;
		public readonly int? Sublevel;

		public bool IsKbLevel => KbIndex.HasValue;

		public bool IsBranchLevel => Sublevel.HasValue;

		public LevelIdentity(City city, int index, int? sublevel = null, int? kbIndex = null)
		{
			this.City = city;
			this.Index = index;
			this.KbIndex = kbIndex;
			this.Sublevel = sublevel;
		}

		public override string ToString()
		{
			// KbIndex wins over Sublevel: KbIndex 0 prints "KB01", and index 2 with sublevel 0
			// prints "Level 3-1".
			if (IsKbLevel) {
				return $"{City} KB{KbIndex.Value + 1:00}";	
			} else if (IsBranchLevel) {
				return $"{City} Level {Index + 1}-{Sublevel.Value + 1}";	
			} else {
				return $"{City} Level {Index + 1}";
			}
		}
	}
}
