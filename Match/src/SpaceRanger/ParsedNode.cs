/*
 * Base for typed wrappers that hold a scene node and expose it as a widget.
 */
using Lime;

namespace SpaceRanger
{
	public class ParsedNode
	{
		public Node Node { get; protected set; }

		public Widget Widget { get { return Node.AsWidget; } }
	}
}
