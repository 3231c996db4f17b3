/*
 * Runs a photo mode over the 3D scene. open() shows a loading screen and, a frame later, collects
 * the materials of "Scene(Clone)" into the shared list, switches them to a transparent shader and
 * swaps the lights. It then starts the AR camera through waitForStatus and waitForCamera, which
 * play the UI tweens, fade the materials out, disable the main camera and set isOpen. takePhoto
 * renders gameARCamera into a texture shown as a still background and stops the AR camera. close
 * fades the materials back in, restores their shaders and returns to landscape. While open, Update
 * tracks device rotation and mirrors gameARCamera when the front camera is in use.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Vuforia;

public class PhotoController : MonoBehaviour
{
	/// <summary>
	/// Filled by cacheMaterials from Shader.Find, so changeToTransperant only has a shader to
	/// assign after cacheMaterials has run.
	/// </summary>
	private Shader shaderTransperant;
	private Shader shaderDiffuse;
	private Shader shaderDiffuseMobile;

	public PhotoOpenAnimation openAnimation;
	public PhotoTakenAnimation photoTakenAnimation;
	
	public Camera mainCamera;
	public Camera photoCamera;
	/// <summary>
	/// Its active state separates live preview (active) from a captured still (inactive); Update's
	/// Escape handling branches on it.
	/// </summary>
	public QCARBehaviour ARCamera;
	
	public GameObject photoBackgroundCamera;
	public GUITexture backgroundGUITexture;
	/// <summary>
	/// The camera that is captured; the localScale flips on it mirror the image for the front
	/// camera.
	/// </summary>
	public Camera gameARCamera;
	
	public RenderTexture renderTexture;
	
	/// <summary>
	/// Direction in use; swapCamera only changes it when Init for the new direction succeeds.
	/// </summary>
	public CameraDevice.CameraDirection defaultDirection;
	public ModelEditor modelEditor;
	public PhotoOrientation photoOrientationController;
	/// <summary>
	/// Seconds for both fades; on open, alpha at time t is 1 - t/duration, so 0.1 s into 0.4 gives
	/// 0.75.
	/// </summary>
	public float alphaAnimationDuration = 0.4f;
	
	/// <summary>
	/// Set true only when the open fade ends and false when the close fade ends, so Update's
	/// handling runs only between the two.
	/// </summary>
	private bool _isOpen;

	/// <summary>
	/// Used with retakePic so that on a retake the open tweens jump straight to their end.
	/// </summary>
	public bool retateImmediate = true;
	
	public bool isOpen { 
		get { return _isOpen; }
	    set { _isOpen = value; }
	}

	public static PhotoController instance;

	private Image.PIXEL_FORMAT m_PixelFormat = Image.PIXEL_FORMAT.RGB888;
	
	private bool capturingPhoto = false;
	private bool loadingCamera = false;
	private bool closing = false;
	
	public GameObject photoRoot;
	
	/// <summary>
	/// Only Portrait or LandscapeLeft is ever stored; all landscape variants collapse to
	/// LandscapeLeft, so Update reacts to a portrait/landscape change and not to a flip within
	/// either.
	/// </summary>
	private ScreenOrientation screenOrientation = ScreenOrientation.Portrait;
	
	void Awake()
	{
		instance = this;
		
		// Portrait autorotation stays off until waitForCamera turns it on, and close turns it off
		// again.
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		if(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeRight)
		{
			screenOrientation = ScreenOrientation.LandscapeLeft;
		}else{
			screenOrientation = ScreenOrientation.Portrait;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// The AR camera starts inactive; waitForStatus is the only place that turns it on.
		ARCamera.gameObject.SetActive(false);
		
		if (renderTexture == null) {
			// The fallback texture is sized to the screen at start; a capture after a rotation
			// makes it anew at the new size.
			renderTexture = new RenderTexture(Screen.width, Screen.height, 32, RenderTextureFormat.Default, RenderTextureReadWrite.Default);	
		}
	}
	
	/// <summary>
	/// Shared by the shader switches and both alpha fades; originalShaders keys on the same
	/// Material instances.
	/// </summary>
	List<Material> materials = new List<Material>();
	Dictionary<Material, Shader> originalShaders = new Dictionary<Material, Shader>();
	
	public void cacheMaterials()
	{
		shaderTransperant = Shader.Find("Transparent/VertexLit with Z");
		shaderDiffuse = Shader.Find("Diffuse");
		
		// Found by its instantiated name; if it is absent nothing is collected and the shader
		// switches and fades have no effect.
		GameObject sceneGameObject = GameObject.Find("Scene(Clone)");
		Transform[] transforms = null; 
		if(sceneGameObject)
		{
			// Passing true also collects inactive children.
			transforms = sceneGameObject.GetComponentsInChildren<Transform>(true);
		}
		
		if(transforms != null)
		{
			for(int i = 0; i < transforms.Length; i ++)
			{
				Renderer renderer = transforms[i].GetComponent<Renderer>();

				if(renderer != null)
				{
					// renderer.materials hands back the renderer's own material instances, so
					// shader and alpha changes don't reach shared material assets.
					Material[] mats = renderer.materials;
					for(int m = 0; m < mats.Length; m ++)
					{
						materials.Add(mats[m]);
					}
				}
			}
		}
	}
	
	public void changeToTransperant()
	{
		for(int i = 0; i < materials.Count; i++)
		{
			// Materials whose shader name already contains "Transparent" are left alone and get no
			// entry, so changeToDiffuse leaves them untouched too.
			if(!materials[i].shader.name.Contains("Transparent"))
			{
				// The indexer overwrites an existing key instead of throwing when a material
				// appears twice.
				originalShaders[materials[i]] = materials[i].shader;
				materials[i].shader = shaderTransperant;	
			}
		}
	}
	
	public void changeToDiffuse()
	{
		for(int i = 0; i < materials.Count; i++)
		{
			// Only materials switched by changeToTransperant get back the shader they had.
			Shader original;
			if(originalShaders.TryGetValue(materials[i], out original))
			{
				materials[i].shader = original;
			}
		}
		originalShaders.Clear();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(isOpen)
		{
			
			// In live preview Escape leaves photo mode; on a captured still it returns to preview.
			if (Input.GetKeyDown (KeyCode.Escape)) { 
				if(ARCamera.gameObject.activeSelf)
				{
					close();
				}else{
					retake();	
				}
			}
			
			// The stored state is compared so each branch runs once per rotation; for the front
			// camera portrait flips Y and landscape flips X.
			if(Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			{
				if(screenOrientation == ScreenOrientation.LandscapeLeft)
				{
					screenOrientation = ScreenOrientation.Portrait;
					
					calrotixMoveController.reset();
					photoOrientationController.switchTo(screenOrientation);
					
					if(defaultDirection == Vuforia.CameraDevice.CameraDirection.CAMERA_FRONT)
					{
						gameARCamera.transform.localScale = new Vector3(1, -1, 1);	
					}else{
						gameARCamera.transform.localScale = Vector3.one;		
					}
					
					Debug.Log("Switch screen orientation");
				}
			}
			if(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeRight)
			{
				if(screenOrientation == ScreenOrientation.Portrait)
				{
					screenOrientation = ScreenOrientation.LandscapeLeft;
					photoOrientationController.switchTo(screenOrientation);
					
					if(defaultDirection == Vuforia.CameraDevice.CameraDirection.CAMERA_FRONT)
					{
						gameARCamera.transform.localScale = new Vector3(-1, 1, 1);	
					}else{
						gameARCamera.transform.localScale = Vector3.one;		
					}
					
					Debug.Log("Switch screen orientation");
				}
			}

			// A key that puts the photo camera back at its inspector pose and applies the portrait
			// layout.
			if(Input.GetKeyDown(KeyCode.A))
			{
				photoCamera.transform.localPosition = defaultPosition;
				photoCamera.transform.localEulerAngles = defaultRotation;
				photoOrientationController.switchTo(ScreenOrientation.Portrait);
			}
		}
	}
	
	public Vector3 defaultRotation;
	public Vector3 defaultPosition;
	
	/// <summary>
	/// Each tutorial message is shown once until resetTutorial clears these.
	/// </summary>
	private bool tut0Shown = false;
	private bool tut1Shown = false;
	
	public CalrotixSelfieMove calrotixMoveController;
	public LoadingScreen loadingScreen;
	

	/// <summary>
	/// Passing -1 clears the editor's placeholder selection before the photo UI appears.
	/// </summary>
	public void open()
	{
		modelEditor.SetSelectedPlaceholder(-1);
		
		photoRoot.SetActive(true);
		loadingScreen.Show();
		loadingScreen.progressText.text = "Please wait ...";
		StartCoroutine(delayedOpen());
	}
	
	private IEnumerator delayedOpen()
	{
		// Lets one frame pass, so the loading screen is drawn before the material work runs.
		yield return null;
		
		// Must come before changeToTransperant, which works on the list and shader set up here.
		cacheMaterials();
		calrotixMoveController.clone();
		changeToTransperant();
		sceneLight.enabled = false;
		photoLight.SetActive(true);
		if(!loadingCamera)
			StartCoroutine(waitForStatus(true));
		
		if(defaultDirection == Vuforia.CameraDevice.CameraDirection.CAMERA_FRONT)
		{
			if(screenOrientation == ScreenOrientation.Portrait)
			{
				gameARCamera.transform.localScale = new Vector3(1, -1, 1);
			}else{
				gameARCamera.transform.localScale = new Vector3(-1, 1, 1);
			}
		}
	}
	
	/// <summary>
	/// Set by retake and cleared in waitForCamera once it has been passed on to the open animation.
	/// </summary>
	private bool retakePic = false;
	
	/// <summary>
	/// Passes reset false so the photo camera keeps its pose instead of copying the main camera.
	/// </summary>
	public void retake()
	{
		retakePic = true;
		loadingScreen.Show();
		loadingScreen.progressText.text = "Please wait ...";
		if(!loadingCamera)
			StartCoroutine(waitForStatus(false));
	}
	
	/// <summary>
	/// reset is handed to playOpenAnimation; true copies the main camera's pose onto the photo
	/// camera.
	/// </summary>
	private IEnumerator waitForStatus(bool reset)
	{
		loadingCamera = true;
		yield return new WaitForSeconds(0.2f);
		ARCamera.gameObject.SetActive(true);
		// StartCoroutine returns at once, so loadingCamera is false again right after activation,
		// not when waitForCamera finishes.
		StartCoroutine(waitForCamera(reset));	

		loadingCamera = false;
	}
	
	public Light sceneLight;
	public GameObject photoLight;
	
	public void close()
	{
		// A second close during the close fade is ignored.
		if(closing)
			return;
		closing = true;
		openAnimation.playCloseAnimation();
		// The still background is hidden immediately; the remaining cleanup waits for the end of
		// the reverse fade.
		photoBackgroundCamera.SetActive(false);
		StartCoroutine(animateObjectAlphaReverse());			
		sceneLight.enabled = true;
		photoLight.SetActive(false);
	}
	
	public void takePhoto()
	{
		if(!capturingPhoto)
		{
			StartCoroutine(delayedCapturePhoto());
		}
	}
	
	private IEnumerator delayedCapturePhoto()
	{
		capturingPhoto = true;
		
		loadingScreen.Show();
		loadingScreen.progressText.text = "Please wait ...";
		// The loading screen stays up for 0.6 s before the frame is rendered.
		yield return new WaitForSeconds(0.6f);
		cameraRenderToTexture();
		photoTakenAnimation.playAnimation();
		
		loadingScreen.Close();
		capturingPhoto = false;
		Screen.orientation = Screen.orientation;
	}
	
	/// <summary>
	/// The camera is stopped and deinitialised before Init can target the other direction, then
	/// started again. If Init fails, CAMERA_DEFAULT is initialised and defaultDirection is left
	/// unchanged.
	/// </summary>
	public void swapCamera()
	{
		var cam = CameraDevice.Instance;
		cam.Stop();
       	cam.Deinit();

		if(defaultDirection == CameraDevice.CameraDirection.CAMERA_BACK)
		{
			if(cam.Init(CameraDevice.CameraDirection.CAMERA_FRONT))
			{
				defaultDirection = CameraDevice.CameraDirection.CAMERA_FRONT;
				
				if(screenOrientation == ScreenOrientation.Portrait)
				{
					gameARCamera.transform.localScale = new Vector3(1, -1, 1);	
				}else{
					gameARCamera.transform.localScale = new Vector3(-1, 1, 1);		
				}
			}else{
				gameARCamera.transform.localScale = Vector3.one;
				cam.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
			}
		}else{
			if(cam.Init(CameraDevice.CameraDirection.CAMERA_BACK))
			{
				gameARCamera.transform.localScale = Vector3.one;
				defaultDirection = CameraDevice.CameraDirection.CAMERA_BACK;
			}else{
				cam.Init(CameraDevice.CameraDirection.CAMERA_DEFAULT);
			}
		}
		
        cam.Start();
		
	}
	
	private void cameraRenderToTexture()
	{	
		// Capture uses a different flip from preview: front camera in portrait renders at
		// (-1,-1,1), not (1,-1,1); in landscape it renders at (1,1,1), not (-1,1,1). The preview
		// values are restored below.
		if(defaultDirection == Vuforia.CameraDevice.CameraDirection.CAMERA_FRONT)
		{	
			if(screenOrientation == ScreenOrientation.Portrait)
			{	
				gameARCamera.transform.localScale = new Vector3(-1, -1, 1);
			}else{
				gameARCamera.transform.localScale = new Vector3(1, 1, 1);
			}
		}	
		
		photoBackgroundCamera.SetActive(true);
		// The previous capture is freed before the new one takes its place.
		Destroy(backgroundGUITexture.texture);
		backgroundGUITexture.texture = RTImage(gameARCamera);

		// With the AR camera off, Escape now triggers retake rather than close.
		ARCamera.gameObject.SetActive(false);
		
		if(defaultDirection == Vuforia.CameraDevice.CameraDirection.CAMERA_FRONT)
		{
			if(screenOrientation == ScreenOrientation.Portrait)
			{
				gameARCamera.transform.localScale = new Vector3(1, -1, 1);	
			}else{
				gameARCamera.transform.localScale = new Vector3(-1, 1, 1);		
			}
		}
		
		
		if(!tut1Shown)
		{
			StartCoroutine(showTutorialMessageWithDelay("You still can position, rotate and scale calrotix. \n Share picture when ready."));
			tut1Shown = true;
		}
		
		Debug.Log("Captured");
	}
	
	UnityEngine.Texture2D RTImage(Camera cam) 
	{
		// After a rotation the texture is made anew at the screen's current size.
		if(renderTexture.width != Screen.width || renderTexture.height != Screen.height)
		{
			Destroy(renderTexture);
			renderTexture = new RenderTexture(Screen.width, Screen.height, 32, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
		}
		cam.targetTexture = renderTexture;
		// The active render texture is saved here and restored after reading, so other rendering
		// is not left pointing at the capture target.
		RenderTexture currentRT = RenderTexture.active; 
		RenderTexture.active = cam.targetTexture; 
		
		cam.Render(); 
		
		// A new Texture2D is allocated on every capture; the caller frees the previous one.
		UnityEngine.Texture2D tx = new UnityEngine.Texture2D(cam.targetTexture.width, cam.targetTexture.height); 
		// ReadPixels copies from RenderTexture.active, which is why the camera's target was made
		// active before this.
		tx.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0); 
		tx.Apply(); 
		
		RenderTexture.active = currentRT; 

		// Clearing the targets sends both cameras back to drawing on screen.
		photoCamera.targetTexture = null;
		cam.targetTexture = null;
		
		return tx; 
	}
	
	IEnumerator waitForCamera(bool reset)
	{
		// Waits until the AR camera's behaviour is active and enabled, then 0.2 s and two frame
		// ends before the UI plays.
		while(!ARCamera.isActiveAndEnabled)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(0.2f);
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		// Tweens jump to their end only on a retake with retateImmediate set; the first open
		// animates normally.
		openAnimation.playOpenAnimation(reset, retakePic && retateImmediate);
		retakePic = false;
		
		yield return new WaitForEndOfFrame();
		photoCamera.gameObject.SetActive(true);
		yield return new WaitForEndOfFrame();
		StartCoroutine(animateObjectAlpha());
		loadingScreen.Close();
		// Rotation is unlocked only once preview is showing.
		Screen.orientation = ScreenOrientation.AutoRotation;
		
		Screen.autorotateToPortrait = true;
		Screen.autorotateToPortraitUpsideDown = true;	
		if(!tut0Shown)
		{
			StartCoroutine(showTutorialMessageWithDelay("You can position, rotate and scale calrotix.\n Take picture when ready."));
			tut0Shown = true;
		}
	}
	
	public void resetTutorial()
	{
		tut0Shown = false;
		tut1Shown = false;
	}
	
	/// <summary>
	/// Shows the text after 0.2 s and starts a 5 s timer that hides it.
	/// </summary>
	IEnumerator showTutorialMessageWithDelay(string text)
	{
		yield return new WaitForSeconds(0.2f);
		StatusUpdate.instance.showStatus(text);
		StartCoroutine(hideMessageIn(5));
	}
	
	IEnumerator hideMessageIn(float time)
	{
		yield return new WaitForSeconds(time);
		StatusUpdate.instance.hideStatus();
	}
	
	IEnumerator animateObjectAlpha()
	{
		float time = 0;
		while(time < alphaAnimationDuration)
		{
			time += Time.deltaTime;
			for(int i = 0 ; i < materials.Count; i++)
			{
				materials[i].color = new Color(materials[i].color.r, materials[i].color.g, materials[i].color.b, (1-time/alphaAnimationDuration));
			}
			yield return null;
		}
		// Runs once the loop ends with time at or past the duration; the main camera is off from
		// then on.
		mainCamera.enabled = false;
		isOpen = true;
	}
	
	IEnumerator animateObjectAlphaReverse()
	{
		float time = 0;
		mainCamera.enabled = true;
		
		// The move controller is torn down before the scene fades back in.
		calrotixMoveController.destroy();
		
		while(time < alphaAnimationDuration)
		{
			time += Time.deltaTime;
			for(int i = 0 ; i < materials.Count; i++)
			{
				materials[i].color = new Color(materials[i].color.r, materials[i].color.g, materials[i].color.b, time/alphaAnimationDuration);
			}
			yield return null;
		}
	
		photoCamera.gameObject.SetActive(false);
		ARCamera.gameObject.SetActive(false);
		photoBackgroundCamera.SetActive(false);
		isOpen = false;
		closing = false;
		
		// Shaders are restored only after alpha is back up, so materials return to their shaders
		// fully visible.
		changeToDiffuse();
		
		
		photoRoot.SetActive(false);
		
		// LandscapeLeft then AutoRotation turns the screen to landscape and then frees rotation;
		// with portrait autorotation switched off below, only landscape remains reachable.
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Screen.orientation = ScreenOrientation.AutoRotation;
		photoOrientationController.switchTo(ScreenOrientation.LandscapeLeft);
		photoOrientationController.reset();
		// Kept in step with the forced orientation so the next open starts from landscape.
		screenOrientation = ScreenOrientation.LandscapeLeft;
		
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
				
		// Removes any front-camera mirroring before the normal scene is shown.
		gameARCamera.transform.localScale = Vector3.one;
	}
}
