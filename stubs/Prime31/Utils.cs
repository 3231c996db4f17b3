// Stand-in for the Prime31 plugins' shared helpers: Utils.logObject and the JSON extension
// dictionaryFromJson, plus the listener check the Prime31 stand-ins raise their events through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace Prime31
{
	public static class Utils
	{
		// Logs the object; lists and dictionaries are written out with their contents.
		public static void logObject(object obj) { UnityEngine.Debug.Log(Describe(obj)); }

		static string Describe(object o)
		{
			if (o == null) return "null";
			if (o is string) return (string)o;
			StringBuilder sb = new StringBuilder();
			if (o is IDictionary)
			{
				foreach (DictionaryEntry e in (IDictionary)o)
					sb.Append(sb.Length == 0 ? "{ " : ", ").Append(e.Key).Append(": ").Append(Describe(e.Value));
				return sb.Length == 0 ? "{ }" : sb.Append(" }").ToString();
			}
			if (o is IEnumerable)
			{
				foreach (object e in (IEnumerable)o) sb.Append(sb.Length == 0 ? "[ " : ", ").Append(Describe(e));
				return sb.Length == 0 ? "[ ]" : sb.Append(" ]").ToString();
			}
			return o.ToString();
		}

		// A subscriber whose MonoBehaviour was destroyed (e.g. by EngineHost.Reset) is not called.
		internal static bool Live(Delegate d)
		{
			UnityEngine.Object o = d.Target as UnityEngine.Object;
			return ReferenceEquals(o, null) || o != null;
		}
		internal static void Raise(Action ev)
		{
			if (ev != null) foreach (Action a in ev.GetInvocationList()) if (Live(a)) a();
		}
		internal static void Raise<T>(Action<T> ev, T arg)
		{
			if (ev != null) foreach (Action<T> a in ev.GetInvocationList()) if (Live(a)) a(arg);
		}
	}

	public static class JsonExtensions
	{
		// Objects become Dictionary<string, object>, arrays List<object>, numbers long (whole) or
		// double; null when the text is not a JSON object.
		public static Dictionary<string, object> dictionaryFromJson(this string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Convert(doc.RootElement) as Dictionary<string, object>;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("dictionaryFromJson: invalid JSON: " + e.Message);
				return null;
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
					List<object> l = new List<object>();
					foreach (JsonElement x in e.EnumerateArray()) l.Add(Convert(x));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: long n; return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
