/*
 * Lists wall levels: none, three numbered levels and unbreakable.
 */
namespace Match
{
	public enum Wall
	{
		None,
		Level1,
		Level2,
		Level3,
		Unbreakable,
	}
}
