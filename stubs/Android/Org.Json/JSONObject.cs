// Stand-in for Mono.Android's Org.Json: JSON objects over System.Text.Json.
using System;
using System.Text.Json.Nodes;
using Android.Runtime;

namespace Org.Json
{
	[Register ("org/json/JSONObject", DoNotGenerateAcw = true)]
	public class JSONObject : Java.Lang.Object
	{
		readonly JsonObject json;

		public JSONObject () : this ("{}")
		{
		}

		public JSONObject (string json)
		{
			try {
				// This uses System.Text.Json's strict parse, while Android's org.json also accepts
				// lenient text such as unquoted names.
				this.json = JsonNode.Parse (json) as JsonObject ?? throw new JSONException ("Value " + json + " cannot be converted to JSONObject");
			} catch (System.Text.Json.JsonException e) {
				throw new JSONException (e.Message);
			}
		}

		public string GetString (string name)
		{
			if (!json.TryGetPropertyValue (name, out var v) || v == null)
				throw new JSONException ("No value for " + name);
			return v is JsonValue jv && jv.TryGetValue<string> (out var s) ? s : v.ToJsonString ();
		}

		public override string ToString () => json.ToJsonString ();
	}

	public class JSONException : Java.Lang.Exception
	{
		public JSONException (string message) : base (message)
		{
		}
	}
}
