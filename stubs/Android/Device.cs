// Stand-ins for the Android side (not C#): the app's Java plugin classes (com.telrodex.*) and the
// device's activity, reached through AndroidJavaClass. They answer from the device settings
// (UnityEngine.Device) and the host's launch options.
using UnityEngine;

namespace AndroidSide
{
	[JavaClass("com.unity3d.player.UnityPlayer")]
	public static class UnityPlayer
	{
		public static AndroidJavaObject currentActivity { get { return new AndroidJavaObject("com.unity3d.player.UnityPlayer"); } }
	}

	[JavaClass("com.telrodex.Utils")]
	public static class Utils
	{
		// The device's e-mail accounts, each followed by ';'.
		public static string GetEmails(AndroidJavaObject activity)
		{
			return Device.Account.Length > 0 ? Device.Account + ";" : string.Empty;
		}
	}

	[JavaClass("com.telrodex.IntentHandler")]
	public static class IntentHandler
	{
		// The launch intent the host started the app with, answered once.
		public static string LaunchIntent;
		public static string checkForIntent()
		{
			string intent = LaunchIntent;
			LaunchIntent = null;
			return intent;
		}
	}
}
