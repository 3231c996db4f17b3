// The project's parsing of the backend's replies (DataParser) and of a project file
// (ProjectDataParser), on replies of the backend replacement.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ParsingTests
{
	/// <summary>
	/// Logs in on the backend replacement and parses the reply only to get the session id. The raw
	/// reply is returned and the other outputs are dropped.
	/// </summary>
	static string Login(string ruid, out string suid)
	{
		string text = Harness.Get("proto/login/?ruid=" + ruid + "&ver=1.074&platform=android");
		BrowseData browse; Dictionary<string, List<string>> thumbs; List<string> welcome; bool debug; string iid, video, projects;
		DataParser.ParseLogin(text, out suid, out browse, out thumbs, out welcome, out debug, out iid, out video, out projects);
		return text;
	}

	[Fact]
	public void LoginGivesSessionWelcomeListAndProjects()
	{
		// Each test uses its own ruid, so each gets a separate user on the shared server.
		string text = Harness.Get("proto/login/?ruid=parse-login&ver=1.074&platform=android");
		string suid; BrowseData browse; Dictionary<string, List<string>> thumbs; List<string> welcome; bool debug; string iid, video, projects;
		DataParser.ParseLogin(text, out suid, out browse, out thumbs, out welcome, out debug, out iid, out video, out projects);
		Assert.False(string.IsNullOrEmpty(suid));
		// The welcome list keeps the backend's order, 1, 2, 0.
		Assert.Equal(new[] { "1", "2", "0" }, welcome);
		Assert.False(debug);
		Assert.EndsWith("projects.json", projects);
		// A fresh user has no models in project "1".
		Assert.Empty(browse.projects["1"]);

		ProjectData data;
		DataParser.ParseProjects(Harness.Get("AssetsBundles/android/projects.json"), out data);
		Assert.Equal("Heroes", data.GetProjectById("1").pathName);
		Assert.Equal("Robots", data.GetProjectByProjectPath("Robots").pathName);
	}

	[Fact]
	public void SavedModelComesBackInBrowseAndLoad()
	{
		string suid;
		Login("parse-browse", out suid);
		ModelData fresh;
		// Mid 0 asks for a new model's template. The second model, id 1, hangs from id 0 in
		// placeholder character1.
		string loadNew = Harness.Get("proto/load/?suid=" + suid + "&pid=1&mid=0");
		DataParser.ParseModelFOML(loadNew, out fresh);
		Assert.True(fresh.allowEdit);
		Assert.Equal(2, fresh.models.Count);
		Assert.Equal(0, fresh.models[1].parentId);
		Assert.Equal(1, fresh.models[1].id);
		Assert.Equal("character1", fresh.models[1].placeholderId);

		// The template's FOML comes as a JSON string with escaped quotes, which are unescaped
		// before it is posted back as a save.
		string foml = SimpleJSON.JSON.Parse(loadNew)["load_foml"].Value.Replace("\\\"", "\"");
		// The save posts the form fields along with an 8x6 PNG thumbnail.
		string saved = Harness.Post("proto/save/", new Dictionary<string, string> { { "suid", suid }, { "foml", foml }, { "pid", "1" }, { "mid", "0" } }, new Texture2D(8, 6).EncodeToPNG());
		string mid; int version;
		DataParser.ParseSaveResponse(saved, out mid, out version);
		Assert.Equal(1, version);

		BrowseData browse; Dictionary<string, List<string>> thumbs; List<string> screens;
		DataParser.ParseBrowse(Harness.Get("proto/browse/?suid=" + suid), out browse, out thumbs, out screens);
		List<BrowseData.Model> models = browse.projects["1"];
		// Index 0 of a project's browse list is the add-model slot, so the saved model is at index
		// 1. GetModelIndex counts the slot as well, and once the slots are removed only the model
		// is left.
		Assert.True(models[0].IsAddModelSlot());
		Assert.Equal(mid, models[1].id);
		Assert.Equal(1, browse.GetModelIndex("1", mid));
		// The thumbnail entry at index 1 names the saved model's id.
		Assert.Contains(mid, thumbs["1"][1]);
		browse.RemoveAddModelSlots();
		Assert.Single(browse.projects["1"]);
	}

	[Fact]
	public void PurchaseDataHasPriceDeliveryAndCancelReasons()
	{
		string suid;
		Login("parse-purchase", out suid);
		string loadNew = Harness.Get("proto/load/?suid=" + suid + "&pid=2&mid=0");
		string foml = SimpleJSON.JSON.Parse(loadNew)["load_foml"].Value.Replace("\\\"", "\"");
		string mid; int version;
		DataParser.ParseSaveResponse(Harness.Post("proto/save/", new Dictionary<string, string> { { "suid", suid }, { "foml", foml }, { "pid", "2" }, { "mid", "" } }, new Texture2D(4, 4).EncodeToPNG()), out mid, out version);

		// Starts a purchase for the model that was just saved.
		PurchaseData p = DataParser.ParsePurchaseData(Harness.Get("proto/purchase/init/?suid=" + suid + "&mid=" + mid));
		Assert.False(string.IsNullOrEmpty(p.id));
		Assert.True(p.defaultUnitCm);
		Assert.Equal("USD", p.price.currencyBilling);
		Assert.True(p.price.volumePrice > 0);
		Assert.Equal(3, p.cancelReasons.Count);
		Assert.Equal(1, p.cancelReasons[0].id);
		Assert.EndsWith("terms.txt", p.agreementTerms);
	}

	[Fact]
	public void ErrorRepliesGiveTheServersMessage()
	{
		string error, title, text;
		MessageDialog.Type type;
		// An unknown session id gets an error reply with a title, typed as Error.
		DataParser.ParseError(Harness.Get("proto/browse/?suid=nobody"), out error, out title, out text, out type);
		Assert.NotEqual(string.Empty, error);
		Assert.Equal(MessageDialog.Type.Error, type);
		Assert.NotEqual(string.Empty, title);
		// "no_error" counts as no error and leaves both the error and the title empty.
		DataParser.ParseError("{\"error\":\"no_error\"}", out error, out title, out text, out type);
		Assert.Equal(string.Empty, error);
		Assert.Equal(string.Empty, title);
		// Text that is not JSON gives an error beginning "Failed to parse".
		DataParser.ParseError("not json", out error, out title, out text, out type);
		Assert.StartsWith("Failed to parse", error);
	}

	[Fact]
	public void ProjectFileGivesTagsModelsIncludesAndBundles()
	{
		EngineHost.Reset();
		MainController main = new GameObject("Main").AddComponent<MainController>();
		// ParseProjects writes straight into the controller's projectData field.
		DataParser.ParseProjects(Harness.Get("AssetsBundles/android/projects.json"), out main.projectData);
		foreach (ProjectData.Project p in main.projectData.Projects)
			p.dataFileText = Harness.Get("AssetsBundles/android/" + p.pathName + "/Project.txt");
		GameData data;
		ProjectDataParser.AssetLoader loader;
		ProjectDataParser.ParseGameFOML(main.projectData.GetProjectByProjectPath("Robots").dataFileText, "Robots", true, true, null, main, out data, out loader);

		Assert.True(data.tags["hat"].cuttable);
		Assert.False(data.tags["postament"].cuttable);
		// Hat is cuttable and conflicts with helmet; postament is not cuttable.
		Assert.Equal(new List<string> { "helmet" }, data.tags["hat"].conflictingTags);
		Assert.Contains(data.models, m => m.uid == "Heroes_hat_cap");
		// Only the Heroes models that are included appear, and only those models' bundles are
		// listed for download.
		Assert.DoesNotContain(data.models, m => m.uid == "Heroes_hat_tophat");
		GameData.Model character = data.models[data.GetModelIndexById("Robots_char_bolt")];
		Assert.Equal(new List<string> { "hat1", "helmet1", "glasses1" }, character.placeholders.ConvertAll(p => p.uid));
		Assert.Same(data.tags["hat"], character.placeholders[0].tagData);
		// A placeholder uid the model does not have gives -1.
		Assert.Equal(-1, character.GetPlaceholderIndex("nose1"));
		Assert.Contains(character.GetBundlesToLoad().Keys, k => k.EndsWith("Robots/Models/Robots-char_bolt.unity3d"));
		Assert.Contains(loader.assetsBundles.Keys, k => k.EndsWith("Robots/Icons/Robots-icons.unity3d"));
		// An included model's own bundle is downloaded with the project's; a model left out is not.
		Assert.Contains(loader.assetsBundles.Keys, k => k.EndsWith("Heroes/Models/Heroes-hat_cap.unity3d"));
		Assert.DoesNotContain(loader.assetsBundles.Keys, k => k.EndsWith("Heroes/Models/Heroes-hat_tophat.unity3d"));
	}
}
