/*
 * Logs a contacts menu analytics event, then opens the contacts web page.
 */
using UnityEngine;

public class ButtonOpenContactsURL : MonoBehaviour
{
    private void OnClick()
    {
        Analytics.MenuContacts();
        Application.OpenURL("http://www.figurine-shop.example/#contacts");
    }
}
