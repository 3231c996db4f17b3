/*
 * Reads a project's JSON description (tags, objects with their textures and placeholders, included
 * projects and sounds) into a GameData, and queues each asset it names in an AssetLoader instead
 * of loading it at once. Two parse paths exist: a private one resolves every asset against
 * Resources under the description's folder, and a public one points references into versioned
 * asset bundles whose URLs come from AssetBundlePath and whose versions come from the project
 * record held by MainController. A caller then runs DownloadAssetBundles and Load, or the static
 * Load, to fill the icon, texture, model and sound fields. The tag dictionary of the top-level
 * file is passed down into included projects, so filtering and placeholder order follow the top
 * project's tags. The other static helpers edit the raw JSON tree in place or load single assets.
 */
using Prime31;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;


public class ProjectDataParser {

	/// <summary>
	/// Used to build the Resources path of an included project's description; the extension is
	/// stripped again before loading.
	/// </summary>
	public const string kProjectFileName = "Project.txt";

	
	/*********************************** GameFOML.txt ***********************************/
	
	private static void ParseGameFOML(string fomlPath, string fomlText, bool loadIncludes, bool skipDisabled, Dictionary<string, GameData.Tag> tagsSettings,
		out GameData data, out AssetLoader assetLoader) {
		// Resources-based parse: no reference gets a bundle URL, so AssetLoader.Load takes its
		// Resources branch for all of them. Both outputs are always freshly created, including in
		// the recursive include calls.
		data = new GameData ();
		assetLoader = new AssetLoader ();

		if (fomlText == null) {
			// Resources.Load paths carry no extension, so "Proj/Project.txt" is loaded as
			// "Proj/Project". If the asset is missing, LoadAsset logs and returns null, and
			// reading .text then ends the parse with an exception.
			TextAsset file = LoadAsset<TextAsset> (Path.GetDirectoryName (fomlPath) + "/" + Path.GetFileNameWithoutExtension (fomlPath));
			fomlText = file.text;
		}
		var root = JSON.Parse (fomlText);
		// The trailing slash lets each object's "path" value be appended directly.
		string projectPath = Path.GetDirectoryName (fomlPath) + "/";

		// parse tags
		var tags = root ["tags"];
		for (int i = 0; i < tags.Count; i++) {
			var node = tags [i];

			var nTag = new GameData.Tag ();
			// The tag icon path is taken exactly as written, without projectPath in front.
			// nTag.icon stays null until the loader runs.
			assetLoader.Add (nTag, AssetLoader.Reference.TagIcon, node ["icon"].Value);
			// Any value other than "0" counts as cuttable. Because a missing key reads as an empty
			// string, leaving the key out also allows cutting.
			nTag.cuttable = node ["allowCut"].Value != "0";
			nTag.sortIndex = node ["sortIndex"].AsInt;
			nTag.enabled = IsEnabled (node);

			string tag = node ["tag"].Value;
			// Dictionary.Add throws on a repeated name, so tag names must be unique within one
			// file.
			data.tags.Add (tag, nTag);
		}

		// A top-level call passes null, so the file's own tags govern filtering and sorting.
		// Include calls pass the parent's dictionary, so an included file's tags are stored in its
		// data but judged by the parent's.
		if (tagsSettings == null) {
			tagsSettings = data.tags;
		}

		if (skipDisabled && tagsSettings.Count == 0) {
			Debug.LogError ("Expected to have non-empty tags");
		}

		// A file with no tags gets no sorter, so its placeholders keep file order.
		PlaceholderSorter placeholderSorter = tagsSettings.Count == 0 ? null : new PlaceholderSorter (tagsSettings);

		// parse objects
		var objects = root ["objects"];
		for (int i = 0; i < objects.Count; i++) {
			var newModel = new GameData.Model ();
			var node = objects [i];
			newModel.uid = node ["uid"].Value;

			// A missing tag list is only logged, and the model is still parsed.
			if (node ["tags"] == null) { 
				Debug.LogError ("Tags data is missing on model " + newModel.uid);
			}
            var tagsArray = node ["tags"].AsArray;
			newModel.tags = new List<string> ();
			for (int j = 0; j < tagsArray.Count; j++) {
				newModel.tags.Add ((string)tagsArray [j]);
			}
			// With skipDisabled, a model is dropped if it is disabled itself or if none of its
			// tags is enabled. Every tag of the model must be a key in tagsSettings, or the
			// indexer throws.
			if (skipDisabled) {
				if (!IsEnabled (node)) {
					continue;
				}
				bool hasEnabledTags = false;
				foreach (var tag in newModel.tags) {
					if (tagsSettings[tag].enabled) {
						hasEnabledTags = true;
						break;
					}
				}
				if (!hasEnabledTags) {
					continue;
				}
			}
			
			string assetsPath = projectPath + node ["path"].Value;
			newModel.assetName = node ["asset"].Value;
			// The model prefab path is projectPath + path + asset + "-low". For example, "Proj/" +
			// "Hats/" + "cap" gives "Proj/Hats/cap-low".
			assetLoader.Add (newModel, AssetLoader.Reference.ModelModel, assetsPath + newModel.assetName + "-low");
			
			newModel.textures = new List<GameData.TextureData> ();
			if (node ["textures"] != null) {
				var texturesArray = node ["textures"].AsArray;
				for (int j = 0; j < texturesArray.Count; j++) {
					// Each texture name gives one TextureData entry and two references, the color
					// texture and its icon. Both carry the name as assetBaseName so the loader can
					// find the entry later. For "red" the paths end in "cap-color-red" and
					// "cap-icon-red".
					newModel.textures.Add (new GameData.TextureData { name = (string)texturesArray [j] });
					assetLoader.Add (newModel, AssetLoader.Reference.ModelTexture,
						assetsPath + newModel.assetName + "-color-" + (string)texturesArray [j], (string)texturesArray [j]);
					assetLoader.Add (newModel, AssetLoader.Reference.ModelTextureIcon,
						assetsPath + newModel.assetName + "-icon-" + (string)texturesArray [j], (string)texturesArray [j]);
				}
			}
			// With a default texture, the model icon is that texture's icon; without one, a plain
			// "<asset>-icon" asset is used.
			if (node ["defaultTexture"] != null) {
				newModel.defaultTexture = (string)node ["defaultTexture"];
				assetLoader.Add (newModel, AssetLoader.Reference.ModelIcon, assetsPath + newModel.assetName + "-icon-" + (string)node ["defaultTexture"]);
			} else {
				if (newModel.textures.Count > 0) {
					// The warning fires whenever there is at least one texture, not only when
					// there are several.
					Debug.LogWarning ("Model " + newModel.uid + " contains multiple textures, but default texture isn't set");
				}
				assetLoader.Add (newModel, AssetLoader.Reference.ModelIcon, assetsPath + newModel.assetName + "-icon");
			}

			newModel.volumeSolid = node ["volumeSolid"].AsFloat;
			newModel.volumeHollow = node ["volumeHollow"].AsFloat;

			newModel.allowScale = DataParser.ParseVector2 (node ["allowScale"].Value);
			newModel.allowRotation = DataParser.ParseVector3 (node ["allowRotate"].Value);
			// A scale of (0,0) is treated as unset and becomes (1,1). After that, only x is raised
			// to a minimum of 1: "0.5,2" ends as (1,2).
			if (newModel.allowScale.x == 0f && newModel.allowScale.y == 0f) {
				newModel.allowScale = Vector2.one;
			}
			if (newModel.allowScale.x < 1f) {
				Debug.LogWarning ("Allow scale is less than 1: " + newModel.allowScale.x + " on " + newModel.uid);
				newModel.allowScale.x = 1f;
			}
			var emptyModelNode = node ["emptyModel"];
			// Only the integer 1 marks an empty model; a missing key or any other number leaves it
			// false.
			newModel.emptyModel = (emptyModelNode != null && emptyModelNode.AsInt == 1);

			var placeholders = node ["placeholders"];
			for (int j = 0; j < placeholders.Count; j++) {
				var newPlaceholder = new GameData.Placeholder ();
				var placeholderNode = placeholders [j];
				newPlaceholder.tag = placeholderNode ["attachObjectTag"].Value;
				// Under skipDisabled, a placeholder is dropped if its tag is disabled or the
				// placeholder itself is disabled. Its tag must then be a key in tagsSettings.
				if (skipDisabled && (!tagsSettings[newPlaceholder.tag].enabled || !IsEnabled(placeholderNode))) {
					continue;
				}
				newPlaceholder.uid = placeholderNode ["uid"].Value;
				newPlaceholder.position = DataParser.ParseVector3 (placeholderNode ["position"].Value);
				newPlaceholder.rotation = DataParser.ParseVector3 (placeholderNode ["rotation"].Value);
				newPlaceholder.allowCut = placeholderNode ["allowCut"].Value != "0";
				newPlaceholder.excludeObjects = ParseList (placeholderNode ["excludeObjects"]);

				// On a repeated uid within one model, the first placeholder is kept and each later
				// one is logged and dropped, before sorting.
				if (newModel.GetPlaceholderIndex (newPlaceholder.uid) >= 0) {
					Debug.LogError ("Placeholder with id " + newPlaceholder.uid + " already exists on model " + newModel.uid);
				} else {
					newModel.placeholders.Add (newPlaceholder);
				}
			}

			if (placeholderSorter != null) {
				// Orders by the sortIndex of each placeholder's tag in tagsSettings. List.Sort is
				// not stable, so placeholders whose tags share an index may swap places.
				newModel.placeholders.Sort (placeholderSorter);
			}

			data.AddModel (newModel);
		}

		if (loadIncludes) {
			// parse includes
			var includes = root ["includeObjects"];
			// Each include entry names a project folder and an optional list of object uids.
			for (int i = 0; i < includes.Count; i++) {
				var node = includes [i];
				string project = node ["project"].Value;
				var includeObjects = ParseList (node ["objects"]);

				string includedProjectFOMLPath = project + "/" + kProjectFileName;
				GameData includedData;
				AssetLoader includedAssetLoader;
				// The recursion goes one level deep (loadIncludes is false) and always filters
				// (skipDisabled is true) with the parent's tags. The null text makes it load
				// "<project>/Project" from Resources.
				ParseGameFOML (includedProjectFOMLPath, null, false, true, tagsSettings, out includedData, out includedAssetLoader);
				// Every asset of the included file is queued, including those of models that are
				// not selected below.
				assetLoader.Add (includedAssetLoader);

				foreach (var model in includedData.models) {
					// An empty object list takes every model. Otherwise each listed uid is removed
					// as it is found, and the loop stops once all are found. Any uids left over
					// are logged.
					if (includeObjects.Count == 0 || includeObjects.Contains (model.uid) ) {
						data.AddModel (model);
						if (includeObjects.Count > 0) {
							includeObjects.Remove (model.uid);
							if (includeObjects.Count == 0) {
								break;
							}
						}
					}
				}
				if (includeObjects.Count > 0) {
					Debug.LogError ("Failed to find some objects to include");
					Prime31.Utils.logObject (includeObjects);
				}
			}
		}
	}

	/// <summary>
	/// Parses one file with no includes, no filtering and its own tags. The asset loader is
	/// dropped, so only data is returned and nothing is queued for loading.
	/// </summary>
	public static void ParseSingleGameFOML(string fomlPath, string fomlText, out GameData data) {
		AssetLoader assetLoader;
		ParseGameFOML (fomlPath, fomlText, false, false, null, out data, out assetLoader);
	}

	private static bool IsEnabled(SimpleJSON.JSONNode node) {
		// A node counts as enabled when "disabled" is absent or exactly "0"; any other value, such
		// as "1", disables it.
		return node ["disabled"] == null || node ["disabled"].Value == "0"; 
	}

	/// <summary>
	/// Holds deferred asset references. Each reference records the object to fill, the kind of
	/// asset, the path or the name inside a bundle, the base name used to match textures, and an
	/// optional bundle URL with its version. assetsBundles lists each distinct URL once.
	/// </summary>
	public class AssetLoader {
		public enum Reference {
			TagIcon,
			ModelIcon,
			ModelTexture,
			ModelTextureIcon,
			ModelModel,
			Sound
		}
		public class AssetReference {
			public object obj;
			public Reference reference;
			public string path, assetBaseName;
			public string assetBundleUrl;
			public int assetBundleVersion;
		}

		public List<AssetReference> assets = new List<AssetReference> ();

		/// <summary>
		/// The first version seen for a URL is kept; later references with another version do not
		/// change it.
		/// </summary>
		public Dictionary<string, int> assetsBundles = new Dictionary<string,int> (); // urls -> versions

		/// <summary>
		/// Registers the bundle URL when present and new, then appends the reference so both Load
		/// overloads can reach it through assets.
		/// </summary>
		public void Add(object obj, Reference reference, string path, string assetBaseName, string assetBundleUrl, int assetBundleVersion) {
			var ar = new AssetReference ();
			ar.obj = obj;
			ar.reference = reference;
			ar.path = path;
			ar.assetBaseName = assetBaseName;
			ar.assetBundleUrl = assetBundleUrl;
			ar.assetBundleVersion = assetBundleVersion;
			if (!string.IsNullOrEmpty (ar.assetBundleUrl) && !assetsBundles.ContainsKey(ar.assetBundleUrl)) {
                assetsBundles.Add (ar.assetBundleUrl, ar.assetBundleVersion);
            }
			assets.Add (ar);
		}

		public void Add(object obj, Reference reference, string path, string assetBaseName) {
			Add (obj, reference, path, assetBaseName, string.Empty, 0);
		}

		public void Add(object obj, Reference reference, string path) {
			Add (obj, reference, path, string.Empty);
		}

		/// <summary>
		/// Registers the bundle URL like Add but does not append to assets. The caller keeps the
		/// reference itself, for example in model.assetReferences, and loads it later through the
		/// static Load(List). The bundle is still downloaded by DownloadAssetBundles.
		/// </summary>
		public AssetReference GetNew(object obj, Reference reference, string path, string assetBaseName, string assetBundleUrl, int assetBundleVersion) {
			var ar = new AssetReference ();
			ar.obj = obj;
			ar.reference = reference;
			ar.path = path;
			ar.assetBaseName = assetBaseName;
			ar.assetBundleUrl = assetBundleUrl;
			ar.assetBundleVersion = assetBundleVersion;
			if (!string.IsNullOrEmpty (ar.assetBundleUrl) && !assetsBundles.ContainsKey(ar.assetBundleUrl)) {
                assetsBundles.Add (ar.assetBundleUrl, ar.assetBundleVersion);
            }
			return ar;
		}
		
		public AssetReference GetNew(object obj, Reference reference, string path, string assetBaseName) {
			return GetNew(obj, reference, path, assetBaseName, string.Empty, 0);
		}
		
		public AssetReference GetNew(object obj, Reference reference, string path) {
			return GetNew(obj, reference, path,string.Empty);
		}

		/// <summary>
		/// Merges another loader: its references are appended as the same instances, and its bundle
		/// URLs are added unless already present.
		/// </summary>
		public void Add(AssetLoader al) {
			assets.AddRange (al.assets);
			foreach (var ar in al.assets) {
				if (!string.IsNullOrEmpty (ar.assetBundleUrl) && !assetsBundles.ContainsKey(ar.assetBundleUrl)) {
                    assetsBundles.Add (ar.assetBundleUrl, ar.assetBundleVersion);
                }
			}
		}

		/// <summary>
		/// Coroutine that fills Unity's bundle cache. It first sets success to true, then collects
		/// every bundle not cached at its version. It downloads them one by one, with a counter
		/// starting at 1 for "1 of N". The first error sets success to false and skips the
		/// remaining bundles.
		/// </summary>
		public IEnumerator DownloadAssetBundles(LoadingScreen loadingScreen, Result<bool> success) {
			success.val = true;
			loadingScreen.SetProgressText ("Checking for new assets...");
			var bundlesToDownload = new Dictionary<string, int> ();
			foreach (var bundle in assetsBundles) {
				if (!Caching.IsVersionCached (bundle.Key, bundle.Value)) {
					bundlesToDownload.Add (bundle.Key, bundle.Value);
				}
			}
			int downloaded = 1;
			foreach (var bundle in bundlesToDownload) {
				Debug.Log ("Starting Downloaded " + bundle.Key);
				loadingScreen.SetProgressText ("Please wait. Downloading assets: " + downloaded + " of " + bundlesToDownload.Count);
				using (WWW www = WWW.LoadFromCacheOrDownload (bundle.Key, bundle.Value)) {
					yield return www;
					if (www.error != null) {
						Debug.LogError ("Error while downloadinng " + bundle.Key);
						success.val = false;
						break;
					} else {
						Debug.Log ("Downloaded " + www.url);
						// Only the cached copy is needed here, so the bundle and any objects
						// loaded from it are unloaded at once.
						www.assetBundle.Unload (true);
					}
				}
				downloaded++;
			}
			loadingScreen.ClearProgressText ();
		}

		/// <summary>
		/// Loads one reference from assets per frame. Resources references wait a frame and then
		/// load; bundle references wait for AssetBundleManager to fetch the bundle and then read
		/// from it. References made with GetNew are not in assets and are not touched here.
		/// </summary>
		public IEnumerator Load(LoadingScreen loadingScreen) {
			int loaded = 1;
			foreach (var ar in assets) {
				loadingScreen.SetProgressText("Loading assets: " + loaded + " of " + assets.Count);
				if (string.IsNullOrEmpty(ar.assetBundleUrl)) {
					yield return null;
					LoadAssetRef(ar);
				} else {
					yield return AssetBundleManager.downloadAssetBundle(ar.assetBundleUrl, ar.assetBundleVersion);
					LoadAssetRefFromBundle(ar, AssetBundleManager.getAssetBundle(ar.assetBundleUrl, ar.assetBundleVersion));
				}
				loaded++;
			}
			loadingScreen.ClearProgressText ();
		}

		/// <summary>
		/// Synchronous loading for lists such as model.assetReferences. The bundles must already be
		/// held by AssetBundleManager; otherwise each such reference is logged and skipped.
		/// </summary>
		public static void Load(List<AssetReference> assetReferences) {
			foreach (var ar in assetReferences) {
				if (string.IsNullOrEmpty (ar.assetBundleUrl)) {
					LoadAssetRef (ar);
				} else {
					LoadAssetRefFromBundle (ar, AssetBundleManager.getAssetBundle (ar.assetBundleUrl, ar.assetBundleVersion));
				}
			}
		}

		/// <summary>
		/// Dispatches on the reference kind and casts obj with "as". obj must be a Tag for TagIcon,
		/// a Model for the model kinds and a GameData for Sound.
		/// </summary>
		public static void LoadAssetRef(AssetReference ar) {
			switch (ar.reference) {
			
			case AssetLoader.Reference.TagIcon:
				(ar.obj as GameData.Tag).icon = ProjectDataParser.LoadAsset<Texture2D> (ar.path);
				break;
				
			case AssetLoader.Reference.ModelIcon:
				(ar.obj as GameData.Model).icon = ProjectDataParser.LoadAsset<Texture2D> (ar.path);
				break;
				
			case AssetLoader.Reference.ModelTexture:
				Texture2D texture = ProjectDataParser.LoadAsset<Texture2D> (ar.path);
				// The texture entry is matched by assetBaseName against TextureData.name. If the
				// load fails or no entry matches, the error is logged and nothing is set.
				GameData.TextureData textureData = (ar.obj as GameData.Model).textures.Find((GameData.TextureData tex) => tex.name == ar.assetBaseName);
				if (texture != null && textureData != null) {
					textureData.texture = texture;
				} else {
					Debug.LogError("Couldn't bind " + ar.path + " texture to texture list");
				}
				break;
				
			case AssetLoader.Reference.ModelTextureIcon:
				Texture2D icon = ProjectDataParser.LoadAsset<Texture2D> (ar.path);
				GameData.TextureData iconData = (ar.obj as GameData.Model).textures.Find((GameData.TextureData tex) => tex.name == ar.assetBaseName);
				if (icon != null && iconData != null) {
					iconData.icon = icon;
				} else {
					Debug.LogError("Couldn't bind " + ar.path + " icon to texture list");
				}
				break;
				
			case AssetLoader.Reference.ModelModel:
				(ar.obj as GameData.Model).asset = ProjectDataParser.LoadAsset<GameObject> (ar.path);
				Debug.Log("loading " + ar.path);
				if ((ar.obj as GameData.Model).asset != null) {
					// The loaded prefab must carry a ColliderReference, whose Cache is called once
					// on the prefab asset.
					ColliderReference cr = (ar.obj as GameData.Model).asset.GetComponent<ColliderReference>();
					if (cr == null) {
						Debug.LogError("Object " + ar.path + " doesn't have ColliderReference");
					} else {
						cr.Cache();
					}
				}
				break;
				
			case AssetLoader.Reference.Sound:
				AudioClip sound = ProjectDataParser.LoadAsset<AudioClip>(ar.path);
				// Sounds are appended to the GameData list, so their order follows load order.
				if (sound != null) {
					(ar.obj as GameData).sounds.Add(sound);
				}
				break;
				
			default:
				Debug.LogError("Unknown asset reference " + ar.reference);
				break;
			}
		}

		/// <summary>
		/// Same dispatch as LoadAssetRef, but path is the asset name inside the given bundle. A
		/// null bundle is logged and leaves the target unfilled.
		/// </summary>
		public static void LoadAssetRefFromBundle(AssetReference ar, AssetBundle asset) {
			if (asset == null) {
				Debug.LogError("Assets bundle " + ar.assetBundleUrl + " isn't loaded for " + ar.path);
				return;
			}
			switch(ar.reference) {
				
			case AssetLoader.Reference.TagIcon:
				(ar.obj as GameData.Tag).icon = asset.Load(ar.path, typeof(Texture2D)) as Texture2D;
				break;
				
			case AssetLoader.Reference.ModelIcon:
				(ar.obj as GameData.Model).icon = asset.Load(ar.path, typeof(Texture2D)) as Texture2D;
				break;
				
			case AssetLoader.Reference.ModelTexture:
				Texture2D texture = asset.Load(ar.path, typeof(Texture2D)) as Texture2D;
				GameData.TextureData textureData = (ar.obj as GameData.Model).textures.Find((GameData.TextureData tex) => tex.name == ar.assetBaseName);
				if (texture != null && textureData != null) {
					textureData.texture = texture;
				} else {
					Debug.LogError("Couldn't bind " + ar.path + " texture to texture list");
				}
				break;
				
			case AssetLoader.Reference.ModelTextureIcon:
				Texture2D icon = asset.Load(ar.path, typeof(Texture2D)) as Texture2D;
				GameData.TextureData iconData = (ar.obj as GameData.Model).textures.Find((GameData.TextureData tex) => tex.name == ar.assetBaseName);
				if (icon != null && iconData != null) {
					iconData.icon = icon;
				} else if (icon == null) {
					Debug.LogError("Couldn't load " + ar.path + " texture icon");
				} else if (iconData == null) {
					Debug.LogError("Couldn't bind " + ar.path + " icon to texture list");
				}
				break;
				
			case AssetLoader.Reference.ModelModel:
				// This case is only logged; the next line still writes through the cast.
				if (ar.obj == null) {
					Debug.Log("something is wrong with " + ar.path);
				}
				(ar.obj as GameData.Model).asset = asset.Load(ar.path, typeof(GameObject)) as GameObject;
				if ((ar.obj as GameData.Model).asset != null) {
					ColliderReference cr = (ar.obj as GameData.Model).asset.GetComponent<ColliderReference>();
					if (cr == null) {
						Debug.LogError("Object " + ar.path + " doesn't have ColliderReference");
					} else {
						cr.Cache();
					}
				}
				break;
				
			case AssetLoader.Reference.Sound:
				AudioClip sound = asset.Load(ar.path, typeof(AudioClip)) as AudioClip;
				if (sound != null) {
					(ar.obj as GameData).sounds.Add(sound);
				}
				break;
				
			default:
				Debug.LogError("Unknown asset reference " + ar.reference);
				break;
			}
		}
	}

	/// <summary>
	/// Orders placeholders by ascending sortIndex of their tags. Both placeholders' tags must be
	/// keys in the dictionary.
	/// </summary>
	private class PlaceholderSorter : IComparer<GameData.Placeholder> {

		private Dictionary<string, GameData.Tag> tags;
		public PlaceholderSorter(Dictionary<string, GameData.Tag> tags) {
			this.tags = tags;
		}
		public int Compare(GameData.Placeholder p1, GameData.Placeholder p2) {
			return tags [p1.tag].sortIndex.CompareTo (tags [p2.tag].sortIndex);
		}
	}

	/// <summary>
	/// Bundle URL is a fixed base address, a fixed "android/" platform segment, projectPath (with
	/// its trailing slash) and path. For example, "Proj/" and "Icons/Proj-icons.unity3d" end as
	/// "android/Proj/Icons/Proj-icons.unity3d".
	/// </summary>
	public static string AssetBundlePath(string projectPath, string path) {
		string platform = "android/";
		return "https://assets.example/AssetsBundles/" + platform + projectPath + path;
	}

	public static void ParseGameFOML(string fomlText, string projectDir, bool loadIncludes, bool skipDisabled, Dictionary<string, GameData.Tag> tagsSettings, MainController mainController,
		out GameData data, out AssetLoader assetLoader) {

		// Bundle-based parse: the text is passed in and every reference points into a versioned
		// bundle. The project record must be found for projectDir, because its tags, icons and
		// sounds versions are read below.
		Debug.Log(fomlText);
		Debug.LogWarning(fomlText);
		data = new GameData ();
		assetLoader = new AssetLoader ();
		var root = JSON.Parse (fomlText);
		string projectPath = projectDir + "/";
		var project = mainController.projectData.GetProjectByProjectPath(projectDir);

		// parse tags
		var tags = root ["tags"];
		for (int i = 0; i < tags.Count; i++) {
			var node = tags [i];

			var nTag = new GameData.Tag ();
            // All tag icons come from one tags bundle per project, versioned by tagsVersion. The
            // icon value is the asset name inside it.
            assetLoader.Add(nTag, AssetLoader.Reference.TagIcon, node["icon"].Value, string.Empty, AssetBundlePath(projectPath, "Tags/" + projectDir + "-tags.unity3d"), project.tagsVersion);
			nTag.cuttable = node ["allowCut"].Value != "0";
			nTag.sortIndex = node ["sortIndex"].AsInt;
			nTag.enabled = IsEnabled (node);
			// Insert new param if type is exist in describing of tag + check name and parse it to the enumeration (for example "Decal")
			if (node ["type"] != null ) {
				if (node ["type"].Value == "Decal" && node ["connectedTag"] != null) {
					nTag.type = GameData.PlaceholderType.Decal;
					nTag.connectedTag = (string)node["connectedTag"];
				}
				if (node ["type"].Value == "HiddenModel") {
					Debug.LogWarning ("HiddenModel " + (string)node ["tag"]);
					nTag.type = GameData.PlaceholderType.HiddenModel;
				}
			}
			if (node ["connectedTag"] != null ) {
				nTag.connectedTag = (string)node["connectedTag"];
			}
			if (node ["conflict"] != null) {
				var conflicts = node ["conflict"].AsArray;
				for (int j = 0; j < conflicts.Count; j++) {
					nTag.conflictingTags.Add ((string)conflicts [j]);
				}
			}

			string tag = node ["tag"].Value;
			data.tags.Add (tag, nTag);
		}

		if (tagsSettings == null) {
			tagsSettings = data.tags;
		}

		if (skipDisabled && tagsSettings.Count == 0) {
			Debug.LogError ("Expected to have non-empty tags");
		}

		PlaceholderSorter placeholderSorter = tagsSettings.Count == 0 ? null : new PlaceholderSorter (tagsSettings);

		// parse objects
		var objects = root ["objects"];
		for (int i = 0; i < objects.Count; i++) {
			var newModel = new GameData.Model ();
			var node = objects [i];
			newModel.uid = node ["uid"].Value;
			// The object's version is the bundle version for its model and texture bundles; a
			// missing key reads as 0.
			int version = node ["version"].AsInt;

			if (node ["tags"] == null) { 
				Debug.LogError ("Tags data is missing on model " + newModel.uid);
			}
			var tagsArray = node ["tags"].AsArray;
			newModel.tags = new List<string> ();
			for (int j = 0; j < tagsArray.Count; j++) {
				newModel.tags.Add ((string)tagsArray [j]);
			}
			if (skipDisabled) {
				if (!IsEnabled (node)) {
					continue;
				}
				bool hasEnabledTags = false;
				foreach (var tag in newModel.tags) {
					// Tags unknown to tagsSettings are tolerated here and count as not enabled.
					if (tagsSettings.ContainsKey(tag) && tagsSettings[tag].enabled) {
						hasEnabledTags = true;
						break;
					}
				}
				if (!hasEnabledTags) {
					continue;
				}
			}
			
			string assetsPath = node ["path"].Value;
			newModel.assetName = node ["asset"].Value;
			//check if we have tag with type "Decal"
			if (!newModel.tags.Exists (tag => tagsSettings.ContainsKey(tag) && tagsSettings [tag].type == GameData.PlaceholderType.Decal) ) {
				newModel.assetReferences.Add(assetLoader.GetNew (newModel, AssetLoader.Reference.ModelModel, newModel.assetName + "-low", string.Empty, AssetBundlePath(projectPath, assetsPath + projectDir + "-" + newModel.assetName + ".unity3d"), version));
			}
			
			newModel.textures = new List<GameData.TextureData> ();
			// textures base
			string baseName = newModel.assetName;
			string texturesAssetBundle = assetsPath + projectDir + "-" + newModel.assetName;
			if (node ["textureBaseId"] != null) {
				baseName = node ["textureBaseId"].Value;
			}
			if (node ["textureBundlePath"] != null) {
				texturesAssetBundle = node ["textureBundlePath"].Value;
			}


			if (node ["textures"] != null) {
				var texturesArray = node ["textures"].AsArray;
				for (int j = 0; j < texturesArray.Count; j++) {
					newModel.textures.Add (new GameData.TextureData { name = (string)texturesArray [j] });

					// Check that name starts not with "color:"
					if (!texturesArray [j].Value.StartsWith ("color:")) {
						newModel.assetReferences.Add(assetLoader.GetNew (newModel, AssetLoader.Reference.ModelTexture,
								baseName + "-color-" + (string)texturesArray [j], (string)texturesArray [j],
						                AssetBundlePath(projectPath, texturesAssetBundle + ".unity3d"), version));
					}

					// check that name starts not with "color:" and texture is not a supported color
					string iconName = texturesArray[j].Value.StartsWith("color:") ? texturesArray[j].Value.Remove(0, 6) : texturesArray[j].Value;

					// Removes the six-character "color:" prefix, so "color:red" gives the icon
					// name "red". An icon is unique when uniqueIcons is "1", or when the entry has
					// no prefix and is not a supported color name. Otherwise the shared
					// "icon-base" asset is used.
					bool uniqueIcon = false;
					if (node["uniqueIcons"] != null && node["uniqueIcons"].Value == "1") { 
						uniqueIcon = true; 
					} else if (!texturesArray[j].Value.StartsWith("color:") && !ModelEditor.Placeholder.IsSupportedColorName(texturesArray[j].Value)) {
						uniqueIcon = true;
					}

						if (uniqueIcon) {
							// Texture icons go through Add, so the coroutine Load fills them from
							// the project's icons bundle at iconsVersion.
							assetLoader.Add (newModel, AssetLoader.Reference.ModelTextureIcon,
						                 baseName + "-icon-" + iconName, (string)texturesArray [j],
										AssetBundlePath(projectPath, "Icons/" + projectDir + "-icons.unity3d"), project.iconsVersion);
						} else {
							assetLoader.Add (newModel, AssetLoader.Reference.ModelTextureIcon,
						                 "icon-base", (string)texturesArray [j],
						                 AssetBundlePath(projectPath, "Icons/" + projectDir + "-icons.unity3d"), project.iconsVersion);
						}
				}
			}
			if (node ["defaultTexture"] != null) {
				newModel.defaultTexture = (string)node ["defaultTexture"];
				// check that name starts not with "color:"
				string iconName = node["defaultTexture"].Value.StartsWith("color:") ? node["defaultTexture"].Value.Remove(0, 6) : node["defaultTexture"].Value;
					// The model icon name uses assetName, not textureBaseId.
					assetLoader.Add (newModel, AssetLoader.Reference.ModelIcon, 
						           newModel.assetName + "-icon-" + iconName,
						             string.Empty, AssetBundlePath(projectPath, "Icons/" + projectDir + "-icons.unity3d"), project.iconsVersion);
			} else {
				if (newModel.textures.Count > 0) {
					Debug.LogWarning ("Model " + newModel.uid + " contains multiple textures, but default texture isn't set");
				}
					assetLoader.Add (newModel, AssetLoader.Reference.ModelIcon, newModel.assetName + "-icon",
					             		string.Empty, AssetBundlePath(projectPath, "Icons/" + projectDir + "-icons.unity3d"), project.iconsVersion);
			}

			newModel.volumeSolid = node ["volumeSolid"].AsFloat;
			newModel.volumeHollow = node ["volumeHollow"].AsFloat;

			newModel.allowScale = DataParser.ParseVector2 (node ["allowScale"].Value);
			newModel.allowRotation = DataParser.ParseVector3 (node ["allowRotate"].Value);
			if (newModel.allowScale.x == 0f && newModel.allowScale.y == 0f) {
				newModel.allowScale = Vector2.one;
			}
			if (newModel.allowScale.x < 1f) {
				Debug.LogWarning ("Allow scale is less than 1: " + newModel.allowScale.x + " on " + newModel.uid);
				newModel.allowScale.x = 1f;
			}
			var emptyModelNode = node ["emptyModel"];
			newModel.emptyModel = (emptyModelNode != null && emptyModelNode.AsInt == 1);

			var placeholders = node ["placeholders"];
			for (int j = 0; j < placeholders.Count; j++) {
				var newPlaceholder = new GameData.Placeholder ();
				var placeholderNode = placeholders [j];
				newPlaceholder.tag = placeholderNode ["attachObjectTag"].Value;
				// Unlike the Resources path, a placeholder whose tag is not in tagsSettings is
				// always dropped, even without skipDisabled. This keeps the sorter's lookups from
				// failing.
				if (!tagsSettings.ContainsKey(newPlaceholder.tag) || (skipDisabled && (!tagsSettings[newPlaceholder.tag].enabled || !IsEnabled(placeholderNode)))) {
					continue;
				}
				// Links the placeholder to the shared Tag object; in included projects this is the
				// parent's Tag.
				newPlaceholder.tagData = tagsSettings[newPlaceholder.tag];
				newPlaceholder.uid = placeholderNode ["uid"].Value;
				newPlaceholder.position = DataParser.ParseVector3 (placeholderNode ["position"].Value);
				newPlaceholder.rotation = DataParser.ParseVector3 (placeholderNode ["rotation"].Value);
				newPlaceholder.allowCut = placeholderNode ["allowCut"].Value != "0";
				newPlaceholder.excludeObjects = ParseList (placeholderNode ["excludeObjects"]);

				if (newModel.GetPlaceholderIndex (newPlaceholder.uid) >= 0) {
					Debug.LogError ("Placeholder with id " + newPlaceholder.uid + " already exists on model " + newModel.uid);
				} else {
					newModel.placeholders.Add (newPlaceholder);
				}
			}

			if (placeholderSorter != null) {
				newModel.placeholders.Sort (placeholderSorter);
			}

			data.AddModel (newModel);
		}

		if (loadIncludes) {
			// parse includes
			var includes = root ["includeObjects"];
			for (int i = 0; i < includes.Count; i++) {
				var node = includes [i];
				string includedProjectDir = node ["project"].Value;
				var includeObjects = ParseList (node ["objects"]);

				GameData includedData;
				AssetLoader includedAssetLoader;
				// The included description is taken from that project's record and parsed one
				// level deep, filtered by the parent's tags.
				ParseGameFOML (mainController.projectData.GetProjectByProjectPath(includedProjectDir).dataFileText, includedProjectDir, false, true, tagsSettings, mainController, out includedData, out includedAssetLoader);
				// Included tag icons and sounds are discarded, so the parent's own tags and sounds
				// are the only ones loaded.
				includedAssetLoader.assets.RemoveAll( (AssetLoader.AssetReference ar) => ar.reference == AssetLoader.Reference.TagIcon || ar.reference == AssetLoader.Reference.Sound );
				assetLoader.Add (includedAssetLoader);

				foreach (var model in includedData.models) {
					if (includeObjects.Count == 0 || includeObjects.Contains (model.uid) ) {
						data.AddModel (model);
						// Its model and texture bundles, kept out of the assets list, are
						// downloaded with the project's own.
						foreach (var bundle in model.GetBundlesToLoad ()) {
							if (!assetLoader.assetsBundles.ContainsKey (bundle.Key)) {
								assetLoader.assetsBundles.Add (bundle.Key, bundle.Value);
							}
						}
						if (includeObjects.Count > 0) {
							includeObjects.Remove (model.uid);
							if (includeObjects.Count == 0) {
								break;
							}
						}
					}
				}
				if (includeObjects.Count > 0) {
					Debug.LogError ("Failed to find some objects to include");
					Prime31.Utils.logObject (includeObjects);
				}
			}
		}

		// parse sounds
		if(root["sounds"] != null){
			// Sounds are read after includes. Each name is queued against the GameData itself,
			// from the project's sounds bundle at soundsVersion.
			var soundsArray = root["sounds"].AsArray;
			for (int j = 0; j < soundsArray.Count; j++) {
					assetLoader.Add(data, AssetLoader.Reference.Sound, soundsArray[j], string.Empty, AssetBundlePath(projectPath, "Sounds/" + projectDir + "-sounds.unity3d"), project.soundsVersion);
			}
		}

	}

	/// <summary>
	/// Collects each child's string value. A node with no children gives an empty list, which the
	/// include code reads as "all objects".
	/// </summary>
	private static List<string> ParseList(SimpleJSON.JSONNode node) {
		List<string> list = new List<string> ();
		for (int i = 0; i < node.Count; i++) {
			list.Add (node [i].Value);
		}
		return list;
	}
	
	/*********************************** END OF GameFOML.txt ***********************************/

	public static void UpdatePlaceholder(JSONNode root, string modelId, string placeholderId, Transform newData) {
		// Edits the raw tree: finds the object with modelId, then its placeholder with
		// placeholderId. The first match gets the transform's world position and euler angles
		// written back as strings. ok stops both loops.
		bool ok = false;
		var objects = root ["objects"];
		for (int i = 0; i < objects.Count && !ok; i++) {
			var model = objects[i];
			if (model ["uid"].Value != modelId)
				continue;
			var placeholders = model ["placeholders"];
			for (int j = 0; j < placeholders.Count && !ok; j++) {
				var placeholder = placeholders [j];
				if (placeholder ["uid"].Value != placeholderId)
					continue;
				placeholder ["position"] = DataParser.ToString(newData.position);
				placeholder ["rotation"] = DataParser.ToString(newData.eulerAngles);
				ok = true;
			}
		}
		if (!ok) {
			Debug.LogError("Failed to find placeholder by modelId (" + modelId + ") and placeholderId (" + placeholderId + ")");
		}
	}

	/// <summary>
	/// Matches by asset name, not uid, and changes only the first match.
	/// </summary>
	public static void UpdateVolume(JSONNode root, string asset, float volumeSolid, float volumeHollow) {
		var objects = root ["objects"];
		for (int i = 0; i < objects.Count; i++) {
			var model = objects[i];
			if (model ["asset"].Value != asset)
				continue;

			model ["volumeSolid"].AsFloat = volumeSolid;
			model ["volumeHollow"].AsFloat = volumeHollow;

			return;
		}
		Debug.LogError("Failed to find model by asset name (" + asset + ")");
	}

	/// <summary>
	/// Derives ids from folder names. For "Root/Proj/a/Hats/b/c" with asset "cap", the project is
	/// "Proj" (four folders up) and the model folder is "Hats" (two up). "Hats" loses its last
	/// letter to give "Hat", so the uid is "Proj_H_cap" and the tag is "hat". The model folder name
	/// must not be empty.
	/// </summary>
	public static void AddAsset(JSONNode root, string asset, string path) {
		string projectId = System.IO.Path.GetFileName (Path.GetDirectoryName (Path.GetDirectoryName (Path.GetDirectoryName (Path.GetDirectoryName (path)))));
		string model = System.IO.Path.GetFileName (Path.GetDirectoryName (Path.GetDirectoryName (path)));
		model = model.Substring (0, model.Length - 1);
		string id = model.Substring (0, 1) + "_" + asset;
		model = model.ToLower ();
		
		var node = new JSONClass ();
		node ["uid"] = projectId + "_" + id;
		node ["asset"] = asset;
		node ["path"] = path;
		node ["volumeSolid"] = "1.000000";
		node ["volumeHollow"] = "1.000000";
		node ["version"] = "1"; // yup, only the FIRST version.
		// "tags" becomes a one-element array holding the lowercased folder name.
		node ["tags"].AsArray [0] = model;
		node ["allowScale"] = DataParser.ToString (new Vector2 (1f, 1f));
		node ["allowRotate"] = DataParser.ToString (Vector3.zero);
		
		var objects = root ["objects"];
		// The new object is appended to the existing objects array.
		objects.AsArray.Add (node);
	}

	public static void GetPlaceholderInfo(Transform newData, out string id, out string tag) {
		// The transform name must start with "Placeholder_", which is cut off by length.
		// "Placeholder_Mustache" gives "mustache1" and "mustache", while any name containing
		// "lefthand" or "righthand" maps to "handLeft" or "handRight".
		string placeholderType = newData.name.Substring ("Placeholder_".Length).ToLower ();
		id = placeholderType + "1";
		tag = placeholderType;
		if (tag.ToLower ().IndexOf ("lefthand") >= 0) {
			tag = "handLeft";
		} else if (tag.ToLower ().IndexOf ("righthand") >= 0) {
			tag = "handRight";
		}
	}

	/// <summary>
	/// Appends a placeholder to the first object with modelId, using the transform's world position
	/// and euler angles. Every placeholder gets rotation around the up axis except "mustache",
	/// which gets none.
	/// </summary>
	public static void AddPlaceholder(JSONNode root, string modelId, Transform newData) {
		bool ok = false;
		var objects = root ["objects"];
		for (int i = 0; i < objects.Count && !ok; i++) {
			var model = objects[i];
			if (model ["uid"].Value != modelId)
				continue;

			var placeholders = model ["placeholders"];
			string newId;
			string tag;
			GetPlaceholderInfo(newData, out newId, out tag);

			var node = new JSONClass ();
			node ["uid"] = newId;
			node ["attachObjectTag"] = tag;
			node ["position"] = DataParser.ToString(newData.position);
			node ["rotation"] = DataParser.ToString(newData.eulerAngles);
			node ["allowScale"] = DataParser.ToString(new Vector2(1f, 2f));
			node ["allowRotate"] = DataParser.ToString(tag == "mustache" ? Vector3.zero : Vector3.up);
			node ["allowCut"] = "1";

			placeholders.AsArray.Add(node);
			ok = true;
		}
		if (!ok) {
			Debug.LogError("Failed to find placeholders by modelId (" + modelId + ")");
		}
	}

	/// <summary>
	/// Typed Resources load: on failure it logs and returns null, which the callers then test or
	/// use.
	/// </summary>
	public static AssetType LoadAsset<AssetType>(string path) where AssetType : UnityEngine.Object {
		AssetType asset = Resources.Load (path, typeof(AssetType)) as AssetType;
		if (asset == null) {
			Debug.LogError ("Failed to load asset at path: " + path);
		}
		return asset;
	}

	/// <summary>
	/// The scene bundle must already be held by AssetBundleManager at the project's sceneVersion.
	/// Its URL is built the same way as in the parser, and the "Scene" object is taken from it.
	/// </summary>
	public static GameObject LoadScene(ProjectData.Project project) {
		var scene = AssetBundleManager.getAssetBundle(ProjectDataParser.AssetBundlePath(project.pathName + "/","Scene/" + project.pathName + "-scene.unity3d"), project.sceneVersion);
		
		return scene.Load("Scene", typeof(GameObject)) as GameObject;
	}
}
