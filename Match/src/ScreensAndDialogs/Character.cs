/*
 * Lists dialog characters. None is zero, and the rest count up from one in declaration order.
 */
namespace Match.ScreensAndDialogs
{
	public enum Character
	{
		None,
		Woody = 1,
		ToySoldier_Cap,
		Slinky,
		Rex,
		Hamm,
		BoPeep,
		Buzz,
		Etch,
		Aliens,
		Bullseye,
		Jessie,
		RCCar,
		Lenny,
		Pricklepants,
		Dolly,
		Trixie,
		Peas,
		Alien,
		Wheezy,
		Rocky_Gibraltar,
		Zurg,
		Combat_Carl,
		Mr_Shark,
		Klare,
	}
}
