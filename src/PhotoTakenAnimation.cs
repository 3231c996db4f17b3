/*
 * Switches the UI from preview to share state after a capture. One list of tweens is played
 * backward and one forward, and the portrait share tween plays only while active in the hierarchy.
 * With immediate set, durations are zeroed for a frame so the change is instant. close restores
 * the share position tween's default endpoints and plays it back.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PhotoTakenAnimation : MonoBehaviour 
{
	public List<UITweener> tweenReverseAnimations = new List<UITweener>();
	public List<UITweener> tweenForwardAnimations = new List<UITweener>();
	public bool immediate = true;
	
	public UITweener portraitShareTween;
	public TweenPosition sharePositionTween;
	
	/// <summary>
	/// shareFrom and shareTo are not read here; the default pair is what close applies.
	/// </summary>
	public Vector3 shareFrom, shareTo;
	
	public Vector3 defaultShareFrom, defaultShareTo;
	
	public GameObject fakeShadowObj;
	
	public void playAnimation()
	{
		for(int i = 0; i < tweenReverseAnimations.Count; i++)
		{
			if(immediate)
			{
				StartCoroutine(resetDurationTime(tweenReverseAnimations[i], tweenReverseAnimations[i].duration));
				tweenReverseAnimations[i].duration = 0;
			}
			tweenReverseAnimations[i].PlayReverse();
		}
		for(int i = 0; i < tweenForwardAnimations.Count; i++)
		{
			if(immediate)
			{
				StartCoroutine(resetDurationTime(tweenForwardAnimations[i], tweenForwardAnimations[i].duration));
				tweenForwardAnimations[i].duration = 0;
			}
			tweenForwardAnimations[i].PlayForward();
		}
		if(portraitShareTween.gameObject.activeInHierarchy)
		{
			if(immediate)
			{
				StartCoroutine(resetDurationTime(portraitShareTween, portraitShareTween.duration));
				portraitShareTween.duration = 0;
			}	
			portraitShareTween.PlayForward();
		}
	}
	
	public void goBack()
	{
		fakeShadowObj.SetActive(true);
	}
	
	private IEnumerator resetDurationTime(UITweener tweener, float duration)
	{
		yield return null;
		tweener.duration = duration;
	}
	
	
	public void close()
	{
		// The object is placed at the default end and its endpoints are reset before reversing, so
		// the tween runs back from defaultShareTo toward defaultShareFrom.
		sharePositionTween.transform.localPosition = defaultShareTo;
		sharePositionTween.from = defaultShareFrom;
		sharePositionTween.to = defaultShareTo;
		sharePositionTween.PlayReverse();
		if(portraitShareTween.gameObject.activeInHierarchy)
		{
			portraitShareTween.PlayReverse();
		}
		
	}
}
