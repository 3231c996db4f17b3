/*
 * Slide-in sidebar that opens screens and shows the push message count. Navigation goes to the
 * navigation controller unless a redirect delegate is set, in which case the delegate receives the
 * screen instead. Show slides the panel with a tween, enables or disables every child collider and
 * fades the background, and the background collider's enabled state doubles as the open flag that
 * Toggle reads.
 */
using UnityEngine;

public class Sidebar : MonoBehaviour {
    public delegate void RedirectNavigation(GUIController.ScreenType screenToOpen);

    public GUIController guiController;
    public NavigationController navigationController;

    public PushNotificationCounter[] pushNotificationCounters;
    public Dialog sidebarDialog;
    public GameObject background;
    RedirectNavigation redirectNavigation;

    public UILabel lavelVersion;

    void Awake(){
        lavelVersion.text = "v1.074";
    }

    public void SetRedirectNavigation(RedirectNavigation newRedirect){
        // Setting a second redirect while one is active logs an error but still replaces it;
        // passing null clears the redirect.
        if(newRedirect != null && redirectNavigation != null){
            Debug.LogError("Navigation is already redirected to "+redirectNavigation);
        }
        redirectNavigation = newRedirect;
    }

    public void OpenBrowseScreen(){
        OpenScreen(GUIController.ScreenType.Browse);
    }

    public void OpenWelcomeScreen(){
        OpenScreen(GUIController.ScreenType.Welcome);
    }

    void OpenScreen(GUIController.ScreenType screen){
        if(redirectNavigation == null){
            navigationController.Redirect(screen);
        }else{
            redirectNavigation(screen);
        }
    }

    public void SetPushMessageCount(int count){
        foreach(PushNotificationCounter item in pushNotificationCounters){
            item.SetCount(count);
        }
    }

    public void Toggle(){
        // The background collider is enabled only while the sidebar is shown, so it serves as the
        // current state.
        bool show = !background.collider.enabled;
        Show(show);
    }

    public void OnPressBack(){
        Show(false);
    }

    public void Show(bool show){
        Show(show, 0.5f);
    }

    public void Show(bool show, float duration){
        sidebarDialog.dialogShown = show;

        Vector3 pos = transform.localPosition;
        // Shown sits at x = 57; hidden adds the sprite width, e.g. a width of 300 gives 357.
        pos.x = 57 + (show ? 0 : GetComponent<UISprite>().width);
        TweenPosition.Begin(gameObject, duration, pos);

        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach(Collider col in colliders){
            col.enabled = show;
            UIButton button = col.GetComponent<UIButton>();
            if(button != null){
                button.UpdateColor(true, true);
            }
        }

        // The background fades to alpha 180/255, about 0.71, when shown, and to 0 when hidden.
        TweenAlpha.Begin(background, duration, show ? 180f/255f : 0);
        background.collider.enabled = show;
    }
}
