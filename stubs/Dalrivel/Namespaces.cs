// Stand-in for vendor packages the game imports but takes nothing from: only the namespaces exist.
namespace Com.Dalrivel.Bfglib.Bfgnotifications
{
	static class Package
	{
	}
}

namespace Com.Dalrivel.Bfgsdkmkii.Bfgbasic
{
	static class Package
	{
	}
}

namespace Com.Bfg.Bfgpurchaselib
{
	static class Package
	{
	}
}

namespace Com.Dalrivel.Bgveganalyticslib.IO.File
{
	static class Package
	{
	}
}
