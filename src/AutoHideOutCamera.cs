/*
 * Logs when any camera starts or stops rendering this object.
 */
using UnityEngine;

public class AutoHideOutCamera : MonoBehaviour
{
    public void OnBecameVisible()
    {
        Debug.LogFormat("---我来了" + gameObject.name);
    }

    public void OnBecameInvisible()
    {
        Debug.LogFormat("---我走了");
    }
}
