/*
 * Forwards login and logout actions to the login controller and updates the profile view when the
 * login status changes.
 */
using UnityEngine;

public class LoginPanel : MonoBehaviour
{
    internal LoginController loginController;
    
    public GameObject signedInRoot;
    public UITexture profilePicture;
    public UILabel profileName;
    public GameObject buttonLoginGoogle;
    private Texture defaultPicture;

    public void DoLogin()
    {
        loginController.DoLogin();
    }

    public void DoLogout()
    {
	loginController.DoLogout();
    }

    public void OnLogin(LoginController.Login status, string displayName, Texture2D profileImage)
    {
	bool signedIn = (status != LoginController.Login.None);
	signedInRoot.SetActive(signedIn);
	buttonLoginGoogle.SetActive(!signedIn);

        // The texture present at the first call is kept as the fallback used whenever no profile
        // image is given.
        if (defaultPicture == null) {
            defaultPicture = profilePicture.mainTexture;
        }

        profileName.text = "Signed in as\n" + displayName;
	profilePicture.mainTexture = (profileImage == null) ? defaultPicture : profileImage;
    }
    
}
