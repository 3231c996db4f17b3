/*
 * Asks the user why a purchase was cancelled. Show builds one checkbox per cancel reason from a
 * template and reuses a fixed last checkbox for a free-text reason. CloseDialog checks the choice,
 * then reports it to analytics and the server before moving on. SkipDialog reports a fixed reason
 * instead. Every way out goes through HideDialog, and navigation either goes back or opens the
 * stored next screen.
 */
using UnityEngine;

public class PurchaseCancelDialog : MonoBehaviour
{
    public NavigationController navigationController;
    public ServerController serverController;

    public Transform mainText;
    /// <summary>
    /// NaN means the original y has not been recorded yet, so repeated calls to Show shift mainText
    /// from the same base.
    /// </summary>
    private float mainTextY = float.NaN;
    public GameObject checkbox;
    public UIToggle checkboxLast;
    public UILabel checkboxLastLabel;
    public UIInput inputOtherReason;

    private PurchaseData data;
    private string projectId;
    private string modelId;
    private int purchaseStep;
    private bool goBack;
    private GUIController.ScreenType nextScreen;
    private System.Collections.Generic.List<UIToggle> toggles = new System.Collections.Generic.List<UIToggle>();

    public void Show(string projectId_, string modelId_, PurchaseData data_, int purchaseStep_, bool goBack_, GUIController.ScreenType nextScreen_)
    {
        this.projectId = projectId_;
        this.modelId = modelId_;
        this.data = data_;
        this.purchaseStep = purchaseStep_;
        this.goBack = goBack_;
        this.nextScreen = nextScreen_;

        // fallback if there are no cancel reasons
        if (this.data.cancelReasons == null)
        {
            OpenNextScreen();
            return;
        }

        // store the original position of mainText
        if (float.IsNaN(mainTextY))
        {
            mainTextY = mainText.localPosition.y;
        }

        // remove the previously generated checkboxes
        foreach (UIToggle toggle in toggles)
        {
            // checkboxLast is reused instead of cloned, so it must survive; only the clones are
            // destroyed.
            if (toggle.gameObject != checkboxLast.gameObject)
            {
                Destroy(toggle.gameObject);
            }
        }
        toggles.Clear();

        var pos = mainText.localPosition;
        // Raises mainText by half the height of the checkbox column plus 30. For example, 4
        // reasons give mainTextY + 45*4/2 + 30 = mainTextY + 120.
        pos.y = this.mainTextY + 45.0f * this.data.cancelReasons.Count / 2.0f + 30;
        mainText.localPosition = pos;

        // generate checkboxes
        for (int i = 0; i < this.data.cancelReasons.Count; i++)
        {
            // Every reason but the last gets a clone of the template; the last one goes to
            // checkboxLast, whose checked state is validated against inputOtherReason.
            GameObject g = (i < this.data.cancelReasons.Count - 1) ? Instantiate(checkbox) as GameObject : checkboxLast.gameObject;
            g.SetActive(true);
            g.transform.parent = checkbox.transform.parent;
            pos = checkbox.transform.localPosition;
            // Rows sit 45 units apart, starting one row below mainText; the third reason (i = 2)
            // sits 135 below it.
            pos.y = mainText.localPosition.y - (i + 1) * 45;
            g.transform.localPosition = pos;
            g.transform.localScale = Vector3.one;
            g.transform.Find("Label").GetComponent<UILabel>().text = this.data.cancelReasons[i].text;
            var t = g.GetComponent<UIToggle>();
            t.value = false;
            toggles.Add(t);
        }

        checkbox.SetActive(false);
        inputOtherReason.value = string.Empty;
        gameObject.SetActive(true);
    }

    public void CloseDialog()
    {
        // check that a checkbox has been selected
        var toggle_index = -1;
        for (int i = 0; i < toggles.Count; i++)
        {
            if (toggles[i].value)
            {
                toggle_index = i;
                break;
            }
        }
        // if no cancel reason is selected, highlight in red
        foreach(var t in toggles)
        {
            // All labels turn red when nothing is checked and white otherwise; ClickToggle also
            // clears the red on any click.
            t.GetComponentInChildren<UILabel>().color = (toggle_index >= 0 ? Color.white : Color.red);
        }
        if (toggle_index < 0) return;

        // validate input
        if (checkboxLast.value && inputOtherReason.value.Trim() == string.Empty)
        {
            checkboxLastLabel.color = Color.red;
            return;
        }

        // The free text is sent only when the chosen toggle is the last one; any other choice
        // sends an empty string.
        StartCoroutine(CloseDialogCo(
            this.data.cancelReasons[toggle_index].id,
            toggle_index == toggles.Count - 1 ? inputOtherReason.value : string.Empty));
    }

    public void ClickToggle()
    {
        foreach (var t in toggles)
        {
            t.GetComponentsInChildren<UILabel>(true)[0].color = Color.white;
        }
    }

    public void SkipDialog()
    {
        // Sends cancel id 1 with the text "skip" instead of a user choice, then navigates as a
        // normal close does.
        StartCoroutine(CloseDialogCo(1, "skip"));
    }

    // hide the window
    public void CancelDialog()
    {
        HideDialog();
    }

    private System.Collections.IEnumerator CloseDialogCo(int cancelId, string cancelReason)
    {
        Analytics.PurchaseCancel(cancelId);
        // Navigation waits until the server coroutine finishes; the step sent is purchaseStep + 1.
        yield return StartCoroutine(serverController.PurchaseCancel(this.data.id, this.purchaseStep + 1, cancelId, cancelReason));
        OpenNextScreen();
    }

    private void OpenNextScreen()
    {
        HideDialog();
        if (this.goBack)
        {
            this.navigationController.GoBack();
        }
        else
        {
            this.navigationController.OpenScreen(this.nextScreen, this.projectId, this.modelId, false);
        }
    }

    private void HideDialog()
    {
        if (toggles.Count > 0)
        {
            // Leaves the first toggle selected.
            toggles[0].value = true;
        }
        gameObject.SetActive(false);
    }
}
