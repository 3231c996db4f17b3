// Save on leaving the editor, browse saved models, delete one.
using System.Linq;
using UnityEngine;
using Xunit;

public class BrowseTests
{
	// A toy with a red cap, built in a new model of the first game.
	public static Harness BuildToy(Harness h)
	{
		EditorTests.OpenNewModel(h);
		h.Run("tap PlaceholderButton(Clone)#2", "wait 1", "tap ModelButton(Clone)#1", "wait 1", "tap TextureButton(Clone)#1", "wait 1");
		return h;
	}

	/// <summary>
	/// Finds the one server model owned by the current user. Single throws on none or on more than
	/// one, so every caller also proves that saves reuse one record.
	/// </summary>
	static SavedModel Saved(Harness h)
	{
		string ruid = PlayerPrefs.GetString("ServerController.UserId");
		return Harness.Server.Models.Values.Single(m => m.OwnerRuid == ruid);
	}

	[Fact]
	public void LeavingTheEditorSavesTheToyAndItComesBackAsSaved()
	{
		using (Harness h = BuildToy(new Harness()))
		{
			// Two Escapes leave the editor, which saves the toy. The wait gives the save time to
			// reach the server.
			h.Run("key Escape", "key Escape", "wait 3");
			SavedModel m = Saved(h);
			// The first save gives version 1. Each later save of the same toy raises it by one:
			// leaving from the sidebar gives 2 and Print3D gives 3.
			Assert.Equal(1, m.Version);
			Assert.Contains("Heroes_hat_cap", m.Foml);
			Assert.Contains("color:red", m.Foml);
			// Checks the leading four bytes of the stored thumbnail.
			Assert.Equal(new byte[] { 137, 80, 78, 71 }, m.Thumb.Take(4));
			Assert.Contains("Strip/Game0/Button1/Thumb: texture (image) 256x256", h.Show());

			h.Run("tap Strip/Game0/Button1", "wait 3");
			// Reopening the saved toy must restore both the part and the texture in the hat slot.
			ModelEditor.Placeholder hat = h.App.scene.modelEditor.GetPlaceholders().Find(p => p.placeholderData.tag == "hat");
			Assert.Equal("Heroes_hat_cap", hat.assignedModelData.uid);
			Assert.Equal("color:red", hat.assignedTextureData.name);
			h.Run("tap ButtonShowSidebar", "wait 1", "tap ButtonWelcome", "wait 3");
			Assert.Equal(2, m.Version);
			h.Run("tap Strip/Game0/Button1", "wait 3", "tap ButtonPrint3D", "wait 3");
			Assert.Equal(3, m.Version);
			// After three saves the owner still has exactly one model, so no copies were made.
			Assert.Single(Harness.Server.Models.Values, x => x.OwnerRuid == m.OwnerRuid);
		}
	}

	[Fact]
	public void BrowseSelectsCollapsesDeletesAndShowsViewOnlyModels()
	{
		using (Harness h = BuildToy(new Harness()))
		{
			h.Run("key Escape", "key Escape", "wait 3", "tap ButtonShowSidebar", "wait 1", "tap ButtonBrowse", "wait 3");
			string game = "BrowseGame(Clone)#0/";
			string show = h.Show();
			Assert.Contains(game + "LabelName: \"Hero Toys\"", show);
			// Model #0 of each game is the add-model slot and shows the add sprite. The saved toy
			// is therefore Model #1.
			Assert.Contains(game + "Model(Clone)#0/Button1EditModel: sprite ButtonAddModel", show);
			Assert.Contains(game + "Model(Clone)#1/LabelStatus: \"Saved\"", show);
			// The delete button appears only while a model is selected. Tapping a thumbnail
			// selects it, and tapping it again unselects it.
			Assert.DoesNotContain("Button3DeleteModel", show);
			h.Run("tap " + game + "Model(Clone)#1/Thumb", "wait 1");
			Assert.Contains(game + "Model(Clone)#1/Button3DeleteModel", h.Show());
			Assert.Contains("LabelDetailTextKeys(Clone)#0: \"Created\"", h.Show());
			h.Run("tap " + game + "Model(Clone)#1/Thumb", "wait 1");
			Assert.DoesNotContain("Button3DeleteModel", h.Show());
			// Tapping the game's Top collapses its whole model list. The next tap expands it again
			// before the model is reselected.
			h.Run("tap " + game + "Top", "wait 1");
			Assert.DoesNotContain(game + "Model", h.Show());
			h.Run("tap " + game + "Top", "wait 1", "tap " + game + "Model(Clone)#1/Thumb", "wait 1");

			// Cancel keeps the model, and Saved finding it proves that. After OK the server record
			// is gone and the entry leaves the list.
			h.Run("tap " + game + "Model(Clone)#1/Button3DeleteModel", "wait 1", "tap MessageDialog/ButtonCancel", "wait 1");
			SavedModel m = Saved(h);
			h.Run("tap " + game + "Model(Clone)#1/Button3DeleteModel", "wait 1", "tap MessageDialog/ButtonOK", "wait 3");
			Assert.False(Harness.Server.Models.ContainsKey(m.Id));
			Assert.DoesNotContain(game + "Model(Clone)#1", h.Show());

			// Only the add slot is left, and its edit button opens the editor on a new model,
			// whose id is "0".
			h.Run("tap " + game + "Model(Clone)/Button1EditModel", "wait 3");
			Assert.Equal(GUIController.ScreenType.Edit, h.App.scene.gui.GetCurrentScreen());
			Assert.Equal("0", h.App.scene.modelEditor.modelIdPublic);

			// Reopening browse with a selection scrolls to it each time, the list staying in view.
			string robots = "BrowseGame(Clone)#1/";
			// The browse sequence is reused after each edit. The model last opened stays selected
			// in the robots list, so its delete button is shown.
			string[] browse = { "tap ButtonShowSidebar", "wait 1", "tap ButtonBrowse", "wait 3" };
			h.Run(browse);
			h.Run("tap " + robots + "Model(Clone)/Button1EditModel", "wait 3");
			h.Run(browse);
			h.Run("tap " + robots + "Model(Clone)#1/Button1EditModel", "wait 3");
			h.Run(browse);
			Assert.Contains(robots + "LabelName: \"Robot Toys\"", h.Show());
			Assert.Contains(robots + "Model(Clone)#1/Button3DeleteModel", h.Show());
		}
	}

	[Fact]
	public void PartInAnotherPartsPlaceholderComesBackWhereItWas()
	{
		using (Harness h = EditorTests.OpenNewModel(new Harness()))
		{
			// Hat slot left empty; viking helmet with glasses in its own slot, and glasses on the character.
			h.Run("tap PlaceholderButton(Clone)#3", "wait 1", "tap ModelButton(Clone)#1", "wait 1",
				"tap PlaceholderButton(Clone)#5", "wait 1", "tap ModelButton(Clone)#1", "wait 1",
				"tap PlaceholderButton(Clone)#4", "wait 1", "tap ModelButton(Clone)#0", "wait 1",
				"key Escape", "key Escape", "wait 3", "tap Strip/Game0/Button1", "wait 3");
			// The instance paths show the nesting: the star glasses sit under the helmet, and the
			// round glasses sit directly under the character.
			string show = h.Show();
			Assert.Contains("character/helmet/helmet_viking-low(Clone)", show);
			Assert.Contains("character/helmet/glasses/glasses_star-low(Clone)", show);
			Assert.Contains("character/glasses/glasses_round-low(Clone)", show);
		}
	}

	[Fact]
	public void ModelTheBackendMarksNotEditableOpensViewOnly()
	{
		using (Harness h = BuildToy(new Harness()))
		{
			h.Run("key Escape", "key Escape", "wait 3");
			// Sets Ordered on the server record directly, so the next browse reply marks the model
			// as not editable.
			Saved(h).Ordered = true;
			h.Run("tap ButtonShowSidebar", "wait 1", "tap ButtonBrowse", "wait 3");
			// A model that cannot be edited gets the view sprite instead of the edit sprite. The
			// editor then opens with no placeholder buttons and no Print3D.
			Assert.Contains("Button1EditModel: sprite ButtonView3D", h.Show());
			h.Run("tap BrowseGame(Clone)#0/Model(Clone)#1/Button1EditModel", "wait 3");
			string show = h.Show();
			Assert.Contains("LabelNotAllowEdit: \"This model can not be edited.\"", show);
			Assert.DoesNotContain("PlaceholderButton(Clone)", show);
			Assert.DoesNotContain("ButtonPrint3D", show);
		}
	}
}
