/*
 * Clones a source object into a touch-driven copy. One finger either drags the copy, when the
 * touch began on a collider with the configured tag, or orbits the camera around it; two fingers
 * pinch-scale it between minZoom and maxZoom. clone must run first, since OnDrag does nothing
 * while no copy exists. destroy slides the copy back to the origin over restoreTime, destroys it,
 * reparents and hides the shadow, and re-enables the source.
 */
using UnityEngine;
using System.Collections;

public class CalrotixSelfieMove : MonoBehaviour {
	
	public GameObject calrotixToClone;
	
	public float dist = 16.0f;
	
	private GameObject clonedCalrotix;
	
	//rotation
	public float scaleSpeed = 1.0f;
	public float mobileScaleSpeed = 0.1f;
	public float minZoom = 0.3f;
	public float maxZoom = 3f;
	public float yMax = 120.0f; // theta max for deg, the camera's angle from up
	public float yMin = 60.0f; // theta min for deg
	
	//Move
	private bool characterMove= false;
	
	//Touch Raycast
	public string tag;
	public Camera camera;
	private Vector3 offset;
	public LayerMask layerMask;
	
	//Reset
	public float restoreTime = 0.3f;
	
	//Orbit
	public Vector3 orbitSpeed;
	public float speedNativeX = 1280f;
	public float speedNativeY = 720f;
	public AnimationCurve scaleDistanceImpact;
	
	//FakeShadow
	public GameObject fakeShadow;
	
	void Start () 
	{
		// Orbit speeds are scaled by native-to-actual screen size, so the same fraction of the
		// screen turns equally; with native width 1280 on a 640-wide screen, x speed doubles.
		orbitSpeed = new Vector3(orbitSpeed.x * speedNativeX / Screen.width, orbitSpeed.y * speedNativeY / Screen.height);
	}
	
	public void clone()
	{
		// Repeated calls keep a single copy.
		if(clonedCalrotix != null)
			return;
		
		clonedCalrotix = (GameObject) Instantiate(calrotixToClone);
		calrotixToClone.SetActive(false);
		
		//Fake Shadow
		fakeShadow.transform.parent = clonedCalrotix.transform;
		// World origin, the point that reset and destroy move the copy to.
		fakeShadow.transform.position = Vector3.zero;
		fakeShadow.transform.localScale = new Vector3(15,15,15);
		fakeShadow.SetActive(true);
	}
	
	/// <summary>
	/// Press and release both run the drag logic; the down flag is ignored.
	/// </summary>
	private void OnPress(bool down)
	{
		OnDrag();
	}
	
	private void OnDrag()
	{
		if(clonedCalrotix == null)
			return;
		
		//Rotate with the first finger
		if(Input.touchCount > 0)
		{
			if(Input.touchCount == 1)
			{
				Touch touchFirstFinger = Input.GetTouch(0);
				
				//Begin
				if(touchFirstFinger.phase == TouchPhase.Began)
				{
					Ray ray = camera.ScreenPointToRay(touchFirstFinger.position);
					// Cleared first, so a touch that misses the tagged collider orbits the camera
					// instead of dragging.
					characterMove = false;
					RaycastHit hit;
					
					if (Physics.Raycast(ray, out hit, 100f, layerMask)) 
					{
						if(hit.transform.CompareTag(tag))
						{
							characterMove = true;
							
					
							Vector3 aux = touchFirstFinger.position;
							// Depth is dist plus a curve value sampled at the normalized scale;
							// scale 1.65 with bounds 0.3 and 3 samples at 0.5. The offset keeps
							// the grabbed point under the finger.
							aux.z = dist+scaleDistanceImpact.Evaluate((clonedCalrotix.transform.localScale.x-minZoom)/(maxZoom-minZoom));
							
							offset = camera.ScreenToWorldPoint(aux) - clonedCalrotix.transform.position;
						}
					}
				}
				
				// End
				if(touchFirstFinger.phase == TouchPhase.Ended)
				{
					characterMove = false;
					return;
				}
				
				// move Player
				if(characterMove == true)
				{
					Vector3 aux = touchFirstFinger.position;
					aux.z = dist+scaleDistanceImpact.Evaluate((clonedCalrotix.transform.localScale.x-minZoom)/(maxZoom-minZoom));
					clonedCalrotix.transform.position = camera.ScreenToWorldPoint(aux) - offset;
				}
				else
				{				
		            // rotate around the object by orbitSpeed mouse speed
		            camera.transform.RotateAround(clonedCalrotix.transform.position, Vector3.up, touchFirstFinger.deltaPosition.x * orbitSpeed.x);
		            
		            // ClampAngle
		            float currentAngleY = Vector3.Angle( Vector3.up , camera.transform.forward);
		            float yAngle = - touchFirstFinger.deltaPosition.y * orbitSpeed.y;
		            // With the angle at 100 and a swipe asking for 30 more, the target clamps to
		            // 120, so only 20 is applied.
		            float desireAngleY = Mathf.Clamp(currentAngleY + yAngle, yMin, yMax);
		            yAngle = desireAngleY - currentAngleY;
		            
		            // rotate around the object by orbitSpeed mouse speed
		            camera.transform.RotateAround(clonedCalrotix.transform.position, camera.transform.right, yAngle);
				}
			}
		
			//Scale zoom
			if(Input.touchCount == 2)
			{
				//First Finger
				Touch touchFirstFinger = Input.GetTouch(0);
				//Second Finger
				Touch touchSecondFinger = Input.GetTouch(1);
				
				// Lifting either finger ends the gesture.
				if(touchFirstFinger.phase == TouchPhase.Ended || touchSecondFinger.phase == TouchPhase.Ended)
				{
					characterMove = false;
					return;
				}
		
				Vector2 touchFirstFingerPrevPosition = touchFirstFinger.position - touchFirstFinger.deltaPosition;
				Vector2 touchSecondFingerPrevPosition = touchSecondFinger.position - touchSecondFinger.deltaPosition;
		
				float magOld = (touchFirstFingerPrevPosition - touchSecondFingerPrevPosition).magnitude;
				float magCurrent = (touchFirstFinger.position - touchSecondFinger.position).magnitude;
		
				// Positive when the fingers close, which shrinks the copy.
				float diff = magOld - magCurrent;
							
				float finalSpeed = diff*scaleSpeed;
				
				// Limits test the scale before the step, so one step may pass a bound.
				bool hasNoLimit = clonedCalrotix.transform.localScale.x < maxZoom || finalSpeed > 0;
				
				if(hasNoLimit)
				{
					bool hasNoBottomLimit = clonedCalrotix.transform.localScale.x > minZoom || finalSpeed < 0;
					
					if(hasNoBottomLimit)
						clonedCalrotix.transform.localScale -= clonedCalrotix.transform.localScale * finalSpeed * mobileScaleSpeed;
				}
			}
		}
	}
	
	public void reset()
	{
		if(clonedCalrotix)
			clonedCalrotix.transform.position = Vector3.zero;
	}
	
	public void destroy()
	{
		StartCoroutine(restorePositionDestroy());
	}
	
	/// <summary>
	/// Needs an existing copy. Lerp clamps its factor, so the last frame lands exactly on the
	/// origin.
	/// </summary>
	IEnumerator restorePositionDestroy()
	{
		float time = 0f;
		Vector3 from = clonedCalrotix.transform.position;
		while(time <= restoreTime)
		{
			time += Time.deltaTime;
			
			clonedCalrotix.transform.position = Vector3.Lerp(from, Vector3.zero, time / restoreTime);
			
			yield return null;
		}
		
		Destroy(clonedCalrotix);
		clonedCalrotix = null;
		
		// Destroy takes effect at frame end, so reparenting now keeps the shadow from going with
		// the copy.
		fakeShadow.transform.parent = transform;
		fakeShadow.SetActive(false);
		
		calrotixToClone.SetActive(true);
	}
}
