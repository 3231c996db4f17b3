/*
 * Runs a three-page purchase flow for a scaled 3D model: the buyer picks a print size on a slider,
 * sees a volume-based price, fills in contact and delivery details, then pays with PayPal or
 * Stripe. Show must be called first; it reads the list configs, sums the model volumes, derives
 * the allowed scale range from the mesh bounds, builds the ruler, loads saved form values and then
 * steps forward through the pages. The slider sets currentScale, and CalculatePrice, SaveFields
 * and the size labels all read it. Each forward step validates the current page, copies the form
 * into the shared PurchaseData and saves it to the server. Leaving the last page runs the payment
 * as well.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

public class PurchaseScreen : BaseScreen
{
	
	/// <summary>
	/// Sizes are kept in centimetres throughout; this factor is used only to show values in inches
	/// and to size the inch slider step.
	/// </summary>
	private const float kInchToCm = 2.54f;
	private const float kMinCharacterHeight = 2.5f;
	private const float kMinHollowCharacterHeight = kMinCharacterHeight;
	private const float kMaxHollowCharacterHeight = 7.5f;
	private const float kHollowCharacterHeight = 5f;
	
	private const string kValue_UnitedStates = "United States";
	private const string kValue_Year = "Year";
	private const string kValue_Month = "Month";
	
	private const string kPP_Email = "PurchaseScreen.Email";
	private const string kPP_Name  = "PurchaseScreen.Name";
	
	/// <summary>
	/// Largest printable extent per axis, in the same units as the mesh bounds; InitScaleRanges
	/// takes the largest uniform scale that fits all three axes.
	/// </summary>
	private readonly Vector3 kMaxSize = new Vector3(21f, 22f, 20f);
	
	public ServerController serverController;
	public GUIController guiController;
	public MessageDialog messageDialog;
	
	/// <summary>
	/// Shared with the server calls and the cancel dialog; SaveFields writes the form back into it
	/// before every save.
	/// </summary>
	private PurchaseData data;
	private string projectId;
	private string modelId;
	
	public Transform	modelRoot;

	Vector3 defaultSize;
	float defaultCharacterHeight;
	
	private enum Units{Cm, Inch};
	Units currentUnits = Units.Cm;
	
	/// <summary>
	/// -1 until the first Show, which resets both volumes to 0 and sums them over the placeholders.
	/// </summary>
	float defaultVolumeSolid = -1f;
	float defaultVolumeHollow = -1f;
	
	float	minScale				= 1.0f;
	float	maxScale				= 1.0f;
	/// <summary>
	/// Uniform model scale picked on the slider, kept between minScale and maxScale.
	/// </summary>
	float	currentScale			= 1.0f;
	
	Dictionary<string, string>	countries = new Dictionary<string, string>();
	List<string>                states    = new List<string>();
	
	/// <summary>
	/// Set when the units change without moving the slider, so that the next slider change snaps
	/// the value again through UpdateSlider, which clears the flag.
	/// </summary>
	bool updateSliderOnValueChange = false;
	
	// UI
	public PurchaseProgress	progress;
	
	public SizeSlider		sliderSize;
	public UILabel			labelSize;
	public UILabel			labelPrice;
	
	public GameObject		rullerLabel;
	public GameObject		rullerTicker;
	
	public GameObject[] 	pages;
	/// <summary>
	/// -1 means no page has been entered yet; NextPageInternal then advances to page 0 without
	/// validating or saving.
	/// </summary>
	int 					currentPage = 0;
	
	public LoginController	loginController;
	public GameObject		agreementDialog;
	public UILabel          agreementTitle;
	public UILabel          agreementText;
	
	public UISprite buttonNext;
	public UISprite buttonPurchase;
	public GameObject buttonBack;
	
	public UITexture modelView;
	public Camera modelViewCamera;
	RenderTexture  modelRenderTexture;
	
	public TextAsset textAssetCountries;
	public TextAsset textAssetStates;
	
	public UILabel   fieldReadonlyEmail;
	
	public UIInput   fieldNameLogin;
	public UIInput   fieldEmail;
	public UIPopupList fieldCountry;
	public UIPopupList fieldState;
	public UIPopupList fieldStateInactive;
	public UIInput   fieldCity;
	public UIInput   fieldAddress;
	public UIInput   fieldZip;
	public UIInput   fieldPhone;
	public UILabel   fieldPhoneExtension;
	
	public UIInput   fieldName;
	public UIInput   fieldCreditCard;
	public UIInput   fieldCCV;
	public UIPopupList fieldYear;
	public UIPopupList fieldMonth;
	
	public UILabel labelPriceModel;
	public UILabel labelPriceShipping;
	public UILabel labelPriceTotal;
	
	public UIToggle fieldAgreementTerms;
	public UIToggle fieldAgreementPrivacy;
	
	public PurchaseCancelDialog	purchaseCancelDialog;
	public Sidebar				sidebar;
	PayPalPayments				payPalPayments;
	
	public GameObject tutorial;
	
	public GameObject billingPaypal;
	public GameObject billingStripe;
	
	/// <summary>
	/// Picks both the billing panel that Start shows and the execution branch taken in
	/// SavePurchaseData.
	/// </summary>
	static readonly bool kUsePaypal = true;

	// BaseScreen

	Vector3 GetMaxModelSize()
	{
		return kMaxSize;
	}

	protected override void OnEnableInternal()
	{
		modelViewCamera.gameObject.SetActive(true);
			
		// While this screen is enabled, sidebar navigation goes to OnCancelOpenScreen, so leaving
		// the screen passes through the cancel dialog; OnDisableInternal removes the redirect.
		sidebar.SetRedirectNavigation(OnCancelOpenScreen);
	}
	
	protected override void OnDisableInternal()
	{
		if(modelViewCamera != null)
			modelViewCamera.gameObject.SetActive(false);
			
		sidebar.SetRedirectNavigation(null);
	}
	
	void Start()
	{
		payPalPayments = gameObject.AddComponent<PayPalPayments>();
		
		// Show also calls LoginCallback directly, so the read-only email row is right even before
		// any login event arrives.
		loginController.callBack += LoginCallback;
		
		billingPaypal.SetActive(kUsePaypal);
		billingStripe.SetActive(!kUsePaypal);
	}
	
	public void Show(string projectId_, string modelId_, PurchaseData data_, ModelEditor modelEditor)
	{
		data = data_;
		projectId = projectId_;
		modelId = modelId_;
		
		gameObject.SetActive(true);
		
		agreementDialog.SetActive(false);
		
		ReadConfigs();
		
		currentUnits = data.defaultUnitCm ? Units.Cm : Units.Inch;
		
		GameData gameData = modelEditor.GetGameData();
		List<ModelEditor.Placeholder> placeholders = modelEditor.GetPlaceholders();
		defaultVolumeSolid = 0;
		defaultVolumeHollow = 0;
		// Placeholders with a negative index hold no model and are skipped. Volume grows with the
		// cube of the linear scale, so a placeholder at scale 2 adds 8 times its model's volumes.
		foreach (var placeholder in placeholders)
		{
			if (placeholder.index < 0)
				continue;
				
			GameData.Model gameDataModel = gameData.models[placeholder.index];
			float scale = Mathf.Pow(placeholder.GetScale(), 3);
			defaultVolumeSolid += gameDataModel.volumeSolid * scale;
			defaultVolumeHollow += gameDataModel.volumeHollow * scale;
		}
		
		// The scale range sets defaultSize and minScale/maxScale, which the ruler and LoadFields
		// use, so this must run before them.
		InitScaleRanges(modelEditor);
		UpdateRuller(true);

		string email, nameFirst, nameLast;
		loginController.GetInfo(out email, out nameFirst, out nameLast);
		LoginCallback(loginController.IsSignedIn(), email, true);
		
		fieldName.value = nameFirst + " " + nameLast;
		
		if(modelRenderTexture == null)
		{
			UIRoot root = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
			// Converts the widget size from the UI's virtual height to screen pixels; with
			// manualHeight 720 on a 1080-pixel screen the scale is 1.5, so a 400×300 widget gets a
			// 600×450 texture with a 16-bit depth buffer.
			float scale = (float)Screen.height / root.manualHeight;
			
			modelRenderTexture = new RenderTexture(Mathf.RoundToInt(modelView.width * scale), Mathf.RoundToInt(modelView.height * scale), 16);
			modelViewCamera.targetTexture = modelRenderTexture;
			modelView.mainTexture = modelRenderTexture;
		}
		
		// Renders the model into the texture once, so the preview shows the current model.
		modelViewCamera.Render();
		
		LoadFields();
		
		currentPage = -1;
		// Starting from -1, SetPage walks forward one page at a time without showing errors. It
		// stops at the first page whose saved fields fail validation, or at page 2, and it never
		// starts the payment.
		SetPage(2, false);
	}
	
	float GetSliderStep()
	{
		// One centimetre in cm mode, half an inch (1.27 cm) in inch mode; the slider and ruler
		// stay in centimetres.
		return  currentUnits == Units.Cm ? 1f : kInchToCm / 2f;
	}
	
	void InitScaleRanges(ModelEditor modelEditor)
	{
		ModelEditor.Placeholder character = modelEditor.GetCharacterPlaceholder();
		if(character.index < 0)
			Debug.LogError("Character must be set");
		
		Bounds modelBoundsWorld = CalculateModelSize(modelRoot, modelViewCamera.cullingMask);
		defaultSize = modelBoundsWorld.size;
		
		// The character must carry a ColliderReference; its height sets the minimum scale.
		defaultCharacterHeight = character.model.GetComponent<ColliderReference>().height;
		
		Vector3 sizeMax = GetMaxModelSize();
		// With a character 10 units tall, minScale is 2.5 / 10 = 0.25, the scale that prints it at
		// the minimum character height.
		minScale = kMinCharacterHeight / defaultCharacterHeight;
		// For a model of size (10, 11, 5), maxScale is min(2.1, 2, 4) = 2, so the y axis limits
		// it.
		maxScale = Mathf.Min(sizeMax.x / defaultSize.x, sizeMax.y / defaultSize.y, sizeMax.z / defaultSize.z);
	}
	
	void UpdateRuller(bool updateSider)
	{
		// The slider limits are model heights: the default height times each end of the scale
		// range.
		sliderSize.minSize = defaultSize.y * minScale;
		sliderSize.maxSize = defaultSize.y * maxScale;
		sliderSize.step    = GetSliderStep();
		
		// On the first build the slider goes to scale 1; after a unit switch the current position
		// is kept.
		if (updateSider)
			UpdateSlider(1f);
		else
			updateSliderOnValueChange = true;
		
		// Labels are placed every two steps (2 cm or 1 in) and ticks every step.
		InitRullerObjects(sliderSize.step * 2, rullerLabel, sliderSize.minSize, sliderSize.maxSize);
		InitRullerObjects(sliderSize.step    , rullerTicker, sliderSize.minSize, sliderSize.maxSize);
		
		UpdateSizeTexts();
	}
	
	void UpdateSlider(float scale)
	{
		scale = Mathf.Clamp(scale, minScale, maxScale);
		// The slider runs 0 to 1 across the scale range; with minScale 0.25 and maxScale 2, a
		// scale of 1 gives about 0.43.
		sliderSize.value = Mathf.InverseLerp(minScale, maxScale, scale);
		updateSliderOnValueChange = false;
	}
	
	void InitRullerObjects(float sizeStep, GameObject template, float minSize, float maxSize)
	{
		var cloneName = template.name + "(Clone)";
		// Clones from an earlier build are found by the "(Clone)" suffix that Instantiate adds and
		// are destroyed before the new ones are made.
		foreach(Transform child in template.transform.parent)
		{
			if( child.gameObject.name == cloneName)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
		
		// Last ruler mark at or below the 22 cm height limit; with a 2.54 cm label step it is 8 ×
		// 2.54 = 20.32.
		float maxModelSize = Mathf.Floor(GetMaxModelSize().y / sizeStep) * sizeStep;
		
		float rullerRange = sliderSize.GetComponent<UISprite>().width / 2 - 1;
		
		float mul = currentUnits == Units.Cm ? 1f : 1.0f/kInchToCm;
		string suf = currentUnits == Units.Cm ? "0" : "0.0";
		
		bool printUnitsName = true;
		
		// The extra half step keeps the last mark from being lost when repeated float addition
		// overshoots slightly. Marks outside the slider's size range are skipped.
		for(float size = 0; size <= maxModelSize + sizeStep / 2; size += sizeStep)
		{
			if(size < minSize || size > maxSize)
				continue;
			
			float relativeSize = Mathf.InverseLerp(minSize, maxSize, size);
			
			GameObject object_ = Instantiate(template) as GameObject;
			object_.SetActive(true);
			
			object_.transform.parent = template.transform.parent;
			object_.transform.localScale = template.transform.localScale;
			
			var position = template.transform.localPosition;
			// Maps the mark's place in the slider range onto the sprite's half-width, leaving a
			// one-pixel margin at each end.
			position.x = Mathf.Lerp(-rullerRange, rullerRange, relativeSize);
			object_.transform.localPosition = position;
			
			UILabel label = object_.GetComponent<UILabel>();
			if(label != null)
			{
				// In inch mode a 5.08 cm mark reads "2.0", and only the first mark made gets the
				// unit name appended.
				label.text = (size * mul).ToString(suf) + (printUnitsName ? GetUnitName() : string.Empty);
			}
			
			printUnitsName = false;
		}
		
		// The template is hidden so that only the clones show.
		template.SetActive(false);
	}
	
	
	static Bounds CalculateModelSize(Transform root, int layers)
	{
		// The bounds are started from the first visible vertex rather than the origin, so the
		// origin is not pulled into the box.
		bool boundsSeeded = false;
		
		Bounds meshBounds = new Bounds(Vector3.zero, Vector3.zero);
		
		foreach(MeshFilter meshFilter in root.GetComponentsInChildren<MeshFilter>())
		{
			//filter-out only visible objects
			if((1 << meshFilter.gameObject.layer & layers) == 0 || !meshFilter.gameObject.activeInHierarchy || !meshFilter.renderer.enabled)
				continue;
			
			// Vertices go through localToWorldMatrix, so the result is a world-space box around
			// every visible vertex on the given layers.
			Matrix4x4 localMx = meshFilter.transform.localToWorldMatrix;
			Vector3 []vertices = meshFilter.sharedMesh.vertices;
			
			if(vertices.Length > 0 && !boundsSeeded)
			{
				meshBounds = new Bounds(localMx.MultiplyPoint3x4(vertices[0]), Vector3.zero);
				boundsSeeded = true;
			}
			
			foreach(Vector3 vertex in vertices)
			{
				meshBounds.Encapsulate(localMx.MultiplyPoint3x4(vertex));
			}
		}
		
		// When no mesh passes the filter, the result is a zero-size box at the origin.
		return meshBounds;
	}
	
	void ReadConfigs()
	{
		// The lists are built once; a non-empty states list means the configs have already been
		// read.
		if(states.Count > 0)
			return;
		
		string line;
		
		var strReader = new StringReader(textAssetStates.text);
		states.Clear();
		while( (line = strReader.ReadLine()) != null)
		{
			states.Add(line);
		}

		strReader = new StringReader(textAssetCountries.text);
		countries.Clear();
		fieldCountry.items.Clear();
		while( (line = strReader.ReadLine()) != null)
		{
			// Each country line is comma-separated. Column 0 is the shown name and the key, and
			// column 2 is the value later shown as the phone extension. A repeated name makes
			// Dictionary.Add throw, and so does a line with fewer than three columns.
			var columns = line.Split(',');
			countries.Add(columns[0], columns[2]);
			fieldCountry.items.Add(columns[0]);
		}
		
		fieldCountry.value = kValue_UnitedStates;
		
		var year = DateTime.Now.Year;
		
		fieldYear.items.Clear();
		// Offers the current year and the nine after it.
		for(int i = 0; i < 10; ++i)
			fieldYear.items.Add((year + i).ToString());
		// The placeholder value is not one of the items; SaveFields turns it into 0.
		fieldYear.value = kValue_Year;
		
		fieldMonth.items.Clear();
		for(int i = 1; i <= 12; ++i)
			fieldMonth.items.Add(i.ToString());
		fieldMonth.value = kValue_Month;
	}
	
	void LoadFields()
	{
		// A stored email wins; otherwise the first address reported by the device is used.
		fieldEmail.value = PlayerPrefs.GetString(kPP_Email, string.Empty);
		if(fieldEmail.value == string.Empty)
			fieldEmail.value = GetDefaultEmail();
		
		fieldNameLogin.value = data.creditCard.name;

		// A saved height of 15 with a default height of 10 gives scale 1.5, clamped to the allowed
		// range before it sets the slider.
		float targetScale = Mathf.Clamp(data.modelSize / defaultSize.y, minScale, maxScale);
		sliderSize.value = Mathf.InverseLerp(minScale, maxScale, targetScale);
		
		// An empty saved country keeps the United States default set in ReadConfigs.
		if(data.delivery.country != string.Empty)
			fieldCountry.value = data.delivery.country;
		fieldState.value = data.delivery.state;
		fieldCity.value = data.delivery.city;
		fieldAddress.value = data.delivery.address;
		fieldZip.value = data.delivery.zip;
		fieldPhone.value = data.delivery.phone;
		
		// A non-empty card name overrides the login name that Show put into fieldName.
		if(data.creditCard.name != string.Empty)
			fieldName.value = data.creditCard.name;
		fieldCreditCard.value = data.creditCard.number;
		fieldCCV.value = data.creditCard.ccv;
		if(data.creditCard.month > 0)
			fieldMonth.value = data.creditCard.month.ToString();
		if(data.creditCard.year > 0)
			fieldYear.value = data.creditCard.year.ToString();
	}
	
	void SaveFields()
	{
		PlayerPrefs.SetString(kPP_Name, fieldNameLogin.value);
		PlayerPrefs.SetString(kPP_Email, fieldEmail.value);
		PlayerPrefs.Save();
		
		// The saved size is the model height in centimetres at the chosen scale.
		data.modelSize = defaultSize.y * currentScale;
		data.delivery.country = fieldCountry.value;
		data.delivery.state = fieldState.value;
		data.delivery.city = fieldCity.value;
		data.delivery.address = fieldAddress.value;
		data.delivery.zip = fieldZip.value;
		data.delivery.phoneExtension = fieldPhoneExtension.text;
		data.delivery.phone = fieldPhone.value;
		data.creditCard.name = fieldNameLogin.value;
		data.creditCard.number = fieldCreditCard.value;
		data.creditCard.ccv = fieldCCV.value;
		// The month and year popups only offer numeric items, so parsing is reached only for real
		// choices.
		data.creditCard.month = fieldMonth.value == kValue_Month ? 0 : int.Parse(fieldMonth.value) ;
		data.creditCard.year = fieldYear.value == kValue_Year ? 0 : int.Parse(fieldYear.value);
	}
	
	IEnumerator SavePurchaseData(bool executePurchase, int savingPage, Result<bool> success)
	{
		SaveFields();
		
		float volumeReal, volumeInterpolated;
		bool solid;
		float price = CalculatePrice(out volumeReal, out volumeInterpolated, out solid);
		
		// The page index sets the two flags: page 0 sets neither, page 1 sets the first, and page
		// 2 sets both. The same success object carries the result on, and each later stage
		// overwrites it.
		yield return StartCoroutine(serverController.PurchaseSave(data, savingPage > 0, savingPage > 1, fieldEmail.value, price, volumeReal, volumeInterpolated, solid, success));
		
		if(!success.val)
			yield break;

		if(executePurchase)
		{
			if(kUsePaypal)
			{
				Result<string> purchaseResult = new Result<string>();
				// The PayPal result string from the payment is passed on to the server's execute
				// call.
				yield return StartCoroutine(MakePayPalPayment(purchaseResult, success));
				
				if(!success.val)
					yield break;

				yield return StartCoroutine(serverController.PurchaseExecutePayPal(data, price, volumeReal, volumeInterpolated, solid, modelId, purchaseResult.val, success));
			}
			else
			{
				yield return StartCoroutine(serverController.PurchaseExecuteStripe(data, price, volumeReal, volumeInterpolated, solid, modelId, success));
			}
		}
	}
	
	float CalculatePrice(out float volumeReal, out float volumeInterpolated, out bool solid)
	{
		float priceModel, priceShipping;
		CalculatePrice(out volumeReal, out volumeInterpolated, out solid, out priceModel, out priceShipping);

		return priceModel + priceShipping;
	}
	
	void CalculatePrice(out float volumeReal, out float volumeInterpolated, out bool solid, out float priceModel, out float priceShipping)
	{
		Vector3 size = defaultSize * currentScale;
		
		float height = defaultCharacterHeight * currentScale;
		// Character height sets how hollow the print is: 0 at 2.5 or less, 1 at 7.5 or more. A
		// 5-unit character gives 0.5, so the interpolated volume is the mean of the solid and
		// hollow volumes times scale³.
		float characterScale = Mathf.InverseLerp(kMinHollowCharacterHeight, kMaxHollowCharacterHeight, height);
		characterScale = Mathf.Clamp01(characterScale);
		
		float scale = Mathf.Pow(currentScale, 3);
		
		volumeInterpolated = Mathf.Lerp(defaultVolumeSolid, defaultVolumeHollow, characterScale) * scale;
		
		// The reported real volume switches sharply at 5, and a height of exactly 5 counts as
		// hollow; the price uses the smoothed volume.
		solid = (height < kHollowCharacterHeight);
		volumeReal = (solid ? defaultVolumeSolid : defaultVolumeHollow) * scale;
		
		Debug.Log(size + " " + solid + " | Volume smoothing: " + characterScale + " Vol real: " + volumeReal + " interp: " + volumeInterpolated);
		
		
		// The model price is rounded to a whole currency unit. For example, 10 + 0.5 × 33 = 26.5
		// becomes 26 (Unity rounds .5 to the even number), matching the "0" format in
		// MakePriceStr.
		priceModel = Mathf.Round(data.price.fixedPrice + data.price.volumePrice * volumeInterpolated);
		// Shipping is a flat price from the purchase data, not changed by size.
		priceShipping = data.price.deliveryPrice;
	}
	
	// ------------------
	// GUI Events
	
	public void OnSizeSliderChange()
	{
		// Maps the slider's 0 to 1 value back into the scale range.
		currentScale = Mathf.Lerp(minScale, maxScale, sliderSize.value);
		if(updateSliderOnValueChange)
			UpdateSlider(currentScale);
		
		UpdateSizeTexts();
	}
	
	string GetUnitName()
	{
		return currentUnits == Units.Cm ? "cm" : "in";
	}

	
	void UpdateSizeTexts()
	{
		float mul = currentUnits == Units.Cm ? 1f : 1.0f/kInchToCm;
		string unitName = GetUnitName();
		labelSize.text = (defaultSize.y * currentScale * mul).ToString("0.0") + " " + unitName;
		
		float volumeReal, volumeInterpolated;
		bool solid;
		float priceModel, priceShipping;
		CalculatePrice(out volumeReal, out volumeInterpolated, out solid, out priceModel, out priceShipping);
		
		labelPrice.text = MakePriceStr(priceModel);
		
		labelPriceModel.text = MakePriceStr(priceModel);
		labelPriceShipping.text = MakePriceStr(priceShipping);
		labelPriceTotal.text = MakePriceStr(priceModel+priceShipping);
	}
	
	string MakePriceStr(float price)
	{
		return data.price.currencyPrefix + price.ToString("0") + data.price.currencyPostfix;
	}

	void Update()
	{
		// Runs every frame without messages or forced colouring; ValidateField still turns fields
		// white as soon as they become valid.
		bool valid = ValidateCurrentPage(false, false);

		if(currentPage < 2)
			buttonNext.spriteName = valid ? "ButtonNextGreen" : "ButtonNext";
		else
			buttonPurchase.spriteName = valid ? "ButtonPurchaseGreen" : "ButtonPurchase";
	}

	public void NextPage()
	{
		StartCoroutine(NextPageInternal(true, new Result<bool>()));
	}
	
	IEnumerator NextPageInternal(bool showMissingData, Result<bool> success)
	{
		success.val = false;

		// On the first page index (-1) there is nothing to validate or save.
		if(currentPage >= 0 && !ValidateCurrentPage(showMissingData, showMissingData))
			yield break;
		
		// Only leaving the last page pays; the page index then stays put.
		bool executePurchase = currentPage >= pages.Length - 1;
		
		if(currentPage >= 0)
		{
			Analytics.PurchaseCompletePage(currentPage);
			
			yield return StartCoroutine(SavePurchaseData(executePurchase, currentPage, success));
			if(!success.val)
				yield break;
		}
		else
		{
			success.val = true;
		}

		if(!executePurchase)
			currentPage++;
		
		UpdateCurrentPage();
	}
	
	public void PrevPage()
	{
		if(currentPage <= 0)
			return;
		
		currentPage--;
		UpdateCurrentPage();
	}
	

	public void SetPage(int page, bool showMissingData)
	{
		StartCoroutine(SetPageCo(page, showMissingData));
	}

	IEnumerator SetPageCo(int page, bool showMissingData)
	{
		// Going back does not validate or save. Going forward passes each page through
		// NextPageInternal and stops at the first failure.
		if(page < currentPage)
		{
			currentPage = page;
			UpdateCurrentPage();
		}
		else if(page > currentPage)
		{
			while(currentPage < page)
			{
				Result<bool> success = new Result<bool>();
				yield return StartCoroutine(NextPageInternal(showMissingData, success));
				
				if(!success.val)
					break;
			}
		}
	}
	
	void UpdateCurrentPage()
	{
		for(int i = 0; i < pages.Length; ++i)
			pages[i].SetActive(i == currentPage);
		
		// The purchase button takes the place of Next from page index 2 on.
		bool hasNextPage = (currentPage < 2);
		progress.SetActivePage(currentPage);
		
		buttonNext.gameObject.SetActive(hasNextPage);
		buttonPurchase.gameObject.SetActive(!hasNextPage);
		
		buttonBack.SetActive(currentPage > 0);
	}
	
	bool ValidateCurrentPage(bool showMessage, bool colorFields)
	{
		switch(currentPage)
		{
			case 0:
			{
				bool valid = true;
	 			// Each field is checked before being combined with "&& valid", so every field is
	 			// evaluated and coloured even after one fails.
	 			valid = ValidateField(colorFields, fieldEmail, fieldEmail.value != string.Empty && IsValidEmail(fieldEmail.value)) && valid;
				valid = ValidateField(colorFields, fieldNameLogin) && valid;
				return valid;
			}
			
			case 1:
			{
				bool valid = true;
				valid = ValidateField(colorFields, fieldCity) && valid;
				valid = ValidateField(colorFields, fieldAddress) && valid;
				valid = ValidateField(colorFields, fieldZip) && valid;
				valid = ValidateField(colorFields, fieldPhone) && valid;
				return valid;
			}
			
			case 2:
			{
				bool valid = true;
				if(valid)
				{
					// Terms are checked before privacy, so at most one message is shown per
					// attempt.
					if(!fieldAgreementTerms.value)
					{
						if(showMessage)
							messageDialog.Show(MessageDialog.Type.Error, "Error", "Please accept 'Terms of Service'");
						
						return false;
					}
					else 
					if(!fieldAgreementPrivacy.value)
					{
						if(showMessage)
							messageDialog.Show(MessageDialog.Type.Error, "Error", "Please accept 'Privacy aggreement'");
						
						return false;
					}
				}
				
				return valid;
			}
			
			default:
				// Any other page index, such as -1, counts as valid.
				return true;
		}
	}

	bool ValidateField(bool markInvalid, UIInput field)
	{
		return ValidateField(markInvalid, field, field.value != string.Empty);
	}

	bool ValidateField(bool markInvalid, MonoBehaviour field, bool valid)
	{
		// A valid field is always reset to white; an invalid one turns red only when marking is
		// requested, or else keeps its colour. The field's parent must have a UILabel.
		if(markInvalid || valid)
		{
			field.transform.parent.GetComponent<UILabel>().color = valid ? Color.white : Color.red;
		}
		
		return valid;
	}
	
	
	public enum AgreementType
	{
		Terms,
		Privacy,
	}
	
	public void OpenAgreement(AgreementType type)
	{
		agreementTitle.text = type == AgreementType.Terms ? "Terms of Service" : "Privacy Agreement";
		string agreementUrl = type == AgreementType.Terms ? data.agreementTerms : data.agreementPrivacy;
		
		// AgreementLoadSuccess runs only when the text loads.
		StartCoroutine(serverController.LoadText(agreementUrl, AgreementLoadSuccess));
	}
	
	void AgreementLoadSuccess(string text)
	{
		// Hiding the template first keeps it out of the loop below, which destroys every active
		// sibling from an earlier load.
		agreementText.gameObject.SetActive(false);
		
		foreach(Transform child in agreementText.transform.parent)
		{
			if(child.gameObject.activeSelf)
				UnityEngine.Object.Destroy(child.gameObject);
		}
		
		UILabel prevLabel = null;
		int index = 0;
		while(text.Length > 0)
		{
			// Each chunk runs to the next newline and takes in the whitespace after it. "A\n\nB"
			// gives the chunks "A\n\n" and "B".
			int endIndex = text.IndexOf('\n');
			if(endIndex < 0)
				endIndex = text.Length;
			while(endIndex < text.Length && (text[endIndex] == '\n' || text[endIndex] == '\r' || text[endIndex] == '\t' || text[endIndex] == ' '))
				endIndex++;
			
			var labelClone = (Instantiate(agreementText.gameObject) as GameObject).GetComponent<UILabel>();
			labelClone.gameObject.SetActive(true);
			labelClone.name = "Label_" + index;
			labelClone.transform.parent = agreementText.transform.parent;
			labelClone.transform.localPosition = agreementText.transform.localPosition;
			labelClone.transform.localScale = agreementText.transform.localScale;
			
			if(prevLabel != null)
				labelClone.transform.localPosition = prevLabel.transform.localPosition + Vector3.down * prevLabel.printedSize.y;
			
			labelClone.text = text.Substring(0, endIndex);
			
			NGUITools.UpdateWidgetCollider(labelClone.GetComponent<BoxCollider>());
			
			prevLabel = labelClone;

			text = text.Substring(endIndex);
			index++;
		}
		
		agreementDialog.gameObject.SetActive(true);
		// Scrolls the dialog back to the top after the new labels are added.
		agreementText.transform.parent.GetComponent<UIScrollView>().ResetPosition();
	}
	
	// -------- Delivery Page --------
	
	public void OnCountryChange()
	{
		string country = fieldCountry.value;
		
		bool unitedStates = country == kValue_UnitedStates;
		// Only the United States gets the state list. For other countries the state is cleared and
		// an inactive field is shown in its place.
		fieldState.items = unitedStates ? states : new List<string>();
		if(!unitedStates)
		{
			fieldState.value = string.Empty;
			
			fieldState.gameObject.SetActive(false);
			fieldStateInactive.gameObject.SetActive(true);
		}
		else
		{
			fieldState.gameObject.SetActive(true);
			fieldStateInactive.gameObject.SetActive(false);
		}
			
		// The country must be a key read from the countries file, or the lookup throws.
		fieldPhoneExtension.text = countries[country];
	}

	// Login Callback
	void LoginCallback(bool signedIn, string email, bool actualLoginAction)
	{
		fieldReadonlyEmail.text = email;
		// The read-only email row shows only while signed in.
		fieldReadonlyEmail.transform.parent.gameObject.SetActive(signedIn);
	}

	// --------- Size & Price Page ---
	
	public void ChangeUnits()
	{
		currentUnits = currentUnits == Units.Cm ? Units.Inch : Units.Cm;
		// The ruler is rebuilt in the new units, but the slider keeps its position, and therefore
		// its scale.
		UpdateRuller(false);
	}
	
	public void CancelPurchase()
	{
		// Opened from the screen's own cancel or back action, it returns to the edit screen; from
		// the sidebar, it opens the chosen screen.
		purchaseCancelDialog.Show(projectId, modelId, data, currentPage, true, GUIController.ScreenType.Edit);
	}
	
	void OnCancelOpenScreen(GUIController.ScreenType screenToOpen)
	{
		purchaseCancelDialog.Show(projectId, modelId, data, currentPage, false, screenToOpen);
	}
	
	public void OnPressBack()
	{
		// On the first page, Back cancels the purchase.
		if(currentPage == 0)
			CancelPurchase();
		else
			PrevPage();
	}
		
	static string GetDefaultEmail()
	{
		// Uses Android Java calls, so it needs an Android player.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaClass utilsClass = new AndroidJavaClass("com.telrodex.Utils");
		string emailsStr = utilsClass.CallStatic<string>("GetEmails", activity);
		
		Debug.Log("Emails: " + emailsStr);
		
		int indexOfSemicollon = emailsStr.IndexOf(';');
		
		return indexOfSemicollon >= 0 ? emailsStr.Substring(0, indexOfSemicollon) : string.Empty;
	}
	
	/// <summary>
	/// Case-insensitive match. The part before the @ may not start or end with a dot. The domain
	/// must contain a dot and end in at least two letters.
	/// </summary>
	private static Regex s_ValidEmailRegex = new Regex( @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase );
    internal static bool IsValidEmail( string emailAddress ) {
        return s_ValidEmailRegex.IsMatch( emailAddress );
    }
	
	IEnumerator MakePayPalPayment(Result<string> purchaseResult, Result<bool> success)
	{
		float volumeReal, volumeInterpolated;
		bool solid;
		float price = CalculatePrice(out volumeReal, out volumeInterpolated, out solid);		
		
		// The price is worked out again here, so it matches the price sent to the server.
		payPalPayments.MakePayment(price, data.price.currencyBilling, "Custom toy");
		
		bool successPayPal;
		string failureDetails;
		// Polls once per frame until PayPal reports completion; the out argument fills
		// purchaseResult.
		while(!payPalPayments.IsComplete(out successPayPal, out failureDetails, out purchaseResult.val))
		{
			yield return null;
		}
		
		success.val = successPayPal;
		
		if(!successPayPal)
		{
			// The failure details are added only in debug builds.
			messageDialog.Show(MessageDialog.Type.Error, "Error", "PayPal payment was not successfull. Please try again." + (ServerController.debugBuild ? "\n\nDetails: " + failureDetails : string.Empty));
		}
	}
	
	public void ShowHelp()
	{
		Analytics.PurchaseHelp();
		
		// Shows the tutorial object.
		tutorial.SetActive(true);
	}
}
