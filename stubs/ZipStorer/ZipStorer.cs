// Stand-in for the ZipStorer zip library: reads archives through System.IO.Compression.ZipArchive.
using System.Collections.Generic;

namespace System.IO.Compression
{
	public class ZipStorer : IDisposable
	{
		public struct ZipFileEntry
		{
			public string FilenameInZip;
			internal ZipArchiveEntry Entry;
		}

		private readonly ZipArchive archive;

		private ZipStorer(ZipArchive archive)
		{
			this.archive = archive;
		}

		/// <summary>
		/// Opens an archive held in a stream. The stream stays open after the archive is closed.
		/// </summary>
		public static ZipStorer Open(Stream stream, FileAccess access)
		{
			var mode = access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update;
			return new ZipStorer(new ZipArchive(stream, mode, true));
		}

		public List<ZipFileEntry> ReadCentralDir()
		{
			var result = new List<ZipFileEntry>();
			foreach (var entry in archive.Entries) {
				result.Add(new ZipFileEntry {
					FilenameInZip = entry.FullName,
					Entry = entry,
				});
			}
			return result;
		}

		/// <summary>
		/// Copies the entry's uncompressed contents to the stream. Returns false when the entry
		/// is not one read from an archive or its data can't be read.
		/// </summary>
		public bool ExtractFile(ZipFileEntry entry, Stream stream)
		{
			if (entry.Entry == null)
				return false;
			try {
				using (var data = entry.Entry.Open())
					data.CopyTo(stream);
			} catch (InvalidDataException) {
				return false;
			}
			return true;
		}

		public void Dispose()
		{
			archive.Dispose();
		}
	}
}
