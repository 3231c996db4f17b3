// Share the toy by e-mail, on Facebook and on Instagram from the editor.
using System.IO;
using System.Linq;
using Xunit;

public class ShareTests
{
	/// <summary>
	/// The prefix of every share dialog's path in the scene dump.
	/// </summary>
	const string Dialog = "UI Root/ShareDialog/";
	/// <summary>
	/// The prefix of the message dialog's text line. The quoted message follows it.
	/// </summary>
	const string Message = "UI Root/MessageDialog/Text: ";

	// The width and height of a PNG.
	static string Size(byte[] png)
	{
		// PNG stores width and height as big-endian 32-bit numbers at bytes 16-19 and 20-23 of its
		// header chunk. Only the low two bytes of each are read, which covers sizes up to 65535.
		// For 1024, bytes 18 and 19 are 4 and 0, giving (4 << 8) | 0 = 1024.
		return ((png[18] << 8) | png[19]) + "x" + ((png[22] << 8) | png[23]);
	}

	// A share result recorded by the Flurry stand-in since the record numbered from.
	static bool Logged(int from, string share, string result)
	{
		// Only records after index "from" count, so shares from earlier tests cannot satisfy the
		// check. The name carries the network, and the result parameter carries success, failure
		// or cancelled.
		return FlurryAndroid.Records.Skip(from).Any(r => r.Name == "/share/" + share && r.Parameters["result"] == result);
	}

	[Fact]
	public void EmailNeedsAnAddressShowsTheServersRefusalAndSendsTheSavedToy()
	{
		using (Harness h = BrowseTests.BuildToy(new Harness()))
		{
			// Both counts are taken first so the checks below see only this test's mails and
			// records.
			int sent = Harness.Server.EmailsSent.Count, from = FlurryAndroid.Records.Count;
			// Sending with no addresses is refused by the dialog, and the preview already shows a
			// 1024x768 image of the toy.
			h.Run("tap ButtonShareEmail", "wait 1", "tap ShareEmail/ButtonSend", "wait 1");
			Assert.Contains(Dialog + "BaseDialog/Preview: texture (image) 1024x768", h.Show());
			Assert.Contains(Message + "\"Please enter at least one email.\"", h.Show());

			// One bad address in the list makes the whole send fail: no mail is stored, the dialog
			// stays open and a failure is logged.
			h.Run("tap MessageDialog/ButtonOK", "type FieldEmails ann@example.com bob@", "tap ShareEmail/ButtonSend", "wait 3");
			string s = h.Show();
			Assert.Contains(Message + "\"The e-mail address 'bob@' is not valid.\"", s);
			Assert.Contains(Dialog + "ShareEmail/ButtonSend", s);
			Assert.Equal(sent, Harness.Server.EmailsSent.Count);
			Assert.True(Logged(from, "email", "failure"));

			// Comma-separated addresses become two recipients in the order they were typed.
			h.Run("tap MessageDialog/ButtonOK", "type FieldEmails ann@example.com, bob@example.org", "tap ShareEmail/ButtonSend", "wait 3");
			Assert.DoesNotContain(Dialog, h.Show());
			SentEmail mail = Harness.Server.EmailsSent.Last();
			Assert.Equal(new[] { "ann@example.com", "bob@example.org" }, mail.To);
			Assert.False(mail.Selfie);
			// The mail refers to a saved model whose FOML contains the hat part. Its stored PNG
			// has the preview's size, and its JSON names the same model id.
			Assert.Contains("Heroes_hat_cap", Harness.Server.Models[mail.ModelId].Foml);
			Assert.Equal("1024x768", Size(File.ReadAllBytes(mail.PngPath)));
			Assert.Contains("\"model_id\": \"" + mail.ModelId + "\"", File.ReadAllText(mail.JsonPath));
			Assert.True(Logged(from, "email", "success"));
		}
	}

	// The editor keeps landscape when the device turns; photo mode lets the screen turn, and in
	// portrait the portrait dialog pictures the photo and sends a selfie.
	[Fact]
	public void PortraitIsReachedInPhotoModeAndItsEmailSendsTheSelfie()
	{
		using (Harness h = BrowseTests.BuildToy(new Harness()))
		{
			// Turning the device in the editor leaves the screen at 2048x1536 landscape, and the
			// landscape share dialog opens.
			h.Run("key Escape", "orient portrait", "wait 1", "tap ButtonShareEmail", "wait 1");
			Assert.StartsWith("screen 2048x1536 LandscapeLeft", h.Show());
			Assert.Contains(Dialog + "ShareEmail/ButtonSend", h.Show());

			// Cancel closes that dialog. In photo mode the screen follows the turned device, so
			// the capture and the portrait dialog are used, and sending with no address fails in
			// the portrait message dialog.
			h.Run("tap ShareEmail/ButtonCancel", "tap ButtonPhoto", "wait 5", "tap ButtonTakePhoto", "wait 3", "tap SharePortrait/ButtonShareEmail", "wait 1", "tap ButtonSendSelfie", "wait 1");
			string s = h.Show();
			Assert.StartsWith("screen 1536x2048 Portrait", s);
			// The portrait preview is the landscape size turned around, 768x1024.
			Assert.Contains("UI Root/PortraitShareDialog/BaseDialog/Preview: texture (image) 768x1024", s);
			Assert.Contains("UI Root/PortraitMessageDialog/Text: \"Please enter at least one email.\"", s);

			h.Run("tap PortraitMessageDialog/ButtonOK", "type PortraitShareDialog/ShareEmail/FieldEmails ann@example.com", "tap ButtonSendSelfie", "wait 3");
			Assert.DoesNotContain("PortraitShareDialog", h.Show());
			SentEmail mail = Harness.Server.EmailsSent.Last();
			Assert.True(mail.Selfie);
			Assert.Equal("768x1024", Size(File.ReadAllBytes(mail.PngPath)));
			// After a selfie send, the portrait dialog's disableObject is left active.
			Assert.True(h.App.scene.gui.portraitShareDialog.disableObject.activeSelf);
		}
	}

	[Fact]
	public void FacebookPostsThroughSignInAndPublishPermissionAndFailsWithoutAnAccount()
	{
		// With a device account, posting signs in to Facebook. The post carries the typed message
		// and a 1024-pixel-wide image, and publish_actions ends up among the session's
		// permissions.
		using (Harness h = BrowseTests.BuildToy(new Harness(account: "ann.lee@example.com")))
		{
			int posts = FacebookUniShare.Posts.Count;
			h.Run("tap ButtonShareFacebook", "wait 1", "type FieldMessage My knight", "tap ShareFacebook/ButtonSend", "wait 1");
			string s = h.Show();
			Assert.Contains(Message + "\"The toy was posted on your wall.\"", s);
			Assert.DoesNotContain(Dialog, s);
			FacebookPost post = FacebookUniShare.Posts.Last();
			Assert.Equal(posts + 1, FacebookUniShare.Posts.Count);
			Assert.Equal("My knight", post.Message);
			Assert.Equal(1024, post.Width);
			Assert.Contains("publish_actions", P31.FacebookSession.Permissions);
		}
		// Without an account the post fails. The typed message stays in the field for another try,
		// and no post is added.
		using (Harness h = BrowseTests.BuildToy(new Harness()))
		{
			int posts = FacebookUniShare.Posts.Count, from = FlurryAndroid.Records.Count;
			h.Run("tap ButtonShareFacebook", "wait 1", "type FieldMessage My knight", "tap ShareFacebook/ButtonSend", "wait 1");
			string s = h.Show();
			Assert.Contains(Message + "\"Failed to post on Facebook.\"", s);
			Assert.Contains(Dialog + "ShareFacebook/FieldMessage: input \"My knight\"", s);
			Assert.Equal(posts, FacebookUniShare.Posts.Count);
			Assert.True(Logged(from, "facebook", "failure"));
		}
	}

	[Fact]
	public void InstagramPostsAndClosesFailsWithoutTheAppAndBackCancels()
	{
		using (Harness h = BrowseTests.BuildToy(new Harness()))
		{
			// The first start's tutorial takes the first back key.
			int from = FlurryAndroid.Records.Count;
			// Right after Send the dialog is still up with its preview. The two-second wait lets
			// the share finish and close it.
			h.Run("key Escape", "tap ButtonShareInstagram", "wait 1", "tap ShareInstagram/ButtonSend");
			Assert.Contains(Dialog + "ShareInstagram/Preview: texture (image) 1024x768", h.Show());
			h.Run("wait 2");
			Assert.DoesNotContain(Dialog, h.Show());
			// Exactly one share was recorded, with a 1024x768 image and the caption text.
			Assert.Equal("Instagram share (1024x768): www.toyshare.example @toyshareapp #ToyShare", SPSocialNetWork.SPInstagram.Shares.Single().ToString());

			// An empty app list makes Instagram look uninstalled. The next send fails, leaves the
			// dialog open and adds no share.
			UnityEngine.Device.Apps = "";
			h.Run("tap ButtonShareInstagram", "wait 1", "tap ShareInstagram/ButtonSend", "wait 2");
			Assert.Contains(Message + "\"Failed to post on Instagram.\"", h.Show());
			Assert.Contains(Dialog + "ShareInstagram/ButtonSend", h.Show());
			Assert.Single(SPSocialNetWork.SPInstagram.Shares);

			// Instagram's results are logged under /share/facebook, as Analytics.Share does.
			h.Run("tap MessageDialog/ButtonOK", "wait 1", "key Escape", "wait 1");
			// The back key cancels the open dialog and returns to the editor.
			Assert.DoesNotContain(Dialog, h.Show());
			Assert.Equal(GUIController.ScreenType.Edit, h.App.scene.gui.GetCurrentScreen());
			Assert.True(Logged(from, "facebook", "cancelled"));
		}
	}
}
