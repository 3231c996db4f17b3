/*
 * Sends app usage events to the Flurry analytics library through static wrappers. Each public
 * method turns a user action into an event path such as "/browse/delete", with optional string
 * parameters. Screen views are timed events: OpenScreen ends the previous screen's timed event
 * before it starts the next one, using two static fields shared by every caller. ModelOpen picks a
 * welcome or browse event depending on the screen the model was opened from.
 */
using System.Collections.Generic;
using UnityEngine;

public class Analytics {
	public enum ShareResult {
		Success,
		Failure,
		Cancelled
	}

	/// <summary>
	/// Together with lastScreen, records which screen's timed enter event is still open; the value
	/// of lastScreen means nothing until this is true.
	/// </summary>
	static bool hasLastScreen = false;
	static GUIController.ScreenType lastScreen;
	
	public static void StartSession() {
		FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY", false, true);
	}
	
	public static void EndSession() {
		FlurryAndroid.onEndSession();
	}
	
	private static void LogEvent(string eventName) {
		LogEvent(eventName, false);
	}
	private static void LogEvent(string eventName, bool timed) {
		FlurryAndroid.logEvent(eventName, timed);
	}
	private static void LogEvent(string eventName, Dictionary<string, string> parameters, bool timed) {
		FlurryAndroid.logEvent(eventName, parameters, timed);
	}
	/// <summary>
	/// Wraps one parameter in a one-entry dictionary and turns the value into a string with
	/// ToString, so an enum logs its name and a bool logs True or False.
	/// </summary>
	private static void LogEvent(string eventName, string paramName, object paramValue) {
		LogEvent(eventName, new Dictionary<string, string>() { {paramName, paramValue.ToString()} }, false);
	}

	private static void EndTimedEvent(string eventName) {
		FlurryAndroid.endTimedEvent(eventName);
	}
	
	public static void LogError(string errorId, string message, string errorClass) {
		FlurryAndroid.onError(errorId, message, errorClass);
	}

	private static string ScreenToName(GUIController.ScreenType screen) {
		switch (screen) {
		case GUIController.ScreenType.Welcome: return "welcome";
		case GUIController.ScreenType.Edit: return "editor";
		case GUIController.ScreenType.Browse: return "browse";
		case GUIController.ScreenType.Purchase: return "purchase";
		// A screen without a name here logs an error and yields an empty name, so
		// GetEnterEventName produces "//enter".
		default:
			Debug.LogError("Unknown screen: " + screen);
			return string.Empty;
		}
	}

	private static string GetEnterEventName(GUIController.ScreenType screen) {
		return "/" + ScreenToName(screen) + "/enter";
	}

	public static void OpenScreen(GUIController.ScreenType screen, string modelId = null) {
		// Opening the screen that is already current is ignored, so its timed event keeps running
		// instead of being ended and restarted.
		if (lastScreen == screen && hasLastScreen) {
			return;
		}
		if (hasLastScreen) {
			EndTimedEvent(GetEnterEventName(lastScreen));
		}
		if (modelId != null) {
			LogEvent(GetEnterEventName(screen), new Dictionary<string, string>() { { "mid", modelId } }, true);
		} else {
			LogEvent(GetEnterEventName(screen), true);
		}
		lastScreen = screen;
		hasLastScreen = true;
	}
	
	public static void Login(string iid) {
		LogEvent("/login/", "iid", iid);
	}

	private static void WelcomeNew(string projectId) {
		LogEvent("/welcome/new", "pid", projectId);
	}
	
	private static void WelcomeLoad(string modelId) {
		LogEvent("/welcome/recent", "mid", modelId);
	}

	public static void EditorPurchase() {
		LogEvent("/editor/purchase");
	}

	public static void PurchaseCompletePage(int pageNumber) {
		// pageNumber indexes this array, so only 0, 1 and 2 are valid; for example, 2 logs
		// "/purchase/cc".
		string[] events = new string[] { "login", "delivery", "cc" };
		LogEvent("/purchase/" + events[pageNumber]);
	}
	
	public static void PurchaseCancel(int reasonId) {
		LogEvent("/purchase/cancel", "reason_id", reasonId);
	}

	public static void PurchaseExecuteSuccess(string modelId) {
		LogEvent("/purchase/cc/succ", "mid", modelId);
	}
	
	public static void PurchaseExecuteError(string modelId, string errorMessage) {
		LogEvent("/purchase/cc/failed", new Dictionary<string, string>() { { "mid", modelId}, { "error", errorMessage } }, false);
	}

	public static void PurchaseHelp() {
		LogEvent("/purchase/help");
	}
	
	private static void BrowseNew(string projectId) {
		LogEvent("/browse/new", "pid", projectId);
	}
	
	private static void BrowseLoad(string modelId) {
		LogEvent("/browse/load", "mid", modelId);
	}
	
	public static void BrowseDelete(string modelId) {
		LogEvent("/browse/delete", "mid", modelId);
	}
	
	public static void BrowsePurchase(string modelId) {
		LogEvent("/browse/purchase", "mid", modelId);
	}

	public static void Notification(MessageDialog.Type type) {
		LogEvent("/notification", "type", type);
	}

	public static void MenuContacts() {
		LogEvent("/menu/contacts");
	}
	
	public static void MenuLogin(bool success) {
		LogEvent("/menu/login", "success", success);
	}

	/// <summary>
	/// Only the welcome and browse screens produce an event. A new model logs the project ID and an
	/// existing one logs the model ID, while any other screen logs nothing.
	/// </summary>
	public static void ModelOpen(string projectId, string modelId, bool newModel, GUIController.ScreenType currentScreen) {
		if (currentScreen == GUIController.ScreenType.Welcome) {
			if (newModel) {
				WelcomeNew(projectId);
			} else {
				WelcomeLoad(modelId);
			}
		} else if (currentScreen == GUIController.ScreenType.Browse) {
			if (newModel) {
				BrowseNew(projectId);
			} else {
				BrowseLoad(modelId);
			}
		}
	}

	public static void OpenSelfie(string projectId, string modelId) {
		LogEvent("openSelfie", new Dictionary<string, string>() { {"pid", projectId}, { "mid", modelId } }, false);
	}

	public static void TakeSelfie(string projectId, string modelId) {
		LogEvent("takeSelfie", new Dictionary<string, string>() { {"pid", projectId}, { "mid", modelId } }, false);
	}

	public static void ShareSelfie(string projectId, string modelId, string platform) {
		LogEvent("shareSelfie", new Dictionary<string, string>() { {"pid", projectId}, { "mid", modelId }, { "platform", platform } }, false);
	}

	public static void ShareSelfieSucess(string projectId, string modelId, string platform) {
		LogEvent("shareSelfieSuccess", new Dictionary<string, string>() { {"pid", projectId}, { "mid", modelId }, { "platform", platform } }, false);
	}

	/// <summary>
	/// Any share type other than email is logged under the facebook path. The result enum is
	/// lower-cased, so Cancelled gives "cancelled".
	/// </summary>
	public static void Share(ShareDialog.ShareType type, ShareResult result) {
		LogEvent("/share/" + (type == ShareDialog.ShareType.Email ? "email" : "facebook"),
		         "result", result.ToString().ToLower());
	}

	/// <summary>
	/// The start and end calls must use the same page number, because the end call rebuilds the
	/// same event name; page 2 gives "/tutorial/show_s2".
	/// </summary>
	public static void TutorialPageStart(int page) {
		LogEvent("/tutorial/show_s" + page, true);
	}

	public static void TutorialPageEnd(int page) {
		EndTimedEvent("/tutorial/show_s" + page);
	}

	public static void TutorialSkip() {
		LogEvent("/tutorial/skip");
	}

	public static void TutorialCompleted() {
		LogEvent("/tutorial/completed");
	}
}
