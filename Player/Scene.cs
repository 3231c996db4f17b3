// The start's scene: builds in code the objects, components and references that the scene file
// of the app would hold, and the prefabs the scripts instantiate.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		/// <summary>
		/// Filled in by BuildAll and its Build parts so that each part can wire references to
		/// objects that other parts created.
		/// </summary>
		public GameObject main, uiRoot;
		public GUIController gui;
		public NavigationController nav;
		public ServerController server;
		public MainController mainController;
		public ModelEditor modelEditor;
		public CameraController cameraController;
		public LoginController login;
		public Games games;
		public LoadingScreen loading;
		public MessageDialog message, portraitMessage;
		public Sidebar sidebar;
		public PhotoController photo;

		/// <summary>
		/// Building happens between BeginLoad and EndLoad, and the Scene is returned with every
		/// field set.
		/// </summary>
		public static Scene Build()
		{
			Scene s = new Scene();
			EngineHost.BeginLoad();
			s.BuildAll();
			EngineHost.EndLoad();
			return s;
		}

		/// <summary>
		/// The components on Main come first because every Build part wires into gui, nav, server,
		/// login or modelEditor. Dialogs and the sidebar come before the pages that reference
		/// message, loading and sidebar.
		/// </summary>
		void BuildAll()
		{
			main = new GameObject("Main");
			mainController = main.AddComponent<MainController>();
			nav = main.AddComponent<NavigationController>();
			server = main.AddComponent<ServerController>();
			gui = main.AddComponent<GUIController>();
			modelEditor = main.AddComponent<ModelEditor>();
			cameraController = main.AddComponent<CameraController>();
			login = main.AddComponent<LoginController>();
			main.AddComponent<IntentController>();
			// DeletePlayerPrefs gets a root object of its own instead of going on Main.
			new GameObject("DeletePlayerPrefs").AddComponent<DeletePlayerPrefs>();
			PushNotificationController push = main.AddComponent<PushNotificationController>();

			GameObject gamesGo = new GameObject("Games");
			games = gamesGo.AddComponent<Games>();
			Games.Game more = new Games.Game();
			more.name = "More games";
			more.projectId = "-1";
			more.moreGamesBanner = true;
			more.icon = Blank("MoreGamesIcon");
			more.logo = Blank("MoreGamesLogo");
			// The game list holds only this one entry.
			games.games = new Games.Game[] { more };

			uiRoot = new GameObject("UI Root");
			// Visible takes half of this height as the half height of the screen.
			uiRoot.AddComponent<UIRoot>().manualHeight = 1536;

			BuildDialogs();
			BuildSidebar();
			BuildWelcome();
			BuildEditor();
			BuildBrowse();
			BuildPurchase();
			BuildShare();
			BuildPhoto();
			BuildTutorial();
			BuildMoreGames();

			// These references are set last because loading, message, portraitMessage and sidebar
			// exist only after the Build parts have run.
			mainController.games = games;
			mainController.messageDialog = message;
			nav.games = games;
			nav.sidebar = sidebar;
			nav.messageDialog = message;
			nav.loadingScreen = loading;
			server.loadingScreen = loading;
			server.messageDialog = message;
			server.portraitMessageDialog = portraitMessage;
			gui.messageDialog = message;
			gui.loadingScreen = loading;
			gui.games = games;
			gui.sidebar = sidebar;
			login.loadingScreen = loading;
			push.sidebar = sidebar;
		}

		// ---- building blocks ----

		static Texture2D Blank(string name)
		{
			// A 4x4 texture whose name is what show prints for it.
			Texture2D t = new Texture2D(4, 4);
			t.name = name;
			return t;
		}

		/// <summary>
		/// The parent is set before localPosition is reset, so the object sits at its parent's
		/// origin. Passing false creates pages that start hidden.
		/// </summary>
		static GameObject Obj(GameObject parent, string name, bool active = true)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.parent = parent.transform;
			go.transform.localPosition = Vector3.zero;
			go.SetActive(active);
			return go;
		}

		static GameObject Obj(GameObject parent, string name, Vector3 position, bool active = true)
		{
			GameObject go = Obj(parent, name, active);
			go.transform.localPosition = position;
			return go;
		}

		static UILabel Label(GameObject parent, string name, string text)
		{
			UILabel l = Obj(parent, name).AddComponent<UILabel>();
			l.text = text;
			return l;
		}

		static UISprite Sprite(GameObject parent, string name, string sprite)
		{
			UISprite s = Obj(parent, name).AddComponent<UISprite>();
			s.spriteName = sprite;
			return s;
		}

		static UITexture Tex(GameObject parent, string name)
		{
			return Obj(parent, name).AddComponent<UITexture>();
		}

		// A button: a sprite with a collider whose UIButton calls the method on the target.
		static GameObject Button(GameObject parent, string name, MonoBehaviour target, string method)
		{
			GameObject go = Obj(parent, name);
			Clickable(go, target, method);
			return go;
		}

		/// <summary>
		/// When there is no sprite, one named after the object is added so that show lists it. The
		/// BoxCollider makes taps hit it, and a null target leaves onClick empty.
		/// </summary>
		static GameObject Clickable(GameObject go, MonoBehaviour target, string method)
		{
			if (go.GetComponent<UISprite>() == null) go.AddComponent<UISprite>().spriteName = go.name;
			go.AddComponent<BoxCollider>();
			UIButton b = go.AddComponent<UIButton>();
			if (target != null) b.onClick.Add(new EventDelegate(target, method));
			return go;
		}

		// A plain tappable object (a collider) whose own scripts take OnClick.
		static GameObject Tappable(GameObject parent, string name)
		{
			// No UIButton is added, so a tap reaches only the scripts added to the object later.
			GameObject go = Obj(parent, name);
			go.AddComponent<UISprite>().spriteName = name;
			go.AddComponent<BoxCollider>();
			return go;
		}

		/// <summary>
		/// An existing UIPanel is reused. Its depth decides the order in show (higher first), and
		/// pressing back calls backMethod on backTarget.
		/// </summary>
		Dialog MakeDialog(GameObject go, int depth, MonoBehaviour backTarget, string backMethod, bool allowMenu = false)
		{
			UIPanel panel = go.GetComponent<UIPanel>() ?? go.AddComponent<UIPanel>();
			panel.depth = depth;
			Dialog d = go.AddComponent<Dialog>();
			d.navigationController = nav;
			d.panelDepth = panel;
			d.allowMenuButton = allowMenu;
			d.onPressBack.Add(new EventDelegate(backTarget, backMethod));
			return d;
		}

		// ---- dialogs: loading screen, messages ----

		void BuildDialogs()
		{
			// The loading screen starts hidden. Its Collider child has a BoxCollider, and its
			// depth of 90 puts it under the message dialogs at 100.
			GameObject l = Obj(uiRoot, "LoadingScreen", false);
			loading = l.AddComponent<LoadingScreen>();
			loading.spinner = Sprite(l, "Spinner", "Spinner").transform;
			loading.mainCollider = Obj(l, "Collider");
			loading.mainCollider.AddComponent<BoxCollider>();
			loading.progressText = Label(l, "ProgressText", string.Empty);
			MakeDialog(l, 90, loading, "OnPressBack");

			// Both message dialogs are built with the same layout from BuildMessageDialog.
			message = BuildMessageDialog("MessageDialog");
			portraitMessage = BuildMessageDialog("PortraitMessageDialog");
		}

		MessageDialog BuildMessageDialog(string name)
		{
			GameObject go = Obj(uiRoot, name, false);
			MessageDialog d = go.AddComponent<MessageDialog>();
			// The symbol starts with the MessageSuccess sprite.
			d.messageSymbol = Sprite(go, "Symbol", "MessageSuccess");
			d.labelTitle = Label(go, "Title", string.Empty);
			d.labelText = Label(go, "Text", string.Empty);
			Button(go, "ButtonOK", d, "OnClickOk");
			// Only the Cancel button is kept in a field; OK is just wired to OnClickOk.
			d.buttonCancel = Button(go, "ButtonCancel", d, "OnClickCancel");
			// Pressing back does the same as tapping Cancel.
			MakeDialog(go, 100, d, "OnClickCancel");
			return d;
		}

	}
}
