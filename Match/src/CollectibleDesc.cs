/*
 * Serialized collectible description, read into CityConfigData.Collectibles along with the rest of
 * the city JSON.
 */
namespace Match {
	public class CollectibleDesc {
		[Yuzu.YuzuMember]
		public int KbId;
		[Yuzu.YuzuMember]
		public Resources Reward;
		[Yuzu.YuzuMember]
		public int RewardGold;
		[Yuzu.YuzuMember]
		public string WidgetName;
		[Yuzu.YuzuMember]
		public string QuestIcon;
		[Yuzu.YuzuMember]
		public string Char;
	}
}
