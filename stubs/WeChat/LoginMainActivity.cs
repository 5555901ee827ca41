// Stand-in for the WeChat sign-in service behind the game's Android login activity (sign-in stand-in).
using System;
using System.Reflection;
using UnityEngine;

namespace WeChat
{
    /// <summary>
    /// The activity asks WeChat to sign the player in and hands the authorization code back to the
    /// game object "LoginController" (OnAgreeLogin), as UnityPlayer.UnitySendMessage does. Plain:
    /// the player agrees at once and each sign-in gets a fresh code, on the next frame.
    /// </summary>
    internal static class LoginMainActivity
    {
        internal static bool TryCall(string className, string methodName)
        {
            if (className != "com.dalravan.game.pay.LoginMainActivity" || methodName != "WeixinLogin")
            {
                return false;
            }
            var code = Guid.NewGuid().ToString("N");
            FrameDriver.RunOnNextFrame(() => SendMessage("LoginController", "OnAgreeLogin", code));
            return true;
        }

        internal static void SendMessage(string objectName, string methodName, string message)
        {
            var target = GameObject.Find(objectName);
            if (target == null)
            {
                Debug.LogError("UnitySendMessage: no object named " + objectName);
                return;
            }
            foreach (var component in target.GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(string) });
                method?.Invoke(component, new object[] { message });
            }
        }
    }
}
