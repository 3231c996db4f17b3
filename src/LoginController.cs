/*
 * Manages Google sign-in and keeps the login state and profile fields in PlayerPrefs, so a later
 * launch restores them. DoLogin leads to the OAuth callback, which shows the loading screen and
 * requests user info. The update callback then parses the profile and calls SetProfile. Its
 * LoadProfile coroutine downloads and saves the picture, sends the account to the server, closes
 * the loading screen and finally marks the user signed in. Every change of state ends in
 * CallCallbacks, which updates all login panels and raises callBack.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Prime31;
using UnityEngine;

public class LoginController : MonoBehaviour {

	/// <summary>
	/// actualLoginAction is true for a sign-in or sign-out the user just made, and false when Start
	/// restores or clears the state.
	/// </summary>
	public delegate void LoginCallback(bool signedIn, string email, bool actualLoginAction);

	public enum Login {
		None,
		Google
	}

	private const string kPP_Login = "LoginPanel.Login";
	private const string kPP_ID = "LoginPanel.ID";
	private const string kPP_Email = "LoginPanel.Email";
	private const string kPP_DisplayName = "LoginPanel.DisplayName";
	private const string kPP_FirstName = "LoginPanel.FirstName";
	private const string kPP_LastName = "LoginPanel.LastName";

	private ServerController serverController;

	public LoadingScreen loadingScreen;

	public LoginPanel[] loginPanels;
	public Login currentLogin;
	
	private Texture2D profilePicture;
	
	public event LoginCallback callBack;

	public bool IsSignedIn() {
		return currentLogin != Login.None;
	}

	private string GetId() {
		return PlayerPrefs.GetString(kPP_ID);
	}

	private string GetEmail() {
		return PlayerPrefs.GetString(kPP_Email);
	}

	private string GetDisplayName() {
		return PlayerPrefs.GetString(kPP_DisplayName);
	}

	// Use this for initialization
	private void Start () {
		foreach (LoginPanel panel in loginPanels) {
			panel.loginController = this;
		}
		serverController = GetComponent<ServerController>();
		// The login enum is stored as an int; 0 (None) is used when nothing was saved.
		currentLogin = (Login) PlayerPrefs.GetInt(kPP_Login, 0);
		if (currentLogin != Login.None) {
			// A restored login reloads the picture from the PNG saved at the last sign-in, without
			// saving it again or contacting the server.
			SetProfile(PlayerPrefs.GetString(kPP_ID),
			           PlayerPrefs.GetString(kPP_Email), 
			           PlayerPrefs.GetString(kPP_DisplayName),
			           PlayerPrefs.GetString(kPP_FirstName),
			           PlayerPrefs.GetString(kPP_LastName),
			           "file://" + GetProfilePictureFilePath(), false, false, false);
		} else {
			SetSignedIn(false, false);
		}

		GooglePlus.instance.OnCallBack += GoogleUpdateCallback;
		GooglePlus.instance.OnOauthCallBack += GoogleOauthCallback;
	}
	
	private void OnDestroy() {
	}
	
	private void SetProfile(string id, string email, string displayName, string firstName, string lastName, string profilePictureUrl, 
	                        bool saveProfilePicture, bool sendSocialAccount, bool actualLoginAction) {
		PlayerPrefs.SetString(kPP_ID, id);
		PlayerPrefs.SetString(kPP_Email, email);
		PlayerPrefs.SetString(kPP_DisplayName, displayName);
		PlayerPrefs.SetString(kPP_FirstName, firstName);
		PlayerPrefs.SetString(kPP_LastName, lastName);
		PlayerPrefs.Save();
		
		// Sign-in completes only when the coroutine finishes, so listeners are notified after the
		// picture load and any server call.
		StartCoroutine(LoadProfile(profilePictureUrl, saveProfilePicture, sendSocialAccount, actualLoginAction));
	}
	
	private void SetSignedIn(bool signedIn, bool actualLoginAction) {
		currentLogin = signedIn ? Login.Google : Login.None;
		PlayerPrefs.SetInt(kPP_Login, (int) currentLogin);
		PlayerPrefs.Save();

		CallCallbacks(actualLoginAction);
	}

	public bool GetInfo(out string email, out string firstName, out string lastName) {
		email = PlayerPrefs.GetString(kPP_Email);
		firstName = PlayerPrefs.GetString(kPP_FirstName);
		lastName = PlayerPrefs.GetString(kPP_LastName);
		// Profile fields are not cleared on logout, so only the return value shows whether they
		// belong to a current login.
		return currentLogin != Login.None;
	}
	
	private IEnumerator LoadProfile(string profilePictureUrl, bool saveProfilePicture, bool sendSocialAccount, bool actualLoginAction) {

		WWW request = new WWW(profilePictureUrl);
		yield return request;
		// A failed download keeps the previous picture and still goes on to sign in.
		if (request.error != null) {
			Debug.LogWarning("Failed to load profile picture: " + request.error);
		}
		else {
			// Frees the previous texture before the reference is replaced.
			Destroy(profilePicture);
			profilePicture = request.textureNonReadable;
			if (saveProfilePicture) {
				// request.texture makes a readable copy, used only for the PNG.
				Texture2D readable = request.texture;
				File.WriteAllBytes(GetProfilePictureFilePath(), readable.EncodeToPNG());
				Destroy(readable);
			}
		}
		if (sendSocialAccount) {
			// The loading screen shown in GoogleOauthCallback closes only after the server call
			// has finished.
			yield return StartCoroutine(serverController.SendSocialAccount(GetId(), GetEmail()));
			loadingScreen.Close();
		}
		SetSignedIn(true, actualLoginAction);
	}

	private static string GetProfilePictureFilePath() {
		return ServerController.GetApplicationDataDir() + "Profile.png";
	}
	
	public void DoLogin() {
		GooglePlus.instance.Authorize();
	}
	
	public void DoLogout() {
		// Local state and the panels switch to signed out before the server logout starts, without
		// waiting for it.
		SetSignedIn(false, true);
		StartCoroutine(serverController.Logout());
	}
	
	void GoogleOauthCallback(UniShare.PlatformType platform, bool success) {
		Analytics.MenuLogin(success);

		Debug.Log("GoogleOauthCallback");
		if (!success) {
			Debug.LogWarning("Failed to login");
			SetSignedIn(false, true);
		} else {
			loadingScreen.Show();
			GooglePlus.instance.GetUserInfo();
		}
	}

	void GoogleUpdateCallback(UniShare.ResponseResult res) {
		Debug.Log("GoogleUpdateCallback");
		// Stays true unless SetProfile takes over closing the loading screen, so a failed
		// response, another command type or a null parse result closes it here.
		bool closeLoadingScreen = true;
		if (res.returnType == UniShare.ReturnType.Success) {
			if (res.commandType == GooglePlus.instance.PEOPLE_ME) {
				Dictionary<string, object> info = UniShare.Json.JsonReader.Deserialize<Dictionary<string, object>>(res.description);
				if (info != null) {
					Dictionary<string, object>[] emails = (Dictionary<string, object>[]) info["emails"];
					if (emails.Length < 1) {
						Debug.Log("No emails received");
					}
					// An account with no emails is saved with an empty email. The other fields are
					// read directly, so a missing key or a wrong type throws.
					string email = emails.Length < 1 ? string.Empty : emails[0]["value"].ToString();
					string id = info["id"].ToString();
					string displayName = info["displayName"].ToString();
					string profilePictureUrl = ((Dictionary<string, object>) info["image"])["url"].ToString();
					Dictionary<string, object> name = info["name"] as Dictionary<string, object>;
					string firstName = name["givenName"].ToString();
					string lastName = name["familyName"].ToString();
					SetProfile(id, email, displayName, firstName, lastName, profilePictureUrl, true, true, true);
					closeLoadingScreen = false;
				}
			}
		} else if (!string.IsNullOrEmpty(res.description)) {
			Debug.LogWarning("Failed to get profile info: " + res.description);
		}
		if (closeLoadingScreen) {
			loadingScreen.Close();
		}
	}

	private void CallCallbacks(bool actualLoginAction) {
		string displayName = GetDisplayName();
		foreach (LoginPanel panel in loginPanels) {
			panel.OnLogin(currentLogin, displayName, profilePicture);
		}
		if (callBack != null) {
			callBack(currentLogin != Login.None, GetEmail(), actualLoginAction);
		}
	}
}
