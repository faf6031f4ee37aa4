/*
 * Numbers cities by type. Common cities count up from zero, bonus cities from 1001, and the event
 * city is 10001, each one past the value its CityType carries in CityTypeMeta.
 */
namespace Match
{
	public enum City
	{
		[CityMeta(CityType.Common)] Tutorial,
		[CityMeta(CityType.Common)] AndysRoom,
		[CityMeta(CityType.Common)] PlanetPizza,
		[CityMeta(CityType.Common)] BonniesRoom,
		[CityMeta(CityType.Common)] AndysBackyard,
		[CityMeta(CityType.Common)] PinballMachine,
		[CityMeta(CityType.Common)] AlsToyBarn,

		[CityMeta(CityType.Bonus)] GrandCanyon = 1001,
		[CityMeta(CityType.Bonus)] SpaceStation,
		[CityMeta(CityType.Bonus)] Forky,

		[CityMeta(CityType.Event)] BoEverest = 10001,
	}

	public enum CityType
	{
		[CityTypeMeta(0)] Common,
		[CityTypeMeta(1000)] Bonus,
		[CityTypeMeta(10000)] Event,
	}
}
