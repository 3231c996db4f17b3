/*
 * Runs the app's interface: the welcome carousel, the model editor bars and tool handles, the
 * browse list and the purchase page, switching between them by hiding every page in DisablePages
 * and then enabling the pages of the chosen screen. Start must run first, because it caches the
 * sibling controllers it finds with GetComponent and the UI size derived from UIRoot; every other
 * method relies on them. Most of the UI is rebuilt by cloning hidden templates and destroying the
 * previous clones, so selection state lives in this class and in ModelEditor rather than in the
 * buttons. Moves between screens and edits go through NavigationController, which calls back into
 * the public Open and Edit methods here.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;

public class GUIController : MonoBehaviour
{
	/// <summary>
	/// True while SelectPlaceholderModelAsync is downloading or applying a model;
	/// SelectPlaceholderModel ignores every request until the coroutine clears it.
	/// </summary>
	private bool _loadingPart = false;

	/// <summary>
	/// Values are passed to Analytics.OpenScreen and NavigationController.OpenScreen; currentScreen
	/// holds the one now shown.
	/// </summary>
	public enum ScreenType
	{
		Welcome,
		Edit,
		Browse,
		Purchase
	}
	
	public MessageDialog	messageDialog;
	public LoadingScreen	loadingScreen;
	public Games			games;
	/// <summary>
	/// Welcome logo i sits at i * 750 local units, so the third logo (i = 2) is at x = 1500.
	/// </summary>
	public const float 		kGameLogoSpace = 750; // This also depends on scaling in GameLogo - 0.75

	public GameObject	pageShared;
	public GameObject	pageSharedLogo;
	public GameObject	pageWelcome;
	public GameObject 	pageWelcomeGames;
	public GameObject	pageEditor;
	public GameObject 	pageEditorScene;
	public GameObject	pageBrowse;
	public GameObject	pageBrowseGames;
	
	public PurchaseScreen	purchaseScreen;
	
	public Sidebar			sidebar;

	public GameLogo 		gameLogoTemplate;
	public SelectGame		gameButtonTemplate;
	public GameScrollTracker gameScrollTracker;
	/// <summary>
	/// Stays null until InitWelcomeGames runs, so a non-null list marks the carousel as built; the
	/// same list instance is handed to gameScrollTracker.gameLogos.
	/// </summary>
	private List<Transform> 	welcomeGameLogos;
	/// <summary>
	/// Both hold -1 when nothing is selected; opening Browse or Welcome resets them, and
	/// RefreshBrowseWindow expands details only for the model they name.
	/// </summary>
	private int				selectedGame = -1;
	private int				selectedModel = -1;

	
	
	public GameObject 		buttonSelectPlaceholderModelTemplate;
	/// <summary>
	/// Captured once in Start, because UpdateEditorIcons offsets the backgrounds from these saved
	/// positions on every rebuild, not from wherever they were last moved.
	/// </summary>
	private Vector3			selectPlaceholderTextureBackgroundPos = Vector3.zero;
	private Vector3			selectPlaceholderModelBackgroundPos = Vector3.zero;
	public UIScrollView		modelScrollView;
	public GameObject		modelScrollBar;

	private bool			resetOnUpdateModelBar = false;
	
	/// <summary>
	/// While true, Update scrolls the model bar every frame; UpdateEditorIcons sets it when the
	/// supported models exceed buttonModelLimit.
	/// </summary>
	private bool			scrollModelBar = false;
	private bool			resetOnUpdateTextureBar = false;
	/// <summary>
	/// Amount given to UIScrollView.Scroll on each frame while auto-scrolling.
	/// </summary>
	public float 			autoScrollSpeed = 0.05f;
	/// <summary>
	/// The model bar switches to the scrolling template when its button count is above this;
	/// buttonTextureLimit does the same for textures.
	/// </summary>
	public int				buttonModelLimit = 12;
	public int				buttonTextureLimit = 14;

	private bool			scrollTextureBar = false;
	public UIScrollView		textureScrollView;
	public GameObject		textureScrollBar;
	 
	public GameObject 		buttonSelectPlaceholderTemplate;
	public GameObject 		buttonSelectPlaceholderScrollModelTemplate;
	public UISprite			selectPlaceholderModelBackground;
	public UISprite			selectPlaceholderModelScrollBackground;
	public GameObject 		buttonSelectPlaceholderTextureTemplate;
	public GameObject 		buttonSelectPlaceholderScrollTextureTemplate;
	public UISprite			selectPlaceholderTextureBackground;
	public UISprite			selectPlaceholderTextureScrollBackground;
	public Texture2D		cutPlaceholderTexture;
	
	public Transform 		placeholderTools;
	/// <summary>
	/// Each list holds a single handle in the scene until UpdatePlaceholderTools first runs, which
	/// replaces it with four copies.
	/// </summary>
	public List<Transform> 	placeholderToolScale;
	public List<Transform> 	placeholderToolRotate;
	public Transform		placeholderToolReset;
	public GameObject		labelNotAllowEdit;
	public GameObject		buttonEditorPurchase;

	public GameObject 		browseGameTemplate;
	public UIScrollView		browseGamesScrollView;
	/// <summary>
	/// Game blocks made by the last RefreshBrowseWindow; that method destroys them all before
	/// building new ones.
	/// </summary>
	private List<GameObject> browseGames = new List<GameObject>();
	
	/// <summary>
	/// Filled in Start from purchaseScreen.childObjects; DisablePages deactivates each one.
	/// </summary>
	List<GameObject> pageObjects = new List<GameObject>();
	
	/// <summary>
	/// Both are in UIRoot units, not pixels; the width comes from the height and the device's
	/// aspect ratio.
	/// </summary>
	private float			screenHeight;
	private float			screenWidth;
	private ScreenType		currentScreen;
	
	public Shader[] extraShaders;	// Shaders are not always included when they should, we reference them here instead, just to be safe

	/// <summary>
	/// One open flag per entry of games.games, allocated in OpenBrowseScreen; RefreshBrowseWindow
	/// and BrowseGameToggleClose index it, so Browse must be opened before either runs.
	/// </summary>
	private bool[]			browseGameOpen;

	private MainController mainController;
	private NavigationController navigationController;
	private ServerController serverController;
	private ModelEditor modelEditor;
	private CameraController cameraController;
	private PushNotificationController pushNotificationController;
	public MoreGamesDialog moreGamesDialog;
	public TutorialScreen tutorial;

	public ShareDialog shareDialog, portraitShareDialog;
	
	public ScreenType GetCurrentScreen() 
	{ 
		return currentScreen;
	}

	public int GetSelectedGame() 
	{ 
		return selectedGame;
	}
	
	// Use this for initialization
	void Start ()
	{
		// Saved before any rebuild can move the backgrounds.
		selectPlaceholderTextureBackgroundPos = selectPlaceholderTextureBackground.transform.localPosition;
		selectPlaceholderModelBackgroundPos = selectPlaceholderModelBackground.transform.localPosition;
		
		pageObjects.AddRange(purchaseScreen.childObjects);

		// Width is scaled from the fixed UI height by the screen ratio: with manualHeight 768 on a
		// 1920x1080 screen, 768 / 1080 * 1920 gives about 1365.3 units.
		screenHeight = (FindObjectOfType(typeof(UIRoot)) as UIRoot).manualHeight;
		screenWidth = screenHeight / Screen.height * Screen.width;
		
		// Each controller is looked up on this same GameObject, so they must all be attached to
		// it.
		mainController = GetComponent<MainController>();
		navigationController = GetComponent<NavigationController>();
		modelEditor = GetComponent<ModelEditor>();
		cameraController = GetComponent<CameraController>();		
		pushNotificationController = GetComponent<PushNotificationController>();
		serverController = GetComponent<ServerController>();		
		
		// LoginController calls LoginCallback after each sign-in change.
		GetComponent<LoginController>().callBack += LoginCallback;

		pageShared.SetActive(true);
		// Templates stay hidden; every clone is activated on its own when it is made.
		buttonSelectPlaceholderTemplate.SetActive(false);
		buttonSelectPlaceholderScrollModelTemplate.SetActive(false);
		buttonSelectPlaceholderScrollTextureTemplate.SetActive(false);
		buttonSelectPlaceholderModelTemplate.SetActive(false);
		buttonSelectPlaceholderTextureTemplate.SetActive(false);
		browseGameTemplate.SetActive(false);
		
		sidebar.Show(false, 0.0f);
		
		// NGUI sends events that hit no widget to this object.
		UICamera.fallThrough = gameObject;

		// The tutorial stays hidden unless it reports that it should be shown.
		tutorial.gameObject.SetActive(tutorial.ShouldShow());
	}
	
	void Update()
	{
		// Each bar advances independently and only while its flag is set.
		autoScroll(ref scrollModelBar, modelScrollView, autoScrollSpeed);
		autoScroll(ref scrollTextureBar, textureScrollView, autoScrollSpeed);
	}
	
	/// <summary>
	/// The flag is passed by ref, so clearing it here clears the field; once the view leaves its
	/// bounds, scrolling stops until UpdateEditorIcons sets the flag again.
	/// </summary>
	void autoScroll(ref bool scroll, UIScrollView scrollView, float scrollSpeed)
	{
		if (scroll)
		{
			scrollView.Scroll(scrollSpeed);
			if (!scrollView.IsWithinBounds())
			{
				scroll = false;
				
			}
		}
	}
	
	/// <summary>
	/// Builds the welcome logos and game buttons in the order given by the list of project ids.
	/// Built-in games and published projects that have an id, icon, logo and data text are pooled,
	/// and each id in the list picks the first match; ids with no match are dropped. games.games is
	/// then replaced by this selection, so every game index used elsewhere refers to it.
	/// </summary>
	public void InitWelcomeGames(List<string> screen)
	{
		// The logos and buttons are built once, from templates destroyed below; a later login (a
		// sign-out logs in anew) keeps them.
		if (welcomeGameLogos != null)
			return;

		// List initial games, then overwrite by screen
		
		welcomeGameLogos = new List<Transform>();
		List<UISprite> gameButtons = new List<UISprite>();

		// The built-in games are copied into a list so that published projects can be added after
		// them.
		List<Games.Game> games_ = new List<Games.Game>();
		for (int i = 0; i < games.games.Length; i++)
		{
			games_.Add(games.games[i]);
		}
		
		// Add published projects
		foreach (ProjectData.Project project in mainController.projectData.Projects)
		{
			if (!string.IsNullOrEmpty(project.pId) && project.icon != null && project.logo != null && !string.IsNullOrEmpty(project.dataFileText))
			{
				Games.Game g = new Games.Game();
		        g.projectId = project.pId;
		        g.name = project.name;
		        g.logo = project.logo;
		        g.icon = project.icon;
				g.moreGamesBanner = false;
				games_.Add(g);
			}
		}		
			
		// A "0" entry is looked up as "-1"; the order of the list sets the order of the games.
		List<Games.Game> gameSelection = new List<Games.Game>();
		for (int i = 0; i < screen.Count; i++)
		{
			string pid = screen[i];
			if (pid == "0") { pid = "-1"; }
			Games.Game game = games_.Find(delegate(Games.Game g) {
                return g.projectId == pid;
            });
			
			if (game != null) gameSelection.Add(game);
		}
		// Replaces the shared game array, which gameScrollTracker, Browse and the editor all
		// index.
		this.games.games = gameSelection.ToArray();
		
		for (int i = 0; i < games.games.Length; i++)
		{
			GameLogo gameLogo = (Instantiate(gameLogoTemplate.gameObject) as GameObject).GetComponent<GameLogo>();
			
			gameLogo.name = "Game"+i;
			gameLogo.transform.parent = gameLogoTemplate.transform.parent;
			// Only the first logo starts selected; the others are placed one spacing step further
			// right each.
			gameLogo.transform.localPosition = Vector3.right * i * kGameLogoSpace;
			gameLogo.transform.localScale = gameLogoTemplate.transform.localScale;
			
			gameLogo.Init(gameScrollTracker, i, games.games[i]);
			gameLogo.Select( i == 0, -1);
			
			SelectGame gameButton = (Instantiate(gameButtonTemplate.gameObject) as GameObject).GetComponent<SelectGame>();
			
			gameButton.name = "Game"+i;
			gameButton.transform.parent = gameButtonTemplate.transform.parent;
			// Buttons are centered on the template, 95 apart: with 4 games the offsets are -142.5,
			// -47.5, 47.5 and 142.5.
			gameButton.transform.localPosition = gameButtonTemplate.transform.localPosition + Vector3.right * (i - (games.games.Length - 1)/2.0f) * 95.0f ;
			gameButton.transform.localScale = gameButtonTemplate.transform.localScale;
			
			gameButton.Init(i, games.games[i]);
			
			welcomeGameLogos.Add(gameLogo.transform);
			gameButtons.Add(gameButton.GetComponent<UISprite>());
		}
		
		// The templates are destroyed once every clone exists; later calls return early above.
		Destroy(gameLogoTemplate.gameObject);
		Destroy(gameButtonTemplate.gameObject);
		
		// The tracker is given the same lists it uses to scroll the logos and highlight the
		// buttons.
		gameScrollTracker.games = games;
		gameScrollTracker.gameLogos = welcomeGameLogos;
		gameScrollTracker.gameButtons = gameButtons;
	}
	
	/// <summary>
	/// DisablePages turns the camera controller and the model editor off, so they are turned back
	/// on only after it runs.
	/// </summary>
	void OpenPageEditor(string modelId)
	{
		currentScreen = ScreenType.Edit;
		Analytics.OpenScreen(currentScreen, modelId);
		
		DisablePages();
		
		pageSharedLogo.SetActive(true);
		pageEditor.SetActive(true);
		pageEditorScene.SetActive(true);
		
		cameraController.enabled = true;
		modelEditor.enabled = true;
	}
	
	/// <summary>
	/// Hides every page before purchaseScreen.Show, then turns the camera controller back on after
	/// DisablePages has switched it off.
	/// </summary>
	public void OpenPagePurchase(string projectId, string modelId, PurchaseData data)
	{
		currentScreen = ScreenType.Purchase;
		Analytics.OpenScreen(currentScreen, modelId);
		
		DisablePages();
		
		purchaseScreen.Show(projectId, modelId, data, modelEditor);
		
		cameraController.enabled = true; // for the print screen camera
	}
	
	/// <summary>
	/// Hides every page, the sidebar and the purchase screen and turns the camera controller and
	/// the model editor off; each Open method then enables only what its screen needs.
	/// </summary>
	void DisablePages()
	{
		foreach(GameObject pageObject in pageObjects)
		{
			pageObject.SetActive(false);
		}
		
		sidebar.Show(false);
	
		pageSharedLogo.SetActive(false);
		pageWelcome.SetActive(false);
		pageWelcomeGames.SetActive(false);
		
		pageEditor.SetActive(false);
		pageEditorScene.SetActive(false);
		
		pageBrowse.SetActive(false);
		pageBrowseGames.SetActive(false);
		
		purchaseScreen.gameObject.SetActive(false);
		
		cameraController.enabled = false;
		modelEditor.enabled = false;
	}

	#region Editor
	
	/// <summary>
	/// A banner entry opens the more-games dialog instead of the editor; any other game opens the
	/// editor on a new model.
	/// </summary>
	public void NewModel(int gameIndex)
	{
		if (games.games[gameIndex].moreGamesBanner)
		{
			moreGamesDialog.Show();
		}
		else
		{
			navigationController.OpenScreen(ScreenType.Edit, games.games[gameIndex].projectId, NavigationController.kModelIdNewModel, false);
		}
	}
	
	/// <summary>
	/// Destroys every sibling of the template except the template and the objects in excludes; with
	/// null excludes only the template is kept. Unity defers Destroy to the end of the frame, so
	/// destroying children while looping over the parent does not disturb the loop.
	/// </summary>
	static void DeleteOldClonedButtons(GameObject template, List<GameObject> excludes)
	{
		foreach (Transform t in template.transform.parent)
		{
			if (t != template.transform && (excludes == null || !excludes.Contains(t.gameObject)))
				Destroy(t.gameObject);
		}
	}
	
	/// <summary>
	/// Rebuilds the editor bars for ModelEditor's current state. The placeholder row and the
	/// texture grid are always rebuilt; the model grid is rebuilt only when modelPlaceholderChange
	/// is true, and otherwise only its highlight is updated.
	/// </summary>
	public void UpdateEditorIcons(bool modelPlaceholderChange)
	{
		DeleteOldClonedButtons(buttonSelectPlaceholderTemplate, null);
		
		if (modelPlaceholderChange)
		{
			// The model backgrounds, the scroll view and the scroll bar share the template's
			// parent, so they are excluded from deletion.
			DeleteOldClonedButtons(buttonSelectPlaceholderModelTemplate, new List<GameObject>(new GameObject[] { selectPlaceholderModelBackground.gameObject, selectPlaceholderModelScrollBackground.gameObject, modelScrollView.gameObject, modelScrollBar }));
			DeleteOldClonedButtons(buttonSelectPlaceholderScrollModelTemplate, new List<GameObject>(new GameObject[] { }));
		}
		DeleteOldClonedButtons(buttonSelectPlaceholderTextureTemplate, new List<GameObject>(new GameObject[] { selectPlaceholderTextureBackground.gameObject, selectPlaceholderTextureScrollBackground.gameObject, textureScrollView.gameObject, textureScrollBar }));
		DeleteOldClonedButtons(buttonSelectPlaceholderScrollTextureTemplate, new List<GameObject>(new GameObject[] { }));
		
		if (modelPlaceholderChange)
		{
			selectPlaceholderModelScrollBackground.gameObject.SetActive(false);
			selectPlaceholderModelBackground.gameObject.SetActive(false);
		}

		selectPlaceholderTextureBackground.gameObject.SetActive(false);
		selectPlaceholderTextureScrollBackground.gameObject.SetActive(false);
		
		// When editing is not allowed, only the label is shown and no bar is built, but the tool
		// icons are still refreshed at the end.
		bool allowEdit = modelEditor.GetAllowEdit();
		labelNotAllowEdit.SetActive(!allowEdit);
		buttonEditorPurchase.SetActive(allowEdit);
		
		// Hidden here and shown again only if the selected model needs a scrolling texture grid.
		textureScrollBar.SetActive(false);

		if (allowEdit)
		{
			List<GameObject> placeholderButtonsInRow = new List<GameObject>();
			int placeholderIndex = modelEditor.GetSelectedPlaceholder();
			GameData gameData = modelEditor.GetGameData();
			List<ModelEditor.Placeholder> placeholders = modelEditor.GetPlaceholders();
			// HiddenModel placeholders are skipped before the selection check, so selecting one
			// builds neither a row button nor any grid.
			for (int i = 0; i < placeholders.Count; i++)
			{
				if (placeholders[i].placeholderData.tagData.type == GameData.PlaceholderType.HiddenModel)
				{
					continue;
				}
				
				ModelEditor.Placeholder placeholder = placeholders[i];
				bool selected = i == placeholderIndex;
				
				// modelCount counts the models this placeholder supports; textureCount adds up
				// their textures.
				int modelCount = 0;
				int textureCount = 0;
				for (int j = 0; j < gameData.models.Count; j++)
				{
					GameData.Model m = gameData.models[j];

					if (!placeholder.placeholderData.IsModelSupported(m))
					{
						continue;
					}
					
					textureCount += m.textures.Count;
					modelCount++;
				}
				
				// A cuttable tag adds one extra slot for the cut option.
				if (gameData.tags[placeholder.placeholderData.tag].cuttable)
				{
					modelCount++;
				}
				
				
				// A row button is made only when there is a real choice: one model with one
				// texture gives none, one model with three textures gives one, and a cuttable tag
				// with one model gives modelCount 2 and so a button.
				if (modelCount > 1 || (modelCount == 1 && textureCount > 1))
				{			
					GameObject buttonSelectPlaceholder = Instantiate(buttonSelectPlaceholderTemplate) as GameObject;
					buttonSelectPlaceholder.SetActive(true);
					buttonSelectPlaceholder.transform.parent = buttonSelectPlaceholderTemplate.transform.parent;
					buttonSelectPlaceholder.transform.localScale = buttonSelectPlaceholderTemplate.transform.localScale;
				
					// Empty means no model is assigned (index below 0) or the assigned model is
					// marked emptyModel; the Plus mark and the placeholder's generic icon are then
					// shown.
					bool empty = placeholder.index < 0 || gameData.models[placeholder.index].emptyModel;
					buttonSelectPlaceholder.transform.Find("Plus").gameObject.SetActive(empty);
				
					ButtonSelectPlaceholder buttonScript = buttonSelectPlaceholder.GetComponent<ButtonSelectPlaceholder>();
					// Stores i, an index into the full placeholder list, hidden entries included.
					buttonScript.placeholderIndex = i;
					Texture2D icon = empty ? gameData.GetPlaceholderIcon(placeholder.placeholderData) : gameData.models[placeholder.index].icon;
					UpdateButton(buttonSelectPlaceholder, i == placeholderIndex, icon, string.Empty);
				
					placeholderButtonsInRow.Add(buttonSelectPlaceholder);
				}
				
				if (selected)
				{
					if (modelPlaceholderChange)
					{
						int buttonIndex = 0;
						
						GameObject buttonTemplate;
						// More supported models than buttonModelLimit switches to the scrolling
						// template and starts the auto-scroll in Update.
						if (modelCount > buttonModelLimit) 
						{
							scrollModelBar = true;
							modelScrollBar.SetActive(true);
							modelScrollView.gameObject.SetActive(true);
							
							buttonTemplate = buttonSelectPlaceholderScrollModelTemplate;						}
						else 
						{
							scrollModelBar = false;
							modelScrollBar.SetActive(false);
							modelScrollView.gameObject.SetActive(false);
							
							buttonTemplate = buttonSelectPlaceholderModelTemplate;
						}
						
						modelScrollView.ResetPositionToEnd();
	
						// Counts the supported models again; with the cut slot added below, count
						// ends equal to modelCount.
						int count = 0;
						for (int j = 0; j < gameData.models.Count; j++)
						{
							GameData.Model m = gameData.models[j];
							
							if (!placeholder.placeholderData.IsModelSupported(m))
							{
								continue;
							}
							
							count++;
						}
						
						// The cut button is added first, with model index -1, so it takes slot 0;
						// since AddModelButton highlights the button whose index equals
						// placeholder.index, it is highlighted when no model is assigned.
						if (gameData.tags[placeholder.placeholderData.tag].cuttable)
						{
							count++;
							if (!scrollModelBar)
							{								AddModelButton(buttonTemplate, ref buttonIndex, Mathf.CeilToInt((float)count / 2),  90.0f, placeholder.index, i, -1, cutPlaceholderTexture);							}
							else
							{
								// The scrolling layout passes 0 rows, so the grid gets no vertical
								// centering offset.
								AddModelButton(buttonTemplate, ref buttonIndex, 0,  90.0f, placeholder.index, i, -1, cutPlaceholderTexture);
							}
						}
						// One button per supported model; j is the index into gameData.models that
						// the button reports back.
						for (int j = 0; j < gameData.models.Count; j++)
						{
							GameData.Model m = gameData.models[j];
							
							if (!placeholder.placeholderData.IsModelSupported(m))
							{
								continue;
							}
							
							if (!scrollModelBar)
							{								
								
								AddModelButton(buttonTemplate, ref buttonIndex, Mathf.CeilToInt((float)count / 2),  90.0f, placeholder.index, i, j, m.icon);							}
							else
							{
								AddModelButton(buttonTemplate, ref buttonIndex, 0,  90.0f, placeholder.index, i, j, m.icon);
							}
						}
						
						if (!scrollModelBar)
						{								
							selectPlaceholderModelBackground.gameObject.SetActive(true);
							selectPlaceholderModelScrollBackground.gameObject.SetActive(false);
							// The background rises 45 units for each row beyond the first: count 5
							// gives 3 rows and a rise of 90.
							selectPlaceholderModelBackground.gameObject.transform.localPosition = selectPlaceholderModelBackgroundPos + new Vector3(0.0f, 45.0f * (Mathf.CeilToInt((float)count / 2) - 1), 0.0f);
							
							// Two columns when there is more than one button: 12 + 90 * 2.85 =
							// 268.5, cut to 268; a single button gives 178.
							selectPlaceholderModelBackground.width =  (int)(12.0f + 90.0f * (buttonIndex > 1 ? 2.85f : 1.85f));
	
							// Integer division counts rows: 5 buttons give (5 + 1) / 2 = 3 rows
							// and a height of 12 + 270 = 282.
							selectPlaceholderModelBackground.height =(int)(12.0f +  90.0f * Mathf.Max(1, (buttonIndex + 1) / 2));
						}
						else
						{
							selectPlaceholderModelBackground.gameObject.SetActive(false);
							selectPlaceholderModelScrollBackground.gameObject.SetActive(true);
							selectPlaceholderModelScrollBackground.width = (int)(12.0f + 90.0f * (buttonIndex > 1 ? 2.85f : 1.85f));
							float addButtonIndex = ((buttonIndex <= buttonModelLimit  && buttonIndex % 2 == 0) ? -1.0f : 0.0f);
							// Beyond the limit the height is held near the limit: with
							// buttonModelLimit 12 and 20 buttons, (0 + 11.75 + 1) / 2 = 6.375 and
							// the height is 12 + 573.75, cut to 585.
							selectPlaceholderModelScrollBackground.height = (int)(12.0f +  90.0f * Mathf.Max(1f, (addButtonIndex + (buttonIndex > buttonModelLimit ? (buttonModelLimit - 0.25f) : buttonIndex) + 1.0f) / 2.0f));
						}
					}
					else
					{
						// Without a rebuild, the existing buttons are re-highlighted in whichever
						// layout, scrolling or plain, is active.
						if (modelScrollView.gameObject.activeSelf)
							UpdateAllModelButtonsSelection(buttonSelectPlaceholderScrollModelTemplate, placeholder.index);
						else
							UpdateAllModelButtonsSelection(buttonSelectPlaceholderModelTemplate, placeholder.index);
					}
					
					// Stays 0 when no texture grid is built, which hides the texture bar further
					// down.
					int buttonTextureIndex = 0;
					
					
					
					// A texture grid is built only when a model is assigned, it has texture data,
					// and the model has more than one texture.
					if (placeholder.index >= 0 && placeholder.assignedTextureData != null && gameData.models[placeholder.index].textures.Count > 1)
					{
						GameObject buttonTextureTemplate;
						if (gameData.models[placeholder.index].textures.Count > buttonTextureLimit) 
						{
							scrollTextureBar = true;
							textureScrollBar.SetActive(true);
							textureScrollView.gameObject.SetActive(true);
							
							buttonTextureTemplate = buttonSelectPlaceholderScrollTextureTemplate;						}
						else 
						{
							scrollTextureBar = false;
							textureScrollBar.SetActive(false);
							textureScrollView.gameObject.SetActive(false);
							
							buttonTextureTemplate = buttonSelectPlaceholderTextureTemplate;
						}
						
						textureScrollView.ResetPositionToEnd();
						
						
						for (int j = 0; j < gameData.models[placeholder.index].textures.Count; j++)
						{
							GameData.TextureData t = gameData.models[placeholder.index].textures[j];
							
							if (!scrollTextureBar)
							{
								// The plain layout centers two columns vertically: 5 textures give
								// ceil(5 / 2) = 3 rows.
								int rows = (int) Mathf.Ceil((float)gameData.models[placeholder.index].textures.Count / 2);
								AddTextureButton(buttonTextureTemplate, ref buttonTextureIndex, 90.0f, rows, placeholder.assignedTextureData.name, i, t.name, t.icon);							}
							else
							{
								AddTextureButton(buttonTextureTemplate, ref buttonTextureIndex, 90.0f, 0, placeholder.assignedTextureData.name, i, t.name, t.icon);
							}
						}
						
						// Both backgrounds are hidden first, and then the one matching the chosen
						// layout is shown again.
						selectPlaceholderTextureScrollBackground.gameObject.SetActive(false);
						selectPlaceholderTextureBackground.gameObject.SetActive(false);
						
						if (!scrollTextureBar)
						{
							
							if (buttonTextureIndex > 0)
							{
								selectPlaceholderTextureBackground.gameObject.SetActive(true);
								
								selectPlaceholderTextureBackground.gameObject.transform.localPosition = selectPlaceholderTextureBackgroundPos + new Vector3(0.0f, 45.0f * (Mathf.CeilToInt((float)gameData.models[placeholder.index].textures.Count / 2) - 1), 0.0f);
								
								selectPlaceholderTextureBackground.width = (int)(12.0f + 90.0f * (buttonTextureIndex > 1 ? 2.85f : 1.85f));
								 
								// Same row arithmetic as the model background: 4 buttons give (4 +
								// 1) / 2 = 2 rows and a height of 192.
								selectPlaceholderTextureBackground.height = (int)(12.0f + 90.0f * Mathf.Max(1, (buttonTextureIndex + 1) / 2));
							}
						}
						else
						{
							selectPlaceholderTextureScrollBackground.gameObject.SetActive(true);
							selectPlaceholderTextureScrollBackground.width = (int)(12.0f + 90.0f * (buttonTextureIndex > 1 ? 2.85f : 1.85f));
							
							float addButtonIndex = ((buttonTextureIndex <= buttonTextureLimit  && buttonTextureIndex % 2 == 0) ? -1.0f : 0.0f);
							selectPlaceholderTextureScrollBackground.height = (int)(12.0f + 90.0f * Mathf.Max(1f, (addButtonIndex + (buttonTextureIndex > buttonTextureLimit ? (buttonTextureLimit - 0.25f) : buttonTextureIndex) + 1.0f) / 2.0f));
						}
					}
					
					// Hides the whole texture bar whenever no texture button was added.
					buttonSelectPlaceholderTextureTemplate.transform.parent.gameObject.SetActive(buttonTextureIndex > 0);
				}
			}
			
			// The model bar's parent is shown whenever any placeholder is selected.
			buttonSelectPlaceholderModelTemplate.transform.parent.gameObject.SetActive(placeholderIndex >= 0);
	
			for (int i = 0; i < placeholderButtonsInRow.Count; i++)
			{
				// Row buttons are centered 90 apart: 3 buttons land at -90, 0 and 90.
				placeholderButtonsInRow[i].transform.localPosition = buttonSelectPlaceholderTemplate.transform.localPosition + Vector3.right * ( i - (placeholderButtonsInRow.Count - 1) * 0.5f) * 90.0f;
			}
		}
		
		// Runs last and regardless of allowEdit, so the handles follow the new selection.
		UpdateToolIcons();
	}

	/// <summary>
	/// A texture named with the "color:" prefix passes the rest of its name, for example "red" from
	/// "color:red", to UpdateButton, which uses it as a tint only on the "icon-base" icon; the
	/// button is highlighted when its name equals the placeholder's assigned texture name.
	/// </summary>
	void AddTextureButton(GameObject buttonPrefab, ref int buttonIndex, float buttonDistance, int rows, string selectedTextureName, int placeholderIndex, string textureName, Texture2D textureIcon)
	{
		GameObject button = Instantiate(buttonPrefab) as GameObject;
		button.SetActive(true);
		UpdateButton(button, textureName == selectedTextureName, textureIcon, textureName.StartsWith("color:") ? textureName.Substring(6) : textureName);
		
		ButtonSelectPlaceholderTexture buttonScript = button.GetComponent<ButtonSelectPlaceholderTexture>();
		buttonScript.placeholderIndex = placeholderIndex;
		buttonScript.textureName = textureName;
		
		PositionTextureButton(buttonPrefab, ref buttonIndex, buttonDistance, rows, button.transform);
	}

	/// <summary>
	/// Lays buttons out in two columns, left to right and then downward, and increments buttonIndex
	/// through ref. rowOffset lifts the grid by half a spacing for each row beyond the first: with
	/// 3 rows and spacing 90, button 4 lands at (0, -180 + 90) = (0, -90).
	/// </summary>
	void PositionTextureButton(GameObject buttonPrefab, ref int buttonIndex, float buttonDistance, int rows, Transform button)
	{
		float rowOffset = rows > 1 ? buttonDistance / 2.0f * (rows - 1) : 0.0f;

		button.parent = buttonPrefab.transform.parent;
		button.localPosition = buttonPrefab.transform.localPosition + new Vector3(buttonIndex % 2, -(buttonIndex / 2), 0.0f) * buttonDistance + new Vector3(0.0f, rowOffset, 0.0f);
		button.localScale = buttonPrefab.transform.localScale;
		buttonIndex++;
	}

	/// <summary>
	/// Model index -1 marks the cut button; a button is highlighted when its model index equals
	/// selectedModelIndex.
	/// </summary>
	void AddModelButton(GameObject buttonTemplate, ref int buttonIndex, int rows, float buttonDistance, int selectedModelIndex, int placeholderIndex, int modelIndex, Texture2D modelIcon)
	{
		GameObject button = Instantiate(buttonTemplate) as GameObject;
		button.SetActive(true);
		UpdateButton(button, modelIndex == selectedModelIndex, modelIcon, string.Empty);
		
		ButtonSelectPlaceholderModel buttonScript = button.GetComponent<ButtonSelectPlaceholderModel>();
		buttonScript.placeholderIndex = placeholderIndex;
		buttonScript.modelIndex = modelIndex;
		
		PositionModelButton(buttonTemplate, ref buttonIndex, buttonDistance, rows, button.transform);
	}

	/// <summary>
	/// Same grid as PositionTextureButton, but the second column goes to the left of the template
	/// (x = -(buttonIndex % 2)).
	/// </summary>
	void PositionModelButton(GameObject buttonTemplate, ref int buttonIndex, float buttonDistance, int rows, Transform button)
	{
		float rowOffset = rows > 1 ? buttonDistance / 2.0f * (rows - 1) : 0.0f;

		button.parent = buttonTemplate.transform.parent;
		button.localPosition = buttonTemplate.transform.localPosition + new Vector3(-(buttonIndex % 2), -(buttonIndex / 2), 0.0f) * buttonDistance + new Vector3(0.0f, rowOffset, 0.0f);
		button.localScale = buttonTemplate.transform.localScale;
		buttonIndex++;
	}
	
	/// <summary>
	/// Model and row buttons pass an empty color, so only texture buttons can be tinted, and only
	/// when their icon is named "icon-base".
	/// </summary>
	static void UpdateButton(GameObject button, bool selected, Texture2D icon, string color)
	{
		UpdateButtonSelection(button, selected);

		UITexture texture = button.transform.Find("Icon").GetComponent<UITexture>();

		texture.mainTexture = icon;
		if (!string.IsNullOrEmpty(color) && icon.name.Equals("icon-base"))
		{
			texture.color = ModelEditor.Placeholder.GetColorByName(color);
		}
	}
	
	/// <summary>
	/// Scans every sibling that carries a model button script and highlights only the one whose
	/// modelIndex equals pIndex.
	/// </summary>
	static void UpdateAllModelButtonsSelection(GameObject template, int pIndex)
	{
		foreach (Transform t in template.transform.parent)
		{
			ButtonSelectPlaceholderModel s = t.GetComponent<ButtonSelectPlaceholderModel>();
			if (s != null)
				UpdateButtonSelection(t.gameObject, s.modelIndex == pIndex);
		}
	}
	
	static void UpdateAllTextureButtonsSelection(GameObject template, string name)
	{
		foreach (Transform t in template.transform.parent)
		{
			ButtonSelectPlaceholderTexture s = t.GetComponent<ButtonSelectPlaceholderTexture>();
			if (s != null)
				UpdateButtonSelection(t.gameObject, s.textureName == name);
		}
	}
	
	static void UpdateButtonSelection(GameObject button, bool selected)
	{
		button.GetComponent<UISprite>().spriteName = GetGameButtonSprite(selected);
	}

	public static string GetGameButtonSprite(bool active)
	{
		return GetButtonSprite("GameIcon", active);
	}

	/// <summary>
	/// For example ("GameIcon", true) gives "GameIconSelected" and false gives
	/// "GameIconBackground".
	/// </summary>
	public static string GetButtonSprite(string name, bool active)
	{
		return name + (active ? "Selected" : "Background");
	}

	public void SelectPlaceholder(int placeholderIndex)
	{
		// Changing the placeholder changes which models apply, so the model grid is rebuilt as
		// well.
		modelEditor.SetSelectedPlaceholder(placeholderIndex);
		
		UpdateEditorIcons(true);
	}
	
	/// <summary>
	/// Ignores new picks while a part is loading and picks of the model already assigned. Before
	/// loading a real model, every placeholder tag listed as conflicting with this one that is
	/// present has its first matching placeholder cleared to -1; the bundles are then loaded by the
	/// coroutine.
	/// </summary>
	public void SelectPlaceholderModel(int placeholderIndex, int modelIndex)
	{
		
		if (_loadingPart)
		{
			return;
		}
		
		List<ModelEditor.Placeholder> placeholders = modelEditor.GetPlaceholders();
		
		if (placeholderIndex < placeholders.Count && placeholders[placeholderIndex].index == modelIndex)
		{
			return;
		}
			
		GameData gameData = modelEditor.GetGameData();
		if (modelIndex != -1)
		{
			ModelEditor.Placeholder placeholder = placeholders[placeholderIndex];
			
			// Check if model is incompatible with existing models here (Better here, so that it only affects the ui and not the api calls
			foreach (string conflictingTag in gameData.tags[placeholder.placeholderData.tag].conflictingTags)
			{
				if (placeholders.Exists(pl => pl.placeholderData.tag == conflictingTag))
				{
					modelEditor.SelectPlaceholderModel(placeholders.FindIndex(pl => pl.placeholderData.tag == conflictingTag), -1);
				}
			}
		}
		
		Debug.Log("loading part");
		// Set before the coroutine starts, so a second pick arriving during the download is
		// dropped.
		_loadingPart = true;
			
		StartCoroutine(SelectPlaceholderModelAsync(placeholderIndex, modelIndex, gameData));
	}
	
	/// <summary>
	/// Downloads the bundles of a model that is not yet loaded. If a bundle is still missing
	/// afterwards, the selection is dropped and the bars are rebuilt for the placeholder left
	/// selected; the icons are refreshed and the loading flag is cleared in every case.
	/// </summary>
	public IEnumerator SelectPlaceholderModelAsync(int placeholderIndex, int modelIndex, GameData gameData)
	{
		// Stays true when the model is already loaded or when the placeholder is being cleared
		// (-1), so those cases apply at once without waiting.
		bool loaded = true;
		if (modelIndex != -1 && !gameData.models[modelIndex].isLoaded)
		{
			foreach (KeyValuePair<string, int> bundle in gameData.models[modelIndex].GetBundlesToLoad())
			{
				// Bundles are downloaded one after another, and the loop stops at the first that
				// is still missing afterwards.
				yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(bundle.Key, bundle.Value));
				if (AssetBundleManager.getAssetBundle(bundle.Key, bundle.Value) == null)
				{
					loaded = false;
					break;
				}
			}
		}
		
		if (loaded)
		{
			modelEditor.SelectPlaceholderModel(placeholderIndex, modelIndex);
		}
		// On success the model grid is kept and only re-highlighted (false); a failed load passes
		// true and so rebuilds it.
		UpdateEditorIcons(!loaded);
	
		_loadingPart = false;
		
		Debug.Log("loading done");
	}
	
	/// <summary>
	/// Only the highlight changes, in whichever texture layout is visible; the grid itself is not
	/// rebuilt.
	/// </summary>
	public void SelectPlaceholderTexture(int placeholderIndex, string textureName)
	{
		modelEditor.SelectPlaceholderTexture(placeholderIndex, textureName);
		
		if (selectPlaceholderTextureScrollBackground.gameObject.activeSelf)
			UpdateAllTextureButtonsSelection(buttonSelectPlaceholderScrollTextureTemplate, textureName);
		else
			UpdateAllTextureButtonsSelection(buttonSelectPlaceholderTextureTemplate, textureName);
	}

	public void SelectTool(ModelEditor.Tool tool)
	{
		// Picking the tool that is already active switches back to CameraRotate.
		modelEditor.SetSelectedTool(tool == modelEditor.GetSelectedTool() ? ModelEditor.Tool.CameraRotate : tool);
		
		UpdateToolIcons();
	}

	void UpdateToolIcons()
	{
		// Handles are shown only when editing is allowed, a placeholder is selected, it holds a
		// model, and it supports Rotate or Scale.
		placeholderTools.gameObject.SetActive(
			   modelEditor.GetAllowEdit()
			&& modelEditor.GetSelectedPlaceholder() >= 0
			&& modelEditor.GetSelectedPlaceholderObject().index >= 0 
			&& (modelEditor.IsSupportedBySelectedPlaceholder(ModelEditor.Tool.Rotate) || modelEditor.IsSupportedBySelectedPlaceholder(ModelEditor.Tool.Scale)));

		UpdateToolHandles(modelEditor, placeholderToolScale, ModelEditor.Tool.Scale);
		UpdateToolHandles(modelEditor, placeholderToolRotate, ModelEditor.Tool.Rotate);
	}
	
	static void UpdateToolHandles(ModelEditor modelEditor, List<Transform> tools, ModelEditor.Tool tool)
	{
		bool enabled = modelEditor.IsSupportedBySelectedPlaceholder(tool);
		bool selected = tool == modelEditor.GetSelectedTool();
		// Names follow "Handle" + tool + state, for example "HandleScaleDisabled",
		// "HandleRotateActive" or plain "HandleScale".
		string spriteName = "Handle" + tool.ToString() + (!enabled ? "Disabled" : (selected ? "Active" : string.Empty));
		foreach (Transform t in tools)
		{
			t.GetComponent<UISprite>().spriteName = spriteName;
			t.GetComponent<ButtonSelectTool>().enabled = enabled;
			// Unsupported handles are hidden as well as disabled.
			t.gameObject.SetActive(enabled);
		}
	}

	#endregion Editor
	
	#region 3D
	
	public void Print3D()
	{
		Analytics.EditorPurchase();	
		// The purchase camera is aligned first, and then the placeholder is deselected so that no
		// selection marks remain before the purchase screen opens.
		modelEditor.OrientCamera(purchaseScreen.modelViewCamera.transform);
		modelEditor.SetSelectedPlaceholder(-1);
		navigationController.OpenScreen(ScreenType.Purchase, null, null, false);
	}
		
	public void GetEditModelFOML(out string projectId, out string modelId, out string foml, out byte[] imageBytes)
	{
		if (!pageEditor.activeSelf)
		{
			// Only logs the error; the call still goes through to ModelEditor.
			Debug.LogError("This should not be called if we're not in Edit mode");
		}
		
		modelEditor.GetFOML(out projectId, out modelId, out foml, out imageBytes);
	}
	#endregion 3D
	
	#region Browse
	
	/// <summary>
	/// Destroys all game blocks and rebuilds them from data, stacking them downward by totalScroll.
	/// Each open game lays its models in rows of floor(screenWidth / 320); a row's height is 330
	/// plus the largest extra spacing needed by details and buttons in that row. When
	/// scrollToSelectedModel is set, the view is moved so the selected model's row is at the top.
	/// </summary>
	void RefreshBrowseWindow(BrowseData data, bool scrollToSelectedModel)
	{
		foreach (GameObject browseGame in browseGames)
		{
			GameObject.Destroy(browseGame);
		}
		browseGames.Clear();
		
		float modelScroll = 0.0f;
		float totalScroll = 0.0f;
		
		for (int gameIndex = 0; gameIndex < games.games.Length; gameIndex++)
		{
			Games.Game game = games.games[gameIndex];
			
			if (game.moreGamesBanner)
				continue;
			
			GameObject browseGame = Instantiate(browseGameTemplate) as GameObject;
			browseGame.SetActive(true);
			browseGame.transform.parent = browseGameTemplate.transform.parent;
			browseGame.transform.localPosition = browseGameTemplate.transform.localPosition + Vector3.down * totalScroll;
			browseGame.transform.localScale = browseGameTemplate.transform.localScale;
			
			browseGame.transform.Find("LabelName").GetComponent<UILabel>().text = game.name;
			browseGame.transform.Find("Logo/Icon").GetComponent<UITexture>().mainTexture = game.icon;
			browseGame.transform.Find("Top").GetComponent<ButtonCollapseGame>().gameIndex = gameIndex;
			
			GameObject browseModel = browseGame.transform.Find("Model").gameObject;

			float gameModelScroll = 0.0f;
			Transform bottom = browseGame.transform.Find("Bottom");
			Vector2 modelSpacing = new Vector2(320.0f, 330.0f);
			// Closed games get no model slots, so their block is only the header height.
			if (browseGameOpen[gameIndex])
			{
				// With screenWidth 1365.3 this gives floor(1365.3 / 320) = 4 models per row.
				int modelXCount = Mathf.FloorToInt(screenWidth / modelSpacing.x);
				
				List<BrowseData.Model> models;
				if (data.projects.TryGetValue(game.projectId, out models))
				{
					float renderingSlotOffset = 0.0f;
					for (int modelIndex = 0; modelIndex < models.Count; modelIndex++)
					{
						// Starting a new row adds the previous row's height, including its extra
						// spacing, and resets that spacing.
						if (modelIndex > 0 && modelIndex % modelXCount == 0)
						{
							gameModelScroll += modelSpacing.y + renderingSlotOffset;
							renderingSlotOffset = 0.0f;
						}
						
						BrowseData.Model model = models[modelIndex];
						
						GameObject browseModelImage = Instantiate(browseModel) as GameObject;
						browseModelImage.transform.parent = browseModel.transform.parent;
						Vector3 position = browseModel.transform.localPosition;
						position.x = 0.0f;
						// Columns are centered on x = 0, 320 apart: with 4 per row they sit at
						// -480, -160, 160 and 480.
						position += Vector3.right * ((modelIndex % modelXCount - (modelXCount - 1)/2.0f) * modelSpacing.x) + Vector3.down * gameModelScroll;
						browseModelImage.transform.localPosition = position;
						browseModelImage.transform.localScale = browseModel.transform.localScale;
						
						Transform renderingSlot = browseModelImage.transform.Find("Thumb"); 
						renderingSlot.GetComponent<UITexture>().mainTexture = model.thumb;
						
						Transform labelStatus = browseModelImage.transform.Find("LabelStatus");
						labelStatus.GetComponent<UILabel>().text = model.statusText;
						
						Transform statusIcon = labelStatus.Find("StatusIcon");
						// The value "none" hides the icon; any other value selects a sprite named
						// "Status" followed by DataParser.CapitalizeFirstLetter of that value.
						statusIcon.gameObject.SetActive(model.statusIcon != "none");
						if (statusIcon.gameObject.activeSelf)
						{
							statusIcon.GetComponent<UISprite>().spriteName = "Status" + DataParser.CapitalizeFirstLetter(model.statusIcon);
						}
						
						
						bool isNewButton = model.IsAddModelSlot();
						
						ButtonEditModel editButton = browseModelImage.transform.Find("Button1EditModel").GetComponent<ButtonEditModel>();
						editButton.Init(gameIndex, modelIndex, isNewButton, model.allowEdit);
						
						ButtonPurchaseModel purchaseButton = browseModelImage.transform.Find("Button2PurchaseModel").GetComponent<ButtonPurchaseModel>();
						purchaseButton.Init(gameIndex, modelIndex);

						ButtonDeleteModel deleteButton = browseModelImage.transform.Find("Button3DeleteModel").GetComponent<ButtonDeleteModel>();
						deleteButton.Init(gameIndex, modelIndex);
						
						ButtonSelectBrowseModel selectModelButton = renderingSlot.GetComponent<ButtonSelectBrowseModel>();
						selectModelButton.gameIndex = gameIndex;
						selectModelButton.modelIndex = modelIndex;
						
						GameObject labelKeys = browseModelImage.transform.Find("LabelDetailTextKeys").gameObject;
						GameObject labelValues = browseModelImage.transform.Find("LabelDetailTextValues").gameObject;
						
						float collapseSpacing = 0.0f;
						// Only the selected model shows detail lines and a delete button, and only
						// it sets the scroll target.
						bool isModelSelected = gameIndex == selectedGame && modelIndex == selectedModel; 
						if (isModelSelected)
						{
							modelScroll = totalScroll + gameModelScroll;
							
							for (int detailIndex = 0; detailIndex < model.detailedText.Count; detailIndex++)
							{
								KeyValuePair<string, string> detail = model.detailedText[detailIndex];
								
								// Key and value labels start at the same offset, so each detail
								// line takes the height of its taller label and both columns stay
								// aligned.
								collapseSpacing = Mathf.Max(AddDetailText(labelKeys, detail.Key, collapseSpacing), AddDetailText(labelValues, detail.Value, collapseSpacing));
							}
							
							if (collapseSpacing > 0.0f)
							{						
								// The edit button is pushed below the detail lines.
								editButton.transform.localPosition += Vector3.down * collapseSpacing;
							}
						}
						
						editButton.gameObject.SetActive(true);
						purchaseButton.gameObject.SetActive(!isNewButton && model.allowPurcase);
						deleteButton.gameObject.SetActive(!isNewButton && model.allowDelete && isModelSelected);
						
						if (!isNewButton)
						{
							// Visible buttons are stacked 50 apart under the edit button, and each
							// extra one adds 50 to the spacing: with purchase and delete both
							// shown they sit at -50 and -100 and the spacing grows by 100.
							float buttonOffset = 0.0f;
							if (editButton.gameObject.activeSelf)
							{
								buttonOffset += 50.0f;
							}
							if (purchaseButton.gameObject.activeSelf)
							{
								purchaseButton.transform.localPosition = editButton.transform.localPosition + Vector3.down * buttonOffset;
								
								collapseSpacing += 50.0f;
								
								buttonOffset += 50.0f;
							}
							if (deleteButton.gameObject.activeSelf)
							{
								deleteButton.transform.localPosition = editButton.transform.localPosition + Vector3.down * buttonOffset;
								
								collapseSpacing += 50.0f;
							}
						}
						
						renderingSlotOffset = Mathf.Max(renderingSlotOffset, collapseSpacing);
						
						
						// The detail templates are removed from this slot only after all their
						// clones have been made.
						GameObject.Destroy(labelKeys);
						GameObject.Destroy(labelValues);
						
					}
					
					
					// Adds the height of the last row, which the loop does not close.
					gameModelScroll += modelSpacing.y + renderingSlotOffset;
				}
				
				// An open game keeps at least one row of height, even with no models or no entry
				// in data.
				gameModelScroll = Mathf.Max(gameModelScroll, modelSpacing.y);
			}
			else
			{
				bottom.gameObject.SetActive(false);
			}
			
			
			// The bottom bar moves down by every row after the first: two plain rows move it 330
			// further.
			bottom.localPosition += Vector3.down * (gameModelScroll - modelSpacing.y);
			
			// The model template inside this clone is destroyed once all its copies exist.
			GameObject.Destroy(browseModel);
			
			
			// Each block is 160 units of header plus its model rows.
			float gameScroll = 160.0f + gameModelScroll;
			BoxCollider bottomCollider = bottom.GetComponent<BoxCollider>();
			Vector3 scaleAdjust = Vector3.up * (gameScroll - bottomCollider.size.y);
			// Shifting the center by half of the growth keeps the collider's lower edge fixed and
			// extends it upward: size.y 200 and a block of 490 give a growth of 290, a center
			// shift of 145 and a height of 490.
			bottomCollider.center = (bottomCollider.center + scaleAdjust / 2.0f);
			Vector3 scale = (bottomCollider.size / 2.0f + scaleAdjust / 2.0f); 
			// The collider spans the whole UI width.
			scale.x = screenWidth / 2.0f;
			bottomCollider.size = scale * 2.0f;
			
			totalScroll += gameScroll;
			
			browseGames.Add(browseGame);
		}
		
		if (scrollToSelectedModel)
		{
			// Resets first, so the move is measured from the top rather than from the current
			// scroll.
			browseGamesScrollView.ResetPosition();
			browseGamesScrollView.MoveRelative(Vector3.up * modelScroll);
		}
	}
	
	/// <summary>
	/// Clones the label below offset and returns offset plus the new label's height, which is where
	/// the next line goes.
	/// </summary>
	private static float AddDetailText(GameObject labelTemplate, string text, float offset)
	{
		GameObject labelContainer = (GameObject.Instantiate(labelTemplate) as GameObject);
		labelContainer.SetActive(true);
		labelContainer.transform.parent = labelTemplate.transform.parent;
		labelContainer.transform.localPosition = labelTemplate.transform.localPosition + Vector3.down * offset;
		labelContainer.transform.localScale = labelTemplate.transform.localScale;
		UILabel label = labelContainer.GetComponent<UILabel>();
		label.text = text;
		return offset + label.height;
	}
	
	public void OpenBrowseScreen(BrowseData data)
	{
		currentScreen = ScreenType.Browse;
		Analytics.OpenScreen(currentScreen);
		selectedGame = -1;
		selectedModel = -1;
		
		// Every game starts expanded each time Browse opens, and the flags must exist before
		// RefreshBrowseWindow reads them.
		browseGameOpen = new bool[games.games.Length];
		for (int i = 0; i < browseGameOpen.Length; i++)
		{
			browseGameOpen[i] = true;
		}
		
		RefreshBrowseWindow(data, false);
		
		DisablePages();	
		
		pageBrowse.SetActive(true);
		pageBrowseGames.SetActive(true);
		
		// Opening Browse clears the pending notification count.
		pushNotificationController.SetNotificationCount(0);
	}
	
	public void OpenWelcomeScreen(BrowseData data)
	{
		currentScreen = ScreenType.Welcome;
		Analytics.OpenScreen(currentScreen);
		selectedGame = -1;
		selectedModel = -1;
		
		SetWelcomScreenData(data);
		
		DisablePages();	
		
		pageSharedLogo.SetActive(true);
		pageWelcome.SetActive(true);
		pageWelcomeGames.SetActive(true);
	}

	/// <summary>
	/// Relies on gameScrollTracker.gameLogos being in the same order as games.games, as
	/// InitWelcomeGames builds them; a game without data gets an empty model list.
	/// </summary>
	void SetWelcomScreenData(BrowseData data)
	{
		// Update welcome screen
		for (int i = 0; i < games.games.Length; i++)
		{
			List<BrowseData.Model> models;
			if (!data.projects.TryGetValue(games.games[i].projectId, out models))
			{
				models = new List<BrowseData.Model>();
			}
			gameScrollTracker.gameLogos[i].GetComponent<GameLogo>().InitGameModels(models);
		}
	}
	
	/// <summary>
	/// Scrolls to the game, stores the selection and marks it on every logo; with openNow a model
	/// index of 0 or more edits that model, and a negative one starts a new model or, for a banner
	/// entry, shows the more-games dialog.
	/// </summary>
	public void SelectWelcomeModel(int gameIndex, int modelIndex, bool openNow)
	{
		gameScrollTracker.ScrollToGame(gameIndex);
		
		selectedGame = gameIndex;
		selectedModel = modelIndex;
		
		for (int i = 0; i < welcomeGameLogos.Count; i++)
		{
			welcomeGameLogos[i].GetComponent<GameLogo>().Select(i == gameIndex, modelIndex);
		}
		
		if (openNow)
		{
			if (modelIndex >= 0)
			{
				EditModel(gameIndex, modelIndex);
			}
			else
			{
				NewModel(gameIndex);
			}
		}
	}
	
	public bool IsCurrentSelection(int gameIndex, int modelIndex)
	{
		return selectedGame == gameIndex && selectedModel == modelIndex;
	}

	public void SelectBrowseModel(int gameIndex, int modelIndex, bool scrollToModel)
	{
		selectedGame = gameIndex;
		selectedModel = modelIndex;
		
		RefreshBrowseWindow(mainController.GetBrowseData(), scrollToModel);
	}
	
	public void EditModel(int gameIndex, int modelIndex)
	{
		navigationController.OpenScreen(ScreenType.Edit, gameIndex, modelIndex, false);
	}
	
	/// <summary>
	/// The model is loaded before the icons are rebuilt, since UpdateEditorIcons reads the editor's
	/// placeholders and game data.
	/// </summary>
	public void EditModel(string projectId, string modelId, ModelData modelData, GameData gameData_, ProjectData.Project project)
	{
		modelEditor.LoadModel(projectId, modelId, modelData, gameData_, project);
		
		OpenPageEditor(modelId);
		
		UpdateEditorIcons(true);
	}
	
	public void BrowseGameToggleClose(int gameIndex)
	{
		// Flips one game's open state and rebuilds without moving the scroll view.
		browseGameOpen[gameIndex] = !browseGameOpen[gameIndex];
		RefreshBrowseWindow(mainController.GetBrowseData(), false);
	}
	
	#endregion Browse
	
	#region ModelTools
	
	/// <summary>
	/// Converts a pixel position to UIRoot units centered on the screen: with manualHeight 768 on a
	/// 1080-pixel screen the factor is about 0.711, so the pixel center (960, 540) becomes (682.7,
	/// 384) and then (0, 0). The size is converted the same way, floored at 80 and multiplied by
	/// scale.
	/// </summary>
	public void UpdatePlaceholderTools(Vector3 screenPoint, float size, float scale, float rotation)
	{
		float scaleAdjust = screenHeight / Screen.height;
		screenPoint *= scaleAdjust;
		screenPoint.x -= screenWidth / 2.0f;
		screenPoint.y -= screenHeight / 2.0f;
		
		size *= scaleAdjust;
		
		placeholderTools.transform.localPosition = screenPoint;

		// Runs on the first call only, while each list still holds its single scene handle.
		if (placeholderToolScale.Count == 1)
		{
			DuplicateTool(placeholderToolScale);
			DuplicateTool(placeholderToolRotate);
		}

		// Define min size
		size = Mathf.Max(80, size) * scale;
		
		// Scale handles sit at distance size on four sides; rotate handles sit on the diagonals at
		// (size, -size), rotated the same way.
		PositionTool(placeholderToolScale, new Vector3(size, 0, 0), rotation);
		PositionTool(placeholderToolRotate, new Vector3(size, -size, 0), rotation);

		ModelEditor.Placeholder placeholder = modelEditor.GetSelectedPlaceholderObject(); 
		// The reset button appears only when the selected placeholder has a transform to reset.
		placeholderToolReset.gameObject.SetActive(placeholder != null && placeholder.HasTransform());
		placeholderToolReset.localScale = Vector3.one * kPlaceholderToolIconScale;
	}

	private const float kPlaceholderToolIconScale = 1.3f;

	/// <summary>
	/// Places four copies at 90-degree steps, each offset by rotation, so it needs the four entries
	/// DuplicateTool creates.
	/// </summary>
	static void PositionTool(List<Transform> tool, Vector3 position, float rotation)
	{
		for (int i = 0; i < 4; i++)
		{
			Transform t = tool[i];
			t.transform.localRotation = Quaternion.Euler(0, 0, 90*i - rotation);
			t.transform.localPosition = t.transform.localRotation * position;
		}
	}
	
	/// <summary>
	/// Adds four copies of the single original, then destroys and removes the original, leaving
	/// exactly four entries.
	/// </summary>
	static void DuplicateTool(List<Transform> tool)
	{
		for (int i = 0; i < 4; i++)
		{
			Transform copy = (Instantiate(tool[0].gameObject) as GameObject).transform;
			copy.transform.parent = tool[0].parent;
			copy.transform.localScale = Vector3.one * kPlaceholderToolIconScale;
			tool.Add(copy);
		}
		GameObject.Destroy(tool[0].gameObject);
		tool.RemoveAt(0);
	}
	
	public void ResetPlaceholderTransform()
	{
		modelEditor.GetSelectedPlaceholderObject().ResetTransform();
	}
	
	#endregion ModelTools

	#region Delete
	/// <summary>
	/// Carries the two indexes through the dialog's userData until the answer comes back.
	/// </summary>
	private class ModelId
	{
		public int gameIndex;
		public int modelIndex;
	}
	
	public void DeleteModel(int gameIndex, int modelIndex)
	{
		ModelId userData = new ModelId();
		
		userData.gameIndex = gameIndex;
		userData.modelIndex = modelIndex;
		
		// Deletion happens only in ConfirmDeleteModel, after the user answers.
		messageDialog.Show("Confirmation", "Do you want to delete the model?", ConfirmDeleteModel, userData);
	}
	
	private void ConfirmDeleteModel(bool ok, object userData)
	{
		if (ok)
		{
			// The cast relies on DeleteModel having passed a ModelId as userData.
			ModelId modelId = (ModelId)userData;
			navigationController.DeleteModel(modelId.gameIndex, modelId.modelIndex);
		}
	}
	#endregion Delete

	#region Purchase
	public void PurchaseModel(int gameIndex, int modelIndex)
	{
		navigationController.OpenScreen(ScreenType.Purchase, gameIndex, modelIndex, false);
	}
	#endregion Purchase

	#region Login

	public void LoginCallback(bool signedIn, string email, bool actualLoginAction)
	{
		Debug.Log("LoginCallback: " + signedIn + " " + serverController.hasSessionId + " " + actualLoginAction);
		// Only a real sign-in that has a session id reopens the current screen, and only on
		// Welcome or Browse; Edit and Purchase are left as they are.
		if (signedIn && serverController.hasSessionId && actualLoginAction)
		{
			if (currentScreen == ScreenType.Welcome)
			{
				navigationController.OpenScreen(ScreenType.Welcome, null, null, true);
			}
			else if (currentScreen == ScreenType.Browse)
			{
				navigationController.OpenScreen(ScreenType.Browse, null, null, true);
			}
		}
	}
	#endregion Login

	public void ShareInstagram()
	{
		ShareSocial(ShareDialog.ShareType.Instagram);
	}	

	public void ShareFacebook()
	{
		ShareSocial(ShareDialog.ShareType.Facebook);
	}	

	public void ShareEmail()
	{
		ShareSocial(ShareDialog.ShareType.Email);
	}

	/// <summary>
	/// Gets the model content from the editor, then picks the portrait dialog when the device is
	/// held in either portrait orientation and the landscape dialog otherwise.
	/// </summary>
	void ShareSocial(ShareDialog.ShareType type)
	{
		string projectId, modelId, foml;
		byte[] imageBytes;
		GetEditModelFOML(out projectId, out modelId, out foml, out imageBytes);
		if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			portraitShareDialog.Show(type, projectId, modelId, foml, imageBytes);
		}
		else
		{
			shareDialog.Show(type, projectId, modelId, foml, imageBytes);
		}
	}
}
