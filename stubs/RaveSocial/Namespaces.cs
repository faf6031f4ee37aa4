// Stand-in for the RaveSocial packages the game imports but takes nothing from: only the namespaces exist.
namespace CO.Ravesocial.Sdk.RaveManager
{
	static class Package
	{
	}
}

namespace Rave.API.Promo
{
	static class Package
	{
	}
}

namespace RaveContainer
{
	static class Package
	{
	}
}
