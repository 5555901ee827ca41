/*
 * Destroys its own GameObject Duration seconds after Start, so a spawned effect removes itself.
 */
using System.Collections;
using UnityEngine;

public class BattleMagic : MonoBehaviour
{
    public float Duration = 0.5f; // 动画持续时间
    
    void Start()
    {
        StartCoroutine(AutoDestroy());
    }

    IEnumerator AutoDestroy()
    {
        yield return new WaitForSeconds(Duration);
        Destroy(gameObject);
    }
}
