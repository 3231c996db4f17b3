using UnityEngine;
using System.Collections.Generic;

public class PurchaseData
{
	[System.Serializable]
	public class PriceRange
	{
		/// <summary>
		/// Price per unit of volume together with the largest dimension this rate covers.
		/// </summary>
		public float volumePrice;					// Volume price in centimeters
		public float maxDimension;					// Maximum dimension
	}
	
	[System.Serializable]
	public class Price
	{
		public float deliveryPrice;					// Delivery price
		public float fixedPrice;					// Fixed model price
		public float volumePrice;					// Volume price in selected measurement units
		
		/// <summary>
		/// Shown before the amount, as currencyPostfix is shown after it.
		/// </summary>
		public string currencyPrefix;
		public string currencyPostfix;				// Currency postfix - e.g. $, Eur, etc...
		public string currencyBilling;				// Currency code for billing

	};

	[System.Serializable]
	public class Delivery
	{
		public string country;						// Country
		public string state;						// State
		public string city;							// City
		public string address;						// Address and number
		public string zip;							// Zip code
		public string phoneExtension;				// Phone extension
		public string phone;						// Phone
	};

	[System.Serializable]
	public class CreditCard
	{
		public string name;							// Name on credit card
		public string number;						// Number
		public string ccv;							// ccv
		public int year;							// Valid year
		public int month;							// Valid month
	};

	[System.Serializable]
	public class CancelReason
	{
		public int id;
		public string text;
	};

	public string id;									// SKU
	/// <summary>
	/// Longest bounding-box axis, in the unit chosen by defaultUnitCm.
	/// </summary>
	public float modelSize;								// Model dimension, longest bounding box axis
	public string agreementTerms;						// Agreement to terms url
	
	public string agreementPrivacy;						// Agreement to privacy url

	public bool defaultUnitCm = true;					// Default measurements unit - true for centimeters, false for inches
	
	public Price price = new Price ();					// Price
	public Delivery delivery = new Delivery ();			// Delivery
	/// <summary>
	/// Card details, including number and ccv, are held here as plain strings.
	/// </summary>
	public CreditCard creditCard = new CreditCard ();	// Credit card

	public List<CancelReason> cancelReasons = new List<CancelReason> ();	// Cancel reasons
}
