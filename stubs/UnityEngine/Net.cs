// Stand-in for the Unity engine's networking and asset bundles (UnityEngine): WWW makes real
// requests (file:// from disk, http(s) with HttpClient; the backend setting sends every http(s)
// request to the backend replacement, keeping path and query), WWWForm builds the POST bodies,
// Caching keeps downloaded bundles by url and version, and AssetBundle reads the bundle files of
// the backend replacement: a small JSON listing GameObject prefabs; textures and sounds asked of
// a bundle are blank placeholders named as asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, object>> fields = new List<KeyValuePair<string, object>>();
		readonly string boundary = "----form" + Guid.NewGuid().ToString("N");
		bool multipart;

		public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, object>(name, value ?? string.Empty)); }
		public void AddField(string name, int value) { AddField(name, value.ToString()); }
		public void AddBinaryData(string name, byte[] data) { multipart = true; fields.Add(new KeyValuePair<string, object>(name, data ?? new byte[0])); }

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string> { { "Content-Type", multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded" } };
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream s = new MemoryStream();
				if (!multipart)
				{
					List<string> parts = new List<string>();
					foreach (KeyValuePair<string, object> f in fields) parts.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString((string)f.Value));
					byte[] b = Encoding.UTF8.GetBytes(string.Join("&", parts));
					return b;
				}
				foreach (KeyValuePair<string, object> f in fields)
				{
					bool file = f.Value is byte[];
					// The file name is always the field name plus ".png", with content type
					// application/octet-stream. Unity's AddBinaryData lets the caller pass a file
					// name, which defaults to the field name plus ".dat".
					string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"" + (file ? "; filename=\"" + f.Key + ".png\"\r\nContent-Type: application/octet-stream" : string.Empty) + "\r\n\r\n";
					Write(s, Encoding.UTF8.GetBytes(head));
					Write(s, file ? (byte[])f.Value : Encoding.UTF8.GetBytes((string)f.Value));
					Write(s, Encoding.UTF8.GetBytes("\r\n"));
				}
				Write(s, Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
				return s.ToArray();
			}
		}
		static void Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }
	}

	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		public readonly string url;
		public string error;
		public byte[] bytes = new byte[0];
		public bool isDone { get { return true; } }
		int bundleVersion = -1;
		AssetBundle bundle;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		// The request completes before the constructor returns; a coroutine yielding it resumes in
		// the next frame.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			try
			{
				if (url.StartsWith("file://")) bytes = File.ReadAllBytes(url.Substring(7));
				else Fetch(url, postData, headers);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		void Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, Redirect(url));
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				string type = headers != null && headers.ContainsKey("Content-Type") ? headers["Content-Type"] : "application/x-www-form-urlencoded";
				req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
			}
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
			HttpResponseMessage res = http.Send(req);
			bytes = res.Content.ReadAsByteArrayAsync().Result;
			if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
		}

		// Every http(s) URL goes to the backend setting, when set, with its path and query kept.
		internal static string Redirect(string url)
		{
			if (string.IsNullOrEmpty(Device.Backend)) return url;
			Uri u = new Uri(url);
			return Device.Backend.TrimEnd('/') + u.PathAndQuery;
		}

		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return Texture2D.FromBytes(bytes); } }
		public Texture2D textureNonReadable { get { return texture; } }
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && error == null)
				{
					try { bundle = AssetBundle.Parse(text); }
					catch (Exception e) { Debug.LogError("Failed to read asset bundle " + url + ": " + e.Message); }
					if (bundle != null) { bundle.url = url; bundle.version = bundleVersion; }
				}
				return bundle;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string path = Caching.PathOf(url, version);
			WWW www = File.Exists(path) ? new WWW("file://" + path) : new WWW(url);
			www.bundleVersion = version;
			if (www.error == null && !File.Exists(path)) File.WriteAllBytes(path, www.bytes);
			return www;
		}

		/// <summary>
		/// Does nothing here, since the request has already finished in the constructor. Unity's
		/// Dispose aborts a running request and frees it.
		/// </summary>
		public void Dispose() { }
	}

	public static class Caching
	{
		internal static string PathOf(string url, int version)
		{
			string dir = Path.Combine(Application.persistentDataPath, "Caching");
			Directory.CreateDirectory(dir);
			string hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
			return Path.Combine(dir, hash + "-v" + version);
		}
		public static bool IsVersionCached(string url, int version) { return File.Exists(PathOf(url, version)); }
	}

	public class AssetBundle : Object
	{
		internal string url;
		internal int version;
		JsonElement[] prefabs;
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static AssetBundle Parse(string json)
		{
			AssetBundle b = new AssetBundle();
			List<JsonElement> list = new List<JsonElement>();
			using (JsonDocument d = JsonDocument.Parse(json))
				foreach (JsonElement e in d.RootElement.GetProperty("objects").EnumerateArray()) list.Add(e.Clone());
			b.prefabs = list.ToArray();
			return b;
		}

		public Object Load(string name, Type type)
		{
			string key = type.Name + ":" + name;
			Object o;
			if (loaded.TryGetValue(key, out o)) return o;
			if (type == typeof(GameObject))
			{
				foreach (JsonElement p in prefabs)
					if (p.GetProperty("name").GetString() == name) o = PrefabReader.Build(p);
				if (o == null) return null;
			}
			else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(4, 4);
			else if (type == typeof(AudioClip)) o = new AudioClip();
			else return null;
			o.name = name;
			loaded[key] = o;
			return o;
		}

		// Unloading with true destroys what was loaded from the bundle.
		public void Unload(bool unloadAllLoadedObjects)
		{
			// The bundle stays usable after this call: a later Load builds and caches new objects.
			// In Unity an unloaded bundle can no longer load assets.
			if (unloadAllLoadedObjects)
				foreach (Object o in loaded.Values) Destroy(o);
			loaded.Clear();
		}
	}

	// Builds a prefab (an asset, out of the scene) from its JSON: name, components by type name with
	// field values, an optional box mesh with its renderer, an optional box mesh collider, children.
	static class PrefabReader
	{
		internal static GameObject Build(JsonElement p)
		{
			GameObject root = EngineHost.CreateAsset(p.GetProperty("name").GetString());
			List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
			Fill(root, p, fields);
			foreach (KeyValuePair<Component, JsonElement> f in fields)
				foreach (JsonProperty jp in f.Value.EnumerateObject())
				{
					FieldInfo fi = Serialization.Fields(f.Key.GetType()).Find(x => x.Name == jp.Name);
					if (fi == null) Debug.LogError("Unknown field " + jp.Name + " of " + f.Key.GetType().Name);
					else fi.SetValue(f.Key, Value(jp.Value, fi.FieldType, root));
				}
			return root;
		}

		static void Fill(GameObject go, JsonElement p, List<KeyValuePair<Component, JsonElement>> fields)
		{
			JsonElement e;
			if (p.TryGetProperty("position", out e)) go.transform.localPosition = (Vector3)Value(e, typeof(Vector3), null);
			if (p.TryGetProperty("box", out e))
			{
				Vector3 c = (Vector3)Value(e.GetProperty("center"), typeof(Vector3), null), s = (Vector3)Value(e.GetProperty("size"), typeof(Vector3), null);
				go.AddComponent<MeshFilter>().sharedMesh = Mesh.Box(go.name, c, s);
				go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			}
			if (p.TryGetProperty("collider", out e))
				go.AddComponent<MeshCollider>().sharedMesh = Mesh.Box(go.name, (Vector3)Value(e.GetProperty("center"), typeof(Vector3), null), (Vector3)Value(e.GetProperty("size"), typeof(Vector3), null));
			if (p.TryGetProperty("components", out e))
				foreach (JsonElement c in e.EnumerateArray())
				{
					Component comp = go.AddComponent(FindType(c.GetProperty("type").GetString()));
					JsonElement f;
					if (c.TryGetProperty("fields", out f)) fields.Add(new KeyValuePair<Component, JsonElement>(comp, f));
				}
			if (p.TryGetProperty("children", out e))
				foreach (JsonElement ch in e.EnumerateArray())
				{
					GameObject child = new GameObject(ch.GetProperty("name").GetString());
					child.transform.parentT = go.transform;
					go.transform.children.Add(child.transform);
					Fill(child, ch, fields);
				}
		}

		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		internal static Type FindType(string name)
		{
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type x in SafeTypes(a))
					if ((x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x)) t = x;
			if (t == null) throw new ArgumentException("Unknown component type " + name);
			types[name] = t;
			return t;
		}
		static Type[] SafeTypes(Assembly a)
		{
			try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, x => x != null); }
		}

		static object Value(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("ref", out JsonElement r))
			{
				string path = r.GetString();
				Transform tr = path.Length == 0 ? root.transform : root.transform.Find(path);
				if (tr == null) throw new ArgumentException("No child " + path + " in " + root.name);
				if (t == typeof(GameObject)) return tr.gameObject;
				if (t == typeof(Mesh)) return tr.GetComponent<MeshFilter>().sharedMesh;
				return tr.GetComponent(t);
			}
			if (t == typeof(float)) return v.GetSingle();
			if (t == typeof(int)) return v.GetInt32();
			if (t == typeof(bool)) return v.GetBoolean();
			if (t == typeof(string)) return v.GetString();
			if (t.IsEnum) return Enum.Parse(t, v.GetString());
			if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color))
			{
				List<float> f = new List<float>();
				foreach (JsonElement x in v.EnumerateArray()) f.Add(x.GetSingle());
				while (f.Count < 4) f.Add(t == typeof(Color) ? 1 : 0);
				if (t == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
				if (t == typeof(Vector2)) return new Vector2(f[0], f[1]);
				return new Color(f[0], f[1], f[2], f[3]);
			}
			if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Value(x, et, root));
				if (!t.IsArray) return list;
				Array a = Array.CreateInstance(et, list.Count);
				list.CopyTo(a, 0);
				return a;
			}
			object o = Activator.CreateInstance(t, true);
			foreach (JsonProperty jp in v.EnumerateObject())
			{
				FieldInfo fi = t.GetField(jp.Name);
				if (fi != null) fi.SetValue(o, Value(jp.Value, fi.FieldType, root));
			}
			return o;
		}
	}
}
