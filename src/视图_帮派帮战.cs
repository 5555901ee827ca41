/*
 * Drives the faction-battle panel. Showing it fills ModelName from the model meta table and asks
 * the server to start showing battle ranks; hiding sends the matching hide request. While the
 * component is enabled, a push handler stores the player's score and the remaining seconds. A
 * coroutine started in OnStart restarts itself every second, decrements those seconds and formats
 * them into TimeLeft, so the countdown runs locally between pushes. The tab enum chooses between
 * the faction and personal ranking pages.
 */
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class 视图_帮派帮战 : BaseViewModel<视图_帮派帮战>
{

    public enum FactionBattlePageTabEnum:byte
    {
        帮派排名,
        个人排名,

    }



    public ObservableList<FactionItemViewModel> FactionViewModelList { get; set; } = new ObservableList<FactionItemViewModel>();
    public ObservableList<MemberItemViewModel> MemberViewModelList { get; set; } = new ObservableList<MemberItemViewModel>();
    /// <summary>
    /// 帮派排名
    /// </summary>
    public class FactionItemViewModel : BindableObject
    {
        int _rank;
        /// <summary>
        /// 排名
        /// </summary>
        public int Rank
        {
            get { return _rank; }
            set { SetProperty(ref _rank, value, nameof(Rank)); }
        }

        string _factionName;
        /// <summary>
        /// 帮派名称
        /// </summary>
        public string FactionName
        {
            get { return _factionName; }
            set { SetProperty(ref _factionName, value, nameof(FactionName)); }
        }

        int _memberAmount;
        /// <summary>
        /// 成员数量
        /// </summary>
        public int MemberAmount
        {
            get { return _memberAmount; }
            set { SetProperty(ref _memberAmount, value, nameof(MemberAmount)); }
        }

        long _score;
        /// <summary>
        /// 帮派分数
        /// </summary>
        public long Score
        {
            get { return _score; }
            set { SetProperty(ref _score, value, nameof(Score)); }
        }
    }
    public class MemberItemViewModel : BindableObject
    {

        int _rank;
        /// <summary>
        /// 排名
        /// </summary>
        public int Rank
        {
            get { return _rank; }
            set { SetProperty(ref _rank, value, nameof(Rank)); }
        }

        string _playerName;
        /// <summary>
        /// 玩家名称
        /// </summary>
        public string PlayerName
        {
            get { return _playerName; }
            set { SetProperty(ref _playerName, value, nameof(PlayerName)); }
        }

        FactionRoleType _role;
        /// <summary>
        /// 角色
        /// </summary>
        public FactionRoleType Role
        {
            get { return _role; }
            set { SetProperty(ref _role, value, nameof(Role)); }
        }

        long _score;
        /// <summary>
        /// 玩家分数
        /// </summary>
        public long Score
        {
            get { return _score; }
            set { SetProperty(ref _score, value, nameof(Score)); }
        }
    }






    string _modelName;
    public string ModelName
    {
        get => _modelName;
        set => SetProperty(ref _modelName, value, nameof(ModelName));
    }

    string _timeLeft;
    public string TimeLeft
    {
        get => _timeLeft;
        set => SetProperty(ref _timeLeft, value, nameof(TimeLeft));
    }

    long _myScore;
    public long MyScore
    {
        get { return _myScore; }
        set { SetProperty(ref _myScore, value, nameof(MyScore)); }
    }

    FactionBattlePageTabEnum _factionBattlePageTab;
    public FactionBattlePageTabEnum FactionBattlePageTab
    {
        get { return _factionBattlePageTab; }
        set { SetProperty(ref _factionBattlePageTab, value, nameof(FactionBattlePageTab)); }
    }

    /// <summary>
    /// Parses the tab by enum member name. Enum.TryParse also accepts numeric text, so "1" selects
    /// 个人排名, and any text that fails to parse leaves the current tab unchanged.
    /// </summary>
    public void OnClickPageTab(string tabName)
    {
        if (Enum.TryParse(tabName, out FactionBattlePageTabEnum pageTabs))
        {
            FactionBattlePageTab = pageTabs;
        }
    }


    protected override void OnStart()
    {
        // Starts the one-second countdown loop, which then keeps going by restarting itself rather
        // than being called again here.
        StartCoroutine(TimeCountDown());
    }


    IEnumerator TimeCountDown()
    {
        // The first update comes one second after start, so TimeLeft is not set until then.
        yield return new WaitForSeconds(1);
        if (_leftSeconds > 0)
        {
            // The value is decremented before formatting, so the text shows the seconds still left
            // after this tick. For example, 90061 becomes 90060, shown as 01.01:01:00 under the
            // dd.hh:mm:ss format.
            _leftSeconds--;
            TimeSpan timeSpan = TimeSpan.FromSeconds(_leftSeconds);
            TimeLeft = "帮派攻城战结束:" + timeSpan.ToString(@"dd\.hh\:mm\:ss");
        }
        else
        {
            // At zero the text switches to the finished message and stays there until a push sets
            // _leftSeconds above zero again.
            TimeLeft = $"<color=red>已结束</color>";
        }
        // Each run launches the next, so the loop never ends by itself; it continues for as long
        // as Unity keeps running coroutines on this component.
        StartCoroutine(TimeCountDown());
    }

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(Hope.Common.Code.SubEventCode.SC_Push_FactionBattleRank, 帮派_推送帮战排名);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(Hope.Common.Code.SubEventCode.SC_Push_FactionBattleRank, 帮派_推送帮战排名);
    }

    /// <summary>
    /// 查看排名（弹窗）
    /// </summary>
    public void 查看排名()
    {
        视图_排行榜.Show(视图_排行榜.RankTypeCode.帮战积分榜);
    }
    /// <summary>
    /// Seconds left in the battle. Each push overwrites the value, and TimeCountDown counts it down
    /// in between.
    /// </summary>
    int _leftSeconds;
    private void 帮派_推送帮战排名(ExitGames.Client.Photon.EventData response)
    {
        // Keys 1 and 2 carry the faction and member rank lists, key 3 the player's score and key 4
        // the seconds remaining.
        response.Parameters.TryReadDic(1, out IList factionList);
        response.Parameters.TryReadDic(2, out IList memberList);
        response.Parameters.TryReadDic(3, out long score);
        response.Parameters.TryReadDic(4, out int lastSecond);
        // Taking the server's value on each push replaces whatever the local one-second countdown
        // had reached.
        _leftSeconds = lastSecond;
        MyScore = score;
        GameLog.Info("帮派_推送帮战排名:" + _leftSeconds);

        FactionViewModelList.Clear();
        MemberViewModelList.Clear();
    }

    /// <summary>
    /// 挑战领主
    /// </summary>
    public void 挑战()
    {
        NetworkFactory.SendOperationEvent(Hope.Common.Code.OperationEventCode.CS_Faction_ApplyFactionBattle);
    }

    protected override void OnShowStart()
    {
        // Takes the first meta-table entry whose Id is 60; if there is none, ModelName keeps its
        // previous value.
        ModelObject modelObject = MetaTable<ModelObject>.ItemList.FirstOrDefault((ModelObject p) => { return p.Id == 60; });
        if (modelObject != null)
        {
            ModelName = modelObject.Name;
        }
        NetworkFactory.SendOperationEvent(Hope.Common.Code.OperationEventCode.CS_Faction_RequestShowBattleRank);
    }


    protected override void OnShowFinished()
    {
    }


    protected override void OnHideStart()
    {
        // Mirrors the show-rank request sent in OnShowStart.
        NetworkFactory.SendOperationEvent(Hope.Common.Code.OperationEventCode.CS_Faction_RequestHideBattleRank);
    }


    protected override void OnHideFinished()
    {
    }
}
