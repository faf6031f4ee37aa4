// Stand-in for the Yuzu serializer: UTF-8 text over the caller's byte streams, left open.
using System.IO;
using System.Text;

namespace Yuzu.Binary
{
	internal static class TextStreams
	{
		private static readonly Encoding Utf8 = new UTF8Encoding(false);

		public static StreamWriter Writer(Stream stream)
		{
			return new StreamWriter(stream, Utf8, 4096, true);
		}

		public static StreamReader Reader(Stream stream)
		{
			return new StreamReader(stream, Utf8, true, 4096, true);
		}
	}
}
