// Stand-in for the Prime31 Facebook plugin (FacebookCombo, FacebookManager's events,
// FacebookSessionDefaultAudience, P31Error) and, in namespace P31, the device's Facebook session
// that it shares with the UniShare Facebook stand-in. Sign-in succeeds when the device has an
// account (UnityEngine.Device.Account); events fire synchronously.
using System;
using System.Collections.Generic;

namespace P31
{
	// Host side: the device's Facebook session. Reset closes it.
	public static class FacebookSession
	{
		public static bool IsOpen;
		public static readonly List<string> Permissions = new List<string>();
		public static void Reset() { IsOpen = false; Permissions.Clear(); }

		internal static void Grant(string[] permissions)
		{
			foreach (string p in permissions) if (!Permissions.Contains(p)) Permissions.Add(p);
		}
	}
}

namespace Prime31
{
	public enum FacebookSessionDefaultAudience { None, OnlyMe, Friends, Everyone }

	public class P31Error
	{
		public string message;
		public P31Error(string message) { this.message = message; }
		public override string ToString() { return message; }
	}

	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action reauthorizationSucceededEvent;
		public static event Action<P31Error> reauthorizationFailedEvent;

		internal static void RaiseSessionOpened() { Utils.Raise(sessionOpenedEvent); }
		internal static void RaiseLoginFailed(P31Error e) { Utils.Raise(loginFailedEvent, e); }
		internal static void RaiseReauthorized() { Utils.Raise(reauthorizationSucceededEvent); }
		internal static void RaiseReauthorizationFailed(P31Error e) { Utils.Raise(reauthorizationFailedEvent, e); }

		// Host side: drops the listeners.
		public static void Reset()
		{
			sessionOpenedEvent = reauthorizationSucceededEvent = null;
			loginFailedEvent = reauthorizationFailedEvent = null;
		}
	}

	public static class FacebookCombo
	{
		/// <summary>
		/// In this stub init only logs, while the plugin's init sets up the Facebook SDK.
		/// </summary>
		public static void init() { UnityEngine.Debug.Log("Facebook: init"); }

		public static bool isSessionValid() { return P31.FacebookSession.IsOpen; }

		/// <summary>
		/// Unlike the Prime31 plugin, which opens the platform's sign-in and reports later through
		/// FacebookManager events, this stub grants every requested permission at once and raises
		/// the event before returning.
		/// </summary>
		public static void loginWithReadPermissions(string[] permissions)
		{
			if (UnityEngine.Device.Account.Length == 0)
			{
				UnityEngine.Debug.Log("Facebook: login refused (no account on the device)");
				FacebookManager.RaiseLoginFailed(new P31Error("refused sign-in"));
				return;
			}
			P31.FacebookSession.IsOpen = true;
			P31.FacebookSession.Grant(permissions);
			UnityEngine.Debug.Log("Facebook: session opened for " + UnityEngine.Device.Account);
			FacebookManager.RaiseSessionOpened();
		}

		public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience audience)
		{
			if (!P31.FacebookSession.IsOpen)
			{
				UnityEngine.Debug.Log("Facebook: reauthorization failed (no session)");
				FacebookManager.RaiseReauthorizationFailed(new P31Error("no open session"));
				return;
			}
			P31.FacebookSession.Grant(permissions);
			UnityEngine.Debug.Log("Facebook: granted " + string.Join(",", permissions) + " to " + audience);
			FacebookManager.RaiseReauthorized();
		}
	}
}
