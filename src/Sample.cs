/*
 * Shows a button that sets up the PayPal plugin and starts a 10.95 USD purchase, and logs each
 * payment outcome.
 */
using UnityEngine;
using PayPalForUnity;

public class Sample : MonoBehaviour {

	void OnGUI() {
		// GUI.Button returns true only for the click event, so setup and purchase run once per
		// click.
		if (GUI.Button(new Rect(10, 70, 500, 300), "Buy with PayPal")) 
		{
			string clientId = "YOUR CLIENT ID HERE";
			// These settings are assigned before Init is called.
			PayPal.environment = PayPal.Environment.NoNetwork;
			PayPal.hideCreditCardButton = false;
			PayPal.Init(clientId, "YOUR_PAYPAL_EMAIL@yourdomain.com");

			PayPal.Purchase("10.95", "USD", "Hipster t-shirt");
		}
	}

	public void PayPalPaymentDidComplete(string confirmation) {
		Debug.Log("PayPalPaymentDidComplete");
		Debug.Log(confirmation);
	}

	public void PayPalPaymentDidCancel() {
		Debug.Log("PayPalPaymentDidCancel");
	}

	public void PayPalPaymentNotProcessable() {
		Debug.Log("PayPalPaymentNotProcessable");
	}
}
