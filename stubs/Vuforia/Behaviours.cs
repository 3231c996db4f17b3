// Stand-in for Vuforia's scene components: QCARBehaviour (the AR camera object, which runs the
// device camera while it is active and enabled), TrackableBehaviour with ITrackableEventHandler
// (a target is TRACKED while the camera runs and NOT_FOUND once it stops), WireframeBehaviour and
// WordAbstractBehaviour.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
	public class QCARBehaviour : MonoBehaviour
	{
		void OnEnable()
		{
			CameraDevice cam = CameraDevice.Instance;
			if (!CameraDevice.IsInitialised) cam.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
			cam.Start();
		}

		void OnDisable() { CameraDevice.Instance.Stop(); }
	}

	public interface ITrackableEventHandler
	{
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour
	{
		public enum Status { NOT_FOUND, UNKNOWN, UNDEFINED, DETECTED, TRACKED, EXTENDED_TRACKED }

		static readonly List<TrackableBehaviour> known = new List<TrackableBehaviour>();

		public string TrackableName;
		Status status = Status.UNKNOWN;
		readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

		void Awake() { Know(this); }
		void OnDestroy() { known.Remove(this); }

		static void Know(TrackableBehaviour t) { if (!known.Contains(t)) known.Add(t); }
		internal static void Forget() { known.Clear(); }

		// A handler registered while the camera runs is told at once (from UNKNOWN if the target
		// was already tracked).
		public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
		{
			Know(this);
			handlers.Add(handler);
			if (!CameraDevice.IsRunning) return;
			Status previous = status == Status.TRACKED ? Status.UNKNOWN : status;
			status = Status.TRACKED;
			handler.OnTrackableStateChanged(previous, Status.TRACKED);
		}

		internal static void CameraChanged(bool running)
		{
			known.RemoveAll(t => t == null);
			foreach (TrackableBehaviour t in known.ToArray())
				t.SetStatus(running ? Status.TRACKED : Status.NOT_FOUND);
		}

		void SetStatus(Status s)
		{
			Status previous = status;
			status = s;
			if (previous == s) return;
			foreach (ITrackableEventHandler h in handlers.ToArray())
			{
				Object o = h as Object;
				if (ReferenceEquals(o, null) || o != null) h.OnTrackableStateChanged(previous, s);
			}
		}
	}

	public class WireframeBehaviour : MonoBehaviour
	{
	}

	public abstract class WordAbstractBehaviour : MonoBehaviour
	{
	}
}
