/*
 * Shows a popup of props the player received. LoadProps turns a list of IntIntItem pairs into
 * rows, where Id is the prop id and V the count. Clicking a row opens the static prop detail view.
 * The server event always loads the list but shows the view only when its flag is set. The static
 * Show displays whatever was loaded last, provided the list is not empty.
 */
using Assets.Scripts.视图;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using System.Collections;
using System.Linq;
using UnityEngine;

public class 视图_获得道具提示 : BaseViewModel<视图_获得道具提示>
{
    #region 协议
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.提示_获得道具, 提示_获得道具);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.提示_获得道具, 提示_获得道具);
    }

    /// <summary>
    /// Parameter 1 is the prop list and parameter 2 says whether to show the popup now. The list is
    /// replaced either way.
    /// </summary>
    void 提示_获得道具(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList itemList);
        bool show;
        GameUtils.TryReadDic(response.Parameters, 2, out show);
        LoadProps(itemList);
        if (show)
        {
            View.Show(false);
        }
    }

    /// <summary>
    /// Each element is cast to IntIntItem. Prop ids missing from the PropObject table are skipped,
    /// so the row count can be lower than the input count.
    /// </summary>
    protected void LoadProps(IList itemList)
    {
        ViewModelList.Clear();

        foreach (var item in itemList)
        {

            var intIntItem = (IntIntItem)item;
            var vm = new PropItemViewModel();
            var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == intIntItem.Id);
            if (meta == null) continue;
            // The lambda captures this iteration's meta, so each row opens the details of its own
            // prop.
            vm.ClickCommand = new DelegateCommand(() =>
            {
                视图_道具静态详情.Show(meta);
            });
            vm.Meta = meta;
            vm.Sprite = meta.Icon;
            vm.Amount = intIntItem.V;
            ViewModelList.Add(vm);
        }
    }
    #endregion

    /// <summary>
    /// Does nothing when no rows are loaded, so an empty popup is never shown.
    /// </summary>
    public static void Show()
    {
        if (Instance.ViewModelList.Count == 0) return;

        Instance.View.Show(false);
    }

    /// <summary>
    /// Replaces the rows with the given list, then shows them only if at least one prop matched.
    /// </summary>
    public static void ShowProps(IList itemList)
    {
        Instance.LoadProps(itemList);
        Show();
    }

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

    #region 绑定属性

    ICommand _clickCommand;
    public ICommand ClickCommand
    {
        get { return _clickCommand; }
        set { SetProperty(ref _clickCommand, value); }
    }
    #endregion

    public ObservableList<PropItemViewModel> ViewModelList { get; set; } = new ObservableList<PropItemViewModel>();

}
