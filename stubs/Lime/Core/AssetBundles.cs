// Stand-in for the Lime engine: asset bundles over folders of plain files, and packed bundles as zips of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Lime
{
	[Flags]
	public enum AssetAttributes
	{
		None = 0,
		Zipped = 1,
		NonPowerOf2Texture = 2,
	}

	public abstract class AssetBundle : IDisposable
	{
		[ThreadStatic]
		private static AssetBundle current;

		public static bool Initialized => current != null;

		public static AssetBundle Current
		{
			get => current ?? throw new InvalidOperationException("AssetBundle.Current is not set");
			set => current = value;
		}

		/// <summary>
		/// This stub ignores resetTexturePool and only swaps the bundle; in Lime, true also
		/// discards the textures held in the texture pool when the bundle changes.
		/// </summary>
		public static void SetCurrent(AssetBundle bundle, bool resetTexturePool = true)
		{
			current = bundle;
		}

		public abstract Stream OpenFile(string path, FileMode mode = FileMode.Open);
		public abstract bool FileExists(string path);
		public abstract IEnumerable<string> EnumerateFiles(string path = null, string extension = null);
		public abstract void DeleteFile(string path);
		public abstract DateTime GetFileLastWriteTime(string path);
		public abstract int GetFileSize(string path);
		public abstract void ImportFile(string path, Stream stream, int reserve, string sourceExtension, DateTime time, AssetAttributes attributes, byte[] cookingRulesSHA1);

		/// <summary>
		/// This stub gives None for every path; Lime's packed bundles give the attributes stored
		/// with each file, such as Zipped.
		/// </summary>
		public virtual AssetAttributes GetAttributes(string path) => AssetAttributes.None;

		public byte[] ReadFile(string path)
		{
			using (var s = OpenFile(path))
			using (var m = new MemoryStream()) {
				s.CopyTo(m);
				return m.ToArray();
			}
		}

		public string ReadText(string path)
		{
			using (var s = OpenFile(path))
			using (var r = new StreamReader(s)) {
				return r.ReadToEnd();
			}
		}

		public static string GetLocalizedPath(string path, string language)
		{
			if (string.IsNullOrEmpty(language)) {
				return path;
			}
			var ext = Path.GetExtension(path);
			return path.Substring(0, path.Length - ext.Length) + "." + language + ext;
		}

		public string GetLocalizedPath(string path)
		{
			var localized = GetLocalizedPath(path, Application.CurrentLanguage);
			return localized != path && FileExists(localized) ? localized : path;
		}

		public Stream OpenFileLocalized(string path) => OpenFile(GetLocalizedPath(path));

		public bool FileExistsLocalized(string path) => FileExists(GetLocalizedPath(path));

		public virtual void Dispose()
		{
			if (current == this) {
				current = null;
			}
		}

		protected static string Normalize(string path) => path?.Replace('\\', '/').TrimStart('/');
	}

	/// <summary>
	/// A bundle whose files are the plain files under a folder.
	/// </summary>
	public class FolderAssetBundle : AssetBundle
	{
		public string Root { get; }

		public FolderAssetBundle(string root)
		{
			Root = root;
		}

		private string Full(string path) => Path.Combine(Root, Normalize(path));

		public override Stream OpenFile(string path, FileMode mode = FileMode.Open)
		{
			var full = Full(path);
			if (mode != FileMode.Open) {
				Directory.CreateDirectory(Path.GetDirectoryName(full));
				return new FileStream(full, mode, FileAccess.ReadWrite);
			}
			if (!File.Exists(full)) {
				throw new FileNotFoundException($"Asset '{path}' doesn't exist", path);
			}
			return new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public override bool FileExists(string path) => !string.IsNullOrEmpty(path) && File.Exists(Full(path));

		public override IEnumerable<string> EnumerateFiles(string path = null, string extension = null)
		{
			if (!Directory.Exists(Root)) {
				return Enumerable.Empty<string>();
			}
			return Filter(Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/')), path, extension);
		}

		protected static IEnumerable<string> Filter(IEnumerable<string> files, string path, string extension)
		{
			var prefix = Normalize(path) ?? string.Empty;
			return files.Where(f => f.StartsWith(prefix, StringComparison.Ordinal) && (extension == null || f.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
				.OrderBy(f => f, StringComparer.Ordinal);
		}

		public override void DeleteFile(string path) => File.Delete(Full(path));
		public override DateTime GetFileLastWriteTime(string path) => File.GetLastWriteTimeUtc(Full(path));
		public override int GetFileSize(string path) => (int)new FileInfo(Full(path)).Length;

		public override void ImportFile(string path, Stream stream, int reserve, string sourceExtension, DateTime time, AssetAttributes attributes, byte[] cookingRulesSHA1)
		{
			using (var f = OpenFile(path, FileMode.Create)) {
				stream.CopyTo(f);
			}
		}
	}

	/// <summary>
	/// A packed bundle: a zip of the bundle's plain files, or a folder of them. A name that is an existing
	/// file or folder is used as is; any other name is under <see cref="BundlesRoot"/>: LIME_BUNDLES_DIR
	/// when set, else the "Bundles" folder of the Android host's app folder, else "Bundles" beside the
	/// application. A zip is read only.
	/// </summary>
	public class PackedAssetBundle : FolderAssetBundle
	{
		private static string bundlesRoot;

		public static string BundlesRoot
		{
			get {
				if (bundlesRoot != null) {
					return bundlesRoot;
				}
				var env = System.Environment.GetEnvironmentVariable("LIME_BUNDLES_DIR");
				if (!string.IsNullOrEmpty(env)) {
					return env;
				}
				var app = Android.App.AndroidHost.AppFolder;
				return Path.Combine(app ?? AppContext.BaseDirectory, "Bundles");
			}
			set => bundlesRoot = value;
		}

		public string Name { get; }

		private readonly ZipArchive zip;
		private readonly Dictionary<string, ZipArchiveEntry> entries;

		public PackedAssetBundle(string resourceId, string assemblyName = null) : base(Resolve(resourceId))
		{
			Name = resourceId;
			if (File.Exists(Root)) {
				zip = new ZipArchive(new FileStream(Root, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete));
				entries = zip.Entries.Where(e => !e.FullName.EndsWith("/")).ToDictionary(e => Normalize(e.FullName));
			}
		}

		/// <summary>
		/// The flags are ignored in this stub, so Writable changes nothing and a zip stays read
		/// only; in Lime, Writable opens the packed bundle for writing.
		/// </summary>
		public PackedAssetBundle(string path, AssetBundleFlags flags) : this(path)
		{
		}

		private static string Resolve(string name)
		{
			if (Directory.Exists(name) || File.Exists(name)) {
				return name;
			}
			return Path.Combine(BundlesRoot, name);
		}

		private ZipArchiveEntry Entry(string path) =>
			entries.TryGetValue(Normalize(path), out var e) ? e : throw new FileNotFoundException($"Asset '{path}' doesn't exist", path);

		public override Stream OpenFile(string path, FileMode mode = FileMode.Open)
		{
			if (zip == null) {
				return base.OpenFile(path, mode);
			}
			if (mode != FileMode.Open) {
				throw new NotSupportedException("A packed bundle is read only");
			}
			var entry = Entry(path);
			var copy = new MemoryStream();
			lock (zip) {
				using (var s = entry.Open()) {
					s.CopyTo(copy);
				}
			}
			copy.Position = 0;
			return copy;
		}

		public override bool FileExists(string path) => zip == null ? base.FileExists(path) : !string.IsNullOrEmpty(path) && entries.ContainsKey(Normalize(path));
		public override IEnumerable<string> EnumerateFiles(string path = null, string extension = null) => zip == null ? base.EnumerateFiles(path, extension) : Filter(entries.Keys, path, extension);
		public override DateTime GetFileLastWriteTime(string path) => zip == null ? base.GetFileLastWriteTime(path) : Entry(path).LastWriteTime.UtcDateTime;
		public override int GetFileSize(string path) => zip == null ? base.GetFileSize(path) : (int)Entry(path).Length;

		public override void DeleteFile(string path)
		{
			if (zip != null) {
				throw new NotSupportedException("A packed bundle is read only");
			}
			base.DeleteFile(path);
		}

		public override void ImportFile(string path, Stream stream, int reserve, string sourceExtension, DateTime time, AssetAttributes attributes, byte[] cookingRulesSHA1)
		{
			if (zip != null) {
				throw new NotSupportedException("A packed bundle is read only");
			}
			base.ImportFile(path, stream, reserve, sourceExtension, time, attributes, cookingRulesSHA1);
		}

		public override void Dispose()
		{
			zip?.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// A folder is sound; a file is sound when it opens as a zip and every file in it reads back with
		/// its checksum (CRC-32).
		/// </summary>
		public static bool IsBundleCorrupted(string path)
		{
			var full = Resolve(path);
			if (Directory.Exists(full)) {
				return false;
			}
			try {
				using (var archive = ZipFile.OpenRead(full)) {
					return archive.Entries.Any(e => {
						var crc = new System.IO.Hashing.Crc32();
						using (var s = e.Open()) {
							crc.Append(s);
						}
						return crc.GetCurrentHashAsUInt32() != e.Crc32;
					});
				}
			} catch (System.Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException) {
				return true;
			}
		}
	}

	[Flags]
	public enum AssetBundleFlags
	{
		None = 0,
		Writable = 1,
	}

	public class AggregateAssetBundle : AssetBundle
	{
		private readonly List<AssetBundle> bundles = new List<AssetBundle>();

		public AggregateAssetBundle(params AssetBundle[] bundles)
		{
			this.bundles.AddRange(bundles.Where(b => b != null));
		}

		public void Attach(AssetBundle bundle)
		{
			lock (bundles) {
				bundles.Add(bundle);
			}
		}

		public void Detach(AssetBundle bundle)
		{
			lock (bundles) {
				bundles.Remove(bundle);
			}
		}

		private AssetBundle Owner(string path)
		{
			lock (bundles) {
				for (var i = bundles.Count - 1; i >= 0; i--) {
					if (bundles[i].FileExists(path)) {
						return bundles[i];
					}
				}
			}
			return null;
		}

		public override Stream OpenFile(string path, FileMode mode = FileMode.Open)
		{
			var b = Owner(path) ?? throw new FileNotFoundException($"Asset '{path}' doesn't exist", path);
			return b.OpenFile(path, mode);
		}

		public override bool FileExists(string path) => Owner(path) != null;

		public override IEnumerable<string> EnumerateFiles(string path = null, string extension = null)
		{
			AssetBundle[] all;
			lock (bundles) {
				all = bundles.ToArray();
			}
			return all.SelectMany(b => b.EnumerateFiles(path, extension)).Distinct();
		}

		public override void DeleteFile(string path) => Owner(path)?.DeleteFile(path);
		public override DateTime GetFileLastWriteTime(string path) => Owner(path)?.GetFileLastWriteTime(path) ?? default;
		public override int GetFileSize(string path) => Owner(path)?.GetFileSize(path) ?? 0;

		public override void ImportFile(string path, Stream stream, int reserve, string sourceExtension, DateTime time, AssetAttributes attributes, byte[] cookingRulesSHA1)
		{
			throw new NotSupportedException();
		}

		public override void Dispose()
		{
			foreach (var b in bundles) {
				b.Dispose();
			}
			base.Dispose();
		}
	}
}
