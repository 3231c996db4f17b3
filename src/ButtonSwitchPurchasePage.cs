/*
 * Switches the purchase screen to the configured page when clicked.
 */
using UnityEngine;

public class ButtonSwitchPurchasePage : MonoBehaviour
{
    public PurchaseScreen purchaseScreen;
    public int page;

    private void OnClick()
    {
        purchaseScreen.SetPage(page, true);
    }
}
