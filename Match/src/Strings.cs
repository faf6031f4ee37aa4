/*
 * String constants whose values spell out their own names, used as dictionary keys for lines of
 * dialog text, grouped by dialog (Als_Toys, Meet_Jessie), then by KB number and phrase number.
 */
namespace Match
{
	/// <summary>
	/// Dictionary keys of the lines spoken in the key building dialogs.
	/// </summary>
	public static class Strings
	{
		/// <summary>
		/// Each value matches its constant's name. Changing the string also changes which
		/// dictionary entry is looked up, even though the constant's name stays the same.
		/// </summary>
		public const string Als_Toys_KB1_Phrase1 = "Als_Toys_KB1_Phrase1";
		public const string Als_Toys_KB1_Phrase2 = "Als_Toys_KB1_Phrase2";
		public const string Als_Toys_KB2_Phrase1 = "Als_Toys_KB2_Phrase1";
		public const string Als_Toys_KB2_Phrase2 = "Als_Toys_KB2_Phrase2";
		public const string Als_Toys_KB3_Phrase1 = "Als_Toys_KB3_Phrase1";
		public const string Als_Toys_KB3_Phrase2 = "Als_Toys_KB3_Phrase2";
		public const string Als_Toys_KB4_Phrase1 = "Als_Toys_KB4_Phrase1";
		public const string Als_Toys_KB4_Phrase2 = "Als_Toys_KB4_Phrase2";
		public const string Als_Toys_KB5_Phrase1 = "Als_Toys_KB5_Phrase1";
		public const string Als_Toys_KB5_Phrase2 = "Als_Toys_KB5_Phrase2";
		/// <summary>
		/// Als_Toys KB6 has only a Phrase1, unlike KB1 to KB5, which each have two phrases.
		/// </summary>
		public const string Als_Toys_KB6_Phrase1 = "Als_Toys_KB6_Phrase1";
		public const string Meet_Jessie_KB1_Phrase1 = "Meet_Jessie_KB1_Phrase1";
		public const string Meet_Jessie_KB1_Phrase2 = "Meet_Jessie_KB1_Phrase2";
		public const string Meet_Jessie_KB2_Phrase1 = "Meet_Jessie_KB2_Phrase1";
		public const string Meet_Jessie_KB2_Phrase2 = "Meet_Jessie_KB2_Phrase2";
		public const string Meet_Jessie_KB3_Phrase1 = "Meet_Jessie_KB3_Phrase1";
		public const string Meet_Jessie_KB3_Phrase2 = "Meet_Jessie_KB3_Phrase2";
		public const string Meet_Jessie_KB4_Phrase1 = "Meet_Jessie_KB4_Phrase1";
		public const string Meet_Jessie_KB4_Phrase2 = "Meet_Jessie_KB4_Phrase2";
		/// <summary>
		/// Meet_Jessie KB4 has a third phrase, and KB6 below has four.
		/// </summary>
		public const string Meet_Jessie_KB4_Phrase3 = "Meet_Jessie_KB4_Phrase3";
		public const string Meet_Jessie_KB5_Phrase1 = "Meet_Jessie_KB5_Phrase1";
		public const string Meet_Jessie_KB5_Phrase2 = "Meet_Jessie_KB5_Phrase2";
		public const string Meet_Jessie_KB6_Phrase1 = "Meet_Jessie_KB6_Phrase1";
		public const string Meet_Jessie_KB6_Phrase2 = "Meet_Jessie_KB6_Phrase2";
		public const string Meet_Jessie_KB6_Phrase3 = "Meet_Jessie_KB6_Phrase3";
		public const string Meet_Jessie_KB6_Phrase4 = "Meet_Jessie_KB6_Phrase4";
	}
}
