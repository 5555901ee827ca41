// Stand-in for the WeChat pay service behind the game's Android pay activity (billing stand-in).
using UnityEngine;

namespace WeChat
{
    /// <summary>
    /// The activity hands a prepaid order to WeChat pay and the result code back to the game object
    /// "PayController" (OnPayEnd), as UnityPlayer.UnitySendMessage does. Plain: nothing is ever
    /// paid; every order is answered unpaid, on the next frame.
    /// </summary>
    internal static class PayMainActivity
    {
        /// <summary>
        /// The result code handed back for every order: not paid.
        /// </summary>
        internal const string NotPaid = "1";

        internal static bool TryCall(string className, string methodName, object[] args)
        {
            if (className != "com.dalravan.game.pay.MainActivity" || methodName != "WeixinPay")
            {
                return false;
            }
            Debug.Log("WeixinPay " + string.Join(",", args) + ": not paid");
            FrameDriver.RunOnNextFrame(() => LoginMainActivity.SendMessage("PayController", "OnPayEnd", NotPaid));
            return true;
        }
    }
}
