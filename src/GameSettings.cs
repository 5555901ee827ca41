/*
 * A ScriptableObject asset holding version numbers, server addresses, scene names, Addressable
 * labels and quality colors. GameManager reads it through its static Settings field for the auth
 * request and for scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "data", menuName = "ScriptableObjects/GameSettings", order = 1)]
public class GameSettings : ScriptableObject
{
    /// <summary>
    /// These three numbers are sent in the auth request and joined by ToVersionString.
    /// </summary>
    public int AppVersion;
    public int ClientVersion;
    public int AssetVersion;

    public String AndroidDownloadUrl;
    public String IOSDownloadUrl;
    public String ApiServer;
    public String DebugApiServer;

    public String Server1;

    public String HomeSceneName;
    /// <summary>
    /// Used by GameManager both to load the level and to test whether it is already the active
    /// scene.
    /// </summary>
    public String LevelSceneName;
    public String CreateCharacterSceneName;

    public String ExcelZipName;

    // 表格生成路径
    public List<String> ExcelList;

    // Addressable Labels
    public List<String> AddressableLabels;
    public String Level0_UI_Label;
    public String Level1_UI_Label;
    public String Level2_UI_Label;
    public String Level3_UI_Label;
    public String Level3_Shrink_UI_Label;

    public String Level0_Graph_Label;
    public String Level1_Graph_Label;
    public String Level2_Graph_Label;

    public Color 品质1;
    public Color 品质2;
    public Color 品质3;
    public Color 品质4;
    public Color 品质5;


    /// <summary>
    /// For example, 1, 2 and 30 give "1.2.30"; no padding is applied.
    /// </summary>
    public String ToVersionString()
    {
        return AppVersion + "." + ClientVersion + "." + AssetVersion;
    }
}
