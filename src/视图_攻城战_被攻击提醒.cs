/*
 * Listens, while enabled, for the siege "under attack" network sub-event, looks up the attacked
 * city in the city meta table and shows this view with the city's name. Clicking the bound command
 * hides it and opens the city detail view for the stored city id. Subscribing in OnEnable and
 * unsubscribing in OnDisable means the handler only runs while the component is enabled.
 */
using System.Linq;
using DG.Tweening;
using ExitGames.Client.Photon;
using Peppermint.DataBinding;
using UnityEngine;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;

//被攻击界面
public class 视图_攻城战_被攻击提醒 : BaseViewModel<视图_攻城战_被攻击提醒> {
    private short _cityId;
    private string _cityName;

    private void OnEnable() {
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_被攻击提醒, On攻城战_被攻击提醒);
    }

    private void OnDisable() {
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_被攻击提醒, On攻城战_被攻击提醒);
    }

    private void On攻城战_被攻击提醒(EventData response) {
        // Events without a short at key 1 are ignored, and ids missing from the meta table return
        // early, so the last stored city is kept.
        if (GameUtils.TryReadDic(response.Parameters, 1, out short cityId)) {
            var metaCity = MetaTable<CityObject>.ItemList.FirstOrDefault(p => p.Id == cityId);
            if (metaCity == null) return;
            // CityName goes through SetProperty so the bound label updates, while _cityId is a
            // plain field read only on click.
            CityName = metaCity.Name;
            _cityId = metaCity.Id;
            Instance.View.Show();
        }
    }

    #region  成员属性
    public string CityName {
        get { return _cityName; }
        set { SetProperty(ref _cityName, value); }
    }

    private ICommand _clickCommand;

    public ICommand ClickCommand {
        get { return _clickCommand; }
        set { SetProperty(ref _clickCommand, value); }
    }
    #endregion
    #region  事件
    #endregion
    #region  绑定
    protected override void OnStart() {
        // The command is built here, so ClickCommand stays null until OnStart has run.
        ClickCommand = new DelegateCommand(OnClickCommand);
    }
    
    private void OnClickCommand() {
        Debug.LogFormat("你点击了city:" + _cityId + "," + CityName);
        View.Hide();
        // Uses the id from the last handled event, after this view is hidden.
        视图_攻城战_城池详情.Show(_cityId);
    }

    protected override void OnShowStart() {}
    protected override void OnShowFinished() {}
    protected override void OnHideStart() { }
    protected override void OnHideFinished() {}
    #endregion
}
