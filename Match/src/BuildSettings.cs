/*
 * Pairs of public static integer fields give a version number and a size number for each named
 * asset bundle: nine location bundles, a transitions bundle and four language bundles; every
 * version is 7 and the sizes run from 1 to 13.
 */
namespace Match
{
	/// <summary>
	/// The fields are plain statics rather than const or readonly, so they are read at run time and
	/// any code may reassign them.
	/// </summary>
	public static class BuildSettings
	{
		public static int PlanetPizzaVersion = 7;
		public static int PlanetPizzaSize = 13;
		public static int BonniesRoomVersion = 7;
		public static int BonniesRoomSize = 10;
		public static int AndysBackyardVersion = 7;
		public static int AndysBackyardSize = 10;
		public static int PinballMachineVersion = 7;
		public static int PinballMachineSize = 10;
		public static int AlsToyBarnVersion = 7;
		public static int AlsToyBarnSize = 10;
		public static int ForkyVersion = 7;
		public static int ForkySize = 10;
		public static int GrandCanyonVersion = 7;
		public static int GrandCanyonSize = 10;
		public static int BoEverestVersion = 7;
		public static int BoEverestSize = 10;
		public static int SpaceStationVersion = 7;
		public static int SpaceStationSize = 10;
		public static int TransitionsVersion = 7;
		public static int TransitionsSize = 2;
		public static int JapaneseBundleVersion = 7;
		public static int JapaneseBundleSize = 2;
		public static int KoreanBundleVersion = 7;
		public static int KoreanBundleSize = 1;
		public static int ChineseBundleVersion = 7;
		public static int ChineseBundleSize = 3;
		public static int ChineseTWBundleVersion = 7;
		public static int ChineseTWBundleSize = 2;
	}
}
