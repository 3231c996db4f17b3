// Test helpers: the backend replacement runs in-process on a free port, and each test starts the
// Player's app afresh with its own settings folder (a new device, so a new user).
using System;
using System.IO;
using System.Text;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Harness : IDisposable
{
	static Backend server;
	public static Backend Server
	{
		get
		{
			if (server == null)
			{
				server = new Backend(Path.Combine(Path.GetTempPath(), "toy-outbox-" + Guid.NewGuid().ToString("N")));
				server.Start(0);
			}
			return server;
		}
	}

	public readonly string DataDir = Path.Combine(Path.GetTempPath(), "toy-app-" + Guid.NewGuid().ToString("N"));
	public PlayerApp App;

	public Harness(string account = "", string cameras = "back,front")
	{
		Device.DataDir = DataDir;
		Device.Backend = Server.BaseUrl;
		Device.Account = account;
		Device.Cameras = cameras;
		Device.Apps = "instagram";
		// A new device: no Facebook session yet.
		P31.FacebookSession.Reset();
	}

	// Starts (or restarts) the app and lets it log in.
	public Harness Start(string intent = null)
	{
		App = PlayerApp.Start(intent);
		Run("wait 2");
		return this;
	}

	public string Run(params string[] commands)
	{
		StringBuilder sb = new StringBuilder();
		foreach (string c in commands) sb.Append(App.Execute(c));
		return sb.ToString();
	}

	public string Show() { return App.Show(); }

	static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();

	// A reply of the backend replacement, as the app would get it.
	public static string Get(string pathAndQuery)
	{
		return http.GetStringAsync(Server.BaseUrl + pathAndQuery.TrimStart('/')).Result;
	}

	public static string Post(string path, System.Collections.Generic.Dictionary<string, string> fields, byte[] thumb)
	{
		WWWForm form = new WWWForm();
		foreach (var f in fields) form.AddField(f.Key, f.Value);
		if (thumb != null) form.AddBinaryData("thumb", thumb);
		var content = new System.Net.Http.ByteArrayContent(form.data);
		content.Headers.TryAddWithoutValidation("Content-Type", form.headers["Content-Type"]);
		return http.PostAsync(Server.BaseUrl + path.TrimStart('/'), content).Result.Content.ReadAsStringAsync().Result;
	}

	public void Dispose()
	{
		try { Directory.Delete(DataDir, true); } catch (IOException) { }
	}
}
