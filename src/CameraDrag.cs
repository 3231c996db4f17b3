using UnityEngine;

/// <summary>
/// Keeps the pose the photo camera had at init(), so orientationReset() can put it back there.
/// </summary>
public class CameraDrag : MonoBehaviour {

	private Vector3 startPosition;
	private Quaternion startRotation = Quaternion.identity;

	public void init() {
		startPosition = transform.localPosition;
		startRotation = transform.localRotation;
	}

	public void orientationReset() {
		transform.localPosition = startPosition;
		transform.localRotation = startRotation;
	}
}
