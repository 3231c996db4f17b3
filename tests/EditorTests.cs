// Open a new model in the editor, build the toy, rotate, scale, reset, move the
// camera.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EditorTests
{
	// A new model of the first game, opened from the welcome screen.
	public static Harness OpenNewModel(Harness h)
	{
		// Taps the first game on the welcome strip. The assert fails early if the editor did not
		// open, before any caller taps inside it.
		h.Start();
		h.Run("tap Strip/Game0", "wait 3");
		Assert.Equal(GUIController.ScreenType.Edit, h.App.scene.gui.GetCurrentScreen());
		return h;
	}

	/// <summary>
	/// Find returns null when no placeholder has the tag, so callers reading members of the result
	/// would throw.
	/// </summary>
	static ModelEditor.Placeholder Slot(Harness h, string tag)
	{
		return h.App.scene.modelEditor.GetPlaceholders().Find(p => p.placeholderData.tag == tag);
	}

	[Fact]
	public void PartsTexturesConflictsAndCutBuildTheToy()
	{
		using (Harness h = OpenNewModel(new Harness()))
		{
			Assert.Contains("PlaceholderButton(Clone)#4/Icon: texture tag-glasses", h.Show());
			h.Run("tap PlaceholderButton(Clone)#2", "wait 1", "tap ModelButton(Clone)#1", "wait 1");
			Assert.Equal("Heroes_hat_cap", Slot(h, "hat").assignedModelData.uid);
			Assert.Contains("hat/hat_cap-low(Clone)", h.Show());
			h.Run("tap TextureButton(Clone)#1", "wait 3");
			// Texture button #1 colours the hat's renderer material red.
			Assert.Equal(Color.red, Slot(h, "hat").model.GetComponentInChildren<Renderer>().material.color);

			// Taps the helmet's marker at its projected screen position, selecting the slot in the
			// scene rather than through its button.
			Vector3 marker = Camera.main.WorldToScreenPoint(Slot(h, "helmet").groupGO.transform.position);
			h.Run("tapat " + (int)marker.x + " " + (int)marker.y, "wait 1");
			Assert.Equal("helmet", h.App.scene.modelEditor.GetSelectedPlaceholderObject().placeholderData.tag);
			h.Run("tap ModelButton(Clone)#1", "wait 1");
			Assert.Equal("Heroes_helmet_viking", Slot(h, "helmet").assignedModelData.uid);
			// Putting a helmet in empties the hat slot, which conflicts with it, and the hat's
			// index drops to -1.
			Assert.Equal(-1, Slot(h, "hat").index);
			Assert.DoesNotContain("hat_cap-low", h.Show());
			// The helmet's own glasses slot goes with it when it is cut.
			h.Run("tap PlaceholderButton(Clone)#5", "wait 1", "tap ModelButton(Clone)#1", "wait 1", "tap PlaceholderButton(Clone)#3", "wait 1");
			Assert.Contains("helmet/glasses/glasses_star-low(Clone)", h.Show());
			// Model button #0 cuts the part. The helmet slot empties and the glasses on the helmet
			// go with it, which leaves five placeholders.
			h.Run("tap ModelButton(Clone)#0", "wait 1");
			Assert.Equal(-1, Slot(h, "helmet").index);
			Assert.DoesNotContain("helmet_viking-low", h.Show());
			Assert.DoesNotContain("glasses_star-low", h.Show());
			Assert.Equal(5, h.App.scene.modelEditor.GetPlaceholders().Count);
		}
	}

	// The second game has two sounds; the open and each pick play one.
	[Fact]
	public void AGameWithTwoSoundsKeepsTakingParts()
	{
		using (Harness h = new Harness())
		{
			// Start returns the harness, so Run can be chained to it.
			h.Start().Run("tap Welcome/GameButtons/Game1", "wait 2", "tap WelcomeGames/Strip/Game1", "wait 3");
			// Two picks in a row must both apply, so the hat ends up as the second choice.
			h.Run("tap PlaceholderButton(Clone)#2", "wait 1", "tap ModelButton(Clone)#1", "wait 1", "tap ModelButton(Clone)#2", "wait 1");
			Assert.Equal("Robots_hat_cone", Slot(h, "hat").assignedModelData.uid);
		}
	}

	[Fact]
	public void HandlesScaleWithinLimitsRotateAllowedAxesAndCameraOrbitsAndZooms()
	{
		using (Harness h = OpenNewModel(new Harness()))
		{
			h.Run("tap PlaceholderButton(Clone)#2", "wait 1", "tap ModelButton(Clone)#1", "wait 3");
			h.Run("drag ToolScale(Clone)#0 300 0", "wait 1");
			Transform hat = Slot(h, "hat").groupGO.transform;
			// A 300-pixel drag on the scale handle doubles the scale, compared to 3 decimals.
			Assert.Equal(2f, hat.localScale.x, 3);
			h.Run("drag ToolRotate(Clone)#0 0 200", "wait 1");
			Vector3 e = hat.localEulerAngles;
			// A vertical drag on the rotate handle turns the part only about y; x and z stay at 0.
			Assert.True(e.y > 1f);
			Assert.Equal(0f, e.x, 3);
			Assert.Equal(0f, e.z, 3);
			// Reset restores scale 1 and the identity rotation.
			h.Run("tap ToolReset", "wait 1");
			Assert.Equal(1f, hat.localScale.x, 3);
			Assert.Equal(Quaternion.identity, hat.localRotation);

			Transform cam = Camera.main.transform;
			Vector3 before = cam.position;
			// A drag on empty space moves the camera around the scene by more than one unit.
			h.Run("dragat 300 300 400 0", "wait 1");
			Assert.True(Vector3.Distance(before, cam.position) > 1f);
			float far = Vector3.Distance(cam.position, hat.position);
			// A pinch brings the camera more than one unit closer to the hat.
			h.Run("pinch 1024 768 2", "wait 3");
			Assert.True(Vector3.Distance(cam.position, hat.position) < far - 1f);
		}
	}
}
