/*
 * Holds the data behind a ranking screen with nine boards. Each board is an observable list of
 * rows, and one set of scalar properties describes the local player's own row. Choosing a board
 * through Show, the button handler or the show lifecycle stores it in RankType and sends the
 * matching ranking request. The server's reply arrives as a sub-event that OnEnable subscribed to,
 * and its handler rebuilds the matching list. The reply handlers read parameter 1 as the list of
 * ranked entries and parameter 2 as the player's own entry, deserialising each dictionary into a
 * typed rank item before copying fields into view models. The own-row properties are shared by the
 * boards, so they show whatever the last reply to set them wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

/// <summary>
/// Binding source for the ranking view; the Instance used by Show and the OnStart and OnShowStart
/// hooks that drive the first request come from the BaseViewModel base.
/// </summary>
public class 视图_排行榜 : BaseViewModel<视图_排行榜>
{
    /// <summary>
    /// Rows of the level board, rebuilt from scratch by On排行榜_等级排行榜 on each RankList1 reply; the
    /// lists below follow the same clear-then-fill pattern with their own handlers.
    /// </summary>
    public ObservableList<ItemViewModel> 等级排行榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    /// <summary>
    /// Rows on this board set AnimalName rather than FactionName.
    /// </summary>
    public ObservableList<ItemViewModel> 武将战力榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    public ObservableList<ItemViewModel> 个人联赛榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    /// <summary>
    /// Guild-score rows carry no PlayerName, only rank, score and faction name.
    /// </summary>
    public ObservableList<ItemViewModel> 帮战积分榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    public ObservableList<ItemViewModel> 通天塔榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    /// <summary>
    /// Filled by On排行榜_VIP from RankList7 replies; rows show a name from the VIP table instead of a
    /// number.
    /// </summary>
    public ObservableList<ItemViewModel> 官职排行榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    public ObservableList<ItemViewModel> 城堡等级榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    public ObservableList<ItemViewModel> 杀敌排行榜 { get; set; } =
        new ObservableList<ItemViewModel>();

    /// <summary>
    /// Backing fields for the local player's own row. They are not kept per board, so every handler
    /// that writes them overwrites the previous board's values.
    /// </summary>
    private string _rank;
    private string _rankValue;
    private string _factionName;
    private string _playerName;
    private string _animalName;
    /// <summary>
    /// Currently selected board; OnShowStart sends the request for it again whenever the view is
    /// shown.
    /// </summary>
    private RankTypeCode _rankType;

    /// <summary>
    /// Subscribes one handler per sub-event code. The codes are not in enum order: RankList7 feeds
    /// the 官职 board through On排行榜_VIP, and RankList5 feeds the tower board.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.RankList1, On排行榜_等级排行榜);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList2, On排行榜_武将战力榜);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList3, On排行榜_个人联赛榜);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList7, On排行榜_VIP);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList5, On排行榜_通天塔排行榜);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList4, On排行榜_帮战积分榜);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList6, On排行榜_消费榜);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList8, On排行榜_SLG_城堡);
        NetworkFactory.AddSubEventListener(SubEventCode.RankList9, On排行榜_SLG_杀敌);
    }


    /// <summary>
    /// Removes exactly the pairs added in OnEnable. Passing the same method groups detaches them
    /// because delegates compare equal by target and method, so replies arriving while disabled
    /// reach none of these handlers.
    /// </summary>
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList1, On排行榜_等级排行榜);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList2, On排行榜_武将战力榜);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList3, On排行榜_个人联赛榜);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList7, On排行榜_VIP);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList5, On排行榜_通天塔排行榜);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList4, On排行榜_帮战积分榜);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList6, On排行榜_消费榜);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList8, On排行榜_SLG_城堡);
        NetworkFactory.RemoveSubEventListener(SubEventCode.RankList9, On排行榜_SLG_杀敌);
    }

    /// <summary>
    /// Rebuilds the kill board. The list is cleared first, so a repeated reply replaces the rows
    /// instead of appending to them. Parameter 1 is expected to be a list of dictionaries, each
    /// deserialised into an SLGSoldierEliminateRankItem.
    /// </summary>
    private void On排行榜_SLG_杀敌(EventData response)
    {
        杀敌排行榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        Debug.LogFormat("-------------- 杀敌排行榜 " + rankArray.Count);
        // Parameter 2 is present only when the reply includes the player's own entry; without it,
        // the own row shows rank "-" and 未上榜 as its value.
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> mineResult))
        {
            var mineRankItem = new SLGSoldierEliminateRankItem();
            NetworkDataContract<SLGSoldierEliminateRankItem>.Deserialize(mineResult, mineRankItem);
            RankValue = mineRankItem.Amount.ToString();
            Rank = mineRankItem.Rank.ToString();
            FactionName = mineRankItem.FactionName;
            // Kill ranks have no general column, so AnimalName is fixed to a dash.
            AnimalName = "-";
            PlayerName = mineRankItem.PlayerName;
        }
        else
        {
            Rank = "-";
            RankValue = "未上榜";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        // Each row copies the rank, name, kill amount as text, and faction. Rank stays an int on
        // rows, while the own row uses strings so it can show a dash.
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new SLGSoldierEliminateRankItem();
            NetworkDataContract<SLGSoldierEliminateRankItem>.Deserialize(item, rank);
            var itemViewModel = new ItemViewModel
            {
                Rank = rank.Rank,
                PlayerName = rank.PlayerName,
                RankValue = rank.Amount.ToString(),
                FactionName = rank.FactionName,
            };
            杀敌排行榜.Add(itemViewModel);
        }
    }

    /// <summary>
    /// Same shape as the kill board, with the castle Level as the ranked value: a castle at level
    /// 12 shows RankValue "12".
    /// </summary>
    private void On排行榜_SLG_城堡(EventData response)
    {
        城堡等级榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        Debug.LogFormat("-------------- 城堡等级榜 " + rankArray.Count);
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> mineResult))
        {
            var mineRankItem = new SLGCastleRankItem();
            NetworkDataContract<SLGCastleRankItem>.Deserialize(mineResult, mineRankItem);
            RankValue = mineRankItem.Level.ToString();
            Rank = mineRankItem.Rank.ToString();
            FactionName = mineRankItem.FactionName;
            AnimalName = "-";
            PlayerName = mineRankItem.PlayerName;
        }
        else
        {
            Rank = "-";
            RankValue = "未上榜";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new SLGCastleRankItem();
            NetworkDataContract<SLGCastleRankItem>.Deserialize(item, rank);
            var itemViewModel = new ItemViewModel
            {
                Rank = rank.Rank,
                PlayerName = rank.PlayerName,
                RankValue = rank.Level.ToString(),
                FactionName = rank.FactionName,
            };
            城堡等级榜.Add(itemViewModel);
        }
    }

    /// <summary>
    /// Fills the 官职 board. Each entry's numeric Level is looked up by Id in the VIPObject meta
    /// table, and the row displays that entry's Name; for example, Level 3 shows the Name of the
    /// VIPObject whose Id is 3.
    /// </summary>
    private void On排行榜_VIP(EventData response)
    {
        官职排行榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        Debug.LogFormat("-------------- On排行榜_VIP " + rankArray.Count);
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> result))
        {
            var mineRankItem = new VipLevelRankItem();
            NetworkDataContract<VipLevelRankItem>.Deserialize(result, mineRankItem);
            var vip = Hope.Common.Meta.MetaTable<Hope.Common.Meta.Model.VIPObject>.ItemList.FirstOrDefault(
                p => p.Id == mineRankItem.Level);
            // The own row falls back to 布衣 when no table entry matches. This is also the text
            // shown when the reply has no own entry at all.
            if (vip == null)
            {
                RankValue = "布衣";
            }
            else
            {
                RankValue = vip.Name;
            }
            Rank = mineRankItem.Rank.ToString();
            FactionName = mineRankItem.FactionName;
            AnimalName = "-";
            PlayerName = mineRankItem.PlayerName;
        }
        else
        {
            Rank = "-";
            RankValue = "布衣";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new VipLevelRankItem();
            NetworkDataContract<VipLevelRankItem>.Deserialize(item, rank);
            var vip = Hope.Common.Meta.MetaTable<Hope.Common.Meta.Model.VIPObject>.ItemList.FirstOrDefault(
                p => p.Id == rank.Level);
            // Rows whose level has no table entry are dropped rather than shown. This list can
            // therefore be shorter than the server's array, and the remaining rows keep their
            // server Rank values, which can leave gaps in the numbering.
            if (vip != null)
            {
                ItemViewModel itemViewModel = new ItemViewModel
                {
                    Rank = rank.Rank,
                    PlayerName = rank.PlayerName,
                    RankValue = vip.Name,
                    FactionName = rank.FactionName,
                };
                官职排行榜.Add(itemViewModel);
            }
        }
    }

    /// <summary>
    /// Guild-score reply: the own row describes a faction, so its PlayerName is set to a dash, and
    /// list rows leave PlayerName unset.
    /// </summary>
    private void On排行榜_帮战积分榜(EventData response)
    {
        帮战积分榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        // Unlike the SLG boards, an unranked guild shows a plain dash as its value rather than
        // 未上榜.
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> result))
        {
            var mineRankItem = new FactionScoreRankItem();
            NetworkDataContract<FactionScoreRankItem>.Deserialize(result, mineRankItem);
            Rank = mineRankItem.Rank.ToString();
            RankValue = mineRankItem.Score.ToString();
            FactionName = mineRankItem.FactionName;
            AnimalName = "-";
            PlayerName = "-";
        }
        else
        {
            Rank = "-";
            RankValue = "-";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new FactionScoreRankItem();
            NetworkDataContract<FactionScoreRankItem>.Deserialize(item, rank);
            ItemViewModel itemViewModel = new ItemViewModel
            {
                Rank = rank.Rank,
                RankValue = rank.Score.ToString(),
                FactionName = rank.FactionName,
            };
            帮战积分榜.Add(itemViewModel);
        }
    }

    /// <summary>
    /// Tower reply: the ranked value is the floor reached, converted to text for both the own row
    /// and each list row.
    /// </summary>
    private void On排行榜_通天塔排行榜(EventData response)
    {
        通天塔榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> result))
        {
            var mineRankItem = new TowerFloorRankItem();
            NetworkDataContract<TowerFloorRankItem>.Deserialize(result, mineRankItem);
            Rank = mineRankItem.Rank.ToString();
            RankValue = mineRankItem.Floor.ToString();
            FactionName = mineRankItem.FactionName;
            AnimalName = "-";
            PlayerName = mineRankItem.PlayerName;
        }
        else
        {
            Rank = "-";
            RankValue = "-";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new TowerFloorRankItem();
            NetworkDataContract<TowerFloorRankItem>.Deserialize(item, rank);
            ItemViewModel itemViewModel = new ItemViewModel
            {
                Rank = rank.Rank,
                PlayerName = rank.PlayerName,
                RankValue = rank.Floor.ToString(),
                FactionName = rank.FactionName,
            };
            通天塔榜.Add(itemViewModel);
        }
    }

    /// <summary>
    /// League reply: the ranked value is LeagueScore, with the same own-row fallback of dashes as
    /// the level and tower boards.
    /// </summary>
    private void On排行榜_个人联赛榜(EventData response)
    {
        个人联赛榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> mineResult))
        {
            var mineRankItem = new LeagueScoreRankItem();
            NetworkDataContract<LeagueScoreRankItem>.Deserialize(mineResult, mineRankItem);
            Rank = mineRankItem.Rank.ToString();
            RankValue = mineRankItem.LeagueScore.ToString();
            FactionName = mineRankItem.FactionName;
            AnimalName = "-";
            PlayerName = mineRankItem.PlayerName;
        }
        else
        {
            Rank = "-";
            RankValue = "-";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new LeagueScoreRankItem();
            NetworkDataContract<LeagueScoreRankItem>.Deserialize(item, rank);
            ItemViewModel itemViewModel = new ItemViewModel
            {
                Rank = rank.Rank,
                PlayerName = rank.PlayerName,
                RankValue = rank.LeagueScore.ToString(),
                FactionName = rank.FactionName,
            };
            个人联赛榜.Add(itemViewModel);
        }
    }

    private void On排行榜_消费榜(EventData response)
    {
    }

    /// <summary>
    /// General-power reply. Unlike the other boards, the own row shows AnimalName and a dash for
    /// FactionName, and rows carry AnimalName instead of FactionName.
    /// </summary>
    private void On排行榜_武将战力榜(EventData response)
    {
        武将战力榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> mineResult))
        {
            var mineRankItem = new AnimalPowerRankItem();
            NetworkDataContract<AnimalPowerRankItem>.Deserialize(mineResult, mineRankItem);
            Rank = mineRankItem.Rank.ToString();
            RankValue = mineRankItem.AnimalPower.ToString();
            FactionName = "-";
            AnimalName = mineRankItem.AnimalName;
            PlayerName = mineRankItem.PlayerName;
        }
        else
        {
            Rank = "-";
            RankValue = "-";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new AnimalPowerRankItem();
            NetworkDataContract<AnimalPowerRankItem>.Deserialize(item, rank);
            var itemViewModel = new ItemViewModel
            {
                Rank = rank.Rank,
                PlayerName = rank.PlayerName,
                RankValue = rank.AnimalPower.ToString(),
                AnimalName = rank.AnimalName,
            };
            武将战力榜.Add(itemViewModel);
        }
    }

    /// <summary>
    /// Level reply: the ranked value is PlayerLevel, and both the own row and list rows include the
    /// faction name.
    /// </summary>
    private void On排行榜_等级排行榜(EventData response)
    {
        等级排行榜.Clear();
        GameUtils.TryReadDic(response.Parameters, 1, out System.Collections.IList rankArray);
        if (GameUtils.TryReadDic(response.Parameters, 2, out Dictionary<byte, object> result))
        {
            var mineRankItem = new PlayerLevelRankItem();
            NetworkDataContract<PlayerLevelRankItem>.Deserialize(result, mineRankItem);
            Rank = mineRankItem.Rank.ToString();
            RankValue = mineRankItem.PlayerLevel.ToString();
            FactionName = mineRankItem.FactionName;
            AnimalName = "-";
            PlayerName = mineRankItem.PlayerName;
        }
        else
        {
            Rank = "-";
            RankValue = "-";
            FactionName = "-";
            AnimalName = "-";
            PlayerName = "";
        }
        foreach (Dictionary<byte, object> item in rankArray)
        {
            var rank = new PlayerLevelRankItem();
            NetworkDataContract<PlayerLevelRankItem>.Deserialize(item, rank);
            ItemViewModel itemViewModel = new ItemViewModel
            {
                Rank = rank.Rank,
                PlayerName = rank.PlayerName,
                RankValue = rank.PlayerLevel.ToString(),
                FactionName = rank.FactionName,
            };
            等级排行榜.Add(itemViewModel);
        }
    }

    /// <summary>
    /// Stores the choice first, then sends the request whose reply refills the chosen list. The
    /// list itself is not cleared here, so the previous rows stay visible until the reply arrives.
    /// </summary>
    private void OnClickRankType(RankTypeCode rankTypeCode)
    {
        RankType = rankTypeCode;
        // Request codes do not follow enum order. Most are the enum value plus one (等级排行榜 0 →
        // RankList1, 官职排行榜 6 → RankList7), but 通天塔榜 3 maps to RankList5 and 帮战积分榜 4 maps to
        // RankList4, so the switch cannot be replaced with a cast.
        switch (RankType)
        {
            case RankTypeCode.个人联赛榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList3);
                break;
            case RankTypeCode.通天塔榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList5);
                break;
            case RankTypeCode.帮战积分榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList4);
                break;
            case RankTypeCode.等级排行榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList1);
                break;
            case RankTypeCode.武将战力榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList2);
                break;
            case RankTypeCode.玩家消费榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList6);
                break;
            case RankTypeCode.官职排行榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList7);
                break;
            case RankTypeCode.城堡等级榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList8);
                break;
            case RankTypeCode.杀敌排行榜:
                NetworkFactory.SendOperationEvent(OperationEventCode.RankList9);
                break;
            default:
                // Reached for values outside the nine members, such as a numeric string parsed by
                // 点击排行榜按钮. RankType has already been assigned by this point, and the log line
                // below is skipped.
                throw new ArgumentOutOfRangeException();
        }
        Debug.LogFormat("rank type change to " + RankType);
    }

    /// <summary>
    /// Own-row rank kept as text so it can hold "-" when the player is unranked; SetProperty stores
    /// the value and notifies bound views.
    /// </summary>
    public string Rank
    {
        get { return _rank; }

        set { this.SetProperty(ref _rank, value); }
    }

    public string RankValue
    {
        get { return _rankValue; }

        set { this.SetProperty(ref _rankValue, value); }
    }

    public string FactionName
    {
        get { return _factionName; }

        set { this.SetProperty(ref _factionName, value); }
    }

    public string PlayerName
    {
        get { return _playerName; }

        set { this.SetProperty(ref _playerName, value); }
    }

    public string AnimalName
    {
        get { return _animalName; }

        set { this.SetProperty(ref _animalName, value); }
    }

    public RankTypeCode RankType
    {
        get { return _rankType; }

        set { this.SetProperty(ref _rankType, value); }
    }

    /// <summary>
    /// Static entry point: sets the board on the shared instance before loading the ranking node,
    /// so OnShowStart requests that board.
    /// </summary>
    public static void Show(RankTypeCode rankTypeCode)
    {
        Instance.RankType = rankTypeCode;
        GraphNodeLoader.LoadNode("其他", "排行榜");
    }

    /// <summary>
    /// Default board when the view model starts.
    /// </summary>
    protected override void OnStart()
    {
        RankType = RankTypeCode.城堡等级榜;
    }

    /// <summary>
    /// Each time the view starts showing, the current board is requested again so its list is
    /// refreshed.
    /// </summary>
    protected override void OnShowStart()
    {
        OnClickRankType(RankType);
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
		
    /// <summary>
    /// Bound to the board buttons; the string is parsed as an enum member name such as "通天塔榜", and
    /// unknown names are ignored. Enum.TryParse also accepts numeric text, so "3" selects 通天塔榜,
    /// while a number such as "20" parses to an undefined value and reaches the throwing default
    /// case.
    /// </summary>
    public void 点击排行榜按钮(string rankName)
    {
        RankTypeCode rankTypeCode;
        if (!Enum.TryParse(rankName, out rankTypeCode))return;
        OnClickRankType(rankTypeCode);
    }
    /// <summary>
    /// Board identifiers with byte values 0 to 8 in declaration order; their names double as the
    /// strings passed to 点击排行榜按钮.
    /// </summary>
    public enum RankTypeCode:byte
    {
        等级排行榜,
        武将战力榜,
        个人联赛榜,
        通天塔榜,
        帮战积分榜,
        玩家消费榜,
        官职排行榜,
        城堡等级榜,
        杀敌排行榜,
    }

    /// <summary>
    /// One bindable row in a board list; the handlers here fill Rank, PlayerName, RankValue and
    /// either FactionName or AnimalName.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        private int _rank;
        private string _animalName;
        private string _rankValue;
        private int _totalCost;
        private string _playerName;
        private CountryTypeCode _country;
        private int _level;
        private int _totalAmount;
        private string _factionName;
        private string _lordName;

        public int Rank
        {
            get { return _rank; }
            set { this.SetProperty(ref _rank, value); }
        }

        public string AnimalName
        {
            get { return _animalName; }
            set { this.SetProperty(ref _animalName, value); }
        }

        /// <summary>
        /// Ranked value preformatted as text, since boards differ in what it holds: a level, a
        /// score, a floor, a kill count or a VIP name.
        /// </summary>
        public string RankValue
        {
            get { return _rankValue; }
            set { this.SetProperty(ref _rankValue, value); }
        }

        public int TotalCost
        {
            get { return _totalCost; }
            set { this.SetProperty(ref _totalCost, value); }
        }
        
        public string PlayerName
        {
            get { return _playerName; }
            set { this.SetProperty(ref _playerName, value); }
        }

        public CountryTypeCode Country
        {
            get { return _country; }
            set { this.SetProperty(ref _country, value); }
        }

        public int Level
        {
            get { return _level; }
            set { this.SetProperty(ref _level, value); }
        }

        public int TotalAmount
        {
            get { return _totalAmount; }
            set { this.SetProperty(ref _totalAmount, value); }
        }

        public string FactionName
        {
            get { return _factionName; }
            set { this.SetProperty(ref _factionName, value); }
        }

        public string LordName
        {
            get { return _lordName; }
            set { this.SetProperty(ref _lordName, value); }
        }
    }
}
