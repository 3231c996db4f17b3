/*
 * Orbits mainCamera around a smoothed look-at point. OnDragCamera records drag speed and pinch
 * zoom. Update clears targetDragSpeed each frame, so without new input the speed eases back to
 * zero. Each FixedUpdate eases the pivot, distance, vertical angle, orbit offset and drag speed
 * toward their targets. It uses the edit or view CameraInfo depending on whether ModelEditor has a
 * placeholder selected.
 */
using UnityEngine;
using System;

public class CameraController : MonoBehaviour
{
	public Transform mainCamera;
	private ModelEditor modelEditor;
	public CameraInfo cameraInfoView;
	public CameraInfo cameraInfoEdit;
	/// <summary>
	/// Kept in [1, 2]. Minus 1 it becomes the 0..1 blend between distanceMin and distanceMax, so
	/// the starting 1.5 gives the midpoint.
	/// </summary>
	private float distanceFactor = 1.5f;
	
	private Vector3 lookAtPoint;
	
	private Vector3 modelCenter = Vector3.up * 4;
	
	private float verticalAngle;
	private float verticalAngleOffset;
	private float verticalAngleOffsetTarget;
	
	private Vector2 targetDragSpeed = Vector2.zero;
	private Vector2 dragSpeed = Vector2.zero;
	private Vector2 drag = Vector2.zero;

	[Serializable]
	public class CameraInfo 
	{
		public bool usePlaceholderPivot;
		public float distanceMin;
		public float distanceMax;
		public float angle;
		
		public float GetDistance(float factor) 
		{
			return Mathf.Lerp(distanceMin, distanceMax, factor);
		}
	}

	void Start() 
	{
		modelEditor = GetComponent<ModelEditor>();
		lookAtPoint = modelCenter;	
		verticalAngle = cameraInfoView.angle;
	}

	public void SetModelCenter(Vector3 v)
	{
		modelCenter = v;
	}
	
	public void Update() 
	{
		targetDragSpeed = Vector2.zero;
		drag = Vector2.zero;
	}

	public void OnDragCamera(Vector2 delta, float pinchZoom) 
	{
		// Dividing by screen height makes drag independent of resolution. Dividing by deltaTime
		// turns it into a per-second speed.
		drag = delta / Screen.height;
		targetDragSpeed = drag / Time.deltaTime;
		// A pinch above 1 lowers the factor toward the near distance: 1.5 / 1.2 = 1.25.
		distanceFactor = Mathf.Clamp(distanceFactor / pinchZoom, 1, 2);
	}

	void FixedUpdate() 
	{
		// ~~~~~~~~~ Vertical Camera Position ~~~~~~~~~
		
		// lerp to target values
		CameraInfo cameraInfo = modelEditor.GetSelectedPlaceholder() >= 0 ? cameraInfoEdit : cameraInfoView;
		// get center of model, target of the camera
		Vector3 lookAtPointTarget = modelCenter;
		if (cameraInfo.usePlaceholderPivot) 
		{
			if (modelEditor.GetSelectedPlaceholder() >= 0) 
			{
				lookAtPointTarget = modelEditor.GetSelectedPlaceholderObject().groupGO.transform.position;
			}
			// The pivot height is pulled 70% of the way toward the model center's height.
			lookAtPointTarget.y = Mathf.Lerp(lookAtPointTarget.y, modelCenter.y, 0.7f);

		}

		// Each fixed step closes 5% of the remaining gap, giving exponential easing.
		float lerpFactor = 0.05f;
		lookAtPoint = Vector3.Lerp(lookAtPoint, lookAtPointTarget, lerpFactor);
		
		float cameraDistanceTarget = cameraInfo.GetDistance(Mathf.Clamp01(distanceFactor - 1));
		
		// get vector from target to camera
		Vector3 cameraDirection = mainCamera.position - lookAtPoint;
		// get distance between camera and target
		float cameraDistance = cameraDirection.magnitude;
		
		cameraDistance = Mathf.Lerp(cameraDistance, cameraDistanceTarget, lerpFactor);
		
		Vector3 direction = cameraDirection;
		// Only the horizontal heading is kept. Height is rebuilt from the vertical angle below.
		direction.y = 0;
		
		// lerp angle towards target angle (if we are currently editing we want to angle the camera down)
		verticalAngle = Mathf.Lerp(verticalAngle, cameraInfo.angle, lerpFactor);
		
		// build target position for camera
		float radialAngle = verticalAngle + verticalAngleOffset;
		radialAngle = Mathf.Deg2Rad * radialAngle;
		if (dragSpeed.x != 0) 
		{
			// Yaw around world up by twice the horizontal drag speed, in degrees.
			direction = Quaternion.AngleAxis(dragSpeed.x * 2, Vector3.up) * direction;
		}
		
		float resistance = 1;
		// Past the soft limits, a further push lowers resistance toward 0. At a target of -12.5
		// resistance is 0.5, so the offset blend is 0.275 instead of 0.5.
		if (dragSpeed.y > 0 && verticalAngleOffsetTarget < -5) 
		{
			resistance = Mathf.InverseLerp(-20, -5, verticalAngleOffsetTarget);
		}
		else if (dragSpeed.y < 0 && verticalAngleOffsetTarget > 10) 
		{
			resistance = Mathf.InverseLerp(25, 10, verticalAngleOffsetTarget);
		}
		verticalAngleOffsetTarget = verticalAngleOffsetTarget - dragSpeed.y;
		// Hard limits for the drag offset, in degrees.
		verticalAngleOffsetTarget = Mathf.Clamp(verticalAngleOffsetTarget, -20, 25);
		
		verticalAngleOffset = Mathf.Lerp(verticalAngleOffset, verticalAngleOffsetTarget, Mathf.Lerp(0.05f, 0.5f, resistance));
		
		
		// Spherical placement: cos of the angle scales the horizontal radius and sin gives the
		// height, both at cameraDistance from lookAtPoint.
		mainCamera.position = lookAtPoint + direction.normalized * cameraDistance * Mathf.Cos(radialAngle) + Vector3.up * cameraDistance * Mathf.Sin(radialAngle);
		mainCamera.LookAt(lookAtPoint);
		
		// The speed rises toward the target with a blend of 0.15 and decays toward it with 0.05.
		dragSpeed.x = Mathf.Lerp(dragSpeed.x, targetDragSpeed.x, Mathf.Abs(dragSpeed.x) < Mathf.Abs(targetDragSpeed.x) ? 0.15f : 0.05f);
		dragSpeed.y = Mathf.Lerp(dragSpeed.y, targetDragSpeed.y, Mathf.Abs(dragSpeed.y) < Mathf.Abs(targetDragSpeed.y) ? 0.15f : 0.05f);

	}
}
