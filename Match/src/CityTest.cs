/*
 * Runs a console self-check for one city by calling each city extension method in turn. A
 * NotImplementedForCityException from any check is reported as a missing implementation instead of
 * ending the run. PerformTests loads the city config and level configs first and attaches the
 * city's bundle when it has one. It checks key buildings only when the config loaded and lists
 * some. Other exceptions are caught only around config and level loading, so one thrown from
 * another check ends the run.
 */
using System;
using Match;
using Yuzu;


namespace Match
{
	internal class CityTest
	{
		private City city;
		private string id;

		private CityConfig config;

		private DLCBundle bundle;
		/// <summary>
		/// True when the bundle attached, or when the city has no bundle and so needs no attaching.
		/// </summary>
		private bool bundleAttached;

		private LevelsGroup levels;

		private string[] keyBuildingNames;

		public CityTest(City city)
		{
			this.city = city;
			id = city.Id();
		}

		public void PerformTests()
		{
			Write("Performing tests for city {0}...", id);
			
			try {
				// On failure config stays null, which skips the key building tests below.
				config = CityConfig.Get(city, forceLoad: true);
			} catch (Exception e) {
				Write("Can't load city config file: " + e.Message);
			}

			CheckImplemented("GetBundle", () => {
				bundle = city.GetMeta().Bundle;
				if (bundle == null) {
					// no resources in bundles
					bundleAttached = true;
				}
			});
			if (bundle != null) {
				bundleAttached = bundle.Attach();
				if (!bundleAttached) {
					Write("Can't attach bundle, resource tests will not be performed");
				}
			}

			CheckImplemented("GetLocalizationName", () => {
				if (string.IsNullOrEmpty(city.GetLocalizationName())) {
					throw new NotImplementedForCityException(city);
				}
			});

			string configBase = null;
			CheckImplemented("GetConfigBase", () => {
				configBase = city.GetConfigBase();
				if (string.IsNullOrEmpty(configBase)) {
					throw new NotImplementedForCityException(city);
				}
			});

			try {
				levels = new LevelsGroup(city);
			} catch (Exception e) {
				Write("Can't load level configs: " + e.Message);
			}

			if (config != null) {
				int keyBuildingsCount = config.KeyBuildings.Count;
				if (keyBuildingsCount > 0) {
					TestKeyBuildings(keyBuildingsCount);
				} else {
					Write("City config doesn't define any Key Buildings");
				}
			}

			GameProgress progress = new GameProgress();
			CheckImplemented("Data", () => {
				city.Data(progress);
			});
			CheckImplemented("CheatResetCurrentProgress", () => {
				city.CheatResetCurrentProgress(progress);
			});
		}

		/// <summary>
		/// Reads a name for every key building index from 0, then a map mask for every index from
		/// 1, since CreateMapMask gets i + 1. The first missing implementation ends that loop with
		/// a single report. A stub texture is only logged, and the loop goes on.
		/// </summary>
		private void TestKeyBuildings(int numKeyBuildings)
		{
			keyBuildingNames = new string[numKeyBuildings];
			try {
				for (int i = 0; i < numKeyBuildings; i++) {
					keyBuildingNames[i] = city.KeyBuildingName(i);
					if (string.IsNullOrEmpty(keyBuildingNames[i])) {
						throw new NotImplementedForCityException(city);
					}
				}
			} catch (NotImplementedForCityException) {
				NotImplementedMsg("KeyBuildingName");
			}
			try {
				for (int i = 0; i < numKeyBuildings; i++) {
					Lime.SerializableTexture mask = city.CreateMapMask(i + 1);
					if (mask.IsStubTexture) {
						Write("Can't load city mask texture: " + mask.SerializationPath);
					}
				}
			} catch (NotImplementedForCityException) {
				NotImplementedMsg("CreateMapMask");
			}
		}

		/// <summary>
		/// Runs one check and turns NotImplementedForCityException into a console line naming the
		/// method; any other exception propagates to the caller.
		/// </summary>
		private void CheckImplemented(string name, Action call)
		{
			try {
				call();
			} catch (NotImplementedForCityException) {
				NotImplementedMsg(name);
			}
		}

		private void NotImplementedMsg(string name)
		{
			Write("CityExtensions.{0}() is not implemented for {1}", name, city.ToString());
		}

		private void Write(string msg)
		{
			Console.WriteLine(msg);
		}

		private void Write(string format, params object[] args)
		{
			Write(string.Format(format, args));
		}
	}
}
