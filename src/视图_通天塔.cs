/*
 * Drives the 通天塔 page: when the view starts showing it asks the server for page data, and
 * On通天塔_页面数据 turns the reply into bound state. That state is a ten-floor strip around the current
 * floor, the top-three rank rows, a reward prop list, the player's rank text and RemainDays.
 * OnStart must run before replies are handled, since it looks up the activity metadata used by
 * 开始挑战 and creates the three rank rows that each reply only updates in place.
 */
using Peppermint.DataBinding;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;
using System.Collections;

public class 视图_通天塔 : BaseViewModel<视图_通天塔>
{

    /// <summary>
    /// Registration is paired with the removal in OnDisable, so page-data replies reach this view
    /// only while its component is enabled.
    /// </summary>
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.通天塔_页面数据, On通天塔_页面数据);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.通天塔_页面数据, On通天塔_页面数据);
    }

    /// <summary>
    /// Award texts for rank rows 1 to 3, read by index 0 to 2 in OnStart, so it must hold at least
    /// three entries.
    /// </summary>
    public List<string> 前三名奖励内容;

    public enum FloorStatusType : byte
    {
        未达到,
        进行中,
        已完成
    }
    /// <summary>
    /// One cell of the floor strip; its Status is derived by comparing its Floor against the view's
    /// current Floor.
    /// </summary>
    public class FloorItemViewModel : BindableObject
    {
        private int _floor;
        private FloorStatusType _status;

        public int Floor { get => _floor; set => SetProperty(ref _floor, value); }
        public FloorStatusType Status { get => _status; set => SetProperty(ref _status, value); }
    }
    public ObservableList<FloorItemViewModel> FloorItemList { get; set; } = new ObservableList<FloorItemViewModel>();

    public class PropItemViewModel : BindableObject
    {
        private string _sprite;
        private ICommand _clickPropMeta;
        /// <summary>
        /// The click command captures this row's metadata, so tapping the icon opens the static
        /// detail view for that prop.
        /// </summary>
        public PropItemViewModel(PropObject meta)
        {
            ClickPropMeta = new DelegateCommand(() =>
            {
                视图_道具静态详情.Show(meta);
            });

            Sprite = meta.Icon;
        }
        public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }
        public ICommand ClickPropMeta { get => _clickPropMeta; set => SetProperty(ref _clickPropMeta, value); }
    }

    public ObservableList<PropItemViewModel> PropItemList { get; set; } = new ObservableList<PropItemViewModel>();

    private Hope.Common.Meta.Model.ActivityObject meta;

    private int _floor;
    private string _rank;
    private byte _remainDays;//通天塔结算倒计时，0表示结算中

    public int Floor { get => _floor; set => SetProperty(ref _floor, value); }
    public string Rank { get => _rank; set => SetProperty(ref _rank, value); }
    public byte RemainDays { get => _remainDays; set => SetProperty(ref _remainDays, value); }

    public class RankItemViewModel : BindableObject
    {
        private byte _rank;
        private string _playerName;
        private byte _totalRound;
        private byte _maxFloor;
        private bool _active;
        private string _award;

        public byte Rank { get => _rank; set => SetProperty(ref _rank, value); }
        public string PlayerName { get => _playerName; set => SetProperty(ref _playerName, value); }
        public byte TotalRound { get => _totalRound; set => SetProperty(ref _totalRound, value); }
        public byte MaxFloor { get => _maxFloor; set => SetProperty(ref _maxFloor, value); }
        public bool Active { get => _active; set => SetProperty(ref _active, value); }
        public string Award { get => _award; set => SetProperty(ref _award, value); }
    }
    /// <summary>
    /// Holds the three rows built in OnStart; page replies toggle Active and fill player data but
    /// never add or remove rows, so each Award survives refreshes.
    /// </summary>
    public ObservableList<RankItemViewModel> RankItemList { get; set; } = new ObservableList<RankItemViewModel>();

    public void 查看通天塔排行()
    {
        视图_排行榜.Show(视图_排行榜.RankTypeCode.通天塔榜);
    }

    public void 领取通天塔奖励()
    {

    }

    private void On通天塔_页面数据(EventData response)
    {
        byte floor;
        GameUtils.TryReadDic(response.Parameters, ParameterCode.多用途参数1, out floor);
        IList list;
        GameUtils.TryReadDic(response.Parameters, ParameterCode.多用途参数2, out list);
        IList pList;
        GameUtils.TryReadDic(response.Parameters, ParameterCode.多用途参数3, out pList);
        short rank;
        GameUtils.TryReadDic(response.Parameters, ParameterCode.多用途参数4, out rank);
        byte remainDays;
        GameUtils.TryReadDic(response.Parameters, ParameterCode.多用途参数5, out remainDays);

        // The server value is offset by one to get the current floor, e.g. 9 gives Floor 10.
        Floor = floor + 1;
        // Picks the 7-floor block holding Floor: Floor 10 gives ceil(10/7)-1 = 1, while Floor 7
        // and Floor 1 both give 0.
        var roud = (int)Math.Ceiling(Floor / 7f) - 1;
        FloorItemList.Clear();
        // Ten cells starting at roud*7+1, so windows step by 7 but show 10 floors; for Floor 10
        // the strip is 8–17, with 8–9 已完成, 10 进行中 and 11–17 未达到.
        for (int i = 1; i <= 10; i++)
        {
            var vm = new FloorItemViewModel();
            vm.Floor = roud * 7 + i;
            if (vm.Floor < Floor)
                vm.Status = FloorStatusType.已完成;
            else if (vm.Floor == Floor)
                vm.Status = FloorStatusType.进行中;
            else
                vm.Status = FloorStatusType.未达到;
            FloorItemList.Add(vm);
        }

        // Every row is hidden first, so a rank missing from this reply stays inactive instead of
        // showing data from an earlier reply.
        foreach (var item in RankItemList)
        {
            item.Active = false;
        }
        foreach (Dictionary<byte, object> info in list)
        {
            byte rank1;
            string playerName;
            byte tRound;
            byte maxFloor;
            GameUtils.TryReadDic(info, ParameterCode.多用途参数1, out rank1);
            GameUtils.TryReadDic(info, ParameterCode.多用途参数2, out playerName);
            GameUtils.TryReadDic(info, ParameterCode.多用途参数3, out maxFloor);
            GameUtils.TryReadDic(info, ParameterCode.多用途参数4, out tRound);

            Debug.LogFormat(string.Concat("found player ", playerName));
            // Entries are matched to rows by rank; ranks other than 1–3 find no row and are
            // ignored.
            var item = RankItemList.FirstOrDefault(p => p.Rank == rank1);
            if (item != null)
            {
                item.PlayerName = playerName;
                item.MaxFloor = maxFloor;
                item.TotalRound = tRound;
                item.Active = true;
            }
        }

        PropItemList.Clear();
        // Ids with no PropObject entry are skipped, so PropItemList can be shorter than pList.
        foreach (short id in pList)
        {
            var meta = MetaTable<Hope.Common.Meta.Model.PropObject>.ItemList.FirstOrDefault(p => p.Id == id);
            if (meta != null)
                PropItemList.Add(new PropItemViewModel(meta));
        }

        // Zero or a negative rank shows the fixed not-ranked text instead of a number.
        if (rank > 0)
        {
            Rank = rank.ToString();
        }
        else
        {
            Rank = "未入榜";
        }
        RemainDays = remainDays;
    }

    public void 开始挑战()
    {
        // Sends the Id of the activity found by name in OnStart, plus a fixed byte argument.
        NetworkFactory.SendOperationEvent(OperationEventCode.进入秘境, new object[] { meta.Id, (byte)110 });
    }

    protected override void OnStart()
    {
        // The activity is found by its name; its Id is what 开始挑战 sends.
        meta = MetaTable<Hope.Common.Meta.Model.ActivityObject>.ItemList.FirstOrDefault(p => p.Name == "通天塔");

        RankItemList.Clear();
        RankItemList.Add(new RankItemViewModel()
        {
            Rank = 1,
            Award = 前三名奖励内容[0],
        });
        RankItemList.Add(new RankItemViewModel()
        {
            Rank = 2,
            Award = 前三名奖励内容[1],
        });
        RankItemList.Add(new RankItemViewModel()
        {
            Rank = 3,
            Award = 前三名奖励内容[2],
        });


    }
    protected override void OnShowStart()
    {
        // The reply is handled later by On通天塔_页面数据; nothing here waits for it.
        NetworkFactory.SendOperationEvent(OperationEventCode.通天塔_页面数据);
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
}
