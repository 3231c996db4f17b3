// Stand-in for the Prime31 Google Cloud Messaging plugin (GoogleCloudMessaging and its manager's
// events). Registration always succeeds, answered in the next frame; the host delivers pushes with Deliver.
// In the global namespace: src/ names them without "using Prime31;".
using System;
using System.Collections.Generic;
using Prime31;

public static class GoogleCloudMessagingManager
{
	public static event Action<Dictionary<string, object>> notificationReceivedEvent;
	public static event Action<string> registrationSucceededEvent;
	public static event Action<string> registrationFailedEvent;

	internal static bool HasNotificationListener { get { return notificationReceivedEvent != null && Array.Exists(notificationReceivedEvent.GetInvocationList(), Prime31.Utils.Live); } }
	internal static void RaiseNotification(Dictionary<string, object> data) { Prime31.Utils.Raise(notificationReceivedEvent, data); }
	internal static void RaiseRegistered(string id) { Prime31.Utils.Raise(registrationSucceededEvent, id); }
	internal static void ClearListeners() { notificationReceivedEvent = null; registrationSucceededEvent = null; registrationFailedEvent = null; }
}

public static class GoogleCloudMessaging
{
	static readonly List<Dictionary<string, object>> pending = new List<Dictionary<string, object>>();
	static int registrations;

	// Host side: the id handed out by the last register call (null before any).
	public static string LastRegistrationId;

	// Host side: clears the listeners, the kept notifications and the registration counter.
	public static void Reset()
	{
		GoogleCloudMessagingManager.ClearListeners();
		pending.Clear();
		registrations = 0;
		LastRegistrationId = null;
	}

	// Host side: a push arrives. With the app listening it is handed on at once; otherwise it
	// is kept for the next checkForNotifications.
	public static void Deliver(Dictionary<string, object> data)
	{
		UnityEngine.Debug.Log("GCM: push delivered");
		if (GoogleCloudMessagingManager.HasNotificationListener) GoogleCloudMessagingManager.RaiseNotification(data);
		else pending.Add(data);
	}

	// Host side: a push given as a JSON object; invalid JSON is logged and dropped.
	public static void Deliver(string json)
	{
		Dictionary<string, object> data = json.dictionaryFromJson();
		if (data == null) UnityEngine.Debug.LogError("GCM: push is not a JSON object: " + json);
		else Deliver(data);
	}

	public static void register(string senderId)
	{
		LastRegistrationId = "gcm-" + senderId + "-" + (++registrations);
		string id = LastRegistrationId;
		UnityEngine.Debug.Log("GCM: registered " + id);
		UnityEngine.EngineHost.Later(() => GoogleCloudMessagingManager.RaiseRegistered(id));
	}

	// Hands the kept pushes to the listeners, oldest first; kept still while nobody listens.
	public static void checkForNotifications()
	{
		while (pending.Count > 0 && GoogleCloudMessagingManager.HasNotificationListener)
		{
			Dictionary<string, object> data = pending[0];
			pending.RemoveAt(0);
			GoogleCloudMessagingManager.RaiseNotification(data);
		}
	}
}
