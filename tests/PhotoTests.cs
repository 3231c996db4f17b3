// The AR photo and selfie mode, and the AR image target's tracking.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Vuforia;
using Xunit;

public class PhotoTests
{
	// The editor with a new model (first-run tutorial skipped by the back key), then photo mode.
	static Harness OpenPhoto(Harness h)
	{
		// The two-second wait outlasts the loading screen, which is still up at 0.3 seconds, so
		// callers inspect the photo UI itself.
		EditorTests.OpenNewModel(h).Run("key Escape", "tap ButtonPhoto", "wait 2");
		return h;
	}

	/// <summary>
	/// Formats a screen point as "x y" with the invariant culture so harness commands read the same
	/// under any locale: (512.5, 300) becomes "512.5 300" and never "512,5 300". The z value is
	/// dropped.
	/// </summary>
	static string At(Vector3 p) { return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture); }

	[Fact]
	public void PhotoModeMovesTheToyShootsSwapsRotatesSharesASelfieAndGoesBackToTheEditor()
	{
		using (Harness h = EditorTests.OpenNewModel(new Harness()))
		{
			// Flurry records are counted before photo mode opens, so the final check sees only
			// this test's selfie events.
			int flurry = FlurryAndroid.Records.Count;
			h.Run("key Escape", "tap ButtonPhoto", "wait 0.3");
			// At 0.3 seconds the switch is still loading, so the two-second wait below is needed
			// before the photo UI appears.
			Assert.Contains("LoadingScreen/ProgressText: \"Please wait ...\"", h.Show());
			h.Run("wait 2");
			string s = h.Show();
			Assert.Contains("PhotoUI/PhotoStatus/Label: \"You can position, rotate and scale calrotix.", s);
			Assert.Contains("ARCamera: AR camera running CAMERA_DEFAULT, feed scale (1.0, 1.0, 1.0)", s);
			Assert.Contains("PhotoUI/ButtonSwapCamera", s);
			Assert.DoesNotContain("Editor/", s);
			// The ground's line in the scene dump ends with its material. In photo mode it is a
			// transparent material with alpha 0, and the last block checks that it turns back into
			// an opaque Diffuse.
			Assert.EndsWith("Transparent/VertexLit with Z RGBA(1.000, 1.000, 1.000, 0.000)", s.Split('\n').Single(l => l.StartsWith("Scene(Clone)/Ground")).Trim());

			// A drag on the toy moves it, one beside it orbits the camera; a pinch scales up to the limit.
			Transform toy = GameObject.Find("ModelRoot(Clone)").transform;
			Camera cam = Camera.main;
			Vector3 camStart = cam.transform.position;
			// The drag starts at the screen projection of a world point four units up, which lies
			// on the toy. A 300-pixel drag to the right is expected to carry the toy below x = -3
			// while the camera stays where it was.
			h.Run("dragat " + At(cam.WorldToScreenPoint(new Vector3(0, 4, 0))) + " 300 0");
			Assert.True(toy.position.x < -3);
			Assert.Equal(camStart, cam.transform.position);
			Vector3 moved = toy.position;
			float distance = Vector3.Distance(cam.transform.position, moved);
			// Starting at (300, 300), off the toy, a drag orbits the camera instead. The toy stays
			// still, the camera's height and its distance to the toy hold to three places, and its
			// x passes 5.
			h.Run("dragat 300 300 400 0");
			Assert.Equal(moved, toy.position);
			Assert.True(cam.transform.position.x > 5);
			Assert.Equal(camStart.y, cam.transform.position.y, 3);
			Assert.Equal(distance, Vector3.Distance(cam.transform.position, moved), 3);
			// (1024, 768) is the centre of the 2048x1536 landscape screen. A 1.5x pinch there
			// should leave the scale between 1.5 and 1.7.
			h.Run("pinch 1024 768 1.5");
			Assert.InRange(toy.localScale.x, 1.5f, 1.7f);
			// Two 4x pinches in a row reveal the cap: the first reaches it, and the second leaves
			// the scale unchanged at a value of at least 3.
			h.Run("pinch 1024 768 4");
			float max = toy.localScale.x;
			h.Run("pinch 1024 768 4");
			Assert.True(max >= 3 && toy.localScale.x == max);

			// Take freezes the background; back (and retake) returns to the live view.
			h.Run("tap ButtonTakePhoto", "wait 1");
			s = h.Show();
			// The frozen background has the landscape screen's size and replaces the AR feed, so
			// no AR camera line remains.
			Assert.Contains("PhotoBackgroundCamera: background 2048x1536", s);
			Assert.DoesNotContain("AR camera", s);
			Assert.Contains("\"You still can position, rotate and scale calrotix. \\n Share picture when ready.\"", s);
			Assert.Contains("ShareLandscape/ButtonRetake", s);
			// The first capture's texture is kept so a later check can show the second capture
			// released it. A destroyed Unity object compares equal to null.
			Texture first = PhotoController.instance.backgroundGUITexture.texture;
			// Back from the shared picture returns to the live AR view, not to the editor.
			h.Run("key Escape", "wait 2");
			s = h.Show();
			Assert.Contains("AR camera running CAMERA_DEFAULT", s);
			Assert.DoesNotContain("background", s);

			// The front camera is mirrored across the screen's long side.
			h.Run("tap ButtonSwapCamera", "orient portrait", "wait 0.5");
			s = h.Show();
			Assert.StartsWith("screen 1536x2048 Portrait", s);
			Assert.Contains("AR camera running CAMERA_FRONT, feed scale (1.0, -1.0, 1.0)", s);
			Assert.Contains("PhotoUI/ButtonTakePhoto", s);
			h.Run("orient landscape", "wait 0.5");
			Assert.Contains("AR camera running CAMERA_FRONT, feed scale (-1.0, 1.0, 1.0)", h.Show());

			// A selfie shared from the portrait layout reaches the outbox marked as one.
			int sent = Harness.Server.EmailsSent.Count;
			// The capture is retaken in portrait so that the portrait share layout and its selfie
			// send button are used.
			h.Run("orient portrait", "wait 0.5", "tap ButtonTakePhoto", "wait 1", "tap SharePortrait/ButtonShareEmail", "wait 0.5",
				"type PortraitShareDialog/ShareEmail/FieldEmails friend@example.com", "tap ButtonSendSelfie", "wait 2");
			SentEmail mail = Harness.Server.EmailsSent.Skip(sent).Single();
			// Each capture frees the one before it.
			Assert.True(first == null && PhotoController.instance.backgroundGUITexture.texture != null);
			Assert.True(mail.Selfie);
			Assert.Equal(new[] { "friend@example.com" }, mail.To);

			// Back twice: to the live view, then out to the editor, in landscape, materials restored.
			h.Run("key Escape", "wait 2", "key Escape", "wait 2");
			s = h.Show();
			// Leaving photo mode brings back the landscape editor, even though the device was last
			// turned to portrait.
			Assert.StartsWith("screen 2048x1536 LandscapeLeft, editor screen Edit", s);
			Assert.Contains("Editor/ButtonPrint3D", s);
			Assert.DoesNotContain("PhotoUI", s);
			Assert.Contains("camera EditorScene/ModelCamera", s);
			Assert.EndsWith("Diffuse RGBA(1.000, 1.000, 1.000, 1.000)", s.Split('\n').Single(l => l.StartsWith("Scene(Clone)/Ground")).Trim());
			Assert.Contains("ModelRoot/postament/character/char_knight-low(Clone)", s);
			// The photo-mode copy of the toy is destroyed, while the editor's model tree stays in
			// place.
			Assert.Null(GameObject.Find("ModelRoot(Clone)"));
			// There are two takeSelfie events, one per capture. Filtering on "Selfie" drops any
			// other events logged in the meantime.
			Assert.Equal(new[] { "openSelfie", "takeSelfie", "takeSelfie", "shareSelfie", "shareSelfieSuccess" },
				FlurryAndroid.Records.Skip(flurry).Where(r => r.Name.Contains("Selfie")).Select(r => r.Name));
		}
	}

	[Fact]
	public void WithoutAFrontCameraSwapIsHiddenAndKeepsTheBackCameraAndCloseRestoresTheEditor()
	{
		// This harness offers only a back camera.
		using (Harness h = OpenPhoto(new Harness(cameras: "back")))
		{
			string s = h.Show();
			Assert.Contains("PhotoUI/ButtonTakePhoto", s);
			Assert.DoesNotContain("ButtonSwapCamera", s);
			// swapCamera is called directly because its button is hidden. It must keep the back
			// camera as the default and leave the feed unmirrored.
			PhotoController.instance.swapCamera();
			Assert.Equal(CameraDevice.CameraDirection.CAMERA_BACK, PhotoController.instance.defaultDirection);
			Assert.Contains("AR camera running CAMERA_DEFAULT, feed scale (1.0, 1.0, 1.0)", h.Show());

			// Close leaves photo mode in one step, unlike the back key. It stops the camera device
			// and restores the opaque ground material.
			h.Run("tap ButtonClose", "wait 1");
			s = h.Show();
			Assert.Contains("Editor/ButtonPhoto", s);
			Assert.DoesNotContain("AR camera", s);
			Assert.Contains("Diffuse RGBA(1.000, 1.000, 1.000, 1.000)", s);
			Assert.False(CameraDevice.IsRunning);
			Assert.False(PhotoController.instance.isOpen);
		}
	}

	[Fact]
	public void ImageTargetShowsWhileTheARCameraRunsAndHidesWhenItStops()
	{
		using (Harness h = OpenPhoto(new Harness()))
		{
			GameObject frame = GameObject.Find("Frame");
			// Renderer, collider and wireframe are read together and reported in that order. All
			// three are expected to switch on and off at once.
			System.Func<bool[]> shown = () => new[] { frame.GetComponent<Renderer>().enabled, frame.GetComponent<Collider>().enabled, frame.GetComponent<WireframeBehaviour>().enabled };
			Assert.Equal(new[] { true, true, true }, shown());
			Assert.Contains("ImageTarget/Frame", h.Show());
			// Taking a photo stops the AR camera, which the log reports as the target lost, and
			// the frame hides.
			h.Run("tap ButtonTakePhoto", "wait 1");
			Assert.Equal(new[] { false, false, false }, shown());
			Assert.Contains("Trackable ToyMarker lost", Debug.History.Last(l => l.Contains("Trackable")));
			// Retake restarts the camera, the target is found again and the frame comes back.
			h.Run("tap ShareLandscape/ButtonRetake", "wait 2");
			Assert.Equal(new[] { true, true, true }, shown());
			Assert.Contains("Trackable ToyMarker found", Debug.History.Last(l => l.Contains("Trackable")));
			// Closing photo mode hides the frame once more.
			h.Run("tap ButtonClose", "wait 1");
			Assert.Equal(new[] { false, false, false }, shown());
		}
	}
}
