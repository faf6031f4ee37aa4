// Stand-in for the vendor's age gate: it keeps whether the player met the age requirement, in the vendor's settings.
namespace Com.Dalrivel.Bfglib.LorvozaGdpr
{
	public static class BfgAgeGate
	{
		const string Key = "age_requirement_met";

		public static void AgeRequirementHasBeenMet(bool met)
		{
			BfgSettings.Set(Key, met ? "true" : "false");
		}

		public static bool HasAgeRequirementBeenMet => BfgSettings.Get(Key) as string == "true";
	}
}
