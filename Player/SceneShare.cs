// The start's scene, share part: the landscape and portrait share dialogs.
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		// The photo and background cameras and the object hidden while shooting are the photo
		// mode's; its part hands them on to both dialogs.
		void BuildShare()
		{
			gui.shareDialog = BuildShareDialog("ShareDialog", message, false);
			gui.portraitShareDialog = BuildShareDialog("PortraitShareDialog", portraitMessage, true);
		}

		// Title and panels; the e-mail and Facebook panels show the base dialog's preview, the
		// Instagram panel its own. The e-mail panel sends a selfie from photo mode; the portrait
		// dialog is reached only with photo mode open, so it has no other send.
		ShareDialog BuildShareDialog(string name, MessageDialog messageDialog, bool portrait)
		{
			GameObject go = Obj(uiRoot, name, false);
			ShareDialog d = go.AddComponent<ShareDialog>();
			d.serverController = server;
			d.messageDialog = messageDialog;
			d.shotCamera = modelEditor.screenshotCamera;
			d.mainTitle = Label(go, "Title", string.Empty);
			d.baseDialog = Obj(go, "BaseDialog");
			d.shareImagePreview = Tex(d.baseDialog, "Preview");

			d.shareEmail = Obj(go, "ShareEmail");
			d.fieldEmails = ShareInput(d.shareEmail, "FieldEmails");
			if (!portrait) Button(d.shareEmail, "ButtonSend", d, "OnClickSend");
			Button(d.shareEmail, "ButtonSendSelfie", d, "OnClickSendSelfie");
			Button(d.shareEmail, "ButtonCancel", d, "OnClickCancel");

			d.shareFacebook = Obj(go, "ShareFacebook");
			d.fieldMessage = ShareInput(d.shareFacebook, "FieldMessage");
			Button(d.shareFacebook, "ButtonSend", d, "OnClickSend");
			Button(d.shareFacebook, "ButtonCancel", d, "OnClickCancel");
			d.shareFacebookDialog = d.shareFacebook.AddComponent<ShareFacebookDialog>();
			d.shareFacebookDialog.messageDialog = messageDialog;
			d.shareFacebookDialog.loadingScreen = loading;

			d.shareInstagram = Obj(go, "ShareInstagram");
			d.shareImageInstagramPreview = Tex(d.shareInstagram, "Preview");
			Button(d.shareInstagram, "ButtonSend", d, "OnClickSend");
			Button(d.shareInstagram, "ButtonCancel", d, "OnClickCancel");
			d.shareInstagramDialog = d.shareInstagram.AddComponent<ShareInstagramDialog>();
			d.shareInstagramDialog.messageDialog = messageDialog;
			d.shareInstagramDialog.loadingScreen = loading;

			MakeDialog(go, 40, d, "OnClickCancel");
			return d;
		}

		static UIInput ShareInput(GameObject parent, string name)
		{
			GameObject go = Obj(parent, name);
			go.AddComponent<BoxCollider>();
			return go.AddComponent<UIInput>();
		}
	}
}
