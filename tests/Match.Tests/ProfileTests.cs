/*
 * Checks that ApplicationData survives a save and a fresh load. Load builds a new instance whose
 * callback hands over the loaded profile, and the tests compare it with what was saved, including
 * a damaged file that falls back to the backup.
 */
using System.IO;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class ProfileTests
	{
		static ApplicationData Load()
		{
			ApplicationData loaded = null;
			// The constructor hands the loaded profile to the callback, so the helper waits up to
			// 10 for it to arrive.
			new ApplicationData(false, false, d => loaded = d);
			Assert.True(Game.RunUntil(() => loaded != null, 10), "the profile did not load");
			return loaded;
		}

		[Fact]
		public void SavedProfileLoadsBackTheSame() => Game.Play(() => {
			var data = ApplicationData.Instance;
			data.Progress.GoldShift(123);
			data.Progress.PlayerName = "Jessie";
			var levels = data.Progress.GetCityData(City.AndysRoom).Levels;
			levels.Add(new LevelStats { tier = 2, topScore = 4567, attempts = 3 });
			data.SharedLivesCounter = 4;
			data.Save();
			var saved = File.ReadAllText(ApplicationData.GetDataFilePath());

			var loaded = Load();

			Assert.False(loaded.FirstSession);
			Assert.Equal(data.Progress.Gold, loaded.Progress.Gold);
			Assert.Equal("Jessie", loaded.Progress.PlayerName);
			Assert.Equal(4, loaded.SharedLivesCounter);
			var stats = loaded.Progress.GetCityData(City.AndysRoom).Levels;
			Assert.Equal(levels.Count, stats.Count);
			Assert.Equal(4567, stats[stats.Count - 1].topScore);
			Assert.Equal(2, stats[stats.Count - 1].tier);
			// Writing the loaded profile back in the current format must give exactly the saved
			// file text, so no field is lost or changed on the round trip.
			Assert.Equal(saved, YuzuWrapper.WriteObjectToString(loaded, YuzuWrapper.CurrentFormat));
		});

		[Fact]
		public void DamagedProfileLoadsThePreviousSaveAndWithoutOneStartsFresh() => Game.Play(() => {
			var data = ApplicationData.Instance;
			data.Progress.PlayerName = "Before";
			data.Save();
			data.Progress.PlayerName = "After";
			data.Save();
			var path = ApplicationData.GetDataFilePath();
			// The second save leaves the first one in the .bak file, and the damaged main file
			// makes Load fall back to it.
			File.WriteAllText(path, "{ damaged");

			var fromBackup = Load();
			Assert.Equal("Before", fromBackup.Progress.PlayerName);
			Assert.False(fromBackup.FirstSession);

			// Once the backup is emptied as well, Load starts a fresh profile: first session,
			// empty name and the starter pack on offer.
			File.WriteAllText(path + ".bak", "");
			var fresh = Load();
			Assert.True(fresh.FirstSession);
			Assert.Equal("", fresh.Progress.PlayerName);
			Assert.True(fresh.Progress.CanOfferStarterPack);
		});
	}
}
