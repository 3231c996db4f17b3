/*
 * Base for screens: on enable it activates every listed child object and then runs the subclass
 * hook; on disable it only runs the hook.
 */
using UnityEngine;

public abstract class BaseScreen : MonoBehaviour
{
    public GameObject[] childObjects;

    protected abstract void OnEnableInternal();
    protected abstract void OnDisableInternal();

    private void OnEnable()
    {
        foreach(GameObject g in childObjects)
        {
            g.SetActive(true);
        }
        OnEnableInternal();
    }

    private void OnDisable()
    {
        OnDisableInternal();
    }
}
