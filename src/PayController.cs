/*
 * Drives an Android payment. PayUnifiedOrder sends the order item id to the server.
 * UnifiedOrderResponse then passes the returned prepay id, package, nonce string, timestamp and
 * signature through the static Instance to 唤起安卓微信支付, which calls WeixinPay on a new Android Java
 * object. OnPayEnd logs the result code it is given.
 */
using Components.Responses;
using Hope.Common.Code;
using UnityEngine;

public class PayController : MonoBehaviour
{

    public   static    PayController      Instance;
    private static AndroidJavaObject jo = null;


    void Awake()
    {
        Instance = this;
    }

    public void 唤起安卓微信支付(string prepayid, string package, string noncestr, string timestamp, string sign)
    {
        // The using block disposes the Java object once WeixinPay returns.
        using (jo = new AndroidJavaObject("com.dalravan.game.pay.MainActivity"))
        {
            jo.Call("WeixinPay", prepayid, package, noncestr, timestamp, sign);
        }
    }

    public void PayUnifiedOrder(int orderItemId)
    {
        NetworkFactory.SendOperation(OperationCode.PayUnifiedOrderResponse, orderItemId);
    }

    public void OnPayEnd(string code)
    {
        Debug.LogFormat("------ OnPayEnd " + code);
        System.Convert.ToByte(code);
    }

    public static void UnifiedOrderResponse(PayUnifiedOrderResponse response)
    {
        Debug.LogFormat("UnifiedOrderResponse " + response.PrepayId);
        Instance.唤起安卓微信支付(response.PrepayId, response.Package, response.Noncestr, response.Timestamp, response.Sign);
    }
}
