/*
 * Lists results of resizing longboard areas, including undefined shrink and grow.
 */
namespace Match
{
	public enum LongboardResizeState
	{
		AreasKept,
		AreasCreated,
		AreasDeleted,
		AreasShrank,
		AreasShrinkUndefined,
		AreasGrowUndefined
	}
}
