/*
 * Posts an image with a message to Facebook and reports the outcome to the user and to analytics.
 * Show stores the image and text, opens the loading screen, then either logs in when there is no
 * valid session or asks the server for the session's permissions. A permission lookup error leads
 * to login, and otherwise the image is posted. A successful login triggers reauthorization for
 * publishing, which then posts. Every failure ends in ShowErrorMessage. Callers poll IsDone to
 * learn when the flow has finished and whether it failed.
 */
using UnityEngine;
using Prime31;

public class ShareFacebookDialog : MonoBehaviour
{
    /// <summary>
    /// Publish permission requested after the read-only login.
    /// </summary>
    const string kPermission = "publish_actions";

    public MessageDialog messageDialog;

    public LoadingScreen loadingScreen;

    private Texture2D shareImage;

    private string message;

    private bool isDone;
    private bool hasError;

    /// <summary>
    /// Keeps the FacebookManager handlers from being added again on later Show calls, which would
    /// make each event run its handler several times.
    /// </summary>
    private bool firstTime = true;

    public void Init()
    {
        Debug.Log("ShareFacebookDialog.Init");

        FacebookCombo.init();
    }

    /// <summary>
    /// isDone stays false until the post succeeds or a failure path runs, and hasError_ only means
    /// something once it is true.
    /// </summary>
    public bool IsDone(out bool hasError_)
    {
        hasError_ = hasError;

        return isDone;
    }

    public void Show(Texture2D shareImage_, string message_)
    {
        Debug.Log("ShareFacebookDialog.Show 1");

        shareImage = shareImage_;
        message = message_;

        // Clears the previous result so a caller polling IsDone does not see the last share's
        // outcome.
        isDone = hasError = false;

        loadingScreen.Show();

        if (firstTime)
        {
            FacebookManager.reauthorizationSucceededEvent += ReauthorizationSucceeded;
            FacebookManager.reauthorizationFailedEvent += ReauthorizationFailed;

            FacebookManager.sessionOpenedEvent += LoginSucceeded;
            FacebookManager.loginFailedEvent += LoginFailed;

            firstTime = false;
        }

        // Check if we have permission
        if (!FacebookCombo.isSessionValid())
        {
            Login();
        }
        else
        {
            FacebookUniShare.instance.getSessionPermissionsOnServer(FacebookGetPermissionsCompleted);
        }

        Debug.Log("ShareFacebookDialog.Show 2");
    }

    private void FacebookGetPermissionsCompleted(string error, System.Collections.Generic.List<string> permissions)
    {
        Debug.Log("FacebookGetPermissionsCompleted");
        Debug.Log(error);
        Debug.Log(permissions);

        // The returned permission list is not checked, so without an error the image is posted
        // straight away.
        if (error != null)
        {
            Login();
        }
        else
        {
            PostImage();
        }
    }

    private void Login()
    {
        FacebookCombo.loginWithReadPermissions(new string[] { "public_profile" });
    }

    private void Reauthorize()
    {
        Debug.Log("ShareFacebookDialog.Reauthorize 1");

        FacebookCombo.reauthorizeWithPublishPermissions(new string[] { kPermission }, FacebookSessionDefaultAudience.Friends);

        Debug.Log("ShareFacebookDialog.Reauthorize 2");
    }

    private void PostImage()
    {
        Debug.Log("ShareFacebookDialog.PostImage 1");

        byte[] imageData = shareImage.EncodeToPNG();

        FacebookUniShare.instance.postImage(imageData, message, FacebookPostCompleted);

        Debug.Log("ShareFacebookDialog.PostImage 2");
    }

    private void FacebookPostCompleted(string error, object post)
    {
        Debug.Log("FacebookPostCompleted");
        Debug.Log(error);
        Debug.Log(post);

        // Success depends on a non-null post object, not on the error string.
        if (post == null) 
            ShowErrorMessage();
        else
        {
            loadingScreen.Close();

            messageDialog.Show(MessageDialog.Type.Info,
                               "Success",
                               "The toy was posted on your wall.");

            isDone = true;
            hasError = false;

            // Selfie shares go to a separate analytics sink when the photo controller is open.
            if(!PhotoController.instance.isOpen){
				Analytics.Share(ShareDialog.ShareType.Facebook, Analytics.ShareResult.Success);
			}else{
				SelfieAnalytics.instance.shareSelfieSuccess("facebook");
			}
        }
    }

    /// <summary>
    /// Login only grants public_profile, so publish permission must be requested before posting.
    /// </summary>
    private void LoginSucceeded()
    {
        Debug.Log("LoginSucceeded");

        Reauthorize();
    }

    private void LoginFailed(P31Error error)
    {
        Debug.Log("LoginFailed: " + error);

        ShowErrorMessage();
    }

    private void ReauthorizationSucceeded()
    {
        Debug.Log("ReauthorizationSucceeded");

        PostImage();
    }

    private void ReauthorizationFailed(P31Error error)
    {
        Debug.Log("ReauthorizationFailed");

        ShowErrorMessage();
    }

    private void ShowErrorMessage()
    {
        // Marks the flow finished with an error so IsDone pollers stop waiting.
        isDone = hasError = true;

        loadingScreen.Close();

        messageDialog.Show(MessageDialog.Type.Error,
                           "Error",
                           "Failed to post on Facebook.");
        Analytics.Share(ShareDialog.ShareType.Facebook, Analytics.ShareResult.Failure);
    }
}
