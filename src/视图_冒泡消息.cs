/*
 * Keeps a bound list of pop-up messages and shows the view whenever one is added. Messages come
 * from code through the static ShowMessage or from a ShowPop network event. Remove takes a message
 * out of the list but does not hide the view.
 */
using ExitGames.Client.Photon;
using Peppermint.DataBinding;
using System.Collections.Generic;
using UnityEngine;

public class 视图_冒泡消息 : BaseViewModel<视图_冒泡消息>
{
    public class MessageViewModel : BindableObject
    {
        public string Content { get; }
        public MessageViewModel(string content)
        {
            this.Content = content;
        }
    }
    #region 绑定所用属性
    public ObservableList<MessageViewModel> ItemViewModel { get; set; } = new ObservableList<MessageViewModel>();
    #endregion
    #region 绑定使用的方法
    public static void Remove(MessageViewModel vm)
    {
        Instance.ItemViewModel.Remove(vm);
    }
    #endregion
    #region 事件/协议监听
    private void OnEnable()
    {
        NetworkFactory.AddEventListener(Hope.Common.Code.EventCode.ShowPop, OnOpenMessagePop);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveEventListener(Hope.Common.Code.EventCode.ShowPop, OnOpenMessagePop);
    }
    private void OnOpenMessagePop(EventData eventData)
    {
        // Parameter 1 must be a string; it is passed on as a format string with no arguments.
        ShowMessage((string)eventData.Parameters[1]);
    }

    /// <summary>
    /// 显示提示消息
    /// </summary>
    /// <param name="str"></param>
    public static void ShowMessage(string str, params object[] args)
    {
        // str is a composite format string, so literal braces in it must be doubled even when args
        // is empty.
        str = string.Format(str, args);
        MessageViewModel vm = new MessageViewModel(str);
        Instance.ItemViewModel.Add(vm);
        Instance.View.Show(true);
        Debug.LogFormat(str);
    }
    #endregion
    #region View生命周期
    protected override void OnStart()
    {

    }

    protected override void OnShowStart()
    {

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
}
