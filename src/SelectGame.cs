/*
 * Game tile: Init stores the index and sets the Icon child's texture; a click passes that index to
 * SelectWelcomeModel.
 */
using UnityEngine;

public class SelectGame : MonoBehaviour {
    public GUIController guiController;
    int index;

    public int projectIndex;

    public void Init(int index_, Games.Game game){
        index = index_;
	    transform.Find("Icon").GetComponent<UITexture>().mainTexture = game.icon;
    }

    public void ButtonClick(){
        guiController.SelectWelcomeModel(index, -1, false);
    }


}
