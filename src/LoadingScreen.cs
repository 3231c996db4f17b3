/*
 * Displays a blocking loading overlay with a stepped spinner, counted across overlapping Show and
 * Close calls. Show activates only the input collider at first and reveals the rest after a short
 * delay, and the last Close hides the screen a few frames later unless another Show arrives first.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    public Transform spinner;
    public GameObject mainCollider;
    public UILabel progressText;
    private int closeFrameCount = 0;

    private int showCount = 0;
    private float showTime = -1;
    private const float kLoadingScreenDelay = 0.2f;

    public void SetProgressText(string str)
    {
        progressText.text = str;
    }

    public void ClearProgressText()
    {
        SetProgressText(string.Empty);
    }

    void Start()
    {
    }

    /// <summary>
    /// The spinner turns in 22.5 degree steps four times a second, e.g. at 1 second it sits at -90
    /// degrees.
    /// </summary>
    void Update()
    {
        // Do on 4 FPS
        spinner.localEulerAngles = new Vector3(0, 0, -Mathf.Round(Time.time * 4) / 16 * 360);

        // Show in only some time
        if (showTime >= 0) {
            showTime += Time.deltaTime;
            // Everything is shown only after more than 0.2 seconds, so short requests never flash
            // the overlay.
            if (showTime > kLoadingScreenDelay) {
                foreach (Transform child in transform) {
                    child.gameObject.SetActive(true);
                }
                showTime = -1;
            }
        }

        if (closeFrameCount > 0) {
            closeFrameCount--;
            if (closeFrameCount == 0) {
                gameObject.SetActive(false);
            }
        }
    }

    public void Show()
    {
        showCount++;
        // A first Show that finds the screen active with no pending close means an earlier Close
        // never came.
        if (showCount == 1 && closeFrameCount == 0 && gameObject.activeSelf) {
            Debug.LogError("Loading dialog is already showing for some reason");
        }
        // A new Show cancels any pending close.
        closeFrameCount = 0;
        if (!gameObject.activeSelf) {
            progressText.text = string.Empty;
            gameObject.SetActive(true);
            // Children start hidden except the main collider, which blocks input during the delay.
            foreach (Transform child in transform) {
                child.gameObject.SetActive(false);
            }
            mainCollider.SetActive(true);
            showTime = 0;
        }
    }

    public void Close()
    {
        showCount--;
        if (showCount < 0) {
            Debug.LogError("Had more Close calls than Show: " + showCount);
        } else if (showCount == 0) {
            // Set frame count in order to display it if frameskip
            // occured, but this was a successful request.
            closeFrameCount = 3;
        }
    }

    public void OnPressBack()
    {
        // This is required since actually no dialog may be shown.
    }
}
