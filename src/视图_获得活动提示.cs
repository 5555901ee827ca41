/*
 * Shows a popup of newly available activities. When the server reports activity ids, the list is
 * rebuilt from the matching ActivityObject records, each giving an icon and a name, and the view
 * is shown. Ids with no matching record are left out, and each event replaces the previous list.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Linq;
using UnityEngine;

public class 视图_获得活动提示 : BaseViewModel<视图_获得活动提示>
{
    #region 协议

    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.提示_获得活动, 提示_获得活动);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.提示_获得活动, 提示_获得活动);
    }

    /// <summary>
    /// Parameter 1 is a list whose elements the foreach casts to byte ids. Clearing first keeps
    /// only the latest report. The view is shown even when no id matched.
    /// </summary>
    void 提示_获得活动(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList itemList);
        ViewModelList.Clear();

        foreach(byte item in itemList)
        {
            ItemViewModel vm = new ItemViewModel();
            var activityMeta = MetaTable<ActivityObject>.ItemList.FirstOrDefault(p => p.Id == item);
            if(activityMeta != null)
			{
                vm.Meta = activityMeta;
                vm.Sprite = activityMeta.Icon;
				vm.ActivityName = activityMeta.Name;
                ViewModelList.Add(vm);
            }
        }

        View.Show(false);
    }
    #endregion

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

    #region 绑定属性

    ICommand _clickCommand;
    public ICommand ClickCommand
    {
        get { return _clickCommand; }
        set { SetProperty(ref _clickCommand, value); }
    }
    #endregion

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();




    /// <summary>
    /// One activity row. Meta keeps the whole activity record next to the bound icon and name.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// 编号
        /// </summary>
        public ObjectId Id;

        public ActivityObject Meta;

        /// <summary>
        /// 点击命令
        /// </summary>
        ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }


        string _sprite;
        /// <summary>
        /// 活动图标
        /// </summary>
        public string Sprite
        {
            get { return _sprite; }
            set
            {
                SetProperty(ref _sprite, value);
            }
        }

        string _activityName;
        /// <summary>
        /// 活动名称
        /// </summary>
        public string ActivityName
        {
            get { return _activityName; }
            set
            {
                SetProperty(ref _activityName, value);
            }
        }
    }
}
