/*
 * An empty MonoBehaviour whose constructor does nothing.
 */
using UnityEngine;



public class UiManager : MonoBehaviour
{
    public UiManager()
    {
        
    }
}
