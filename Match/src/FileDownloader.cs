/*
 * Downloads a URL to a file on a worker thread. If the file already exists, it can resume from
 * that file's length using an HTTP Range request. The constructor starts the work at once;
 * RunTaskAsync maps the outcome to a status, and DownloadComplete reports it once through the
 * finish callback as (cancelled, error). Progress is a percentage updated as bytes are copied, and
 * Cancel trips the shared cancellation source.
 */
using System;
using Lime;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Net;

namespace Match
{
	public class FileDownloader
	{
		public enum DownloadStatus
		{
			Preparing,
			Downloading,
			Finished,
			Cancelled,
			Failed
		}

		public DownloadStatus Status { get; internal set; }
		public delegate void DownloadCallback(bool canceled, System.Exception error);

		public int Progress { get; internal set; }

		/// <summary>
		/// Turns false after completion, because DownloadComplete clears the source.
		/// </summary>
		public bool Cancelling => cancellationTokenSource?.IsCancellationRequested ?? false;
		public bool Downloading => Status == DownloadStatus.Preparing || Status == DownloadStatus.Downloading;

		private readonly string url, path;
		private readonly bool resumeIfExists;
		private readonly DownloadCallback finishCallback;
		private static int numDownloads;

		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// Stays -1 until the response arrives. DownloadComplete compares it with the written
		/// length to detect a short transfer.
		/// </summary>
		private long remoteFileSize = -1;
		private long localFileSize = -1;

		public FileDownloader(string url, string path, bool resumeIfExists, DownloadCallback finishCallback = null)
		{
			this.url = url;
			this.path = path;
			this.resumeIfExists = resumeIfExists;
			this.finishCallback = finishCallback;
			Status = DownloadStatus.Preparing;
			++numDownloads;
			UpdateApplicationIdleStatus();

			// Not awaited; the constructor returns while the download continues.
			RunTaskAsync();
		}

		private async Task RunTaskAsync()
		{
			cancellationTokenSource = new CancellationTokenSource();
			var status = DownloadStatus.Finished;
			System.Exception error = null;
			try
			{
				await Task.Run(DownloadAsync);
			}
			catch (System.Exception e)
			{
				// Cancellation through this downloader's own token gives Cancelled. Cancellation
				// from any other token gives Failed with no error object.
				if (e is OperationCanceledException)
				{
					if ((e as OperationCanceledException).CancellationToken == cancellationTokenSource.Token)
					{
						status = DownloadStatus.Cancelled;
					}
					else
					{
						status = DownloadStatus.Failed;
					}
				}
				else
				{
					status = DownloadStatus.Failed;
					error = e;
				}
			}
			DownloadComplete(status, error);
		}

		private async Task DownloadAsync()
		{
			var cancellationToken = cancellationTokenSource.Token;
			var startFrom = 0L;
			if (resumeIfExists && File.Exists(path))
			{
				var fileInfo = new FileInfo(path);
				startFrom = fileInfo.Length;
			}

			var rq = new HttpRequestMessage(HttpMethod.Get, url);
			// The header "bytes=N-" requests the rest of the file; N is 0 for a fresh download.
			rq.Headers.Range = new RangeHeaderValue(startFrom, null);
			using (var response = await The.HttpClient.Client.SendAsync(rq, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
			{
				response.EnsureSuccessStatusCode();
				if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.PartialContent)
				{
					// A 200 reply means the whole file was sent despite the range, so writing
					// restarts with Create instead of Append.
					if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
					{
						startFrom = 0;
					}
					// The total is the remaining length plus what is already on disk: resuming at
					// 400 with 600 bytes sent gives 1000. Throws if the response has no
					// Content-Length.
					remoteFileSize = response.Content.Headers.ContentLength.Value + startFrom;
					var fileMode = startFrom > 0 ? FileMode.Append : FileMode.Create;
					// Counts bytes copied in this session, so startFrom is added back:
					// (200+400)*100/1000 gives 60 percent.
					var progress = new Progress<long>(copiedBytes => Progress = (int)(((float)copiedBytes + (float)startFrom) * 100 / remoteFileSize));
					Logger.Write("File Downloader. Download file size: " + remoteFileSize);
					Status = DownloadStatus.Downloading;
					Progress = (int)(startFrom * 100f / remoteFileSize);
					using (var fileStream = new FileStream(path, fileMode, FileAccess.Write, FileShare.None))
					{
						using (var remoteStream = await response.Content.ReadAsStreamAsync())
						{
							await remoteStream.CopyToAsync(fileStream, 81920, progress, cancellationToken);
						}
						localFileSize = fileStream.Length;
					}
					Progress = 100;
					return;
				}
				// Reached only for success codes other than 200 and 206, since
				// EnsureSuccessStatusCode throws on the rest.
				throw new Lime.Exception("Unsupported server response: " + response.StatusCode);
			}
		}

		public void Cancel()
		{
			cancellationTokenSource?.Cancel();
		}

		private void DownloadComplete(DownloadStatus status, System.Exception exception)
		{
			cancellationTokenSource.Dispose();
			cancellationTokenSource = null;
			// Also applies to cancelled runs without an exception, because localFileSize is still
			// -1 there. The callback can therefore receive cancelled true together with this
			// error.
			if (remoteFileSize != localFileSize && exception == null) {
				exception = new System.Net.WebException("[1281]Connection closed".Localize(), WebExceptionStatus.ConnectionClosed);
			}
			Status = status;
			// Status is set before the callback runs, so the callback sees the final status.
			finishCallback?.Invoke(status == DownloadStatus.Cancelled, exception);
			--numDownloads;
			UpdateApplicationIdleStatus();
		}

		static void UpdateApplicationIdleStatus()
		{
		}
	}
}
