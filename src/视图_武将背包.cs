/*
 * Lists inventory props for an animal screen. One of the two static Show overloads stores the
 * titles, the animal id, and either a prop name or an equipment type and part on the singleton,
 * then shows the view; OnShowStart turns those fields into the list request. The list reply
 * rebuilds ViewModelList, and prop update and delete events change existing rows, matched by
 * ObjectId. Clicking a row opens the instance detail view with that prop's id, its meta and the
 * stored animal id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_武将背包 : BaseViewModel<视图_武将背包>
{
    /// <summary>
    /// One bound row per inventory prop instance; Id matches the ObjectId carried by the update and
    /// delete events.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public readonly PropObject Meta;
        public ObjectId Id;
        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
	        set { SetProperty(ref _clickCommand, value); }
            get { return _clickCommand; }
        }

        private string _sprite;
        public string Sprite
        {
	        set { SetProperty(ref _sprite, value); }
            get { return _sprite; }
        }
        private int _amount;
        public int Amount
        {
	        set { SetProperty(ref _amount, value); }
            get { return _amount; }
        }

        public ItemViewModel(ObjectId id, PropObject meta, int amount)
        {
            Id = id;
            Meta = meta;
            Amount = amount;
            Sprite = Meta.Icon;
        }
    }

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    private string _propName;
    private EquipmentPartTypeCode _part;
    private EquipmentTypeCode _equipmentType;
    public ObjectId AnimalId;
    private string _title1;

    public string Title1
    {
        set { SetProperty(ref _title1, value); }
        get { return _title1; }
    }

    private string _title2;

    public string Title2
    {
        set { SetProperty(ref _title2, value); }
        get { return _title2; }
    }

    public AnimalInventoryPageTab _pageTab;

    public AnimalInventoryPageTab PageTab
    {
        set { SetProperty(ref _pageTab, value); }
        get { return _pageTab; }
    }

    /// <summary>
    /// An unparseable tab name falls back to the 武 tab instead of being ignored.
    /// </summary>
    public void ClickPageTab(string tabName)
    {
        AnimalInventoryPageTab pageTab;
        if (AnimalInventoryPageTab.TryParse(tabName, out pageTab))
        {
            PageTab = pageTab;
        }
        else
        {
            PageTab = AnimalInventoryPageTab.武;
        }
    }


    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.animal_背包_列表, On武将_背包_列表);
        NetworkFactory.AddSubEventListener(SubEventCode.prop_update, 道具_更新);
        NetworkFactory.AddSubEventListener(SubEventCode.prop_delete, 道具_删除);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.animal_背包_列表, On武将_背包_列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.prop_update, 道具_更新);
        NetworkFactory.RemoveSubEventListener(SubEventCode.prop_delete, 道具_删除);
    }

    /// <summary>
    /// Sets the amount in place; ids that are not in the current list are ignored.
    /// </summary>
    private void 道具_更新(EventData eventData)
    {
        ObjectId id;
        GameUtils.TryReadDic(eventData.Parameters, 1, out id);
        int amount;
        GameUtils.TryReadDic(eventData.Parameters, 2, out amount);

        ItemViewModel avm = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (avm != null)
        {
            avm.Amount = amount;
        }
    }

    /// <summary>
    /// Removes the matching row; unknown ids are ignored.
    /// </summary>
    private void 道具_删除(EventData eventData)
    {
        ObjectId id;
        GameUtils.TryReadDic(eventData.Parameters, 1, out id);
        ItemViewModel avm = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (avm != null)
        {
            ViewModelList.Remove(avm);
        }
    }

    /// <summary>
    /// Each entry is a dictionary with key 0 as the instance id, key 2 as the type id (short) and
    /// key 3 as the amount.
    /// </summary>
    private void On武将_背包_列表(EventData response)
    {
        IList list;
        GameUtils.TryReadDic(response.Parameters, 1, out list);

        ViewModelList.Clear();
        foreach (Dictionary<byte, object> body in list)
        {
            ObjectId id;
            GameUtils.TryReadDic(body, 0, out id);
            int amount;
            GameUtils.TryReadDic(body, 3, out amount);
            short typeId;
            GameUtils.TryReadDic(body, 2, out typeId);
            AddItem(id, typeId, amount);
        }
    }

    /// <summary>
    /// Props whose type id has no meta entry are logged as errors and left out of the list.
    /// </summary>
    private void AddItem(ObjectId id, int propTypeId, int amount)
    {
        PropObject prop = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (prop == null)
        {
            Debug.LogErrorFormat("道具_角色使用道具列表 找不到道具 {0}", propTypeId);
            return;
        }

        var vm = new ItemViewModel(id, prop, amount);
        // The lambda captures this row, so the command opens the detail view for this row.
        vm.ClickCommand = new DelegateCommand(() => OnClickItem(vm));
        ViewModelList.Add(vm);
    }

    private void OnClickItem(ItemViewModel vm)
    {
        视图_道具实例详情.Show(vm.Id, vm.Meta, AnimalId);
    }

    /// <summary>
    /// Leaves _part and _equipmentType from any earlier call; OnShowStart sends them only if the
    /// name lookup fails.
    /// </summary>
    public static void Show(string title1, string title2, string propName, ObjectId animalId)
    {
        Instance.AnimalId = animalId;
        Instance.Title1 = title1;
        Instance.Title2 = title2;
        Instance._propName = propName;
        Instance.View.Show(true);
    }

    public static void Show(string title1, string title2, EquipmentTypeCode equipmentType, EquipmentPartTypeCode part,
        ObjectId animalId)
    {
        Instance.AnimalId = animalId;
        Instance.Title1 = title1;
        Instance.Title2 = title2;
        // Resets the name so that a name from an earlier call does not decide the next request.
        Instance._propName = "";
        Instance._part = part;
        Instance._equipmentType = equipmentType;
        Instance.View.Show(true);
    }

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
	    var dic = new Dictionary<byte, object>();
        // A name match sends key 1 with the prop id; otherwise keys 2 and 3 carry the equipment
        // type and part.
        PropObject prop = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Name == _propName);

        if (prop != null)
        {
	        dic.Add(1, prop.Id);
        }
        else
        {
	        dic.Add(2, _equipmentType);
	        dic.Add(3, _part);
        }

        // Key 4 is added only when an animal id was given.
        if (AnimalId != ObjectId.Empty)
        {
	        dic.Add(4, AnimalId);
        }

        NetworkFactory.SendOperationEventByDic(OperationEventCode.animal_背包_列表, dic);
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
