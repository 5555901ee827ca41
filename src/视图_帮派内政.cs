/*
 * Shows the player's own faction. Each time the view is shown it asks the server for faction info.
 * The reply handler, registered while the component is enabled, deserializes the member and
 * faction dictionaries into entities and copies their fields into bindable properties. A second
 * handler rebuilds the event log text from a pushed list of strings. The view offers two player
 * actions: leaving the faction and opening the donation view. Leaving only sends a request, so the
 * displayed values change only when a later reply arrives.
 */
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;


public class 视图_帮派内政 : BaseViewModel<视图_帮派内政>
{

    /// <summary>
    /// Holds the faction event entries joined by newlines. Each event-log reply replaces the whole
    /// text instead of adding to it.
    /// </summary>
    string _eventLog;
    public string EventLog
    {
        get { return _eventLog; }
        set { SetProperty(ref _eventLog, value, nameof(EventLog)); }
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

    byte _factionLevel;
    /// <summary>
    /// 帮派等级
    /// </summary>
    public byte FactionLevel
    {
        get { return _factionLevel; }
        set { SetProperty(ref _factionLevel, value, nameof(FactionLevel)); }
    }

    byte _joinedAmount;
    /// <summary>
    /// 当前成员数量
    /// </summary>
    public byte JoinedAmount
    {
        get { return _joinedAmount; }
        set { SetProperty(ref _joinedAmount, value, nameof(JoinedAmount)); }
    }

    byte _maxAmount;
    /// <summary>
    /// 最大成员数量
    /// </summary>
    public byte MaxAmount
    {
        get { return _maxAmount; }
        set { SetProperty(ref _maxAmount, value, nameof(MaxAmount)); }
    }

    int _factionBattleScore;
    /// <summary>
    /// 帮战积分
    /// </summary>
    public int FactionBattleScore
    {
        get { return _factionBattleScore; }
        set { SetProperty(ref _factionBattleScore, value, nameof(FactionBattleScore)); }
    }

    int _factionCost;
    /// <summary>
    /// 资金
    /// </summary>
    public int FactionCost
    {
        get { return _factionCost; }
        set { SetProperty(ref _factionCost, value, nameof(FactionCost)); }
    }

    int _factionContribution;
    /// <summary>
    /// 贡献度
    /// </summary>
    public int FactionContribution
    {
        get { return _factionContribution; }
        set { SetProperty(ref _factionContribution, value, nameof(FactionContribution)); }
    }

    FactionRoleType _myRole;
    /// <summary>
    /// 成员角色
    /// </summary>
    public FactionRoleType MyRole
    {
        get { return _myRole; }
        set { SetProperty(ref _myRole, value, nameof(MyRole)); }
    }

    string _myCreatedAt;
    /// <summary>
    /// 添加时间
    /// </summary>
    public string MyCreatedAt
    {
        get { return _myCreatedAt; }
        set { SetProperty(ref _myCreatedAt, value, nameof(MyCreatedAt)); }
    }

    int _myContribution;
    /// <summary>
    /// 贡献度
    /// </summary>
    public int MyContribution
    {
        get { return _myContribution; }
        set { SetProperty(ref _myContribution, value, nameof(MyContribution)); }
    }
    protected override void OnStart()
    {
       
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable with the same delegates, so each
    /// enable/disable pair leaves no extra registration. Replies that arrive while the component is
    /// disabled are not delivered to this view.
    /// </summary>
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SC_Request_FactionInfo, 帮派_帮派详情);
        NetworkFactory.AddSubEventListener(SubEventCode.SC_Request_FactionEventLog, On帮派_事件记录);
    }
    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SC_Request_FactionInfo, 帮派_帮派详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SC_Request_FactionEventLog, On帮派_事件记录);
    }
    private void On帮派_事件记录(ExitGames.Client.Photon.EventData response)
    {
        // Key 1 carries the log as a list, and the loop below treats each element as a string.
        response.Parameters.TryReadDic(1, out IList eventLogList);


        // The text is reset first so a repeated reply replaces the old log. Entries "a" and "b"
        // yield "a\nb\n", with a newline after the last entry too.
        EventLog = "";
        foreach (string item in eventLogList)
        {
            EventLog += item + "\n";
        }
    }

    private void 帮派_帮派详情(ExitGames.Client.Photon.EventData response)
    {
        // Key 1 holds the player's own member record and key 2 holds the faction record. Each is
        // deserialized into a fresh entity before any property is set.
        response.Parameters.TryReadDic(1, out Dictionary<byte, object> memberDic);
        response.Parameters.TryReadDic(2, out Dictionary<byte, object> factionDic);
        FactionMemberEntity faction_member = new FactionMemberEntity();
        NetworkDataContract<FactionMemberEntity>.Deserialize(memberDic, faction_member);

        FactionEntity faction = new FactionEntity();
        NetworkDataContract<FactionEntity>.Deserialize(factionDic, faction);

        // The faction id comes from the member record, not the faction record, and is stored in
        // the static HeroManager state rather than on this view.
        HeroManager.FactionId = faction_member.FactionId;
        FactionName = faction.Name;
        FactionLevel = faction.Level;
        JoinedAmount = faction.JoinedAmount;
        MaxAmount = faction.MaxAmount;
        FactionBattleScore = faction.FactionBattleScore;
        FactionCost = faction.Cost;
        FactionContribution = faction.Contribution;

        MyRole = faction_member.Role;
        // Invariant culture keeps the creation-time text the same whatever the device's locale is.
        MyCreatedAt = faction_member.CreatedAt.ToString(CultureInfo.InvariantCulture);
        MyContribution = faction_member.Contribution;
    }

    /// <summary>
    /// 脱离帮派
    /// </summary>
    public void 脱离帮派()
    {
        // Only sends the quit request; no property here changes until the server replies.
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_Faction_QuitFaction);
    }
    /// <summary>
    /// 捐献资金
    /// </summary>
    public void 捐献资金()
    {
        // Opens the separate donation view; nothing is sent from here.
        视图_帮派_捐献资金.Show();
    }
    protected override void OnShowStart()
    {
        // Requesting on every show refreshes the panel each time it opens; the reply lands in
        // 帮派_帮派详情.
        NetworkFactory.SendOperationEvent(OperationEventCode.CS_Request_FactionInfo);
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
