using System.Collections.Generic;
using Lime;
using Xunit;

namespace Match.Tests
{
	[Collection(Game.Collection)]
	public class LocalizationTests
	{
		[Fact]
		public void ChosenLanguageReadsItsDictionaryAndKeepsTheTextsItLacks() => Game.Play(() => {
			var application = Match.Application.Instance;
			var dictionary = new Dictionary<string, string> {
				["Dictionary.FR.txt"] = "[Play Level {0} to unlock!]\nJouez au niveau {0} pour le débloquer !\n",
			};
			using (Game.Bundle(dictionary)) {
				try {
					application.SetLanguage("FR");

					Assert.Equal("Jouez au niveau 4 pour le débloquer !", "[517]Play Level {0} to unlock!".Localize(4));
					Assert.Equal("Out of moves!", "[]Out of moves!".Localize());
					Assert.Equal("FR", ApplicationData.Instance.CurrentLanguage);
				} finally {
					application.SetLanguage("EN");
				}
			}
			Assert.Equal("Play Level 4 to unlock!", "[517]Play Level {0} to unlock!".Localize(4));
		});
	}
}
