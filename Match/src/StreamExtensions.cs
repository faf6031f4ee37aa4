/*
 * Copies one stream into another in chunks while reporting the running byte total, after checking
 * both streams and the buffer size.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Match {
	public static class StreamExtensions {
		public static async Task CopyToAsync(this System.IO.Stream source, System.IO.Stream destination, int bufferSize = 81920, IProgress<long> progress = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (source == null) {
			    throw new ArgumentNullException("source");
			}

			if (!source.CanRead) {
				throw new ArgumentException("Has to be readable", "source");
			}

			if (destination == null) {
				throw new ArgumentNullException("destination");
			}

			if (!destination.CanWrite) {
			    throw new ArgumentException("Has to be writable", "destination");
			}

			if (bufferSize < 0) {
				throw new ArgumentOutOfRangeException("bufferSize");
			}

			var buffer = new byte[bufferSize];
			long totalBytesRead = 0L;
			int bytesRead;
			// Each report carries the cumulative count, e.g. 200000 bytes read in full 81920-byte
			// chunks report 81920, 163840, then 200000; a read returning 0 ends the loop.
			while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0) {
				await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
				totalBytesRead += bytesRead;
				progress?.Report(totalBytesRead);
			}
		}
	}
}
