/*
 * View model for the personal league activity page. At start it looks up the 个人联赛 activity meta,
 * and every menu request then sends that meta's Id. Showing the view sends the 返回 menu value, and
 * hiding it sends 取消匹配. The server's 个人联赛_页面数据 event fills today's count, the remaining seconds,
 * the end date, the matching flag and the player's own rank and score, and it rebuilds the ranking
 * list. A coroutine counts the seconds down once per second and shows them as hh:mm:ss, or as 未开始
 * at zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using MongoDB.Bson;
using Peppermint.DataBinding;
using Button = UnityEngine.UI.Button;
using PlayerPrefs = UnityEngine.PlayerPrefs;

public class 视图_个人联赛 : BaseViewModel<视图_个人联赛>
{
    /// <summary>
    /// Rebuilt from scratch on each page-data event.
    /// </summary>
    public ObservableList<RankItemViewModel> RankItemList { get; set; } = new ObservableList<RankItemViewModel>();
    private ActivityObject meta;

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.个人联赛_页面数据, On个人联赛_页面数据);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.个人联赛_页面数据, On个人联赛_页面数据);
    }

    public void 查看排名()
    {
        视图_排行榜.Show(视图_排行榜.RankTypeCode.个人联赛榜);
    }

    private void On个人联赛_页面数据(EventData response)
    {
        // Keys 1 to 7 of the event each carry one page field; the ranking rows come as a list
        // under key 7.
        GameUtils.TryReadDic(response.Parameters, 1, out byte todayAmount);
        GameUtils.TryReadDic(response.Parameters, 2, out short seconds);

        GameUtils.TryReadDic(response.Parameters, 3, out System.DateTime endTime);
        GameUtils.TryReadDic(response.Parameters, 4, out bool matching);
        GameUtils.TryReadDic(response.Parameters, 5, out byte rank);
        GameUtils.TryReadDic(response.Parameters, 6, out short score);
        GameUtils.TryReadDic(response.Parameters, 7, out IList playerInfoDic);

        UnityEngine.Debug.LogFormat("On个人联赛_页面数据 " + seconds);
        TodayAmount = todayAmount;
        // Only the private counter is set here. RemainString is refreshed on the coroutine's next
        // tick, up to one second later.
        _seconds = seconds;
        // The backslashes escape the colons, and the Chinese characters pass into the date text
        // unchanged.
        EndDate = endTime.ToString(@"yyyy年MM月dd日HH\:mm\:ss");
        Matching = matching;
        Rank = rank;
        Score = score;

        RankItemList.Clear();
        // Each element is cast to Dictionary<byte, object> by the foreach. Inside it, keys 1 to 3
        // hold rank, name and score.
        foreach (Dictionary<byte, object> dic in playerInfoDic)
        {
            GameUtils.TryReadDic(dic, 1, out byte itemRank);
            GameUtils.TryReadDic(dic, 2, out string playerName);
            GameUtils.TryReadDic(dic, 3, out short itemScore);

            var itemVM = new RankItemViewModel
            {
                Rank = itemRank,
                PlayerName = playerName,
                Score = itemScore
            };
            RankItemList.Add(itemVM);
        }
    }

    /// <summary>
    /// One bound row of the ranking list.
    /// </summary>
    public class RankItemViewModel : BindableObject
    {
        private byte _rank;
        private string _playerName;
        private int _score;

        public byte Rank
        {
            get { return _rank; }
            set { this.SetProperty(ref _rank, value); }
        }

        public string PlayerName
        {
            get { return _playerName; }
            set { this.SetProperty(ref _playerName, value); }
        }

        public int Score
        {
            get { return _score; }
            set { this.SetProperty(ref _score, value); }
        }
    }

    private byte _todayAmount;
    private byte _rank;
    private int _score;

    public byte TodayAmount
    {
        get { return _todayAmount; }
        set { this.SetProperty(ref _todayAmount, value); }
    }

    public byte Rank
    {
        get { return _rank; }
        set { this.SetProperty(ref _rank, value); }
    }

    public int Score
    {
        get { return _score; }
        set { this.SetProperty(ref _score, value); }
    }

    private short _seconds;
    private string _remainString;
    private string _endDate;
    private bool _matching;
    private ICommand _matchCommand;
    private ICommand _cancelCommand;

    public string RemainString
    {
        get { return _remainString; }
        set { this.SetProperty(ref _remainString, value); }
    }

    public string EndDate
    {
        get { return _endDate; }
        set { this.SetProperty(ref _endDate, value); }
    }

    public bool Matching
    {
        get { return _matching; }
        set { this.SetProperty(ref _matching, value); }
    }

    public ICommand MatchCommand
    {
        get { return _matchCommand; }
        set { this.SetProperty(ref _matchCommand, value); }
    }
    public ICommand CancelCommand
    {
        get { return _cancelCommand; }
        set { this.SetProperty(ref _cancelCommand, value); }
    }

    protected override void OnStart()
    {
        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
        // The activity is found by its display name. Later menu requests use meta.Id.
        meta = MetaTable<ActivityObject>.ItemList.FirstOrDefault(p => p.Name == "个人联赛");
        MatchCommand = new DelegateCommand(OnClickMatchCommand);
        CancelCommand = new DelegateCommand(OnClickCancelCommand);
    }

    private void OnClickCancelCommand()
    {
        // Sends the cancel through InvokeActivityMenu, while the match button sends the same menu
        // value through SendOperationEvent.
        NetworkFactory.InvokeActivityMenu(meta.Id, (byte)ActivityPersonalLeagueMenu.取消匹配);
    }

    private void OnClickMatchCommand()
    {
        // One button toggles between states: it cancels while matching and starts an automatic
        // challenge otherwise. Matching itself only changes when the server sends page data.
        if (Matching)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.个人联赛_菜单, meta.Id, (byte)ActivityPersonalLeagueMenu.取消匹配);
        }
        else
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.个人联赛_菜单, meta.Id, (byte)ActivityPersonalLeagueMenu.自动挑战);
        }


    }

    IEnumerator<float> CountDown()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1);
            // The count is a short, so at most 32767 seconds, about nine hours. Because of that,
            // the hh field never wraps past a day. For example, 3725 becomes 3724 and shows
            // 01:02:04.
            if (_seconds > 0)
            {
                _seconds--;
                var timeSpan = System.TimeSpan.FromSeconds(_seconds);
                RemainString = timeSpan.ToString(@"hh\:mm\:ss");
            }

            else
            {
                // Shown once the counter reaches zero, and also before any page data has arrived.
                RemainString = "未开始";
            }

        }
    }

    protected override void OnShowStart()
    {
        // Sent on every show, so the server gets the 返回 menu value each time the page opens.
        NetworkFactory.SendOperationEvent(OperationEventCode.个人联赛_菜单, meta.Id, (byte)ActivityPersonalLeagueMenu.返回);
    }

    protected override void OnShowFinished() { }

    protected override void OnHideStart()
    {
        // Hiding the page always sends a cancel-match request, even when no match is in progress.
        NetworkFactory.SendOperationEvent(OperationEventCode.个人联赛_菜单, meta.Id, (byte)ActivityPersonalLeagueMenu.取消匹配);
    }

    protected override void OnHideFinished() { }
}
