/*
 * Opens an existing model or starts a new one when clicked, with Init storing the indexes and
 * choosing the button sprite.
 */
using UnityEngine;

public class ButtonEditModel : MonoBehaviour {
    public GUIController guiController;
    private int gameIndex;
    private int modelIndex;

    /// <summary>
    /// With addModel the stored model index becomes -1, which ButtonClick reads as a request for a
    /// new model; otherwise allowEdit picks the edit or view sprite.
    /// </summary>
    public void Init(int gameIndex_, int modelIndex_, bool addModel, bool allowEdit)
    {
        gameIndex = gameIndex_;
        modelIndex = addModel? -1 : modelIndex_;
        GetComponent<UISprite>().spriteName =
                addModel ? "ButtonAddModel" : (allowEdit ? "ButtonBrowseEdit" : "ButtonView3D");
    }

    public void ButtonClick()
    {
        if (modelIndex < 0) {
            guiController.NewModel(gameIndex);
        } else {
            guiController.EditModel(gameIndex, modelIndex);
        }
    }
}
