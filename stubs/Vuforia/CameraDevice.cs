// Stand-in for the Vuforia AR camera (CameraDevice, Image.PIXEL_FORMAT). The camera is the
// device's: Init succeeds only for a camera in UnityEngine.WebCamTexture.devices. Nothing is
// captured; starting and stopping the camera is what trackables see (see TrackableBehaviour).
using UnityEngine;

namespace Vuforia
{
	public class Image
	{
		public enum PIXEL_FORMAT { UNKNOWN_FORMAT, RGB565, RGB888, GRAYSCALE, RGBA8888 }
	}

	public class CameraDevice
	{
		// CAMERA_DEFAULT is the device's back (non-front-facing) camera.
		public enum CameraDirection { CAMERA_DEFAULT, CAMERA_BACK, CAMERA_FRONT }

		static readonly CameraDevice instance = new CameraDevice();
		public static CameraDevice Instance { get { return instance; } }

		// Host side: whether a camera is initialised and whether it runs, and the direction it was
		// initialised with (as passed: CAMERA_DEFAULT stays CAMERA_DEFAULT).
		public static bool IsInitialised { get; private set; }
		public static bool IsRunning { get; private set; }
		public static CameraDirection Direction { get; private set; }

		// Host side: no camera initialised or running, no trackables known; no handler is called.
		public static void Reset()
		{
			IsInitialised = IsRunning = false;
			Direction = CameraDirection.CAMERA_DEFAULT;
			TrackableBehaviour.Forget();
		}

		// Fails while a camera is initialised (Deinit first) or when the device lacks that camera.
		public bool Init(CameraDirection direction)
		{
			if (IsInitialised)
			{
				Debug.LogWarning("Vuforia: camera already initialised (" + Direction + ")");
				return false;
			}
			bool front = direction == CameraDirection.CAMERA_FRONT, found = false;
			foreach (WebCamDevice d in WebCamTexture.devices) found |= d.isFrontFacing == front;
			Debug.Log("Vuforia: init " + direction + (found ? "" : " failed: no such camera"));
			if (!found) return false;
			IsInitialised = true;
			Direction = direction;
			return true;
		}

		public bool Start()
		{
			if (!IsInitialised) { Debug.LogWarning("Vuforia: start without an initialised camera"); return false; }
			if (IsRunning) return true;
			IsRunning = true;
			Debug.Log("Vuforia: camera " + Direction + " started");
			TrackableBehaviour.CameraChanged(true);
			return true;
		}

		public bool Stop()
		{
			if (!IsRunning) return false;
			IsRunning = false;
			Debug.Log("Vuforia: camera stopped");
			TrackableBehaviour.CameraChanged(false);
			return true;
		}

		public bool Deinit()
		{
			Stop();
			bool was = IsInitialised;
			IsInitialised = false;
			return was;
		}
	}
}
