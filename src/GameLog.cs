/*
 * Logs through Unity's console with a prefix naming the calling class, found by walking up the
 * call stack.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

/// <summary>
/// 输出日志并带有类名
/// </summary>
public static class GameLog
{
    /// <summary>
    /// 输出日志并带有类名
    /// </summary>
    /// <param name="str"></param>
    /// <param name="parameters"></param>
    public static void Info(string str, params object[] parameters)
    {
        UnityEngine.Debug.LogFormat(NameOfCallingClass() + " - " + str, parameters);
    }

    public static string NameOfCallingClass()
    {
        // When called through Info, frame 0 is this method and frame 1 is Info, so frame 2 is
        // Info's caller.
        int num = 2;
        string str;
        Type declaringType;
        do
        {
            MethodBase method = new StackFrame(num, false).GetMethod();
            declaringType = method.DeclaringType;
            if (declaringType == null)
            {
                // A frame whose method has no declaring type ends the search with the method's own
                // name.
                return method.Name;
            }
            num++;
            str = declaringType.Name;
        }
        while (declaringType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));
        return str;
    }
}
