/*
 * Lists a cell's animation and interaction states; None and Normal are aliases of Idle.
 */
namespace Match
{
	public enum CellState
	{
		Idle,
		Falling,
		Landed,
		SwappingForward,
		TestingForMatch,
		SwappingBackward,
		SwappingWithWalker,
		Dying,
		DyingSpecial,
		DyingSpiral,
		FlyingTo,
		OccupiedByClaw,
		LockedByFlash,
		None = Idle,
		Normal = Idle
	}
}
