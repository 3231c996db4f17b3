/*
 * Shows a three-step tutorial: two images, then a full-screen video from the server's URL. A
 * session counter in PlayerPrefs is raised on each Awake; Skip is hidden in the first session, and
 * ShouldShow stays true while the stored count is at most 3. Returning from the video is detected
 * in OnApplicationPause, which closes the screen, logs completion and keeps the device awake for
 * another 60 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialScreen : MonoBehaviour {

    const string kPP_Session = "TutorialScreen_SessionNumber";

    public ServerController serverController;
    public Texture2D[] tutorialImages;
    public UITexture image;
    int imageIndex;
    public GameObject buttonSkip;

    public MonoBehaviour couroutineHost;
    IEnumerator restoreSleepSetting;

    void Awake(){
        int sessionNumber = PlayerPrefs.GetInt(kPP_Session, 0);
        if(sessionNumber == 0){
            buttonSkip.SetActive(false);
        }
        PlayerPrefs.SetInt(kPP_Session, sessionNumber + 1);
        PlayerPrefs.Save();
    }

    public bool ShouldShow(){
        return (PlayerPrefs.GetInt(kPP_Session, 0) <= 3);
    }

    void OnEnable () {
        imageIndex = 0;
        UpdateImage();
	}

    void UpdateImage(){
        if(imageIndex >= 3){
            Debug.LogError("Unknown image index: "+imageIndex);
        }
        if(imageIndex > 0){
            Analytics.TutorialPageEnd(imageIndex);
        }
        // Analytics pages are numbered from 1, one ahead of imageIndex.
        Analytics.TutorialPageStart(imageIndex + 1);
        if(imageIndex < 2){
            image.mainTexture = tutorialImages[imageIndex];
        }else{
            Debug.Log(serverController.videoUrl);

            // A pending restore from an earlier viewing is stopped so it cannot reset the sleep
            // setting while this video plays.
            if(restoreSleepSetting != null)
                couroutineHost.StopCoroutine(restoreSleepSetting);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            Debug.Log("Playing movie");
            Handheld.PlayFullScreenMovie(serverController.videoUrl, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        }
    }

    public void OnClickNext(){
        imageIndex++;
        UpdateImage();
    }

    public void OnClickSkip(){
        Close();
        Analytics.TutorialSkip();
    }

    void Close(){
        Analytics.TutorialPageEnd(imageIndex+1);
        buttonSkip.SetActive(true);
        gameObject.SetActive(false);
    }

    void OnApplicationPause(bool pause){
        if(!pause && imageIndex >= 2){
            Debug.Log("Resuming from video");
            Close();
            Analytics.TutorialCompleted();
            restoreSleepSetting = RestoreSleepSetting();
            // The coroutine runs on couroutineHost because Close has just deactivated this object,
            // which would stop its own coroutines.
            couroutineHost.StartCoroutine(restoreSleepSetting);
        }
    }

    IEnumerator RestoreSleepSetting(){
        yield return new WaitForSeconds(60);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
}
