// Stands in for NGUI's widgets, panel, root, grid and NGUITools; written from the project's callers,
// not from NGUI's source. Nothing is drawn: colours, sizes, depths and layout are kept. All state a
// cloned template keeps is in public or [SerializeField] fields.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;

	public float alpha { get { return color.a; } set { color.a = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public virtual int height { get { return mHeight; } set { mHeight = value; } }
}

// Text in lines lineHeight apart, split at '\n' only (no wrapping). Its height grows to fit the
// printed lines; it starts one line high.
public class UILabel : UIWidget
{
	public string text = string.Empty;
	public int lineHeight = 20;

	public UILabel() { mHeight = lineHeight; }

	string[] lines { get { return string.IsNullOrEmpty(text) ? new string[0] : text.Split('\n'); } }

	// Each character is taken as half a line high wide, up to the label's width.
	public Vector2 printedSize
	{
		get
		{
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			return new Vector2(Mathf.Min(width, longest * lineHeight * 0.5f), lines.Length * lineHeight);
		}
	}

	public override int height { get { return Mathf.Max(mHeight, lines.Length * lineHeight); } set { mHeight = value; } }
}

public class UISprite : UIWidget
{
	public string spriteName = string.Empty;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

// Draw order, alpha and the clip region: centre (x, y) and size (z, w) in the panel's own space,
// shifted by clipOffset as a scroll view on the same object moves (see UIScrollView).
public class UIPanel : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public float relative;
	}

	public int depth;
	public float alpha = 1f;
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;
	public Vector2 clipSoftness;
	public AnchorPoint leftAnchor = new AnchorPoint();
}

// The UI is manualHeight units high whatever the screen's height in pixels.
public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
}

// Reposition lays the active children out from the grid's origin: a row cellWidth apart or a
// column cellHeight apart (downwards), in child order.
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public void Reposition()
	{
		int i = 0;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(i * cellWidth, 0, z) : new Vector3(0, -i * cellHeight, z);
			i++;
		}
	}
}

public static class NGUITools
{
	// Sizes the box to the widget on its object (width by height), centred on it.
	public static void UpdateWidgetCollider(BoxCollider box)
	{
		if (box == null) return;
		UIWidget w = box.GetComponent<UIWidget>();
		if (w == null) return;
		box.center = Vector3.zero;
		box.size = new Vector3(w.width, w.height, box.size.z);
	}
}
