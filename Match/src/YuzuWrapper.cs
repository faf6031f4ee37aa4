using System.IO;
using Yuzu.Json;

namespace Match
{
	/// <summary>
	/// Saves and loads the game's Yuzu-marked objects. A read that is given an object fills that
	/// object and returns it; given null, it creates a new one.
	/// </summary>
	public static class YuzuWrapper
	{
		public enum Format
		{
			JSON,
		}

		public static Format CurrentFormat = Format.JSON;

		public static void WriteObject(Stream stream, object obj, Format format)
		{
			new JsonSerializer().ToStream(obj, stream);
		}

		public static void WriteObjectToFile(string path, object obj, Format format)
		{
			using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
				WriteObject(stream, obj, format);
		}

		public static string WriteObjectToString(object obj, Format format)
		{
			return new JsonSerializer().ToString(obj);
		}

		public static T ReadObject<T>(Stream stream, object obj)
		{
			var deserializer = new JsonDeserializer();
			return obj == null ? deserializer.FromStream<T>(stream) : (T)deserializer.FromStream(obj, stream);
		}

		public static object ReadObjectFromFile(string path, object obj)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
				return new JsonDeserializer().FromStream(obj, stream);
		}

		public static object ReadObjectFromString(string data, object obj)
		{
			return new JsonDeserializer().FromString(obj, data);
		}
	}
}
