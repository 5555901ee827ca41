/*
 * A daily check-in panel is backed by this view model. Each time the view starts showing, it sends
 * operation event 3105. While the component is enabled, the sub-event 3105 reply carries a
 * check-in count (key 2) and a reward list (key 1), and that list is rebuilt into ViewModelList
 * through AddItem. Clicking a row sends 3106 or 3107 with that row's day, depending on the row's
 * status. A separate sub-event, 3435, only raises ShowLevelRedPoint, which stays set until
 * ClearRedPoint is called.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using ICommand = Peppermint.DataBinding.ICommand;

public class 视图_每日签到 : BaseViewModel<视图_每日签到>
{
    #region 事件监听

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so replies are handled only while the
    /// component is enabled. Both methods must list the same pairs, or a disabled view keeps
    /// reacting.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener((SubEventCode) 3105, 福利_签到_奖励列表);
        NetworkFactory.AddSubEventListener((SubEventCode) 3435, On等级礼包提醒);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener((SubEventCode) 3105, 福利_签到_奖励列表);
        NetworkFactory.RemoveSubEventListener((SubEventCode) 3435, On等级礼包提醒);
    }

    private void On等级礼包提醒(EventData response)
    {
        // The event payload is ignored. The flag stays true until ClearRedPoint resets it.
        ShowLevelRedPoint = true;
    }
    private bool _showLevelRedPoint;
    public bool ShowLevelRedPoint
    {
        get => _showLevelRedPoint;
        set
        {
            SetProperty(ref _showLevelRedPoint, value);
        }
    }

    public void ClearRedPoint()
    {
        ShowLevelRedPoint = false;
    }

    /// <summary>
    /// The list is cleared before it is refilled, so a repeated reply replaces the rows instead of
    /// appending a second copy.
    /// </summary>
    private void 福利_签到_奖励列表(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out IList rewardList);
        GameUtils.TryReadDic(response.Parameters, 2, out byte amount);
        CheckinAmount = amount;
        ViewModelList.Clear();
        // Each element is cast to Dictionary<byte, object>. Key 1 is the day, 2 the status, 3 the
        // prop type id and 4 the amount.
        foreach (Dictionary<byte, object> reward in rewardList)
        {
            GameUtils.TryReadDic(reward, 1, out byte day);
            GameUtils.TryReadDic(reward, 2, out DailyCheckinStatus status);
            GameUtils.TryReadDic(reward, 3, out short propTypeId);
            GameUtils.TryReadDic(reward, 4, out int propAmount);
            AddItem(propTypeId, propAmount, day, status);
        }
    }
    #endregion

    /// <summary>
    /// The commands are created in OnStart so the milestone bindings have objects to call.
    /// </summary>
    protected override void OnStart()
    {
        Milestone1Command = new DelegateCommand(OnClickMilestone1);
        Milestone2Command = new DelegateCommand(OnClickMilestone2);
    }
    
    private void OnClickMilestone1()
    {
    }
    
    private void OnClickMilestone2()
    {
    }
    
    protected override void OnShowStart()
    {
        // This request is sent on every show. The list itself arrives later through the 3105
        // listener, not as a return value.
        NetworkFactory.SendOperationEvent((OperationEventCode)3105);
    }
    
    private byte _checkinAmount;
    private byte _checkinCardAmount;

    public byte CheckinAmount
    {
        get => _checkinAmount;
        set
        {
            SetProperty(ref _checkinAmount, value);
        }
    }
    
    public byte CheckinCardAmount
    {
        get => _checkinCardAmount;
        set
        {
            SetProperty(ref _checkinCardAmount, value);
        }
    }

    private ICommand _milestone1Command;
    public ICommand Milestone1Command
    {
        get => _milestone1Command;
        set
        {
            SetProperty(ref _milestone1Command, value);
        }
    }

    private ICommand _milestone2Command;
    public ICommand Milestone2Command
    {
        get => _milestone2Command;
        set
        {
            SetProperty(ref _milestone2Command, value);
        }
    }
    

    /// <summary>
    /// One row per reward day. The constructor copies the icon from meta into Sprite once, so
    /// changing Meta later does not change Sprite.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public PropObject Meta;

        private byte _day;

        private string _sprite;

        private int _amount;


        private DailyCheckinStatus _status;

        public ItemViewModel(PropObject meta, int amount, byte day, DailyCheckinStatus status)
        {
            Meta = meta;
            this.Sprite = meta.Icon;
            this.Amount = amount;
            this.Day = day;
            this.Status = status;
        }

        public byte Day
        {
            get => _day;
            set
            {
                SetProperty(ref _day, value);
            }
        }

        public string Sprite
        {
            get => _sprite;
            set
            {
                SetProperty(ref _sprite, value);
            }
        }

        public int Amount
        {
            get => _amount;
            set
            {
                SetProperty(ref _amount, value);
            }
        }

        public DailyCheckinStatus Status
        {
            get => _status;
            set
            {
                SetProperty(ref _status, value);
            }
        }

        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get => _clickCommand;
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }

    }


    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();


    /// <summary>
    /// The first PropObject whose Id equals propTypeId is looked up. If no meta matches, the entry
    /// is dropped without notice, so a 7-entry reply with one unknown id yields 6 rows.
    /// </summary>
    private void AddItem(int propTypeId, int amount, byte day, DailyCheckinStatus status)
    {
        PropObject meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta == null)
        {
            return;
        }

        ItemViewModel vm = new ItemViewModel(meta, amount, day, status);
        // The lambda captures this row's vm, so each row's command reports its own day and status.
        vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
        ViewModelList.Add(vm);
    }
    
    
    /// <summary>
    /// Only 可领取 sends 3106 and only 补签 sends 3107, each with the day as the sole parameter. Any
    /// other status just logs. vm.Status is not changed here, so the row keeps its old status until
    /// a new 3105 reply rebuilds the list.
    /// </summary>
    private void OnClickItem(ItemViewModel vm)
    {
        UnityEngine.Debug.LogFormat("你点击了第{0}天", vm.Day);
        if (vm.Status == DailyCheckinStatus.可领取)
        {
            NetworkFactory.SendOperationEvent((OperationEventCode)3106, new object[] { vm.Day });
        }else if (vm.Status == DailyCheckinStatus.补签)
        {
            NetworkFactory.SendOperationEvent((OperationEventCode)3107,new object[] { vm.Day });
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
}
