/*
 * Per-level statistics record whose YuzuMember fields are persisted by the serializer;
 * TierCompletionCount starts as an empty list.
 */
using System;
using System.Collections.Generic;
using Yuzu;

namespace Match
{
	public class LevelStats
	{
		[YuzuMember]
		public int tier;

		[YuzuMember]
		public int attempts;

		[YuzuMember]
		public int topScore;

		[YuzuMember]
		public int alreadyCompleteReplays;

		[YuzuMember]
		public int TotalAttempts;

		[YuzuMember]
		public int TotalCompletes;

		/// <summary>
		/// Null by default, until a value is assigned.
		/// </summary>
		[YuzuMember]
		public DateTime? FirstAttemptDate;

		[YuzuMember]
		public List<int> TierCompletionCount = new List<int>();
	}
}
