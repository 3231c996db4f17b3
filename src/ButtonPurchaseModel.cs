/*
 * Keeps the game and model indexes given to Init and starts that model's purchase through the GUI
 * controller on click.
 */
using UnityEngine;

public class ButtonPurchaseModel : MonoBehaviour {
    public GUIController guiController;
    private int gameIndex;
    private int modelIndex;

    public void Init(int gameIndex_, int modelIndex_)
    {
        gameIndex = gameIndex_;
        modelIndex = modelIndex_;
    }

    public void OnClick()
    {
	guiController.PurchaseModel(gameIndex, modelIndex);
    }
}
