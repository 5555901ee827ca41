/*
 * Drives the top-up screen: it shows currency totals and the first-top-up reward list, and starts
 * payment orders. OnStart asks the server for the first-top-up package, and OnShowStart sends a
 * further order request. A purchase starts with 官方充值; its reply carries five payment fields, which
 * On订单_商品下单 forwards to an Android Java object. Currency updates and the reward list arrive
 * through listeners attached in OnEnable and removed in OnDisable.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using Random = UnityEngine.Random;

public class 视图_充值 : BaseViewModel<视图_充值>
{
    /// <summary>
    /// Holds the Java object created for each payment call; that object is disposed at the end of
    /// the using block in On订单_商品下单.
    /// </summary>
    private static AndroidJavaObject jo;

    bool _showFirstPay = false;
    public bool ShowFirstPay { get => _showFirstPay; set => SetProperty(ref _showFirstPay, value); }

    string _modelName;
    public string ModelName { get => _modelName; set => SetProperty(ref _modelName, value); }
    int _crystal;
    public int Crystal { get => _crystal; set => SetProperty(ref _crystal, value); }

    int _gold;
    public int Gold { get => _gold; set => SetProperty(ref _gold, value); }
    public ObservableList<PropItemViewModel> ViewModelList { get; set; } = new ObservableList<PropItemViewModel>();
    #region 原生库导入

    [DllImport("__Internal")]
    private static extern bool _isWechatInstalled();

    [DllImport("__Internal")]
    public static extern void _WechatPay(string prepayid, string packagem, string noncestr, string timestamp, string sign);



    #endregion
    #region 事件/协议监听

    private void OnEnable()
    {
        NetworkFactory.AddEventListener(EventCode.GoldUpdated, OnCurrencyUpdated);
        NetworkFactory.AddSubEventListener((SubEventCode)(int)SubEventCode.货币_获取首充礼包, 货币_获取首充礼包);
        NetworkFactory.AddSubEventListener((SubEventCode)(int)SubEventCode.里程碑_首次充值_完成, 里程碑_首次充值_完成);
        NetworkFactory.AddSubEventListener((SubEventCode)(int)SubEventCode.里程碑_领取首冲奖励_完成, 里程碑_领取首冲奖励_完成);
        NetworkFactory.AddSubEventListener((SubEventCode)(int)SubEventCode.订单_商品下单, On订单_商品下单);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveEventListener(EventCode.GoldUpdated, OnCurrencyUpdated);
        NetworkFactory.RemoveSubEventListener((SubEventCode)(int)SubEventCode.货币_获取首充礼包, 货币_获取首充礼包);
        NetworkFactory.RemoveSubEventListener((SubEventCode)(int)SubEventCode.里程碑_首次充值_完成, 里程碑_首次充值_完成);
      NetworkFactory.RemoveSubEventListener((SubEventCode)(int)SubEventCode.里程碑_领取首冲奖励_完成, 里程碑_领取首冲奖励_完成);
        NetworkFactory.RemoveSubEventListener((SubEventCode)(int)SubEventCode.订单_商品下单, On订单_商品下单);
    }

    private void On订单_商品下单(EventData response)
    {
        // Keys 1 to 5 carry the payment fields in the order the Java method takes them; the read
        // results are not checked.
        GameUtils.TryReadDic(response.Parameters, 1, out string prepay_id);
        GameUtils.TryReadDic(response.Parameters, 2, out string pachage);
        GameUtils.TryReadDic(response.Parameters, 3, out string noncestr);
        GameUtils.TryReadDic(response.Parameters, 4, out string timestamp);
        GameUtils.TryReadDic(response.Parameters, 5, out string sign);

        Debug.LogFormat($"商品下单成功:timestamp={timestamp}");
        // A new Java object is created per order and released by the using block once WeixinPay
        // has been called.
        using (jo = new AndroidJavaObject("com.dalravan.game.pay.MainActivity"))
        {
            jo.Call("WeixinPay", prepay_id, pachage, noncestr, timestamp, sign);
        }
    }

    private void 货币_获取首充礼包(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out bool firstPayIsCS);
        GameUtils.TryReadDic(response.Parameters, 2, out bool isFinished);
        GameUtils.TryReadDic(response.Parameters, 3, out IList items);
        Debug.LogFormat($"首冲礼包内容,{firstPayIsCS},{isFinished},{items.Count}");
        // The first-top-up offer is shown only while the server reports it as not finished;
        // firstPayIsCS is only logged.
        ShowFirstPay = !isFinished;
        ViewModelList.Clear();
        // Each item pairs a prop id with a count. Items whose id has no entry in the PropObject
        // table are skipped, so the list can be shorter than items.Count.
        foreach (IntIntItem item in items)
        {
            PropItemViewModel vm = new PropItemViewModel();
            PropObject meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            if (meta != null)
            {
                vm.Sprite = meta.Icon;
                vm.Amount = item.V;
                // meta is declared inside the loop, so each command opens the detail view for its
                // own item.
                vm.ClickCommand = new DelegateCommand(() =>
                {
                    视图_道具静态详情.Show(meta);
                });
                ViewModelList.Add(vm);
            }
        }
    }

    private void 里程碑_领取首冲奖励_完成(EventData response)
    {
        Debug.LogFormat("首充奖励成功领取");
    }

    private void 里程碑_首次充值_完成(EventData response)
    {
        Debug.LogFormat("首充已经完成");
    }
    private void OnCurrencyUpdated(EventData eventData)
    {
        // Key 1 is the crystal total and key 2 is the gold total.
        GameUtils.TryReadDic(eventData.Parameters, 1, out int crystal);
        GameUtils.TryReadDic(eventData.Parameters, 2, out int gold);
        Crystal = crystal;
        Gold = gold;
    }

    #endregion
    protected override void OnStart()
    {
        ModelName = "关羽";
        NetworkFactory.SendOperationEvent((OperationEventCode)(int)OperationEventCode.货币_获取首充礼包);
    }

    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent((OperationEventCode)(int)OperationEventCode.订单_提交官方下单);
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
    }

    protected override void OnHideFinished()
    {
    }
    public void 官方充值(string sn)
    {
        // Sends the order with the given sn and a fixed 1; the reply is handled by On订单_商品下单.
        NetworkFactory.SendOperationEvent((OperationEventCode)(int)OperationEventCode.订单_商品下单, sn, 1);
    }
    /// <summary>
    /// Bindable entry for one reward item, filled from the item count and from the icon and detail
    /// view of its table row.
    /// </summary>
    public class PropItemViewModel : BindableObject
    {
        private string _sprite;
        public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }
        private int _amount;
        public int Amount { get => _amount; set => SetProperty(ref _amount, value); }

        private ICommand _clickCommand;
        public ICommand ClickCommand { get => _clickCommand; set => SetProperty(ref _clickCommand, value); }
        private bool _isReceived = false;
        public bool IsReceived { get => _isReceived; set => SetProperty(ref _isReceived, value); }
    }
}
