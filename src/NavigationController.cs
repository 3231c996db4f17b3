/*
 * Keeps the app's screen history as a stack of views and moves between the Welcome, Browse, Edit
 * and Purchase screens as coroutines. A request to open a screen is sorted into forward, back or
 * redirect. If the Edit screen is being left, the edited model is saved first. The history is then
 * changed and the target screen is loaded from the server controller. Opening the editor for a new
 * project parses the project's data and downloads its asset bundles in a fixed order, and stops at
 * the first failed stage with an error dialog. The Escape and Menu keys go to the topmost shown
 * registered dialog before they reach the history or the sidebar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using AnimationOrTween;

public class NavigationController : MonoBehaviour
{
	/// <summary>
	/// EditModelCo compares the model id with this value and passes the result to Analytics as a
	/// separate flag.
	/// </summary>
	public const string kModelIdNewModel = "0";

	// Private vars
	private MainController	mainController;
	private ServerController serverController;
	private GUIController	guiController;
	private GameData		gameData;

	// Public vars
	public Games games;
	public Sidebar sidebar;
	public MessageDialog messageDialog;

	public LoadingScreen loadingScreen;


	/// <summary>
	/// Forward pushes the target view, Back pops the top entry and reopens the one beneath it,
	/// Redirect clears the history and rebuilds it from the welcome screen.
	/// </summary>
	private enum Navigation
	{
		Forward,
		Back,
		Redirect
	}

	/// <summary>
	/// One history entry: the screen and the project and model ids to reopen it with. Null ids are
	/// allowed when allowNullModel is true.
	/// </summary>
	private class View
	{
		public GUIController.ScreenType	screen;
		public string			projectId;
		public string			modelId;
		public bool				allowNullModel = true;
	}

	// Private vars
	private List<View> navigationQueue = new List<View>();
	/// <summary>
	/// Kept sorted by ascending depth by RegisterDialog, so GetLastDialog can scan from the end.
	/// </summary>
	private List<Dialog> dialogs = new List<Dialog>();
	/// <summary>
	/// Project whose gameData is loaded now; empty means none counts as loaded.
	/// </summary>
	private string lastProjectId = string.Empty;

	// Functions ==================================
	void Awake()
	{
		mainController	= GetComponent<MainController>();
		serverController = GetComponent<ServerController>();
		guiController	= GetComponent<GUIController>();

		// The history is never empty at start, so GoBack always has a bottom entry to compare
		// against.
		AddWelcomeScreenToQueue();
	}

	void AddWelcomeScreenToQueue()
	{
		View v = new View();
		v.screen = GUIController.ScreenType.Welcome;
		navigationQueue.Add(v);
	}

	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// A shown dialog takes the back key; only when none is shown does it move back in the
			// history.
			Dialog dialog = GetLastDialog();

			if (dialog != null)
				dialog.OnPressBack();
			else
				GoBack();
		}
		if (Input.GetKeyDown(KeyCode.Menu))
		{
			Dialog dialog = GetLastDialog();
			// The sidebar opens unless the topmost shown dialog forbids the menu button.
			if (dialog == null || dialog.allowMenuButton)
				sidebar.Toggle();
		}
	}

	public void OpenScreen(
		GUIController.ScreenType	screen,
		int projectIndex,
		int modelIndex,
		bool allowNullModel)
	{
		string projectId;
		string modelId;
		// The screen lists use indices; the history and the server use ids, so the indices are
		// turned into ids here.
		mainController.Convert(projectIndex, modelIndex, out projectId, out modelId);

		OpenScreen(screen, projectId, modelId, allowNullModel);
	}

	public void OpenScreen(
		GUIController.ScreenType screen,
		string projectId,
		string modelId,
		bool allowNullModel)
	{		
		// Returns at once; the switch finishes over later frames.
		StartCoroutine(OpenScreenCo(screen, projectId, modelId, allowNullModel));
	}

	public IEnumerator OpenScreenCo(
		GUIController.ScreenType	screen,
		string projectId,
		string modelId,
		bool allowNullModel)
	{
		// Check if current screen is Purchase
		Navigation navigation = Navigation.Forward;
		// Leaving Purchase for any other screen becomes a redirect. For example, the history
		// [Welcome, Edit, Purchase] opening Browse becomes [Welcome, Browse], so Back cannot
		// return to Purchase.
		if (navigationQueue.Count > 0 &&
			navigationQueue[navigationQueue.Count-1].screen == GUIController.ScreenType.Purchase &&
			screen != GUIController.ScreenType.Purchase)
		{
			// Redirect to new screen
			navigation = Navigation.Redirect;
		}
			
		yield return StartCoroutine(
			OpenScreenCo(screen, projectId, modelId, allowNullModel, navigation));
		
	}

	IEnumerator OpenScreenCo(
		GUIController.ScreenType	screen,
		string projectId,
		string modelId,
		bool				allowNullModel,
		Navigation			navigation)
	{
		string editProjectId	= null;
		string editModelId		= null;

		// Check if current screen is Edit
		if (guiController.GetCurrentScreen() == GUIController.ScreenType.Edit)
		{
			// Waits for the current frame to finish rendering before the editor's FOML and image
			// bytes are read.
			yield return new WaitForEndOfFrame();
			
			string			foml;
			byte[]			imageBytes;
			
			guiController.GetEditModelFOML(out editProjectId, out editModelId, out foml, out imageBytes);
			
			Result<bool> success = new Result<bool>();
			Result<string> resultModelId = new Result<string>();
			// The save must finish before the history changes; if it fails, the coroutine ends
			// with the history and screen unchanged.
			yield return StartCoroutine(serverController.SaveModel(editProjectId, editModelId, foml, imageBytes, success, resultModelId));
			// The id returned by the save replaces the one read from the editor, so later steps
			// use what the server reports.
			editModelId = resultModelId.val;

			if (success.val == false)
				yield break;

			// Update parameters if previous screen is edit which we are leaving
			if (navigation != Navigation.Back)
			{
				// A target with no ids falls back to the model just saved.
				if (projectId == null || modelId == null)
				{
					projectId = editProjectId;
					modelId = editModelId;
				}

				// The top entry is the Edit view being left; storing the saved ids in it lets Back
				// reopen the saved model.
				View v = navigationQueue[navigationQueue.Count-1];
				if (v.screen != GUIController.ScreenType.Edit)
				{
					Debug.LogError("Current screen is not Edit: " + v.screen + ". Target screen: " + screen);
					Prime31.Utils.logObject(navigationQueue);
				}
				else
				{
					v.projectId = editProjectId;
					v.modelId = editModelId;
				}
			}
		}

		// Back pops the view being left. The target is already the new top, so it is not pushed
		// again.
		if (navigation == Navigation.Back)
			navigationQueue.RemoveAt(navigationQueue.Count-1);

		if (navigation == Navigation.Redirect)
		{
			navigationQueue.Clear();
			// Welcome stays at the bottom of a rebuilt history, and is added only once when it is
			// itself the target.
			if (screen != GUIController.ScreenType.Welcome)
				AddWelcomeScreenToQueue();
		}

		if (navigation == Navigation.Forward || 
			navigation == Navigation.Redirect)
		{
			View v = new View();
			v.screen = screen;
			v.projectId = projectId;
			v.modelId = modelId;
			v.allowNullModel = allowNullModel;
			navigationQueue.Add(v);
		}

		// A missing id is only logged; the screen still opens with null ids.
		if (projectId == null || modelId == null)
		{
			if (allowNullModel == false ||
				screen == GUIController.ScreenType.Edit ||
				screen == GUIController.ScreenType.Purchase)
				Debug.LogError("Input model can not be null: " + projectId + " " + modelId + ", screen: " + screen);			

		}

		if (screen == GUIController.ScreenType.Welcome)
		{
			OpenWelcomeScreen(projectId);
		}
		else
		if (screen == GUIController.ScreenType.Edit)
		{
			yield return StartCoroutine(EditModelCo(projectId, modelId));
		}
		else
		if (screen == GUIController.ScreenType.Browse)
		{
			yield return StartCoroutine(OpenBrowseWindowCo(projectId, modelId));
		}
		else
		if (screen == GUIController.ScreenType.Purchase)
		{
			// When coming from Edit with the same model, the editor is already loaded, so only the
			// purchase is started. Otherwise the model is loaded into the editor first.
			if (projectId != editProjectId || modelId != editModelId)
			{
				yield return StartCoroutine(EditModelCo(projectId, modelId));
			}
			yield return StartCoroutine(serverController.PurchaseInit(projectId, modelId));
		}
		else
		{
			Debug.LogError("OpenScreen is not implemented for: " + screen);
		}
	}

	public void GoBack()
	{
		// Do not go back if we have a photo open
		if (PhotoController.instance.isOpen)
			return;

		// Needs at least two entries: the one beneath the top is reopened with Back, so it is not
		// pushed again; the top is popped once the editor's work is saved.
		if (navigationQueue.Count >= 2)
		{
			// The entry under the top is the screen to return to.
			View targetView = navigationQueue[navigationQueue.Count-2];

			StartCoroutine(OpenScreenCo(
				targetView.screen,
				targetView.projectId,
				targetView.modelId,
				targetView.allowNullModel,
				Navigation.Back));
		}
		else
		{
			if (navigationQueue.Count == 0)
				Debug.LogError("Queue should have at least one entry");

			// With one entry left, only Welcome remains, so Back asks whether to quit.
			messageDialog.Show("Exit", "Do you want to exit?", ConfirmApplicationExit, null);
		}
	}

	public void Redirect(GUIController.ScreenType screen)
	{
		// Clears the history and opens the screen without a model.
		StartCoroutine(OpenScreenCo(screen, null, null, true, Navigation.Redirect));
	}

	void OpenWelcomeScreen(string projectId)
	{
		Result<bool> success = new Result<bool>();
		// Fire-and-forget: the result of the load is not read.
		StartCoroutine(OpenModelsScreenCo (success, false, true, projectId));
	}

	void OpenBrowseScreen()
	{
		Result<bool> success = new Result<bool>();
		StartCoroutine(OpenModelsScreenCo(success, true, false, string.Empty));
	}

	IEnumerator OpenModelsScreenCo(Result<bool> success, bool browseScreen, bool hasWelcomePId, string projectId)
	{
		// The selected screen opens only after the server load succeeds; on failure nothing is
		// shown and success stays as the load left it.
		Result<BrowseData> data = new Result<BrowseData>();
		yield return StartCoroutine(serverController.LoadModels(success, data));
		if (success.val)
		{
			if (browseScreen == false)
				data.val.RemoveAddModelSlots();
			
			// Stored before the screen opens, because OpenBrowseWindowCo reads it back from
			// mainController to find the model index.
			mainController.SetBrowseData(data.val);

			if (browseScreen)
			{
				guiController.OpenBrowseScreen(data.val);
			}
			else
			{
				guiController.OpenWelcomeScreen(data.val);

				if (hasWelcomePId)
				{
					// Selects the project's entry with model index -1.
					guiController.SelectWelcomeModel(guiController.games.GetGameIndex(projectId), -1, false);
				}
			}
		}
	}

	IEnumerator OpenBrowseWindowCo(string projectId, string modelId)
	{
		Result<bool> success = new Result<bool>();
		yield return StartCoroutine(OpenModelsScreenCo(success, true, false, string.Empty));

		if (success.val)
		{
			// A model is selected only when both ids are known; a redirect opens Browse with
			// nothing selected.
			if (projectId != null && modelId != null)
			{
				guiController.SelectBrowseModel(games.GetGameIndex(projectId),
					mainController.GetBrowseData().GetModelIndex(projectId, modelId), true);
			}
		}
	}

	IEnumerator EditModelCo(string projectId, string modelId)
	{
		Result<bool> success = new Result<bool>();
		Result<ModelData> modelData = new Result<ModelData>();

		yield return StartCoroutine(serverController.LoadModel(projectId, modelId, success, modelData));

		ProjectData.Project project = mainController.projectData.GetProjectById(projectId);

		// Reopening a model of the project already loaded reuses its game data and assets; only
		// the per-model loaded flags are reset so the editor loads the models again. A model that
		// failed to load opens nothing.
		if (lastProjectId == projectId && success.val)
		{
			foreach (GameData.Model model in gameData.models)
			{
				model.isLoaded = false;
			}
			guiController.EditModel(projectId, modelId, modelData.val, gameData, project);
		}
		else
		if (success.val)
		{
			// Reset so the check after the asset download reflects only that download.
			success.val = false;
			Analytics.ModelOpen(projectId, modelId, modelId == kModelIdNewModel, guiController.GetCurrentScreen());
			
			ProjectDataParser.AssetLoader assetLoader;
			// gameData is replaced here, so the last project counts as loaded again only after a
			// full load.
			lastProjectId = string.Empty;
			string dataFileText = mainController.projectData.GetProjectById(projectId).dataFileText;
			string pathName = mainController.projectData.GetProjectById(projectId).pathName;
			ProjectDataParser.ParseGameFOML(dataFileText, pathName, true, true, null, mainController, 
				out gameData, out assetLoader);

			// Each stage below runs only if the one before succeeded. A failed stage shows an
			// error dialog naming it. The loading screen is closed on every path.
			loadingScreen.Show();

			yield return StartCoroutine(assetLoader.DownloadAssetBundles(loadingScreen, success));

			if (success.val)
			{
				yield return StartCoroutine(LoadMainBundles(project, success));

				if (success.val)
				{
					yield return StartCoroutine(LoadIncludedProjects(project, mainController, success));
					
					if (success.val)
					{
						// This stage's outcome is not checked; the base-model load after it sets
						// success again.
						yield return StartCoroutine(assetLoader.Load(loadingScreen));
						yield return StartCoroutine(LoadBaseModels(gameData, modelData.val, success));
							
						if (success.val)
						{
							guiController.EditModel(projectId, modelId, modelData.val, gameData, project);
							lastProjectId = projectId;
						}
						else
						{
							messageDialog.Show(MessageDialog.Type.Error, "Internet connection failed", 
								"Please check your internet connection and try again.\n\nDetails: failed to load scene assets.\n ");
						}
					}	
					else
					{
						messageDialog.Show(MessageDialog.Type.Error, "Internet connection failed", 
							"Please check your internet connection and try again.\n\nDetails: failed to load additional assets.\n ");

					}
				}
				else
				{
					messageDialog.Show(MessageDialog.Type.Error, "Internet connection failed", 
						"Please check your internet connection and try again.\n\nDetails: failed to load main assets.\n ");
				}
			}
			else
			{
				messageDialog.Show(MessageDialog.Type.Error, "Internet connection failed", 
					"Please check your internet connection and try again.\n\nDetails: failed to download project assets.\n ");
			}
	
			loadingScreen.Close();
		}
	}

	IEnumerator LoadMainBundles(ProjectData.Project project, Result<bool> result)
	{
		// Each bundle path is built from the project's path name. For pathName "p", the icons
		// bundle is AssetBundlePath("p/", "Icons/p-icons.unity3d") at iconsVersion.
		yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(
			ProjectDataParser.AssetBundlePath(
				project.pathName + "/", "Icons/" + project.pathName + "-icons.unity3d"), project.iconsVersion));

		yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(
			ProjectDataParser.AssetBundlePath(
				project.pathName + "/", "Tags/" + project.pathName + "-tags.unity3d"), project.tagsVersion));

		yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(
			ProjectDataParser.AssetBundlePath(
				project.pathName + "/", "Scene/" + project.pathName + "-scene.unity3d"), project.sceneVersion));

		// A soundsVersion of -1 means the project has no sounds bundle to download or check.
		if (project.soundsVersion != -1) {
			yield return StartCoroutine (AssetBundleManager.downloadAssetBundle (
				ProjectDataParser.AssetBundlePath (project.pathName + "/", "Sounds/" + project.pathName + "-sounds.unity3d"), project.soundsVersion));
		}
		
		// Success is decided by looking each bundle up after the downloads, not by the download
		// calls. Any required bundle that is missing makes the result false.
		result.val = true;

		if (AssetBundleManager.getAssetBundle(
				ProjectDataParser.AssetBundlePath(project.pathName + "/", 
					"Icons/" + project.pathName + "-icons.unity3d"), project.iconsVersion) == null
			||
			AssetBundleManager.getAssetBundle(
				ProjectDataParser.AssetBundlePath(project.pathName + "/", 
					"Tags/" + project.pathName + "-tags.unity3d"), project.tagsVersion) == null
			||
			AssetBundleManager.getAssetBundle(
				ProjectDataParser.AssetBundlePath(project.pathName + "/", 
					"Scene/" + project.pathName + "-scene.unity3d"), project.sceneVersion) == null
			||
			(project.soundsVersion != -1 &&
				AssetBundleManager.getAssetBundle(
				ProjectDataParser.AssetBundlePath(project.pathName + "/", 
					"Sounds/" + project.pathName + "-sounds.unity3d"), project.soundsVersion) == null))
		{
			result.val = false;
		}
	}
	
	IEnumerator LoadIncludedProjects(ProjectData.Project project, MainController mainController, Result<bool> success)
	{
		success.val = true;
		// Only the icons bundle of each shared project is loaded. The loop stops at the first one
		// missing, and an empty list counts as success.
		foreach (string sharedProject in project.sharedProjects)
		{
			yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(
				ProjectDataParser.AssetBundlePath(
					sharedProject + "/", 
					"Icons/" + sharedProject + "-icons.unity3d"), 
				mainController.projectData.GetProjectByProjectPath(sharedProject).iconsVersion));

			if (AssetBundleManager.getAssetBundle(
					ProjectDataParser.AssetBundlePath(
						sharedProject + "/", "Icons/" + sharedProject + "-icons.unity3d"), 
					mainController.projectData.GetProjectByProjectPath(sharedProject).iconsVersion) == null)
			{
				success.val = false;
				break;
			}
		}
	}

	IEnumerator LoadBaseModels(GameData gameData, ModelData modelData, Result<bool> success)
	{
		success.val = true;

		// A placeholder with an empty uid and the tag "postament" finds the first model with that
		// tag. FindFirstModel returns -1 when there is none, and then this stage is skipped.
		GameData.Placeholder placeholder = new GameData.Placeholder();
		placeholder.uid = string.Empty;
		placeholder.tag = "postament";

		int firstPostament = placeholder.FindFirstModel(gameData);
		if (firstPostament != -1)
		{
			foreach (KeyValuePair<string,int> p in gameData.models[firstPostament].GetBundlesToLoad())
			{
				yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(p.Key, p.Value));
				if (AssetBundleManager.getAssetBundle(p.Key, p.Value) == null)
				{
					success.val = false;
					break;
				}
			}
		}
		// Then the bundles of every model in the loaded model data are fetched, with each one
		// looked up in gameData by its modelId.
		foreach (ModelData.Model model in modelData.models)
		{
			// The inner break leaves only the bundle loop, so this check stops the remaining
			// models after a failure, including one in the postament stage.
			if (success.val == false)
				break;

			foreach (KeyValuePair<string,int> p in gameData.models[gameData.GetModelIndexById(model.modelId)].GetBundlesToLoad())
			{
				yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(p.Key, p.Value));
				if (AssetBundleManager.getAssetBundle(p.Key, p.Value) == null)
				{
					success.val = false;
					break;
				}
			}
		}
	}

	static int CompareDialogs(Dialog d1, Dialog d2)
	{
		// Sorts by ascending depth, so the highest depth is last.
		return d1.GetDepth().CompareTo(d2.GetDepth());
	}
		
	public void RegisterDialog(Dialog dialog)
	{
		// Duplicate registrations are ignored; the list is sorted again after each addition.
		if (dialogs.Contains(dialog) == false)
		{
			dialogs.Add(dialog);
			dialogs.Sort(CompareDialogs);
		}
	}

	public Dialog GetLastDialog()
	{
		// Returns the shown dialog with the highest depth, or null if none is shown.
		for (int i = dialogs.Count-1; i >= 0; --i)
		{
			if (dialogs[i].IsShown())
				return dialogs[i];
		}

		return null;
	}

	/// <summary>
	/// Callback for the exit dialog; quits only when confirmed.
	/// </summary>
	void ConfirmApplicationExit(bool ok, object userData)
	{
		if (ok)
		{
			Debug.Log("Exiting application.");
			Application.Quit();
		}
	}

	public void DeleteModel(int gameIndex, int modelIndex)
	{
		StartCoroutine(DeleteModelCo(gameIndex, modelIndex));
	}

	IEnumerator DeleteModelCo(int gameIndex, int modelIndex)
	{
		string projectId;
		string modelId;
		// The indices are turned into ids before deleting, while they still match the current
		// lists.
		mainController.Convert(gameIndex, modelIndex, out projectId, out modelId);

		yield return StartCoroutine(serverController.DeleteModel(projectId, modelId));

		// After the delete, Browse is opened with a fresh history, which loads the model list from
		// the server again. This happens whatever the delete's outcome.
		yield return StartCoroutine(OpenScreenCo(GUIController.ScreenType.Browse, null, null, true, Navigation.Redirect));
	}
}
