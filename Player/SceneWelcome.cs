// The start's scene, welcome part: the game strip with its logo template, the game buttons and the
// more-games dialog.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		/// <summary>
		/// Only one game button and one game logo are built, and they go to gui as
		/// gameButtonTemplate and gameLogoTemplate; nothing here copies them.
		/// </summary>
		void BuildWelcome()
		{
			gui.pageWelcome = Obj(uiRoot, "Welcome", false);
			GameObject buttons = Obj(gui.pageWelcome, "GameButtons", new Vector3(0, -600, 0));
			GameObject button = Obj(buttons, "GameButton");
			button.AddComponent<UISprite>().spriteName = GUIController.GetGameButtonSprite(false);
			SelectGame select = button.AddComponent<SelectGame>();
			select.guiController = gui;
			Clickable(button, select, "ButtonClick");
			Tex(button, "Icon");
			gui.gameButtonTemplate = select;

			gui.pageWelcomeGames = Obj(uiRoot, "WelcomeGames", false);
			GameObject strip = Obj(gui.pageWelcomeGames, "Strip");
			UIPanel panel = strip.AddComponent<UIPanel>();
			panel.depth = 1;
			// NGUI reads baseClipRegion as centre x, centre y, width, height, so the strip clips
			// to a 2048 by 1000 area centred on the panel.
			panel.baseClipRegion = new Vector4(0, 0, 2048, 1000);
			strip.AddComponent<UIScrollView>();
			GameScrollTracker tracker = strip.AddComponent<GameScrollTracker>();
			tracker.guiController = gui;
			tracker.games = games;
			gui.gameScrollTracker = tracker;

			GameObject logo = Obj(strip, "GameLogo");
			GameLogo gameLogo = logo.AddComponent<GameLogo>();
			gameLogo.guiController = gui;
			logo.AddComponent<UISprite>().spriteName = "GameLogo";
			Clickable(logo, gameLogo, "ButtonClick");
			Tex(logo, "Texture");
			gameLogo.selectionHighlight = Tex(logo, "Highlight");
			gameLogo.selectionHighlight.mainTexture = Blank("LogoHighlight");
			for (int i = 1; i <= 3; i++)
			{
				// i = 1, 2, 3 gives x = -200, 0, 200: three model buttons 200 apart, all 300 below
				// the logo.
				GameObject b = Obj(logo, "Button" + i, new Vector3(-200 + 200 * (i - 1), -300, 0));
				b.AddComponent<UISprite>().spriteName = GUIController.GetButtonSprite("Model", false);
				ButtonSelectModel bs = b.AddComponent<ButtonSelectModel>();
				bs.guiController = gui;
				Clickable(b, bs, "ButtonClick");
				Tex(b, "Thumb");
			}
			gui.gameLogoTemplate = gameLogo;
		}

		void BuildMoreGames()
		{
			GameObject more = Obj(uiRoot, "MoreGamesDialog", false);
			MoreGamesDialog m = more.AddComponent<MoreGamesDialog>();
			m.serverController = server;
			// Each name is used as the object name, as the label text and, by its position, as the
			// index into m.inputs, so this order fixes which input holds which field.
			string[] fields = { "name", "email", "game" };
			m.inputs = new UIInput[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				GameObject field = Obj(more, fields[i]);
				field.AddComponent<UILabel>().text = fields[i];
				m.inputs[i] = Obj(field, "Input").AddComponent<UIInput>();
				// NGUI sends touches only to objects that have a collider, so without it the input
				// could not be tapped.
				m.inputs[i].gameObject.AddComponent<BoxCollider>();
			}
			Button(more, "ButtonSend", m, "Send");
			Button(more, "ButtonCancel", m, "Cancel");
			MakeDialog(more, 40, m, "Cancel");
			gui.moreGamesDialog = m;
		}
	}
}
