// Stand-in for the WeChat share SDK behind the game's Android login activity (share stand-in).
using System.IO;
using UnityEngine;

namespace WeChat
{
    /// <summary>
    /// The activity hands an image file to WeChat for a scene: 0 a friend, 1 the timeline, 2 the
    /// favourites. Plain: there is no WeChat here, so the share is only logged with the file's size;
    /// nothing is handed back to the game, as the game expects nothing.
    /// </summary>
    internal static class ShareMainActivity
    {
        internal static bool TryCall(string className, string methodName, object[] args)
        {
            if (className != "com.dalravan.game.pay.LoginMainActivity" || methodName != "WeixinShareImage")
            {
                return false;
            }
            var path = (string)args[0];
            var size = File.Exists(path) ? new FileInfo(path).Length : -1;
            Debug.Log("WeixinShareImage " + path + " (" + size + " bytes), scene " + args[1]);
            return true;
        }
    }
}
