using UnityEngine;

/// <summary>
/// 角色模型包
/// 包含角色的手机BOX 模型 模型动画 脚底接触检测
/// </summary>
public class CharacterModelBox : MonoBehaviour
{
    /// <summary>
    /// 手机的游戏世界对象
    /// </summary>
    public Transform Header;

    /// <summary>
    /// 游戏世界对象的脚
    /// </summary>
    public Transform Footer;

    public CharacterModel Model;
    public FooterTrigger FooterTrigger;

    /// <summary>
    /// This is filled from the children in Awake, which replaces any value set in the inspector.
    /// </summary>
    public SkinnedMeshRenderer[] MeshRenderers;

    private void Awake()
    {
        MeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
    }
}
