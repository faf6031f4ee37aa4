/*
 * Bit flags for debug info displays. Testing and Full are preset combinations, and Full leaves out
 * AndroidViolations.
 */
using System;
using Yuzu;

namespace Match.Debug
{
	[Flags]
	public enum DebugInfoMode
	{
		None = 0,
		FPS = 1 << 0,
		FrameDeltaGraph = 1 << 1,
		Memory = 1 << 2,
		Widgets = 1 << 3,
		Testing = FPS | Memory | Widgets,
		Time = 1 << 4,
		Screen = 1 << 5,
		Sounds = 1 << 6,
		AndroidViolations = 1 << 7,
		Full = FPS | FrameDeltaGraph | Memory | Widgets | Time | Screen | Sounds,
	}
}
