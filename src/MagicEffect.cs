/*
 * Starts a coroutine in Start that destroys the effect's GameObject after _销毁延时 seconds, 2 by
 * default.
 */
using System.Collections;
using Hope.Common;
using UnityEngine;

/// <summary>
/// 技能特效脚本
/// </summary>
public class MagicEffect : MonoBehaviour
{
    //触发伤害延时
    public float _触发伤害延时 = 1.5f;
    //效果销毁延时
    public float _销毁延时 = 2f;

    private void Start()
    {
        StartCoroutine(AutoDestroy());
    }

    private IEnumerator AutoDestroy()
    {
        yield return new WaitForSeconds(_销毁延时);
        Object.Destroy(gameObject);
    }
}
