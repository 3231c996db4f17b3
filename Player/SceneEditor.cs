// The start's scene, editor part: the 3D scene with its cameras and the editor page with its
// button templates, bars and placeholder tools.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		/// <summary>
		/// EditorScene is a hidden root outside UI Root, so Visible counts its objects as on
		/// screen. ModelRoot is a separate root, so hiding EditorScene leaves it active.
		/// </summary>
		void BuildEditor()
		{
			GameObject scene3D = Obj(null, "EditorScene", false);
			gui.pageEditorScene = scene3D;
			modelEditor.sceneRoot = Obj(scene3D, "SceneRoot").transform;
			modelEditor.modelRoot = Obj(null, "ModelRoot").transform;
			GameObject cam = Obj(scene3D, "ModelCamera", new Vector3(0, 6, -16));
			// The tag makes this camera Camera.main for Show3D; it looks from (0, 6, -16) towards
			// (0, 4, 0).
			cam.tag = "MainCamera";
			cam.transform.LookAt(new Vector3(0, 4, 0));
			modelEditor.modelCamera = cam.AddComponent<Camera>();
			// The placeholder layers are left out of the mask, so this camera does not draw the
			// markers on them.
			modelEditor.modelCamera.cullingMask = ~ModelEditor.GetPlaceholderLayerMask();
			GameObject shot = Obj(scene3D, "ScreenshotCamera", new Vector3(0, 6, -16));
			modelEditor.screenshotCamera = shot.AddComponent<Camera>();
			// The screenshot camera does not render on its own; it draws into a 256x256 texture
			// with a 16-bit depth buffer.
			modelEditor.screenshotCamera.enabled = false;
			modelEditor.screenshotCamera.targetTexture = new RenderTexture(256, 256, 16);
			modelEditor.empty = Blank("empty");
			modelEditor.games = games;
			Obj(null, "SoundController").AddComponent<SoundController>();
			modelEditor.normalShader = Shader.Find("Custom/Normal");
			modelEditor.selectedShader = Shader.Find("Custom/Selected");
			gui.extraShaders = new Shader[] { Shader.Find("Transparent/VertexLit with Z"), Shader.Find("Diffuse") };

			// The placeholder prefab is made through EngineHost.CreateAsset and put on the
			// PlaceholderIndicators layer, with an unlit transparent material and a 0.2 radius
			// sphere for picking.
			GameObject marker = EngineHost.CreateAsset("Placeholder");
			marker.layer = LayerMask.NameToLayer("PlaceholderIndicators");
			VisualPlaceholder vp = marker.AddComponent<VisualPlaceholder>();
			vp.texture = Blank("placeholder");
			vp.textureSelected = Blank("placeholder-selected");
			marker.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
			marker.AddComponent<SphereCollider>().radius = 0.2f;
			modelEditor.placeholderPrefab = marker;

			cameraController.mainCamera = cam.transform;
			// View mode keeps the camera 12 to 24 away at 15 degrees; edit mode pivots on the
			// placeholder at 6 to 14 away and 25 degrees.
			cameraController.cameraInfoView = new CameraController.CameraInfo { distanceMin = 12, distanceMax = 24, angle = 15 };
			cameraController.cameraInfoEdit = new CameraController.CameraInfo { usePlaceholderPivot = true, distanceMin = 6, distanceMax = 14, angle = 25 };

			GameObject page = Obj(uiRoot, "Editor", false);
			gui.pageEditor = page;

			// The row sits at y 650 and holds the placeholder button template, with a Plus sprite
			// and an Icon texture.
			GameObject row = Obj(page, "PlaceholderButtons", new Vector3(0, 650, 0));
			GameObject ph = Obj(row, "PlaceholderButton");
			ButtonSelectPlaceholder bsp = ph.AddComponent<ButtonSelectPlaceholder>();
			bsp.guiController = gui;
			Clickable(ph, bsp, "ButtonClick");
			Sprite(ph, "Plus", "Plus");
			Tex(ph, "Icon");
			gui.buttonSelectPlaceholderTemplate = ph;

			GameObject modelBar = Obj(page, "ModelBar", new Vector3(-800, 300, 0));
			gui.selectPlaceholderModelBackground = Sprite(modelBar, "ModelBackground", "BarBackground");
			gui.selectPlaceholderModelScrollBackground = Sprite(modelBar, "ModelScrollBackground", "BarBackground");
			gui.modelScrollView = ScrollView(modelBar, "ModelScrollView");
			gui.modelScrollBar = Obj(modelBar, "ModelScrollBar");
			gui.buttonSelectPlaceholderModelTemplate = ModelButton(modelBar, "ModelButton");
			// Each bar has two templates, one directly in the bar and one inside its scroll view.
			gui.buttonSelectPlaceholderScrollModelTemplate = ModelButton(gui.modelScrollView.gameObject, "ScrollModelButton");

			GameObject textureBar = Obj(page, "TextureBar", new Vector3(800, 300, 0));
			gui.selectPlaceholderTextureBackground = Sprite(textureBar, "TextureBackground", "BarBackground");
			gui.selectPlaceholderTextureScrollBackground = Sprite(textureBar, "TextureScrollBackground", "BarBackground");
			gui.textureScrollView = ScrollView(textureBar, "TextureScrollView");
			gui.textureScrollBar = Obj(textureBar, "TextureScrollBar");
			gui.buttonSelectPlaceholderTextureTemplate = TextureButton(textureBar, "TextureButton");
			gui.buttonSelectPlaceholderScrollTextureTemplate = TextureButton(gui.textureScrollView.gameObject, "ScrollTextureButton");
			gui.cutPlaceholderTexture = Blank("cut");

			GameObject tools = Obj(page, "PlaceholderTools", false);
			gui.placeholderTools = tools.transform;
			// Each tool list holds one handle, both under PlaceholderTools, which starts hidden.
			gui.placeholderToolScale = new List<Transform> { ToolHandle(tools, "ToolScale", ModelEditor.Tool.Scale) };
			gui.placeholderToolRotate = new List<Transform> { ToolHandle(tools, "ToolRotate", ModelEditor.Tool.Rotate) };
			gui.placeholderToolReset = Button(tools, "ToolReset", gui, "ResetPlaceholderTransform").transform;

			SelectToolButton(page, "ButtonToolRotate", ModelEditor.Tool.Rotate);
			SelectToolButton(page, "ButtonToolScale", ModelEditor.Tool.Scale);
			SelectToolButton(page, "ButtonToolCamera", ModelEditor.Tool.CameraRotate);
			gui.labelNotAllowEdit = Label(page, "LabelNotAllowEdit", "This model can not be edited.").gameObject;
			gui.buttonEditorPurchase = Button(page, "ButtonPrint3D", gui, "Print3D");
			Button(page, "ButtonShareEmail", gui, "ShareEmail");
			Button(page, "ButtonShareFacebook", gui, "ShareFacebook");
			Button(page, "ButtonShareInstagram", gui, "ShareInstagram");
			// With a null target Clickable adds no click handler, so this button gets only its
			// sprite and collider here.
			buttonPhoto = Button(page, "ButtonPhoto", null, null);
		}

		static UIScrollView ScrollView(GameObject parent, string name)
		{
			GameObject go = Obj(parent, name);
			// The clip region is 300 wide and 600 high, centred on the panel's origin.
			go.AddComponent<UIPanel>().baseClipRegion = new Vector4(0, 0, 300, 600);
			return go.AddComponent<UIScrollView>();
		}

		GameObject ModelButton(GameObject parent, string name)
		{
			GameObject go = Obj(parent, name);
			ButtonSelectPlaceholderModel b = go.AddComponent<ButtonSelectPlaceholderModel>();
			b.guiController = gui;
			Clickable(go, b, "ButtonClick");
			Tex(go, "Icon");
			return go;
		}

		GameObject TextureButton(GameObject parent, string name)
		{
			GameObject go = Obj(parent, name);
			ButtonSelectPlaceholderTexture b = go.AddComponent<ButtonSelectPlaceholderTexture>();
			b.guiController = gui;
			Clickable(go, b, "ButtonClick");
			Tex(go, "Icon");
			return go;
		}

		/// <summary>
		/// A tappable handle whose ButtonSelectTool knows gui, modelEditor and its tool; the
		/// transform it returns goes into gui's tool lists.
		/// </summary>
		Transform ToolHandle(GameObject parent, string name, ModelEditor.Tool tool)
		{
			GameObject go = Tappable(parent, name);
			ButtonSelectTool t = go.AddComponent<ButtonSelectTool>();
			t.guiController = gui;
			t.modelEditor = modelEditor;
			t.tool = tool;
			return go.transform;
		}

		/// <summary>
		/// Unlike ToolHandle, this is a full button whose UIButton calls SelectTool.ButtonClick.
		/// </summary>
		void SelectToolButton(GameObject parent, string name, ModelEditor.Tool tool)
		{
			GameObject go = Obj(parent, name);
			SelectTool st = go.AddComponent<SelectTool>();
			st.guiController = gui;
			st.tool = tool;
			Clickable(go, st, "ButtonClick");
		}
	}
}
