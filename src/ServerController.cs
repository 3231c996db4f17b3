using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using System.IO;
using System;
using System.Globalization;

public class ServerController : MonoBehaviour
{
    private const string kServerURL = "https://app.prod.example/";
    private const string kStripeTestKey = "pk_test_YOUR_STRIPE_TEST_KEY";
    private const string kStripeLiveKey = "pk_live_YOUR_STRIPE_LIVE_KEY";
    public const string kVersion = "1.074";
    private const string kPP_UserId = "ServerController.UserId";
    private const string kErrorType = "ConnectionError";
    private const string kErrorClassWWW = "ResponseWWW";
    private const string kErrorClassContect = "ResponseContent";
    private static bool debugBuild_ = false;

    private delegate void ErrorFunction(string message);
    public delegate void LoadTextSuccess(string text);

    private MainController mainController;
    public LoadingScreen loadingScreen;
    public MessageDialog messageDialog;
    public MessageDialog portraitMessageDialog;
    private string userId;
    private string sessionId;

    private bool waitingForSessionId = true;
    public bool hasSessionId { get { return sessionId != null; } }

    public string ProjectId { get; set; }

    private ThumbnailCache thumbnailCache = new ThumbnailCache();

    public static bool debugBuild { get { return debugBuild_; } }

    public event System.Action loginSuccesEvent;
	public string dataPath;

    public string videoUrl = string.Empty;

    private void Awake()
    {
        mainController = GetComponent<MainController>();

        userId = GetUserId();
        dataPath = GetApplicationDataDir();
		
		Debug.Log("Awake " + dataPath + " " + Application.persistentDataPath);
    }

    private static string GetUserId()
    {
        if (PlayerPrefs.HasKey(kPP_UserId))
            return PlayerPrefs.GetString(kPP_UserId);

        var uid = string.Empty;
        while (uid.Length < 32)
            uid += UnityEngine.Random.Range(0, 100000);
        uid = uid.Substring(0, 32);
        uid = uid.Substring(0, 4) + uid[28] + uid.Substring(5);
        PlayerPrefs.SetString(kPP_UserId, uid);

        return uid;
    }

    private bool ParseResultError(string requestError, string action, ErrorFunction errorFunction)
    {
        if (requestError != null)
        {
            Analytics.LogError(kErrorType, requestError, kErrorClassWWW);

            Debug.LogError("Failed to " + action + ": " + requestError);
            loadingScreen.Close();

            if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight ||
                Screen.orientation == ScreenOrientation.Landscape)
            {
                messageDialog.Show(MessageDialog.Type.Error, "Internet connection failed",
                    "Please check your internet connection and try again.\n\nDetails:\n " + requestError);
            }
            else
            {
                portraitMessageDialog.Show(MessageDialog.Type.Error, "Internet connection failed",
                    "Please check your internet connection and try again.\n\nDetails:\n " + requestError);
            }

            if (errorFunction != null)
                errorFunction(requestError);

            return false;
        }
        return true;
    }

    private bool ParseResult(WWW request, string action, ErrorFunction errorFunction)
    {
        string serverError;
        return ParseResult(request, action, errorFunction, out serverError);
    }

    private bool ParseResult(WWW request, string action, ErrorFunction errorFunction, out string serverError)
    {
        if (!ParseResultError(request.error, action, errorFunction))
        {
            serverError = string.Empty;
            return false;
        }
        Debug.Log("Action " + action + " response: " + request.text);

        string errorHeader;
        string errorMessage;
        MessageDialog.Type type;
        DataParser.ParseError(request.text, out serverError, out errorHeader, out errorMessage, out type);
        
        var ok = serverError == string.Empty;
        if (!ok)
        {
            Analytics.LogError(kErrorType, serverError, kErrorClassWWW);

            Debug.LogError("Error response from server for " + action + ": " + errorHeader + " / " + errorMessage + " / " + serverError);
            loadingScreen.Close();

            if (debugBuild)
            {
                if (errorHeader == string.Empty && errorMessage == string.Empty)
                {
                    type = MessageDialog.Type.Error;
                    errorMessage = errorHeader = "Internal error";
                }

                // add server error details to message
                errorMessage = errorMessage + "\n\nServer details:\n" + serverError;
            }
        }

        if (errorHeader != string.Empty || errorMessage != string.Empty)
        {
            if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight ||
                Screen.orientation == ScreenOrientation.Landscape)
            {
                messageDialog.Show(type, errorHeader, errorMessage);
            }
            else
            {
                portraitMessageDialog.Show(type, errorHeader, errorMessage);
            }
        }

        if (!ok && errorFunction != null)
            errorFunction(errorMessage);

        return ok;
    }
    
    public IEnumerator Logout()
    {
        PlayerPrefs.DeleteKey(kPP_UserId);
        sessionId = null;
        waitingForSessionId = true;
        
        userId = GetUserId();
        yield return StartCoroutine(Login());
    }

    public IEnumerator Login()
    {
        loadingScreen.Show();

#if UNITY_ANDROID
		string platform = "android";
#elif UNITY_IOS
		string platform = "ios";
#else
		string platform = "unknown";
#endif
		
        Debug.Log(kServerURL + "proto/login/?ruid=" + userId + "&ver=" + kVersion + "&platform=" + platform);
		var request = new WWW(kServerURL + "proto/login/?ruid=" + userId + "&ver=" + kVersion + "&platform=" + platform);
        yield return request;

        if (ParseResult(request, "login", null))
        {
            BrowseData browseData;
            Dictionary<string, List<string>> thumbs;
            List<string> welcome;
            bool serverDebugMode;
            string iid;
            string video;
            string projectsJSON;

            DataParser.ParseLogin(request.text, out sessionId, out browseData, out thumbs, out welcome, out serverDebugMode, out iid, out video, out projectsJSON);

            WWW projectRequest = new WWW(projectsJSON);
            yield return projectRequest;
            Debug.Log(projectRequest.url + " " + projectRequest.error);

			if(projectRequest.error == null)
			{
				Debug.Log(projectsJSON);
			    ProjectData projectData;
			    DataParser.ParseProjects(projectRequest.text, out projectData);

			    bool projectsDownloaded = true;
				int downloaded = 1;
				foreach (ProjectData.Project project in projectData.Projects)
				{
	                Debug.Log(project.pathName);
                    loadingScreen.SetProgressText("Downloading game packages: "+downloaded+" of "+projectData.Projects.Count);
				    yield return StartCoroutine(DownloadDataFile(project));

				    if(!string.IsNullOrEmpty(project.pId))		    
				    {
                        yield return StartCoroutine(DownloadViewBundle(project));

				        AssetBundle uiview = AssetBundleManager.getAssetBundle(ProjectDataParser.AssetBundlePath(project.pathName + "/", "UIView/" + project.pathName + "-view.unity3d"), project.uiviewVersion);
				    
                        if (uiview != null)
				        {
					        project.icon = uiview.Load("Icon", typeof(Texture2D)) as Texture2D;
					        project.logo = uiview.Load("Logo", typeof(Texture2D)) as Texture2D;
						}
				    }
						
			            if ((string.IsNullOrEmpty(project.pId) && string.IsNullOrEmpty(project.dataFileText)) || (!string.IsNullOrEmpty(project.pId)
                            && (project.icon == null
						    || project.logo == null
						    || string.IsNullOrEmpty(project.dataFileText))))
			            {
				            Debug.Log(project.pathName);
				            projectsDownloaded = false;
                            break;
			            }				    

					downloaded++;
				}
				
                loadingScreen.ClearProgressText();
			    if (projectsDownloaded)
			    {
				    yield return StartCoroutine(LoadImages(thumbs, browseData));

				    videoUrl = video;
				    Analytics.Login(iid);
				    debugBuild_ = debugBuild_ || serverDebugMode;

				    mainController.projectData = projectData;
				    mainController.guiController.InitWelcomeGames(welcome);
				    mainController.LoginSuccess(browseData);
				    mainController.guiController.OpenWelcomeScreen(browseData);
				    loadingScreen.Close();
				    if (loginSuccesEvent != null)
				        loginSuccesEvent();
					
				    AssetBundleManager.UnloadAll(false);
			    }
			    else
			    {
				    loadingScreen.Close();
				    StartCoroutine(RetryLogin());
			    }
			}
			else
			{
				loadingScreen.Close();
				StartCoroutine(RetryLogin());
			}
        }
        else
        {
            StartCoroutine(RetryLogin());
        }
        waitingForSessionId = false;
    }

    private IEnumerator DownloadViewBundle(ProjectData.Project project)
    {
		yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(ProjectDataParser.AssetBundlePath(project.pathName + "/", "UIView/" + project.pathName + "-view.unity3d"), project.uiviewVersion));
	}

    public IEnumerator DownloadDataFile(ProjectData.Project project)
    {
    	var fileName = GetApplicationDataDir() + project.pathName + "-project.txt";
		
		if(File.Exists(fileName))
		{
			string projectText = File.ReadAllText(fileName);
			JSONNode root = JSON.Parse(projectText);
			string versionStr = root["version"].Value;
		
			Debug.Log(fileName + " file version " + versionStr + " project version " + project.version);

			if(project.version != versionStr)
			{
				yield return StartCoroutine(DownloadAndSaveData(fileName, project));
			}
			else
			{
				project.dataFileText = projectText;
				project.uiviewVersion = root["uiview_version"].AsInt;
				project.iconsVersion = root["icons_version"].AsInt;
				project.sceneVersion = root["scene_version"].AsInt;
				project.tagsVersion = root["tags_version"].AsInt;
				project.soundsVersion = root["sounds_version"].AsInt;
				project.sharedProjects = new List<string>();
				
				JSONNode includeObjects = root["includeObjects"];
				if(includeObjects != null)
				{
					for (int j = 0; j < includeObjects.Count; j++)
					{
						JSONNode jio = includeObjects[j];
						project.sharedProjects.Add(jio["project"].Value);
					}
				}
			}
		}
		else
		{
			yield return StartCoroutine(DownloadAndSaveData(fileName, project));
		}
    }

	IEnumerator DownloadAndSaveData(string fileName, ProjectData.Project project)
	{
        WWW dataFile = new WWW(ProjectDataParser.AssetBundlePath(project.pathName + "/", ProjectDataParser.kProjectFileName));
        yield return dataFile;

        if (dataFile.error == null)
        {
            project.dataFileText = dataFile.text;
            Debug.Log(dataFile.text);
			File.WriteAllText(fileName, dataFile.text);

			JSONNode root = JSON.Parse(dataFile.text);
			project.uiviewVersion = root["uiview_version"].AsInt; 
			project.iconsVersion = root["icons_version"].AsInt; 
			project.sceneVersion = root["scene_version"].AsInt; 
			project.tagsVersion = root["tags_version"].AsInt;
			project.soundsVersion = root["sounds_version"].AsInt;
			project.sharedProjects = new List<string>();	

			JSONNode includeObjects = root["includeObjects"];
			if(includeObjects != null)
			{
				for (int j = 0; j < includeObjects.Count; j++)
				{
					JSONNode jio = includeObjects[j];
					project.sharedProjects.Add(jio["project"].Value);
				}
			}		
        }
        else
        {
            Debug.LogError(ProjectDataParser.AssetBundlePath(project.pathName + "/", ProjectDataParser.kProjectFileName) + " " + dataFile.error);
        }
	}

    private IEnumerator RetryLogin()
    {
        messageDialog.Show(MessageDialog.Type.Error, "Login error", "Please make sure you're internet connection works and press Ok to try again.");
        while (messageDialog.IsDisplayed())
            yield return null;
        StartCoroutine(Login());
    }

    public IEnumerator LoadModels(Result<bool> success, Result<BrowseData> data)
    {	
		loadingScreen.Show();
	
		float startTime = Time.time;
		
		Debug.Log("LoadModels1: " + Time.time + " " + (Time.time - startTime));
        
		WWW request = new WWW(kServerURL + "proto/browse/?suid=" + EscStr(sessionId));
        yield return request;
		Debug.Log("LoadModels2: " + Time.time + " " + (Time.time - startTime));
        if (ParseResult(request, "load models", null))
        {
            BrowseData browseData;
            Dictionary<string, List<string>> thumbs;
            List<string> screens;
            DataParser.ParseBrowse(request.text, out browseData, out thumbs, out screens);
			Debug.Log("LoadModels3: " + Time.time + " " + (Time.time - startTime));
            yield return StartCoroutine(LoadImages(thumbs, browseData));
			
			Debug.Log("LoadModels4: " + Time.time + " " + (Time.time - startTime));
			
            loadingScreen.Close();

            success.val = true;
            data.val = browseData;
        }
    }

    private IEnumerator LoadImages(Dictionary<string, List<string>> thumbs, BrowseData browseData)
    {
        int imagesToLoad = 0;
        foreach (var pt in thumbs)
        {
            List<string> projectThumbs = pt.Value;
            List<BrowseData.Model> projectModels = browseData.projects[pt.Key];
            for (int i = 0; i < projectThumbs.Count; i++)
            {
                var mid = projectModels[i].id;
                projectModels[i].thumb = thumbnailCache.GetCached(projectModels[i].id, projectModels[i].saveVersion);
                if (projectModels[i].thumb != null)
                {
                    projectThumbs[i] = null;
                    continue;
                }
                thumbnailCache.Remove(mid);
                imagesToLoad++;
            }
        }
		
        int imageIndex = 0;
        foreach (var pt in thumbs)
        {
            List<string> projectThumbs = pt.Value;
            List<BrowseData.Model> projectModels = browseData.projects[pt.Key];
            for (int i = 0; i < projectThumbs.Count; i++)
            {
                if (projectThumbs[i] == null)
                    continue;
                imageIndex++;
                loadingScreen.SetProgressText("Loading model " + imageIndex + " of " + imagesToLoad);
                Result<Texture2D> thumb = new Result<Texture2D>();
                yield return StartCoroutine(thumbnailCache.Get(
                    projectModels[i].id, projectModels[i].saveVersion, projectThumbs[i], thumb));
                projectModels[i].thumb = thumb.val;
            }
        }
        loadingScreen.ClearProgressText();
    }

    public IEnumerator LoadModel(string projectId, string modelId, Result<bool> success, Result<ModelData> data)
    {
		loadingScreen.Show();

		float startTime = Time.time;
		
		Debug.Log("LoadModel1: " + Time.time + " " + (Time.time - startTime));
		WWW request = new WWW(kServerURL + "proto/load/?suid=" + EscStr(sessionId) + "&pid=" + EscStr(projectId) + "&mid=" + EscStr(modelId));
        yield return request;

        if (ParseResult(request, "load model", null))
        {
            ProjectId = projectId;
            success.val = true;
            Debug.Log(request.url);
            DataParser.ParseModelFOML(request.text, out data.val);
			loadingScreen.Close();
			Debug.Log("LoadModel3: " + Time.time + " " + (Time.time - startTime));
        }	
    }

    public IEnumerator SaveModel(string projectId, string modelId, string foml, byte[] imageBytes, Result<bool> success, Result<string> resultModelId)
    {
        loadingScreen.Show();

		Debug.Log("Saving model: " + foml);
		
        var form = new WWWForm();
        form.AddField("suid", sessionId);
        form.AddField("foml", foml);
        form.AddField("pid", projectId);
        form.AddField("mid", modelId == null ? string.Empty : modelId);
        form.AddBinaryData("thumb", imageBytes);
        var request = new WWW(kServerURL + "proto/save/", form);
        yield return request;

        if (ParseResult(request, "save model", null))
        {
            int saveVersion;
            DataParser.ParseSaveResponse(request.text, out modelId, out saveVersion);

            thumbnailCache.Update(modelId, saveVersion, imageBytes);

            resultModelId.val = modelId;
            success.val = true;
            loadingScreen.Close();
        }
    }

    public IEnumerator DeleteModel(string projectId, string modelId)
    {
        loadingScreen.Show();
		
        var request = new WWW(kServerURL + "proto/delete/?suid=" + EscStr(sessionId) + "&pid=" + EscStr(projectId) + "&mid=" + EscStr(modelId));
        yield return request;

        if (ParseResult(request, "delete model", null))
        {
            loadingScreen.Close();
        }
    }

    public static string GetApplicationDataDir()
    {
        string dir = Application.persistentDataPath;
        dir += "/";
		
		Debug.Log("directory " + dir + " " + Application.persistentDataPath);
        return dir;
    }

    public IEnumerator SendPushMessageRegistrationID(string id)
    {
        if (waitingForSessionId)
        {
            Debug.LogError("It should have sessionId by now!");
        }
        while (waitingForSessionId)
        {
            yield return new WaitForSeconds(1);
        }

        WWW request = new WWW(kServerURL + "proto/register/push/?suid=" + EscStr(sessionId) + "&regID=" + EscStr(id));
        yield return request;
        ParseResult(request, "sendPushID", null);
    }

    public IEnumerator SendSocialAccount(string id, string email)
    {
        while (waitingForSessionId)
        {
            yield return new WaitForSeconds(1);
        }

        if (hasSessionId)
        {
            WWW request = new WWW(kServerURL + "proto/register/social/?suid=" + EscStr(sessionId) + "&email=" + EscStr(email) + "&saID=" + EscStr(id));
            yield return request;
            ParseResult(request, "sendSocialAccount", null);
        }
    }

    public IEnumerator PurchaseInit(string projectId, string modelId)
    {
        loadingScreen.Show();
        WWW request = new WWW(kServerURL + "proto/purchase/init/?suid=" + EscStr(sessionId) + "&mid=" + EscStr(modelId));
        yield return request;
        if (ParseResult(request, "PurchaseInit", null))
        {
            PurchaseData data = DataParser.ParsePurchaseData(request.text);
            mainController.PurchaseInitSuccess(projectId, modelId, data);

            loadingScreen.Close();
        }
    }

    private static string EscStr(string value)
    {
        return Uri.EscapeDataString(value);
    }
    
    private IEnumerator PurchaseSaveInternal(PurchaseData data,
        bool saveDelivery, bool saveCreditCard, string email,
        float price, float volumeReal, float volumeInterpolated, bool solid,
        Result<bool> success)
    {
        loadingScreen.Show();
        
        string requestUrl =
            kServerURL + "proto/purchase/save/?" + 
            "suid=" + sessionId +
            "&pid=" + data.id +
            "&price=" + price.ToString(CultureInfo.InvariantCulture) +
            "&volume=" + volumeReal.ToString(CultureInfo.InvariantCulture) +
            "&volume_interpolated=" + volumeInterpolated.ToString(CultureInfo.InvariantCulture) +
            "&model_type=" + (solid ? "solid" : "hollow") +
            "&model_size=" + data.modelSize.ToString(CultureInfo.InvariantCulture) +
            "&email=" + EscStr(email) +
            (saveDelivery ? 
                "&country=" + EscStr(data.delivery.country) +
                "&state=" + EscStr(data.delivery.state) +
                "&city=" + EscStr(data.delivery.city) +
                "&address=" + EscStr(data.delivery.address) +
                "&zip=" + EscStr(data.delivery.zip) +
                "&phone-code=" + EscStr(data.delivery.phoneExtension) +
                "&phone=" + EscStr(data.delivery.phone)
                : string.Empty) +
                "&name=" + EscStr(data.creditCard.name);
		Debug.Log(requestUrl);
        WWW request = new WWW(requestUrl);
        yield return request;

        if (ParseResult(request, "PurchaseSave", null))
        {
            loadingScreen.Close();

            success.val = true;
        }
    }

    public IEnumerator PurchaseSave(PurchaseData data, 
        bool saveDelivery, bool saveCreditCard, string email,
        float price, float volumeReal, float volumeInterpolated, bool solid,
        Result<bool> success)
    {
        yield return StartCoroutine(PurchaseSaveInternal(data, saveDelivery, saveCreditCard, email,
            price, volumeReal, volumeInterpolated, solid, success));
    }

    public IEnumerator PurchaseExecuteStripe(PurchaseData data, 
        float price, float volumeReal, float volumeInterpolated, bool solid,
        string modelId, Result<bool> success)
    {
        loadingScreen.Show();
        
        // get stripe billing info, as credit card info is saved seperately by us
        var form = new WWWForm();
        form.AddField("card[number]", data.creditCard.number);
        form.AddField("card[exp_month]", data.creditCard.month);
        form.AddField("card[exp_year]", data.creditCard.year);
        form.AddField("card[cvc]", data.creditCard.ccv);

        string stipeKey = data.creditCard.number == "4242424242424242" ? kStripeTestKey : kStripeLiveKey;
        var headers = form.headers;
        headers["Authorization"] = "Basic " + System.Convert.ToBase64String(Encoding.ASCII.GetBytes(stipeKey + ":"));
        WWW request = new WWW("https://api.stripe.com/v1/tokens", form.data, headers);
        yield return request;

        // report stripe error without contacting our server
        if (request.error != null)
        {
            Debug.LogError("Stripe gave error response: " + request.error);
            loadingScreen.Close();
            messageDialog.Show(MessageDialog.Type.Error, "Error", "Payment declined. Check your billing information");
            yield break;
        }
        
        // contact server with stripe response
        string stripeResponse = request.text;
        yield return StartCoroutine(PurchaseExecute(data, price, volumeReal, volumeInterpolated, solid, modelId, "stripe", stripeResponse, success));
        
        loadingScreen.Close();
    }

    public IEnumerator PurchaseExecutePayPal(PurchaseData data,
        float price, float volumeReal, float volumeInterpolated, bool solid,
        string modelId, string paypalResponse, Result<bool> success)
    {
        loadingScreen.Show();

        yield return StartCoroutine(PurchaseExecute(data, price, volumeReal, volumeInterpolated, solid, modelId, "paypal", paypalResponse, success));

        loadingScreen.Close();
    }

    private IEnumerator PurchaseExecute(PurchaseData data,
        float price, float volumeReal, float volumeInterpolated, bool solid,
        string modelId, string paymentType, string paymentResponse, Result<bool> success)
    {
        loadingScreen.Show();

        var form = new WWWForm();
        form.AddField("suid", sessionId);
        form.AddField("pid", data.id);
        
        form.AddField("price", price.ToString(CultureInfo.InvariantCulture));
        form.AddField("volume", volumeReal.ToString(CultureInfo.InvariantCulture));
        form.AddField("volume_interpolated", volumeInterpolated.ToString(CultureInfo.InvariantCulture));
        form.AddField("model_type", solid ? "solid" : "hollow");

        form.AddField("billing_via", paymentType);
        form.AddField(paymentType + "_res", paymentResponse);

        WWW request = new WWW(kServerURL + "proto/purchase/execute", form.data);
        yield return request;

        string serverError;
        if (ParseResult(request, "PurchaseExecute", null, out serverError))
        {
            loadingScreen.Close();
            Analytics.PurchaseExecuteSuccess(modelId);
            mainController.PurchaseExecuteSuccess();
            success.val = true;
        }
        else
        {
            Analytics.PurchaseExecuteError(modelId, serverError);
        }
    }

    public IEnumerator PurchaseCancel(string purchaseId, int purchaseStep, int cancelId, string cancelReason)
    {
        loadingScreen.Show();
        
        WWW request = new WWW(kServerURL + "proto/purchase/cancel/?" +
            "suid=" + EscStr(sessionId) +
            "&pid=" + EscStr(purchaseId) +
            "&cancel_id=" + cancelId +
            "&purch_step=" + purchaseStep +
            "&cancel_reason=" + EscStr(cancelReason));
        yield return request;

        if (ParseResult(request, "PurchaseCancel", null))
        {
            loadingScreen.Close();
        }
    }

    public IEnumerator LoadText(string url, LoadTextSuccess loadTextSuccess)
    {
        loadingScreen.Show();

        WWW request = new WWW(url);
        yield return request;

        if (ParseResultError(request.error, "LoadText", null))
        {
            loadTextSuccess(request.text);
            loadingScreen.Close();
        }
    }

    public IEnumerator RequestMoreGames(Dictionary<string, string> fields, Result<bool> success)
    {
        loadingScreen.Show();

        Debug.Log(kServerURL + "proto/request/?suid=" + EscStr(sessionId) + "&request=" + EscStr(DataParser.CreateJSON(fields)));
        WWW request = new WWW(kServerURL + "proto/request/?suid=" + EscStr(sessionId) + "&request=" + EscStr(DataParser.CreateJSON(fields)));
        yield return request;

        if (ParseResult(request, "RequestMoreGames", null))
        {
            loadingScreen.Close();
            
            success.val = true;
        }
    }

    public IEnumerator ShareEmail(string projectId, string modelId, string foml,
        byte[] thumbnailImageBytes, string emails, byte[] imageBytes, Result<bool> success, bool selfie)
    {
        loadingScreen.Show();

        Result<string> resultModelId = new Result<string>();
        yield return StartCoroutine(SaveModel(projectId, modelId, foml, thumbnailImageBytes, success, resultModelId));

        if (!success.val)
            yield break;
        success.val = false;
        var form = new WWWForm();
        form.AddField("suid", sessionId);
        form.AddField("mid", resultModelId.val);
        form.AddField("emails", emails);
        form.AddBinaryData("thumb", imageBytes);
        if (selfie)
            form.AddField("type", "selfie");
        var request = new WWW(kServerURL + "proto/share/email/", form);
        yield return request;

        if (ParseResult(request, "share email", null))
        {
            success.val = true;
            loadingScreen.Close();
        }
    }

    // -- Caches thumbnails
    private class ThumbnailCache
    {
        private class VersionedThumb
        {
            public int saveVersion;
            public Texture2D thumb;
        }

        private Dictionary<string, VersionedThumb> thumbs = new Dictionary<string, VersionedThumb>();

        public Texture2D GetCached(string modelId, int saveVersion)
        {
            VersionedThumb thumb;
            if (thumbs.TryGetValue(modelId, out thumb) && thumb.saveVersion == saveVersion)
                return thumb.thumb;
            return null;
        }

        public void Remove(string modelId)
        {
            VersionedThumb thumb;
            if (thumbs.TryGetValue(modelId, out thumb))
                UnityEngine.GameObject.Destroy(thumb.thumb);
            thumbs.Remove(modelId);
        }

        public IEnumerator Get(string modelId, int saveVersion, string loadUrl, Result<Texture2D> thumb)
        {
            thumb.val = GetCached(modelId, saveVersion);
            if (thumb.val != null)
                yield break;
            Remove(modelId);

            string cachedFilePath = GetThumbFilePath(modelId, saveVersion);
            var thumbCached = File.Exists(cachedFilePath);
            string url = thumbCached ? "file://" + cachedFilePath : loadUrl;
            Debug.Log("Loading thumb: " + url);
            var request = new WWW(url);
            yield return request;
            if (request.error != null)
            {
                Debug.LogWarning("Failed to download thumb: " + url);
            }
            else
            {
                var versionedThumb = new VersionedThumb();
                versionedThumb.thumb = request.textureNonReadable;
                versionedThumb.saveVersion = saveVersion;
                thumbs.Add(modelId, versionedThumb);
                if (!thumbCached)
                {
                    // request.texture makes a readable copy, used only for the PNG.
                    Texture2D readable = request.texture;
                    SaveThumb(modelId, saveVersion, readable.EncodeToPNG());
                    UnityEngine.GameObject.Destroy(readable);
                }
                thumb.val = versionedThumb.thumb;
            }
        }

        public void Update(string modelId, int saveVersion, byte[] imageBytes)
        {
            SaveThumb(modelId, saveVersion, imageBytes);

            VersionedThumb thumb;
            if (thumbs.TryGetValue(modelId, out thumb))
                UnityEngine.GameObject.Destroy(thumb.thumb);
            else
            {
                thumb = new VersionedThumb();
                thumbs[modelId] = thumb;
            }
            thumb.saveVersion = saveVersion;
            thumb.thumb = new Texture2D(4, 4);
            thumb.thumb.LoadImage(imageBytes);
        }
        
        static void SaveThumb(string modelId, int saveVersion, byte[] imageBytes)
        {
            for (int oldVersion = 0; oldVersion < saveVersion; oldVersion++)
            {
                string filePath = GetThumbFilePath(modelId, oldVersion);
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            File.WriteAllBytes(GetThumbFilePath(modelId, saveVersion), imageBytes);
        }

        static string GetThumbsDir()
        {
            string thumbsDir = GetApplicationDataDir() + "Thumbs/";
            Directory.CreateDirectory(thumbsDir);
            return thumbsDir;
        }
        
        static string GetThumbFilePath(string mid, int version)
        {
            return GetThumbsDir() + mid + "-v" + version.ToString("00") + ".png";
        }
    }
}
