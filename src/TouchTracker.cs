/*
 * Tracks up to two touches by finger id and turns their movement into pinch and rotate amounts.
 * Each slot keeps its finger while that finger stays active and is cleared otherwise; an empty
 * slot takes the first active touch not held by the other slot. OnDrag refreshes both slots and,
 * only when both are filled, compares the vector between the fingers with last frame's.
 */
using UnityEngine;

public class TouchTracker
	{
	class TTouch {
		public int fingerId;
		public Vector2 position;
		public Vector2 prevPosition;

		public TTouch(Touch touch) {
			fingerId = touch.fingerId;
			prevPosition = position = touch.position;
		}

		public void Update(Touch touch) {
			prevPosition = position;
			position = touch.position;
		}
	}

	TTouch t1;
	TTouch t2;

	static bool IsActive(TouchPhase phase) {
		return phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary;
	}
	void UpdateTouch(ref TTouch t, TTouch other) {
		if (t != null) {
			bool found = false;
			for (int i = 0; i < Input.touchCount; i++) {
				Touch touch = Input.touches[i];
				if (IsActive(touch.phase)) {
					if (t.fingerId == touch.fingerId) {
						t.Update(touch);
						found = true;
						break;
					}
				}
			}
			if (!found) {
				t = null;
			}
		} else {
			for (int i = 0; i < Input.touchCount; i++) {
				Touch touch = Input.touches[i];
				if (other != null && other.fingerId == touch.fingerId) {
					continue;
				}
				if (IsActive(touch.phase)) {
					t = new TTouch(touch);
					break;
				}
			}
		}
	}
	public void OnPress(bool press) {
		UpdateTouch(ref t1, t2);
		UpdateTouch(ref t2, t1);
	}

	/// <summary>
	/// Returns false with pinchZoom 1 and rotate 0 unless two fingers are tracked. Example: a
	/// distance going from 100 to 150 gives pinchZoom 1.5; prevVector (1,0) to (0,1) gives cross
	/// product 1, angle 90, rotate -90.
	/// </summary>
	public bool OnDrag(out float pinchZoom, out float rotate) {
		
		UpdateTouch(ref t1, t2);
		UpdateTouch(ref t2, t1);
		

		if (t1 != null && t2 != null) {
			Vector2 prevVector = t2.prevPosition - t1.prevPosition;
			Vector2 currVector = t2.position - t1.position;

			float prevMag = prevVector.magnitude;

			// A near-zero previous distance yields 1 instead of dividing by it.
			if (prevMag < 0.01f) {
				pinchZoom = 1f;
			} else {
				pinchZoom = currVector.magnitude / prevMag;
			}

			rotate = -Vector2.Angle(prevVector, currVector) * Mathf.Sign(prevVector.x * currVector.y - prevVector.y * currVector.x);

			return true;
		}
		pinchZoom = 1f;
		rotate = 0f;
		return false;
	}

	static string TouchesToString() {
		string str = "[";
		for (int i = 0; i < Input.touchCount; i++) {
			Touch touch = Input.touches[i];
			str += ((i > 0) ? "; " : string.Empty) + touch.phase + " " + touch.fingerId;
		}
		return str+"]";
	}
}
