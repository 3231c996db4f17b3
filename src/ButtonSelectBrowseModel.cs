/*
 * Toggles the browse selection on click, selecting this game and model or clearing it with -1, -1
 * when it is already selected.
 */
using UnityEngine;

public class ButtonSelectBrowseModel : MonoBehaviour
{
    public GUIController guiController;
    public int gameIndex;
    public int modelIndex;

    public void OnClick()
    {
	if (!guiController.IsCurrentSelection(gameIndex, modelIndex)) {
	    guiController.SelectBrowseModel(gameIndex, modelIndex, false);
	} else {
	    guiController.SelectBrowseModel(-1, -1, false);
	}
    }
}
