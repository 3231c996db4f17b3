using UnityEngine;

/// <summary>
/// Forwards selfie events to Analytics along with the current project and public model ids.
/// </summary>
public class SelfieAnalytics : MonoBehaviour
{
	public ModelEditor modelEditor;
	public ServerController serverController;
	
	public static SelfieAnalytics instance;
	
	void Awake()
	{
		instance = this;
	}
	
	/// <summary>
	/// Logs the open selfie.
	/// </summary>
	public void logOpenSelfie()
	{
		Analytics.OpenSelfie(serverController.ProjectId, modelEditor.modelIdPublic);
	}
	/// <summary>
	/// Logs the take selfie.
	/// </summary>
	public void logTakeSelfie()
	{
		Analytics.TakeSelfie(serverController.ProjectId, modelEditor.modelIdPublic);
	}
	/// <summary>
	/// Logs the share selfie.
	/// </summary>
	/// <param name='platform'>
	/// Platform.
	/// </param>
	public void shareSelfie(string platform)
	{
		Analytics.ShareSelfie(serverController.ProjectId, modelEditor.modelIdPublic, platform);
	}
	/// <summary>
	/// Logs the share selfie success.
	/// </summary>
	/// <param name='platform'>
	/// Platform.
	/// </param>
	public void shareSelfieSuccess(string platform)
	{
		// The Analytics method name is spelled ShareSelfieSucess.
		Analytics.ShareSelfieSucess(serverController.ProjectId, modelEditor.modelIdPublic, platform);
	}
}
