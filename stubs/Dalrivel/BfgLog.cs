// Stand-in for the vendor's logger: debug lines go to the console.
using System;

namespace Com.Dalrivel.Bfglib
{
	public static class BfgLog
	{
		public static void D(string tag, string message)
		{
			Console.WriteLine("D/" + tag + ": " + message);
		}
	}
}
