/*
 * Builds and edits a tree of placeholder slots from GameData, each slot able to hold an
 * instantiated model with a texture, a decal, and a user rotation and scale. The nested
 * Placeholder class mirrors one GameData placeholder as a GameObject under its parent's groupGO.
 * Choosing a model for a slot rebuilds its child slots, reusing old children where it can. The
 * editor flattens the tree into a list on every query, and positions in that list identify slots
 * for selection, raycasts and the GUI. LoadModel rebuilds the tree from saved ModelData, while the
 * input handlers pick slots by raycast and rotate or scale them. Awake must run first, because it
 * fills the static shader and texture fields that the static SelectModel and DeselectModel use.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ModelEditor : MonoBehaviour {
	/// <summary>
	/// Static copies of the inspector shaders and texture, set in Awake, so the nested Placeholder
	/// and the static highlight methods can reach them without an editor instance.
	/// </summary>
	public static Shader _selectedShader;
	public static Shader _normalShader;
	public static Texture2D _empty;
	public Texture2D empty;

	public Games games;
	public Transform sceneRoot;
	public Transform modelRoot;
	private GUIController guiController;
	private CameraController cameraController;
	public GameObject placeholderPrefab;
	/// <summary>
	/// Set by the static SelectModel and cleared by DeselectModel; RecalculateCameraCenter centres
	/// on it when it is set.
	/// </summary>
	public static GameObject selectedModel;

	/// <summary>
	/// Awake replaces this root's own groupGO with modelRoot, so every placeholder GameObject ends
	/// up under modelRoot.
	/// </summary>
	private Placeholder root;
	
	GameData gameData;

	GameObject scene;
	string projectId = null;
	string modelId = null;

	public Camera modelCamera;
	public Camera screenshotCamera;
	Texture2D screenshotTex;

	public Shader normalShader;
	public Shader selectedShader;

	bool allowEdit = true;

	TouchTracker touchTracker = new TouchTracker();

	const string kTag_Character = "character";

	public enum Tool {
		Rotate = 0,
		Scale = 1,
		CameraRotate = 2,
	}

	public GameData GetGameData() {
		return gameData;
	}

	public bool GetAllowEdit() {
		return allowEdit;
	}

	/// <summary>
	/// The getter exposes modelId; the setter throws away any value assigned to it.
	/// </summary>
	public string modelIdPublic {
		get {
			return modelId;
		}
		set {
			
		}
	}

	/// <summary>
	/// One slot in the editable tree, holding its GameData definition, its GameObject group, an
	/// optional model instance, assigned texture and decal data, and the user rotation and scale
	/// applied on top of the definition.
	/// </summary>
	public class Placeholder { 
		public Placeholder parent;
		/// <summary>
		/// Position in GameData.models of the assigned model, or -1 while the slot is empty.
		/// </summary>
		public int index = -1;
		/// <summary>
		/// Set to Time.time whenever the model changes and passed to the selection shader as
		/// _InstantiationTime.
		/// </summary>
		public float updateTime = -100000f;
		public GameData.Placeholder placeholderData;
		public Vector3 rotation = Vector3.zero;
		public float scale = 1f;
		public GameData.Model assignedModelData;
		public GameObject model;
		public GameData.Model assignedDecalModelData;
		public GameData.TextureData assignedTextureData;
		public GameObject groupGO;
		public GameObject visualPlaceholder;

		/// <summary>
		/// Rotation from the definition; the user rotation is multiplied on after it, so user edits
		/// are relative to the authored orientation.
		/// </summary>
		public Quaternion initialRotation;

		public List<Placeholder> children = new List<Placeholder>();

		public Placeholder(Placeholder parent_, GameData.Placeholder placeholderData_, GameObject placeholderPrefab, bool isVisible) {
			parent = parent_;

			SetPlaceholderData(placeholderData_, placeholderPrefab, isVisible);
		}

		/// <summary>
		/// groupGO is created only on first use and then reused, so a reused child keeps its model
		/// while its transform is reset to the new definition's position. ApplyRotation and
		/// ApplyScale do nothing until a model is assigned.
		/// </summary>
		void SetPlaceholderData(GameData.Placeholder placeholderData_, GameObject placeholderPrefab, bool isVisible) {
			placeholderData = placeholderData_;

			if (groupGO == null)
				groupGO = new GameObject();
			groupGO.name = placeholderData.tag;
			// A placeholder without a parent is put at the scene root; the editor's root gets
			// modelRoot as its group afterwards.
			groupGO.transform.parent = parent == null ? null : parent.groupGO.transform;
			groupGO.transform.localPosition = placeholderData.position;
			groupGO.transform.localScale = Vector3.one;
			groupGO.transform.localRotation = Quaternion.identity;

			initialRotation = Quaternion.Euler(placeholderData.rotation);

			ApplyRotation();
			ApplyScale();

			// A reused placeholder gets a new marker in place of its old one.
			UnityEngine.Object.Destroy(visualPlaceholder);
			visualPlaceholder = Instantiate(placeholderPrefab) as GameObject;
			visualPlaceholder.name = groupGO.name + "_VisualPlaceholder";
			visualPlaceholder.transform.parent = groupGO.transform;
			visualPlaceholder.transform.localPosition = Vector3.zero;
			visualPlaceholder.transform.localScale = Vector3.one;
			visualPlaceholder.transform.localRotation = Quaternion.identity;
			// The marker is hidden when the caller asks for it, and always for HiddenModel slots.
			if (!isVisible || placeholderData.tagData.type == GameData.PlaceholderType.HiddenModel)
				visualPlaceholder.SetActive(false);
		}

		/// <summary>
		/// Masks the user rotation per axis with allowRotation and keeps the masked value. For
		/// example, allowRotation (0,1,0) and rotation (10,30,5) give (0,30,0), and the group gets
		/// initialRotation * Euler(0,30,0).
		/// </summary>
		public void ApplyRotation() {
			if (assignedModelData == null) {
				return;
			}

			Vector3 allowRotation = assignedModelData.allowRotation;
			rotation.x *= allowRotation.x;
			rotation.y *= allowRotation.y;
			rotation.z *= allowRotation.z;

			groupGO.transform.localRotation = initialRotation * Quaternion.Euler(rotation);
		}

		/// <summary>
		/// Clamps the user scale to the model's range [allowScale.x, allowScale.y] and applies it
		/// uniformly; with range (0.5,2), a scale of 3 becomes 2.
		/// </summary>
		public void ApplyScale() {
			if (assignedModelData == null) {
				return;
			}

			Vector2 allowScale = assignedModelData.allowScale;
			scale = Mathf.Clamp(scale, allowScale.x, allowScale.y);
			groupGO.transform.localScale = Vector3.one * scale;
		}

		/// <summary>
		/// Appends the direct children first, then recurses into each child in turn, so a child's
		/// own children come after all of its siblings. The editor's slot indices depend on this
		/// order.
		/// </summary>
		public void AddChilren(List<Placeholder> res) {
			res.AddRange(children);
			foreach (Placeholder child in children) {
				child.AddChilren(res);
			}
		}

		/// <summary>
		/// A slot without a model reports an infinite distance and so never counts as a hit.
		/// </summary>
		public void RaycastModel(Ray ray, int thisIndex, ref int hitIndex, ref float hitDistance) {
			float d = Mathf.Infinity;
			if (model != null) {
				ColliderReference c = model.GetComponent<ColliderReference>();
				if (c == null) {
					Debug.LogError("Model " + model.name + " doesn't have ColliderReference");
				}
				if (!c.Raycast(ray, out d)) {
					d = Mathf.Infinity;
				}
			}

			SetRaycastResult(d, thisIndex, ref hitIndex, ref hitDistance);
		}

		/// <summary>
		/// Tests the marker's own Collider, with no distance limit.
		/// </summary>
		public void RaycastVisualPlaceholder(Ray ray, int thisIndex, ref int hitIndex, ref float hitDistance) {
			float d = Mathf.Infinity;

			RaycastHit rayHit;
			if (visualPlaceholder.GetComponent<Collider>().Raycast(ray, out rayHit, Mathf.Infinity)) {
				d = Mathf.Min(d, rayHit.distance);
			}

			SetRaycastResult(d, thisIndex, ref hitIndex, ref hitDistance);
		}

		/// <summary>
		/// Keeps the nearest hit. With hitIndex -1, a hit at 5 is taken, a later hit at 3 replaces
		/// it, and one at 7 is ignored.
		/// </summary>
		static void SetRaycastResult(float d, int thisIndex, ref int hitIndex, ref float hitDistance) {
			if (d != Mathf.Infinity) {
				if (hitIndex < 0 || hitDistance > d) {
					hitIndex = thisIndex;
					hitDistance = d;
				}
			}
		}

		/// <summary>
		/// Highlights this slot's model and, for Model and Decal slots, the model of the slot named
		/// by connectedTag, so linked pieces light up together.
		/// </summary>
		public void Select(ModelEditor modelEditor) {
			if (model != null) {
				ModelEditor.SelectModel(model, updateTime);
			}

			if (placeholderData.tagData.type == GameData.PlaceholderType.Model ||
			    placeholderData.tagData.type == GameData.PlaceholderType.Decal) {
				if (!string.IsNullOrEmpty(placeholderData.tagData.connectedTag)) {
					Placeholder connectedPlaceholder = modelEditor.GetPlaceholders().Find(
						pl => pl.placeholderData.tag == placeholderData.tagData.connectedTag);

					if (connectedPlaceholder != null) {
						ModelEditor.SelectModel(connectedPlaceholder.model, updateTime);
					}
				}
			}
		}

		/// <summary>
		/// Undoes Select on the same models, this slot's and the connected slot's.
		/// </summary>
		public void Deselect(ModelEditor modelEditor) {
			if (model != null) {
				DeselectModel(model);
			}

			if (placeholderData.tagData.type == GameData.PlaceholderType.Model ||
			    placeholderData.tagData.type == GameData.PlaceholderType.Decal) {
				if (!string.IsNullOrEmpty(placeholderData.tagData.connectedTag)) {
					Placeholder connectedPlaceholder = modelEditor.GetPlaceholders().Find(
						pl => pl.placeholderData.tag == placeholderData.tagData.connectedTag);

					if (connectedPlaceholder != null) {
						DeselectModel(connectedPlaceholder.model);
					}
				}
			}
		}

		/// <summary>
		/// Looks up the texture by name in the assigned model's list and applies it to this slot
		/// and to the connected slot. A name that is not found is only logged.
		/// </summary>
		public void SelectTexture(List<Placeholder> placeholders, string textureName) {
			GameData.TextureData textureData = assignedModelData.textures.Find(tex => tex.name == textureName);
			if (textureData != null) {
				AssignTexture(textureData);

				if (!string.IsNullOrEmpty(placeholderData.tagData.connectedTag)) {
					Placeholder connectedPlaceholder = placeholders.Find(
						pl => pl.placeholderData.tag == placeholderData.tagData.connectedTag);

					if (connectedPlaceholder != null) {
						connectedPlaceholder.AssignTexture(textureData);
					}
				}
			}
			else {
				Debug.LogError("Couldn't find texture " + textureName + " for model " + assignedModelData.uid);
			}
		}

		/// <summary>
		/// Replaces the slot's model. A negative index empties the slot and its subtree. Model and
		/// HiddenModel slots instantiate the asset and rebuild their children. A Decal slot
		/// instantiates nothing and instead puts its default texture as a decal on the connected
		/// slot's model.
		/// </summary>
		public void SelectModel(int index_, List<Placeholder> placeholders, GameData data, GameObject placeholderPrefab) {
			// Besides skipping needless rebuilds, this ends the recursion when two slots name each
			// other as connected, because index is updated before the connected slot is visited.
			if (index == index_)
				return;

			int oldIndex = index;
			index = index_;
			updateTime = Time.time;
			UnityEngine.Object.Destroy(model);
			model = null;

			if (index < 0) {
				assignedModelData = null;
				// The emptied placeholder drops its child placeholders and their models.
				UpdateChildren(oldIndex, index, placeholders, data, placeholderPrefab);

				if (placeholderData.tagData.type == GameData.PlaceholderType.Decal) {
					Placeholder connectedPlaceholder = placeholders.Find(
						pl => pl.placeholderData.tag == placeholderData.tagData.connectedTag);
					if (connectedPlaceholder != null) {
						connectedPlaceholder.assignedDecalModelData = null;
						AssignDecal(connectedPlaceholder.model, new GameData.TextureData());
					}
				}
			}
			else {
				assignedModelData = data.models[index];
				assignedTextureData = null;
				// The asset data is loaded only the first time a model is used.
				if (!assignedModelData.isLoaded) {
					assignedModelData.Load();
				}

                if (placeholderData.tagData.type == GameData.PlaceholderType.Model ||
				    placeholderData.tagData.type == GameData.PlaceholderType.HiddenModel) {
					// The instance sits at the group's origin with an identity transform, so the
					// placeholder's transform alone positions it.
					model = Instantiate(assignedModelData.asset) as GameObject;

					model.transform.parent = groupGO.transform;
					model.transform.localPosition = Vector3.zero;
					model.transform.localScale = Vector3.one;
					model.transform.localRotation = Quaternion.identity;

					if (!string.IsNullOrEmpty(assignedModelData.defaultTexture)) {
						AssignTexture(assignedModelData.textures.Find(p => p.name == assignedModelData.defaultTexture));
					}

					// A decal assigned earlier by a connected Decal slot is reapplied to the new
					// instance.
					if (assignedDecalModelData != null) {
						AssignDecal(model, assignedDecalModelData.textures.Find(p => p.name == assignedDecalModelData.defaultTexture));
					}

					// The whole hierarchy of the instance is moved onto the "Model" layer.
					int layerModels = LayerMask.NameToLayer("Model");
					ApplyModelLayer(model.transform, layerModels);

					// These run only now because they do nothing until assignedModelData is set.
					ApplyRotation();
					ApplyScale();

					UpdateChildren(oldIndex, index, placeholders, data, placeholderPrefab);

					// apply to connected
					if (!string.IsNullOrEmpty(placeholderData.tagData.connectedTag)) {
						Placeholder connectedPlaceholder = placeholders.Find(
							pl => pl.placeholderData.tag == placeholderData.tagData.connectedTag);

						if (connectedPlaceholder != null) {
							// The connected slot receives the same model index, so linked slots
							// always show the same model.
							connectedPlaceholder.SelectModel(index_, placeholders, data, placeholderPrefab);
						}
					}
				}
				else if (placeholderData.tagData.type == GameData.PlaceholderType.Decal) {
					Placeholder connectedPlaceholder = placeholders.Find(
						pl => pl.placeholderData.tag == placeholderData.tagData.connectedTag);

					assignedModelData = data.models[index];

					if (connectedPlaceholder != null) {
						Debug.Log("Decal 2");
						if (!string.IsNullOrEmpty(assignedModelData.defaultTexture)) {
							Debug.Log("Decal 3");
							connectedPlaceholder.assignedDecalModelData = assignedModelData;
							// The decal data is stored on the connected slot as well, so that
							// slot's AssignTexture and SelectModel can reapply it later.
							AssignDecal(connectedPlaceholder.model, assignedModelData.textures.Find(p => p.name == assignedModelData.defaultTexture));
						}
					}
				}
			}
		}

		/// <summary>
		/// Works only on the direct children of the model. It sets each renderer back to the normal
		/// shader and binds the decal texture to _DecalTex, using the shared _empty texture when
		/// there is no decal texture.
		/// </summary>
		void AssignDecal(GameObject model, GameData.TextureData decalData) {
			Debug.Log("decal");
			for (int i = 0; i < model.transform.childCount; i++) {
				Renderer renderer = model.transform.GetChild(i).GetComponent<Renderer>();
				if (renderer != null) {
					renderer.material.shader = ModelEditor._normalShader;
					if (decalData.texture == null) {
						renderer.material.SetTexture("_DecalTex", ModelEditor._empty);
					}
					else {
						renderer.material.SetTexture("_DecalTex", decalData.texture);
					}
				}
			}
		}

		/// <summary>
		/// Names beginning "color:" are plain colours: the text after the six-character prefix goes
		/// to GetColorByName and the main texture is cleared. For example, "color:red" gives
		/// (255,0,0). Any other name sets the texture with a white tint.
		/// </summary>
		public void AssignTexture(GameData.TextureData textureData) {
			Color color = textureData.name.StartsWith("color:") ? GetColorByName(textureData.name.Substring(6)) : Color.white;

			for (int i = 0; i < model.transform.childCount; i++) {
				Renderer renderer = model.transform.GetChild(i).GetComponent<Renderer>();
				if (renderer != null) {
					if (textureData.name.StartsWith("color:")) {
						renderer.material.mainTexture = null;
					}
					else {
						renderer.material.mainTexture = textureData.texture;
					}
					renderer.material.color = color;
				}
			}

			assignedTextureData = textureData;

			// The decal texture is set again after the texture change.
			if (assignedDecalModelData != null) {
				AssignDecal(model, assignedDecalModelData.textures.Find(dec => dec.name == assignedDecalModelData.defaultTexture));
			}
		}

		/// <summary>
		/// "classic" maps to black, the same as "black". Any name not in the list is parsed as a
		/// hex colour.
		/// </summary>
		public static Color GetColorByName(string name) {
			switch (name) {
				case "black":
					return Color.black;
				case "classic":
					return Color.black;
				case "blue":
					return new Color32(0, 84, 255, 255);
				case "gold":
					return new Color32(255, 212, 1, 255);
				case "pink":
					return new Color32(255, 128, 128, 255);
				case "red":
					return new Color32(255, 0, 0, 255);
				case "lime":
					return new Color32(170, 255, 1, 255);
				case "fuschia":
					return new Color32(255, 0, 170, 255);
				case "purple":
					return new Color32(170, 0, 255, 255);
				case "green":
					return new Color32(0, 255, 1, 255);
				case "brown":
					return new Color32(170, 63, 1, 255);
				case "yellow":
					return new Color32(255, 255, 1, 255);
				case "orange":
					return new Color32(200, 128, 1, 255);
				case "white":
					return Color.white;
				default:
					return HexToColor(name);
			}
		}

		/// <summary>
		/// Accepts exactly the named cases of GetColorByName and no hex values, so the two lists
		/// must be changed together.
		/// </summary>
		public static bool IsSupportedColorName(string name) {
			switch (name) {
				case "black":
					return true;
				case "classic":
					return true;
				case "blue":
					return true;
				case "gold":
					return true;
				case "pink":
					return true;
				case "red":
					return true;
				case "lime":
					return true;
				case "fuschia":
					return true;
				case "purple":
					return true;
				case "green":
					return true;
				case "brown":
					return true;
				case "yellow":
					return true;
				case "orange":
					return true;
				case "white":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Strips '#'. Six digits are read as pairs; three digits are each doubled, so "#f80" reads
		/// "ff","88","00" and gives (255,136,0). Any other length gives opaque black, and non-hex
		/// characters make int.Parse throw. Alpha is always 255.
		/// </summary>
		public static Color32 HexToColor(string hexColor) {
			Debug.Log(hexColor);
			if (hexColor.IndexOf('#') != -1)
				hexColor = hexColor.Replace("#", "");

			int red = 0;
			int green = 0; 
			int blue = 0;

			if (hexColor.Length == 6) {
				red = int.Parse(hexColor.Substring(0,2),System.Globalization.NumberStyles.AllowHexSpecifier);
				green = int.Parse(hexColor.Substring(2,2),System.Globalization.NumberStyles.AllowHexSpecifier);
				blue = int.Parse(hexColor.Substring(4,2),System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			else if (hexColor.Length == 3) {
				red = int.Parse(hexColor[0].ToString() + hexColor[0].ToString(),System.Globalization.NumberStyles.AllowHexSpecifier);
				green = int.Parse(hexColor[1].ToString() + hexColor[1].ToString(),System.Globalization.NumberStyles.AllowHexSpecifier);
				blue = int.Parse(hexColor[2].ToString() + hexColor[2].ToString(),System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			Debug.Log((byte)red + " " + (byte)green + " " + (byte)blue);
			return new Color32((byte)red, (byte)green, (byte)blue, 255);
		}

		/// <summary>
		/// Restores saved entry thisIndex into this slot. It assigns the model found by id if the
		/// definition supports it, then the texture, rotation and scale, and then recurses into the
		/// saved entries whose parentId is this entry's id.
		/// </summary>
		public void SelectChildren(int thisIndex, ModelData data, Placeholder root, GameData gameData, GameObject placeholderPrefab) {
			ModelData.Model modelData = data.models[thisIndex];

			List<Placeholder> placeholders = new List<Placeholder>();
			// A fresh flat list of all slots, used to resolve connectedTag lookups while the tree
			// is still being built.
			root.AddChilren(placeholders);

			int assignedIndex = gameData.GetModelIndexById(modelData.modelId);
			if (placeholderData.IsModelSupported(gameData.models[assignedIndex])) {
				SelectModel(assignedIndex, placeholders, gameData, placeholderPrefab);
			}

			if (!string.IsNullOrEmpty(modelData.textureName)) {
				SelectTexture(placeholders, modelData.textureName);
			}

			// Set after the model is assigned, so that ApplyRotation and ApplyScale use the new
			// model's limits.
			rotation = modelData.rotation;
			scale = modelData.scale;

			ApplyRotation();
			ApplyScale();

			// update children
			if (index >= 0) {
				GameData.Model assignedModelData = gameData.models[index];
				for (int i = 0; i < data.models.Count; i++) {
					ModelData.Model m = data.models[i];
					// Entries whose parentId is this entry's id are placed into this
					// placeholder's children, found by their placeholderId.
					if (m.parentId != modelData.id)
						continue;

					// The children list follows the order of the assigned model's placeholder
					// definitions, which UpdateChildren builds, so this index addresses the
					// matching child.
					int placeholderIndex = assignedModelData.GetPlaceholderIndex(m.placeholderId, true);
					children[placeholderIndex].SelectChildren(i, data, root, gameData, placeholderPrefab);
				}
			}
		}

		/// <summary>
		/// Rebuilds children for a model change. Each new definition takes the unused old child
		/// with the same tag that still holds a model, preferring the one whose old position is
		/// nearest. A reused child gets the new data and is emptied if it cannot hold its model,
		/// and unmatched definitions get new slots. Leftover old children are destroyed, and the
		/// new list follows the new definitions' order.
		/// </summary>
		void UpdateChildren(int oldIndex, int newIndex, List<Placeholder> placeholders, GameData data, GameObject placeholderPrefab) {
			List<GameData.Placeholder> oldPlaceholders = oldIndex < 0 ? null : data.models[oldIndex].placeholders;
			List<GameData.Placeholder> newPlaceholders = newIndex < 0 ? new List<GameData.Placeholder>() : data.models[newIndex].placeholders;

			bool[] reused = new bool[children.Count];
			List<Placeholder> newChildren = new List<Placeholder>();

			for (int i = 0; i < newPlaceholders.Count; i++) {
				int bestIndex = -1;
				float displacement = 100000f;
				for (int j = 0; j < children.Count; j++) {
					if (reused[j])
						continue;

					// Old definitions are indexed by child position, which relies on children
					// still being in the old model's placeholder order.
					float d = Vector3.Distance(newPlaceholders[i].position, oldPlaceholders[j].position);
					if (children[j].index >= 0 && newPlaceholders[i].tag == oldPlaceholders[j].tag) {
						if (bestIndex < 0 || d < displacement) {
							bestIndex = j;
							displacement = d;
						}
					}
				}

				// The marker is visible only when the slot offers more than one choice.
				Placeholder ph = bestIndex < 0 ? new Placeholder(this, newPlaceholders[i], placeholderPrefab, GetPlaceHolderModelCount(newPlaceholders[i], data) > 1) : children[bestIndex];
				if (bestIndex >= 0) {
					reused[bestIndex] = true;
					ph.SetPlaceholderData(newPlaceholders[i], placeholderPrefab, GetPlaceHolderModelCount(newPlaceholders[i], data) > 1);
					if (children[bestIndex].assignedModelData != null && !newPlaceholders[i].IsModelSupported(children[bestIndex].assignedModelData)) {
						ph.SelectModel(-1, placeholders, data, placeholderPrefab);
					}
				}
				newChildren.Add(ph);
			}

			for (int i = 0; i < children.Count; i++) {
				if (!reused[i]) {
					children[i].Destroy(true);
				}
			}

			children = newChildren;
		}

		/// <summary>
		/// Counts the models this definition supports, plus one more if its tag is cuttable; for
		/// example, two supported models on a cuttable tag give 3.
		/// </summary>
		public static int GetPlaceHolderModelCount(GameData.Placeholder placeholderData, GameData data) {
			int count = 0;
			for (int i = 0; i < data.models.Count; i++) {
				GameData.Model m = data.models[i];
				if (!placeholderData.IsModelSupported(m))
					continue;

				count += 1;
			}
			if (data.tags[placeholderData.tag].cuttable)
				count += 1;
			return count;
		}

		/// <summary>
		/// With false, the slot keeps its own objects but its whole subtree is destroyed and the
		/// list cleared. StartModel uses this on the root so modelRoot survives.
		/// </summary>
		public void Destroy(bool destroyGameObject) {
			if (destroyGameObject) {
				UnityEngine.Object.Destroy(groupGO);
				UnityEngine.Object.Destroy(model);
				UnityEngine.Object.Destroy(visualPlaceholder);
			}
			foreach (Placeholder child in children) {
				child.Destroy(true);
			}
			children.Clear();
		}

		/// <summary>
		/// Returns the world scale's y component; a non-uniform scale is logged but still answered.
		/// </summary>
		public float GetScale() {
			Vector3 lossyScale = groupGO.transform.lossyScale;
			if (lossyScale.x != lossyScale.y || lossyScale.x != lossyScale.z) {
				Debug.LogError("Scale is non uniform: " + lossyScale.x + " " + lossyScale.y + " " + lossyScale.z);
			}
			return lossyScale.y;
		}

		/// <summary>
		/// A scale of 1 is then clamped, so the result is the nearest allowed scale.
		/// </summary>
		public void ResetTransform() {
			scale = 1f;
			rotation = Vector3.zero;
			ApplyScale();
			ApplyRotation();
		}

		/// <summary>
		/// The default scale counted here is the range minimum, not 1. With allowScale (1,3), scale
		/// 1 and zero rotation, this returns false.
		/// </summary>
		public bool HasTransform() {
			return assignedModelData != null && (rotation != Vector3.zero || scale != assignedModelData.allowScale.x);
		}

		public Bounds GetBounds() {
			if (model == null) {
				// An empty slot yields a zero-size box at its position, so encapsulating it still
				// takes that point into the union.
				return new Bounds(groupGO.transform.position, Vector3.zero);
			}
			ColliderReference c = model.GetComponent<ColliderReference>();
			// Bounds are a cube around the collider sphere, scaled by the user scale: radius 0.5
			// at scale 2 gives a side of 2. TransformPoint already applies the scale to the centre.
			return new Bounds(groupGO.transform.TransformPoint(c.center), Vector3.one * (c.radius * 2f * scale));
		}
	}

	/// <summary>
	/// Screen angle of the rotation handle, reset on each press and updated while the Rotate tool
	/// drags; Update passes it to the GUI.
	/// </summary>
	float placeholderRotation;

	/// <summary>
	/// The root definition is built only to create the Placeholder object; its generated group is
	/// destroyed and replaced by modelRoot.
	/// </summary>
	public void Awake() {
		GameData.Placeholder rootData = new GameData.Placeholder();
		rootData.tag = "root";
		root = new Placeholder(null, rootData, placeholderPrefab, false);
		root.visualPlaceholder.SetActive(false);
		Destroy(root.groupGO);
		root.groupGO = modelRoot.gameObject;

		guiController = GetComponent<GUIController>();
		cameraController = GetComponent<CameraController>();

		// These statics must be filled before any highlight call.
		_selectedShader = selectedShader;
		_normalShader = normalShader;
		_empty = empty;
	}

	/// <summary>
	/// Returns a flat slot index or -1. Models are tested only when no marker was hit, so markers
	/// win even when a model lies nearer.
	/// </summary>
	int Raycast(Ray ray) {
		int hitIndex = -1;
		float hitDistance = -1f;

		List<Placeholder> placeholders = GetPlaceholders();

		for (int i = 0; i < placeholders.Count; i++) {
			placeholders[i].RaycastVisualPlaceholder(ray, i, ref hitIndex, ref hitDistance);
		}
		if (hitIndex < 0) {
			for (int i = 0; i < placeholders.Count; i++) {
				placeholders[i].RaycastModel(ray, i, ref hitIndex, ref hitDistance);
			}
		}
		return hitIndex;
	}
	
	int selectedPlaceholder = -1;

	Vector2 mouseDownPosition;
	float mouseDownScale = 1f;

	/// <summary>
	/// Ignored while the component is disabled or editing is not allowed. A click on nothing passes
	/// -1, which deselects.
	/// </summary>
	void OnClick() {
		if (!this.enabled || !allowEdit)
			return;

		Vector3 position = Input.mousePosition;
		Ray ray = Camera.main.ScreenPointToRay(position);
		int placeholderIndex = Raycast(ray);

		SetSelectedPlaceholder(placeholderIndex);

		guiController.UpdateEditorIcons(true);

		if (placeholderIndex < 0) {
			string projectId_, modelId_, foml;
			byte[] imageBytes;
			GetFOML(out projectId_, out modelId_, out foml, out imageBytes);
		}
	}

	/// <summary>
	/// Stores the press position and the selected slot's current scale as the baseline for a Scale
	/// drag.
	/// </summary>
	public void OnPress(bool press) {
		if (!this.enabled)
			return;
		
		placeholderRotation = 0f;

		mouseDownPosition = Input.mousePosition;
		mouseDownScale = selectedPlaceholder < 0 ? 1 : GetSelectedPlaceholderObject().scale;

		touchTracker.OnPress(press);
	}
	
	/// <summary>
	/// Rotate turns the drag component at right angles to the line from the model's screen centre
	/// into radians by dividing by that distance: a 10 px sideways drag at 100 px is 0.1 rad, about
	/// 5.7°, scaled per axis by allowRotation. A touchTracker zoom skips editing.
	/// </summary>
	public void OnDrag(Vector2 delta) {
		if (!this.enabled)
			return;

		float d;
		float z;

		bool zoom = touchTracker.OnDrag(out z, out d);

		if (allowEdit && selectedPlaceholder >= 0 && !zoom) {
			Placeholder pl = GetSelectedPlaceholderObject();
			if (pl.index >= 0) {
				Vector2 screenCenter = modelCamera.WorldToScreenPoint(pl.GetBounds().center);
				Vector2 screenPosition = Input.mousePosition;
				Vector2 directionToCenter = screenPosition - screenCenter;
				float centerDistance = directionToCenter.magnitude;
				if (centerDistance != 0) {
					directionToCenter.Normalize();
					
					if (selectedTool == Tool.Rotate) {
						float m = Vector2.Dot(new Vector2(directionToCenter.y, -directionToCenter.x), delta / centerDistance);
						m *= Mathf.Rad2Deg;

						Vector3 allowRotation = pl.assignedModelData.allowRotation;

						placeholderRotation = -Mathf.Atan2(directionToCenter.y, directionToCenter.x) * Mathf.Rad2Deg + 45;
						pl.rotation += allowRotation * m;
						pl.ApplyRotation();
					}

					if (selectedTool == Tool.Scale) {
						Vector2 startDirection = mouseDownPosition - screenCenter;
						// 1 if good
						// -1 if opposite
						// 0 if perpendicular
						float directionDot = Vector2.Dot(directionToCenter, startDirection) / centerDistance;
						// The scale follows distance from the centre along the start direction.
						// Starting 50 px out and now 100 px out the same way gives a dot of 0.5,
						// doubling the pressed scale. Opposite or perpendicular positions are
						// skipped.
						if (directionDot > 0.001f) {
							pl.scale = mouseDownScale / directionDot;
							pl.ApplyScale();
						}
					}
				}
			}
		}

		// The camera gets the drag only for the CameraRotate tool or a zoom; otherwise it is still
		// called with a zero delta.
		if (selectedTool == Tool.CameraRotate || zoom) {
			if (zoom) {
				cameraController.OnDragCamera(Vector2.zero, z);
			}
			else {
				cameraController.OnDragCamera(delta, 1);
			}
		}
		else {
			cameraController.OnDragCamera(Vector2.zero, 1);
		}
	}

	/// <summary>
	/// Releases the previous game data, then clears the tree and adds one "postament" slot under
	/// the root. selectedPlaceholder is set to 0 without Select, and LoadModel's later
	/// SetSelectedPlaceholder(-1) then runs Deselect on it.
	/// </summary>
	void StartModel(string projectId_, string modelId_, GameData gameData_, ProjectData.Project project) {
		if (gameData != null)
			gameData.ReleaseResources();

		gameData = gameData_;

		PlaySound(gameData.sounds, lastPlayedSounds);

		projectId = projectId_;
		modelId = modelId_;

		modelRoot.localScale = Vector3.one;

		SetSelectedTool(Tool.CameraRotate);
		root.Destroy(false);

		GameData.Placeholder rootData = new GameData.Placeholder();
		rootData.uid = string.Empty;
		rootData.tag = "postament";
		rootData.tagData = gameData.tags["postament"];
		rootData.FindFirstModel(gameData);

		root.children.Add(new Placeholder(root, rootData, placeholderPrefab, false));

		selectedPlaceholder = 0;

		Destroy(scene);
		scene = Instantiate(ProjectDataParser.LoadScene(project)) as GameObject;
		scene.transform.localPosition = Vector3.zero;

		// Shadow casting is turned off on every renderer in the loaded scene.
		foreach (Renderer renderer in scene.GetComponentsInChildren<Renderer>()) {
			renderer.castShadows = false;
		}
	}

	/// <summary>
	/// Order matters: the tree must exist before saved entry 0 is restored into the postament slot.
	/// OrientCamera needs the "character" slot that this restore creates.
	/// </summary>
	public void LoadModel(string projectId_, string modelId_, ModelData model, GameData gameData_, ProjectData.Project project) {
		allowEdit = model.allowEdit;

		StartModel(projectId_, modelId_, gameData_, project);

		root.children[0].SelectChildren(0, model, root, gameData, placeholderPrefab);

		SetSelectedPlaceholder(-1);

		RecalculateCameraCenter();

		OrientCamera(modelCamera.transform);
	}

	/// <summary>
	/// Selects the slot, swaps its model, then selects again so the new instance gets the highlight
	/// shader.
	/// </summary>
	public void SelectPlaceholderModel(int placeholderIndex, int modelIndex) {
		PlaySound(gameData.sounds, lastPlayedSounds);
		
		SetSelectedPlaceholder(placeholderIndex);
		Placeholder pl = GetSelectedPlaceholderObject();
		pl.SelectModel(modelIndex, GetPlaceholders(), gameData, placeholderPrefab);
		pl.Select(this);

		RecalculateCameraCenter();
	}

	public void SelectPlaceholderTexture(int placeholderIndex, string textureName) {
		PlaySound(gameData.sounds, lastPlayedSounds);

		SetSelectedPlaceholder(placeholderIndex);
		Placeholder pl = GetSelectedPlaceholderObject();
		pl.SelectTexture(GetPlaceholders(), textureName);
		pl.Select(this);
	}

	/// <summary>
	/// With no highlighted model, or an empty selected slot, the camera centres on the union of all
	/// slot bounds. Otherwise it uses the mean of the model's renderer bound centres.
	/// </summary>
	void RecalculateCameraCenter() {
		if (selectedModel == null || GetSelectedPlaceholderObject().index == -1) {
			// The union starts as a point at the origin, so the origin is always inside it.
			Bounds totalBounds = new Bounds(Vector3.zero, Vector3.zero);
			List<Placeholder> placeholders = GetPlaceholders();
			foreach (Placeholder pl in placeholders) {
				totalBounds.Encapsulate(pl.GetBounds());
			}
			cameraController.SetModelCenter(totalBounds.center);
		}
		else {
			Vector3 center = Vector3.zero;
			Renderer[] mrs = selectedModel.GetComponentsInChildren<Renderer>();
			foreach (Renderer mr in mrs) {
				center += mr.bounds.center;
			}
			center /= mrs.Length;
			cameraController.SetModelCenter(center);
		}
	}

	/// <summary>
	/// False when nothing is selected or the selected slot is empty; otherwise the tool rules are
	/// left to GameData.
	/// </summary>
	public bool IsSupportedBySelectedPlaceholder(Tool tool) {
		if (selectedPlaceholder < 0)
			return false;

		Placeholder pl = GetSelectedPlaceholderObject();
		if (pl.placeholderData == null || pl.index < 0)
			return false;

		return GameData.IsToolSupported(pl.placeholderData, pl.assignedModelData, tool);
	}

	/// <summary>
	/// Renders the screenshot camera into its target texture and reads it back through
	/// RenderTexture.active, which ReadPixels reads from, then restores it. The pixels are encoded
	/// as PNG, and the FOML text comes from DataParser.
	/// </summary>
	public void GetFOML(out string projectId_, out string modelId_, out string foml, out byte[] imageBytes) {
		modelRoot.localScale = Vector3.one;

		projectId_ = projectId;
		modelId_ = modelId;

		RenderTexture temp = screenshotCamera.targetTexture;
		OrientCamera(screenshotCamera.transform);
		screenshotCamera.Render();
		// The readback texture is made once and sized to the first target texture.
		if (screenshotTex == null) {
			screenshotTex = new Texture2D(temp.width, temp.height, TextureFormat.RGB24, false);
		}
		RenderTexture.active = temp;
		screenshotTex.ReadPixels(new Rect(0, 0, temp.width, temp.height), 0, 0);
		RenderTexture.active = null;
		imageBytes = screenshotTex.EncodeToPNG();

		foml = DataParser.BuildModelFOML(this, gameData);
	}
	
	void Update() {
		if (selectedPlaceholder >= 0) {
			Placeholder pl = GetSelectedPlaceholderObject();
			GameObject model = pl.model;
			if (model != null) {
				ColliderReference c = model.GetComponent<ColliderReference>();

				// The collider centre and a point one radius to the camera's right are projected,
				// giving the GUI the centre and the on-screen radius in pixels.
				Vector3 center = pl.groupGO.transform.TransformPoint(c.center);
				Vector3 right = center + modelCamera.transform.right * c.radius;
				Debug.DrawLine(center, right * pl.scale, Color.red);

				center = modelCamera.WorldToScreenPoint(center);
				right = modelCamera.WorldToScreenPoint(right);

				guiController.UpdatePlaceholderTools(center, right.x - center.x, pl.scale, placeholderRotation);
			}
		}
	}

	/// <summary>
	/// Returns the first slot tagged "character" in flat order, or logs and returns null.
	/// </summary>
	public Placeholder GetCharacterPlaceholder() {
		List<Placeholder> placeholders = GetPlaceholders();
		foreach (Placeholder pl in placeholders) {
			if (pl.placeholderData.tag == kTag_Character) {
				return pl;
			}
		}
		Debug.LogError("Character placeholder not found");
		return null;
	}

	/// <summary>
	/// Keeps the camera's height and its horizontal distance from the world origin, but moves it
	/// onto the character's horizontal forward line and keeps its pitch while facing back. A camera
	/// at (3,2,4) with forward (0,0,1) goes to (0,2,5).
	/// </summary>
	public void OrientCamera(Transform camera) {
		Placeholder characterPlacholder = GetCharacterPlaceholder();
		Transform t = characterPlacholder.groupGO.transform;
		Vector3 characterDirection = t.forward;
		characterDirection.y = 0;
		characterDirection.Normalize();

		Vector3 cameraPosition = camera.position;
		cameraPosition = characterDirection * new Vector2(cameraPosition.x, cameraPosition.z).magnitude + Vector3.up * cameraPosition.y;
		camera.position = cameraPosition;

		Vector3 cameraDirection = camera.forward;
		cameraDirection = -characterDirection * new Vector2(cameraDirection.x, cameraDirection.z).magnitude + Vector3.up * cameraDirection.y;
		camera.LookAt(cameraPosition + cameraDirection);
	}

	/// <summary>
	/// Materials already on the normal or selected shader keep their decal texture; any others get
	/// _empty in _DecalTex.
	/// </summary>
	public static void DeselectModel(GameObject go) {
		selectedModel = null;
		
		Renderer[] rs = go.GetComponentsInChildren<Renderer>();
		
		foreach (Renderer r in rs) {
			Material[] ms = r.materials;
			foreach (Material m in ms) {
				bool decals = m.shader == _normalShader || m.shader == _selectedShader;
				m.shader = _normalShader;
				if (!decals) {
					m.SetTexture("_DecalTex", _empty);
				}
			}
		}
	}
	
	/// <summary>
	/// Puts every material of the model on the selection shader and passes the given time to it as
	/// _InstantiationTime, with the same decal rule as DeselectModel.
	/// </summary>
	public static void SelectModel(GameObject go, float instantiationTime) {
		selectedModel = go;
		
		Renderer[] rs = go.GetComponentsInChildren<Renderer>();
		
		foreach (Renderer r in rs) {
			Material[] ms = r.materials;
			foreach (Material m in ms) {
				bool decals = m.shader == _normalShader || m.shader == _selectedShader;
				m.shader = _selectedShader;
				m.SetFloat("_InstantiationTime", instantiationTime);
				if (!decals) {
					m.SetTexture("_DecalTex", _empty);
				}
			}
		}
	}

	/// <summary>
	/// Faces the character slot toward the camera, keeping only the yaw.
	/// </summary>
	public void OrientCharacterPlaceholder(Transform cameraTransform) {
		Placeholder ph = GetCharacterPlaceholder();
		if (ph != null) {
			ph.groupGO.transform.LookAt(cameraTransform, Vector3.up);
			Vector3 r = ph.groupGO.transform.localRotation.eulerAngles;
			r.x = r.z = 0f;
			ph.groupGO.transform.localRotation = Quaternion.Euler(r);
		}
	}

	/// <summary>
	/// Selecting the current index does nothing. Otherwise the old slot is unhighlighted, the new
	/// one highlighted and the tool reset. The placeholder indicator layer is shown in the model
	/// camera only while a slot is selected.
	/// </summary>
	public void SetSelectedPlaceholder(int index) {
		if (selectedPlaceholder == index) {
			return;
		}

		if (selectedPlaceholder >= 0) {
			GetSelectedPlaceholderObject().Deselect(this);
		}
		selectedPlaceholder = index;
		if (selectedPlaceholder >= 0) {
			GetSelectedPlaceholderObject().Select(this);
		}

		if (selectedPlaceholder < 0) {
			guiController.UpdateEditorIcons(true);
		}

		SetSelectedTool(Tool.CameraRotate);

		int placeholderLayerMask = GetPlaceholderLayerMask();
		if (selectedPlaceholder >= 0) {
			modelCamera.cullingMask |= placeholderLayerMask;
		}
		else {
			modelCamera.cullingMask &= ~placeholderLayerMask;
		}

		RecalculateCameraCenter();
	}

	public static int GetPlaceholderLayerMask() {
		return 1 << LayerMask.NameToLayer("PlaceholderIndicators");
	}

	public int GetSelectedPlaceholder() {
		return selectedPlaceholder;
	}

	/// <summary>
	/// The list is rebuilt on every call, so indices stay valid only while the tree is unchanged.
	/// </summary>
	public List<Placeholder> GetPlaceholders() {
		List<Placeholder> placeholders = new List<Placeholder>();
		root.AddChilren(placeholders);
		return placeholders;
	}

	/// <summary>
	/// Requires selectedPlaceholder to be a valid index into the current flat list.
	/// </summary>
	public Placeholder GetSelectedPlaceholderObject() {
		List<Placeholder> placeholders = GetPlaceholders();
		return placeholders[selectedPlaceholder];
	}
	
	internal Tool selectedTool = Tool.CameraRotate;

	public Tool GetSelectedTool() {
		return selectedTool;
	}

	public void SetSelectedTool(Tool tool) {
		selectedTool = tool;
	}
	
	private static void ApplyModelLayer(Transform t, int layerModels) {
		t.gameObject.layer = layerModels;
		foreach (Transform child in t) {
			ApplyModelLayer(child, layerModels);
		}
	}

	List<int> lastPlayedSounds = new List<int>();

	/// <summary>
	/// Up to the last two picks are avoided while there are more sounds than remembered picks. With
	/// three sounds and [0,2] remembered, only sound 1 can play.
	/// </summary>
	static void PlaySound(List<AudioClip> sounds, List<int> lastPlayedSounds) {
		if (sounds.Count < 1)
			return;

		int index = 0;
		// A recent pick is skipped only while fewer picks are kept than there are sounds, so one
		// or two sounds still play.
		do {
			index = UnityEngine.Random.Range(0, sounds.Count);
		}
		while (lastPlayedSounds.Contains(index) && lastPlayedSounds.Count < sounds.Count);

		lastPlayedSounds.Add(index);
		// Only the two most recent picks are kept.
		while (lastPlayedSounds.Count > 2)
			lastPlayedSounds.RemoveAt(0);

		SoundController.instance.PlayOneShot(sounds[index], 1f);
	}
}
