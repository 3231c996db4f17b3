// Stand-in for the UniShare plugin's shared types (namespace UniShare): platforms, the response
// of a command, and its JSON reader.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UniShare
{
	public enum PlatformType { GooglePlus, Facebook }

	public enum ReturnType { Success, Failed }

	public class ResponseResult
	{
		public ReturnType returnType;
		public string commandType;
		public string description;
	}
}

namespace UniShare.Json
{
	public static class JsonReader
	{
		// Objects become Dictionary<string, object>; arrays of objects Dictionary<string, object>[],
		// other arrays object[]; numbers long (whole) or double. default(T) when the text is not
		// JSON or not of type T.
		public static T Deserialize<T>(string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					object v = Convert(doc.RootElement);
					return v is T ? (T)v : default(T);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("UniShare JsonReader: invalid JSON: " + e.Message);
				return default(T);
			}
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = Convert(p.Value);
					return d;
				case JsonValueKind.Array:
					List<object> items = new List<object>();
					bool allObjects = true;
					foreach (JsonElement x in e.EnumerateArray())
					{
						items.Add(Convert(x));
						allObjects &= x.ValueKind == JsonValueKind.Object;
					}
					if (allObjects) return items.ConvertAll(x => (Dictionary<string, object>)x).ToArray();
					return items.ToArray();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: long n; return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
