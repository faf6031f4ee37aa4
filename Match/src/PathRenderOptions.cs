/*
 * Holds an exit image id and a color for drawing a path.
 */
using Lime;

namespace Match
{
	public struct PathRenderOptions
	{
		public int ExitImageId;
		public Color4 Color;
	}
}
