using UnityEngine;

/// <summary>
/// Opens or closes the browse entry for gameIndex when the button is clicked.
/// </summary>
public class ButtonCollapseGame : MonoBehaviour
{
    public GUIController guiController;
    public int gameIndex;
    
    private void OnClick()
    {
        Debug.Log("ButtonCollapseGame: " + gameIndex + " " + Time.time);
        guiController.BrowseGameToggleClose(gameIndex);
    }
}
