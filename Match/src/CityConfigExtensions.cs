/*
 * Writes a tier pack back through SaveTiers to the level file named by its Identifier.
 */
namespace Match {
	public static class CityConfigExtensions {
		public static void Save(
				this LevelInfoTierPack tierPack) {
			using (var stream = CfgManager.OpenLevelFileWrite(
					tierPack.Identifier.GetFilename())) {
				tierPack.SaveTiers(stream);
			}
		}
	}
}
