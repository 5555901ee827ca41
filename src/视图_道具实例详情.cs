/*
 * Shows the details of one owned item instance. Show stores the instance id, its PropObject
 * metadata and an optional animal id, then shows the view and fills everything derivable from
 * metadata: name, text, icon, base gains, the action menu and a category label. More data comes
 * from the server: showing requests static info, Show sends an action request, and the 神兵 and 仙器
 * gain sub-events fill SBGain and XQGain through the handlers here. Menu clicks and DeleteProp
 * send operations keyed by the stored id and then hide the view. The handlers also read the stored
 * fields, so Show must set them before any reply arrives.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using TMPro;
using Hope.Common.Model;
using System.Linq;
using UnityEngine;
using Assets.Scripts.视图;

/// <summary>
/// 视图层--道具实例详情
/// </summary>
public class 视图_道具实例详情 : BaseViewModel<视图_道具实例详情>
{
    /// <summary>
    /// Three gain lists, each paired with a Show flag below that is set true only when its list is
    /// non-empty.
    /// </summary>
    public ObservableList<GainItemViewModel> BaseGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<GainItemViewModel> SBGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<GainItemViewModel> XQGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<PropMenuItem> MenuItems { get; set; } = new ObservableList<PropMenuItem>();

    private bool _showBaseGain;
    private bool _showSBGain;
    private bool _showXQGain;
    private bool _showMenu;
    private bool _showEquipment;

    public bool ShowBaseGain { get => _showBaseGain; set => SetProperty(ref _showBaseGain, value); }
    public bool ShowSBGain { get => _showSBGain; set => SetProperty(ref _showSBGain, value); }
    public bool ShowXQGain { get => _showXQGain; set => SetProperty(ref _showXQGain, value); }
    public bool ShowMenu { get => _showMenu; set => SetProperty(ref _showMenu, value); }
    public bool ShowEquipment { get => _showEquipment; set => SetProperty(ref _showEquipment, value); }

    public class PropMenuItem : BindableObject
    {
        private ICommand _clickCommand;
        private PropMenuCode _menuCode;
        public PropMenuItem(PropMenuCode menuCode)
        {
            MenuCode = menuCode;
        }
        public ICommand ClickCommand { get => _clickCommand; set => SetProperty(ref _clickCommand, value); }
        public PropMenuCode MenuCode { get => _menuCode; set => SetProperty(ref _menuCode, value); }
    }

    /// <summary>
    /// Default and fallback label; when Category equals this text, Show hides the equipment
    /// section.
    /// </summary>
    private string _category = "物品";
    private string _equipmentName;
    private string _staticContent;
    private string _dynamicContent;
    private string _sprite;

    public string Category { get => _category; set => SetProperty(ref _category, value); }
    public string EquipmentName { get => _equipmentName; set => SetProperty(ref _equipmentName, value); }
    public string StaticContent { get => _staticContent; set => SetProperty(ref _staticContent, value); }
    public string DynamicContent { get => _dynamicContent; set => SetProperty(ref _dynamicContent, value); }
    public string Sprite { get => _sprite; set => SetProperty(ref _sprite, value); }

    //data
    private MongoDB.Bson.ObjectId _id;
    private PropObject _meta;
    /// <summary>
    /// Empty means the item is viewed for the player; a set id switches base gains to the animal
    /// table and is added to menu actions.
    /// </summary>
    private ObjectId _animalId = ObjectId.Empty;

    /// <summary>
    /// Subscribed only while enabled, so gain replies are not handled while the component is
    /// disabled.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.道具属性_获得神兵增益, On神兵_实例增益);
        NetworkFactory.AddSubEventListener(SubEventCode.道具属性_获得仙器增益, On仙器_实例增益);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.道具属性_获得神兵增益, On神兵_实例增益);
        NetworkFactory.RemoveSubEventListener(SubEventCode.道具属性_获得仙器增益, On仙器_实例增益);
    }

    /// <summary>
    /// Each reply replaces XQGain entirely: the flag is cleared first and set again only if at
    /// least one gain is kept.
    /// </summary>
    private void On仙器_实例增益(EventData response)
    {
        XQGain.Clear();
        ShowXQGain = false;
        IList list;
        GameUtils.TryReadDic(response.Parameters, ParameterCode.多用途参数1, out list);
        foreach (IntItem item in list)
        {
            var gainId = item.Id;
            var gainV = item.V;
            var gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == gainId);
            // Ids without metadata and gains whose DisplayName is 未知 are left out.
            if (gainMeta != null && gainMeta.DisplayName != "未知")
            {
                var vm = new GainItemViewModel(gainMeta, gainV);
                // 仙器 gains have no range lookup, so every one shown is drawn full and marked
                // Perfect.
                vm.ProgressBar = 1f;
                vm.Perfect = true;
                XQGain.Add(vm);
            }
        }

        if (XQGain.Count > 0)
        {
            ShowXQGain = true;
        }
    }

    private void On神兵_实例增益(EventData response)
    {
        SBGain.Clear();
        ShowSBGain = false;
        IList list;
        GameUtils.TryReadDic(response.Parameters, ParameterCode.多用途参数1, out list);
        foreach (IntItem item in list)
        {
            var gainId = item.Id;
            var gainV = item.V;
            var gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == gainId);
            if (gainMeta != null && gainMeta.DisplayName != "未知")
            {
                var vm = new GainItemViewModel(gainMeta, gainV);

                // Reads _meta set by Show, so this reply must follow a Show call; the 神兵 row is
                // found by the prop's own id.
                var sbMeta = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == _meta.Id);
                if (sbMeta != null)
                {
                    // A gain is shown only if this 神兵 defines a range for it; without a table row
                    // or a matching range it is dropped rather than shown with an empty bar.
                    var 增益范围 = sbMeta.GainRanges.FirstOrDefault(p => p.Gain == gainMeta);
                    if (增益范围 != null)
                    {
                        // Fraction of the range maximum, e.g. value 40 with Max 50 gives 0.8 and
                        // counts as Perfect, while 39 gives 0.78 and does not.
                        vm.ProgressBar = (float)gainV / 增益范围.Max;
                        if (vm.ProgressBar >= 0.8)
                            vm.Perfect = true;
                        else
                            vm.Perfect = false;
                        SBGain.Add(vm);
                    }
                }
            }
        }

        if (SBGain.Count > 0)
        {
            ShowSBGain = true;
        }
    }

    protected override void OnStart()
    {

    }

    protected override void OnShowStart()
    {
        // The id is sent when showing starts; Show assigns it before showing.
        NetworkFactory.SendOperationEvent(OperationEventCode.道具属性_请求静态信息, new object[] { _id });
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
    /// Asks the server to delete the instance by id and closes the view without waiting for a
    /// reply.
    /// </summary>
    public void DeleteProp()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.道具属性_删除,
            new object[] { _id });
        View.Hide();
    }

    /// <summary>
    /// The id is set before showing, so OnShowStart asks for this item's static info; the other
    /// fields are filled after.
    /// </summary>
    public static void Show(ObjectId id, PropObject meta, ObjectId animalId)
    {
        Instance._meta = meta;
        Instance._animalId = animalId;
        Instance._id = id;
        // Text, gains and menu are filled after the view is shown; the gain lists are cleared here
        // so gains from a previously shown item stay hidden until new replies arrive.
        Instance.View.Show();
        Instance.EquipmentName = meta.DisplayName;
        Instance.StaticContent = meta.Desc;
        Instance.DynamicContent = "";
        Instance.Sprite = meta.Icon;
        Instance.SBGain.Clear();
        Instance.XQGain.Clear();
        Instance.ShowSBGain = false;
        Instance.ShowXQGain = false;

        // Depends on _meta and _animalId, which are assigned above.
        Instance.处理基础属性();

        Instance.MenuItems.Clear();
        Instance.ShowMenu = false;
        // The menu is shown only when the prop has at least one action code.
        if (meta.ActionCodes.Count > 0)
        {
            Instance.ShowMenu = true;
        }
        foreach (PropMenuCode p in meta.ActionCodes)
        {
            var vm = new PropMenuItem(p);
            // vm is declared inside the loop, so each command captures its own menu item and code.
            vm.ClickCommand = new DelegateCommand(() =>
            {
                Instance.OnClickMenu(vm);
            });
            Instance.MenuItems.Add(vm);
        }

        //神兵仙器的显示
        if (meta.FunctionTypeName == "神兵")
        {
            var level = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == meta.Id)?.Level;
            if (level != null)
                switch (level)
                {
                    case 1:
                        Instance.Category = "一级神兵";
                        break;
                    case 2:
                        Instance.Category = "二级神兵";
                        break;
                    case 3:
                        Instance.Category = "三级神兵";
                        break;
                    case 4:
                        Instance.Category = "四级神兵";
                        break;
                    case 5:
                        Instance.Category = "五级神兵";
                        break;
                }
        }
        else if (meta.FunctionTypeName == "仙器")
        {
            var level = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == meta.Id)?.Level;
            if (level != null)
                switch (level)
                {
                    case 1:
                        Instance.Category = "一阶仙器";
                        break;
                    case 2:
                        Instance.Category = "二阶仙器";
                        break;
                    case 3:
                        Instance.Category = "三阶仙器";
                        break;
                    case 4:
                        Instance.Category = "四阶仙器";
                        break;
                    case 5:
                        Instance.Category = "五阶仙器";
                        break;

                }
        }
        else if (meta.FunctionTypeName == "普通武器")
        {
            Instance.Category = "普通武器";
        }
        else if (!string.IsNullOrEmpty(meta.Category1))
        {
            Instance.Category = meta.Category1;
        }
        else
        {
            Instance.Category = "物品";
        }

        // Any Category equal to 物品, including one taken from Category1, hides the equipment
        // section.
        if (Instance.Category == "物品")
        {
            Instance.ShowEquipment = false;
        }
        else
        {
            Instance.ShowEquipment = true;
        }

        // Uses the same operation as menu clicks, but with a fixed code in place of a menu code.
        NetworkFactory.SendOperationEvent(OperationEventCode.道具属性_执行动作, new object[] { _instance._id, (byte)18 });

    }

    /// <summary>
    /// Fills BaseGain only for props whose FunctionTypeName is 普通装备 and that have an
    /// EquipmentObject row with the same id; otherwise the list stays empty and hidden.
    /// </summary>
    private void 处理基础属性()
    {
        BaseGain.Clear();
        ShowBaseGain = false;
        if(_meta.FunctionTypeName != "普通装备")
            return;
        var meta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Id == _meta.Id);
        if (meta == null)
            return;
        var infos = new List<IntItem>();
        // An animal id selects the animal base-gain set; otherwise the player set is used.
        if (_animalId != ObjectId.Empty)
            infos.AddRange(meta.AnimalBaseGain);
        else
            infos.AddRange(meta.PlayerBaseGain);


        foreach (var item in infos)
        {
            var vm = new GainItemViewModel(MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id),
                item.V);
            BaseGain.Add(vm);
        }
        if (BaseGain.Count > 0)
        {
            ShowBaseGain = true;
        }
    }



    /// <summary>
    /// Sends the chosen action for this instance, always with the id and menu code and with the
    /// animal id only when Show was given one, then hides the view.
    /// </summary>
    private void OnClickMenu(PropMenuItem vm)
    {
        Dictionary<byte, object> parames = new Dictionary<byte, object>();
        parames.Add((byte)ParameterCode.多用途参数1, _id);
        parames.Add((byte)ParameterCode.多用途参数2, (byte)vm.MenuCode);
        if (_animalId != ObjectId.Empty)
        {
            parames.Add((byte)ParameterCode.多用途参数3, _animalId);
            Debug.LogFormat("_animalId is " + _animalId);
        }

        NetworkFactory.SendOperationEventByDic(OperationEventCode.道具属性_执行动作, parames);
        View.Hide();
    }

}
