/*
 * Holds the game's fixed set of downloadable bundles as static fields. CreateBundles fills them
 * through CreateBundle, which also records each bundle in a list exposed read-only through All.
 * CreateBundles must run before the fields or All are used, and calling it again appends a second
 * set of bundle objects to the list. Maintenance across all bundles either walks that list or
 * deletes the library directory.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lime;
using System.IO;

namespace Match
{
	internal static class DLCBundles
	{
		static List<DLCBundle> all = new List<DLCBundle>();
		private static ReadOnlyCollection<DLCBundle> readOnlyAll;
		/// <summary>
		/// The wrapper is built once and views the list directly, so bundles added later still
		/// appear in it.
		/// </summary>
		public static IList<DLCBundle> All
		{
			get
			{
				if (readOnlyAll == null)
				{
					readOnlyAll = all.AsReadOnly();
				}
				return readOnlyAll;
			}
		}

		public static DLCBundle BonniesRoom;
		public static DLCBundle PlanetPizza;
		public static DLCBundle GrandCanyon;
		public static DLCBundle AndysBackyard;
		public static DLCBundle PinballMachine;
		public static DLCBundle AlsToyBarn;
		public static DLCBundle SpaceStation;
		public static DLCBundle BoEverest;
		public static DLCBundle Forky;
		public static DLCBundle Transitions;
		public static DLCBundle Japanese;
		public static DLCBundle Korean;
		public static DLCBundle Chinese;
		public static DLCBundle ChineseTW;

		/// <summary>
		/// Version and size for each bundle come from build settings. Each constructor call checks
		/// the file system, so this touches disk once per bundle.
		/// </summary>
		public static void CreateBundles()
		{
			SpaceStation = CreateBundle("Bonus02_SpaceStation", BuildSettings.SpaceStationVersion, BuildSettings.SpaceStationSize);
			AlsToyBarn = CreateBundle("06AlsToyBarn", BuildSettings.AlsToyBarnVersion, BuildSettings.AlsToyBarnSize);
			PinballMachine = CreateBundle("05PinballMachine", BuildSettings.PinballMachineVersion, BuildSettings.PinballMachineSize);
			AndysBackyard = CreateBundle("04AndysBackyard", BuildSettings.AndysBackyardVersion, BuildSettings.AndysBackyardSize);
			BonniesRoom = CreateBundle("03BonniesRoom", BuildSettings.BonniesRoomVersion, BuildSettings.BonniesRoomSize);
			PlanetPizza = CreateBundle("02PlanetPizza", BuildSettings.PlanetPizzaVersion, BuildSettings.PlanetPizzaSize);
			GrandCanyon = CreateBundle("Bonus01_GrandCanyon", BuildSettings.GrandCanyonVersion, BuildSettings.GrandCanyonSize);
			Forky = CreateBundle("Bonus03_Forky", BuildSettings.ForkyVersion, BuildSettings.ForkySize);

			BoEverest = CreateBundle("Event01_BoEverest", BuildSettings.BoEverestVersion, BuildSettings.BoEverestSize);
			Transitions = CreateBundle("Transitions", BuildSettings.TransitionsVersion, BuildSettings.TransitionsSize);

			Japanese = CreateBundle("Japanese", BuildSettings.JapaneseBundleVersion, BuildSettings.JapaneseBundleSize);
			Korean = CreateBundle("Korean", BuildSettings.KoreanBundleVersion, BuildSettings.KoreanBundleSize);
			Chinese = CreateBundle("Chinese", BuildSettings.ChineseBundleVersion, BuildSettings.ChineseBundleSize);
			ChineseTW = CreateBundle("ChineseTW", BuildSettings.ChineseTWBundleVersion, BuildSettings.ChineseTWBundleSize);
		}

		/// <summary>
		/// Removes the whole library directory of installed bundles; a missing directory is
		/// ignored, and other IO errors propagate. Partial downloads in the cache directory are
		/// left in place.
		/// </summary>
		public static void ClearCache()
		{
			try
			{
				System.IO.Directory.Delete(DLCBundle.GetLocalStoragePath(), true);
			}
			catch (DirectoryNotFoundException)
			{ }
		}

		/// <summary>
		/// Covers only the bundles that CreateBundles has already created.
		/// </summary>
		public static void DeletePreviousVersions()
		{
			foreach (var bundle in all)
			{
				bundle.DeletePreviousVersions();
			}
		}

		private static DLCBundle CreateBundle(string name, int version, int size = 0)
		{
			var result = new DLCBundle(name, version, size);
			all.Add(result);
			return result;
		}
	}

}
