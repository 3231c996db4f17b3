// The welcome screen's game strip, game buttons, logos, recent models and the
// more-games request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WelcomeTests
{
	/// <summary>
	/// Reads the strip's scroll offset. Each logo sits kGameLogoSpace further along, so centring
	/// game n gives -n * kGameLogoSpace.
	/// </summary>
	static float StripX(Harness h) { return h.App.scene.gui.gameScrollTracker.transform.localPosition.x; }

	/// <summary>
	/// The latest load request in the log. Its query ends with the project id and the model id.
	/// </summary>
	static string LastLoad() { return Debug.History.Last(l => l.Contains("/proto/load/")); }

	[Fact]
	public void StripSnapsHighlightFollowsAndTheSelectedLogoOpensANewModel()
	{
		using (Harness h = new Harness())
		{
			h.Start();
			// A 200-pixel drag is too short and snaps back to 0. A 300-pixel drag holds at -300
			// until the wait, then snaps to the next logo and moves the highlight to game 1.
			h.Run("drag WelcomeGames/Strip/Game0 -200 0", "wait 2");
			Assert.Equal(0f, StripX(h));
			h.Run("drag WelcomeGames/Strip/Game0 -300 0");
			Assert.Equal(-300f, StripX(h));
			h.Run("wait 2");
			Assert.Equal(-GUIController.kGameLogoSpace, StripX(h));
			string show = h.Show();
			Assert.Contains("Welcome/GameButtons/Game1: sprite GameIconSelected", show);
			Assert.Contains("Welcome/GameButtons/Game0: sprite GameIconBackground", show);
			Assert.Contains("Strip/Game1/Highlight", show);

			// A game button scrolls the strip to that game's logo.
			h.Run("tap Welcome/GameButtons/Game2", "wait 2");
			Assert.Equal(-2 * GUIController.kGameLogoSpace, StripX(h));
			Assert.Contains("Welcome/GameButtons/Game2: sprite GameIconSelected", h.Show());

			// Tapping a logo that is not centred only scrolls to it. Tapping the centred logo
			// opens a new model of that game, mid=0.
			h.Run("tap WelcomeGames/Strip/Game1", "wait 2");
			Assert.Equal(-GUIController.kGameLogoSpace, StripX(h));
			Assert.Equal(GUIController.ScreenType.Welcome, h.App.scene.gui.GetCurrentScreen());
			h.Run("tap WelcomeGames/Strip/Game1", "wait 3");
			Assert.Equal(GUIController.ScreenType.Edit, h.App.scene.gui.GetCurrentScreen());
			Assert.EndsWith("&pid=" + h.App.scene.games.games[1].projectId + "&mid=0", LastLoad());
		}
	}

	[Fact]
	public void RecentModelButtonOpensThatModel()
	{
		using (Harness h = new Harness())
		{
			h.Start();
			string ruid = PlayerPrefs.GetString("ServerController.UserId");
			// A model is saved straight through the backend using the store suid from login. The
			// next start therefore lists it as a recent model with its 8x6 thumbnail.
			string suid = SimpleJSON.JSON.Parse(Harness.Get("proto/login/?ruid=" + ruid + "&ver=1&platform=android"))["store_suid"];
			string foml = SimpleJSON.JSON.Parse(Harness.Get("proto/load/?suid=" + suid + "&pid=1&mid=0"))["load_foml"].Value.Replace("\\\"", "\"");
			string mid = SimpleJSON.JSON.Parse(Harness.Post("proto/save/", new Dictionary<string, string> { { "suid", suid }, { "foml", foml }, { "pid", "1" }, { "mid", "0" } }, new Texture2D(8, 6).EncodeToPNG()))["saved_mid"];
			// The second start reads the recent list, so only game 0 shows a model button.
			h.Start();
			string show = h.Show();
			Assert.Matches(@"Strip/Game0/Button1/Thumb: texture .*8x6", show);
			Assert.DoesNotContain("Game0/Button2", show);
			Assert.DoesNotContain("Game1/Button1", show);
			h.Run("tap WelcomeGames/Strip/Game0/Button1", "wait 3");
			Assert.Equal(GUIController.ScreenType.Edit, h.App.scene.gui.GetCurrentScreen());
			Assert.EndsWith("&pid=1&mid=" + mid, LastLoad());
		}
	}

	// A backend whose second game lacks a model bundle: a model that fails to load opens nothing,
	// and after the second game fails a model of the first is loaded anew.
	[Fact]
	public void FailedLoadsOpenNothingAndTheFirstGamesModelStillOpens()
	{
		// A private copy of the catalog lets one bundle be deleted without touching the shared
		// one. The copy and its server are removed in finally.
		string catalog = Path.Combine(Path.GetTempPath(), "toy-catalog-" + Guid.NewGuid().ToString("N"));
		foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "catalog"), "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(catalog, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "catalog"), f));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(f, to);
		}
		// Deleting this bundle makes the second game fail to download its assets.
		File.Delete(Path.Combine(catalog, "Robots", "Models", "Robots-char_bolt.unity3d"));
		Backend server = new Backend(Path.Combine(catalog, "outbox"), catalog);
		// Port 0 lets the server pick a free port, and BaseUrl then points the device at it.
		server.Start(0);
		try
		{
			using (Harness h = new Harness())
			{
				Device.Backend = server.BaseUrl;
				// Opening a new model of game 0 and backing out saves it, so it becomes the only
				// model on this server.
				h.Start().Run("key Escape", "tap WelcomeGames/Strip/Game0", "wait 3", "key Escape", "wait 3");
				SavedModel saved;
				// Under the server's lock, the saved model is taken out so that opening it finds
				// nothing. It is put back once the test has checked that no exception was logged.
				lock (server.Sync) { saved = server.Models.Values.Single(); server.Models.Remove(saved.Id); }
				int log = Debug.History.Count;
				h.Run("tap WelcomeGames/Strip/Game0/Button1", "wait 3");
				Assert.Contains("MessageDialog/Title: \"Model not found\"", h.Show());
				Assert.DoesNotContain(Debug.History.Skip(log), l => l.Contains("Exception"));
				lock (server.Sync) server.Models[saved.Id] = saved;

				// Game 1 fails on the missing bundle. After that, game 0's saved model must still
				// open with its knight.
				h.Run("tap MessageDialog/ButtonOK", "tap Welcome/GameButtons/Game1", "wait 2", "tap WelcomeGames/Strip/Game1", "wait 3");
				Assert.Contains("failed to download project assets", h.Show());
				h.Run("tap MessageDialog/ButtonOK", "tap Welcome/GameButtons/Game0", "wait 2", "tap WelcomeGames/Strip/Game0/Button1", "wait 3");
				Assert.Equal(GUIController.ScreenType.Edit, h.App.scene.gui.GetCurrentScreen());
				Assert.Contains("character/char_knight-low(Clone)", h.Show());
			}
		}
		finally
		{
			server.Stop();
			Directory.Delete(catalog, true);
		}
	}

	[Fact]
	public void MoreGamesRequestNeedsEveryFieldThenReachesTheBackend()
	{
		using (Harness h = new Harness())
		{
			h.Start();
			string ruid = PlayerPrefs.GetString("ServerController.UserId");
			// The more-games button only scrolls the strip. The dialog opens from the centred
			// more-games logo, and Cancel closes it with nothing sent.
			h.Run("tap Welcome/GameButtons/Game2", "wait 2");
			Assert.DoesNotContain("MoreGamesDialog", h.Show());
			h.Run("tap WelcomeGames/Strip/Game2", "wait 1");
			Assert.Contains("MoreGamesDialog/ButtonSend", h.Show());
			h.Run("tap MoreGamesDialog/ButtonCancel", "wait 1");
			Assert.DoesNotContain("MoreGamesDialog", h.Show());

			// With only a name filled in, Send keeps the dialog open and paints the email label
			// red. Nothing reaches the server.
			h.Run("tap WelcomeGames/Strip/Game2", "type MoreGamesDialog/name/Input Ann", "tap MoreGamesDialog/ButtonSend", "wait 1");
			string show = h.Show();
			// Carriage returns are stripped so the line end matches either newline style. This
			// proves no colour follows the name label.
			Assert.Contains("MoreGamesDialog/name: \"name\"\n", show.Replace("\r", ""));
			Assert.Contains("MoreGamesDialog/email: \"email\" RGBA(1.000, 0.000, 0.000, 1.000)", show);
			Assert.DoesNotContain(Harness.Server.MoreGamesRequests, r => r.OwnerRuid == ruid);

			// Once all three fields are filled, the dialog closes and exactly one request carrying
			// them reaches the backend for this user.
			h.Run("type MoreGamesDialog/email/Input ann@example.com", "type MoreGamesDialog/game/Input Space racers", "tap MoreGamesDialog/ButtonSend", "wait 1");
			Assert.DoesNotContain("MoreGamesDialog", h.Show());
			MoreGamesRequest sent = Assert.Single(Harness.Server.MoreGamesRequests, r => r.OwnerRuid == ruid);
			Assert.Equal("Ann|ann@example.com|Space racers", sent.Fields["name"] + "|" + sent.Fields["email"] + "|" + sent.Fields["game"]);
		}
	}
}
