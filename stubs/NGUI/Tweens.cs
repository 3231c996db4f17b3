// Stands in for NGUI's tweens (UITweener, TweenPosition, TweenAlpha) and SpringPanel; written from
// the project's callers, not from NGUI's source. A tweener plays while it is enabled: playing
// enables it, each Update moves its factor by the frame's time over duration (linearly) towards 1
// (forward) or 0 (reverse) and samples its value there, and at that end it disables itself and
// then runs onFinished. A duration of 0 ends the play at once, inside PlayForward/PlayReverse. A
// tweener left enabled in the scene plays forward from its factor when the frames run, as in NGUI.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float factor;
	int direction = 1;

	public float tweenFactor { get { return factor; } set { factor = Mathf.Clamp01(value); } }

	public void PlayForward() { Play(1); }
	public void PlayReverse() { Play(-1); }

	void Play(int dir)
	{
		direction = dir;
		enabled = true;
		if (duration <= 0f) Step(0f);
	}

	// Back to the start of the current direction (from when forward, to when reverse), sampled.
	public void ResetToBeginning()
	{
		factor = direction > 0 ? 0f : 1f;
		Sample(factor);
	}

	void Update() { Step(Time.deltaTime); }

	void Step(float dt)
	{
		float end = direction > 0 ? 1f : 0f;
		factor = duration > 0f ? Mathf.Clamp01(factor + direction * dt / duration) : end;
		Sample(factor);
		if (factor != end) return;
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	protected abstract void Sample(float factor);
}

// The object's local position, from "from" (factor 0) to "to" (factor 1).
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float f) { transform.localPosition = from + (to - from) * f; }

	// Tweens go's local position from where it is to pos, adding the tween if go has none.
	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition t = go.GetComponent<TweenPosition>();
		if (t == null) t = go.AddComponent<TweenPosition>();
		t.from = go.transform.localPosition;
		t.to = pos;
		t.duration = duration;
		t.tweenFactor = 0f;
		t.PlayForward();
		return t;
	}
}

// The alpha of the widget on the object, or else of its panel.
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void Sample(float f) { SetAlpha(gameObject, from + (to - from) * f); }

	// Tweens go's alpha from what it is to alpha, adding the tween if go has none.
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha t = go.GetComponent<TweenAlpha>();
		if (t == null) t = go.AddComponent<TweenAlpha>();
		t.from = GetAlpha(go);
		t.to = alpha;
		t.duration = duration;
		t.tweenFactor = 0f;
		t.PlayForward();
		return t;
	}

	static float GetAlpha(GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) return w.alpha;
		UIPanel p = go.GetComponent<UIPanel>();
		return p != null ? p.alpha : 1f;
	}

	static void SetAlpha(GameObject go, float a)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		UIPanel p = go.GetComponent<UIPanel>();
		if (w != null) w.alpha = a;
		else if (p != null) p.alpha = a;
	}
}

// Each Update moves the object's local position the share 1 - e^(-strength * deltaTime) of the
// way left to target, snapping onto it when less than half a unit is left, and then disables
// itself. A scroll view on the object is moved with MoveRelative, so its clip region stays put.
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 pos = transform.localPosition;
		Vector3 next = Vector3.Lerp(pos, target, 1f - (float)System.Math.Exp(-strength * Time.deltaTime));
		if (Vector3.Distance(next, target) < 0.5f) next = target;
		UIScrollView sv = GetComponent<UIScrollView>();
		if (sv != null) sv.MoveRelative(next - pos);
		else transform.localPosition = next;
		if (next == target) enabled = false;
	}
}
