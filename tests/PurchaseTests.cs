// Order a 3D print of a model, and cancel an order.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class PurchaseTests
{
	// The toy of BrowseTests, saved, then Print 3D; the purchase screen on its first page.
	static Harness OpenPurchase(Harness h)
	{
		BrowseTests.BuildToy(h);
		// Back leaves the editor for the welcome strip, where Button1 of the first game is the
		// saved toy. The waits cover loading the model and switching to the purchase screen.
		h.Run("key Escape", "tap Strip/Game0/Button1", "wait 3", "tap ButtonPrint3D", "wait 3");
		Assert.Equal(GUIController.ScreenType.Purchase, h.App.scene.gui.GetCurrentScreen());
		return h;
	}

	/// <summary>
	/// Fills the contact page and then the address page, pressing Next after each, and ticks both
	/// agreements. This leaves the last page ready for ButtonPurchase, with the country left at its
	/// default.
	/// </summary>
	static void FillPages(Harness h)
	{
		h.Run("type E-mail/Input ann.lee@example.com", "type Name/Input Ann Lee", "tap ButtonNext", "wait 2");
		h.Run("type City/Input Berlin", "type Address/Input Main 1", "type Zip/Input 10115", "type Phone/Input 1234567", "tap ButtonNext", "wait 2");
		h.Run("tap AgreeTerms", "tap AgreePrivacy");
	}

	static Purchase Record(Harness h)
	{
		// The purchase is found through the user id the app keeps in PlayerPrefs. Single throws if
		// this user has no purchase or more than one, so each test may open only one.
		string ruid = PlayerPrefs.GetString("ServerController.UserId");
		return Harness.Server.Purchases.Values.Single(p => p.OwnerRuid == ruid);
	}

	[Fact]
	public void SizePagesAndUnpaidPaymentOrderNothing()
	{
		using (Harness h = OpenPurchase(new Harness()))
		{
			string show = h.Show();
			// The smallest size is 4 cm, shown on both the ruler and the size label.
			Assert.Contains("RulerLabel(Clone)#0: \"4cm\"", show);
			Assert.Contains("LabelSize: \"4.0 cm\"", show);
			// Halfway along the slider gives 13 cm at $36. The units button switches to inches: 13
			// / 2.54 ≈ 5.1.
			h.Run("slide SizeSlider 0.5", "wait 1");
			show = h.Show();
			Assert.Contains("LabelSize: \"13.0 cm\"", show);
			Assert.Contains("LabelPrice: \"$36\"", show);
			h.Run("tap ButtonUnits", "wait 1");
			Assert.Contains("LabelSize: \"5.1 in\"", h.Show());
			// The second units tap returns to centimetres. An address with a double @ keeps the
			// page open and paints its label red, and nothing has been saved yet.
			h.Run("tap ButtonUnits", "type E-mail/Input ann@@x", "tap ButtonNext", "wait 1");
			Assert.Contains("PageLogin/E-mail: \"E-mail\" RGBA(1.000, 0.000, 0.000, 1.000)", h.Show());
			Assert.Equal(0, Record(h).Saves);

			// A valid page is stored in the purchase record when Next is pressed.
			h.Run("type E-mail/Input ann.lee@example.com", "type Name/Input Ann Lee", "tap ButtonNext", "wait 2");
			Assert.Equal("ann.lee@example.com", Record(h).Fields["email"]);
			// Picking a country sets the matching phone code.
			h.Run("select Country/Popup Germany", "wait 1");
			Assert.Contains("PhoneCode: \"+49\"", h.Show());
			h.Run("select Country/Popup United States", "type City/Input Austin", "type Address/Input Main 1", "type Zip/Input 73301", "type Phone/Input 1234567", "tap ButtonNext", "wait 2");
			Assert.Equal("Austin", Record(h).Fields["city"]);
			// The total of $41 is $5 above the $36 shown for the chosen size.
			Assert.Contains("PriceTotal: \"$41\"", h.Show());
			// Purchase is refused until both agreements are ticked, and the terms are named first.
			h.Run("tap ButtonPurchase", "wait 1");
			Assert.Contains("\"Please accept 'Terms of Service'\"", h.Show());
			h.Run("tap MessageDialog/ButtonOK", "tap ButtonTerms", "wait 2");
			Assert.Contains("AgreementDialog/ScrollView/Label_0: \"Terms of Service", h.Show());
			// No paid payment is set up for this run, so the payment fails. The purchase is
			// neither executed nor turned into an order.
			h.Run("tap AgreementDialog/ButtonClose", "tap AgreeTerms", "tap AgreePrivacy", "tap ButtonPurchase", "wait 3");
			Assert.Contains("\"PayPal payment was not successfull. Please try again.\"", h.Show());
			Assert.False(Record(h).Executed);
			Assert.DoesNotContain(Harness.Server.Orders, o => o.PurchaseId == Record(h).Id);
		}
	}

	// On a device whose locale writes a decimal comma, so the numbers must reach the server in its
	// format.
	[Fact]
	public void PaidPaymentExecutesTheOrderAndBrowseShowsItOrdered()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The culture is switched to German for this test and restored in finally, so other tests
		// keep their own culture even when an assertion throws.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
		using (Harness h = OpenPurchase(new Harness()))
		{
			FillPages(h);
			// The payment id is built from the data directory so that each harness gets its own
			// id. Both the device side and the server mark it paid before Purchase is tapped.
			AndroidSide.PayPalWrapper.SetPaid("PAY-" + h.DataDir.GetHashCode());
			Harness.Server.MarkPaymentPaid("PAY-" + h.DataDir.GetHashCode());
			h.Run("tap ButtonPurchase", "wait 4");
			Assert.True(Record(h).Executed);
			Assert.Equal(GUIController.ScreenType.Browse, h.App.scene.gui.GetCurrentScreen());
			string show = h.Show();
			// After ordering, the model's entry in the browse list reads Ordered and its edit
			// button shows the 3D view sprite.
			Assert.Contains("Model(Clone)#1/LabelStatus: \"Ordered\"", show);
			Assert.Contains("Model(Clone)#1/Button1EditModel: sprite ButtonView3D", show);
		}
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void CancelNeedsAReasonAndRecordsItThenReturns()
	{
		using (Harness h = OpenPurchase(new Harness()))
		{
			// Back on the purchase screen opens the cancel dialog. OK with no reason ticked paints
			// the first reason red.
			h.Run("key Escape", "wait 1", "tap PurchaseCancelDialog/ButtonOK", "wait 1");
			Assert.Contains("Checkbox(Clone)#0/Label: \"Too expensive\" RGBA(1.000, 0.000, 0.000, 1.000)", h.Show());
			// Ticking the last reason makes its text field required, so OK without text paints
			// that label red.
			h.Run("tap CheckboxLast", "tap PurchaseCancelDialog/ButtonOK", "wait 1");
			Assert.Contains("CheckboxLast/Label: \"Other reason\" RGBA(1.000, 0.000, 0.000, 1.000)", h.Show());
			h.Run("type OtherReason/Input Changed my mind", "tap PurchaseCancelDialog/ButtonOK", "wait 3");
			CancelRecord c = Harness.Server.Cancels.Last();
			Assert.Equal(Record(h).Id, c.PurchaseId);
			// The record points at this user's purchase. The typed-reason path records cancel id 3
			// at step 1, while skipping from the browse button below records id 1 with reason
			// "skip".
			Assert.Equal(3, c.CancelId);
			Assert.Equal(1, c.Step);
			Assert.Equal("Changed my mind", c.Reason);
			Assert.Equal(GUIController.ScreenType.Edit, h.App.scene.gui.GetCurrentScreen());

			// Leaving the purchase screen through the sidebar's Browse also asks for a reason.
			// Skip records that and goes on to Browse.
			h.Run("tap ButtonPrint3D", "wait 3", "tap ButtonShowSidebar", "wait 1", "tap ButtonBrowse", "wait 1", "tap PurchaseCancelDialog/ButtonSkip", "wait 3");
			c = Harness.Server.Cancels.Last();
			Assert.Equal(1, c.CancelId);
			Assert.Equal("skip", c.Reason);
			Assert.Equal(GUIController.ScreenType.Browse, h.App.scene.gui.GetCurrentScreen());
		}
	}
}
