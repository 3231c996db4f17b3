// Stand-in for the UniShare Facebook plugin (FacebookUniShare): it works on the device's Facebook
// session (P31.FacebookSession, opened by the Prime31 Facebook stand-in). Posts are kept in Posts
// instead of reaching Facebook; callbacks run synchronously.
using System;
using System.Collections.Generic;

public class FacebookPost
{
	public string Id, Message;
	public int Width, Height;
	public override string ToString() { return "Facebook post " + Id + " (" + Width + "x" + Height + "): " + Message; }
}

public class FacebookUniShare
{
	public static FacebookUniShare instance = new FacebookUniShare();

	// Host side: the posts made, oldest first.
	public static readonly List<FacebookPost> Posts = new List<FacebookPost>();

	// cb(null, granted permissions) with an open session, else cb(error, null).
	public void getSessionPermissionsOnServer(Action<string, List<string>> completionHandler)
	{
		if (!P31.FacebookSession.IsOpen) completionHandler("no open session", null);
		else completionHandler(null, new List<string>(P31.FacebookSession.Permissions));
	}

	// Needs an open session with "publish_actions" and a PNG image; cb(null, post) or cb(error, null).
	public void postImage(byte[] image, string message, Action<string, object> completionHandler)
	{
		string error = null;
		if (!P31.FacebookSession.IsOpen) error = "no open session";
		else if (!P31.FacebookSession.Permissions.Contains("publish_actions")) error = "publish_actions not granted";
		else if (image == null || image.Length < 24 || image[1] != 'P' || image[2] != 'N' || image[3] != 'G') error = "the image is not a PNG";
		if (error != null)
		{
			UnityEngine.Debug.Log("Facebook: post failed: " + error);
			completionHandler(error, null);
			return;
		}
		FacebookPost post = new FacebookPost
		{
			Id = "post-" + (Posts.Count + 1), Message = message,
			Width = BigEndian(image, 16), Height = BigEndian(image, 20)
		};
		Posts.Add(post);
		UnityEngine.Debug.Log(post.ToString());
		completionHandler(null, post);
	}

	static int BigEndian(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }
}
