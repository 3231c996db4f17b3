/*
 * Once the server login succeeds, reads any launch intent data as JSON and, if it names a screen,
 * opens that screen with the project and model IDs the data carries.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntentController : MonoBehaviour {

	private MainController mainController;
	private NavigationController navigationController;
	private int activationFrame = -1;

	private void Awake() {
		GetComponent<ServerController>().loginSuccesEvent += OnLoginSuccess;
	}

	private void OnLoginSuccess() {
		mainController = GetComponent<MainController>();
		navigationController = GetComponent<NavigationController>();
		activationFrame = Time.frameCount;
		IntentReceivedEvent(AndroidIntentManager.checkForIntent());
	}

	private void IntentReceivedEvent(string jsondata)
	{
		if (string.IsNullOrEmpty(jsondata)) {
			return;
		}
		Prime31.Utils.logObject(jsondata);
		Dictionary<string,object> intentData = Prime31.JsonExtensions.dictionaryFromJson(jsondata);
		// Only intents handled within two frames of login are acted on; when called from
		// OnLoginSuccess the difference is 0.
		if (Time.frameCount - activationFrame < 3) {
			// The "go-to", "pid" and "mid" keys must be present, because a missing key makes the
			// dictionary indexer throw. The value "default" means stay on the current screen.
			string screen = intentData["go-to"].ToString();
			bool doOpen = true;
			GUIController.ScreenType screenType = GUIController.ScreenType.Welcome;
			if (screen == "welcome") {
				screenType = GUIController.ScreenType.Welcome;
			} else if (screen == "editor") {
				screenType = GUIController.ScreenType.Edit;
			} else if (screen == "browse") {
				screenType = GUIController.ScreenType.Browse;
			} else if (screen == "default") {
				doOpen = false;
			} else {
				Debug.LogError("Unknown screen: " + screen);
				doOpen = false;
			}
			if (doOpen) {
				string projectId = intentData["pid"].ToString();
				string modelId = intentData["mid"].ToString();
				navigationController.OpenScreen(screenType, projectId, modelId, true);
			}
		}
	}
}
