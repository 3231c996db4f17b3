/*
 * Hides the assigned camera-swap object at startup when no webcam device reports facing the front.
 */
using UnityEngine;

public class FrontCameraCheck : MonoBehaviour {

	public GameObject cameraSwapObject = null;

	// Use this for initialization
	public void Awake () {
		WebCamDevice[] devices = WebCamTexture.devices;
		bool foundFrontFacingCamera = false;
		// Stops at the first front-facing device; any one is enough to keep the object.
		foreach (WebCamDevice device in devices)
		{
			if (device.isFrontFacing)
			{
				foundFrontFacingCamera = true;
				break;
			}
		}
		if (foundFrontFacingCamera == false) {
			Debug.Log ("No front facing");
			cameraSwapObject.SetActive(false);
		}
	}
}
