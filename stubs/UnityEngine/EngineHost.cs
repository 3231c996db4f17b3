// Stand-in for the Unity engine's runtime (not a Unity API): the scene the objects live in, the
// frame loop with simulated time, the lifecycle calls (Awake, OnEnable, Start, Update, FixedUpdate,
// LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit), coroutines,
// deferred Destroy and Instantiate. The start (Player) and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Time is simulated here: each Frame adds exactly FrameTime (1/30 s) whatever the wall clock
	/// does, unlike Unity, where time follows real elapsed time. With FixedTime 0.02, the first
	/// frame holds 0.0333, gives one FixedUpdate and keeps 0.0133. The next frame then holds 0.0467
	/// and gives two.
	/// </summary>
	public static class EngineHost
	{
		public const float FrameTime = 1f / 30f;
		const float FixedTime = 0.02f;

		static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Object> destroyQueue = new List<Object>();
		static List<Action> later = new List<Action>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static bool loading, endOfFramePhase;
		static float fixedAccumulator;
		internal static float time;
		internal static int frameCount;
		public static bool QuitRequested;

		// Clears the scene, time and input, as a fresh start of the app would.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects = new List<GameObject>();
			behaviours = new List<MonoBehaviour>();
			pendingStart = new List<MonoBehaviour>();
			coroutines = new List<Coroutine>();
			destroyQueue = new List<Object>();
			later = new List<Action>();
			loading = endOfFramePhase = QuitRequested = false;
			time = fixedAccumulator = 0;
			frameCount = 0;
			Input.Reset();
			Screen.Reset();
			PlayerPrefs.Reload();
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		public static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.inScene) yield return go;
		}

		// Objects built between BeginLoad and EndLoad wake together, as a loaded scene does.
		public static void BeginLoad() { loading = true; }
		public static void EndLoad()
		{
			loading = false;
			foreach (GameObject go in objects.ToArray())
				if (go.transform.parent == null) Refresh(go);
		}

		// Creates an asset (a prefab): kept out of the scene until it is instantiated.
		public static GameObject CreateAsset(string name)
		{
			GameObject go = new GameObject(name);
			go.isAsset = true;
			return go;
		}

		internal static Component CreateComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			return c;
		}

		internal static void Refresh(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) Refresh(c);
			foreach (Transform child in go.transform.children.ToArray()) Refresh(child.go);
		}

		internal static void Refresh(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || loading || b.destroyed) return;
			bool live = b.go.inScene && b.go.activeInHierarchy;
			if (live && !b.awoken)
			{
				b.awoken = b.live = true;
				Call(b, "Awake");
				live = b.go.inScene && b.go.activeInHierarchy && !b.destroyed;
			}
			if (live != b.live)
			{
				b.live = live;
				if (!live) StopCoroutines(b, null, null);
			}
			bool enable = live && b.enabledFlag;
			if (enable && !b.enableCalled)
			{
				b.enableCalled = true;
				if (!b.started) pendingStart.Add(b);
				Call(b, "OnEnable");
			}
			else if (!enable && b.enableCalled)
			{
				b.enableCalled = false;
				Call(b, "OnDisable");
			}
		}

		// One frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end-of-frame
		// coroutines, then the objects destroyed during the frame go.
		public static void Frame()
		{
			frameCount++;
			time += FrameTime;
			Action[] due = later.ToArray();
			later.Clear();
			foreach (Action a in due) a();
			RunStarts();
			fixedAccumulator += FrameTime;
			while (fixedAccumulator >= FixedTime)
			{
				fixedAccumulator -= FixedTime;
				CallAll("FixedUpdate");
			}
			CallAll("Update");
			RunCoroutines();
			CallAll("LateUpdate");
			// OnGUI is called once per frame here, unlike Unity, which calls it several times per
			// frame, once for each GUI event such as Layout and Repaint.
			CallAll("OnGUI");
			endOfFramePhase = true;
			RunCoroutines();
			endOfFramePhase = false;
			ProcessDestroyQueue();
			Input.EndFrame();
		}

		// The device's services answer later, at the start of the next frame.
		public static void Later(Action a) { later.Add(a); }

		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		static void RunStarts()
		{
			while (pendingStart.Count > 0)
			{
				MonoBehaviour[] batch = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (MonoBehaviour b in batch)
				{
					if (b.destroyed || b.started || !b.enableCalled) continue;
					b.started = true;
					Call(b, "Start");
				}
			}
		}

		static void CallAll(string method)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.enableCalled && b.started && !b.destroyed) Call(b, method);
		}

		// Sends OnApplicationPause(pause) to every live behaviour, as the device does when the app
		// goes to the background and back.
		public static void Pause(bool pause)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.live && !b.destroyed) SendTo(b, "OnApplicationPause", pause);
		}

		public static void Quit()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.live && !b.destroyed) Call(b, "OnApplicationQuit");
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
			methods[key] = m;
			return m;
		}

		static void Call(MonoBehaviour b, string method)
		{
			MethodInfo m = FindMethod(b.GetType(), method);
			// Only a parameterless method is called, and its return value is dropped. So a Start
			// written to return IEnumerator never runs its body here, unlike Unity, which runs
			// such a Start as a coroutine.
			if (m != null && m.GetParameters().Length == 0) Invoke(b, m, null);
		}

		// Calls a message method on one behaviour, with the value when the method takes one.
		public static void SendTo(MonoBehaviour b, string method, object value)
		{
			MethodInfo m = FindMethod(b.GetType(), method);
			if (m == null) return;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			object r = Invoke(b, m, args);
			if (r is IEnumerator) StartCoroutine(b, (IEnumerator)r, null);
		}

		static object Invoke(MonoBehaviour b, MethodInfo m, object[] args)
		{
			try { return m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return null;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, methodName = name, root = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name, IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.owner == (object)owner && ((name == null && routine == null) || (name != null && c.methodName == name) || (routine != null && c.root == routine)))
				{
					c.finished = true;
					coroutines.Remove(c);
				}
		}

		static void Step(Coroutine c)
		{
			while (!c.finished)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; c.stack.Clear(); }
				if (c.finished) break;
				if (!more)
				{
					if (c.stack.Count > 0) c.stack.Pop();
					if (c.stack.Count == 0) { c.finished = true; break; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				if (y is Coroutine && ((Coroutine)y).finished) continue;
				c.waitingFor = y;
				c.yieldFrame = frameCount;
				c.yieldedAtEnd = endOfFramePhase;
				if (y is WaitForSeconds) c.resumeTime = time + ((WaitForSeconds)y).seconds;
				return;
			}
			coroutines.Remove(c);
		}

		static bool Ready(Coroutine c)
		{
			object y = c.waitingFor;
			if (y is WaitForEndOfFrame) return endOfFramePhase && (c.yieldFrame < frameCount || !c.yieldedAtEnd);
			if (endOfFramePhase) return false;
			if (y is Coroutine) return ((Coroutine)y).finished;
			if (c.yieldFrame >= frameCount) return false;
			if (y is WaitForSeconds) return time >= c.resumeTime - 1e-4f;
			if (y is WWW) return ((WWW)y).isDone;
			return true;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.finished && Ready(c)) Step(c);
		}

		internal static void Destroy(Object o)
		{
			if (ReferenceEquals(o, null) || o.destroyed || o.destroyPending) return;
			o.destroyPending = true;
			destroyQueue.Add(o);
		}

		static void ProcessDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch)
				{
					if (o.destroyed) continue;
					if (o is GameObject) DestroyObject((GameObject)o);
					else if (o is Component) DestroyComponent((Component)o);
					else o.destroyed = true;
				}
			}
		}

		static void DestroyObject(GameObject go)
		{
			Transform t = go.transform;
			if (t.parentT != null) t.parentT.children.Remove(t);
			t.parentT = null;
			DestroyTree(go);
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.go);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				if (b.enableCalled) { b.enableCalled = false; Call(b, "OnDisable"); }
				StopCoroutines(b, null, null);
				if (b.awoken) Call(b, "OnDestroy");
				behaviours.Remove(b);
			}
			c.destroyed = true;
			if (!(c is Transform)) c.go.components.Remove(c);
		}

		// Clones an object; a GameObject (or a component's GameObject) is cloned with its whole
		// hierarchy, its components and their serialized fields, and references into the copy are
		// pointed at the copy.
		internal static Object Instantiate(Object original)
		{
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (src == null) return original.CloneAsset();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			bool wasLoading = loading;
			loading = true;
			GameObject copy = CloneTree(src, map);
			copy.name = src.name + "(Clone)";
			copy.transform.localPosition = src.transform.position;
			copy.transform.localRotation = src.transform.rotation;
			foreach (KeyValuePair<Object, Object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform)) Serialization.CopyFields(kv.Key, kv.Value, map);
			loading = wasLoading;
			Refresh(copy);
			return original is Component ? map[original] : copy;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.activeSelfFlag = src.activeSelfFlag;
			go.layer = src.layer;
			go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = CreateComponent(c.GetType());
				cc.go = go;
				go.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in src.transform.children)
			{
				if (child.destroyed) continue;
				GameObject cg = CloneTree(child.go, map);
				cg.transform.parentT = go.transform;
				go.transform.children.Add(cg.transform);
			}
			return go;
		}
	}
}
