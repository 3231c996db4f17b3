/*
 * Keeps a saved count of received push notifications and responds to cloud-messaging events once
 * the server reports a successful login. The login handler restores the count from PlayerPrefs,
 * caches sibling controllers, records the frame, subscribes to the static messaging events and
 * starts registration plus a check for pending notifications. Each received notification raises
 * the count and shows its message. When it arrives within a few frames of login, it also opens the
 * screen it names. A successful registration id is passed on to the main controller.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class PushNotificationController : MonoBehaviour
{
	const string kPP_NotificationCount = "PushNotificationController.NotificationCount";

	const string kGCMSenderId = "YOUR_GCM_SENDER_ID";

	public Sidebar sidebar;

	/// <summary>
	/// Saves the value so it survives restarts and updates the sidebar badge; sidebar must be
	/// assigned in the inspector.
	/// </summary>
	public void SetNotificationCount(int v)
	{
		notificationCount = v;
		PlayerPrefs.SetInt(kPP_NotificationCount, notificationCount);
		sidebar.SetPushMessageCount(notificationCount);
	}

	void Awake()
	{
		// Nothing is subscribed or registered before login, because the handlers rely on the
		// fields OnLoginSuccess sets.
		GetComponent<ServerController>().loginSuccesEvent += OnLoginSuccess;
	}

	void OnLoginSuccess()
	{
		SetNotificationCount(PlayerPrefs.GetInt(kPP_NotificationCount, 0));

		mainController = GetComponent<MainController>();
		navigationController = GetComponent<NavigationController>();
		// Lets NotificationReceivedEvent tell notifications delivered right after login from later
		// ones.
		activationFrame = Time.frameCount;
		
		// Subscribed on every login event; dropped first, so that a repeated login (a sign-out logs
		// in anew) does not add the handlers twice.
		GoogleCloudMessagingManager.notificationReceivedEvent -= NotificationReceivedEvent;
		GoogleCloudMessagingManager.registrationSucceededEvent -= RegistrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent -= RegistrationFailedEvent;
		GoogleCloudMessagingManager.notificationReceivedEvent += NotificationReceivedEvent;
		GoogleCloudMessagingManager.registrationSucceededEvent += RegistrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent += RegistrationFailedEvent;
		
		GoogleCloudMessaging.register(kGCMSenderId);
		GoogleCloudMessaging.checkForNotifications();
	}

	void OnDestroy()
	{
		// The events are static, so they would call this destroyed component later.
		GoogleCloudMessagingManager.notificationReceivedEvent -= NotificationReceivedEvent;
		GoogleCloudMessagingManager.registrationSucceededEvent -= RegistrationSucceededEvent;
		GoogleCloudMessagingManager.registrationFailedEvent -= RegistrationFailedEvent;
	}

	int notificationCount;
	MainController mainController;
	NavigationController navigationController;
	/// <summary>
	/// Stays -1 until the first login.
	/// </summary>
	int activationFrame = -1;

	void OnApplicationPause(bool pause)
	{
		// mainController is set only by OnLoginSuccess, so resuming before login skips the check.
		if (mainController != null)
			GoogleCloudMessaging.checkForNotifications();
	}

	void NotificationReceivedEvent(Dictionary<string,object> data)
	{
		SetNotificationCount(notificationCount + 1);
		
		var s = string.Empty;
		foreach (var kvp in data)
			s += kvp.Key + " " + kvp.Value + "\n";
		Debug.Log("Received message: " + s + "\nFrame: " + Time.frameCount);
		
		// Indexing throws KeyNotFoundException when the payload lacks one of these keys; by then
		// the count has already been incremented.
		string title = data["title"].ToString();
		string text =  data["show_message_text"].ToString();
		MessageDialog.Type type = DataParser.ParseMessageType(data["show_message_type"].ToString());

		Analytics.Notification(type);
		mainController.DisplayMessage(type, title, text);

		// Navigates only under 3 frames after login: login at frame 100 and a notification at 102
		// gives 2 and opens, while 103 gives 3 and does not.
		if (Time.frameCount - activationFrame < 3)
		{
			string screenName = data["go-to"].ToString();

			var open = true;
			GUIController.ScreenType screen = GUIController.ScreenType.Welcome;
			if (screenName == "welcome")
			{
				screen = GUIController.ScreenType.Welcome;
			}
			else if (screenName == "editor")
			{
				screen = GUIController.ScreenType.Edit;
			}
			else if (screenName == "browse")
			{
				screen = GUIController.ScreenType.Browse;
			}
			else if (screenName == "default")
			{
				// Leaves the current screen as it is.
				open = false;
			}
			else
			{
				Debug.LogError("Unknown screen: " + screenName);
				open = false;
			}

			if (open)
			{
				// transfer the object id
				var projectId = data["pid"].ToString();
				var objectId = data["mid"].ToString();
				
				navigationController.OpenScreen(screen, projectId, objectId, true);
			}
		}
	}
	
	void RegistrationSucceededEvent(string registrationId)
	{
		Debug.Log("Registered for GCM: " + registrationId + "\n" + new string('-', 200));
		// Needs a prior login, which sets mainController.
		mainController.SendPushMessageRegistrationID(registrationId);
	}
	
	void RegistrationFailedEvent(string str)
	{
		Debug.LogError("Failed to register for GCM: " + str);
	}
}
