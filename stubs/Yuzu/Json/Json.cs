// Stand-in for the Yuzu serializer: JSON writing and reading through Newtonsoft.Json.
using System;
using System.IO;
using Newtonsoft.Json;
using Yuzu.Binary;
using Yuzu.Clients;

namespace Yuzu.Json
{
	internal static class Settings
	{
		public static Newtonsoft.Json.JsonSerializer Create()
		{
			return Newtonsoft.Json.JsonSerializer.Create(new JsonSerializerSettings {
				ContractResolver = YuzuContractResolver.Instance,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
				DateParseHandling = DateParseHandling.None,
				DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				NullValueHandling = NullValueHandling.Include,
				TypeNameHandling = TypeNameHandling.None,
				CheckAdditionalContent = true,
			});
		}
	}

	public class JsonSerializer
	{
		public void ToWriter(object obj, TextWriter writer)
		{
			using (var json = new JsonTextWriter(writer) { CloseOutput = false }) {
				json.Formatting = Formatting.Indented;
				json.IndentChar = '\t';
				json.Indentation = 1;
				Settings.Create().Serialize(json, obj);
			}
			writer.WriteLine();
		}

		public void ToStream(object obj, Stream stream)
		{
			using (var writer = TextStreams.Writer(stream))
				ToWriter(obj, writer);
		}

		public string ToString(object obj)
		{
			var writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			ToWriter(obj, writer);
			return writer.ToString();
		}
	}

	public class JsonDeserializer
	{
		/// <summary>
		/// Reads a new object of the given type, or, when obj is given, fills obj and returns it.
		/// </summary>
		public object FromReader(object obj, Type type, TextReader reader)
		{
			using (var json = new JsonTextReader(reader) { CloseInput = false }) {
				if (!json.Read())
					throw new JsonSerializationException("Yuzu: no data to read");
				var serializer = Settings.Create();
				if (obj == null)
					return serializer.Deserialize(json, type);
				serializer.Populate(json, obj);
				while (json.Read()) {
					if (json.TokenType != JsonToken.Comment)
						throw new JsonSerializationException("Yuzu: additional text after the object");
				}
				return obj;
			}
		}

		public object FromStream(object obj, Stream stream)
		{
			using (var reader = TextStreams.Reader(stream))
				return FromReader(obj, obj.GetType(), reader);
		}

		public T FromStream<T>(Stream stream)
		{
			using (var reader = TextStreams.Reader(stream))
				return (T)FromReader(null, typeof(T), reader);
		}

		public object FromString(object obj, string data)
		{
			return FromReader(obj, obj.GetType(), new StringReader(data));
		}

		public T FromString<T>(string data)
		{
			return (T)FromReader(null, typeof(T), new StringReader(data));
		}
	}
}
