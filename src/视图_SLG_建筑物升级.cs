/*
 * A building upgrade panel. The requirement event deserializes a BuildingInfo and looks up the
 * current-level and next-level rows of the SLGBuildingObject meta table. From these it fills the
 * description, the remaining time and a requirement list, then shows the view. The list holds one
 * row for the required building level, plus up to four resource rows that compare current holdings
 * with the next level's cost. A coroutine started in OnStart decrements RemainSecond once per
 * second while the status is an upgrade state. 立即完成 and 正常升级 both send the current BuildingId,
 * which needs an earlier event to have set _meta.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_SLG_建筑物升级 : BaseViewModel<视图_SLG_建筑物升级>
{
    public class ItemViewModel : BindableObject
    {
        private bool _showSprite;
        private bool _isMeet;
        private string _content;
        private ICommand _clickCommand;
        private string _sprite;
        private string _resourceName;

        /// <summary>
        /// ShowSprite follows from the sprite argument: an empty or null sprite hides the icon.
        /// </summary>
        public ItemViewModel(string content, bool isMeet, string sprite, string resourceName)
        {
            Content = content;
            IsMeet = isMeet;
            Sprite = sprite;
            ResourceName = resourceName;
            if (!string.IsNullOrEmpty(Sprite))
            {
                ShowSprite = true;
            }
            else
            {
                ShowSprite = false;
            }
        }

        public bool ShowSprite
        {
            get { return _showSprite; }
            set { SetProperty(ref _showSprite, value, "ShowSprite"); }
        }

        public bool IsMeet
        {
            get { return _isMeet; }
            set { SetProperty(ref _isMeet, value, "IsMeet"); }
        }

        public string Content
        {
            get { return _content; }
            set { SetProperty(ref _content, value, "Content"); }
        }

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
        }

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value, "Sprite"); }
        }

        public string ResourceName
        {
            get { return _resourceName; }
            set { SetProperty(ref _resourceName, value, "ResourceName"); }
        }
    }
    
    public ObservableList<ItemViewModel> ResourceList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// Seconds left, taken from the server on each event and reduced by Tick.
    /// </summary>
    public int RemainSecond;

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_建筑物升级需求, OnSLG_建筑物升级需求);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_建筑物升级需求, OnSLG_建筑物升级需求);
    }

    /// <summary>
    /// Current and next level rows. The panel opens only when both exist, and the upgrade commands
    /// read BuildingId from _meta.
    /// </summary>
    SLGBuildingObject _meta;
    SLGBuildingObject _nextMeta;

    private void OnSLG_建筑物升级需求(EventData response)
    {
        BuildingInfo buildingInfo = new BuildingInfo();
        // The whole Parameters dictionary is deserialized directly, not a nested entry.
        NetworkDataContract<BuildingInfo>.Deserialize(response.Parameters, buildingInfo);

        // Only a bubble message appears; execution continues, so the panel still fills and opens
        // for a non-idle building.
        if (buildingInfo.WorkingStatus != SLGWorkingStatus.Idle)
        {
            视图_冒泡消息.ShowMessage("该建筑物不可升级");
        }

        _meta = MetaTable<SLGBuildingObject>.ItemList.FirstOrDefault(p =>
            p.BuildingId == buildingInfo.BuildingId && p.Level == buildingInfo.Level);
        if (_meta == null)
            return;

        _nextMeta = MetaTable<SLGBuildingObject>.ItemList.FirstOrDefault(p =>
            p.BuildingId == buildingInfo.BuildingId && p.Level == buildingInfo.Level + 1);
        // When no row exists for the next level, the method returns before View.Show and the panel
        // stays closed.
        if (_nextMeta == null)
            return;

        #region 描述

        BuildingName = _meta.Name;
        Level = _meta.Level;
        NextLevel = _nextMeta.Level;
        Sprite = _nextMeta.Sprite;
        BuildingContent = _nextMeta.Desc;
        BuildingGain = _nextMeta.GainDesc;

        #endregion
        
        #region 当前

        // 升级剩余时间
        WorkingStatus = buildingInfo.WorkingStatus;
        RemainSecond = buildingInfo.UpgradeTotalSecond;
        // The first text shows the next level's full Duration. The first Tick in an upgrade state
        // replaces it with RemainSecond minus one.
        RemainTimeSpan = GameUtils.SecondFormat(_nextMeta.Duration);

        #endregion
        
        #region 资源消耗

        // Cleared before rebuilding. The order is the building row first, then wood, grain, mine
        // and iron.
        ResourceList.Clear();
        // 建筑消耗
        处理建筑物();
        // 四个基本资源
        处理基础资源("木材", 视图_攻城战_SLG.WoodValue, _nextMeta.RequireWood);
        处理基础资源("粮食", 视图_攻城战_SLG.GrainValue, _nextMeta.RequireGrain);
        处理基础资源("矿石", 视图_攻城战_SLG.MineValue, _nextMeta.RequireMine);
        处理基础资源("精铁", 视图_攻城战_SLG.IronValue, _nextMeta.RequireIron);

        #endregion

        View.Show();
    }

    private void 处理建筑物()
    {
        byte level = _meta.Level; // 当前的等级
        byte requireLevel = _nextMeta.RequireBuildingLevel; // 消耗的等级
        // Compares the current level with the required building level. For example, level 3
        // against 5 gives "Lv.3/Lv.5", not met. The empty sprite hides the icon.
        ItemViewModel model = new ItemViewModel("Lv." + level + "/" + "Lv." + requireLevel, level >= requireLevel, "", _nextMeta.RequireBuilding);
        ResourceList.Add(model);
    }

    /// <summary>
    /// A cost of zero or less adds no row. For example, a = 120 and b = 300 gives "120/300" marked
    /// unmet, with the sprite "攻城战_" plus the resource name.
    /// </summary>
    private void 处理基础资源(string resourceName, int a, int b)
    {
        if (b <= 0)
        {
            return;
        }
        // a 是当前拥有的。b 是消耗的。
        ItemViewModel model = new ItemViewModel(a + "/" + b, a >= b, "攻城战_"+resourceName, resourceName);
        ResourceList.Add(model);
    }

    protected override void OnStart()
    {
        // Runs once per second for the component's lifetime, whether or not the panel is shown.
        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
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

    private IEnumerator<float> CountDown()
    {
        while (true)
        {
            // 等待下一次更新
            yield return Timing.WaitForSeconds(1f);
            // 逻辑更新
            Tick();
        }
    }

    private void Tick()
    {
        // Any other status, including Idle, leaves the countdown unchanged.
        if (WorkingStatus == SLGWorkingStatus.Upgrade_Working ||
            WorkingStatus == SLGWorkingStatus.Upgrade_Waiting)
        {
            RemainSecond--;
            RemainTimeSpan = GameUtils.SecondFormat(RemainSecond);
        }
    }


    /// <summary>
    /// Sends the BuildingId of the current-level row and closes without waiting for a reply.
    /// </summary>
    public void 立即完成()
    {
        // 立即完成
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_升级_立即生效, new object[]
        {
            _meta.BuildingId
        });
        View.Hide();
    }


    public void 正常升级()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_升级_常规排队, new object[]
        {
            _meta.BuildingId
        });

        View.Hide();
    }


    private string _remainTimeSpan;

    /// <summary>
    /// 剩余时间
    /// </summary>
    public string RemainTimeSpan
    {
        get { return _remainTimeSpan; }
        set { SetProperty(ref _remainTimeSpan, value, "RemainTimeSpan"); }
    }



    private ICommand _clickCommand;

    public ICommand ClickCommand
    {
        get { return _clickCommand; }
        set { SetProperty(ref _clickCommand, value, "ClickCommand"); }
    }


    
    private string _workingContent;

    /// <summary>
    /// 当前建筑信息
    /// </summary>
    public string WorkingContent
    {
        get { return _workingContent; }
        set { SetProperty(ref _workingContent, value, "WorkingContent"); }
    }

    private SLGWorkingStatus _workingStatus;

    /// <summary>
    /// 当前建筑状态
    /// </summary>
    public SLGWorkingStatus WorkingStatus
    {
        get { return _workingStatus; }
        set { SetProperty(ref _workingStatus, value, "WorkingStatus"); }
    }
    private string _sprite;

    public string Sprite
    {
        get { return _sprite; }
        set { SetProperty(ref _sprite, value, "Sprite"); }
    }

    private byte _nextLevel;

    public byte NextLevel
    {
        get { return _nextLevel; }
        set { SetProperty(ref _nextLevel, value, "NextLevel"); }
    }

    private byte _level;

    public byte Level
    {
        get { return _level; }
        set { SetProperty(ref _level, value, "Level"); }
    }

    private string _buildingName;
    /// <summary>
    /// 需求建筑物名字容器
    /// </summary>
    public string BuildingName
    {
        get { return _buildingName; }
        set { SetProperty(ref _buildingName, value, "BuildingName"); }
    }
    
    private string _buildingContent;
    /// <summary>
    /// 需求建筑物内容容器
    /// </summary>
    public string BuildingContent
    {
        get { return _buildingContent; }
        set { SetProperty(ref _buildingContent, value, "BuildingContent"); }
    }
    
    private string _buildingGain;
    /// <summary>
    /// 需求建筑物收益容器
    /// </summary>
    public string BuildingGain
    {
        get { return _buildingGain; }
        set { SetProperty(ref _buildingGain, value, "BuildingGain"); }
    }

}
