// Stand-in for the Lime engine: object serialization helpers (JSON through the Yuzu stand-in).
using System;
using System.IO;
using System.Security.Cryptography;

namespace Lime
{
	/// <summary>
	/// Serializes objects with Yuzu JSON for files, bundles, clones and checksums; this stub
	/// ignores the format and always writes JSON, unlike Lime, which picks binary or JSON by
	/// format.
	/// </summary>
	public static class Serialization
	{
		public enum Format
		{
			JSON,
			Binary,
		}

		public static void WriteObject<T>(string path, Stream stream, T instance, Format format)
		{
			new Yuzu.Json.JsonSerializer().ToStream(instance, stream);
		}

		public static void WriteObjectToFile<T>(string path, T instance, Format format)
		{
			using (var stream = new FileStream(path, FileMode.Create)) {
				WriteObject(path, stream, instance, format);
			}
		}

		public static void WriteObjectToBundle<T>(AssetBundle bundle, string path, T instance, Format format)
		{
			using (var stream = new MemoryStream()) {
				WriteObject(path, stream, instance, format);
				stream.Position = 0;
				bundle.ImportFile(path, stream, 0, string.Empty, DateTime.Now, AssetAttributes.None, null);
			}
		}

		public static T ReadObject<T>(string path, Stream stream, object obj = null)
		{
			if (obj == null) {
				return new Yuzu.Json.JsonDeserializer().FromStream<T>(stream);
			}
			return (T)new Yuzu.Json.JsonDeserializer().FromStream(obj, stream);
		}

		public static T ReadObject<T>(string path, object obj = null)
		{
			using (var stream = AssetBundle.Current.OpenFileLocalized(path)) {
				return ReadObject<T>(path, stream, obj);
			}
		}

		public static T ReadObjectFromFile<T>(string path, object obj = null)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
				return ReadObject<T>(path, stream, obj);
			}
		}

		public static T Clone<T>(T obj)
		{
			using (var stream = new MemoryStream()) {
				WriteObject(null, stream, obj, Format.JSON);
				stream.Position = 0;
				return ReadObject<T>(null, stream);
			}
		}

		public static int CalcObjectCheckSum<T>(string path, T obj)
		{
			using (var stream = new MemoryStream()) {
				WriteObject(path, stream, obj, Format.JSON);
				var hash = SHA1.HashData(stream.ToArray());
				return BitConverter.ToInt32(hash, 0);
			}
		}
	}
}
