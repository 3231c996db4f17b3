using System;
using UnityEngine;

namespace PayPalForUnity
{
	public class PayPal
	{
		private static bool initialized = false;

		/// <summary>
		/// Write-only; the assigned value is discarded.
		/// </summary>
		public static PayPal.Environment environment {
			set {
			}
		}
		
		public static bool hideCreditCardButton {
			get;
			set;
		}
		
		public static string languageOrLocale {
			get;
			set;
		}
		
		public static bool disableBlurWhenBackgrounding {
			get;
			set;
		}
		public static void Init(string clientId, string sandboxId)
		{
			// Ids are ignored; only this flag changes.
			initialized = true;
		}
		
		public static void Purchase(string amount, string currency, string description)

		{
			// After Init, the purchase goes to PayPal's screen; its outcome comes back as a
			// PayPalPaymentDidComplete or PayPalPaymentDidCancel message.
			if (!initialized)
			{
				Debug.Log("A call to PayPal.Init() is required before making a purchase!");
				return;
			}
#if UNITY_ANDROID
			new AndroidJavaClass("com.telrodex.PayPalWrapper").CallStatic("createPayment", amount, currency, description);
#endif
		}
		
		public enum Environment
		{
			NoNetwork,
			Sandbox,
			Production,
		}
	}
}
