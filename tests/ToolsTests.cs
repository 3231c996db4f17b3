// The editor-side tools (DeletePlayerPrefs from the inspector's menu,
// ProjectDataParser's project file edits), the card number check and the PayPal sample.
using System.IO;
using System.Linq;
using Player;
using SimpleJSON;
using UnityEngine;
using Xunit;

public class ToolsTests
{
	[Fact]
	public void DeletePlayerPrefsMenuGivesTheNextStartTheTutorialAndANewUser()
	{
		using (Harness h = new Harness())
		{
			// Four starts leave the tutorial behind, and the test relies only on it being gone by
			// then.
			for (int i = 0; i < 4; i++) h.Start();
			Assert.DoesNotContain("Tutorial/", h.Show());
			string user = PlayerPrefs.GetString("ServerController.UserId");
			// The menu command returns no output, and the prefs file on disk becomes an empty JSON
			// object.
			Assert.Equal("", h.Run("menu DeletePlayerPrefs Execute"));
			Assert.Equal("{}", File.ReadAllText(Path.Combine(h.DataDir, "PlayerPrefs.json")));
			// Quitting before Start makes the next start read the emptied prefs. The tutorial then
			// begins at its first image without a skip button, and a new user is registered.
			h.App.Quit();
			h.Start();
			string show = h.Show();
			Assert.Contains("Tutorial/Image: texture tutorial1", show);
			Assert.DoesNotContain("Tutorial/ButtonSkip", show);
			Assert.NotEqual(user, PlayerPrefs.GetString("ServerController.UserId"));
			Assert.True(Harness.Server.Users.ContainsKey(PlayerPrefs.GetString("ServerController.UserId")));
		}
	}

	[Fact]
	public void SampleButtonReportsCancelUnlessTheTestPaid()
	{
		using (Harness h = new Harness())
		{
			// The sample app replaces the harness app, and its button is pressed by its label.
			h.App = PlayerApp.StartSample();
			int from = Debug.History.Count;
			// With no paid id set, the payment reports a cancel. After SetPaid the same button
			// reports completion and logs that id.
			h.Run("gui Buy with PayPal", "wait 0.1");
			Assert.Contains("Log: PayPalPaymentDidCancel", Debug.History.Skip(from));
			AndroidSide.PayPalWrapper.SetPaid("PAY-TOOLS-1");
			from = Debug.History.Count;
			h.Run("gui Buy with PayPal", "wait 0.1");
			Assert.Equal(new[] { "Log: PayPalPaymentDidComplete", "Log: PAY-TOOLS-1" }, Debug.History.Skip(from).Where(l => l.Contains("PAY-TOOLS") || l.Contains("Did")));
		}
	}

	static Transform Placeholder(string name, Vector3 position, Vector3 euler)
	{
		// Creates a named object at a given world position and rotation, as input for the parser's
		// placeholder calls.
		Transform t = new GameObject(name).transform;
		t.position = position;
		t.eulerAngles = euler;
		return t;
	}

	/// <summary>
	/// Rotations pass through floats and text parsing, so vectors are compared within 0.001 and the
	/// actual value is printed on failure.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 1e-3f, actual.ToString()); }

	[Fact]
	public void ProjectFileEditsLandInTheJsonAndParseBack()
	{
		string text = File.ReadAllText(Path.Combine(Resources.Root, "Demo", "Project.txt"));
		JSONNode root = JSON.Parse(text);
		// Marks the log so that only errors logged by this test are counted below.
		int from = Debug.History.Count;

		// AddAsset appends a third object. The test expects uid Demo_H_beret, tag hat and scale
		// (1, 1).
		ProjectDataParser.AddAsset(root, "beret", "Root/Demo/Assets/Hats/beret/beret.fbx");
		JSONNode added = root["objects"][2];
		Assert.Equal("Demo_H_beret", added["uid"].Value);
		Assert.Equal("hat", added["tags"][0].Value);
		Assert.Equal("(1, 1)", added["allowScale"].Value);

		string id, tag;
		// A LeftHand placeholder maps to uid lefthand1 and tag handLeft.
		ProjectDataParser.GetPlaceholderInfo(Placeholder("Placeholder_LeftHand", Vector3.zero, Vector3.zero), out id, out tag);
		Assert.Equal(new[] { "lefthand1", "handLeft" }, new[] { id, tag });
		// Placeholders are added to the beret and the cap. The mustache keeps its position and
		// rotation and gets scale (1, 2), no rotation and cut 1, while the cap's glasses get
		// rotate (0, 1, 0).
		ProjectDataParser.AddPlaceholder(root, "Demo_H_beret", Placeholder("Placeholder_Mustache", new Vector3(1, 2, 3), new Vector3(0, 45, 0)));
		ProjectDataParser.AddPlaceholder(root, "Demo_H_cap", Placeholder("Placeholder_Glasses", new Vector3(0, 1, 0), Vector3.zero));
		JSONNode mustache = added["placeholders"][0];
		Assert.Equal("mustache1|mustache|(1, 2, 3)|(1, 2)|(0, 0, 0)|1", string.Join("|", new[] { "uid", "attachObjectTag", "position", "allowScale", "allowRotate", "allowCut" }.Select(k => mustache[k].Value)));
		Near(new Vector3(0, 45, 0), DataParser.ParseVector3(mustache["rotation"].Value));
		Assert.Equal("(0, 1, 0)", root["objects"][1]["placeholders"][0]["allowRotate"].Value);

		// Updating a known placeholder and a known volume logs no error. An unknown placeholder,
		// tag or model each logs one "Failed to find" error, three in all.
		ProjectDataParser.UpdatePlaceholder(root, "Demo_P_round", "hat1", Placeholder("Placeholder_Hat", new Vector3(0, 3.5f, 0.5f), new Vector3(0, 90, 0)));
		ProjectDataParser.UpdateVolume(root, "cap", 2.5f, 0.75f);
		Assert.DoesNotContain(Debug.History.Skip(from), l => l.StartsWith("Error"));
		ProjectDataParser.UpdatePlaceholder(root, "Demo_P_round", "hand1", Placeholder("Placeholder_Hand", Vector3.zero, Vector3.zero));
		ProjectDataParser.UpdateVolume(root, "boot", 1, 1);
		ProjectDataParser.AddPlaceholder(root, "Demo_X", Placeholder("Placeholder_Hat", Vector3.zero, Vector3.zero));
		Assert.Equal(3, Debug.History.Skip(from).Count(l => l.StartsWith("Error: Failed to find")));

		GameData data;
		// The edited JSON is serialised and parsed back as FOML, so every edit must survive the
		// round trip.
		ProjectDataParser.ParseSingleGameFOML("Demo/Project.txt", root.ToString(), out data);
		Assert.Equal(new[] { "Demo_P_round", "Demo_H_cap", "Demo_H_beret" }, data.models.Select(m => m.uid));
		GameData.Placeholder hat = data.models[0].placeholders[0];
		Assert.Equal("hat1 (0.0, 3.5, 0.5)", hat.uid + " " + hat.position);
		Near(new Vector3(0, 90, 0), hat.rotation);
		Assert.Equal(new[] { 2.5f, 0.75f }, new[] { data.models[1].volumeSolid, data.models[1].volumeHollow });
		Assert.Equal("glasses1", data.models[1].placeholders[0].uid);
		Assert.Equal(new[] { "hat" }, data.models[2].tags);
		Assert.Equal("mustache", data.models[2].placeholders[0].tag);
	}

	[Fact]
	public void SingleProjectParsesFromResourcesAsWritten()
	{
		GameData data;
		// With null text, the project is read from resources by its path.
		ProjectDataParser.ParseSingleGameFOML("Demo/Project.txt", null, out data);
		// Tags keep their order from the file.
		Assert.Equal(new[] { "postament", "hat", "glasses" }, data.tags.Keys);
		Assert.True(data.tags["hat"].cuttable);
		Assert.False(data.tags["glasses"].enabled);
		GameData.Model round = data.models[0];
		Assert.Equal(new Vector2(1, 2), round.allowScale);
		Assert.Equal(new[] { "wood", "stone" }, round.textures.Select(t => t.name));
		Assert.Equal("wood", round.defaultTexture);
		Assert.Equal(new[] { 11.5f, 4.25f }, new[] { round.volumeSolid, round.volumeHollow });
		Assert.Equal(new[] { "hat1", "glasses1" }, round.placeholders.Select(p => p.uid));
		Assert.Empty(data.models[1].placeholders);
	}

	/// <summary>
	/// 4111111111111112 and 378282246310006 break the Luhn check digit of their valid neighbours.
	/// 9111111111111110 keeps a correct check digit but has no card type's prefix. Spaces and
	/// dashes are accepted in valid numbers.
	/// </summary>
	[Theory]
	[InlineData("4111 1111 1111 1111", true)]
	[InlineData("4012-8888-8888-1881", true)]
	[InlineData("378282246310005", true)]
	[InlineData("4111111111111112", false)]
	[InlineData("378282246310006", false)]
	[InlineData("9111111111111110", false)]
	public void CardNumberNeedsATypesPrefixAndLength(string number, bool valid)
	{
		Assert.Equal(valid, CreditCardValidation.IsValid(number));
	}
}
