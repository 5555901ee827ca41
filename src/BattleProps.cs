/*
 * Shows the player's props during battle as a bindable list of item view models. SetPropInfo
 * rebuilds that list from server rows, takes each prop's name and icon from the prop meta table,
 * and registers this component as a binding source. Clicking an item passes its Id and name to
 * BattleViewModel as the function to use. Instance is assigned in Awake, so it is null until this
 * component has awoken.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using UnityEngine;
using UnityEngine.UI;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;

public class BattleProps : BindableMonoBehaviour
{
    public static BattleProps Instance;

    /// <summary>
    /// 关联的UI视图
    /// </summary>
    public UIView _view;

    /// <summary>
    /// 视图模型列表
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList
    {
        get => m_viewModelList;
        set => SetProperty(ref m_viewModelList, value);
    }

    private void Awake()
    {
        Instance = this;
        // Subscribes to the view's show and hide completion events; both handlers do nothing.
        _view.ShowBehavior.OnFinished.Event.AddListener(OnViewShow);
        _view.HideBehavior.OnFinished.Event.AddListener(OnViewHide);
    }

    void Start() { }

    void OnViewShow() { }

    void OnViewHide() { }

    //按钮
    public void SetPropInfo(List<Dictionary<byte, object>> propList)
    {
        // The list is cleared first, so each call replaces the displayed props instead of
        // appending to them.
        ViewModelList.Clear();
        foreach (var data in propList)
        {
            // Each row carries the prop's ObjectId at key 1, its meta type Id at key 2 and its
            // amount at key 3, unlike the table rows that keep the Id at key 0.
            var Id = (ObjectId)data[1];
            var propmetaId = (int)data[2];
            var amount = (int)data[3];
            var meta = MetaTable<PropObject>.ItemList.Find(p => p.Id == propmetaId);

            // Icon is left empty here; the meta icon name goes to Sprite through SetIcon.
            var model = new ItemViewModel { Id = Id, Icon = "", Amount = amount, Tag = "", };
            // The lambda captures this iteration's model, so each button reports its own prop.
            model.ClickCommand = new DelegateCommand(() => OnClickItem(model), null);
            model.SetIcon(meta.Icon);
            model.Name = meta.Name;
            ViewModelList.Add(model);
        }
        // The binding source is registered after the list is filled, and again on every call.
        BindingHelper.AddSource(nameof(BattleProps), this);
    }

    /// <summary>
    /// 点击道具触发方法
    /// </summary>
    /// <param name="item">道具视图模型</param>
    private void OnClickItem(ItemViewModel item)
    {
        BattleViewModel.Instance.SetFunctionId(item.Id, item.Name, "请选择目标");
    }

    private void UpdatePropAmount()
    {
    }

    //可绑定的视图模型列表
    private ObservableList<ItemViewModel> m_viewModelList = new ObservableList<ItemViewModel>();

    /// <summary>
    /// 道具视图模型
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// 道具Id
        /// </summary>
        private ObjectId m_Id;

        /// <summary>
        /// 道具图标
        /// </summary>
        private string m_Icon;

        /// <summary>
        /// 道具数量
        /// </summary>
        private int m_Amount;

        /// <summary>
        /// 道具标签
        /// </summary>
        private string m_Tag;
        /// <summary>
        /// Icon name that SetIcon fills from the prop meta.
        /// </summary>
        private string m_Sprite;

        /// <summary>
        /// 道具名称
        /// </summary>
        private string m_Name;

        /// <summary>
        /// 点击命令
        /// </summary>
        private ICommand m_ClickCommand;

        public ObjectId Id
        {
            get => m_Id;
            set => SetProperty(ref m_Id, value);
        }

        public string Icon
        {
            get => m_Icon;
            set => SetProperty(ref m_Icon, value);
        }

        public int Amount
        {
            get => m_Amount;
            set => SetProperty(ref m_Amount, value);
        }

        public string Name
        {
            get => m_Name;
            set => SetProperty(ref m_Name, value);
        }

        public string Tag
        {
            get => m_Tag;
            set => SetProperty(ref m_Tag, value);
        }

        public ICommand ClickCommand
        {
            get => m_ClickCommand;
            set => SetProperty(ref m_ClickCommand, value);
        }

        public string Sprite
        {
            get => m_Sprite;
            set => SetProperty(ref m_Sprite, value);
        }

        public void SetIcon(string name)
        {
            Sprite = name;
        }
    }
}
