/*
 * Reasons for damage form a chain through Parent, from the immediate cause up to the outermost
 * one. Each query (DontHit, ThisOrParent, ThisOrParentStartsWith, AddScore) walks that chain
 * recursively, so a child reason inherits exclusions and score targets from its ancestors. Score
 * goes to the nearest reason in the chain whose AccumulatedScore has a value.
 */
using System.Collections.Generic;

namespace Match
{
	public class DamageReason
	{
		private readonly string reason;
		public DamageReason Parent { get; }
		/// <summary>
		/// Items that damage under this reason must skip; DontHit also consults every ancestor's
		/// list.
		/// </summary>
		public List<Item> DontHitItems;
		/// <summary>
		/// Null means this reason does not collect score and AddScore passes it upward.
		/// </summary>
		public int? AccumulatedScore;
		public int AccumulatedScoreCombo;

		public DamageReason(string reason, DamageReason parent = null)
		{
			this.reason = reason;
			Parent = parent;
		}

		public static DamageReason BonusKiteHit() => new DamageReason("BonusKiteHit");

		public override string ToString()
		{
			return reason;
		}

		public bool DontHit(Item item)
		{
			return (DontHitItems != null && DontHitItems.Contains(item))
				|| (Parent != null && Parent.DontHit(item));
		}

		public bool IsFromBonus()
		{
			return
				reason == "FireBombBonus" ||
				reason == "DestroyCellWithKite" ||
				reason == "FlashTask" ||
				reason == "Explode";
		}

		public bool IsBonusManualActivation()
		{
			// Any reason that begins with "BonusSwipe" matches, whatever its suffix.
			return
				reason == "Tap" ||
				reason.StartsWith("BonusSwipe");
		}

		public bool ThisOrParent(string r)
		{
			return reason == r
				|| (Parent != null && Parent.ThisOrParent(r));
		}

		public bool ThisOrParentStartsWith(string r)
		{
			return reason.StartsWith(r)
				|| (Parent != null && Parent.ThisOrParentStartsWith(r));
		}

		/// <summary>
		/// Example: a child with no AccumulatedScore whose parent holds 10; AddScore(5) sets the
		/// parent to 15 and returns true. With no collector in the chain the score is dropped and
		/// false is returned.
		/// </summary>
		public bool AddScore(int score)
		{
			if (AccumulatedScore.HasValue) {
				AccumulatedScore += score;
				return true;
			}
			else if (Parent != null) {
				return Parent.AddScore(score);
			}
			else {
				return false;
			}
		}
	}
}
