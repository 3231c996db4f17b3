using UnityEngine;

// Select placehodler in the editor (show list of models)
public class ButtonSelectPlaceholder : MonoBehaviour
{
    public GUIController guiController;
    public int placeholderIndex;

    /// <summary>
    /// Asks the GUI controller to select this placeholder.
    /// </summary>
    public void ButtonClick()
    {
	guiController.SelectPlaceholder(placeholderIndex);
    }
}
