/*
 * Opens the purchase screen's agreement of the configured type when clicked.
 */
using UnityEngine;

public class ButtonOpenAgreement : MonoBehaviour
{
    public PurchaseScreen purchaseScreen;
    public PurchaseScreen.AgreementType type;

    private void OnClick()
    {
        purchaseScreen.OpenAgreement(type);
    }
}
