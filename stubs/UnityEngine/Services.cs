// Stand-in for the Unity engine's services (UnityEngine): time, input, screen, application, log,
// random, player settings, resources, audio, curves, the device's cameras and movie player, and
// the immediate-mode GUI button. The device's facts come from the settings in Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	// The device this runs on, from environment settings that the README names; tests may set them.
	public static class Device
	{
		public static string Account = Environment.GetEnvironmentVariable("APP_DEVICE_ACCOUNT") ?? string.Empty;
		public static string Cameras = Environment.GetEnvironmentVariable("APP_DEVICE_CAMERAS") ?? "back,front";
		public static string Apps = Environment.GetEnvironmentVariable("APP_DEVICE_APPS") ?? "instagram";
		public static string Backend = Environment.GetEnvironmentVariable("APP_BACKEND_URL") ?? string.Empty;
		public static string DataDir = Environment.GetEnvironmentVariable("APP_DATA_DIR")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".toy-app");
		public static string ScreenSize = Environment.GetEnvironmentVariable("APP_SCREEN") ?? "2048x1536";
		public static bool HasApp(string app) { return Array.IndexOf(Apps.Split(','), app) >= 0; }
	}

	public static class Time
	{
		public static float time { get { return EngineHost.time; } }
		public static float deltaTime { get { return EngineHost.FrameTime; } }
		public static int frameCount { get { return EngineHost.frameCount; } }
	}

	public enum KeyCode { None = 0, A = 97, Escape = 27, Menu = 319 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static Touch[] current = new Touch[0];
		public static Vector3 mousePosition;

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static int touchCount { get { return current.Length; } }
		public static Touch[] touches { get { return (Touch[])current.Clone(); } }
		public static Touch GetTouch(int i) { return current[i]; }

		// Host side: a key is down during the next frame; touches stay as set until changed.
		public static void PressKey(KeyCode key) { down.Add(key); }
		public static void SetTouches(params Touch[] touches)
		{
			current = touches;
			if (touches.Length > 0) mousePosition = touches[0].position;
		}
		internal static void EndFrame() { down.Clear(); }
		internal static void Reset() { down.Clear(); current = new Touch[0]; mousePosition = Vector3.zero; }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		static ScreenOrientation requested, current, device;
		static bool toPortrait, toPortraitUpsideDown;
		public static int sleepTimeout = SleepTimeout.SystemSetting;

		internal static void Reset()
		{
			requested = ScreenOrientation.AutoRotation;
			current = device = ScreenOrientation.LandscapeLeft;
			toPortrait = toPortraitUpsideDown = true;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
		static Screen() { Reset(); }

		static int Side(bool longSide)
		{
			string[] wh = Device.ScreenSize.Split('x');
			int a = int.Parse(wh[0]), b = int.Parse(wh[1]);
			return longSide ? Math.Max(a, b) : Math.Min(a, b);
		}
		static bool portrait { get { return current == ScreenOrientation.Portrait || current == ScreenOrientation.PortraitUpsideDown; } }
		public static int width { get { return Side(!portrait); } }
		public static int height { get { return Side(portrait); } }

		public static ScreenOrientation orientation
		{
			get { return current; }
			set { requested = value; Follow(); }
		}
		public static bool autorotateToPortrait { get { return toPortrait; } set { toPortrait = value; Follow(); } }
		public static bool autorotateToPortraitUpsideDown { get { return toPortraitUpsideDown; } set { toPortraitUpsideDown = value; Follow(); } }

		// Host side: the device is turned; the screen follows where auto-rotation allows it, and
		// leaves an orientation that auto-rotation no longer allows for landscape.
		public static void SetDeviceOrientation(ScreenOrientation o) { device = o; Follow(); }

		static bool Allowed(ScreenOrientation o)
		{
			return (o != ScreenOrientation.Portrait || toPortrait) && (o != ScreenOrientation.PortraitUpsideDown || toPortraitUpsideDown);
		}

		static void Follow()
		{
			if (requested != ScreenOrientation.AutoRotation) { current = requested; return; }
			if (Allowed(device)) current = device;
			else if (!Allowed(current)) current = ScreenOrientation.LandscapeLeft;
		}
	}

	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>
		/// Always Android here, whatever the machine; Unity reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(Device.DataDir); return Device.DataDir; }
		}
		// The device's browser stand-in: the URL is recorded and logged.
		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Debug.Log("Opening URL: " + url);
		}
		public static void Quit()
		{
			// Unlike Unity, which ends the player, this only logs and sets the host's
			// QuitRequested flag, and the caller goes on running.
			Debug.Log("Application.Quit");
			EngineHost.QuitRequested = true;
		}
	}

	public static class Debug
	{
		public static readonly List<string> History = new List<string>();
		static void Write(string level, object message)
		{
			string line = level + ": " + message;
			History.Add(line);
			Console.Error.WriteLine(line);
		}
		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception e) { Write("Exception", e); }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
	}

	public static class Random
	{
		static readonly System.Random rnd = new System.Random();
		public static int Range(int min, int max) { return max > min ? rnd.Next(min, max) : min; }
	}

	// Settings saved as JSON in a file under Application.persistentDataPath.
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values == null)
					values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				return values;
			}
		}
		internal static void Reload() { values = null; }
		/// <summary>
		/// Every change is written to the file at once; Unity keeps changes in memory and writes
		/// them on Save or when the application quits.
		/// </summary>
		static void Set(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); Save(); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetString(string key, string v) { Set(key, v); }
		public static void SetInt(string key, int v) { Set(key, v); }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string d)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : d;
		}
		public static int GetInt(string key, int d)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : d;
		}
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		/// <summary>
		/// Plays nothing; Unity plays the clip once at the given volume scale.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volume) { }
	}

	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		// Linear between keys, constant outside them.
		public float Evaluate(float t)
		{
			// Unity shapes the curve between keys with the keys' tangents, so this linear result
			// can differ from Unity's between keys.
			if (keys.Length == 0) return 0;
			if (t <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time)
					return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
			return keys[keys.Length - 1].value;
		}
	}

	public struct WebCamDevice
	{
		public string name;
		public bool isFrontFacing;
	}

	public class WebCamTexture : Texture
	{
		// The device's cameras, from the camera setting (e.g. "back,front").
		public static WebCamDevice[] devices
		{
			get
			{
				List<WebCamDevice> list = new List<WebCamDevice>();
				foreach (string c in Device.Cameras.Split(','))
					if (c.Trim().Length > 0) list.Add(new WebCamDevice { name = c.Trim(), isFrontFacing = c.Trim() == "front" });
				return list.ToArray();
			}
		}
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static class Handheld
	{
		// The device's movie player: the app is paused while it plays, and resumed when it ends
		// (the host's resume).
		public static string Playing;
		public static void PlayFullScreenMovie(string url, Color bg, FullScreenMovieControlMode mode, FullScreenMovieScalingMode scaling)
		{
			Playing = url;
			Debug.Log("Movie player: playing " + url);
			EngineHost.Pause(true);
		}
	}

	public static class GUI
	{
		static readonly List<string> clicks = new List<string>();
		// Host side: a click on the button with that text, seen by the next OnGUI.
		public static void Click(string text) { clicks.Add(text); }
		/// <summary>
		/// The rectangle is ignored and nothing is drawn; true comes only from a queued Click with
		/// exactly this text, and each click is used up by one call.
		/// </summary>
		public static bool Button(Rect r, string text) { return clicks.Remove(text); }
	}

	public static class Resources
	{
		// The start's Resources folder.
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static Object Load(string path, Type type)
		{
			string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? string.Empty);
			if (!Directory.Exists(dir)) return null;
			string[] files = Directory.GetFiles(dir, Path.GetFileName(path) + ".*");
			if (files.Length == 0) return null;
			Object o;
			// A file's contents matter only for text and prefabs: a texture file always gives a 4
			// by 4 texture and an audio file an empty clip, while Unity loads the image's real
			// size and the sound's data.
			if (type == typeof(TextAsset)) o = new TextAsset { text = File.ReadAllText(files[0]) };
			else if (type == typeof(GameObject)) o = AssetBundle.Parse(File.ReadAllText(files[0])).Load(Path.GetFileName(path), type);
			else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(4, 4);
			else if (type == typeof(AudioClip)) o = new AudioClip();
			else return null;
			o.name = Path.GetFileName(path);
			return o;
		}
		public static void UnloadAsset(Object o) { }
		public static void UnloadUnusedAssets() { }
	}
}
