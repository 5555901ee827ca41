/*
 * An asset holding three version numbers and a publish type; ToVersionString joins the numbers
 * with dots, so 1, 4 and 12 give "1.4.12".
 */
using UnityEngine;

[CreateAssetMenu(fileName = "data", menuName = "ScriptableObjects/LocalGameSettings", order = 1)]
public class LocalGameSettings : ScriptableObject
{
    public int AppVersion;
    public int ClientVersion;
    public int AssetVersion;

    public PublishType 发布类型;
    
    public string ToVersionString()
    {
        return AppVersion + "." + ClientVersion + "." + AssetVersion;
    }

    public enum PublishType : byte
    {
        官方版 =0,//官网下载原包
        渠道版 =1 //中国独立游戏
    }
}
