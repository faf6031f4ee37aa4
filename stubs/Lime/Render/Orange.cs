// Stand-in for Orange and its plugin API: the game imports these namespaces but uses no type from them.
namespace Orange
{
	internal static class Namespace
	{
	}
}

namespace Orange.Plugin
{
	internal static class Namespace
	{
	}
}
