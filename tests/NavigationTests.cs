// The first-run tutorial, the sidebar with the menu key, and the back key.
using System.Linq;
using UnityEngine;
using Xunit;

public class NavigationTests
{
	const string Tutorial = "UI Root/Tutorial/";
	/// <summary>
	/// The version label exists only while the sidebar menu is shown, so its presence tells whether
	/// the sidebar is open.
	/// </summary>
	const string SidebarMenu = "Sidebar/Menu/LabelVersion";

	/// <summary>
	/// Only log lines after index from are searched, so lines logged before the snapshot cannot
	/// satisfy the check.
	/// </summary>
	static bool Logged(int from, string text)
	{
		return Debug.History.Skip(from).Any(l => l.Contains(text));
	}

	// A first start with the tutorial watched to its end.
	static Harness StartPastTutorial()
	{
		Harness h = new Harness();
		// Two Next taps reach the video, and resume returns from it, closing the tutorial.
		h.Start().Run("tap ButtonNext", "tap ButtonNext", "resume", "wait 1");
		return h;
	}

	[Fact]
	public void TutorialShowsOnTheFirstStartsPlaysTheVideoAndCanBeSkipped()
	{
		using (Harness h = new Harness())
		{
			h.Start();
			string show = h.Show();
			Assert.Contains(Tutorial + "Image: texture tutorial1", show);
			Assert.DoesNotContain("ButtonSkip", show);
			// A pause while the images show does not close it.
			h.Run("pause", "resume", "tap ButtonNext");
			Assert.Contains(Tutorial + "Image: texture tutorial2", h.Show());
			int log = Debug.History.Count;
			h.Run("tap ButtonNext");
			// The third image step plays the backend video and keeps the screen awake. The sleep
			// timeout returns to the system setting only after the wait.
			Assert.Equal(Backend.VideoUrl, Handheld.Playing);
			Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
			h.Run("resume", "wait 1");
			Assert.DoesNotContain(Tutorial, h.Show());
			Assert.True(Logged(log, "Flurry Event /tutorial/completed"));
			h.Run("wait 60");
			Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);

			// The tutorial is shown on the first three starts, whether it was watched or skipped,
			// with a skip button after the first. The fourth start shows none.
			h.Start();
			Assert.Contains(Tutorial + "ButtonSkip", h.Show());
			log = Debug.History.Count;
			h.Run("tap ButtonSkip");
			Assert.DoesNotContain(Tutorial, h.Show());
			Assert.True(Logged(log, "Flurry Event /tutorial/skip"));
			h.Start();
			Assert.Contains(Tutorial + "Image", h.Show());
			h.Start();
			Assert.DoesNotContain(Tutorial, h.Show());
		}
	}

	[Fact]
	public void SidebarSlidesByButtonAndMenuKeyOpensScreensContactsAndCountsPushes()
	{
		using (Harness h = StartPastTutorial())
		{
			Transform bar = h.App.scene.sidebar.transform;
			h.Run("tap ButtonShowSidebar", "wait 1");
			// The sidebar sits at x 57 when open and at x 657 when hidden.
			Assert.Equal(57f, bar.localPosition.x);
			Assert.Contains(SidebarMenu + ": \"v1.074\"", h.Show());
			h.Run("tap Sidebar/Background", "wait 1");
			Assert.Equal(657f, bar.localPosition.x);
			Assert.DoesNotContain(SidebarMenu, h.Show());
			// Hidden, its buttons take no taps.
			Assert.Equal("not tappable: ButtonBrowse", h.Run("tap ButtonBrowse"));
			h.Run("key Menu", "wait 1");
			Assert.Contains(SidebarMenu, h.Show());
			h.Run("key Menu", "wait 1");
			Assert.DoesNotContain(SidebarMenu, h.Show());

			// A push with go-to "default" only shows its message. After OK, the menu and the
			// shared counter both read 1.
			h.Run("push {\"title\":\"News\",\"show_message_text\":\"Hi\",\"show_message_type\":\"inf\",\"go-to\":\"default\"}", "wait 1", "tap MessageDialog/ButtonOK");
			h.Run("key Menu", "wait 1", "tap ButtonContacts");
			string show = h.Show();
			Assert.Contains("Sidebar/Menu/PushCounter/Count: \"1\"", show);
			Assert.Contains("Shared/PushCounter/Count: \"1\"", show);
			Assert.Equal("http://www.figurine-shop.example/#contacts", Application.OpenedUrls.Last());

			int log = Debug.History.Count;
			h.Run("tap ButtonBrowse", "wait 2");
			Assert.Equal(GUIController.ScreenType.Browse, h.App.scene.gui.GetCurrentScreen());
			Assert.True(Logged(log, "load models response"));
			show = h.Show();
			Assert.DoesNotContain(SidebarMenu, show);
			// On the browse screen the sidebar closes and no push counter is shown.
			Assert.DoesNotContain("PushCounter", show);
			h.Run("key Menu", "wait 1", "tap ButtonWelcome", "wait 2");
			Assert.Equal(GUIController.ScreenType.Welcome, h.App.scene.gui.GetCurrentScreen());
		}
	}

	[Fact]
	public void BackKeyClosesTheTopDialogGoesBackThroughHistoryAndAsksToExit()
	{
		using (Harness h = StartPastTutorial())
		{
			GUIController gui = h.App.scene.gui;
			h.Run("tap WelcomeGames/Strip/Game0", "wait 3");
			Assert.Equal(GUIController.ScreenType.Edit, gui.GetCurrentScreen());
			// With the sidebar open, Escape closes the sidebar first and the editor stays.
			h.Run("key Menu", "wait 1", "key Escape", "wait 1");
			Assert.DoesNotContain(SidebarMenu, h.Show());
			Assert.Equal(GUIController.ScreenType.Edit, gui.GetCurrentScreen());
			// A save that fails keeps the editor and its place in the history.
			string suid;
			// The session map is changed under the server's Sync lock. The id that maps to the
			// current user is removed so the next save fails.
			lock (Harness.Server.Sync)
			{
				suid = Harness.Server.Sessions.Single(s => s.Value == PlayerPrefs.GetString("ServerController.UserId")).Key;
				Harness.Server.Sessions.Remove(suid);
			}
			// Escape from the editor saves. The save is refused, so an error dialog shows and the
			// editor keeps its place in the history.
			h.Run("key Escape", "wait 3");
			Assert.Contains("MessageDialog/Title: \"Session expired\"", h.Show());
			// Putting the same session id back lets the retried save succeed, and back then
			// reaches welcome without asking to exit.
			lock (Harness.Server.Sync) Harness.Server.Sessions[suid] = PlayerPrefs.GetString("ServerController.UserId");
			h.Run("tap MessageDialog/ButtonOK", "key Escape", "wait 3");
			Assert.Equal(GUIController.ScreenType.Welcome, gui.GetCurrentScreen());
			Assert.DoesNotContain("\"Exit\"", h.Show());

			// A sidebar entry redirects: the history starts anew from welcome.
			h.Run("tap WelcomeGames/Strip/Game0", "wait 3", "key Menu", "wait 1", "tap ButtonBrowse", "wait 3", "key Escape", "wait 2");
			Assert.Equal(GUIController.ScreenType.Welcome, gui.GetCurrentScreen());

			// At welcome, Escape asks to exit, and a second Escape closes that dialog. Cancel
			// keeps the app running; OK ends it.
			h.Run("key Escape");
			Assert.Contains("MessageDialog/Title: \"Exit\"", h.Show());
			h.Run("key Escape");
			Assert.DoesNotContain("\"Exit\"", h.Show());
			h.Run("key Escape", "tap MessageDialog/ButtonCancel", "wait 1");
			Assert.False(h.App.Ended);
			h.Run("key Escape", "tap MessageDialog/ButtonOK");
			Assert.True(h.App.Ended);
		}
	}
}
