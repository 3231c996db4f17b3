/*
 * Shows one game's logo with up to three model thumbnail buttons on the welcome screen, passing
 * clicks to the GUI controller and releases to the scroll tracker. Init hides the model buttons
 * and clears the selection, and InitGameModels then reveals those with models.
 */
using UnityEngine;

public class GameLogo : MonoBehaviour
{
    public UITexture selectionHighlight;
    public GUIController guiController;
    
    private int gameIndex;
    private GameScrollTracker scrollTracker;

    public void Init(GameScrollTracker scrollTracker_, int gameIndex_, Games.Game game)
    {
	gameIndex = gameIndex_;
	scrollTracker = scrollTracker_;
	
	Transform tex = transform.Find("Texture");
	tex.GetComponent<UITexture>().mainTexture = game.logo;

	for (int i = 1; i <= 3; i++) {
	    transform.Find("Button" + i).gameObject.SetActive(false);
	}

	Select(false, -1);
    }

    public void InitGameModels(System.Collections.Generic.List<BrowseData.Model> models)
    {
	for (int i = 0; i < 3; i++) {
	    Transform button = transform.Find("Button" + (i + 1));
	    // Buttons are named from 1, so with two models Button1 and Button2 show and Button3 stays
	    // hidden.
	    bool anyModel = i < models.Count;
	    button.gameObject.SetActive(anyModel);
	    if (anyModel) {
		button.Find("Thumb").GetComponent<UITexture>().mainTexture = models[i].thumb;
		ButtonSelectModel buttonSelectModel = button.GetComponent<ButtonSelectModel>(); 
		buttonSelectModel.gameIndex = gameIndex;
		buttonSelectModel.modelIndex = i;
	    }
	}
    }
    
    protected void OnPress(bool isPressed)
    {
	// Releasing the logo lets the scroll tracker snap to a game.
	if (!isPressed) {
	    scrollTracker.OnReleased();
	}
    }

    public void ButtonClick()
    {
	// Passes true only when this logo belongs to the game currently centered.
	guiController.SelectWelcomeModel(gameIndex, -1, gameIndex == scrollTracker.GetSelected());
    }

    public void Select(bool select, int modelIndex)
    {
	// The logo highlight shows only when no model is selected; a model index of -1 highlights no
	// button.
	selectionHighlight.gameObject.SetActive(select && modelIndex < 0);
	for (int i = 0; i < 3; i++) {
	    Transform button = transform.Find("Button" + (i + 1));
	    button.GetComponent<UISprite>().spriteName = 
			    GUIController.GetButtonSprite("Model", select && i == modelIndex);
	}
    }
}
