using UnityEngine;
using System.Collections.Generic;
using static ProjectDataParser;

public class GameData
{
	public enum PlaceholderType
	{
		Model,
		HiddenModel,
		Decal
	};

	[System.Serializable]
	public class TextureData
	{
		public Texture2D icon;
		public Texture texture;
		public string name;
	};

	[System.Serializable]
	public class Model
	{
		public string uid;									// Unique id
		public string assetName;							// Asset name
		public GameObject asset;							// Loaded model
		public Texture2D icon;								// Icon for UI
		public string defaultTexture;						// Default texture
		public List<TextureData> textures = new List<TextureData>();	// Available textures
		public List<string> tags;							// Tags which this model supports
		public float volumeSolid;							// Volume of model when used with solid tools
		public float volumeHollow;							// Volume of model when used with hollow tools
		public bool emptyModel;								// Is the model empty - a placeholder which you can interact with (like skeleton)
		public bool isLoaded;								// Is this model currently loaded into memory?

		public Vector2 allowScale = Vector2.one;			// Allow scale - [min, max ], Vector2.one == no scale
		public Vector3 allowRotation = new Vector3 ();		// Allow rotation angles (in degrees) - XYZ: rotations around pivot, 0 == no rotations

		public List<AssetLoader.AssetReference> assetReferences = new List<AssetLoader.AssetReference> ();	// References to assets for downloading - both prefab & asset bundles as assets are stored in bundles 
		public List<Placeholder> placeholders = new List<Placeholder> ();	// Placeholders available
		
		/// <summary>
		/// Marks the model as loaded straight after requesting its assets, without checking the
		/// loader's result.
		/// </summary>
		public void Load ()
		{
			AssetLoader.Load (assetReferences);
			isLoaded = true;
		}

		/// <summary>
		/// Collects each distinct bundle URL once with its version; references with no URL are
		/// skipped and a repeated URL keeps the first version seen.
		/// </summary>
		public Dictionary<string, int> GetBundlesToLoad()
		{
			Dictionary<string, int> bundles = new Dictionary<string, int> ();
			foreach (AssetLoader.AssetReference assetReference in assetReferences) {
				if (string.IsNullOrEmpty (assetReference.assetBundleUrl)) continue; 
				if (bundles.ContainsKey (assetReference.assetBundleUrl)) continue; 
				bundles.Add (assetReference.assetBundleUrl, assetReference.assetBundleVersion);
			}
			return bundles;
		}

		/// <summary>
		/// Returns -1 when no placeholder has that uid; callers must check before indexing.
		/// </summary>
		public int GetPlaceholderIndex( string placeholderId, bool showError = false )
		{
			for (int i = 0; i < placeholders.Count; i++) {
				if (placeholders[i].uid != placeholderId) continue;
				return i;
			}
			if (showError)  Debug.LogError( "Failed to find placeholder by uid: " + placeholderId );
			return -1;
		}

	};

	[System.Serializable]
	public class Placeholder
	{
		public string uid;										// Unique ID
		public string tag;										// Tag which defines the type of placeholder
		public Tag tagData;										// Associated tag data - the instance which was found from GameData with 'tag'
		public Vector3 position;								// Position (in model space)
		public Vector3 rotation;								// Rotation (in euler angles)
		public bool allowCut;									// Allows for cutting
		public List<string> excludeObjects = new List<string>();// Exclude objects (array of object uids)

		public bool IsModelSupported( Model model )
		{
			// Needs the model to carry this placeholder's tag and not be listed in excludeObjects;
			// throws if model.tags is null.
			return model.tags.Contains (tag) && excludeObjects.Contains (model.uid) == false;
		}

		/// <summary>
		/// Returns the index of the first supported model that is not an empty placeholder model,
		/// or -1.
		/// </summary>
		public int FindFirstModel( GameData gameData )
		{
			for (int i = 0; i < gameData.models.Count; i++) {
				Model model = gameData.models[i];
				if (IsModelSupported(model) == false) continue;
				if (model.emptyModel) continue;
				return i; 
			}
			Debug.LogWarning( "Failed to find model for placeholder " + tag );
			return -1;
		}
	}
	
	[System.Serializable]
	public class Tag
	{
		public Texture2D icon;						// Icon in the UI
		public bool cuttable;						// Defines whether the tag requires cutting (of the shapes) to be installed
		public List<string> conflictingTags = new List<string>();	// Conflicting tags - no overlap with these tags
		public int sortIndex;						// Sort index - order in UI
		public bool enabled;						// Enabled
		public PlaceholderType type;				// Placeholder type
		public string connectedTag;					// Connected tag placeholder monitoring (Skeleton, DEC2012)
	};
	
	public List<Model> models = new List<Model>();		// Models
	public Dictionary<string, Tag> tags = new Dictionary<string, Tag>();	// Tag definitions

	/// <summary>
	/// p is not used; only the assigned model's limits decide. Rotation needs any non-zero axis;
	/// scale needs max above min, e.g. (0.5, 2) allows it, (1, 1) does not.
	/// </summary>
	public static bool IsToolSupported(  Placeholder p, Model assignedModel, ModelEditor.Tool tool )
	{
		switch (tool) {
		case ModelEditor.Tool.CameraRotate:	
			return true;
		case ModelEditor.Tool.Rotate:	
			return assignedModel.allowRotation.magnitude > 0.0f && assignedModel.allowRotation != Vector3.zero;
		case ModelEditor.Tool.Scale:	
			return (assignedModel.allowScale.y - assignedModel.allowScale.x) > 0.0f && assignedModel.allowScale.x != assignedModel.allowScale.y;
		default:
			Debug.LogError ("Unknown tool: " + tool);
			return false;
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException if the placeholder's tag is not in tags.
	/// </summary>
	public Texture2D GetPlaceholderIcon( Placeholder p )
	{
		Tag tag = tags [p.tag];
		return tag.icon;
	}

	/// <summary>
	/// Returns the first match or -1 and always logs an error on a miss, unlike the asset lookup.
	/// </summary>
	public int GetModelIndexById( string uid )
	{
		for (int i = 0; i < models.Count; i++) {
			if (models[i].uid != uid) continue;
			return i;
		}
		Debug.LogError ("Failed to find model by uid: " + uid);
		return -1;
	}

	public int GetModelIndexByAsset( string assetName, bool showError )
	{
		for (int i = 0; i < models.Count; i++) {
			if (models[i].assetName != assetName) continue;
			return i;
		}
		if (showError) Debug.LogError ("Failed to find model by asset: " + assetName);
		return -1;
	}

	public List<AudioClip> sounds = new List<AudioClip>();
	// Audio files

	public void ReleaseResources()
	{
		foreach (Model m in models)
		{
			Resources.UnloadAsset( m.icon );
			m.asset = null;
		}
		Resources.UnloadUnusedAssets ();
	}

	/// <summary>
	/// Ignores a model whose uid is already present, logging an error, so uids stay unique in the
	/// list.
	/// </summary>
	public void AddModel( Model model )
	{
		foreach (Model a in models) {
			if (a.uid == model.uid) {
				Debug.LogError ("GameData already contains model with ID: " + model.uid);
				return;
			}
		}
		models.Add (model);
	}
};
