using UnityEngine;

// Select texture in the editor (when a placeholder is selected)
public class ButtonSelectPlaceholderTexture : MonoBehaviour
{
    public GUIController guiController;
    public int placeholderIndex;
    public string textureName;

    /// <summary>
    /// Applies this texture to the placeholder through the GUI controller.
    /// </summary>
    public void ButtonClick()
    {
	guiController.SelectPlaceholderTexture(placeholderIndex, textureName);
    }
}
