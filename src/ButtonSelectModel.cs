using UnityEngine;

// Select model in the welcome screen
public class ButtonSelectModel : MonoBehaviour
{
    public GUIController guiController;
    public int gameIndex;
    public int modelIndex;
    
    public void ButtonClick()
    {
	guiController.SelectWelcomeModel(gameIndex, modelIndex, true);
    }
}
