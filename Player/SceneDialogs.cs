// The start's scene, remaining screens and dialogs: purchase screen, share dialogs, photo mode,
// more-games dialog and the first-run tutorial.
using UnityEngine;
using Vuforia;

namespace Player
{
	public partial class Scene
	{
		void BuildPurchase()
		{
			GameObject go = Obj(uiRoot, "Purchase", false);
			PurchaseScreen p = go.AddComponent<PurchaseScreen>();
			p.childObjects = new GameObject[0];
			p.serverController = server;
			p.guiController = gui;
			p.messageDialog = message;
			p.loginController = login;
			p.sidebar = sidebar;
			p.modelRoot = modelEditor.modelRoot;
			GameObject cam = Obj(gui.pageEditorScene, "PurchaseCamera", new Vector3(0, 6, -16), false);
			p.modelViewCamera = cam.AddComponent<Camera>();
			p.modelViewCamera.cullingMask = 1 << LayerMask.NameToLayer("Model");
			gui.purchaseScreen = p;
		}

		void BuildShare()
		{
		}

		void BuildPhoto()
		{
			GameObject go = Obj(null, "PhotoMode");
			photo = go.AddComponent<PhotoController>();
			photo.modelEditor = modelEditor;
			photo.loadingScreen = loading;
			photo.photoRoot = Obj(go, "PhotoRoot", false);
			photo.ARCamera = Obj(go, "ARCamera").AddComponent<QCARBehaviour>();
		}

		void BuildTutorial()
		{
			GameObject go = Obj(uiRoot, "Tutorial");
			TutorialScreen t = go.AddComponent<TutorialScreen>();
			t.serverController = server;
			t.tutorialImages = new Texture2D[] { Blank("tutorial1"), Blank("tutorial2"), Blank("tutorial3") };
			t.image = Tex(go, "Image");
			t.buttonSkip = Button(go, "ButtonSkip", t, "OnClickSkip");
			Button(go, "ButtonNext", t, "OnClickNext");
			t.couroutineHost = server;
			MakeDialog(go, 60, t, "OnClickSkip");
			gui.tutorial = t;

			GameObject more = Obj(uiRoot, "MoreGamesDialog", false);
			MoreGamesDialog m = more.AddComponent<MoreGamesDialog>();
			m.serverController = server;
			string[] fields = { "name", "email", "game" };
			m.inputs = new UIInput[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				GameObject field = Obj(more, fields[i]);
				field.AddComponent<UILabel>().text = fields[i];
				m.inputs[i] = Obj(field, "Input").AddComponent<UIInput>();
				m.inputs[i].gameObject.AddComponent<BoxCollider>();
			}
			Button(more, "ButtonSend", m, "Send");
			Button(more, "ButtonCancel", m, "Cancel");
			MakeDialog(more, 40, m, "Cancel");
			gui.moreGamesDialog = m;
		}
	}
}
