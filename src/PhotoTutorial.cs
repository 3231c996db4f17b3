/*
 * Slides each tutorial item out once. The done array is sized from the item count in Awake, so ids
 * must lie in 0 to count-1, and resetTut re-arms every item.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhotoTutorial : MonoBehaviour
{
	public static PhotoTutorial instance;
	public List<TweenPosition> tutorialItems = new List<TweenPosition>();
	public UIGrid grid;
	private bool[] done;
	
	void Awake()
	{
		instance = this;
		done = new bool[tutorialItems.Count];
	}
	
	public void completeAnimation(int id)
	{
		if(!done[id])
		{
			done[id] = true;
			
			tutorialItems[id].from = tutorialItems[id].transform.localPosition;
			// The target keeps its x, takes the item's current y and sets z to 0, so the slide is
			// horizontal only.
			tutorialItems[id].to = new Vector3(tutorialItems[id].to.x, tutorialItems[id].transform.localPosition.y,0);
			tutorialItems[id].PlayForward();
		}
	}
	
	public void repositionOthers()
	{
		grid.enabled = true;
		grid.Reposition();
	}
	
	public void resetTut()
	{
		for(int i = 0; i < done.Length; i++)
		{
			done[i] = false;
		}
	}
}
