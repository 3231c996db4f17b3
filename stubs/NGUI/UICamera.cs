// Stands in for NGUI's event system (UICamera); written from the project's callers, not from
// NGUI's source. Nothing is ray cast: the host (the start program, the tests) says what is
// touched, and the messages go to that object's behaviours (GameObject.SendMessage), with
// Input.touches and Input.mousePosition set as a finger would leave them:
//   Tap(go)               go must be active in the hierarchy with an enabled collider (else false):
//                         OnPress(true) (touch Began), OnPress(false) then OnClick (touch Ended).
//   TapAt(screenPos)      a tap that hits no widget: the same, to fallThrough.
//   Drag(go, delta)       a one-finger drag of delta pixels from go's screen point (false as Tap):
//                         OnPress(true) (Began), then over 10 frames, with EngineHost.Frame()
//                         before each step, OnDrag(step) (Moved, deltaPosition = step), then
//                         OnPress(false) (Ended); no OnClick. If go has no OnDrag handler, the
//                         nearest UIScrollView on or above it moves instead (as NGUI's
//                         drag-scroll-view does): by the delta in UI units on its axes, setting
//                         its currentMomentum; go still gets OnPress(true) and OnPress(false).
//   DragAt(start, delta)  the same drag to fallThrough, from a screen point.
//   Pinch(center, factor) two fingers 200 pixels apart across center, to fallThrough: OnPress(true),
//                         10 frames of both Moved and OnDrag(first finger's step) until their
//                         distance is factor times what it was, then Ended and OnPress(false).
// Touches are cleared after each gesture. A press (tap or drag) on a scroll view's content resets
// its momentum and stops its SpringPanel. An object's screen point is its position under the
// UIRoot, in UI units of manualHeight per screen height, from the screen's centre.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public static GameObject fallThrough;
	const int Steps = 10;
	const float PinchHalfSpan = 100f;

	public static bool Tap(GameObject go)
	{
		if (!Touchable(go)) return false;
		UIScrollView sv = DraggedView(go);
		if (sv != null) sv.Press();
		Click(go, ScreenPoint(go));
		return true;
	}

	public static void TapAt(Vector2 screenPos) { Click(fallThrough, screenPos); }

	public static bool Drag(GameObject go, Vector2 delta)
	{
		if (!Touchable(go)) return false;
		DragFrom(go, ScreenPoint(go), delta);
		return true;
	}

	public static void DragAt(Vector2 start, Vector2 delta) { DragFrom(fallThrough, start, delta); }

	public static void Pinch(Vector2 center, float factor)
	{
		GameObject go = fallThrough;
		Vector2 half = new Vector2(PinchHalfSpan, 0);
		Input.SetTouches(Finger(0, center - half, Vector2.zero, TouchPhase.Began), Finger(1, center + half, Vector2.zero, TouchPhase.Began));
		Send(go, "OnPress", true);
		for (int i = 1; i <= Steps; i++)
		{
			EngineHost.Frame();
			Vector2 d = new Vector2(PinchHalfSpan * (1f + (factor - 1f) * i / Steps), 0) - half;
			half += d;
			Input.SetTouches(Finger(0, center - half, -d, TouchPhase.Moved), Finger(1, center + half, d, TouchPhase.Moved));
			Send(go, "OnDrag", -d);
		}
		Input.SetTouches(Finger(0, center - half, Vector2.zero, TouchPhase.Ended), Finger(1, center + half, Vector2.zero, TouchPhase.Ended));
		Send(go, "OnPress", false);
		Input.SetTouches();
	}

	static void Click(GameObject go, Vector2 pos)
	{
		Input.SetTouches(Finger(0, pos, Vector2.zero, TouchPhase.Began));
		Send(go, "OnPress", true);
		Input.SetTouches(Finger(0, pos, Vector2.zero, TouchPhase.Ended));
		Send(go, "OnPress", false);
		Send(go, "OnClick", null);
		Input.SetTouches();
	}

	static void DragFrom(GameObject go, Vector2 start, Vector2 delta)
	{
		UIScrollView sv = DraggedView(go);
		bool viaView = sv != null;
		if (viaView) sv.Press();
		float units = UnitsPerPixel();
		Vector2 pos = start, step = delta / Steps;
		Input.SetTouches(Finger(0, pos, Vector2.zero, TouchPhase.Began));
		Send(go, "OnPress", true);
		for (int i = 0; i < Steps; i++)
		{
			EngineHost.Frame();
			pos += step;
			Input.SetTouches(Finger(0, pos, step, TouchPhase.Moved));
			if (!viaView) Send(go, "OnDrag", step);
			else if (sv != null) sv.MoveRelative(sv.Restrict(step * units));
		}
		if (sv != null) sv.currentMomentum = sv.Restrict(delta * units) / Steps * 0.002f;
		Input.SetTouches(Finger(0, pos, Vector2.zero, TouchPhase.Ended));
		Send(go, "OnPress", false);
		Input.SetTouches();
	}

	static void Send(GameObject go, string message, object value)
	{
		if (go != null) go.SendMessage(message, value);
	}

	static Touch Finger(int id, Vector2 pos, Vector2 delta, TouchPhase phase)
	{
		return new Touch { fingerId = id, position = pos, deltaPosition = delta, phase = phase };
	}

	static bool Touchable(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		foreach (Collider c in go.GetComponents<Collider>())
			if (c.enabled) return true;
		return false;
	}

	// The scroll view a drag on go moves: none if go handles OnDrag itself.
	static UIScrollView DraggedView(GameObject go)
	{
		if (go == null) return null;
		foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
			if (EngineHost.FindMethod(b.GetType(), "OnDrag") != null) return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			UIScrollView sv = t.GetComponent<UIScrollView>();
			if (sv != null) return sv;
		}
		return null;
	}

	static float UnitsPerPixel()
	{
		UIRoot root = FindObjectOfType<UIRoot>();
		return root != null ? (float)root.manualHeight / Screen.height : 1f;
	}

	static Vector2 ScreenPoint(GameObject go)
	{
		Vector2 centre = new Vector2(Screen.width, Screen.height) * 0.5f;
		UIRoot root = FindObjectOfType<UIRoot>();
		if (root == null) return centre;
		Vector3 p = root.transform.InverseTransformPoint(go.transform.position);
		return centre + new Vector2(p.x, p.y) / UnitsPerPixel();
	}
}
