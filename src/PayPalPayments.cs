using UnityEngine;

public class PayPalPayments : MonoBehaviour {

	private bool paymentInProgress = false;
	private string pruchaseError = null;
	private string purchaseId = null;

	private void Start() {
		Debug.Log("Preparing PayPal");
#if UNITY_ANDROID
		AndroidJavaClass ajc = new AndroidJavaClass("com.telrodex.PayPalWrapper");
		ajc.CallStatic("init", ServerController.debugBuild,
		               ServerController.debugBuild ?
		               "YOUR_PAYPAL_SANDBOX_CLIENT_ID" :
		               "YOUR_PAYPAL_LIVE_CLIENT_ID");
#endif
	}
	
	public bool IsComplete(out bool success_, out string failureDetails_, out string purchaseResult_) {
		success_ = pruchaseError == null;
		failureDetails_ = pruchaseError;
		purchaseResult_ = purchaseId;
		if (!paymentInProgress) {
			Debug.Log("Is complete: " + purchaseId);
		}
		return !paymentInProgress;
	}
	
	public void MakePayment(float price, string currecy, string itemName) {
		pruchaseError = "In progress";
		purchaseId = null;
		if (paymentInProgress) {
			Debug.LogError("Payment is already in progress!");
			return;
		}
		paymentInProgress = true;
		
#if UNITY_ANDROID
		Debug.Log("Making PayPal payment");
		AndroidJavaClass ajc = new AndroidJavaClass("com.telrodex.PayPalWrapper");
		ajc.CallStatic("createPayment", price.ToString(), currecy, "Custom toy");
		Debug.Log("Making PayPal payment. Done.");
#endif
	}
	
	public void PayPalPaymentDidComplete(string confirmation) {
		Debug.Log("PayPalPaymentDidComplete");
		purchaseId = confirmation;
		pruchaseError = null;
		paymentInProgress = false;
	}
	
	public void PayPalPaymentDidCancel() {
		pruchaseError = "Payment was canceled!";
		paymentInProgress = false;
	}
	
	public void PayPalPaymentNotProcessable() {
		pruchaseError = "Payment was not processed!";
		paymentInProgress = false;
	}
	
	void OnApplicationPause(bool pause) {
		if (!pause && paymentInProgress) {
			Debug.Log("Payment complete");
#if UNITY_ANDROID
			AndroidJavaClass ajc = new AndroidJavaClass("com.telrodex.PayPalWrapper");
			pruchaseError = ajc.CallStatic<string>("getPurchaseError");
			purchaseId = ajc.CallStatic<string>("getPurchaseId");
#endif
			paymentInProgress = false;
		}
	}
}
