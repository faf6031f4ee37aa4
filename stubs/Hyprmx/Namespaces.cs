// Stand-in for the HyprMX package the game imports but takes nothing from: only the namespace exists.
namespace Com.Hyprmx.Trackingworker
{
	static class Package
	{
	}
}
