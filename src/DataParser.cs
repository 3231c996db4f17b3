/*
 * Turns server JSON responses into the app's data objects and builds the JSON sent back, all
 * through static methods over SimpleJSON. Login responses reuse the browse parser, and the browse
 * parser hands each project's model array to a helper that fills parallel model and thumbnail
 * lists. A scene travels as an embedded JSON string: BuildModelFOML writes vectors with the
 * invariant ToString overloads and ParseModelFOML reads them back with ParseVector3, so the two
 * formats must stay matched. Other methods read error and message fields, project lists, save
 * results and purchase data.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;

/**
 * Class for parsing JSONs made by server.
 */
public class DataParser
{
    // Sync with server code!
    private const int kModelFOMLVersion = 3;

    /// <summary>
    /// The message outputs start empty with Info type, so when the response cannot be parsed only
    /// serverError carries information, holding the raw text.
    /// </summary>
    public static void ParseError(string responseText, out string serverError, out string messageTitle,
		    out string messageText, out MessageDialog.Type messageType)
    {
	messageTitle = string.Empty;
	messageText = string.Empty;
	messageType = MessageDialog.Type.Info;
        
        SimpleJSON.JSONClass o = new SimpleJSON.JSONClass();

        try
        {
            o = SimpleJSON.JSON.Parse(responseText).AsObject;
        }
        catch (Exception)
        {
            UnityEngine.Debug.LogError("Failed parsing responseText: " + responseText);
	    serverError = "Failed to parse result: '" + responseText + "'";
            return;
        }

        SimpleJSON.JSONNode no = o;
        if (no == null)
        {
            serverError = "Response is not valid JSON: '" + responseText + "'";
            return;
        }

        // The literal "no_error" becomes an empty string, so callers treat an empty serverError as
        // success.
        serverError = no["error"];
	if (serverError == "no_error") {
	    serverError = string.Empty;
	}

        // The optional show_message object fills the dialog title, text and type; without it they
        // keep their empty and Info defaults.
        SimpleJSON.JSONNode messageO = no["show_message"];
        if (messageO != null) {
            messageTitle = messageO["title"];
            messageText = messageO["text"];
            messageType = ParseMessageType(messageO["type"]);
        }
    }

    /// <summary>
    /// Maps "error" to Error and "inf" to Info; any other string is logged and also treated as
    /// Info, so Confirm is never produced here.
    /// </summary>
    public static MessageDialog.Type ParseMessageType(string messageTypeStr)
    {
        if (messageTypeStr == "error") {
            return MessageDialog.Type.Error;
        } else if (messageTypeStr == "inf") {
            return MessageDialog.Type.Info;
        } else {
            Debug.LogError("Unknown message type: " + messageTypeStr);
            return MessageDialog.Type.Info;
        }
    }

    /// <summary>
    /// Reads the session fields from the login response, then parses the same text again as a
    /// browse response to fill the project, thumbnail and screen outputs.
    /// </summary>
    public static void ParseLogin(string responseText, out string suid, out BrowseData browseData,
			out Dictionary<string, List<string>> thumbs, out List<string> screens,
			out bool debugMode, out string iid, out string videoUrl,
			out string projectsUrl)
    {
        SimpleJSON.JSONNode no = SimpleJSON.JSON.Parse(responseText);
        
	suid = no["store_suid"].Value;
	SimpleJSON.JSONNode debugModeNode = no["debug_mode"];
	// Debug mode is on only when debug_mode is present and its value is exactly "on".
	debugMode = (debugModeNode != null && debugModeNode.Value == "on");
	iid = no["iid"];
	videoUrl = no["youtube_video"];
	projectsUrl = no["externalContentURL"];

	ParseBrowse(responseText, out browseData, out thumbs, out screens);
    }
    
    /// <summary>
    /// Builds one Project per entry of the projects array, after logging the whole response.
    /// </summary>
    public static void ParseProjects(string responseText, out ProjectData projectData)
    {
	projectData = new ProjectData();

	Debug.Log(responseText);
	SimpleJSON.JSONNode no = SimpleJSON.JSON.Parse(responseText);
	SimpleJSON.JSONArray projects = no["projects"].AsArray;
	
	projectData.Projects = new List<ProjectData.Project>();
	for (int i = 0; i < projects.Count; i++) {
	    string id = string.Empty;
	    // Entries without a pid keep an empty id.
	    if (projects[i]["pid"] != null) {
		id = projects[i]["pid"];
	    }
	    projectData.Projects.Add(new ProjectData.Project(id, projects[i]["name"],
		    projects[i]["pathName"], projects[i]["version"]));
	}
    }

    /// <summary>
    /// recent_models is an object keyed by project whose values are model arrays; thumbs gets the
    /// same keys with lists in the same order, so thumbs[key][i] belongs to
    /// browseData.projects[key][i].
    /// </summary>
    public static void ParseBrowse(string responseText, out BrowseData browseData,
			out Dictionary<string, List<string>> thumbs, out List<string> screens)
    {
	browseData = new BrowseData();
	thumbs = new Dictionary<string, List<string>>();

        SimpleJSON.JSONNode no = SimpleJSON.JSON.Parse(responseText);

        SimpleJSON.JSONClass projectsNode = no["recent_models"].AsObject;
	// A missing recent_models leaves both the browse data and thumbs empty.
	if (projectsNode != null) {
	    foreach (KeyValuePair<string, SimpleJSON.JSONNode> kvp in projectsNode) {
		List<BrowseData.Model> models;
		List<string> modelThumbs;
		ParseProjectModels(kvp.Value, out models, out modelThumbs);
		browseData.projects[kvp.Key] = models;
		thumbs[kvp.Key] = modelThumbs;
	    }
	}
	
	screens = new List<string>();
	// welcome_pack_list is an optional array of strings; screens stays empty without it.
	if (no["welcome_pack_list"] != null) {
	    SimpleJSON.JSONArray array = no["welcome_pack_list"].AsArray;

	    for (int i = 0; i < array.Count; i++) {
		screens.Add(array[i].Value);
	    }
	}
    }

    /// <summary>
    /// Adds one model and one thumbnail URL per array item, keeping the two lists' indexes matched.
    /// </summary>
    private static void ParseProjectModels(SimpleJSON.JSONNode recent,
		    out List<BrowseData.Model> models, out List<string> thumbs)
    {
	models = new List<BrowseData.Model>();
	thumbs = new List<string>();

	for (int i = 0; i < recent.Count; i++) {
	    BrowseData.Model model = new BrowseData.Model();
	    SimpleJSON.JSONNode item = recent[i];
	    model.id = item["model_id"].Value;
	    model.saveVersion = item["foml_version"].AsInt;
	    model.statusText = item["status_text"].Value;
	    model.statusIcon = item["status_icon"].Value;
	    // Permission flags are true only for the exact string "yes"; any other value gives false.
	    model.allowEdit = item["allow_edit"].Value == "yes";
	    model.allowDelete = item["allow_delete"].Value == "yes";
	    model.allowPurcase = item["finish_purchase"].Value == "yes";

	    // detailed_text pairs are copied as key and value strings in the object's enumeration
	    // order.
	    SimpleJSON.JSONClass detailedTextO = item["detailed_text"].AsObject;
	    if (detailedTextO != null) {
		foreach (KeyValuePair<string, SimpleJSON.JSONNode> kvp in detailedTextO) {
		    model.detailedText.Add(new KeyValuePair<string, string>(kvp.Key, kvp.Value));
		}
	    }

	    models.Add(model);
	    thumbs.Add(item["thumb_img_url"].Value);
	}
    }

    /// <summary>
    /// Returns the saved model id and the scene format version reported by the server.
    /// </summary>
    public static void ParseSaveResponse(string responseText, out string modelId, out int saveVersion)
    {
	SimpleJSON.JSONNode no = SimpleJSON.JSON.Parse(responseText);
	modelId = no["saved_mid"].Value;
	saveVersion = no["foml_version"].AsInt;
    }

    /// <summary>
    /// Uppercases only the first character, e.g. "model" gives "Model"; str must have at least one
    /// character.
    /// </summary>
    public static string CapitalizeFirstLetter(string str)
    {
        return str[0].ToString().ToUpper() + str.Substring(1);
    }

    /// <summary>
    /// Expects "(x, y, z)" as written by ToString(Vector3): the first and last characters are
    /// dropped and the rest split on commas, e.g. "(1.5, -2, 0)" gives 1.5, -2 and 0. The invariant
    /// culture keeps the decimal point independent of the device locale, and the spaces after
    /// commas pass as leading whitespace.
    /// </summary>
    public static Vector3 ParseVector3(string str)
    {
        str = str.Substring(1, str.Length - 2); // Remove brackets
        string[] vec = str.Split(","[0]);
        return new Vector3(float.Parse(vec[0], CultureInfo.InvariantCulture),
                           float.Parse(vec[1], CultureInfo.InvariantCulture),
                           float.Parse(vec[2], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Works as ParseVector3 does, for the two-component form "(x, y)".
    /// </summary>
    public static Vector2 ParseVector2(string str)
    {
        str = str.Substring(1, str.Length - 2); // Remove brackets
        string[] vec = str.Split(","[0]);
        return new Vector2(float.Parse(vec[0], CultureInfo.InvariantCulture),
                           float.Parse(vec[1], CultureInfo.InvariantCulture));
    }

    // NOTE: received sceneFOML may be different from original!
    public static void ParseModelFOML(string responseText, out ModelData modelData)
    {
        // Reads the edit permission, then the scene, which arrives as a JSON string inside the
        // response and is parsed a second time.
        modelData = new ModelData();
        SimpleJSON.JSONNode no = SimpleJSON.JSON.Parse(responseText);
        modelData.allowEdit = no["allow_edit"].Value == "yes";
        string sceneFOML = no["load_foml"].Value;
        // Escaped quotes inside the embedded string are turned back into plain quotes before the
        // second parse.
        sceneFOML = sceneFOML.Replace("\\\"", "\"");
        no = SimpleJSON.JSON.Parse(sceneFOML);
        SimpleJSON.JSONNode models = no["model"];
        // Fewer than two models is only logged; the loop still reads whatever entries exist.
        if (models.Count < 2) {
            Debug.LogError("Model must have at least postament and character!");
        }
        for (int i = 0; i < models.Count; i++) {
            SimpleJSON.JSONNode modelNo = models[i];
            ModelData.Model model = new ModelData.Model();
            model.id = modelNo["id"].AsInt;
            model.parentId = modelNo["parent"].AsInt;
            model.modelId = modelNo["uid"].Value;
            model.placeholderId = modelNo["parentPlaceholderUid"].Value;
            // texture is optional; without it textureName keeps its default.
            if (modelNo["texture"] != null) {
                model.textureName = modelNo["texture"].Value;
            }
            SimpleJSON.JSONNode rotation = modelNo["userRotation"];
            // userRotation and userScale are strings in the invariant format that BuildModelFOML
            // writes.
            model.rotation = ParseVector3(rotation.Value);
            model.scale = float.Parse(modelNo["userScale"].Value, CultureInfo.InvariantCulture);
            modelData.models.Add(model);
        }
    }

    /// <summary>
    /// Serializes the editor's placeholders as a scene object with a model array and a version
    /// number. A model's id is its position in the placeholder list and parent ids use the same
    /// positions; placeholders with a negative index have no model and are skipped, leaving gaps,
    /// e.g. filled placeholders 0 and 2 with an empty 1 give ids 0 and 2.
    /// </summary>
    public static string BuildModelFOML(ModelEditor modelEditor, GameData data)
    {
        List<ModelEditor.Placeholder> placeholders = modelEditor.GetPlaceholders();

        SimpleJSON.JSONNode scene = new SimpleJSON.JSONClass();
        for (int i = 0; i < placeholders.Count; i++) {
            ModelEditor.Placeholder target = placeholders[i];
            if (target.index < 0) {
                continue;
            }
            // Postament will be null, but it's fine for exporting scene
            int targetParentId = placeholders.IndexOf(target.parent);
            // The parent id is -1 when the parent is not found in the list; data.models is indexed
            // by the placeholder's model index, not by its list position.
            SimpleJSON.JSONNode modelNo = BuildModelFOML(i, targetParentId, data.models[target.index],
                                                         target.groupGO.transform);
            // The texture is written only when one is assigned, matching the optional read in
            // ParseModelFOML.
            if (target.assignedTextureData != null) {
                modelNo["texture"] = target.assignedTextureData.name;
            }

            Vector3 rotation = target.rotation;
            modelNo["userRotation"] = ToString(rotation);
            // Scale keeps at most three decimals, e.g. 1.23456 becomes "1.235".
            modelNo["userScale"] = target.scale.ToString("0.###", CultureInfo.InvariantCulture);
            GameData.Placeholder assignedPlaceholder = target.placeholderData;
            // parentPlaceholderUid is written only when both the placeholder data and its uid
            // exist.
            if (assignedPlaceholder != null && assignedPlaceholder.uid != null) {
                modelNo["parentPlaceholderUid"] = assignedPlaceholder.uid;
            }
            scene["model"].AsArray.Add(modelNo);
        }
        // Sync with server code!
        scene["version"].AsInt = kModelFOMLVersion;
        return scene.ToString(string.Empty);
    }

    /// <summary>
    /// Writes the id, parent id, model uid and the group's local position, Euler rotation and
    /// scale, each as an invariant "(x, y, z)" string.
    /// </summary>
    private static SimpleJSON.JSONNode BuildModelFOML(int id, int parentId, GameData.Model model, Transform go)
    {
        SimpleJSON.JSONNode modelNode = new SimpleJSON.JSONClass();
        modelNode["id"].AsInt = id;
        modelNode["parent"].AsInt = parentId;
        modelNode["uid"] = model.uid;
        modelNode["localPosition"] = ToString(go.localPosition);
        modelNode["localRotation"] = ToString(go.localEulerAngles);
        modelNode["localScale"] = ToString(go.localScale);
        return modelNode;
    }

    // Print Vector3 with invariant floating point representation (for all locales)
    public static string ToString(Vector3 v)
    {
        // Rounds to at most three decimals and drops trailing zeros, e.g. (1.23456, 0, -2.5) gives
        // "(1.235, 0, -2.5)", the form ParseVector3 reads.
        return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z);
    }

    // Print Vector2 with invariant floating point representation (for all locales)
    public static string ToString(Vector2 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###})", v.x, v.y);
    }

    /// <summary>
    /// Copies the price, currency, delivery, card and agreement fields from fixed keys of the
    /// response into a new PurchaseData.
    /// </summary>
    public static PurchaseData ParsePurchaseData(string responseText)
    {
        PurchaseData p = new PurchaseData();
        SimpleJSON.JSONNode no = SimpleJSON.JSON.Parse(responseText);
        p.id = no["purch_id"].Value;
	p.modelSize = no["model_size"].AsFloat;
        p.defaultUnitCm = no["display_unit_size"].Value == "cm";
        SimpleJSON.JSONNode price = no["price"];
        p.price.fixedPrice = price["fixed_price"].AsFloat;
        p.price.volumePrice = price["vup_price"].AsFloat;
        p.price.deliveryPrice = price["delivery_price"].AsFloat;
        SimpleJSON.JSONNode currency = price["currency"];
        p.price.currencyPrefix = currency["prefix"].Value;
        p.price.currencyPostfix = currency["postfix"].Value;
        p.price.currencyBilling = currency["billing"].Value;
        SimpleJSON.JSONNode delivery = no["delivery"];
        p.delivery.country = delivery["country"].Value;
        p.delivery.state = delivery["state"].Value;
        p.delivery.city = delivery["city"].Value;
        p.delivery.address = delivery["address"].Value;
        p.delivery.zip = delivery["zip"].Value;
        // The phone array holds the extension at index 0 and the number at index 1.
        SimpleJSON.JSONArray phone = delivery["phone"].AsArray;
        p.delivery.phoneExtension = phone[0].Value;
        p.delivery.phone = phone[1].Value;
        SimpleJSON.JSONNode creditCard = no["cc"];
        p.creditCard.name = creditCard["name"].Value;
        p.creditCard.number = creditCard["num"].Value;
        p.creditCard.ccv = creditCard["cvv2"].Value;
        p.creditCard.month = creditCard["exp_mm"].AsInt;
        p.creditCard.year = creditCard["exp_yyyy"].AsInt;
        SimpleJSON.JSONNode agreements = no["agreements"];
        p.agreementTerms = agreements["terms"].Value;
        p.agreementPrivacy = agreements["privacy"].Value;

	// cancelReasons is null when the cancel object is missing or empty; otherwise each key is
	// parsed as an integer id and its value becomes the reason text.
	SimpleJSON.JSONClass cancelO = no["cancel"] as SimpleJSON.JSONClass;
	if (cancelO == null || cancelO.Count == 0) {
	    p.cancelReasons = null;
        } else {
	    foreach (KeyValuePair<string, SimpleJSON.JSONNode> kvp in cancelO) {
		PurchaseData.CancelReason cr = new PurchaseData.CancelReason();
		cr.id = int.Parse(kvp.Key);
		cr.text = kvp.Value.Value;
		p.cancelReasons.Add(cr);
	    }
	}
        return p;
    }
    
    /// <summary>
    /// Builds a flat JSON object whose members are the dictionary's string pairs.
    /// </summary>
    public static string CreateJSON(Dictionary<string, string> values)
    {
        SimpleJSON.JSONNode no = new SimpleJSON.JSONClass();
	foreach (KeyValuePair<string, string> kvp in values) {
	    no[kvp.Key] = kvp.Value;
	}

        return no.ToString();
    }
}
