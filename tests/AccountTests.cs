// Google sign-in and sign-out, push notifications, the launch intent, analytics.
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

public class AccountTests
{
	const string Name = "LoginPanel/SignedIn/Name: \"Signed in as\\nAnn Lee\"";
	// The picture the backend serves (64x64), in place of the 4x4 default.
	const string Picture = @"LoginPanel/SignedIn/Picture: texture .*64x64";

	/// <summary>
	/// Reads the user id the app keeps in PlayerPrefs under this key. Comparing it before and after
	/// sign-in or sign-out shows whether the app kept its user or switched to another one.
	/// </summary>
	static string UserId() { return PlayerPrefs.GetString("ServerController.UserId"); }

	/// <summary>
	/// Builds a harness "push" command with a JSON payload in which only the go-to value varies.
	/// The "inf" message type is what the analytics test expects to be recorded as type=Info.
	/// </summary>
	static string Push(string goTo) { return "push {\"title\":\"News\",\"show_message_text\":\"New parts\",\"show_message_type\":\"inf\",\"go-to\":\"" + goTo + "\",\"pid\":\"1\",\"mid\":\"0\"}"; }

	/// <summary>
	/// Counts every line in the shared log history that contains the text. History keeps growing
	/// across starts, so tests take a count first and then compare against that count plus the
	/// expected number of new lines.
	/// </summary>
	static int LogCount(string text) { return Debug.History.Count(l => l.Contains(text)); }

	[Fact]
	public void SignInShowsTheProfileKeepsItOverARestartAndSignOutLogsInANewUser()
	{
		using (Harness h = new Harness(account: "ann.lee@example.com"))
		{
			h.Start();
			string ruid = UserId();
			// Baseline for the reload check: a sign-in must produce exactly one more load-models
			// response, so 3 before means 4 after.
			int reloads = LogCount("Action load models response");
			h.Run("tap ButtonShowSidebar", "wait 1", "tap ButtonLoginGoogle", "wait 2", "tap ButtonShowSidebar", "wait 1");
			string show = h.Show();
			Assert.Contains(Name, show);
			Assert.Matches(Picture, show);
			Assert.DoesNotContain("ButtonLoginGoogle", show);
			Assert.DoesNotContain("Spinner", show);
			Assert.Equal(reloads + 1, LogCount("Action load models response"));
			// Single throws unless exactly one social account is attached. It is looked up under
			// the user id read before sign-in, so the account must have joined that existing user.
			SocialAccount account = Harness.Server.Users[ruid].SocialAccounts.Single();
			Assert.Equal("ann.lee@example.com", account.Email);
			Assert.Equal(PlayerPrefs.GetString("LoginPanel.ID"), account.Id);

			// Starting again on the same harness keeps PlayerPrefs, so the profile must come back
			// without a new sign-in and the user id must stay the same.
			h.Start();
			h.Run("tap ButtonShowSidebar", "wait 1");
			show = h.Show();
			Assert.Contains(Name, show);
			Assert.Matches(Picture, show);
			Assert.Equal(ruid, UserId());

			h.Run("tap ButtonLogout", "wait 2");
			Assert.DoesNotContain("Spinner", h.Show());
			h.Run("tap ButtonShowSidebar", "wait 1");
			show = h.Show();
			// Sign-out makes the app log in as a brand-new user that the server already knows.
			Assert.NotEqual(ruid, UserId());
			Assert.True(Harness.Server.Users.ContainsKey(UserId()));
			Assert.Contains("LoginPanel/ButtonLoginGoogle", show);
			Assert.DoesNotContain("SignedIn", show);
			Assert.Equal(GUIController.ScreenType.Welcome, h.App.scene.gui.GetCurrentScreen());
		}
	}

	[Fact]
	public void SignInWithoutADeviceAccountIsRefused()
	{
		// An empty account stands for a device with no account to sign in with.
		using (Harness h = new Harness(account: ""))
		{
			h.Start();
			h.Run("tap ButtonShowSidebar", "wait 1", "tap ButtonLoginGoogle", "wait 1");
			string show = h.Show();
			Assert.Contains("LoginPanel/ButtonLoginGoogle", show);
			Assert.DoesNotContain("SignedIn", show);
			Assert.DoesNotContain("Spinner", show);
			// Indexing Users with the current id throws if that user is absent, so this also
			// checks that the startup login created the user.
			Assert.Empty(Harness.Server.Users[UserId()].SocialAccounts);
		}
	}

	// A push while the app runs shows its message and counts the badge up but opens nothing; after
	// a sign-out (a second login) the new user's push id is registered and a push counts once.
	[Fact]
	public void PushRegistersTheIdShowsTheMessageAndCountsOncePerPush()
	{
		using (Harness h = new Harness(account: "ann.lee@example.com"))
		{
			h.Start();
			// The registration id must already be attached to the user at startup.
			Assert.Contains(GoogleCloudMessaging.LastRegistrationId, Harness.Server.Users[UserId()].PushIds);
			h.Run(Push("browse"), "wait 1");
			string show = h.Show();
			Assert.Contains("MessageDialog/Title: \"News\"", show);
			Assert.Contains("MessageDialog/Text: \"New parts\"", show);
			Assert.Contains("Shared/PushCounter/Count: \"1\"", show);
			Assert.Equal(GUIController.ScreenType.Welcome, h.App.scene.gui.GetCurrentScreen());

			h.Run("tap MessageDialog/ButtonOK", "tap ButtonShowSidebar", "wait 1", "tap ButtonLoginGoogle", "wait 2");
			h.Run("tap ButtonShowSidebar", "wait 1", "tap ButtonLogout", "wait 2");
			Assert.Contains(GoogleCloudMessaging.LastRegistrationId, Harness.Server.Users[UserId()].PushIds);
			h.Run(Push("welcome"), "wait 1");
			// A count of 2 after two pushes shows that each push added one, even though further
			// logins came in between.
			Assert.Contains("Shared/PushCounter/Count: \"2\"", h.Show());
		}
	}

	[Fact]
	public void PushBeforeLoginEndsAndLaunchIntentOpenTheirScreenAfterLogin()
	{
		using (Harness h = new Harness())
		{
			// The app is started directly rather than through the harness Start, so the push
			// arrives before login has ended. The wait lets login finish, and only then does the
			// browse screen open.
			h.App = PlayerApp.Start(null);
			h.Run(Push("browse"), "wait 2");
			Assert.Equal(GUIController.ScreenType.Browse, h.App.scene.gui.GetCurrentScreen());
			Assert.Contains("MessageDialog/Title: \"News\"", h.Show());

			int browses = LogCount("Action load models response");
			// The JSON argument is passed as the launch intent. It has the same go-to, pid and mid
			// fields as a push, and the extra browse load shows that the screen really opened.
			h.Start("{\"go-to\":\"browse\",\"pid\":\"1\",\"mid\":\"0\"}");
			Assert.Equal(GUIController.ScreenType.Browse, h.App.scene.gui.GetCurrentScreen());
			Assert.Equal(browses + 1, LogCount("Action load models response"));
		}
	}

	[Fact]
	public void UnknownGoToIsLoggedAndOpensNothing()
	{
		using (Harness h = new Harness())
		{
			// Both the launch intent and the push name the same unknown screen, so two new log
			// lines are expected.
			int errors = LogCount("Unknown screen: shop");
			h.Start("{\"go-to\":\"shop\",\"pid\":\"1\",\"mid\":\"0\"}");
			h.App = PlayerApp.Start(null);
			h.Run(Push("shop"), "wait 2");
			Assert.Equal(errors + 2, LogCount("Unknown screen: shop"));
			Assert.Equal(GUIController.ScreenType.Welcome, h.App.scene.gui.GetCurrentScreen());
			Assert.Contains("MessageDialog/Title: \"News\"", h.Show());
		}
	}

	[Fact]
	public void FlurryRecordsScreenLoginMenuAndNotificationEvents()
	{
		using (Harness h = new Harness(account: "ann.lee@example.com"))
		{
			// Clears recorded events so that the records start with this app start.
			FlurryAndroid.Reset();
			h.Start();
			h.Run("tap ButtonShowSidebar", "wait 1", "tap ButtonLoginGoogle", "wait 2", Push("default"), "wait 1");
			h.Run("tap MessageDialog/ButtonOK", "tap ButtonShowSidebar", "wait 1", "tap ButtonBrowse", "wait 2");
			string[] records = FlurryAndroid.Records.Select(r => r.ToString()).ToArray();
			// Tutorial events may come first, so the first record not about the tutorial must be
			// the session start.
			Assert.Equal("Flurry StartSession YOUR_FLURRY_API_KEY", records.First(r => !r.Contains("tutorial")));
			// "Flurry Event /login/ iid=" is 25 characters long, so a length above 30 means the id
			// has at least 6 characters.
			Assert.Contains(records, r => r.StartsWith("Flurry Event /login/ iid=") && r.Length > 30);
			Assert.Contains("Flurry Event /menu/login success=True", records);
			Assert.Contains("Flurry Event /notification type=Info", records);
			// IndexOf gives -1 when the record is missing. The end >= 0 check runs first, so the
			// next record is read only when it is present, and that record must be the timed
			// browse enter.
			int end = System.Array.IndexOf(records, "Flurry EndTimedEvent /welcome/enter");
			Assert.True(end >= 0 && records[end + 1] == "Flurry Event /browse/enter (timed)");
		}
	}
}
