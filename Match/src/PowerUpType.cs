/*
 * Power-up types with explicit values that skip numbers; Prizes follows Shuffle, so it equals 14.
 */
namespace Match
{
	public enum PowerUpType
	{
		Shovel,
		Earthquake = 3,
		Wind = 4,
		Waterfall = 6,
		Stripes = 9,
		Shuffle = 13,
		Prizes,
	}
}
