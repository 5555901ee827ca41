/*
 * Drives an equipment detail panel whose state is set by the static Show, which stores the
 * equipment metadata and owner id, clears the three reply-driven gain lists, fills the base gain
 * list and shows the view. When the view starts showing, OnShowStart requests that equipment part
 * from the server, and On武将_装备库 turns the reply into the 神兵, 仙器 and 炼化 sections. Every command
 * hides the panel, then sends a put-off request, opens 视图_武将背包 filtered by type and part, or loads
 * a graph node. An empty _animalId selects the player's own variant of each request and an
 * animal's otherwise. _zbMeta must be set by Show before any request or command runs, since each
 * one reads _zbMeta.Part.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using MongoDB.Bson;
using Peppermint.DataBinding;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Assets.Scripts;
using Assets.Scripts.视图;

public class 视图_装备库 : BaseViewModel<视图_装备库>
{

    #region 命令

    private ICommand _zbUpCommand;

    private ICommand _zbRefineCommand;
    private ICommand _sbUpCommand;

    private ICommand _sbDownCommand;


    private ICommand _xqUpCommand;
    private ICommand _xqDownCommand;
    #endregion

    #region 属性

    private string _zbSprite;
    private string _zbName;
    private byte _zbLevel;

    private string _sbSprite;
    private string _sbName;
    private string _sbLevel;

    private string _xqSprite;
    private string _xqName;
    private string _xqLevel;

    private bool _hasSB;
    private bool _hasXQ;
    private bool _hasLH;

    private string _title;

    #endregion

    #region 事件监听

    private void OnEnable()
    {
        // Both subevent codes go to the same handler, so a reset reply rebuilds the sections just
        // like an equipment reply; registering here and removing in OnDisable limits updates to
        // while the panel is enabled.
        NetworkFactory.AddSubEventListener(SubEventCode.GetEquipmentForAnimal, On武将_装备库);

        //重置武将之后，神兵库也是灰的
        NetworkFactory.AddSubEventListener(SubEventCode.ResetAnimal_OK, On武将_装备库);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.GetEquipmentForAnimal, On武将_装备库);
        NetworkFactory.RemoveSubEventListener(SubEventCode.ResetAnimal_OK, On武将_装备库);
    }

    /// <summary>
    /// The return values of TryReadDic are not checked, so each section below relies on its own
    /// lookup and null or empty checks to stay hidden when the reply lacks its data.
    /// </summary>
    private void On武将_装备库(EventData response)
    {
        short propId;
        GameUtils.TryReadDic(response.Parameters, (byte)ProtCode.PropId, out propId);

        short propId2;
        GameUtils.TryReadDic(response.Parameters, (byte)ProtCode.PropId2, out propId2);

        System.Collections.IList SBGains;
        GameUtils.TryReadDic(response.Parameters, (byte)ProtCode.Parameter, out SBGains);

        System.Collections.IList XQGains;
        GameUtils.TryReadDic(response.Parameters, (byte)ProtCode.Parameter2, out XQGains);

        System.Collections.IList LHGains;
        GameUtils.TryReadDic(response.Parameters, (byte)ProtCode.Parameter3, out LHGains);

        // Each call first resets its own flag and list, so a section from earlier equipment never
        // stays visible after a new reply.
        处理神兵(propId, SBGains);
        处理仙器(propId2, XQGains);
        处理炼化(LHGains);
    }

    /// <summary>
    /// The section is shown only when an SBObject matches propId and the gain list is non-empty.
    /// HasSB becomes true even if every entry is later skipped for an unknown gain, a "未知" display
    /// name or a missing range. Progress is the value over the range Max, with 0.8 or more marked
    /// Perfect: a value of 40 against a Max of 50 gives 0.8 and Perfect, while 39 gives 0.78 and
    /// not Perfect.
    /// </summary>
    private void 处理神兵(short propId, System.Collections.IList gains)
    {
        HasSB = false;
        SBGain.Clear();
        var sbObj = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == propId);
        if (sbObj == null) return;

        if (gains == null || gains.Count == 0)
        {
            return;
        }

        HasSB = true;
        SBName = sbObj.Name;
        SBLevel = sbObj.DisplayName;
        SBSprite = sbObj.Icon;

        // The foreach casts each element to IntItem, so an element of another type throws
        // InvalidCastException.
        foreach (IntItem gainItem in gains)
        {
            var gainId = gainItem.Id;
            var gainValue = gainItem.V;
            var gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == gainId);

            if (gainMeta != null && gainMeta.DisplayName != "未知")
            {
                var gainVm = new GainItemViewModel(gainMeta, gainValue);
                // The range is found by comparing its Gain with gainMeta using ==, and only gains
                // listed in this SBObject's GainRanges get a row.
                var range = sbObj.GainRanges.FirstOrDefault(p => p.Gain == gainMeta);
                if (range != null)
                {
                    // The float cast keeps the division from being integer division, which would
                    // round every value below Max down to 0.
                    gainVm.ProgressBar = gainValue / (float)range.Max;
                    if(gainVm.ProgressBar >= 0.8)
                    {
                        gainVm.Perfect = true;
                    }
                    else
                    {
                        gainVm.Perfect = false;
                    }
                    SBGain.Add(gainVm);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same lookup and filtering as 处理神兵, but against XQObject and its GainRanges, and it
    /// fills XQGain and HasXQ instead.
    /// </summary>
    private void 处理仙器(short propId, System.Collections.IList gains)
    {
        HasXQ = false;
        XQGain.Clear();
        var xqObj = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == propId);
        if (xqObj == null) return;

        if (gains == null || gains.Count == 0)
        {
            return;
        }

        HasXQ = true;
        XQName = xqObj.Name;
        XQLevel = xqObj.DisplayName;
        XQSprite = xqObj.Icon;

        foreach (IntItem gainItem in gains)
        {
            var gainId = gainItem.Id;
            var gainValue = gainItem.V;
            var gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == gainId);

            if (gainMeta != null && gainMeta.DisplayName != "未知")
            {
                var gainVm = new GainItemViewModel(gainMeta, gainValue);
                var range = xqObj.GainRanges.FirstOrDefault(p => p.Gain == gainMeta);
                if (range != null)
                {
                    //仙器只有一个属性,值是1
                    gainVm.ProgressBar = 1;
                    // Because ProgressBar was just set to 1, this check marks every listed 仙器
                    // entry as Perfect.
                    if (gainVm.ProgressBar >= 0.8)
                    {
                        gainVm.Perfect = true;
                    }
                    else
                    {
                        gainVm.Perfect = false;
                    }
                    XQGain.Add(gainVm);
                }
            }
        }
    }

    /// <summary>
    /// Unlike the other two sections, 炼化 has no prop id, so HasLH turns true whenever the reply
    /// holds any entries, even if none of them pass the filters below.
    /// </summary>
    private void 处理炼化(System.Collections.IList gains)
    {
        HasLH = false;
        LHGain.Clear();
        if (gains == null || gains.Count == 0)
        {
            return;
        }

        HasLH = true;

        foreach (IntItem gainItem in gains)
        {
            var gainId = gainItem.Id;
            var gainValue = gainItem.V;
            var gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == gainId);

            if (gainMeta != null && gainMeta.DisplayName != "未知")
            {
                var gainVm = new GainItemViewModel(gainMeta, gainValue);
                // The range comes from the RefineAttributeObject row whose Part matches the
                // current equipment, so _zbMeta must already be set. The ?. operator yields null
                // when no row matches that part, and the entry is then skipped.
                var range = MetaTable<RefineAttributeObject>.ItemList.FirstOrDefault(p => p.Part == _zbMeta.Part)?.RefineRanges.FirstOrDefault(p => p.Gain.Id == gainMeta.Id);
                if (range != null)
                {
                    // Progress is measured against HighMax, so a value of 30 with a HighMax of 120
                    // gives 0.25. No Perfect flag is set for this section.
                    gainVm.ProgressBar = gainValue / (float)range.HighMax;
                    LHGain.Add(gainVm);
                }
            }
        }
    }
    #endregion

    #region 内部变量

    private PropObject _meta;
    /// <summary>
    /// ObjectId.Empty means the panel shows the player's own equipment, and any other id means an
    /// animal's. Each request and command branches on this value.
    /// </summary>
    private ObjectId _animalId;
    /// <summary>
    /// Set only by Show. Its Part is the single payload of every request this class sends.
    /// </summary>
    private EquipmentObject _zbMeta;

    #endregion

    #region 覆盖方法
    /// <summary>
    /// The commands are built once at start. Each lambda defers to a private method, so those
    /// methods read _zbMeta and _animalId at execution time rather than at creation time.
    /// </summary>
    protected override void OnStart()
    {
        ZBUpCommand = new DelegateCommand(() => { 装备升级(); });
        ZBRefineCommand = new DelegateCommand(() => { 装备炼化(); });
        SBUpCommand = new DelegateCommand(() => { 神兵装备(); });
        SBDownCommand = new DelegateCommand(() => { 神兵卸下(); });
        XQUpCommand = new DelegateCommand(() => { 仙器装备(); });
        XQDownCommand = new DelegateCommand(() => { 仙器卸下(); });
    }

    /// <summary>
    /// The panel is hidden before the request is sent. In both branches the payload is only the
    /// part as a byte, and the branch picks only the operation code.
    /// </summary>
    private void 仙器卸下()
    {
        View.Hide(true);
        if (_animalId != ObjectId.Empty)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.PutOffXQForAnimal, new object[] { (byte)_zbMeta.Part });
        }
        else
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.PutOffXQForUser, new object[] { (byte)_zbMeta.Part });
        }
    }

    /// <summary>
    /// For an animal, the bag title and filter id come from UiState.SelectedAnimal rather than
    /// _animalId. The rich-text color tags wrap the animal or hero name, the equipment type and the
    /// part.
    /// </summary>
    private void 仙器装备()
    {
        View.Hide(true);
        if (_animalId != ObjectId.Empty)
        {
            视图_武将背包.Show($"武将<color=orange>{UiState.SelectedAnimal.AnimalName}</color>可用的", $"<color=orange>{EquipmentTypeCode.仙器}</color> <color=orange>{_zbMeta.Part}</color>", EquipmentTypeCode.仙器, _zbMeta.Part,
                 UiState.SelectedAnimal.Id);
        }
        else
        {
            视图_武将背包.Show($"角色<color=orange>{HeroManager.HeroName}</color>可用的", $"<color=orange>{EquipmentTypeCode.仙器}</color> <color=orange>{_zbMeta.Part}</color>",
                EquipmentTypeCode.仙器, _zbMeta.Part, ObjectId.Empty);
        }
    }

    /// <summary>
    /// Follows the same hide-then-send pattern as 仙器卸下, using the 神兵 put-off operation codes.
    /// </summary>
    private void 神兵卸下()
    {
        View.Hide(true);
        if (_animalId != ObjectId.Empty)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.PutOffSBForAnimal, new object[] { (byte)_zbMeta.Part });

        }
        else
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.PutOffSBForUser, new object[] { (byte)_zbMeta.Part });
        }
    }

    /// <summary>
    /// Mirrors 仙器装备 but filters the bag by EquipmentTypeCode.神兵.
    /// </summary>
    private void 神兵装备()
    {
        View.Hide(true);
        if (_animalId != ObjectId.Empty)
        {
            视图_武将背包.Show($"武将<color=orange>{UiState.SelectedAnimal.AnimalName}</color>可用的", $"<color=orange>{EquipmentTypeCode.神兵}</color> <color=orange>{_zbMeta.Part}</color>", EquipmentTypeCode.神兵, _zbMeta.Part,
                UiState.SelectedAnimal.Id);
        }
        else
        {
            视图_武将背包.Show($"角色<color=orange>{HeroManager.HeroName}</color>可用的", $"<color=orange>{EquipmentTypeCode.神兵}</color> <color=orange>{_zbMeta.Part}</color>",
                EquipmentTypeCode.神兵, _zbMeta.Part, ObjectId.Empty);
        }
    }
    /// <summary>
    /// The node names are plain strings, so they must match what GraphNodeLoader knows for the
    /// animal and player screens.
    /// </summary>
    private void 装备炼化()
    {
        View.Hide(true);
        if (_animalId != ObjectId.Empty)
        {
            GraphNodeLoader.LoadNode("武将", "武将装备炼化");
        }
        else
        {
            GraphNodeLoader.LoadNode("角色", "角色装备炼化");
        }
    }

    /// <summary>
    /// Chooses between the animal and player upgrade nodes by the same _animalId test as 装备炼化.
    /// </summary>
    private void 装备升级()
    {
        View.Hide(true);
        if (_animalId != ObjectId.Empty)
        {
            GraphNodeLoader.LoadNode("武将", "武将装备升级");
        }
        else
        {
            GraphNodeLoader.LoadNode("角色", "角色装备升级");
        }

    }

    /// <summary>
    /// Sends the request for the current part. The reply is handled by On武将_装备库 when it arrives
    /// under a subevent code registered in OnEnable.
    /// </summary>
    protected override void OnShowStart()
    {
        if (_animalId != ObjectId.Empty)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.GetEquipmentForAnimal, new object[] { (byte)_zbMeta.Part });
        }
        else
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.GetEquipmentForUser, new object[] { (byte)_zbMeta.Part });
        }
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

    #region 属性

    /// <summary>
    /// Each property passes its own name to SetProperty, and that string must match the property
    /// name for data binding to see the change.
    /// </summary>
    public ICommand ZBUpCommand
    {
        get { return _zbUpCommand; }
        set { SetProperty(ref _zbUpCommand, value, "ZBUpCommand"); }
    }

    public ICommand ZBRefineCommand
    {
        get { return _zbRefineCommand; }
        set { SetProperty(ref _zbRefineCommand, value, "ZBRefineCommand"); }
    }

    public ICommand SBUpCommand
    {
        get { return _sbUpCommand; }
        set { SetProperty(ref _sbUpCommand, value, "SBUpCommand"); }
    }

    public ICommand SBDownCommand
    {
        get { return _sbDownCommand; }
        set { SetProperty(ref _sbDownCommand, value, "SBDownCommand"); }
    }

    public ICommand XQUpCommand
    {
        get { return _xqUpCommand; }
        set { SetProperty(ref _xqUpCommand, value, "XQUpCommand"); }
    }

    public ICommand XQDownCommand
    {
        get { return _xqDownCommand; }
        set { SetProperty(ref _xqDownCommand, value, "XQDownCommand"); }
    }

    public string ZBSprite
    {
        get { return _zbSprite; }
        set { SetProperty(ref _zbSprite, value, "ZBSprite"); }
    }

    public string ZBName
    {
        get { return _zbName; }
        set { SetProperty(ref _zbName, value, "ZBName"); }
    }

    public byte ZBLevel
    {
        get { return _zbLevel; }
        set { SetProperty(ref _zbLevel, value, "ZBLevel"); }
    }

    public string SBSprite
    {
        get { return _sbSprite; }
        set { SetProperty(ref _sbSprite, value, "SBSprite"); }
    }

    public string SBName
    {
        get { return _sbName; }
        set { SetProperty(ref _sbName, value, "SBName"); }
    }

    public string SBLevel
    {
        get { return _sbLevel; }
        set { SetProperty(ref _sbLevel, value, "SBLevel"); }
    }

    public string XQSprite
    {
        get { return _xqSprite; }
        set { SetProperty(ref _xqSprite, value, "XQSprite"); }
    }

    public string XQName
    {
        get { return _xqName; }
        set { SetProperty(ref _xqName, value, "XQName"); }
    }

    public string XQLevel
    {
        get { return _xqLevel; }
        set { SetProperty(ref _xqLevel, value, "XQLevel"); }
    }

    public bool HasSB
    {
        get { return _hasSB; }
        set { SetProperty(ref _hasSB, value, "HasSB"); }
    }

    public bool HasXQ
    {
        get { return _hasXQ; }
        set { SetProperty(ref _hasXQ, value, "HasXQ"); }
    }

    public bool HasLH
    {
        get { return _hasLH; }
        set { SetProperty(ref _hasLH, value, "HasLH"); }
    }

    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value, "Title"); }
    }

    #endregion

    #region 显示装备
    /// <summary>
    /// Writes to the shared Instance, so it is the single entry point for both showing the panel
    /// and setting its state. The reply-driven sections are cleared here so that stale gains stay
    /// hidden while the new reply is pending. The base list is filled before View.Show so that it
    /// is already present when the panel appears.
    /// </summary>
    public static void Show(string title, EquipmentObject zbMeta, ObjectId animalId)
    {
        Instance._zbMeta = zbMeta;
        Instance._animalId = animalId;
        Instance.Title = title;
        Instance.HasSB = false;
        Instance.SBGain.Clear();
        Instance.HasXQ = false;
        Instance.XQGain.Clear();
        Instance.HasLH = false;
        Instance.LHGain.Clear();

        Instance.处理基础装备();
        Instance.View.Show(true);
    }

    private void 处理基础装备()
    {
        ZBSprite = _zbMeta.Icon;
        ZBName = _zbMeta.Name;
        // The cast keeps only the low byte of Level.
        ZBLevel = (byte)_zbMeta.Level;

        ZBGain.Clear();
        var list = new System.Collections.Generic.List<IntItem>();
        // Base gains come from AnimalBaseGain for an animal or PlayerBaseGain for the player, and
        // are copied into a new list before display.
        if (_animalId != ObjectId.Empty)
        {
            list.AddRange(_zbMeta.AnimalBaseGain);
        }
        else
        {
            list.AddRange(_zbMeta.PlayerBaseGain);
        }
        // Unlike the reply sections, this loop applies no filter: every entry gets a row,
        // including ones whose id matches no GainObject, in which case gainMeta is null.
        foreach (var item in list)
        {
            var gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            var gainVm = new GainItemViewModel(gainMeta, item.V);
            ZBGain.Add(gainVm);
        }
    }
    #endregion

    #region 四个列表
    /// <summary>
    /// Only 处理基础装备 fills ZBGain, while the reply handlers refill SBGain, XQGain and LHGain.
    /// </summary>
    public ObservableList<GainItemViewModel> ZBGain { get; set; } = new ObservableList<GainItemViewModel>();

    public ObservableList<GainItemViewModel> SBGain { get; set; } = new ObservableList<GainItemViewModel>();

    public ObservableList<GainItemViewModel> XQGain { get; set; } = new ObservableList<GainItemViewModel>();

    public ObservableList<GainItemViewModel> LHGain { get; set; } = new ObservableList<GainItemViewModel>();
    #endregion
}
