/*
 * Shows the count on the label and hides the badge when the count is zero or below.
 */
using UnityEngine;

public class PushNotificationCounter : MonoBehaviour
{
    public UILabel label;

    public void SetCount(int count)
    {
        label.text = count.ToString();
        gameObject.SetActive(count > 0);
    }
}
