// The start's scene, purchase part: the purchase screen and its cancel dialog.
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
	}
}
