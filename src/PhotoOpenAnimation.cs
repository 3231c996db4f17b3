/*
 * Plays the UI tweens that enter and leave photo mode. Opening plays the open set forward, plays
 * the share and close tweens backward, flips the hide and enable object lists, disables the main
 * camera controller and initialises photo camera dragging. Closing reverses most of this. With
 * immediate set, each tween's duration is zeroed so it jumps to its end, and resetDurationTime
 * restores the saved duration a frame later.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PhotoOpenAnimation : MonoBehaviour 
{
	public List<UITweener> openAnimations = new List<UITweener>();
	public UITweener portraitSharePanel;
	public UITweener closeAnimation;
	
	public UITweener shareAnimation;

	public List<GameObject> hideObjects = new List<GameObject>();
	public List<GameObject> enableObjects = new List<GameObject>();

	public Camera mainCamera;
	public Camera photoCamera;
	public CameraController cameraController;
	
	public CameraDrag photoCameraDrag;
	
	public GameObject placeHolderTools;
	
	public void playOpenAnimation(bool reset , bool immediate)
	{
		for(int i = 0; i < openAnimations.Count; i++)
		{
			if(immediate)
			{
				// The duration is passed in before it is zeroed; the coroutine puts it back after
				// one frame.
				StartCoroutine(resetDurationTime(openAnimations[i], openAnimations[i].duration));
				openAnimations[i].duration = 0;
			}
			openAnimations[i].PlayForward();
		}
		if(immediate)
		{
			StartCoroutine(resetDurationTime(portraitSharePanel, portraitSharePanel.duration));
			portraitSharePanel.duration = 0;
		}
		portraitSharePanel.PlayReverse();
		for(int i = 0; i < hideObjects.Count; i++)
		{
			hideObjects[i].SetActive(false);
		}
		for(int i = 0; i < enableObjects.Count; i++)
		{
			enableObjects[i].SetActive(true);
		}
		
		if(reset)
		{
			// On a fresh open the photo camera starts from the main camera's pose; a retake keeps
			// its last pose.
			photoCamera.transform.position = mainCamera.transform.position;
			photoCamera.transform.rotation = mainCamera.transform.rotation;
		}
		
		cameraController.enabled = false;
		
		photoCameraDrag.init();
		if(immediate)
		{
			StartCoroutine(resetDurationTime(closeAnimation, closeAnimation.duration));
			closeAnimation.duration = 0;
		}
		if(immediate)
		{
			StartCoroutine(resetDurationTime(shareAnimation, shareAnimation.duration));
			shareAnimation.duration = 0;
		}
		// closeAnimation is played in reverse in both open and close.
		closeAnimation.PlayReverse();
		shareAnimation.PlayReverse();
		
		placeHolderTools.SetActive(false);
	}
	
	private IEnumerator resetDurationTime(UITweener tweener, float duration)
	{
		// Waits one frame so the zero-duration tween can finish first.
		yield return null;
		tweener.duration = duration;
	}
	
	public void playCloseAnimation()
	{
		for(int i = 0; i < openAnimations.Count; i++)
		{
			openAnimations[i].PlayReverse();
		}
		for(int i = 0; i < hideObjects.Count; i++)
		{
			hideObjects[i].SetActive(true);
		}
		for(int i = 0; i < enableObjects.Count; i++)
		{
			enableObjects[i].SetActive(false);
		}
		
		cameraController.enabled = true;
		
		closeAnimation.PlayReverse();
		portraitSharePanel.PlayReverse();
	}
}
