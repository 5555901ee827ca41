/*
 * Builds the action menu for one map tile. A tile event carries the tile's LandInfo at key 1 and a
 * list of menu ids at key 2. The menu is rebuilt from scratch, the tile's X and Y are stored, and
 * the view is shown. Clicking an item hides the view and sends the stored coordinates together
 * with that item's menu type.
 */
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Peppermint;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_SLG_战略地图 : BaseViewModel<视图_SLG_战略地图>
{
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_地块操作, OnSLG_地块操作);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_地块操作, OnSLG_地块操作);
    }

    /// <summary>
    /// One menu entry. MenuType is a plain field that is read back when the item is clicked.
    /// </summary>
    public class SLGMenuItemViewModel : BindableObject
    {
        public SLGMenuType MenuType;
        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set => this.SetProperty(ref _sprite, value);
        }

        private string _name;

        public string Name
        {
            get => _name;
            set => this.SetProperty(ref _name, value);
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => this.SetProperty(ref _clickCommand, value);
        }
    }

    public ObservableList<SLGMenuItemViewModel> MenuList { get; set; } = new ObservableList<SLGMenuItemViewModel>();

    private void OnSLG_地块操作(EventData response)
    {
        // 地块信息
        GameUtils.TryReadDic(response.Parameters, 1, out Dictionary<byte, object> dic);
        // 菜单列表
        GameUtils.TryReadDic(response.Parameters, 2, out IList list);
        var brief = new LandInfo();
        NetworkDataContract<LandInfo>.Deserialize(dic, brief);

        // Cleared first so that entries from the previously shown tile do not remain.
        MenuList.Clear();

        // Each element is unboxed to byte, so the list must hold boxed bytes; a boxed int or any
        // other type throws InvalidCastException.
        foreach (byte menuId in list)
        {
            AddMenu(menuId);
        }

        // Only the coordinates are kept from the tile info; OnClickMenu builds a new LandVector
        // from them.
        X = brief.Lv.X;
        Y = brief.Lv.Y;
        View.Show();
    }

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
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

    private string _sprite;

    public string Sprite
    {
        get => _sprite;
        set => this.SetProperty(ref _sprite, value);
    }

    private SLGResourceType _resourceType;

    public SLGResourceType ResourceType
    {
        get => _resourceType;
        set => this.SetProperty(ref _resourceType, value);
    }

    private byte _resourceLevel;

    public byte ResourceLevel
    {
        get => _resourceLevel;
        set => this.SetProperty(ref _resourceLevel, value);
    }

    private string _masterName;

    public string MasterName
    {
        get => _masterName;
        set => this.SetProperty(ref _masterName, value);
    }

    private ObjectId _masterId;

    public ObjectId MasterId
    {
        get => _masterId;
        set => this.SetProperty(ref _masterId, value);
    }

    private string _shortName;

    public string ShortName
    {
        get => _shortName;
        set => this.SetProperty(ref _shortName, value);
    }

    private short _x;

    public short X
    {
        get => _x;
        set => this.SetProperty(ref _x, value);
    }

    private short _y;

    public short Y
    {
        get => _y;
        set => this.SetProperty(ref _y, value);
    }

    private void AddMenu(byte menuId)
    {
        // Sprite and Name both use the enum name. An id that matches no named member yields its
        // number, so an undefined 9 would become "9".
        var type = (SLGMenuType)menuId;
        var vm = new SLGMenuItemViewModel
        {
            Sprite = type.ToString(),
            Name = type.ToString(),
        };
        vm.ClickCommand = new DelegateCommand(() => OnClickMenu(vm));
        vm.MenuType     = type;
        MenuList.Add(vm);
    }

    private void OnClickMenu(SLGMenuItemViewModel vm)
    {
        Debug.LogFormat("你点击了SLG菜单:" + vm.Name);
        // Hides before sending, so the menu closes whatever the server replies.
        View.Hide();
        var lv = new LandVector(X, Y);
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG踩地块, lv, (byte)vm.MenuType);
    }
}
