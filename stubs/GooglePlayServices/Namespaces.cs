// Stand-in for the Google Play services packages the game imports but takes nothing from: only the namespaces exist.
namespace Android.Gms.Common
{
	static class Package
	{
	}
}

namespace Android.Gms.Security
{
	static class Package
	{
	}
}
