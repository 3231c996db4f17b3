// The start's scene, purchase part: the purchase screen with its pages, size slider and ruler,
// agreements and help, and its cancel dialog.
using System.IO;
using UnityEngine;

namespace Player
{
	public partial class Scene
	{
		void BuildPurchase()
		{
			// The purchase screen starts hidden under UI Root at depth 10, under the cancel dialog
			// at 70. Its dialog allows the menu button.
			GameObject go = Obj(uiRoot, "Purchase", false);
			PurchaseScreen p = go.AddComponent<PurchaseScreen>();
			p.childObjects = new GameObject[0];
			p.serverController = server;
			p.guiController = gui;
			p.messageDialog = message;
			p.loginController = login;
			p.sidebar = sidebar;
			p.modelRoot = modelEditor.modelRoot;
			// A hidden root camera at the same pose as ModelCamera that draws only the Model
			// layer.
			GameObject cam = Obj(null, "PurchaseCamera", new Vector3(0, 6, -16), false);
			p.modelViewCamera = cam.AddComponent<Camera>();
			p.modelViewCamera.cullingMask = 1 << LayerMask.NameToLayer("Model");
			p.modelView = Tex(go, "ModelView");
			p.modelView.width = 600;
			p.modelView.height = 600;
			// Both files are read while the scene is built, so a missing file stops the build.
			p.textAssetCountries = DataFile("countries");
			p.textAssetStates = DataFile("states");
			MakeDialog(go, 10, p, "OnPressBack", true);
			gui.purchaseScreen = p;

			GameObject progressGo = Obj(go, "Progress", new Vector3(0, 650, 0));
			p.progress = progressGo.AddComponent<PurchaseProgress>();
			// One tappable step is built per name, with its index as the page to switch to. Only
			// the steps before the last get a Line, so Page0 and Page1 have one and Page2 does
			// not.
			string[] names = { "Login", "Delivery", "Payment" };
			p.progress.pages = new PurchaseProgress.Page[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				GameObject page = Tappable(progressGo, "Page" + i);
				ButtonSwitchPurchasePage b = page.AddComponent<ButtonSwitchPurchasePage>();
				b.purchaseScreen = p;
				b.page = i;
				p.progress.pages[i] = new PurchaseProgress.Page();
				p.progress.pages[i].label = Label(page, "Label", names[i]);
				p.progress.pages[i].foregroundSprite = Sprite(page, "Foreground", "PurchaseProgressForeground");
				if (i < names.Length - 1) p.progress.pages[i].foregroundLine = Sprite(page, "Line", "PurchaseProgressLine").gameObject;
			}

			GameObject size = Obj(go, "Size", new Vector3(0, -500, 0));
			GameObject slider = Obj(size, "SizeSlider");
			// The slider is 800 wide and tappable, and each change calls OnSizeSliderChange.
			slider.AddComponent<UISprite>().width = 800;
			slider.AddComponent<BoxCollider>();
			p.sliderSize = slider.AddComponent<SizeSlider>();
			p.sliderSize.onChange.Add(new EventDelegate(p, "OnSizeSliderChange"));
			p.labelSize = Label(size, "LabelSize", string.Empty);
			p.labelPrice = Label(size, "LabelPrice", string.Empty);
			p.rullerLabel = Label(slider, "RulerLabel", string.Empty).gameObject;
			p.rullerTicker = Sprite(slider, "RulerTicker", "RulerTicker").gameObject;
			Button(size, "ButtonUnits", p, "ChangeUnits");

			// The indices of pages match the step indices: 0 Login, 1 Delivery, 2 Payment.
			p.pages = new GameObject[3];
			GameObject loginPage = p.pages[0] = Obj(go, "PageLogin", false);
			GameObject signedIn = Label(loginPage, "SignedInAs", "Signed in as").gameObject;
			p.fieldReadonlyEmail = Label(signedIn, "Email", string.Empty);
			p.fieldEmail = Field(loginPage, "E-mail");
			p.fieldNameLogin = Field(loginPage, "Name");

			GameObject delivery = p.pages[1] = Obj(go, "PageDelivery", false);
			p.fieldCountry = Popup(delivery, "Country");
			p.fieldCountry.onChange.Add(new EventDelegate(p, "OnCountryChange"));
			p.fieldState = Popup(delivery, "State");
			// The parent of the State popup is the State label, so the hidden inactive popup sits
			// beside it.
			p.fieldStateInactive = Obj(p.fieldState.transform.parent.gameObject, "PopupInactive", false).AddComponent<UIPopupList>();
			p.fieldCity = Field(delivery, "City");
			p.fieldAddress = Field(delivery, "Address");
			p.fieldZip = Field(delivery, "Zip");
			p.fieldPhoneExtension = Label(delivery, "PhoneCode", string.Empty);
			p.fieldPhone = Field(delivery, "Phone");

			GameObject payment = p.pages[2] = Obj(go, "PagePayment", false);
			p.billingPaypal = Obj(payment, "PayPal");
			p.labelPriceModel = Label(p.billingPaypal, "PriceModel", string.Empty);
			p.labelPriceShipping = Label(p.billingPaypal, "PriceShipping", string.Empty);
			p.labelPriceTotal = Label(p.billingPaypal, "PriceTotal", string.Empty);
			p.fieldAgreementTerms = Toggle(p.billingPaypal, "AgreeTerms");
			p.fieldAgreementPrivacy = Toggle(p.billingPaypal, "AgreePrivacy");
			Tappable(p.billingPaypal, "ButtonTerms").AddComponent<ButtonOpenAgreement>().purchaseScreen = p;
			// Terms keeps the default agreement type, and only Privacy sets its own.
			ButtonOpenAgreement privacy = Tappable(p.billingPaypal, "ButtonPrivacy").AddComponent<ButtonOpenAgreement>();
			privacy.purchaseScreen = p;
			privacy.type = PurchaseScreen.AgreementType.Privacy;
			p.billingStripe = Obj(payment, "Card");
			p.fieldName = Field(p.billingStripe, "CardName");
			p.fieldCreditCard = Field(p.billingStripe, "CardNumber");
			p.fieldCCV = Field(p.billingStripe, "CCV");
			p.fieldYear = Popup(p.billingStripe, "Year");
			p.fieldMonth = Popup(p.billingStripe, "Month");

			// Next and Purchase both call NextPage, and only their sprites are kept.
			p.buttonNext = Button(go, "ButtonNext", p, "NextPage").GetComponent<UISprite>();
			p.buttonPurchase = Button(go, "ButtonPurchase", p, "NextPage").GetComponent<UISprite>();
			p.buttonBack = Button(go, "ButtonBack", p, "PrevPage");
			Button(go, "ButtonHelp", p, "ShowHelp");
			Button(go, "ButtonCancel", p, "CancelPurchase");
			p.tutorial = Obj(go, "Help", false);
			Label(p.tutorial, "Text", "Slide to choose the size, fill in each page and press Next.");
			// Close hides the help panel through ButtonDeactivateGO.
			Tappable(p.tutorial, "ButtonClose").AddComponent<ButtonDeactivateGO>().target = p.tutorial;

			p.agreementDialog = Obj(go, "AgreementDialog", false);
			p.agreementTitle = Label(p.agreementDialog, "Title", string.Empty);
			GameObject scroll = ScrollView(p.agreementDialog, "ScrollView").gameObject;
			p.agreementText = Label(scroll, "Text", string.Empty);
			// The collider makes the agreement text hittable inside its scroll view.
			p.agreementText.gameObject.AddComponent<BoxCollider>();
			Tappable(p.agreementDialog, "ButtonClose").AddComponent<ButtonDeactivateGO>().target = p.agreementDialog;

			BuildPurchaseCancel(p);
		}

		/// <summary>
		/// The cancel dialog is a separate hidden object under UI Root at depth 70; pressing back
		/// runs CancelDialog, the same as its Cancel button.
		/// </summary>
		void BuildPurchaseCancel(PurchaseScreen p)
		{
			GameObject go = Obj(uiRoot, "PurchaseCancelDialog", false);
			PurchaseCancelDialog d = go.AddComponent<PurchaseCancelDialog>();
			d.navigationController = nav;
			d.serverController = server;
			d.mainText = Label(go, "MainText", "Why do you cancel the order?").transform;
			d.checkbox = CancelReason(go, d, "Checkbox").gameObject;
			d.checkboxLast = CancelReason(go, d, "CheckboxLast");
			// Finds the Label child that CancelReason adds to every reason toggle.
			d.checkboxLastLabel = d.checkboxLast.transform.Find("Label").GetComponent<UILabel>();
			d.inputOtherReason = Field(go, "OtherReason");
			Button(go, "ButtonOK", d, "CloseDialog");
			Button(go, "ButtonSkip", d, "SkipDialog");
			Button(go, "ButtonCancel", d, "CancelDialog");
			MakeDialog(go, 70, d, "CancelDialog");
			p.purchaseCancelDialog = d;
		}

		UIToggle CancelReason(GameObject parent, PurchaseCancelDialog d, string name)
		{
			UIToggle t = Toggle(parent, name);
			// Group 1 puts all reason toggles in one exclusive group, and every change calls
			// ClickToggle.
			t.group = 1;
			t.onChange.Add(new EventDelegate(d, "ClickToggle"));
			Label(t.gameObject, "Label", string.Empty);
			return t;
		}

		// An input inside a parent whose label names it (the app colours that label).
		static UIInput Field(GameObject parent, string name)
		{
			// The label is named and titled with the field's name and holds an Input child with a
			// collider, so a path such as "PageDelivery/City/Input" reaches the input.
			GameObject label = Label(parent, name, name).gameObject;
			GameObject input = Obj(label, "Input");
			input.AddComponent<BoxCollider>();
			return input.AddComponent<UIInput>();
		}

		static UIPopupList Popup(GameObject parent, string name)
		{
			GameObject label = Label(parent, name, name).gameObject;
			GameObject popup = Obj(label, "Popup");
			popup.AddComponent<BoxCollider>();
			return popup.AddComponent<UIPopupList>();
		}

		static UIToggle Toggle(GameObject parent, string name)
		{
			// A tappable sprite with a collider, whose UIToggle holds the on/off state that show
			// prints.
			GameObject go = Tappable(parent, name);
			return go.AddComponent<UIToggle>();
		}

		// A text data file that ships with the app's code (src/Data).
		static TextAsset DataFile(string name)
		{
			TextAsset t = new TextAsset();
			t.name = name;
			// Reads Data/<name>.txt under the application's base directory; ReadAllText throws if
			// the file is missing.
			t.text = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Data", name + ".txt"));
			return t;
		}
	}
}
