/*
 * Posts an image to Instagram through SPInstagram and reports the outcome through a pair of polled
 * flags. Init registers the success and failure listeners; Show resets isDone and hasError, shows
 * the loading screen and starts the post. The listeners then close the loading screen, set the
 * flags and log analytics, while the caller polls IsDone until it returns true.
 */
using UnityEngine;
using System.Collections;
using SPSocialNetWork;
using System.Collections.Generic;

// http://instagram.com/developer/mobile-sharing/iphone-hooks/
// http://help.instagram.com/user_manual
// http://help.instagram.com/318449788182837
public class ShareInstagramDialog : MonoBehaviour {
    public MessageDialog messageDialog;
    public LoadingScreen loadingScreen; // Instagram takes ~12s to post on wifi, ~25s to post on 4G

    Texture2D shareImage;
    string message;
    bool isDone;
    bool hasError;

    public void Init(){
        Debug.Log("ShareInstagramDialog.Init");
        SPInstagram.addEventListener("post_succeeded", InstagramPostCompleted);
        SPInstagram.addEventListener("post_failed", InstagramPostFailed);
    }

    /// <summary>
    /// hasError is copied out on every call but only means something once the return value is true.
    /// </summary>
    public bool IsDone(out bool hasError_){
        hasError_ = hasError;
        return isDone;
    }

    public void Show(Texture2D shareImage_, string message_){
        Debug.Log("ShareInstagramDialog.Show 1");
        shareImage = shareImage_;
        message = message_;
        isDone = hasError = false;

        loadingScreen.Show();
        PostImage();

        Debug.Log("ShareInstagramDialog.Show 2");
    }

    void PostImage(){
        SPInstagram.Share(shareImage, message);
    }

    void InstagramPostCompleted(){
        StartCoroutine(InstagramPostCompletedResult());
    }

    IEnumerator InstagramPostCompletedResult(){
        // Success is reported one second after the event, so the flags stay unset and the loading
        // screen stays up for that second.
        yield return new WaitForSeconds(1);
        
        loadingScreen.Close();
        isDone = true;
        hasError = false;
        if(!PhotoController.instance.isOpen){
            Analytics.Share(ShareDialog.ShareType.Instagram, Analytics.ShareResult.Success);
        }else{
            SelfieAnalytics.instance.shareSelfieSuccess("instagram");
        }
    }

    void InstagramPostFailed(){
        ShowErrorMessage();
    }

    void ShowErrorMessage(){
        // Both flags are set together so a poller sees completion and the error in the same frame.
        isDone = hasError = true;
        loadingScreen.Close();
        messageDialog.Show(MessageDialog.Type.Error, "Error", "Failed to post on Instagram.");
        Analytics.Share(ShareDialog.ShareType.Instagram, Analytics.ShareResult.Failure);
    }
}
