/*
 * Searches players by name, lists the results, and lets one be picked for a friend request. 搜索
 * sends the input text to the server. The reply arrives as the CM_AddFriendFinded sub-event, which
 * is handled only while the component is enabled. 搜索玩家结果 rebuilds ViewModelList from that reply
 * and gives each row a click command that routes to OnClickItem. OnClickItem records selectedId
 * and copies the row's name, sprite and model into bindable properties. ShowAddFriend and 申请添加好友
 * both act on that selectedId.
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
using UnityEngine.UI;

public class 视图_好友_搜索玩家 : BaseViewModel<视图_好友_搜索玩家>
{
    /// <summary>
    /// Backing fields for the bindable properties below; each setter goes through SetProperty with
    /// the property's name so bound UI refreshes.
    /// </summary>
    private string _selectedName;
    private string _modelName;
    private string _selectedSprite;
    private bool _hasSelectedItem;
    public InputField searchString;

    /// <summary>
    /// The listener is added here and removed in OnDisable, so search replies that arrive while the
    /// component is disabled are not handled.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.CM_AddFriendFinded, 搜索玩家结果);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.CM_AddFriendFinded, 搜索玩家结果);
    }

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    /// <summary>
    /// Starts as ObjectId.Empty and is set only by OnClickItem; rebuilding the list clears
    /// HasSelectedItem but leaves this value as it was.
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
    //上面都是模板

    public void 搜索()
    {
        // The raw input text is the only parameter, with no trimming or empty check on this side.
        NetworkFactory.SendOperationEvent(OperationEventCode.CM_SearchFriend, new object[] { this.searchString.text });
    }

    //搜索结果回应
    public void 搜索玩家结果(EventData response)
    {
        IList rows;
        // Parameter 1 of the reply is a list of rows, each a Dictionary<byte,object> keyed 1 =
        // ObjectId, 2 = character id (byte), 3 = name, 4 = level (int).
        GameUtils.TryReadDic(response.Parameters, 1, out rows);
        // Clearing first makes each search replace the previous results rather than append to
        // them.
        this.ViewModelList.Clear();
        HasSelectedItem = false;

        foreach (Dictionary<byte,object> item in rows)
        {
            MongoDB.Bson.ObjectId Id = (MongoDB.Bson.ObjectId)item[(byte)1];
            byte characterId = (byte)item[(byte)2];
            string Name = (string)item[(byte)3];
            int Level = (int)item[(byte)4];
            ItemViewModel vm = new ItemViewModel(Id);

            //根据物种ID查找模型表再获取头像信息
            CharacterObject meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault((p) => p.Id == characterId);
            ModelObject super = meta.ModelMeta;

            vm.Name = Name;
            vm.Level = Level;
            vm.Sprite = super.IconPrefab;
            vm.Meta = meta;
            vm.ModelName = meta.ModelMeta.Name;

            // The lambda captures this row's vm, so clicking a row selects that row.
            vm.ClickCommand = new DelegateCommand(() => {
                this.OnClickItem(vm);
            });
            this.ViewModelList.Add(vm);
        }
        Debug.LogFormat("共搜索到了 {0} 个玩家",ViewModelList.Count);
    }

    public void ShowAddFriend() { 
        // Looks up the row whose Id equals selectedId. Stage is never assigned in rows built by
        // 搜索玩家结果, so it is passed on as 0.
        var vm = this.ViewModelList.First((p) => p.Id == this.selectedId);
        视图_好友_添加好友.Instance.Show(vm.Id, vm.Meta.Id, vm.Name, (byte)vm.Stage, (byte)vm.Level);
    }

    public void 申请添加好友()
    {
        // Sends the request straight away, without the confirmation view that ShowAddFriend opens.
        NetworkFactory.SendOperationEvent(OperationEventCode.添加好友, new object[] { this.selectedId});
    }

    //单击列表
    protected void OnClickItem(ItemViewModel vm)
    {
        // Every row is cleared before the clicked one is set, so after a click only that row has
        // Selected true.
        foreach (var item in this.ViewModelList)
        {
            item.Selected = false;
        }
        vm.Selected = true;
        this.selectedId = vm.Id;
        this.SelectedName = vm.Name;
        this.SelectedSprite = vm.Sprite;
        this.ModelName = vm.ModelName;

        this.HasSelectedItem = true;
    }

    /// <summary>
    /// One search result row; Id is fixed at construction and the other values are bindable.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// 唯一标识ID
        /// </summary>
        public MongoDB.Bson.ObjectId Id;

        /// <summary>
        /// Kept so that ShowAddFriend can pass the character's Id on to the add-friend view.
        /// </summary>
        public CharacterObject Meta;

        /// <summary>
        /// 名称
        /// </summary>
        private string _name;
        private string _desc;
        private string _sprite;
        private string _modelName;
        private int _stage;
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
        /// 阶段
        /// </summary>
        public int Stage
        {
            get { return _stage; }
            set { this.SetProperty(ref this._stage, value, "Stage"); }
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
