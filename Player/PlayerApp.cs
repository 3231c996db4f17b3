// The start (not part of the app): builds the scene, runs the engine's frame loop and carries out
// the typed commands that README.md lists; `show` prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Player
{
	/// <summary>
	/// Holds the scene that Start built, or null after StartSample, and turns command lines into
	/// input; commands that change state run one engine frame afterwards so the scene has reacted
	/// before the next command is read.
	/// </summary>
	public class PlayerApp
	{
		/// <summary>
		/// Null when the app came from StartSample; Show checks for that before it touches
		/// scene.gui or scene.uiRoot.
		/// </summary>
		public Scene scene;
		/// <summary>
		/// Set by Quit so that EngineHost.Quit is called at most once, even when quit is typed
		/// twice.
		/// </summary>
		bool quitSent;
		/// <summary>
		/// Reads the engine's flag, so it turns true as soon as Quit has set it.
		/// </summary>
		public bool Ended { get { return EngineHost.QuitRequested; } }

		// A fresh start of the app: the launch intent, the scene and its first frame.
		public static PlayerApp Start(string intent)
		{
			// Engine state and loaded bundles are cleared before anything else, and the launch
			// intent is stored before Scene.Build, so it is already in place when the new scene's
			// scripts start.
			EngineHost.Reset();
			AssetBundleManager.UnloadAll(false);
			AndroidSide.IntentHandler.LaunchIntent = intent;
			// The app's subscriptions to the device's services end with the old app.
			GoogleCloudMessaging.Reset();
			GooglePlus.Reset();
			Prime31.FacebookManager.Reset();
			SPSocialNetWork.SPInstagram.Reset();
			Vuforia.CameraDevice.Reset();
			PlayerApp app = new PlayerApp();
			app.scene = Scene.Build();
			// The first frame runs only after Build has finished wiring every reference between
			// the objects.
			EngineHost.Frame();
			return app;
		}

		// The PayPal sample, a scene of its own: only an object with the Sample component.
		public static PlayerApp StartSample()
		{
			EngineHost.Reset();
			// Object creation is bracketed by BeginLoad and EndLoad, the same way Scene.Build does
			// it.
			EngineHost.BeginLoad();
			new GameObject("Sample").AddComponent<Sample>();
			EngineHost.EndLoad();
			EngineHost.Frame();
			// The returned app's scene stays null, so Show prints only the screen line for it.
			return new PlayerApp();
		}

		// Ends the app: OnApplicationQuit reaches the scene once.
		public void Quit()
		{
			// quitSent is checked before it is set, so a second call only sets the flags again.
			if (!quitSent) EngineHost.Quit();
			quitSent = EngineHost.QuitRequested = true;
		}

		/// <summary>
		/// Uses the invariant culture so that "0.5" parses the same on every locale; text that is
		/// not a number throws FormatException.
		/// </summary>
		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		// Runs one command line and gives back what it prints.
		public string Execute(string line)
		{
			// p[0] is the command word and rest is everything after it. A command given too few
			// words throws IndexOutOfRangeException, and a path that Find cannot resolve throws
			// ArgumentException.
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return string.Empty;
			string[] p = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			// Only the leading word is cut, so rest keeps the spaces inside it; e.g. "type
			// Form/Name John Smith" gives p[1] "Form/Name" and Tail(rest, 1) "John Smith".
			string rest = line.Substring(p[0].Length).Trim();
			switch (p[0])
			{
				case "tap":
					// tap takes the whole rest as its path, so that path may contain spaces, as in
					// "UI Root"; type, select and slide take p[1], which must be a path end
					// without spaces.
					if (!UICamera.Tap(Find(rest))) return "not tappable: " + rest;
					// A frame runs only when the tap was accepted.
					EngineHost.Frame();
					return string.Empty;
				case "type":
					Find(p[1]).GetComponent<UIInput>().value = Tail(rest, 1);
					EngineHost.Frame();
					return string.Empty;
				case "select":
					Find(p[1]).GetComponent<UIPopupList>().value = Tail(rest, 1);
					EngineHost.Frame();
					return string.Empty;
				case "slide":
					Find(p[1]).GetComponent<UISlider>().value = F(p[2]);
					EngineHost.Frame();
					return string.Empty;
				case "drag":
					UICamera.Drag(Find(p[1]), new Vector2(F(p[2]), F(p[3])));
					return string.Empty;
				case "dragat":
					UICamera.DragAt(new Vector2(F(p[1]), F(p[2])), new Vector2(F(p[3]), F(p[4])));
					return string.Empty;
				case "tapat":
					UICamera.TapAt(new Vector2(F(p[1]), F(p[2])));
					EngineHost.Frame();
					return string.Empty;
				case "pinch":
					UICamera.Pinch(new Vector2(F(p[1]), F(p[2])), F(p[3]));
					return string.Empty;
				case "key":
					// The key name must match a KeyCode member exactly; any other word throws from
					// Enum.Parse.
					Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1]));
					EngineHost.Frame();
					return string.Empty;
				case "orient":
					// Every word other than "portrait" selects LandscapeLeft.
					Screen.SetDeviceOrientation(p[1] == "portrait" ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft);
					EngineHost.Frame();
					return string.Empty;
				case "pause":
				case "resume":
					// For resume, Handheld.Playing is cleared before the engine is unpaused.
					if (p[0] == "resume") Handheld.Playing = null;
					EngineHost.Pause(p[0] == "pause");
					EngineHost.Frame();
					return string.Empty;
				case "push":
					GoogleCloudMessaging.Deliver(rest);
					EngineHost.Frame();
					return string.Empty;
				case "menu":
					// menu returns its own message and runs no frame.
					return Menu(p[1], Tail(rest, 1));
				case "gui":
					GUI.Click(rest);
					EngineHost.Frame();
					return string.Empty;
				case "wait":
					// Runs the engine for the amount given in p[1] instead of a single frame.
					EngineHost.Run(F(p[1]));
					return string.Empty;
				case "show":
					return Show();
				case "quit":
					Quit();
					return string.Empty;
				default:
					return "unknown command: " + p[0];
			}
		}

		/// <summary>
		/// Drops the first `words` words, each ending at a space; once no space is left the result
		/// is empty. E.g. Tail("Popup Large size", 1) gives "Large size".
		/// </summary>
		static string Tail(string s, int words)
		{
			for (int i = 0; i < words; i++)
			{
				int sp = s.IndexOf(' ');
				s = sp < 0 ? string.Empty : s.Substring(sp + 1);
			}
			return s;
		}

		// Runs a [ContextMenu] item of a behaviour on the object, as the editor's inspector does.
		string Menu(string path, string item)
		{
			// Looks through every behaviour on the object, including its non-public instance
			// methods, and invokes the first method whose ContextMenu text equals item exactly,
			// passing no arguments.
			foreach (MonoBehaviour b in Find(path).GetComponents<MonoBehaviour>())
				foreach (MethodInfo m in b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					ContextMenu cm = m.GetCustomAttribute<ContextMenu>();
					if (cm != null && cm.menuItem == item) { m.Invoke(b, null); return string.Empty; }
				}
			return "no menu item " + item + " on " + path;
		}

		// A name shared by siblings (clones) gets its index among them, as in "Button(Clone)#2".
		public static string PathOf(Transform t)
		{
			// The index counts from 0 in sibling order, so of three siblings named "Button(Clone)"
			// the first gets "#0". A unique name gets no suffix, and the parts are joined with "/"
			// up to the root.
			string name = t.name;
			if (t.parent != null)
			{
				int same = 0, index = 0;
				foreach (Transform s in t.parent)
					if (s.name == t.name) { if (s == t) index = same; same++; }
				if (same > 1) name += "#" + index;
			}
			return t.parent == null ? name : PathOf(t.parent) + "/" + name;
		}

		// An object by its full path, by the end of its path, or by a unique name; active ones first.
		public static GameObject Find(string path)
		{
			List<GameObject> all = new List<GameObject>(), active = new List<GameObject>();
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				string full = PathOf(go.transform);
				// A match is the whole path or a tail that starts after a "/"; "ButtonOK" matches
				// ".../MessageDialog/ButtonOK" but not ".../XButtonOK".
				if (full == path || full.EndsWith("/" + path))
				{
					all.Add(go);
					if (go.activeInHierarchy) active.Add(go);
				}
			}
			// If any match is active, every inactive match is ignored; inactive matches count only
			// when none is active.
			List<GameObject> found = active.Count > 0 ? active : all;
			if (found.Count == 1) return found[0];
			if (found.Count == 0) throw new ArgumentException("no object " + path);
			// The error names the first two candidates, so the command can be repeated with a
			// longer path.
			throw new ArgumentException("several objects " + path + ": " + PathOf(found[0].transform) + ", " + PathOf(found[1].transform));
		}

		// Each active widget with its path and what it shows, the topmost panel (dialog) first.
		public string Show()
		{
			// The sample app has no scene, so only the screen line is printed.
			if (scene == null) return "screen " + Screen.width + "x" + Screen.height + " " + Screen.orientation + ", sample scene (OnGUI only)\n";
			List<KeyValuePair<int, string>> lines = new List<KeyValuePair<int, string>>();
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				// Objects that are inactive, hidden, or for which Describe finds nothing to show
				// are skipped.
				if (!go.activeInHierarchy || !Visible(go)) continue;
				string what = Describe(go);
				if (what == null) continue;
				UIPanel panel = null;
				// The depth comes from the nearest UIPanel found from the object upwards; without
				// one the depth is 0.
				for (Transform t = go.transform; t != null && panel == null; t = t.parent) panel = t.GetComponent<UIPanel>();
				lines.Add(new KeyValuePair<int, string>(panel != null ? panel.depth : 0, PathOf(go.transform) + ": " + what));
			}
			List<KeyValuePair<int, string>> sorted = new List<KeyValuePair<int, string>>(lines);
			// Higher depth comes first, and within a depth the order of LiveObjects is kept by
			// comparing positions in lines. List.Sort alone would not keep that order.
			sorted.Sort((a, b) => b.Key != a.Key ? b.Key.CompareTo(a.Key) : lines.IndexOf(a).CompareTo(lines.IndexOf(b)));
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("screen " + Screen.width + "x" + Screen.height + " " + Screen.orientation + ", editor screen " + scene.gui.GetCurrentScreen());
			foreach (KeyValuePair<int, string> l in sorted) sb.AppendLine(l.Value);
			Show3D(sb);
			return sb.ToString();
		}

		// The 3D view of the main camera: where it is, and each model part it sees with its pose and
		// material.
		static void Show3D(StringBuilder sb)
		{
			// Camera.main is the camera tagged MainCamera, which Scene sets on ModelCamera;
			// without one the 3D section is left out.
			Camera cam = Camera.main;
			if (cam == null) return;
			sb.AppendLine("camera " + PathOf(cam.transform) + " at " + cam.transform.position + " looking " + cam.transform.forward);
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				Renderer r = go.GetComponent<Renderer>();
				// A renderer is listed only if its layer bit is in the culling mask; e.g. an
				// object on layer 8 needs bit 1<<8 set.
				if (r == null || !r.enabled || !go.activeInHierarchy || (cam.cullingMask & (1 << go.layer)) == 0) continue;
				Material m = r.sharedMaterial;
				// A renderer on an object named "Mesh" is reported with its parent's path and
				// pose.
				Transform t = go.name == "Mesh" ? go.transform.parent : go.transform;
				// Screen coordinates are rounded to whole pixels.
				Vector3 sp = cam.WorldToScreenPoint(t.position);
				sb.AppendLine(PathOf(t) + ": screen (" + Mathf.RoundToInt(sp.x) + ", " + Mathf.RoundToInt(sp.y) + ") at " + t.position + " rotation " + t.eulerAngles + " scale " + t.lossyScale
					+ (m != null ? ", " + m.shader.name + " " + m.color + (m.mainTexture != null ? " texture " + m.mainTexture.name : string.Empty) : string.Empty));
			}
		}

		// On the screen (for widgets under the UI root) and not faded out.
		bool Visible(GameObject go)
		{
			// Alphas multiply along the chain; a widget at 0.5 under a panel at 0.01 gives 0.005,
			// which is under 0.01 and so counts as faded out.
			float alpha = 1;
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				UIWidget w = t.GetComponent<UIWidget>();
				UIPanel p = t.GetComponent<UIPanel>();
				alpha *= (w != null ? w.alpha : 1) * (p != null ? p.alpha : 1);
			}
			if (alpha < 0.01f) return false;
			Transform root = scene.uiRoot.transform;
			// Objects outside the UI root, such as the 3D scene, always count as on screen.
			if (go.transform.root != root) return true;
			Vector3 pos = root.InverseTransformPoint(go.transform.position);
			// h is half of manualHeight and w2 is h scaled by the aspect ratio; with manualHeight
			// 1536 on a 2048x1536 screen, h is 768 and w2 is 1024, checked in the root's local
			// space with half a unit of slack.
			float h = scene.uiRoot.GetComponent<UIRoot>().manualHeight / 2f, w2 = h * Screen.width / Screen.height;
			return Mathf.Abs(pos.x) <= w2 + 0.5f && Mathf.Abs(pos.y) <= h + 0.5f;
		}

		static string Describe(GameObject go)
		{
			List<string> parts = new List<string>();
			UILabel label = go.GetComponent<UILabel>();
			// Newlines in the text are escaped so that each widget stays on one output line, and
			// the colour is added only when it is not white.
			if (label != null && label.text.Length > 0) parts.Add("\"" + label.text.Replace("\n", "\\n") + "\"" + (label.color != Color.white ? " " + label.color : string.Empty));
			UISprite sprite = go.GetComponent<UISprite>();
			if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) parts.Add("sprite " + sprite.spriteName);
			UITexture tex = go.GetComponent<UITexture>();
			// A texture with an empty name is shown as "(image)".
			if (tex != null && tex.mainTexture != null) parts.Add("texture " + (tex.mainTexture.name.Length > 0 ? tex.mainTexture.name : "(image)") + " " + tex.mainTexture.width + "x" + tex.mainTexture.height);
			UIInput input = go.GetComponent<UIInput>();
			if (input != null) parts.Add("input \"" + input.value + "\"");
			UIToggle toggle = go.GetComponent<UIToggle>();
			if (toggle != null) parts.Add("toggle " + (toggle.value ? "on" : "off"));
			UIPopupList popup = go.GetComponent<UIPopupList>();
			if (popup != null) parts.Add("popup \"" + popup.value + "\"");
			UISlider slider = go.GetComponent<UISlider>();
			if (slider != null) parts.Add("slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
			Vuforia.QCARBehaviour ar = go.GetComponent<Vuforia.QCARBehaviour>();
			if (ar != null && ar.enabled) parts.Add("AR camera " + (Vuforia.CameraDevice.IsRunning ? "running " + Vuforia.CameraDevice.Direction : "stopped") + ", feed scale " + ar.GetComponentInChildren<Camera>().transform.localScale);
			GUITexture gt = go.GetComponent<GUITexture>();
			if (gt != null && gt.enabled && gt.texture != null) parts.Add("background " + gt.texture.width + "x" + gt.texture.height);
			// Returns null when there is nothing to show, and Show skips those objects.
			return parts.Count > 0 ? string.Join(", ", parts) : null;
		}
	}
}
