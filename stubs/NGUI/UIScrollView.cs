// Stands in for NGUI's scroll view; written from the project's callers, not from NGUI's source.
// The view scrolls by moving its own transform; the panel on its object keeps its clip region in
// place by moving clipOffset the other way. Its content is the active child widgets (each its
// width by height, centred on it), measured against the panel's clip region. UICamera drags it
// when a dragged object has no OnDrag handler of its own.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	// UI units moved per unit of Scroll.
	public float scrollWheelFactor = 100f;
	// The last drag's average movement per frame in UI units, times 0.002; a press resets it.
	public Vector3 currentMomentum;

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset -= (Vector2)relative;
	}

	// Moves the content towards its start (right or down) by delta * scrollWheelFactor.
	public void Scroll(float delta)
	{
		MoveRelative(Restrict(new Vector3(delta, -delta, 0) * scrollWheelFactor));
	}

	// The content's start (left, top) at the view's start.
	public void ResetPosition()
	{
		Bounds c, v;
		if (Extents(out c, out v)) MoveRelative(Restrict(new Vector3(v.min.x - c.min.x, v.max.y - c.max.y, 0)));
	}

	// The content's end (right, bottom) at the view's end.
	public void ResetPositionToEnd()
	{
		Bounds c, v;
		if (Extents(out c, out v)) MoveRelative(Restrict(new Vector3(v.max.x - c.max.x, v.min.y - c.min.y, 0)));
	}

	// On each axis it scrolls along, content larger than the view covers it, and smaller content
	// lies inside it.
	public bool IsWithinBounds()
	{
		Bounds c, v;
		if (!Extents(out c, out v)) return true;
		Vector3 off = Vector3.zero;
		for (int i = 0; i < 2; i++)
		{
			bool larger = c.size[i] >= v.size[i];
			if (larger ? c.min[i] > v.min[i] : c.min[i] < v.min[i]) off[i] = v.min[i] - c.min[i];
			else if (larger ? c.max[i] < v.max[i] : c.max[i] > v.max[i]) off[i] = v.max[i] - c.max[i];
		}
		return Restrict(off).magnitude < 0.01f;
	}

	// A press on the view: its momentum is reset and a spring moving it stops.
	internal void Press()
	{
		currentMomentum = Vector3.zero;
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	internal Vector3 Restrict(Vector3 d)
	{
		if (movement == Movement.Horizontal) return new Vector3(d.x, 0, 0);
		if (movement == Movement.Vertical) return new Vector3(0, d.y, 0);
		return new Vector3(d.x, d.y, 0);
	}

	// The content's and the view's extents in the view's own space; false with no content.
	bool Extents(out Bounds content, out Bounds view)
	{
		UIPanel p = GetComponent<UIPanel>();
		Vector4 r = p != null ? p.baseClipRegion : new Vector4(0, 0, 0, 0);
		Vector2 off = p != null ? p.clipOffset : Vector2.zero;
		view = new Bounds(new Vector3(r.x + off.x, r.y + off.y, 0), new Vector3(r.z, r.w, 0));
		content = new Bounds();
		bool any = false;
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
		{
			if (w.gameObject == gameObject) continue;
			for (int i = 0; i < 4; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? w.width : -w.width, (i & 2) != 0 ? w.height : -w.height, 0) * 0.5f;
				Vector3 q = transform.InverseTransformPoint(w.transform.TransformPoint(corner));
				q.z = 0;
				if (any) content.Encapsulate(q);
				else content = new Bounds(q, Vector3.zero);
				any = true;
			}
		}
		return any;
	}
}
