// Stand-in for the app's Java billing plugin com.telrodex.PayPalWrapper (PayPal's payment screen),
// reached through AndroidJavaClass by PayPalPayments and by the PayPalForUnity facade. A payment
// opens PayPal's screen: the app pauses, and resumes next frame when the screen closes. The payment
// is unpaid (an error, no id) unless a test's own call to SetPaid made it paid; nothing else does.
// On closing, the screen's outcome also reaches the behaviours that take PayPal's messages
// (PayPalPaymentDidComplete with the payment id, or PayPalPaymentDidCancel).
using UnityEngine;

namespace AndroidSide
{
	[JavaClass("com.telrodex.PayPalWrapper")]
	public static class PayPalWrapper
	{
		static string paidId, error, id;

		// Test hook: the next payment made is paid, with this PayPal payment id.
		public static void SetPaid(string paymentId) { paidId = paymentId; }

		// The client id only matters to PayPal's servers.
		public static void init(bool sandbox, string clientId) { }

		public static void createPayment(string amount, string currency, string description)
		{
			Debug.Log("PayPal: paying " + amount + " " + currency + " for " + description);
			id = paidId;
			paidId = null;
			error = id == null ? "The PayPal payment was canceled." : null;
			EngineHost.Pause(true);
			EngineHost.Later(() =>
			{
				EngineHost.Pause(false);
				foreach (GameObject go in EngineHost.LiveObjects())
					if (id != null) go.SendMessage("PayPalPaymentDidComplete", id);
					else go.SendMessage("PayPalPaymentDidCancel");
			});
		}

		public static string getPurchaseError() { return error; }
		public static string getPurchaseId() { return id; }
	}
}
