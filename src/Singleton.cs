using UnityEngine;

/// <summary>
/// Scene singleton: the last instance to wake becomes Instance.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T Instance;

    protected virtual void Awake()
    {
        Instance = (T)this;
    }
}
