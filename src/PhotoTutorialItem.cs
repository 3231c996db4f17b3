/*
 * Hides its own object, then, if a tutorial instance exists, repositions the remaining items.
 */
using UnityEngine;

public class PhotoTutorialItem : MonoBehaviour
{
	public void onDone()
	{
		this.gameObject.SetActive(false);
		
		if(PhotoTutorial.instance != null)
		{
			PhotoTutorial.instance.repositionOthers();
		}
	}
}
