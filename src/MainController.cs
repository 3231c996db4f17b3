/*
 * Acts as the hub that other controllers call into. Start opens an analytics session, finds the
 * sibling controllers and begins the server login coroutine. LoginSuccess stores the browse data
 * and opens the welcome screen. The purchase methods open the purchase page or return to the
 * browse screen, and messages go to the dialog.
 */
using Prime31;
using UnityEngine;

public class MainController : MonoBehaviour {

	public Games games;
	public MessageDialog messageDialog;

	private NavigationController navigationController;
	private ServerController serverController;
	public GUIController guiController;

	public ProjectData projectData;
	private BrowseData browseData;

	public BrowseData GetBrowseData() {
		return browseData;
	}

	public void SetBrowseData(BrowseData data) {
		browseData = data;
	}

	// Use this for initialization
	void Start() {
		Analytics.StartSession();
		navigationController = GetComponent<NavigationController>();
		serverController = GetComponent<ServerController>();
		guiController = GetComponent<GUIController>();
		StartCoroutine(serverController.Login());
	}

	/// <summary>
	/// The analytics session is ended while the app is paused and restarted when it resumes.
	/// </summary>
	private void OnApplicationPause(bool pause) {
		if (pause) {
			Analytics.EndSession();
		} else {
			Analytics.StartSession();
		}
	}

	private void OnApplicationQuit() {
		Debug.Log("OnApplicationQuit");
		Analytics.EndSession();
	}

	public void LoginSuccess(BrowseData data) {
		SetBrowseData(data);
		guiController.OpenWelcomeScreen(data);
	}

	public void PurchaseInitSuccess(string projectId, string modelId, PurchaseData data) {
		guiController.OpenPagePurchase(projectId, modelId, data);
	}
	
	public void SendPushMessageRegistrationID(string id) {
		StartCoroutine(serverController.SendPushMessageRegistrationID(id));
	}

	public void DisplayMessage(MessageDialog.Type type, string title, string text) {
		messageDialog.Show(type, title, text);
	}
	
	public void PurchaseExecuteSuccess() {
		navigationController.OpenScreen(GUIController.ScreenType.Browse, null, null, true);
	}

	/// <summary>
	/// Needs browse data from LoginSuccess or SetBrowseData; for example, game 1 and model 0 give
	/// that game's project ID and the ID of the first model listed under it.
	/// </summary>
	public void Convert(int gameIndex, int modelIndex, out string projectId, out string modelId) {
		projectId = games.games[gameIndex].projectId;
		modelId = browseData.projects[projectId][modelIndex].id;
	}
}
