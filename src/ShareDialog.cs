/*
 * Runs the share dialog for email, Facebook or Instagram. Show records the project, model, foml
 * string and thumbnail, switches the panels to the chosen channel and renders a screenshot into
 * shareImage, which both previews display. A send button then routes by the stored shareType:
 * email goes through the server controller, while Facebook and Instagram hand the image to their
 * own dialogs and are polled each frame until done. The dialog closes only after a successful send
 * or on cancel, and closing destroys the captured texture, so Show must run again before another
 * send.
 */
using UnityEngine;
using System.Collections;
using P31;
using System.Collections.Generic;

public class ShareDialog : MonoBehaviour {

	public enum ShareType{
        Email,
        Facebook,
        Instagram
    }

    public GameObject shareEmail;
    public UIInput fieldEmails;
    public ServerController serverController;
    /// <summary>
    /// Context captured by Show and passed on to the server when sharing by email.
    /// </summary>
    string projectId;
    string modelId;
    string foml;
    byte[] thumbnailImageBytes;

    public GameObject shareFacebook;
    public UIInput fieldMessage;

    public ShareFacebookDialog shareFacebookDialog;
    public GameObject shareInstagram;
    public ShareInstagramDialog shareInstagramDialog;

    public UITexture shareImageInstagramPreview;

    /// <summary>
    /// Created in Show, used by both previews and every send, and destroyed in Close.
    /// </summary>
    Texture2D shareImage;
    public UITexture shareImagePreview;
    public GameObject baseDialog;

    public UILabel mainTitle;

    public MessageDialog messageDialog;

    public Camera shotCamera;
    public Camera photoCamera;
    public Camera backgroundCamera;
    public GameObject disableObject;

    private ShareType shareType;

    /// <summary>
    /// Both child dialogs are initialised here, before any Show; for Instagram this registers the
    /// post result listeners.
    /// </summary>
    void Awake(){
        shareFacebookDialog.Init();
        shareInstagramDialog.Init();
    }

    public void Show(ShareType shareType_, string projectId_, string modelId_, string foml_, byte[] thumbnailImageBytes_){
        projectId = projectId_;
        modelId = modelId_;
        foml = foml_;
        thumbnailImageBytes = thumbnailImageBytes_;
        shareType = shareType_;
        switch(shareType){
        case ShareType.Email:
            mainTitle.text = "Share this toy with your friends by e-mail!";
            break;
        case ShareType.Facebook:
            mainTitle.text = "Share this toy with your friends on Facebook!";
            break;
        case ShareType.Instagram:
            mainTitle.text = "Share this toy with your friends on Instagram!";
            break;
        default:
            Debug.LogError("Unknown share type "+shareType);
            break;
        }

        gameObject.SetActive(true);
        shareEmail.SetActive(shareType == ShareType.Email);
        shareFacebook.SetActive(shareType == ShareType.Facebook);
        shareInstagram.SetActive(shareType == ShareType.Instagram);
        // The base panel is shown for email and Facebook only; Instagram uses its own panel and
        // preview.
        baseDialog.SetActive(shareType == ShareType.Email || shareType == ShareType.Facebook);

        // The capture happens once per Show, so what gets sent is the scene as it was when the
        // dialog opened.
        if(PhotoController.instance.isOpen){
            shareImage = CreateImagePhoto(backgroundCamera, photoCamera);
        }else{
            shareImage = CreateImage(shotCamera);
        }
        shareImagePreview.mainTexture = shareImage;
        shareImageInstagramPreview.mainTexture = shareImage;
        fieldMessage.value = string.Empty;
    }

    public void OnClickSend(){
        OnClickSendPrivate(false);
    }

    public void OnClickSendSelfie(){
        OnClickSendPrivate(true);
    }

    /// <summary>
    /// selfie only affects the email path; Facebook and Instagram choose selfie analytics by
    /// whether PhotoController is open.
    /// </summary>
    void OnClickSendPrivate(bool selfie){
        if(shareType == ShareType.Email){
            string emails = fieldEmails.value.Trim();
            // Only an empty or whitespace-only list is rejected here; the text is otherwise passed
            // to the server as typed.
            if(emails.Length == 0){
                messageDialog.Show(MessageDialog.Type.Error, "Invalid input", "Please enter at least one email.");
                return;
            }

            StartCoroutine(ShareEmailImage(emails, shareImage.EncodeToPNG(), selfie));
        }else if(shareType == ShareType.Facebook){
            StartCoroutine(ShareFacebookoImage(fieldMessage.value.Trim()));
        }else if(shareType == ShareType.Instagram){
			
            // Instagram gets a fixed caption instead of the user's message.
            StartCoroutine(ShareInstagramImage("www.toyshare.example @toyshareapp #ToyShare"));
        }
    }

    IEnumerator ShareEmailImage(string emails, byte[] image, bool selfie){
        if(selfie){
            SelfieAnalytics.instance.shareSelfie("mail");
        }

        // The server coroutine writes its outcome into this holder, which is read only after that
        // coroutine has finished.
        Result<bool> success = new Result<bool>();
        yield return StartCoroutine(serverController.ShareEmail(projectId, modelId, foml, thumbnailImageBytes, emails, image, success, selfie));
        // Normal shares log success or failure; selfie shares log only success, after the earlier
        // shareSelfie call.
        if(!selfie){
            Analytics.Share(ShareType.Email, success.val ? Analytics.ShareResult.Success : Analytics.ShareResult.Failure);
        }else if(success.val){
            SelfieAnalytics.instance.shareSelfieSuccess("mail");
        }
        // On failure the dialog stays open so the user can retry with the same image.
        if(success.val){
            Close();
        }
    }

    IEnumerator ShareFacebookoImage(string message){
        if(PhotoController.instance.isOpen){
            SelfieAnalytics.instance.shareSelfie("facebook");
        }
        shareFacebookDialog.Show(shareImage, message);

        bool hasError = false;
        // Polls once per frame; hasError only matters once IsDone returns true.
        while(!shareFacebookDialog.IsDone(out hasError)){
            yield return null;
        }
        if(!hasError){
            Close();
        }
    }

    IEnumerator ShareInstagramImage(string message){
        if(PhotoController.instance.isOpen){
            SelfieAnalytics.instance.shareSelfie("instagram");
        }
        shareInstagramDialog.Show(shareImage, message);

        bool hasError = false;
        while(!shareInstagramDialog.IsDone(out hasError)){
            yield return null;
        }
        if(!hasError){
            Close();
        }
    }

    /// <summary>
    /// Renders one frame into a 4:3 texture, e.g. a 2048-wide screen gives min(1024, 2048) = 1024
    /// by 768, and an 800-wide screen gives 800 by 600. The selection is cleared first and restored
    /// afterwards with a 0 duration, placeholder layers are hidden and the ScreenshotOverlay layer
    /// added, and every camera change is undone before returning.
    /// </summary>
    Texture2D CreateImage(Camera camera){
        int placeholderMask = ModelEditor.GetPlaceholderLayerMask();
        GameObject selected = ModelEditor.selectedModel;
        if(ModelEditor.selectedModel != null){
            ModelEditor.DeselectModel(ModelEditor.selectedModel);
        }

        int previousMask = camera.cullingMask;
        camera.cullingMask = camera.cullingMask & ~placeholderMask;
        camera.cullingMask = camera.cullingMask | (1 << LayerMask.NameToLayer("ScreenshotOverlay"));

        int width = Mathf.Min(1024, Screen.width);
        RenderTexture tex = new RenderTexture(width, width*3/4, 16);
        RenderTexture previousTex = camera.targetTexture;
        camera.targetTexture = tex;
        camera.Render();

        Debug.Log(width);
        Texture2D result = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
        // ReadPixels copies from the active render texture, so tex must be active here; Apply then
        // uploads the copied pixels.
        RenderTexture.active = tex;
        result.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        RenderTexture.active = null;
        result.Apply();

        Destroy(tex);
        if(selected != null){
            ModelEditor.SelectModel(selected, 0f);
        }
        camera.targetTexture = previousTex;
        // ResetAspect lets the camera take the screen's aspect again instead of the 4:3 texture's.
        camera.ResetAspect();
        camera.cullingMask = previousMask;
        return result;
    }

    /// <summary>
    /// Both cameras render into one texture, background first so the photo camera draws over it,
    /// with disableObject hidden meanwhile; only the photo camera's culling mask changes.
    /// </summary>
    Texture2D CreateImagePhoto(Camera bgCamera, Camera photoCamera){
        disableObject.SetActive(false);

        int placeholderMask = ModelEditor.GetPlaceholderLayerMask();
        GameObject selected = ModelEditor.selectedModel;
        if(ModelEditor.selectedModel != null){
            ModelEditor.DeselectModel(ModelEditor.selectedModel);
        }

        int previousMask = photoCamera.cullingMask;
        photoCamera.cullingMask = photoCamera.cullingMask & ~placeholderMask;
        photoCamera.cullingMask = photoCamera.cullingMask | (1 << LayerMask.NameToLayer("ScreenshotOverlay"));

        RenderTexture tex;
        // Portrait keeps the screen's shape: a 1536 by 2048 screen gives height 1024, scale 0.5
        // and width 768.
        if(Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown){
            int height = Mathf.Min(1024, Screen.height);
            float scaleFactor = (float)height / Screen.height;
            tex = new RenderTexture(Mathf.RoundToInt(Screen.width*scaleFactor), height, 16);
        }else{
            int width = Mathf.Min(1024, Screen.width);
            tex = new RenderTexture(width, width*3/4, 16);
        }
        RenderTexture previousBgTex = bgCamera.targetTexture;
        RenderTexture previousTex = photoCamera.targetTexture;
        bgCamera.targetTexture = tex;
        photoCamera.targetTexture = tex;
        bgCamera.Render();
        photoCamera.Render();

        Texture2D result = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
        RenderTexture.active = tex;
        result.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
        RenderTexture.active = null;
        result.Apply();

        Destroy(tex);

        bgCamera.targetTexture = previousBgTex;
        photoCamera.targetTexture = previousTex;

        if(selected != null){
            ModelEditor.SelectModel(selected, 0f);
        }
        photoCamera.ResetAspect();
        bgCamera.ResetAspect();
        photoCamera.cullingMask = previousMask;
        disableObject.SetActive(true);
        return result;
    }

    public void OnClickCancel(){
        // Cancel is reported under the channel the dialog was opened for.
        Analytics.Share(shareType, Analytics.ShareResult.Cancelled);
        Close();
    }

    /// <summary>
    /// Destroys the screenshot made in Show; the previews still point at it until the next Show
    /// replaces it.
    /// </summary>
    void Close(){
        gameObject.SetActive(false);
        Destroy(shareImage);
    }
}
