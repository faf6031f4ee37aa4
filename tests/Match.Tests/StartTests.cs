/*
 * Covers the launch with a new profile: the age prompt over the main menu, the vendor age gate it
 * sets, and which custom placements reach the reporting log. EnterAge types into the focused age
 * field, and Reported reads the log file. ExitTests, collected to run last, backs out of the main
 * menu and confirms, which finishes the activity.
 */
using System.IO;
using System.Linq;
using Android.App;
using Com.Dalrivel.Bfglib.LorvozaGdpr;
using Com.Dalrivel.Bfglib.Replacements;
using Lime;
using Xunit;

namespace Match.Tests
{
	/// <summary>The game's launch with a new profile, before the running game's tests (CollectionsByName).</summary>
	[Collection("Tests of a new profile")]
	public class StartTests
	{
		static void EnterAge(string age, bool submit = true)
		{
			// Waiting for the focus as well as the dialog makes sure the typed text lands in the
			// age field.
			Assert.True(Game.RunUntil(() => Dialog.Top is EnterAgeDialog age && Widget.Focused == age.Root["Win/Age"], 5), "the age was not asked");
			Window.Current.Input.TypeText(age);
			Game.RunUntil(() => false, 0.1f);
			if (!submit) {
				return;
			}
			Dialog.Top.Root["BtnOk"].Tap();
			Assert.True(Game.RunUntil(() => !(Dialog.Top is EnterAgeDialog), 5), "the age prompt stayed");
		}

		/// <summary>
		/// Returns an empty string when nothing has been logged yet, so the Contains checks simply
		/// fail.
		/// </summary>
		static string Reported() => File.Exists(LorvozaGameReportingJava.LogPath) ? File.ReadAllText(LorvozaGameReportingJava.LogPath) : "";

		[Fact]
		public void NewProfileReachesTheMainMenuWhoseAgePromptSetsTheVendorAgeGateAndWhatItHides() => Game.PlayNew(() => {
			Assert.True(Game.RunUntil(() => Dialog.Top is EnterAgeDialog, 30), "the new profile was not asked its age");
			Assert.Equal(new[] { typeof(MainMenu), typeof(EnterAgeDialog) }, Dialog.VisibleDialogs.Select(d => d.GetType()));

			EnterAge("00", submit: false);
			// An age of "00" leaves OK disabled.
			Assert.False(Dialog.Top.Root["BtnOk"].Enabled);
			// The backspace removes one zero, leaving "09", which is stored as age 9.
			EnterAge("\b9");
			Assert.Equal(9, ApplicationData.Instance.Progress.PlayerAge);
			Assert.False(BfgAgeGate.HasAgeRequirementBeenMet);
			Toolbox.LogCustomPlacement("while_under_age");

			// An age of −1 brings the prompt back, which the next EnterAge waits for.
			ApplicationData.Instance.Progress.PlayerAge = -1;
			EnterAge("30");
			Assert.True(BfgAgeGate.HasAgeRequirementBeenMet);
			Toolbox.LogCustomPlacement("as_an_adult");

			Assert.True(Game.RunUntil(() => Reported().Contains("placement as_an_adult"), 5), "the adult's placement was not reported");
			// Placements logged while under age are not reported, nor is the main menu's own
			// placement.
			Assert.DoesNotContain("placement while_under_age", Reported());
			Assert.DoesNotContain("placement mainmenu_shown", Reported());
			Assert.IsType<MainMenu>(Dialog.Top);
		});
	}

	/// <summary>Runs after the other tests of the running game: the game ends here.</summary>
	[Collection(Game.Collection + ", its end")]
	public class ExitTests
	{
		[Fact]
		public void BackOnTheMainMenuAsksAndOkFinishesTheActivity() => Game.Play(() => {
			Assert.IsType<MainMenu>(Dialog.Top);

			AndroidHost.Back();
			Assert.True(Game.RunUntil(() => Dialog.Top is Confirmation, 5), "no exit confirmation");
			Assert.False(AndroidHost.Activity.IsFinishing);
			Dialog.Top.Root["BtnOk"].Tap();

			// The activity becomes null once it has finished.
			Assert.True(Game.RunUntil(() => AndroidHost.Activity == null, 5), "the activity did not finish");
		});
	}
}
