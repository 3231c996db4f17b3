// Stand-in for the SPSocialNetWork Instagram plugin (SPInstagram): sharing succeeds when the
// device has the Instagram app (UnityEngine.Device.HasApp("instagram")); the shares are kept in
// Shares instead of reaching Instagram. Events ("post_succeeded", "post_failed") fire synchronously.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SPSocialNetWork
{
	public class InstagramShare
	{
		public string Message;
		public int Width, Height;
		public override string ToString() { return "Instagram share (" + Width + "x" + Height + "): " + Message; }
	}

	public static class SPInstagram
	{
		static readonly Dictionary<string, List<Action>> listeners = new Dictionary<string, List<Action>>();

		// Host side: the shares made, oldest first.
		public static readonly List<InstagramShare> Shares = new List<InstagramShare>();

		// Host side: drops the listeners and the shares.
		public static void Reset() { listeners.Clear(); Shares.Clear(); }

		public static void addEventListener(string eventName, Action handler)
		{
			List<Action> list;
			if (!listeners.TryGetValue(eventName, out list)) listeners[eventName] = list = new List<Action>();
			list.Add(handler);
		}

		public static void Share(Texture2D image, string message)
		{
			if (!Device.HasApp("instagram") || image == null)
			{
				Debug.Log("Instagram: share failed (" + (image == null ? "no image" : "Instagram app not installed") + ")");
				Dispatch("post_failed");
				return;
			}
			InstagramShare share = new InstagramShare { Message = message, Width = image.width, Height = image.height };
			Shares.Add(share);
			Debug.Log(share.ToString());
			Dispatch("post_succeeded");
		}

		// Handlers of destroyed behaviours (e.g. after EngineHost.Reset) are skipped.
		static void Dispatch(string eventName)
		{
			List<Action> list;
			if (!listeners.TryGetValue(eventName, out list)) return;
			foreach (Action a in list.ToArray())
			{
				UnityEngine.Object o = a.Target as UnityEngine.Object;
				if (ReferenceEquals(o, null) || o != null) a();
			}
		}
	}
}
