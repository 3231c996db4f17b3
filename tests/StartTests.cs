// The app starts, logs in to the backend and shows the welcome screen.
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLogsInAndShowsTheServersGamesInWelcomeOrder()
	{
		using (Harness h = new Harness())
		{
			// Start logs in and loads the game list. The third entry, project id -1, is the
			// more-games slot, shown with its own icon.
			h.Start();
			Assert.Equal(new[] { "1", "2", "-1" }, h.App.scene.games.games.Select(g => g.projectId));
			string show = h.Show();
			Assert.Contains("WelcomeGames/Strip/Game0/Texture: texture Logo", show);
			Assert.Contains("Welcome/GameButtons/Game2/Icon: texture MoreGamesIcon", show);
			Assert.DoesNotContain("Spinner", show);
			Assert.Equal(GUIController.ScreenType.Welcome, h.App.scene.gui.GetCurrentScreen());
			// The user id saved in PlayerPrefs must be one the server registered at login.
			Assert.True(Harness.Server.Users.ContainsKey(PlayerPrefs.GetString("ServerController.UserId")));
		}
	}

	[Fact]
	public void LoginErrorRetriesOnOkOnceTheBackendIsUp()
	{
		using (Harness h = new Harness())
		{
			// Port 1 on loopback refuses connections, so the first login fails. Pointing back at
			// the server and pressing OK retries, and the retry succeeds.
			Device.Backend = "http://127.0.0.1:1/";
			h.Start();
			Assert.Contains("\"Internet connection failed\"", h.Show());
			h.Run("tap MessageDialog/ButtonOK", "wait 1");
			Assert.Contains("\"Login error\"", h.Show());
			Device.Backend = Harness.Server.BaseUrl;
			h.Run("tap MessageDialog/ButtonOK", "wait 2");
			string show = h.Show();
			Assert.DoesNotContain("Login error", show);
			Assert.DoesNotContain("Spinner", show);
			Assert.Contains("WelcomeGames/Strip/Game0", show);
		}
	}
}
