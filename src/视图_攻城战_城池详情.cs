/*
 * Drives a city detail screen for a siege mode: it keeps bindable city fields, an attack list, the
 * player's own member list and a battle log in sync with server events. Listeners registered in
 * OnEnable read Photon parameter dictionaries, keyed by byte, into properties and rows. Show loads
 * the city record into _meta. ClickPageTab then sends the request for the selected tab, and the
 * replies come back through those listeners. A coroutine started in OnStart ticks once per second,
 * counting down the city timer and every row's RemainSecond. City detail replies are ignored until
 * _meta matches their city id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Show reaches the live instance through the base class's Instance member, so the static entry
/// point and the event handlers share one set of fields and lists.
/// </summary>
public class 视图_攻城战_城池详情 : BaseViewModel<视图_攻城战_城池详情>
{
    private string _cityName;
    private string _awardContent;
    private CityStatus _cityStatus;
    private string _cityStatusString;
    /// <summary>
    /// Seconds left on the city timer as received from the server, decremented by
    /// UpdateCityCountDown on each tick and never taken below zero.
    /// </summary>
    private short _citySecond;
    private string _cityAward;
    private string _blueFactionName;
    private string _redFactionName;
    private string _redFactionString;
    private string _blueFactionString;
    private short _redFactionCount;
    private short _blueFactionCount;
    private CityDetailPageTab _pageTab;
    /// <summary>
    /// Members heading to or fighting at the displayed city. A full reply rebuilds it, and the add,
    /// update and delete events patch single rows by Id. Rows here are ticked with showCityName
    /// false.
    /// </summary>
    public ObservableList<AttackMemberViewModel> AttackList { get; } = new ObservableList<AttackMemberViewModel>();
    /// <summary>
    /// The player's own members across cities. Rows are ticked with showCityName true, so their
    /// text includes the target city name.
    /// </summary>
    public ObservableList<AttackMemberViewModel> MyList { get; } = new ObservableList<AttackMemberViewModel>();
    public ObservableList<CityBattleLogViewModel> LogList { get; } = new ObservableList<CityBattleLogViewModel>();

    /// <summary>
    /// Listeners exist only while the component is enabled, so replies that arrive while it is
    /// disabled are not handled here.
    /// </summary>
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_我的武将, On攻城战_我的武将);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_我的武将_更新, On攻城战_我的武将_更新);

        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_进攻列表, On攻城战_进攻列表);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_进攻列表_删除, On攻城战_进攻列表_删除);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_进攻列表_更新, On攻城战_进攻列表_更新);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_进攻列表_添加, On攻城战_进攻列表_添加);

        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_城池详情, On攻城战_城池详情);
        NetworkFactory.AddSubEventListener(SubEventCode.攻城战_城池战报, On攻城战_城池战报);
    }

    /// <summary>
    /// Removes exactly the handlers added in OnEnable. Both lists must stay paired, or a handler
    /// would stay registered after disable.
    /// </summary>
    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_我的武将, On攻城战_我的武将);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_我的武将_更新, On攻城战_我的武将_更新);

        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_进攻列表, On攻城战_进攻列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_进攻列表_删除, On攻城战_进攻列表_删除);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_进攻列表_更新, On攻城战_进攻列表_更新);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_进攻列表_添加, On攻城战_进攻列表_添加);

        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_城池详情, On攻城战_城池详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.攻城战_城池战报, On攻城战_城池战报);
    }

    private void On攻城战_城池战报(EventData response)
    {
        // Clearing first means each reply replaces the whole log rather than adding to it.
        LogList.Clear();
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out IList logs);
        // Each element is cast to string by the foreach, so the list under key 1 must hold only
        // strings.
        foreach (string log in logs)
        {
           var vm = new CityBattleLogViewModel()
           {
               Content = log
           };
           
           LogList.Add(vm);
        }

    }

    private void On攻城战_城池详情(EventData response)
    {
        // Fixed key layout for this reply: 1 city id, 2 status, 3 seconds, 4 award, 5 and 6 blue
        // name and count, 7 and 8 red name and count, 9 a log string.
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out short cityId);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 2, out CityStatus cityStatus);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 3, out short citySecond);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 4, out string cityAward);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 5, out string blueFactionName);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 6, out short blueFactionCount);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 7, out string redFactionName);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 8, out short redFactionCount);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 9, out string logString);

        // Drops replies that arrive before any city is set up, and replies for a city other than
        // the one now shown, such as a late reply after switching cities.
        if (_meta == null
            || _meta.Id != cityId)
        {
            return;
        }

        Debug.LogFormat("城池详情,{0},{1} ", cityId, citySecond);
        CityStatus = cityStatus;
        CitySecond = citySecond;
        CityAward = cityAward;

        BlueFactionName = blueFactionName;
        BlueFactionCount = blueFactionCount;
        RedFactionName = redFactionName;
        RedFactionCount = redFactionCount;
        
        // Runs one tick at once, so the shown timer is one second under the server value. For
        // example, 90 from the server becomes 89 and displays "01:29".
        UpdateCityCountDown();
    }

    public string CityName
    {
        get => _cityName;
        set => SetProperty(ref _cityName, value);
    }

    public string AwardContent
    {
        get => _awardContent;
        set => SetProperty(ref _awardContent, value);
    }

    public CityStatus CityStatus
    {
        get => _cityStatus;
        set => SetProperty(ref _cityStatus, value);
    }

    public string CityStatusString
    {
        get => _cityStatusString;
        set => SetProperty(ref _cityStatusString, value);
    }

    public short CitySecond
    {
        get => _citySecond;
        set => SetProperty(ref _citySecond, value);
    }

    public string CityAward
    {
        get => _cityAward;
        set => SetProperty(ref _cityAward, value);
    }

    public string BlueFactionName
    {
        get => _blueFactionName;
        set => SetProperty(ref _blueFactionName, value);
    }

    public string RedFactionName
    {
        get => _redFactionName;
        set => SetProperty(ref _redFactionName, value);
    }

    public string RedFactionString
    {
        get => _redFactionString;
        set => SetProperty(ref _redFactionString, value);
    }

    public string BlueFactionString
    {
        get => _blueFactionString;
        set => SetProperty(ref _blueFactionString, value);
    }

    public short RedFactionCount
    {
        get => _redFactionCount;
        set => SetProperty(ref _redFactionCount, value);
    }

    public short BlueFactionCount
    {
        get => _blueFactionCount;
        set => SetProperty(ref _blueFactionCount, value);
    }

    public CityDetailPageTab PageTab
    {
        get => _pageTab;
        set => SetProperty(ref _pageTab, value);
    }

    /// <summary>
    /// Called from the detail handler and once per second by TimeCountDown. Any status other than
    /// Compete or Battle still decrements the timer but leaves the three display strings as they
    /// were.
    /// </summary>
    void UpdateCityCountDown()
    {
        // Stops at zero, so once the timer runs out, further ticks leave it at 0.
        if (CitySecond > 0)
        {
            CitySecond--;
        }

        if (CityStatus is CityStatus.Compete)
        {
            RedFactionString = "无";
            BlueFactionString = "无";
            // Formats minutes and seconds of the remaining time. For example, 75 seconds displays
            // as "01:15".
            var timeSpan = System.TimeSpan.FromSeconds(CitySecond);
            CityStatusString = "开战倒计时:" + timeSpan.ToString(@"mm\:ss");
        }
        else if (CityStatus is CityStatus.Battle)
        {
            // Red is shown as the attacker side and blue as the defender side, each with its
            // headcount appended.
            RedFactionString = RedFactionName + "(攻击方" + RedFactionCount + "人)";
            BlueFactionString = BlueFactionName + "(防守方" + BlueFactionCount + "人)";
            CityStatusString = "战斗中";
        }
    }

    /// <summary>
    /// Waits one second, ticks every row in both lists and the city timer, then starts a fresh copy
    /// of itself. The chain keeps running for as long as this behaviour's coroutines do.
    /// </summary>
    IEnumerator TimeCountDown()
    {
        yield return new WaitForSeconds(1f);

        // Iterates over a snapshot, so the loop does not depend on the live list while it runs.
        foreach (var vm in MyList.ToArray())
        {
            vm.UpdateCountDown(true);
        }

        foreach (var vm in AttackList.ToArray())
        {
            vm.UpdateCountDown(false);
        }

        UpdateCityCountDown();
        StartCoroutine(TimeCountDown());
    }

    /// <summary>
    /// Public entry point that takes a city id from outside and forwards it to the singleton
    /// instance.
    /// </summary>
    public static void Show(short cityId)
    {
        Instance.SetupCity(cityId);
    }

    private void SetupCity(short cityId)
    {
        // Linear search over the city table. An unknown id returns early and leaves the previously
        // shown city and its data in place.
        this._meta = MetaTable<CityObject>.ItemList.FirstOrDefault(p => p.Id == cityId);
        if (_meta == null)
        {
            return;
        }

        CityName = _meta.Name;
        AwardContent = _meta.AwardContent;

        // An already visible view refetches the 城池概况 data at once. Otherwise the node is loaded,
        // and OnShowStart sends the same request when the show begins.
        if (View.IsVisible)
        {
            this.ClickPageTab(CityDetailPageTab.城池概况.ToString());
        }
        else
        {
            GraphNodeLoader.LoadNode("攻城战", "城池详情");
        }
    }

    /// <summary>
    /// The only place the tick chain starts, so there is a single coroutine chain per instance. It
    /// also binds the view button to OnClickView.
    /// </summary>
    protected override void OnStart()
    {
        StartCoroutine(TimeCountDown());
        ViewCommand = new DelegateCommand(OnClickView);
    }

    /// <summary>
    /// The city currently shown. It gates incoming detail replies and supplies the city id for
    /// outgoing requests.
    /// </summary>
    CityObject _meta;

    /// <summary>
    /// Sends the start-battle request for the displayed city. Each MyList row's ViewCommand also
    /// points here, so pressing it on any row targets the displayed city, not that row's city.
    /// </summary>
    void OnClickView()
    {
        if (_meta == null)
        {
            return;
        }

        NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_开始战斗, _meta.Id);
    }

    /// <summary>
    /// Identifies the member by the row's Id alone, with no city id.
    /// </summary>
    void OnClickCancel(AttackMemberViewModel vm)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_撤回武将, vm.Id);
    }

    /// <summary>
    /// Sends the displayed city's id together with the member's Id, so the member is sent to
    /// whichever city is open.
    /// </summary>
    void OnClickAttack(AttackMemberViewModel vm)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_出征武将城池, _meta.Id, vm.Id);
    }

    /// <summary>
    /// Like cancel, this request carries only the member's Id.
    /// </summary>
    void OnClickSpeedUp(AttackMemberViewModel vm)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_架构SpeedUp, vm.Id);
    }


    public ICommand ViewCommand
    {
        get => _viewCommand;
        set => SetProperty(ref _viewCommand, value);
    }

    /// <summary>
    /// Every show resets the screen to the 城池概况 tab and requests fresh attack list and detail data.
    /// </summary>
    protected override void OnShowStart()
    {
        ClickPageTab(CityDetailPageTab.城池概况.ToString());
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


    ICommand _viewCommand;


    /// <summary>
    /// Takes the tab as a string from the UI and parses it by enum name. Enum.TryParse also accepts
    /// numeric text, so "1" selects 我的武将. Any unparsable text falls back to 城池概况.
    /// </summary>
    public void ClickPageTab(string tabName)
    {
        if (System.Enum.TryParse(tabName, out CityDetailPageTab result))
        {
            PageTab = result;
        }
        else
        {
            PageTab = CityDetailPageTab.城池概况;
        }

        // Each tab sends its own request, and its reply fills the matching list. 进攻条件 sends
        // nothing.
        if (PageTab is CityDetailPageTab.城池概况)
        {
            if (_meta == null)
            {
                Debug.LogErrorFormat("城池meta为空");
                return;
            }

            // Two separate requests, answered through the 进攻列表 and 城池详情 listeners respectively.
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_进攻列表, _meta.Id);
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_城池详情, _meta.Id);
        }
        else if (PageTab is CityDetailPageTab.我的武将)
        {
            // Sends no city id: the reply covers the player's members wherever they are.
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_我的武将);
        }

        else if (PageTab is CityDetailPageTab.战报)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.攻城战_城池战报, _meta.Id);
        }
    }

    void OnClickCityDetail()
    {
    }


    /// <summary>
    /// Rebuilds MyList from a full reply. Rows whose model id is not in the model table are
    /// skipped. Rows whose city id is unknown keep a null CityName and CityMeta.
    /// </summary>
    void On攻城战_我的武将(EventData response)
    {
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out IList dataList);

        MyList.Clear();
        // Clear runs while notifications are still on, so the UI sees the reset. The adds that
        // follow are then batched into one notification.
        MyList.IsNotifying = false;

        foreach (Dictionary<byte, object> data in dataList)
        {
            // Key layout of each row: 1 Id, 2 model id, 3 name, 4 status, 5 city id, 6 seconds, 7
            // star, 8 power.
            GameUtils.TryReadDic(data, 1, out MongoDB.Bson.ObjectId cageId);
            GameUtils.TryReadDic(data, 2, out short modelId);
            GameUtils.TryReadDic(data, 3, out string animalName);
            GameUtils.TryReadDic(data, 4, out CityAnimalStatus status); //进攻纪录状态
            GameUtils.TryReadDic(data, 5, out short cityId); //进攻目标
            GameUtils.TryReadDic(data, 6, out short secondPass);
            GameUtils.TryReadDic(data, 7, out byte star);
            GameUtils.TryReadDic(data, 8, out int power);
            var cityMeta = MetaTable<CityObject>.ItemList.FirstOrDefault(p => p.Id == cityId);
            var modelMeta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
            if (modelMeta == null)
            {
                continue;
            }

            GameLog.Info("我的武将 {0},{1}", animalName, modelMeta.Name);
          // The command lambdas capture this row's vm, so each button acts on its own row.
          var vm = new AttackMemberViewModel(star, power)
            {
                Id = cageId,
                AnimalName = animalName,
                Status = status
            };

            if (cityMeta != null)
            {
                vm.CityMeta = cityMeta;
                vm.CityName = cityMeta.Name;
            }

            vm.ModelName = modelMeta.Name;
            vm.ModelMeta = modelMeta;
            vm.RemainSecond = secondPass;

            vm.AttackCommand = new DelegateCommand(() => { OnClickAttack(vm); });
            vm.CancelCommand = new DelegateCommand(() => { OnClickCancel(vm); });
            vm.ViewCommand = new DelegateCommand(OnClickView);
            vm.SpeedUpCommand = new DelegateCommand(() => { OnClickSpeedUp(vm); });
            // Ticks once immediately, so RemainSecond is already one under the server value when
            // the row appears.
            vm.UpdateCountDown(true);
            MyList.Add(vm);
        }

        MyList.IsNotifying = true;
        // Raises one Add notification that carries the whole list, in place of one notification
        // per row.
        MyList.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
            MyList));
    }

    /// <summary>
    /// Patches one MyList row by Id, and ignores ids that are not in the list. The status is
    /// applied first. For Resting the handler stops there and keeps the row's old city and seconds,
    /// since UpdateCountDown shows only the status in that case.
    /// </summary>
    void On攻城战_我的武将_更新(EventData response)
    {
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out MongoDB.Bson.ObjectId animalId);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 2, out CityAnimalStatus animalStatus);
        var item = MyList.FirstOrDefault(p => p.Id == animalId);
        if (item == null)
        {
            return;
        }

        item.Status = animalStatus;
        if (animalStatus is CityAnimalStatus.Resting)
        {
            return;
        }

        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 3, out short cityId);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 4, out short secondPass);
        var cityMeta = MetaTable<CityObject>.ItemList.FirstOrDefault(p => p.Id == cityId);
        if (cityMeta != null)
        {
            item.CityMeta = cityMeta;
            item.CityName = cityMeta.Name;
        }

        item.RemainSecond = secondPass;
        // Refreshes TravelInfo right away with the new seconds instead of waiting for the next
        // tick.
        item.UpdateCountDown(true);
    }

    /// <summary>
    /// Rebuilds AttackList from a full reply. It uses the same clear, suppress, add and notify-once
    /// sequence as the MyList handler, and skips rows with unknown models.
    /// </summary>
    void On攻城战_进攻列表(EventData response)
    {
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out IList dataList);
        UnityEngine.Debug.LogFormat("On攻城战_进攻列表 " + dataList.Count);

        AttackList.Clear();

        AttackList.IsNotifying = false;

        foreach (Dictionary<byte, object> data in dataList)
        {
            // Row key layout differs from MyList: 1 Id, 2 model id, 3 status, 4 seconds, 5 name, 6
            // faction, 7 owner, 8 star, 9 power.
            GameUtils.TryReadDic(data, 1, out MongoDB.Bson.ObjectId cageId);
            GameUtils.TryReadDic(data, 2, out short modelId);
            GameUtils.TryReadDic(data, 3, out CityAnimalStatus status); //进攻纪录状态
            GameUtils.TryReadDic(data, 4, out short secondPass);
            GameUtils.TryReadDic(data, 5, out string animalName);
            GameUtils.TryReadDic(data, 6, out string factionName);
            GameUtils.TryReadDic(data, 7, out string ownerName);
            GameUtils.TryReadDic(data, 8, out byte star);
            GameUtils.TryReadDic(data, 9, out int power);
            var modelMeta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
            if (modelMeta == null)
            {
                continue;
            }

            // Level is set to the constant 80 instead of being read from the reply.
            var vm = new AttackMemberViewModel(star, power)
            {
                ModelName = modelMeta.Name,
                AnimalName = animalName,
                OwnerName = ownerName,
                FactionName = factionName,
                Level = 80,
                Star = 1,
                Id = cageId
            };
            vm.Status = status;
            vm.RemainSecond = secondPass;

            AttackList.Add(vm);
            vm.UpdateCountDown(false);
        }

        AttackList.IsNotifying = true;
        AttackList.NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
            AttackList));
    }


    /// <summary>
    /// Builds a single row from top-level keys 1 to 10 and appends it to the end of AttackList. A
    /// row with an unknown model is not added.
    /// </summary>
    void On攻城战_进攻列表_添加(EventData response)
    {
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out MongoDB.Bson.ObjectId cageId);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 2, out short index);

        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 3, out short modelId);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 4, out CityAnimalStatus status); //进攻纪录状态
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 5, out short secondPass);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 6, out string animalName);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 7, out string factionName);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 8, out string ownerName);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 9, out byte star);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 10, out int power);
        var modelMeta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
        if (modelMeta == null)
        {
            return;
        }
        
        var vm = new AttackMemberViewModel(star, power)
        {
            ModelName = modelMeta.Name,
            AnimalName = animalName,
            OwnerName = ownerName,
            FactionName = factionName,
            Level = 80,
            Star = 1,
            Id = cageId
        };
        vm.Status = status;
        vm.RemainSecond = secondPass;
        AttackList.Add(vm);
        vm.UpdateCountDown(false);
    }

    /// <summary>
    /// Replaces a row by removing the old one and inserting a new one at the server's index. Names,
    /// owner and faction are carried over from the old row. If no old row exists, those stay null.
    /// </summary>
    void On攻城战_进攻列表_更新(EventData response)
    {
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out MongoDB.Bson.ObjectId cageId);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 2, out short index);

        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 3, out short modelId);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 4, out CityAnimalStatus status); //进攻纪录状态
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 5, out short secondPass);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 6, out byte star);
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 7, out int power);
        
        var item = AttackList.FirstOrDefault(p => p.Id == cageId);
        
        if (item != null)
        {
            // Removal happens before the model lookup, so an update with an unknown model id
            // deletes the row and adds nothing.
            AttackList.Remove(item);
        }
        
        var modelMeta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
        if (modelMeta == null)
        {
            return;
        }

        var vm = new AttackMemberViewModel(star, power)
        {
            ModelName = modelMeta.Name,
            AnimalName = item?.AnimalName,
            OwnerName = item?.OwnerName,
            FactionName = item?.FactionName,
            Level = 80,
            Star = 1,
            Id = cageId
        };
        vm.Status = status;
        vm.RemainSecond = secondPass;
        // The index is applied to the list after the old row was taken out.
        AttackList.Insert(index, vm);
        vm.UpdateCountDown(false);

        Debug.LogFormat("On攻城战_进攻列表_更新 {0},{1},{2},{3},{4}", cageId, index, modelId, status, secondPass);
    }


    /// <summary>
    /// Removes the row with this Id. An Id that is not in the list changes nothing apart from the
    /// log line.
    /// </summary>
    void On攻城战_进攻列表_删除(EventData response)
    {
        GameUtils.TryReadDic((Dictionary<byte, object>)response.Parameters, 1, out MongoDB.Bson.ObjectId cageId);

        var item = AttackList.FirstOrDefault(p => p.Id == cageId);
        if (item != null)
        {
            AttackList.Remove(item);
        }

        Debug.LogFormat("On攻城战_进攻列表_删除 {0}", cageId);
    }


    /// <summary>
    /// One line of battle log text bound to the 战报 tab.
    /// </summary>
    public class CityBattleLogViewModel : BindableObject
    {
        private string _content;

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }
    }


    /// <summary>
    /// A single member row used by both AttackList and MyList. Its TravelInfo text is recomputed on
    /// every tick.
    /// </summary>
    public class AttackMemberViewModel : BindableObject
    {
        public CityObject CityMeta;
        public ModelObject ModelMeta;

        /// <summary>
        /// A plain field, not a property, so changing it raises no notification. The UI sees the
        /// countdown only through TravelInfo.
        /// </summary>
        public short RemainSecond;
        MongoDB.Bson.ObjectId _id;
        ICommand _clickCommand;
        string _animalName;
        string _ownerName;
        string _cityName;
        string _travelInfo;
        string _factionName;
        CityAnimalStatus _status;
        string _modelName;
        int _level;
        int _star;
        int _power;

        /// <summary>
        /// Power is set here. Star is set here too, but an object initializer that assigns Star
        /// runs after the constructor and replaces it.
        /// </summary>
        public AttackMemberViewModel(byte star, int power)
        {
            Star = star;
            Power = power;
        }

        public MongoDB.Bson.ObjectId Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public string AnimalName
        {
            get => _animalName;
            set => SetProperty(ref _animalName, value);
        }

        public string OwnerName
        {
            get => _ownerName;
            set => SetProperty(ref _ownerName, value);
        }

        public string CityName
        {
            get => _cityName;
            set => SetProperty(ref _cityName, value);
        }

        public string TravelInfo
        {
            get => _travelInfo;
            set => SetProperty(ref _travelInfo, value);
        }

        public string FactionName
        {
            get => _factionName;
            set => SetProperty(ref _factionName, value);
        }

        public CityAnimalStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public string ModelName
        {
            get => _modelName;
            set => SetProperty(ref _modelName, value);
        }

        public int Level
        {
            get => _level;
            set => SetProperty(ref _level, value);
        }

        public int Star
        {
            get => _star;
            set => SetProperty(ref _star, value);
        }

        public int Power
        {
            get => _power;
            set => SetProperty(ref _power, value);
        }

        public ICommand AttackCommand
        {
            get => _attackCommand;
            set => SetProperty(ref _attackCommand, value);
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set => SetProperty(ref _cancelCommand, value);
        }

        public ICommand ViewCommand
        {
            get => _viewCommand;
            set => SetProperty(ref _viewCommand, value);
        }

        ICommand _attackCommand;
        ICommand _cancelCommand;
        ICommand _viewCommand;
        ICommand _speedUpCommand;

        public ICommand SpeedUpCommand
        {
            get => _speedUpCommand;
            set => SetProperty(ref _speedUpCommand, value);
        }
     

        /// <summary>
        /// Resting and Battle show fixed text and do not count down. Every other status loses one
        /// second per call while RemainSecond is above zero, but only Attack and Back rewrite
        /// TravelInfo.
        /// </summary>
        public void UpdateCountDown(bool showCityName)
        {
            if (Status is CityAnimalStatus.Resting or CityAnimalStatus.Battle)
            {
                if (Status is CityAnimalStatus.Resting)
                {
                    TravelInfo = Status.ToString();
                }
                else if (Status is CityAnimalStatus.Battle)
                {
                    if (showCityName)
                    {
                        // The city name is appended only for MyList rows, where showCityName is
                        // true.
                        TravelInfo = Status.ToString() + CityName;
                    }
                    else
                    {
                        TravelInfo = Status.ToString();
                    }
                }

                return;
            }

            // At zero the countdown stops, and TravelInfo keeps whatever text it last had.
            if (RemainSecond <= 0)
            {
                return;
            }

            if (RemainSecond > 0)
            {
                RemainSecond--;

                var timeSpan = System.TimeSpan.FromSeconds(RemainSecond);
                // Decrements first, then formats. For example, 125 becomes 124 and, with
                // showCityName false, reads "02:04抵达".
                if (Status is CityAnimalStatus.Attack)
                {
                    // Values above 3600 seconds use the hour format. For example, 3725 ticks to
                    // 3724 and formats as "01:02:04".
                    if (RemainSecond > 3600)
                    {
                        if (showCityName)
                        {
                            TravelInfo = timeSpan.ToString(@"hh\:mm\:ss") + "抵达\n" + CityName;
                        }
                        else
                        {
                            TravelInfo = timeSpan.ToString(@"hh\:mm\:ss") + "抵达";
                        }
                    }
                    else
                    {
                        if (showCityName)
                        {
                            TravelInfo = timeSpan.ToString(@"mm\:ss") + "抵达\n" + CityName;
                        }
                        else
                        {
                            TravelInfo = timeSpan.ToString(@"mm\:ss") + "抵达";
                        }
                    }
                }
                else if (Status is CityAnimalStatus.Back)
                {
                    // Same split as Attack, with different wording depending on whether the city
                    // name is shown.
                    if (RemainSecond > 3600)
                    {
                        if (showCityName)
                        {
                            TravelInfo = timeSpan.ToString(@"hh\:mm\:ss") + "从" + CityName + "返回";
                        }
                        else
                        {
                            TravelInfo = timeSpan.ToString(@"hh\:mm\:ss") + "后返回";
                        }
                    }
                    else
                    {
                        if (showCityName)
                        {
                            TravelInfo = timeSpan.ToString(@"mm\:ss") + "从" + CityName + "返回";
                        }
                        else
                        {
                            TravelInfo = timeSpan.ToString(@"mm\:ss") + "后返回";
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// The member names are the strings ClickPageTab parses, and the underlying byte values are
    /// also accepted as numeric text.
    /// </summary>
    public enum CityDetailPageTab : byte
    {
        城池概况,
        我的武将,
        战报,
        进攻条件
    }
}
