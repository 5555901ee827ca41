/*
 * Lists incoming friend requests and lets the player accept or refuse the selected one. Opening
 * the view clears the friends view's new-request flag and asks the server for the list. That
 * reply, CM_AddFriendList, rebuilds ViewModelList row by row through AddItem. A CM_AddFriendResult
 * push sets the flag again and appends one row, and a CM_ProcessFriendApplication reply removes
 * the processed row by id. All three listeners are active only while the component is enabled.
 */
using DG.Tweening;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class 视图_好友_申请列表 : BaseViewModel<视图_好友_申请列表>
{
    private string _selectedName;
    private string _modelName;
    private string _selectedSprite;
    private bool _hasSelectedItem;
    private int _totalCount;

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.CM_AddFriendList, 好友_申请列表);
        NetworkFactory.AddSubEventListener(SubEventCode.CM_ProcessFriendApplication, 好友_处理好友申请);
        NetworkFactory.AddSubEventListener(SubEventCode.CM_AddFriendResult, 好友_新申请通知);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.CM_AddFriendList, 好友_申请列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.CM_ProcessFriendApplication, 好友_处理好友申请);
        NetworkFactory.RemoveSubEventListener(SubEventCode.CM_AddFriendResult, 好友_新申请通知);
    }

    /// <summary>
    /// The event's own parameter dictionary is passed to AddItem as a single row, so a push uses
    /// the same keys as a list row.
    /// </summary>
    private void 好友_新申请通知(EventData response)
    {
        //右上角红点标记
        BaseViewModel<视图_好友>.Instance.HasNewCandidate = true;
        AddItem(response.Parameters);
    }

    //处理好友申请完成
    private void 好友_处理好友申请(EventData response)
    {
        Debug.LogFormat("好友_处理好友申请 处理完毕");
        MongoDB.Bson.ObjectId Id;
        // The processed request's id is read from parameter key 1. If no row has that id, the list
        // is left unchanged.
        GameUtils.TryReadDic(response.Parameters, 1, out Id);

        ItemViewModel deleted = ViewModelList.FirstOrDefault((p) => p.Id == Id);
        if (deleted != null)
        {
            this.ViewModelList.Remove(deleted);
        }
        // The selection flag is cleared even when no row was removed; selectedId keeps its old
        // value.
        HasSelectedItem = false;
    }

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    /// <summary>
    /// Read by 同意 and 拒绝; set only by OnClickItem.
    /// </summary>
    public MongoDB.Bson.ObjectId selectedId = MongoDB.Bson.ObjectId.Empty;

    public string SelectedName
    {
        get { return _selectedName; }
        set { this.SetProperty(ref this._selectedName, value, "SelectedName"); }
    }

    public string ModelName
    {
        get { return _modelName; }
        set { this.SetProperty(ref this._modelName, value, "ModelName"); }
    }

    public string SelectedSprite
    {
        get { return _selectedSprite; }
        set { this.SetProperty(ref this._selectedSprite, value, "SelectedSprite"); }
    }

    public bool HasSelectedItem
    {
        get { return _hasSelectedItem; }
        set { this.SetProperty(ref this._hasSelectedItem, value, "HasSelectedItem"); }
    }

    public int TotalCount
    {
        get { return this._totalCount; }
        set { this.SetProperty(ref this._totalCount, value, "TotalCount"); }
    }

    public void 全部忽略()
    {
        // Both bulk actions only show a bubble message and send nothing to the server.
        视图_冒泡消息.ShowMessage("开发中");
    }

    public void 全部添加()
    {
        视图_冒泡消息.ShowMessage("开发中");
    }

    public void 同意()
    {
        //agree
        NetworkFactory.SendOperationEvent(OperationEventCode.处理好友申请, new object[] { this.selectedId, (byte)1 });
    }

    public void 拒绝()
    {
        //refuse
        NetworkFactory.SendOperationEvent(OperationEventCode.处理好友申请, new object[] { this.selectedId, (byte)2 });
    }

    //好友申请列表
    public void 好友_申请列表(EventData response)
    {
        IList rows;
        GameUtils.TryReadDic(response.Parameters, 1, out rows);
        this.ViewModelList.Clear();
        HasSelectedItem = false;
        // Set before the loop from the number of rows received, then set again after the loop from
        // the number of rows actually built.
        TotalCount = rows.Count;
        foreach (Dictionary<byte, object> item in rows)
        {
            AddItem(item);
        }
        TotalCount = ViewModelList.Count;

        Debug.LogFormat("收到了申请列表 {0}", ViewModelList.Count);
    }

    private void AddItem(Dictionary<byte, object> dic)
    {
        // Request rows use keys 0 = ObjectId, 3 = character id, 4 = name and 5 = level. These
        // differ from the search reply, which uses keys 1 to 4.
        MongoDB.Bson.ObjectId Id = (MongoDB.Bson.ObjectId)dic[(byte)0];
        byte characterId = (byte)dic[(byte)3];
        string Name = (string)dic[(byte)4];
        int Level = (int)dic[(byte)5];
        Debug.LogFormat("{0} 向您发出了好友申请", Name);
        ItemViewModel vm = new ItemViewModel(Id);

        //根据物种ID查找模型表再获取头像信息
        CharacterObject meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault((p) => p.Id == characterId);
        ModelObject super = meta.ModelMeta;

        vm.Name = Name;
        vm.Level = Level;
        vm.Sprite = super.IconPrefab;
        vm.Meta = meta;
        vm.ModelName = meta.ModelMeta.Name;

        // The captured vm makes each row's click select that row.
        vm.ClickCommand = new DelegateCommand(() =>
        {
            this.OnClickItem(vm);
        });
        this.ViewModelList.Add(vm);
    }

    //单击列表
    protected void OnClickItem(ItemViewModel vm)
    {
        // Clearing every row first leaves the clicked row as the only one with Selected true.
        foreach (var item in this.ViewModelList)
        {
            item.Selected = false;
        }
        vm.Selected = true;
        this.selectedId = vm.Id;
        this.SelectedName = vm.Name;
        this.SelectedSprite = vm.Sprite;
        this.ModelName = vm.ModelName;
        Debug.LogFormat("ModelName is " + ModelName);
        this.HasSelectedItem = true;
    }


    protected override void OnStart()
    {

    }

    protected override void OnShowStart()
    {
        // The flag is cleared when the view opens, and a fresh list is requested; the reply is
        // handled by 好友_申请列表.
        BaseViewModel<视图_好友>.Instance.HasNewCandidate = false;
        NetworkFactory.SendOperationEvent(OperationEventCode.CM_AddFriendList);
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
    /// One request row. Unlike the search row it has no Stage, and Id is fixed at construction.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// 唯一标识ID
        /// </summary>
        public MongoDB.Bson.ObjectId Id;

        public CharacterObject Meta;

        /// <summary>
        /// 名称
        /// </summary>
        private string _name;
        private string _desc;
        private string _sprite;
        private string _modelName;
        private int _level;
        private ICommand _clickCommand;
        private bool _selected;

        public ItemViewModel(MongoDB.Bson.ObjectId id)
        {
            this.Id = id;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { this.SetProperty(ref this._name, value, "Name"); }
        }

        /// <summary>
        /// 头像
        /// </summary>
        public string Sprite
        {
            get { return _sprite; }
            set { this.SetProperty(ref this._sprite, value, "Sprite"); }
        }

        /// <summary>
        /// 模型
        /// </summary>
        public string ModelName
        {
            get { return _modelName; }
            set { this.SetProperty(ref this._modelName, value, "ModelName"); }
        }

        /// <summary>
        /// 等级
        /// </summary>
        public int Level
        {
            get { return _level; }
            set { this.SetProperty(ref this._level, value, "Level"); }
        }

        /// <summary>
        /// 点击事件
        /// </summary>
        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { this.SetProperty(ref this._clickCommand, value, "ClickCommand"); }
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set { this.SetProperty(ref this._selected, value, "Selected"); }
        }
    }
}
