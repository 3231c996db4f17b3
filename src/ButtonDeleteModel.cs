/*
 * Stores a game and model index through Init and, when clicked, asks the GUI controller to delete
 * that model.
 */
using UnityEngine;

public class ButtonDeleteModel : MonoBehaviour {
    private int gameIndex;
    private int modelIndex;

    public GUIController guiController;

    public void Init(int gameIndex_, int modelIndex_)
    {
        gameIndex = gameIndex_;
        modelIndex = modelIndex_;
    }

    public void OnClick()
    {
	guiController.DeleteModel(gameIndex, modelIndex);
    }
}
