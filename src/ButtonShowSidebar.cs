/*
 * Calls Sidebar.Show with the configured flag, which defaults to showing.
 */
using UnityEngine;

public class ButtonShowSidebar : MonoBehaviour {

    public Sidebar sidebar;
    public bool show = true;

    public void OnClick()
    {
        sidebar.Show(show);
    }
}
