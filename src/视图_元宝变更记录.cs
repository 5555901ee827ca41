/*
 * Lists currency change records fetched from the server. Showing the view sends the request. The
 * matching sub-event handler clears ViewModelList and rebuilds it with one ItemViewModel per
 * record, which the bound UI displays. Listeners are attached only while the component is enabled.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class 视图_元宝变更记录 : BaseViewModel<视图_元宝变更记录>
{

    #region 绑定使用的属性

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    #endregion

    #region 事件/协议监听
    private void OnEnable()
    {
    NetworkFactory.AddSubEventListener((SubEventCode)(int)SubEventCode.金币_元宝变更记录, 货币_元宝变更记录);
    }
    private void OnDisable()
    {
     NetworkFactory.RemoveSubEventListener((SubEventCode)(int)SubEventCode.金币_元宝变更记录, 货币_元宝变更记录);
    }
    /// <summary>
    /// 变动原因,变动数量,变动后余额,时间
    /// </summary>
    /// <param name="response"></param>
    private void 货币_元宝变更记录(EventData response)
    {
        // Each list entry is a dictionary keyed 1 to 4: type, amount, balance after the change,
        // and time. The read results are not checked, so a missing field leaves whatever value
        // TryReadDic outputs.
        GameUtils.TryReadDic(response.Parameters, 1, out IList list);
        // Clearing first makes each response replace the list rather than append to it.
        ViewModelList.Clear();
        foreach (Dictionary<byte,object> item in list)
        {
            GameUtils.TryReadDic(item, 1, out TransactionTypeCode typeCode);
            GameUtils.TryReadDic(item, 2, out int amount);
            GameUtils.TryReadDic(item, 3, out int balance);
            GameUtils.TryReadDic(item, 4, out DateTime time);
            ItemViewModel vm = new ItemViewModel();
            vm.TransactionType = typeCode;
           
            // Only positive amounts get a sign added: 50 becomes "+50", while -20 and 0 keep their
            // own text, "-20" and "0".
            if (amount>0)
            {
                vm.Amount = "+" + amount;
            }
            else
            {
                vm.Amount = amount.ToString();
            }

            vm.Balance = balance;
            vm.CreatedAt = time;
            ViewModelList.Add(vm);
        }
    }
    #endregion

    #region View生命周期
    protected override void OnStart()
    {
     
    }

    protected override void OnShowStart()
    {
       // Requests the records on each show; the list is filled when the reply event arrives.
       NetworkFactory.SendOperationEvent((OperationEventCode)(int)OperationEventCode.金币_元宝变更记录);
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
    #endregion

    #region 绑定使用的类
    /// <summary>
    /// Bindable row for one record; every setter goes through SetProperty.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private TransactionTypeCode _transactionType;
        private string _amount;
        private int _balance;
        private DateTime _createdAt;

        public TransactionTypeCode TransactionType { get => _transactionType; set => SetProperty(ref _transactionType, value); }
        public string Amount { get => _amount; set => SetProperty(ref _amount, value); }
        public int Balance { get => _balance; set => SetProperty(ref _balance, value); }
        public DateTime CreatedAt { get => _createdAt; set => SetProperty(ref _createdAt, value); }
    }
    #endregion
}
