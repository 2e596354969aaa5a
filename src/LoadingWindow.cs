/*
 * Gives static on/off control over a single loading overlay. Awake registers the instance, centres
 * it and hides it. Enable and Disable do nothing before Awake has run or after the object is
 * destroyed.
 */
using UnityEngine;

public class LoadingWindow : MonoBehaviour
{
    static LoadingWindow _instance;
    private void Awake()
    {
        _instance = this;
        transform.localPosition = Vector3.zero;
        Disable();
    }

    public static void Enable()
    {
        if(_instance == null)
            return;
        _instance.gameObject.SetActive(true);
    }

    public static void Disable()
    {
        if (_instance == null)
            return;
        _instance.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        _instance = null;
    }
}
