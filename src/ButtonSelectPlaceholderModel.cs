using UnityEngine;

// Set selected model to placehodler and remove selection
public class ButtonSelectPlaceholderModel : MonoBehaviour
{
    public GUIController guiController;
    public int placeholderIndex;
    public int modelIndex;
    
    /// <summary>
    /// Assigns the model to the placeholder through the GUI controller.
    /// </summary>
    public void ButtonClick()
    {
	guiController.SelectPlaceholderModel(placeholderIndex, modelIndex);
    }
}
