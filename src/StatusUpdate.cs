/*
 * Shows a status banner: showStatus sets the text, rewinds both tweens and plays only the position
 * tween; hideStatus later plays the alpha tween to fade it.
 */
using UnityEngine;

public class StatusUpdate : MonoBehaviour
{
	public TweenPosition tweenPosition;
	public TweenAlpha tweenAlpha;
	public UILabel label;
	
	public static StatusUpdate instance;
	
	void Awake()
	{
		instance = this;
	}
	
	public void showStatus(string status)
	{
		label.text = status;
		tweenPosition.ResetToBeginning();
		tweenAlpha.ResetToBeginning();
		tweenAlpha.enabled = false;
		tweenPosition.PlayForward();
	}
	
	public void hideStatus()
	{
		tweenAlpha.PlayForward();
	}
}
