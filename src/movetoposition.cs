using UnityEngine;

/// <summary>
/// Snaps this object onto the target every frame; target must be assigned.
/// </summary>
public class movetoposition : MonoBehaviour
{
    public GameObject target;

    // Use this for initialization
    void Start()
    {
        GameLog.Info("target position is " + target.transform.position);
    }

    // Update is called once per frame
    void Update()
    {
        gameObject.transform.position = target.transform.position;
    }
}
