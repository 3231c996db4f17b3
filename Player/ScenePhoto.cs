// The start's scene, photo part: the AR photo and selfie mode (its 3D objects under PhotoRoot, its
// buttons, share panels, tips and status under the UI root) and the AR image target.
using UnityEngine;
using Vuforia;

namespace Player
{
	public partial class Scene
	{
		// The editor page's button that opens photo mode (built with the editor page).
		GameObject buttonPhoto;

		void BuildPhoto()
		{
			GameObject go = Obj(null, "PhotoMode");
			photo = go.AddComponent<PhotoController>();
			PhotoOpenAnimation open = go.AddComponent<PhotoOpenAnimation>();
			PhotoTakenAnimation taken = go.AddComponent<PhotoTakenAnimation>();
			PhotoOrientation orientation = go.AddComponent<PhotoOrientation>();
			SelfieAnalytics selfie = go.AddComponent<SelfieAnalytics>();
			selfie.modelEditor = modelEditor;
			selfie.serverController = server;

			// 3D: the AR camera (its child camera films the feed), the image target, the photo camera
			// that draws the toy's clone, the background camera with the captured picture, the light.
			GameObject root = Obj(go, "PhotoRoot", false);
			GameObject ar = Obj(root, "ARCamera");
			GameObject feed = Obj(ar, "Camera");
			GameObject target = Obj(root, "ImageTarget");
			target.AddComponent<TrackableBehaviour>().TrackableName = "ToyMarker";
			target.AddComponent<WireframeTrackableEventHandler>();
			GameObject frame = Obj(target, "Frame");
			// The target is not found until the AR camera runs.
			MeshRenderer frameRenderer = frame.AddComponent<MeshRenderer>();
			frameRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
			frameRenderer.enabled = false;
			BoxCollider frameCollider = frame.AddComponent<BoxCollider>();
			frameCollider.size = new Vector3(10, 0.01f, 10);
			frameCollider.enabled = false;
			frame.AddComponent<WireframeBehaviour>().enabled = false;
			GameObject cam = Obj(root, "PhotoCamera", new Vector3(0, 6, 16), false);
			cam.tag = "MainCamera";
			cam.transform.LookAt(new Vector3(0, 4, 0));
			Camera photoCamera = cam.AddComponent<Camera>();
			photoCamera.cullingMask = ~ModelEditor.GetPlaceholderLayerMask();
			photoCamera.depth = 1;
			CameraDrag drag = cam.AddComponent<CameraDrag>();
			GameObject background = Obj(root, "PhotoBackgroundCamera", false);
			background.AddComponent<Camera>().depth = -1;
			photo.photoRoot = root;
			photo.ARCamera = ar.AddComponent<QCARBehaviour>();
			photo.gameARCamera = feed.AddComponent<Camera>();
			photo.photoCamera = photoCamera;
			photo.photoBackgroundCamera = background;
			photo.backgroundGUITexture = background.AddComponent<GUITexture>();
			photo.mainCamera = modelEditor.modelCamera;
			photo.defaultDirection = CameraDevice.CameraDirection.CAMERA_BACK;
			photo.defaultPosition = cam.transform.localPosition;
			photo.defaultRotation = cam.transform.localEulerAngles;
			photo.modelEditor = modelEditor;
			photo.loadingScreen = loading;
			photo.sceneLight = Obj(gui.pageEditorScene, "SceneLight").AddComponent<Light>();
			photo.photoLight = Obj(root, "PhotoLight", false);
			photo.photoLight.AddComponent<Light>();
			photo.openAnimation = open;
			photo.photoTakenAnimation = taken;
			photo.photoOrientationController = orientation;

			// The toy's stand-in for the photo: a clone of the model root with a fake shadow, moved,
			// orbited and scaled by touches that hit no widget (they reach the main object).
			CalrotixSelfieMove move = main.AddComponent<CalrotixSelfieMove>();
			move.calrotixToClone = modelEditor.modelRoot.gameObject;
			move.fakeShadow = Obj(main, "FakeShadow", false);
			move.fakeShadow.layer = LayerMask.NameToLayer("Model");
			move.fakeShadow.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
			move.camera = photoCamera;
			move.layerMask = 1 << LayerMask.NameToLayer("Model");
			move.tag = "Untagged";
			move.scaleSpeed = 0.05f;
			move.orbitSpeed = new Vector3(0.2f, 0.2f, 0);
			move.scaleDistanceImpact = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 4));
			photo.calrotixMoveController = move;

			// The photo page: take, swap and close buttons, the tips, the share panels (landscape
			// and portrait) with retake and share buttons.
			GameObject page = Obj(uiRoot, "PhotoUI", false);
			page.AddComponent<UIPanel>().depth = 20;
			TweenPosition take = Slide(Button(page, "ButtonTakePhoto", photo, "takePhoto"), new Vector3(1300, 0, 0), new Vector3(850, 0, 0));
			take.GetComponent<UIButton>().onClick.Add(new EventDelegate(selfie, "logTakeSelfie"));
			GameObject swap = Button(page, "ButtonSwapCamera", photo, "swapCamera");
			swap.AddComponent<FrontCameraCheck>().cameraSwapObject = swap;
			GameObject close = Button(page, "ButtonClose", photo, "close");
			TweenAlpha closeTween = close.AddComponent<TweenAlpha>();
			closeTween.from = 1;
			closeTween.to = 0;
			closeTween.duration = 0.3f;
			closeTween.enabled = false;

			GameObject tips = Obj(page, "PhotoTutorial", new Vector3(-850, 300, 0));
			PhotoTutorial tutorial = tips.AddComponent<PhotoTutorial>();
			tutorial.grid = tips.AddComponent<UIGrid>();
			tutorial.grid.arrangement = UIGrid.Arrangement.Vertical;
			tutorial.grid.enabled = false;
			string[] tipNames = { "TipMove", "TipOrbit", "TipScale" };
			for (int i = 0; i < tipNames.Length; i++)
			{
				UISprite tip = Sprite(tips, tipNames[i], tipNames[i]);
				TweenPosition t = Slide(tip.gameObject, Vector3.zero, new Vector3(-1500, 0, 0));
				tip.transform.localPosition = new Vector3(0, -200 * i, 0);
				t.onFinished.Add(new EventDelegate(tip.gameObject.AddComponent<PhotoTutorialItem>(), "onDone"));
				tutorial.tutorialItems.Add(t);
			}

			GameObject shareL = SharePanel(page, "ShareLandscape", 390);
			GameObject shareP = SharePanel(page, "SharePortrait", 300);
			shareP.SetActive(false);
			TweenPosition shareLTween = Slide(shareL, new Vector3(0, -1100, 0), new Vector3(0, -620, 0));
			TweenPosition sharePTween = Slide(shareP, new Vector3(0, -1100, 0), new Vector3(0, -560, 0));
			orientation.shareL = shareL;
			orientation.shareP = shareP;
			orientation.uiItemsToScale.Add(shareP.transform);
			orientation.photoCameraDrag = drag;

			// The status line for the tips: slides in, fades out.
			GameObject status = Obj(page, "PhotoStatus");
			status.AddComponent<UIPanel>().depth = 25;
			StatusUpdate statusUpdate = status.AddComponent<StatusUpdate>();
			statusUpdate.label = Label(status, "Label", string.Empty);
			statusUpdate.label.width = 1600;
			statusUpdate.tweenPosition = Slide(statusUpdate.label.gameObject, new Vector3(0, 1000, 0), new Vector3(0, 600, 0));
			statusUpdate.tweenAlpha = statusUpdate.label.gameObject.AddComponent<TweenAlpha>();
			statusUpdate.tweenAlpha.from = 1;
			statusUpdate.tweenAlpha.to = 0;
			statusUpdate.tweenAlpha.duration = 0.5f;
			statusUpdate.tweenAlpha.enabled = false;
			orientation.resizeDimensions = statusUpdate.label;
			orientation.dimensionXLand = 1600;
			orientation.dimensionXPor = 1000;

			// Landscape and portrait places of the take, swap and close buttons and the tips.
			orientation.orientationObjects.Add(Place(take.transform, take, new Vector3(850, 0, 0), new Vector3(1300, 0, 0), new Vector3(0, -620, 0), new Vector3(0, -1100, 0), 1));
			orientation.orientationObjects.Add(Place(swap.transform, null, new Vector3(850, 600, 0), Vector3.zero, new Vector3(420, 650, 0), Vector3.zero, 0.6f));
			orientation.orientationObjects.Add(Place(close.transform, null, new Vector3(-850, 600, 0), Vector3.zero, new Vector3(-420, 650, 0), Vector3.zero, 0.6f));
			orientation.orientationObjects.Add(Place(tips.transform, null, new Vector3(-850, 300, 0), Vector3.zero, new Vector3(-420, 300, 0), Vector3.zero, 0.6f));
			swap.transform.localPosition = new Vector3(850, 600, 0);
			close.transform.localPosition = new Vector3(-850, 600, 0);

			// Opening hides the editor's tools and buttons (the print button and the view-only label
			// slide away, as the editor shows one of them per model) and the sidebar button, and
			// shows the photo page.
			GameObject editor = gui.pageEditor;
			foreach (string name in new string[] { "PlaceholderButtons", "ModelBar", "TextureBar", "ButtonToolRotate", "ButtonToolScale", "ButtonToolCamera", "ButtonShareEmail", "ButtonShareFacebook", "ButtonShareInstagram" })
				open.hideObjects.Add(editor.transform.Find(name).gameObject);
			open.hideObjects.Add(buttonPhoto);
			open.hideObjects.Add(gui.pageShared);
			open.hideObjects.Add(background);
			open.enableObjects.Add(page);
			open.openAnimations.Add(take);
			open.openAnimations.Add(Slide(gui.buttonEditorPurchase, Vector3.zero, new Vector3(0, -2000, 0)));
			open.openAnimations.Add(Slide(gui.labelNotAllowEdit, Vector3.zero, new Vector3(0, -2000, 0)));
			open.portraitSharePanel = sharePTween;
			open.shareAnimation = shareLTween;
			open.closeAnimation = closeTween;
			open.mainCamera = modelEditor.modelCamera;
			open.photoCamera = photoCamera;
			open.cameraController = cameraController;
			open.photoCameraDrag = drag;
			open.placeHolderTools = gui.placeholderTools.gameObject;

			// Taking a photo swaps the take button for the share panel at once.
			taken.tweenReverseAnimations.Add(take);
			taken.tweenForwardAnimations.Add(shareLTween);
			taken.portraitShareTween = sharePTween;
			taken.sharePositionTween = shareLTween;
			taken.shareFrom = taken.defaultShareFrom = shareLTween.from;
			taken.shareTo = taken.defaultShareTo = shareLTween.to;
			taken.fakeShadowObj = move.fakeShadow;

			UIButton photoButton = buttonPhoto.GetComponent<UIButton>();
			photoButton.onClick.Add(new EventDelegate(photo, "open"));
			photoButton.onClick.Add(new EventDelegate(selfie, "logOpenSelfie"));

			// The share dialogs picture the photo from these cameras, without the image target.
			foreach (ShareDialog d in new ShareDialog[] { gui.shareDialog, gui.portraitShareDialog })
			{
				d.photoCamera = photoCamera;
				d.backgroundCamera = background.GetComponent<Camera>();
				d.disableObject = target;
			}
		}

		// Retake and the share buttons, in a row.
		GameObject SharePanel(GameObject parent, string name, float step)
		{
			GameObject panel = Obj(parent, name);
			GameObject retake = Button(panel, "ButtonRetake", photo, "retake");
			string[] share = { "ShareEmail", "ShareFacebook", "ShareInstagram" };
			retake.transform.localPosition = new Vector3(-1.5f * step, 0, 0);
			for (int i = 0; i < share.Length; i++)
				Button(panel, "Button" + share[i], gui, share[i]).transform.localPosition = new Vector3((i - 0.5f) * step, 0, 0);
			return panel;
		}

		// A position tween, at rest (disabled) at its start.
		static TweenPosition Slide(GameObject go, Vector3 from, Vector3 to)
		{
			TweenPosition t = go.AddComponent<TweenPosition>();
			t.from = from;
			t.to = to;
			t.duration = 0.3f;
			t.enabled = false;
			go.transform.localPosition = from;
			return t;
		}

		static PhotoOrientation.MultiOrientationObject Place(Transform t, TweenPosition tween, Vector3 land, Vector3 landFrom, Vector3 port, Vector3 portFrom, float portScale)
		{
			PhotoOrientation.MultiOrientationObject o = new PhotoOrientation.MultiOrientationObject();
			o.transform = t;
			o.tweener = tween;
			o.landscape = new PhotoOrientation.OrientationObject { localPosition = land, tweenFrom = landFrom, tweenTo = land, scale = 1, parent = t.parent };
			o.portrait = new PhotoOrientation.OrientationObject { localPosition = port, tweenFrom = portFrom, tweenTo = port, scale = portScale, parent = t.parent };
			return o;
		}
	}
}
