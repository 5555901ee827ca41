/*
 * Static helpers: a typed reader for the byte-keyed parameter dictionaries that network replies
 * carry, plus formatting of money amounts and durations. The three money colors are parsed once in
 * the static constructor before first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameUtils
{
    public static Color 百万颜色;
    public static Color 千万颜色;
    public static Color 亿级颜色;

    static GameUtils()
    {
        ColorUtility.TryParseHtmlString("#00ff00", out 百万颜色);
        ColorUtility.TryParseHtmlString("#3300ff", out 千万颜色);
        ColorUtility.TryParseHtmlString("#ff0000", out 亿级颜色);
    }

    /// <summary>
    /// Returns false with the default value when the key is missing or the cast fails. The cast
    /// unboxes directly, so a boxed int read as long fails.
    /// </summary>
    public static bool TryReadDic<T1>(this Dictionary<byte, object> dic,byte key,out T1 v)
    {
        v = default;
        try
        {
            if (dic.TryGetValue(key, out var val))
            {
                v = (T1)val;
                return true;
            }
        }
        catch (Exception e)
        {
            Debug.LogFormat("读取Dic失败. key={0},ValueType={1},{2}", key, dic[key]?.GetType(),e.Message);
        }

        return false;
    }


    public static bool IsOdd(int num)
    {
        return (num % 2) != 0;
    }

    public static void FormatMoney(long money, out string str, out Color color)
    {
        str = money.ToString("N0");
        color = Color.white;
        // Example: 2500000 gives "2,500,000" in the current culture's grouping and 百万颜色; amounts
        // below 1000000 stay white.
        if (money >= 1000000 && money <= 9999999)
        {
            color = GameUtils.百万颜色;
        }
        else if (money >= 10000000 && money <= 99999999)
        {
            color = GameUtils.千万颜色;
        }
        else if (money >= 100000000 && money <= 999999999999)
        {
            color = GameUtils.亿级颜色;
        }
    }

    public static string SecondFormat(int second)
    {
        if (second <= 0)
        {
            return "00:00:00";
        }
        var ts = TimeSpan.FromSeconds(second);
        string str = "";
        // Example: 90061 seconds gives "1天01:01:01"; under one day only hh:mm:ss is returned.
        if (second >= 86400)
        {
            str = str + ts.ToString("%d") + "天";
        }
        str += ts.ToString(@"hh\:mm\:ss");
        return str;
    }

}
