/*
 * Manages one downloadable content bundle. At construction it checks whether the bundle ships
 * inside the platform resource assembly, is already installed in the library directory, or has a
 * partial file in the cache directory. StartDownload gives the transfer to a FileDownloader that
 * writes into the cache directory. When that finishes, DownloadFinished checksum-checks the file
 * on a worker thread, moves it into the library directory, and only then fires
 * DownloadCompletionCallback. Open and Attach expose the installed file as an asset bundle merged
 * into the current one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Lime;

namespace Match
{
	public class DLCBundle
	{
		/// <summary>
		/// When true, bundles are fetched from the game server path instead of the release path on
		/// the asset server.
		/// </summary>
		public static bool UseLocalServer = false;

		/// <summary>
		/// Called with (cancelled, error) after a cancel or failed transfer, or after the move into
		/// the library directory. A checksum or move failure arrives as an error with cancelled
		/// false.
		/// </summary>
		public FileDownloader.DownloadCallback DownloadCompletionCallback;
		/// <summary>
		/// Holds the bare name for built-in bundles and name_vN otherwise; GetFileName builds every
		/// local and remote file name from it.
		/// </summary>
		private readonly string id;
		private readonly bool builtIn;
		private bool installing;
		/// <summary>
		/// Non-null only while a transfer runs, because DownloadFinished clears it, so it also
		/// serves as the in-progress flag.
		/// </summary>
		private FileDownloader fd;

		public readonly string Name;
		public readonly int Version;

		public readonly int Size;

		public static string GetNetStoragePath()
		{
			if (UseLocalServer)
				return Globals.GameServer + "/dlc_bronzecowboy/";
			return RemoteStorage.AssetServerUrl + "release/DLC/";
		}

		public static string GetLocalStoragePath()
		{
			return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Library), "downloaded_content/");
		}

		public static string GetTemporaryLocalStoragePath()
		{
			return Path.Combine(Toolbox.GetDataDirectory(DataDirectoryType.Cache), "unfinished_downloads/");
		}

		private static string GetPlatformSuffix()
		{
			return "Android";
		}

		private static string GetPlatformResourcesAssembly()
		{
			return "Assets.Google";
		}

		/// <summary>
		/// Finds the assembly by simple name. SingleOrDefault throws if two loaded assemblies share
		/// that name, and an absent assembly counts as no resource.
		/// </summary>
		private static bool CheckAssemblyResource(string resourceId, string assemblyName)
		{
			var assembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(a => a.GetName().Name == assemblyName);
			if (assembly == null)
				return false;
			return assembly.GetManifestResourceNames().Contains(resourceId);
		}

		public bool Downloading
		{
			get
			{
				return fd != null || installing;
			}
		}

		/// <summary>
		/// Highest percentage seen so far, -1 before any report; it is reset to -1 on failure.
		/// </summary>
		private int progress = -1;
		/// <summary>
		/// Never goes down during a download: if the downloader reports 40 and then 35, 40 is kept.
		/// Before any report the -1 is clamped to 0, and while installing or installed it reports
		/// 100.
		/// </summary>
		public int Progress
		{
			get
			{
				if (Installed || installing)
				{
					return 100;
				}
				if (fd != null && progress < fd.Progress)
				{
					progress = fd.Progress;
				}
				return Math.Max(progress, 0);
			}
		}

		public bool IsAttached { get; private set; }

		public bool Installed {
			get; private set;
		}

		public bool PartiallyDownloaded {
			get; private set;
		}

		public bool DownloadCancelled { get; private set; }

		public bool DownloadCancelling { get; private set; }

		public bool DownloadFail { get; private set; }

		public DLCBundle(string name, int version, int size = 0)
		{
			this.Name = name;
			this.Size = size;
			this.Version = version;
			id = name;
			var assemblyName = GetPlatformResourcesAssembly();
			if (string.IsNullOrEmpty(assemblyName))
			{
				builtIn = File.Exists(GetFileName());
			}
			else
			{
				builtIn = CheckAssemblyResource(assemblyName + '.' + GetFileName(), assemblyName);
			}

			if (builtIn)
			{
				Installed = true;
				return;
			}
			// Every later path uses this versioned id: name "Level" with version 3 becomes the
			// file "Level_v3.Android".
			id = MakeId(name, version);
			var path = GetLocalStoragePath() + GetFileName();
			Installed = File.Exists(path);
			// Marks the installed file as excluded from backups if it is not already.
			if (Installed && !Toolbox.GetSkipBackupAttribute(path))
			{
				Toolbox.SetSkipBackupAttribute(path, true);
			}
			PartiallyDownloaded = File.Exists(GetTemporaryLocalStoragePath() + GetFileName());
		}

		public void StartDownload()
		{
			// Does nothing while installed, installing or already downloading, so repeated calls
			// start at most one transfer.
			if (!Installed && !installing && fd == null)
			{
				DownloadCancelling = DownloadFail = DownloadCancelled = false;

				var path = GetTemporaryLocalStoragePath();
				Directory.CreateDirectory(path);
				// Resume is on, so an existing partial file in the cache directory is continued
				// rather than restarted.
				fd = new FileDownloader(GetNetStoragePath() + GetFileName(), path + GetFileName(), true, DownloadFinished);
			}
		}

		public void StopDownload()
		{
			// Only the first call cancels; the outcome still arrives later through
			// DownloadFinished.
			if(fd != null && !DownloadCancelling) {
				DownloadCancelling = true;
				fd.Cancel();
			}
		}

		/// <summary>
		/// Returns null when not installed. Built-in bundles are read from the resource assembly or
		/// the working-directory file; downloaded ones from the library directory.
		/// </summary>
		public AssetBundle Open()
		{
			if (Installed)
			{
				if (builtIn)
				{
					var assemblyName = GetPlatformResourcesAssembly();
					if (string.IsNullOrEmpty(assemblyName))
					{
						return new PackedAssetBundle(GetFileName());
					}
					return new PackedAssetBundle(assemblyName + '.' + GetFileName(), assemblyName);
				}
				return new PackedAssetBundle(GetLocalStoragePath() + GetFileName());
			}
			return null;
		}

		/// <summary>
		/// Attaches at most once. The first bundle wraps the current asset bundle in an aggregate;
		/// later bundles are added to that aggregate. Returns false when not installed.
		/// </summary>
		public bool Attach()
		{
			if (IsAttached)
			{
				return true;
			}
			var bundle = Open();
			if (bundle != null)
			{

				if (AssetBundle.Current is AggregateAssetBundle)
				{
					((AggregateAssetBundle)AssetBundle.Current).Attach(bundle);
				}
				else
				{
					AssetBundle.SetCurrent(new AggregateAssetBundle(AssetBundle.Current, bundle));
				}
				IsAttached = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Deletes library and cache files for versions 0 through Version-1; Version 3 removes _v0,
		/// _v1 and _v2.
		/// </summary>
		public void DeletePreviousVersions()
		{
			for (int v = 0; v < Version; ++v)
			{
				DeleteUnusedContent(MakeId(Name, v));
			}
		}

		public static void DeleteUnusedContent(string id)
		{
			var path = GetLocalStoragePath() + id + '.' + GetPlatformSuffix();
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			path = GetTemporaryLocalStoragePath() + id + '.' + GetPlatformSuffix();
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		private string GetFileName()
		{
			return id + '.' + GetPlatformSuffix();
		}

		/// <summary>
		/// A pending StopDownload counts as cancelled even if the downloader reported success. The
		/// result is then not moved, and the file stays in the cache directory.
		/// </summary>
		void DownloadFinished(bool cancelled, System.Exception error)
		{
			fd = null;
			DownloadCancelled = cancelled || DownloadCancelling;
			DownloadFail = !DownloadCancelled && error != null;
			DownloadCancelling = false;
			if (DownloadFail)
			{
				progress = -1;
			}
			if (DownloadCancelled || error != null)
			{
				DownloadCompletionCallback?.Invoke(DownloadCancelled, error);
			}
			else
			{
				// Not awaited; the installing flag keeps Downloading true and Progress at 100
				// until the move ends.
				MoveBundleAsync();
			}
		}

		private async Task MoveBundleAsync()
		{
			installing = true;
			var name = GetFileName();
			var srcPath = GetTemporaryLocalStoragePath() + name;
			var dstPath = GetLocalStoragePath() + name;
			System.Exception error = null;
			try
			{
				await Task.Run(() =>
				{
					// A corrupted file is deleted so the next StartDownload starts from scratch
					// instead of resuming it.
					if (PackedAssetBundle.IsBundleCorrupted(srcPath))
					{
						File.Delete(srcPath);
						PartiallyDownloaded = false;
						throw new Lime.Exception("Checksum validation failed for bundle {0}", name);
					}

					var path = GetLocalStoragePath();
					Directory.CreateDirectory(path);
					File.Move(srcPath, dstPath);
					Toolbox.SetSkipBackupAttribute(dstPath, true);

				});
			}
			catch (System.Exception e)
			{
				error = e;
			}
			installing = false;
			if (error == null)
			{
				Installed = true;
				PartiallyDownloaded = false;
			}
			else
			{
				// After a failed move, a source file that still exists means the next download
				// resumes it.
				PartiallyDownloaded = File.Exists(srcPath);
			}
			DownloadCompletionCallback?.Invoke(false, error);
		}

		/// <summary>
		/// For example, ("Level", 2) gives "Level_v2".
		/// </summary>
		public static string MakeId(string name, int version)
		{
			return name + "_v" + version;
		}
	}
}
