/*
 * Drives a data-bound panel that pages through the VIPObject meta table. For the row being viewed
 * it shows the name, requirements, description and daily 银币/元宝 amounts, and beside them the
 * player's own level and progress bars toward the level after it. The player's state lives in
 * _vipEntity, which OnStart seeds at level 1 and the server's 官职_获取信息 reply refills; OnShowStart
 * requests that reply, and OnEnable subscribes to it. Every display change goes through 展示官职信息,
 * which the paging commands call with a neighbouring row. The claim, donate and return commands
 * only send operation codes and change no local state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_官职系统 : BaseViewModel<视图_官职系统>
{
    /// <summary>
    /// Player's own state: Level picks the row treated as current, and PayYB and DonateYB feed the
    /// bars. It must exist before a reply arrives, because the handler passes it to Deserialize as
    /// the target and then reads its Level.
    /// </summary>
    private VIPEntity _vipEntity;

    private string     _vipName;
    private string     _vipNeed;
    private string     _vipDesc;
    private string     _activeVipName;
    private int        _sliverAmount;
    private int        _crystalAmount;
    private string     _nextNeed;
    private bool       _activeLevel;
    private ICommand   _lastCommand;
    private ICommand   _nextCommand;
    private ICommand   _receiveSliverCommand;
    private ICommand   _receiveCrystalCommand;
    private ICommand   _donateCommand;
    private ICommand   _returnCommand;
    private int        _sliverDayAmount;
    private int        _crystalDayAmount;
    private int        _payAmount;
    private int        _payMaxAmount;
    private float      _payBar;
    private int        _donateAmount;
    private int        _donateMaxAmount;
    private float      _donateBar;

    private void OnEnable()
    {
        // Subscribed only while enabled, and OnDisable removes the same handler, so a disabled
        // panel stops reacting to replies.
        NetworkFactory.AddSubEventListener(SubEventCode.官职_获取信息, OnVIP_获取基本信息);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.官职_获取信息, OnVIP_获取基本信息);
    }

    private void OnVIP_获取基本信息(ExitGames.Client.Photon.EventData response)
    {
        NetworkDataContract<VIPEntity>.Deserialize((Dictionary<byte, object>)response.Parameters, _vipEntity);
        // After each refresh the panel redraws the player's own level row, so it leaves any row
        // reached by paging. If that level has no row, nothing is redrawn.
        var meta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == _vipEntity.Level);

        if (meta != null)
        {
            展示官职信息(meta);
        }
    }

    protected override void OnStart()
    {
        _vipEntity = new VIPEntity
        {
            Level = 1
        };

        // Shows level 1 at once, before any server reply has arrived.
        var meta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == 1);

        if (meta != null)
        {
            展示官职信息(meta);
        }

        ReceiveCrystalCommand = new DelegateCommand(OnReceiveCrystalCommand);
        ReceiveSliverCommand  = new DelegateCommand(OnReceiveSliverCommand);
        DonateCommand         = new DelegateCommand(OnDonateCommand);
        ReturnCommand         = new DelegateCommand(OnReturnCommand);
        LastCommand           = new DelegateCommand(OnLastCommand);
        NextCommand           = new DelegateCommand(OnNextCommand);
    }

    /// <summary>
    /// Opens the ranking view on the 官职排行榜 board.
    /// </summary>
    public void 官职排行榜()
    {
        视图_排行榜.Show(视图_排行榜.RankTypeCode.官职排行榜);
    }

    private void OnNextCommand()
    {
        // The displayed VipName is also the paging key, so duplicate names resolve to the first
        // match. A name not found in the table, such as null before the first display, falls back
        // to Id 1.
        var meta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Name == VipName);

        if (meta == null)
        {
            meta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == 1);
        }

        if (meta == null)
        {
            return;
        }

        // Wraps around: in a table with Ids 1..5, paging on from 5 looks for 6, finds no row and
        // returns to Id 1.
        int nextId = meta.Id + 1;

        var vipMeta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == nextId);

        if (vipMeta == null)
        {
            vipMeta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == 1);
        }

        展示官职信息(vipMeta);
    }

    private void OnLastCommand()
    {
        var meta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Name == VipName);

        if (meta == null)
        {
            meta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == 1);
        }

        if (meta == null)
        {
            return;
        }

        int nextId = meta.Id - 1;

        var vipMeta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == nextId);

        // Going back from Id 1 looks for Id 0 and then falls back to the row whose Id equals the
        // row count, for example 5 in a five-row table. That is the last row only if the Ids run
        // 1..Count.
        if (vipMeta == null)
        {
            vipMeta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == MetaTable<VIPObject>.ItemList.Count);
        }

        展示官职信息(vipMeta);
    }


    private void OnReturnCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.官职_退还银币);
    }

    private void OnDonateCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.官职_捐献银币);
    }

    private void OnReceiveSliverCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.官职_领取银币);
    }

    private void OnReceiveCrystalCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.官职_领取元宝);
    }

    protected override void OnShowStart()
    {
        // Each time the panel is shown it asks the server for fresh state, and the answer comes
        // back through OnVIP_获取基本信息.
        NetworkFactory.SendOperationEvent(OperationEventCode.官职_获取信息);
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
    /// Fills the bound properties from two sources. meta, the viewed row, supplies name,
    /// requirements, description and daily amounts, while the row at _vipEntity.Level and the one
    /// after it supply ActiveVipName and the bar targets. It changes nothing if meta is null or the
    /// player's level has no row.
    /// </summary>
    private void 展示官职信息(VIPObject meta)
    {
        if (meta == null)
        {
            return;
        }

        var entityMeta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == _vipEntity.Level);

        if (entityMeta == null)
        {
            return;
        }

        VipName          = meta.Name;
        VipNeed          = meta.获取条件;
        VipDesc          = meta.Desc;
        SliverDayAmount  = meta.每日领取银币;
        CrystalDayAmount = meta.每日领取元宝;

        // The bar targets always come from the level after the player's, never from the row after
        // the viewed one. At the top level it shows the fixed message and falls back to the row
        // whose Id equals the row count.
        var nextVipMeta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == _vipEntity.Level + 1);

        if (nextVipMeta == null)
        {
            NextNeed    = "已达到最高官职";
            nextVipMeta = MetaTable<VIPObject>.ItemList.FirstOrDefault(p => p.Id == MetaTable<VIPObject>.ItemList.Count);
        }
        else
        {
            NextNeed = nextVipMeta.获取条件;
        }

        if (nextVipMeta == null)
        {
            return;
        }

        ActiveVipName  = entityMeta.Name;
        PayAmount      = _vipEntity.PayYB;
        PayMaxAmount   = nextVipMeta.充值条件;
        // Float division: PayYB 300 against 充值条件 1000 gives 0.3. Amounts above the target give
        // more than 1, and a target of 0 gives infinity or NaN instead of an exception.
        PayBar         = (float)PayAmount / PayMaxAmount;
        DonateAmount   = _vipEntity.DonateYB;
        DonateMaxAmount = nextVipMeta.捐献条件;
        DonateBar      = (float)DonateAmount / DonateMaxAmount;

        // ActiveLevel marks whether the viewed row is the player's own level.
        if (entityMeta.Id == meta.Id)
        {
            ActiveLevel = true;
            return;
        }

        ActiveLevel = false;
    }

    /// <summary>
    /// Each property passes its own name as a string to SetProperty, so renaming a property means
    /// changing that string as well.
    /// </summary>
    public string VipName
    {
        get { return _vipName; }
        set
        {
            this.SetProperty(ref _vipName, value, "VipName");
        }
    }

    public string VipNeed
    {
        get { return _vipNeed; }
        set { this.SetProperty(ref _vipNeed, value, "VipNeed"); }
    }

    public string VipDesc
    {
        get { return _vipDesc; }
        set { this.SetProperty(ref _vipDesc, value, "VipDesc"); }
    }

    public string ActiveVipName
    {
        get { return _activeVipName; }
        set { this.SetProperty(ref _activeVipName, value, "ActiveVipName"); }
    }

    public int SliverAmount
    {
        get { return _sliverAmount; }
        set { this.SetProperty(ref _sliverAmount, value, "SliverAmount"); }
    }

    public int CrystalAmount
    {
        get { return _crystalAmount; }
        set { this.SetProperty(ref _crystalAmount, value, "CrystalAmount"); }
    }

    public string NextNeed
    {
        get { return _nextNeed; }
        set { this.SetProperty(ref _nextNeed, value, "NextNeed"); }
    }

    public bool ActiveLevel
    {
        get { return _activeLevel; }
        set { this.SetProperty(ref _activeLevel, value, "ActiveLevel"); }
    }

    public ICommand LastCommand
    {
        get { return _lastCommand; }
        set
        {
            this.SetProperty(ref _lastCommand, value, "LastCommand");
        }
    }

    public ICommand NextCommand
    {
        get { return _nextCommand; }
        set { this.SetProperty(ref _nextCommand, value, "NextCommand"); }
    }

    public ICommand ReceiveSliverCommand
    {
        get { return _receiveSliverCommand; }
        set
        {
            this.SetProperty(ref _receiveSliverCommand, value, "ReceiveSliverCommand");
        }
    }

    public ICommand ReceiveCrystalCommand
    {
        get { return _receiveCrystalCommand; }
        set
        {
            this.SetProperty(ref _receiveCrystalCommand, value, "ReceiveCrystalCommand");
        }
    }

    public ICommand DonateCommand
    {
        get { return _donateCommand; }
        set { this.SetProperty(ref _donateCommand, value, "DonateCommand"); }
    }

    public ICommand ReturnCommand
    {
        get { return _returnCommand; }
        set { this.SetProperty(ref _returnCommand, value, "ReturnCommand"); }
    }

    public int SliverDayAmount
    {
        get { return _sliverDayAmount; }
        set
        {
            this.SetProperty(ref _sliverDayAmount, value, "SliverDayAmount");
        }
    }

    public int CrystalDayAmount
    {
        get { return _crystalDayAmount; }
        set
        {
            this.SetProperty(ref _crystalDayAmount, value, "CrystalDayAmount");
        }
    }

    public int PayAmount
    {
        get { return _payAmount; }
        set { this.SetProperty(ref _payAmount, value, "PayAmount"); }
    }

    public int PayMaxAmount
    {
        get { return _payMaxAmount; }
        set { this.SetProperty(ref _payMaxAmount, value, "PayMaxAmount"); }
    }

    public float PayBar
    {
        get { return _payBar; }
        set { this.SetProperty(ref _payBar, value, "PayBar"); }
    }

    public int DonateAmount
    {
        get { return _donateAmount; }
        set
        {
            this.SetProperty(ref _donateAmount, value, "DonateAmount");
        }
    }

    public int DonateMaxAmount
    {
        get { return _donateMaxAmount; }
        set
        {
            this.SetProperty(ref _donateMaxAmount, value, "DonateMaxAmount");
        }
    }

    public float DonateBar
    {
        get { return _donateBar; }
        set { this.SetProperty(ref _donateBar, value, "DonateBar"); }
    }
}
