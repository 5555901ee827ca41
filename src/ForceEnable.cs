using DG.Tweening;
using UnityEngine;

/// <summary>
/// 脚本不受节点关闭启用影响 这个组件的作用是让绕过其他节点
/// 在节点关闭打开的时候依然能保持脚本必须开启启用的状态
/// </summary>
public class ForceEnable : MonoBehaviour
{
    void Awake()
    {
        // This only takes effect when Awake runs, so it cannot turn the object back on once it has
        // been deactivated later.
        this.gameObject.SetActive(true);
    }
}
