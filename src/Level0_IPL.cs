/*
 * Startup behaviour that keeps the device screen from sleeping and stops every Soundy sound when
 * the scene starts; it also declares a native entry point bound through "__Internal".
 */
using Doozy.Engine;
using Doozy.Engine.Soundy;
using Peppermint.DataBinding;
using System.Runtime.InteropServices;
using UnityEngine;

public class Level0_IPL : BindableMonoBehaviour
{
    [DllImport("__Internal")]
    private static extern void outputAppendString(string str1, string str2);

    private void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SoundyManager.StopAllSounds();
    }

    private void callback(string resultStr)
    {
        Debug.LogFormat("result string = {0}", resultStr);
    }
}
