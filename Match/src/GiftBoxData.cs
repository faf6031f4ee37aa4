/*
 * Saved gift box state; SpawnLevel lacks YuzuMember and so is not saved.
 */
using Yuzu;

namespace Match
{
	public class GiftBoxData
	{
		[YuzuMember] public GiftBoxState State;
		public int SpawnLevel;

		public GiftBoxData()
		{
		}
	}
}
