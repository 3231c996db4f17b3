/*
 * Hides the assigned target object by deactivating it when the button is clicked.
 */
using UnityEngine;

public class ButtonDeactivateGO : MonoBehaviour
{
    public GameObject target;

    public void OnClick()
    {
	target.SetActive(false);
    }
}
