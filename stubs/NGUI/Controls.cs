// Stands in for NGUI's EventDelegate, buttons and input controls; written from the project's
// callers, not from NGUI's source. Setting a toggle, input, popup or slider value to a new value
// runs its onChange delegates (a set to the value it already has runs nothing; SizeSlider relies
// on that to settle). All state a cloned template keeps is in public or [SerializeField] fields.
using System.Collections.Generic;
using UnityEngine;

// A method, by name, on a target behaviour; Instantiate points the targets inside a copy at the copy.
[System.Serializable]
public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate() { }
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	// Calls the method (of any access level) as a message with no value.
	public void Execute()
	{
		if (target != null && !string.IsNullOrEmpty(methodName)) EngineHost.SendTo(target, methodName, null);
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
			if (d != null) d.Execute();
	}
}

// Runs onClick on OnClick while enabled. Disabled means its collider is disabled (or, with no
// collider, the button is); the widget on its object then shows disabledColor.
public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public Color defaultColor = Color.white;
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	public bool isEnabled
	{
		get { Collider c = collider; return enabled && (c == null || c.enabled); }
		set
		{
			Collider c = collider;
			if (c != null) c.enabled = value;
			else enabled = value;
			UpdateColor(value, true);
		}
	}

	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = shouldBeEnabled ? defaultColor : disabledColor;
	}

	void OnClick()
	{
		if (isEnabled) EventDelegate.Execute(onClick);
	}
}

// A tap flips the value. Toggles of the same non-zero group are radio buttons: turning one on
// turns the others off, and a tap does not turn the one that is on off.
public class UIToggle : MonoBehaviour
{
	public int group;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value) return;
			mValue = value;
			if (value && group != 0)
				foreach (GameObject go in EngineHost.LiveObjects())
					foreach (UIToggle t in go.GetComponents<UIToggle>())
						if (t != this && t.group == group) t.value = false;
			EventDelegate.Execute(onChange);
		}
	}

	void OnClick()
	{
		if (enabled && (group == 0 || !mValue)) value = !mValue;
	}
}

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = string.Empty;

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? string.Empty;
			if (v == mValue) return;
			mValue = v;
			EventDelegate.Execute(onChange);
		}
	}
}

// The selected item is any string; the host picks one by setting value.
public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = string.Empty;

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == mValue) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}
}

// The value is clamped to 0..1.
public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected float mValue = 1f;

	public virtual float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			EventDelegate.Execute(onChange);
		}
	}
}
