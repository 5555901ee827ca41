using UnityEngine;

/// <summary>
/// Trigger at a model's feet; CanTriggerEnter2D tells whether it reacts to 2D trigger entries.
/// </summary>
public class FooterTrigger : MonoBehaviour
{
    public bool CanTriggerEnter2D;
}
