using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers with the navigation controller at Start and runs onPressBack when back is pressed.
/// </summary>
public class Dialog : MonoBehaviour
{
    public NavigationController navigationController;
    public UIPanel panelDepth;

    [HideInInspector]
    public bool dialogShown = true;
    private int depth;

    [HideInInspector]
    public List<EventDelegate> onPressBack = new List<EventDelegate>();

    // Determines if the back menu entry should be enabled
    public bool allowMenuButton;

    public bool IsShown()
    {
        // Hidden when dialogShown is false, even if the object is active, or when a parent is
        // inactive.
        return gameObject.activeInHierarchy && dialogShown;
    }

    public int GetDepth()
    {
        return depth;
    }

    void Start()
    {
        // Depth is read once at Start, so later panel depth changes are not seen.
        depth = (panelDepth != null? panelDepth : GetComponent<UIPanel>()).depth;
        navigationController.RegisterDialog(this);
    }

    public void OnPressBack()
    {
        if (onPressBack.Count == 0) {
            Debug.LogError("No onPressBack events are registered");
            return;
        }
        // Only the first delegate is checked, to avoid calling back into this same dialog.
        if (onPressBack[0].target == this) {
            Debug.LogError("Can not call back on self");
            return;
        }
        EventDelegate.Execute(onPressBack);
    }
}
