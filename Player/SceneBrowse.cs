// The start's scene, browse part: the browse page with its scroll view and the game section
// template that GUIController.RefreshBrowseWindow clones.
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		/// <summary>
		/// Both pages start hidden under UI Root. BrowseGame is the template placed inside the
		/// scroll view at y 600, with Model 200 below it and Bottom 330 below it.
		/// </summary>
		void BuildBrowse()
		{
			gui.pageBrowse = Obj(uiRoot, "Browse", false);
			Label(gui.pageBrowse, "Title", "My toys");
			gui.pageBrowseGames = Obj(uiRoot, "BrowseGames", false);
			gui.browseGamesScrollView = ScrollView(gui.pageBrowseGames, "ScrollView");
			gui.browseGamesScrollView.movement = UIScrollView.Movement.Vertical;
			GameObject game = Obj(gui.browseGamesScrollView.gameObject, "BrowseGame", new Vector3(0, 600, 0));
			gui.browseGameTemplate = game;
			Label(game, "LabelName", string.Empty);
			Tex(Obj(game, "Logo"), "Icon");
			// Top gets a sprite and a collider with ButtonCollapseGame, with no UIButton on it.
			Tappable(game, "Top").AddComponent<ButtonCollapseGame>().guiController = gui;

			GameObject model = Obj(game, "Model", new Vector3(0, -200, 0));
			GameObject thumb = Obj(model, "Thumb");
			thumb.AddComponent<UITexture>();
			thumb.AddComponent<BoxCollider>();
			thumb.AddComponent<ButtonSelectBrowseModel>().guiController = gui;
			Sprite(Label(model, "LabelStatus", string.Empty).gameObject, "StatusIcon", "StatusNone");
			GameObject edit = Obj(model, "Button1EditModel", new Vector3(100, 50, 0));
			ButtonEditModel editButton = edit.AddComponent<ButtonEditModel>();
			editButton.guiController = gui;
			edit.AddComponent<UISprite>().spriteName = "ButtonBrowseEdit";
			// The sprite is added before Clickable so that Clickable keeps "ButtonBrowseEdit"
			// instead of naming it after the object.
			Clickable(edit, editButton, "ButtonClick");
			Tappable(model, "Button2PurchaseModel").AddComponent<ButtonPurchaseModel>().guiController = gui;
			Tappable(model, "Button3DeleteModel").AddComponent<ButtonDeleteModel>().guiController = gui;
			// Both detail labels start hidden.
			Label(model, "LabelDetailTextKeys", string.Empty).gameObject.SetActive(false);
			Label(model, "LabelDetailTextValues", string.Empty).gameObject.SetActive(false);

			GameObject bottom = Obj(game, "Bottom", new Vector3(0, -330, 0));
			BoxCollider c = bottom.AddComponent<BoxCollider>();
			// Bottom has no sprite, label or handler, only a 2048 by 330 hit area, so show never
			// lists it.
			c.size = new Vector3(2048, 330, 1);
		}
	}
}
