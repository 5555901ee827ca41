/*
 * Destroys its own GameObject DestroyTime seconds after Start, two by default, using a coroutine
 * started in Start.
 */
using System.Collections;
using UnityEngine;

public class BattleEffect : MonoBehaviour
{
    public float TrigerTime = 0.1f;
    public float DestroyTime = 2f;

    void Start()
    {
        StartCoroutine(DestorySelf());
    }

    IEnumerator DestorySelf()
    {
        yield return new WaitForSeconds(DestroyTime);
        
        Destroy(gameObject);
        

    }
}
