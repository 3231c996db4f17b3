/*
 * Moves photo UI between portrait and landscape layouts. Each entry holds one setup per
 * orientation. switchTo reparents its transform, sets a uniform scale and local position, and
 * rewrites its tween endpoints. It also rescales listed UI items, sets a label width, resets
 * camera dragging and picks the matching share panel. Orientations other than Portrait and
 * LandscapeLeft change nothing. reset puts tweened objects back at their landscape start and shows
 * the landscape share panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhotoOrientation : MonoBehaviour
{
	[System.Serializable]
	public class OrientationObject
	{
		public Vector3 localPosition;
		public Vector3 tweenFrom;
		public Vector3 tweenTo;
		public float scale;
		public Transform parent;
		public void switchTo(Transform transform, TweenPosition tweenPosition)
		{
			// Reparenting comes first, so the scale and position below apply in the new parent's
			// space.
			transform.parent = parent;
			transform.localScale = new Vector3(scale, scale, scale);
			transform.localPosition = localPosition;
			if(tweenPosition != null)
			{
				tweenPosition.from = tweenFrom;
				tweenPosition.to = tweenTo;
			}
		}
		public void reset(Transform transform, TweenPosition tweenPosition)
		{
			// Unity's object test is false for a null or destroyed tweener; then the transform
			// keeps its position.
			if(tweenPosition)
			{
				transform.localPosition = tweenFrom;
			}
		}
	}
	
	[System.Serializable]
	public struct MultiOrientationObject
	{
		public OrientationObject landscape;
		public OrientationObject portrait;
		/// <summary>
		/// May be null; then switchTo only moves the transform.
		/// </summary>
		public TweenPosition tweener;
		public Transform transform;
	}
	
	
	public GameObject shareP;
	public GameObject shareL;
	
	public List<MultiOrientationObject> orientationObjects = new List<MultiOrientationObject>();
	public CameraDrag photoCameraDrag;
	
	public float verticalScale = 0.6f;
	
	public List<Transform> uiItemsToScale = new List<Transform>();
	
	public UILabel resizeDimensions;
	public int dimensionXLand;
	public int dimensionXPor;
	
	public void switchTo(ScreenOrientation orientation)
	{
		switch(orientation)
		{
			case ScreenOrientation.Portrait:
				for(int i = 0; i < orientationObjects.Count; i++)
				{
					orientationObjects[i].portrait.switchTo(orientationObjects[i].transform, orientationObjects[i].tweener);
				}
			
				for(int i = 0; i < uiItemsToScale.Count; i++)
				{
					// The two-argument Vector3 leaves z at 0, so only X and Y take verticalScale,
					// e.g. 0.6.
					uiItemsToScale[i].localScale = new Vector3(verticalScale, verticalScale);
				}
				
				resizeDimensions.width = dimensionXPor;
				photoCameraDrag.orientationReset();
				
				shareP.SetActive(true);
				shareL.SetActive(false);
			break;
			
			case ScreenOrientation.LandscapeLeft:
				for(int i = 0; i < orientationObjects.Count; i++)
				{
					orientationObjects[i].landscape.switchTo(orientationObjects[i].transform, orientationObjects[i].tweener);
				}
				for(int i = 0; i < uiItemsToScale.Count; i++)
				{
					uiItemsToScale[i].localScale = Vector3.one;
				}
			
				resizeDimensions.width = dimensionXLand;
				photoCameraDrag.orientationReset();
				
				shareP.SetActive(false);
				shareL.SetActive(true);
			break;
		}
	}
	
	public void reset()
	{
		// Always uses the landscape setup, whatever orientation was last applied.
		for(int i = 0; i < orientationObjects.Count; i++)
		{
			orientationObjects[i].landscape.reset(orientationObjects[i].transform, orientationObjects[i].tweener);
		}
		shareP.SetActive(false);
		shareL.SetActive(true);
	}
}
