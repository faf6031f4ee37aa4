/*
 * Ways of combining a matcap color with the underlying color.
 */
namespace SpaceRanger
{
	public enum MatcapBlendingMode
	{
		Screen,
		Add,
		Multiply
	}
}
