/*
 * Drives the activity screen: each time it is shown it asks the server for the activity list, and
 * while it is enabled it listens for sub-event 2700, whose handler rebuilds ItemList, sets the
 * score and progress bar, and recomputes the five milestone statuses. The five reward commands,
 * built once in OnStart, send a claim carrying the milestone number. Each activity item carries
 * two commands: one asks the server to enter the activity and the other opens the detail view with
 * the item's metadata. Items whose type has no ActivityObject entry are dropped, so the handler
 * only adds and sorts items that have Meta.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using ICommand = Peppermint.DataBinding.ICommand;

/// <summary>
/// View model for the activity list and its five score-milestone rewards.
/// </summary>
public class 视图_活动 : BaseViewModel<视图_活动>
{
    /// <summary>
    /// Typed int, but the list handler fills it from a byte, so pushed scores fall in 0 to 255.
    /// </summary>
    private int _activityScore;

    public int ActivityScore
    {
        get => _activityScore;
        set
        {
            SetProperty(ref _activityScore, value);
        }
    }

    private float _activityProgress;

    public float ActivityProgress
    {
        get => _activityProgress;
        set
        {
            SetProperty(ref _activityProgress, value);
        }
    }

    /// <summary>
    /// Milestone thresholds compared against the score; the highest, 150, is also the divisor for
    /// ActivityProgress.
    /// </summary>
    private const byte Award1Limit = 30;
    private const byte Award2Limit = 60;
    private const byte Award3Limit = 90;
    private const byte Award4Limit = 120;
    private const byte Award5Limit = 150;
    /// <summary>
    /// Byte-backed status bound to each milestone; UpdateAwardStatus moves a milestone from 未满足 to
    /// either 可领取 or 已领取, and the list handler resets it to 未满足 on every push.
    /// </summary>
    public enum AwardCode : byte
    {
        未满足 = 0,
        可领取 = 1,
        已领取 = 2,
    }


    /// <summary>
    /// Reward1Status to Reward5Status pair in order with Award1Limit to Award5Limit and with server
    /// keys 81 to 85.
    /// </summary>
    private AwardCode _reward1Status;
    public AwardCode Reward1Status
    {
        get => _reward1Status;
        set
        {
            SetProperty(ref _reward1Status, value);
        }
    }

    private AwardCode _reward2Status;
    public AwardCode Reward2Status
    {
        get => _reward2Status;
        set
        {
            SetProperty(ref _reward2Status, value);
        }
    }

    private AwardCode _reward3Status;
    public AwardCode Reward3Status
    {
        get => _reward3Status;
        set
        {
            SetProperty(ref _reward3Status, value);
        }
    }

    private AwardCode _reward4Status;
    public AwardCode Reward4Status
    {
        get => _reward4Status;
        set
        {
            SetProperty(ref _reward4Status, value);
        }
    }

    private AwardCode _reward5Status;
    public AwardCode Reward5Status
    {
        get => _reward5Status;
        set
        {
            SetProperty(ref _reward5Status, value);
        }
    }


    /// <summary>
    /// These commands do not read the matching RewardNStatus, so a click sends the claim whatever
    /// the milestone's status is.
    /// </summary>
    private ICommand _reward1Click;
    public ICommand Reward1Click
    {
        get => _reward1Click;
        set
        {
            SetProperty(ref _reward1Click, value);
        }
    }
    private ICommand _reward2Click;
    public ICommand Reward2Click
    {
        get => _reward2Click;
        set
        {
            SetProperty(ref _reward2Click, value);
        }
    }
    private ICommand _reward3Click;
    public ICommand Reward3Click
    {
        get => _reward3Click;
        set
        {
            SetProperty(ref _reward3Click, value);
        }
    }
    private ICommand _reward4Click;
    public ICommand Reward4Click
    {
        get => _reward4Click;
        set
        {
            SetProperty(ref _reward4Click, value);
        }
    }
    private ICommand _reward5Click;
    public ICommand Reward5Click
    {
        get => _reward5Click;
        set
        {
            SetProperty(ref _reward5Click, value);
        }
    }


    /// <summary>
    /// Index is the 1-based milestone number, 1 to 5, matching Reward1Click to Reward5Click.
    /// </summary>
    private void OnClickReward(byte index)
    {
        // The milestone number is sent boxed as a byte inside the parameter array.
        NetworkFactory.SendOperationEvent(OperationEventCode.领取活动积分奖励, new object[] { index });
    }

    /// <summary>
    /// Runs once, before any list push, so the commands exist and every milestone starts at 未满足
    /// with score 0.
    /// </summary>
    protected override void OnStart()
    {
        Reward1Click = new DelegateCommand(() =>
        {
            OnClickReward(1);
        });
        Reward2Click = new DelegateCommand(() =>
        {
            OnClickReward(2);
        });
        Reward3Click = new DelegateCommand(() =>
        {
            OnClickReward(3);
        });
        Reward4Click = new DelegateCommand(() =>
        {
            OnClickReward(4);
        });
        Reward5Click = new DelegateCommand(() =>
        {
            OnClickReward(5);
        });
        Reward1Status = AwardCode.未满足;
        Reward2Status = AwardCode.未满足;
        Reward3Status = AwardCode.未满足;
        Reward4Status = AwardCode.未满足;
        Reward5Status = AwardCode.未满足;
        ActivityScore = 0;
        // Progress is score over 150, so 0 gives 0.0 and 150 gives 1.0; scores above 150 give
        // values over 1.
        ActivityProgress = ActivityScore/150f;
    }

    /// <summary>
    /// Asks for the list on every show; the reply reaches 活动_列表 only if OnEnable has already
    /// registered the listener.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.查询活动列表);
    }

    /// <summary>
    /// Sends the activity type id taken from the server data, not the metadata id lookup.
    /// </summary>
    private void OnClick(ItemViewModel vm)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.进入活动, new object[] { vm.ActivityType });
    }
    
    /// <summary>
    /// Meta is non-null here because the list handler only adds items whose Setup found metadata.
    /// </summary>
    private void ShowDetail(ItemViewModel vm)
    {
        UnityEngine.Debug.LogFormat("你点击了活动 " + vm.Meta.Name);
        视图_活动详情.Show(vm.Meta);
    }

    /// <summary>
    /// Built with no arguments; the list handler assigns both commands first and then calls Setup
    /// with the server data.
    /// </summary>
    public class ItemViewModel : BindableObject
    {

        /// <summary>
        /// Stays null until Setup finds an ActivityObject whose Id equals ActivityType.
        /// </summary>
        public ActivityObject Meta;
        private string _sprite;
        /// <summary>
        /// Plain field, not bound; it carries the server's type id for OnClick.
        /// </summary>
        public byte ActivityType;
        public string _name;
        public string _tag1;
        public string _tag2;
        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get => _clickCommand;
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }
        
        private ICommand _showDetailCommand;
        public ICommand ShowDetailCommand
        {
            get => _showDetailCommand;
            set
            {
                SetProperty(ref _showDetailCommand, value);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
            }
        }
        
        public string Tag1
        {
            get => _tag1;
            set
            {
                SetProperty(ref _tag1, value);
            }
        }
        
        public string Tag2
        {
            get => _tag2;
            set
            {
                SetProperty(ref _tag2, value);
            }
        }

        /// <summary>
        /// Stays false unless the server data carries key 4.
        /// </summary>
        private bool _available;
        public bool Available
        {
            get=> _available;
            set
            {
                SetProperty(ref _available, value);
            }
        }
        
        private string _unAvailableAlert;
        public string UnAvailableAlert
        {
            get => _unAvailableAlert;
            set
            {
                SetProperty(ref _unAvailableAlert, value);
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

        /// <summary>
        /// Reads the type id first; if no ActivityObject matches, Meta stays null and the remaining
        /// fields are left unset.
        /// </summary>
        public void Setup(Dictionary<byte,object> data)
        {
            GameUtils.TryReadDic(data, 1, out ActivityType);
            Meta = MetaTable<ActivityObject>.ItemList.FirstOrDefault(p=>p.Id == ActivityType);
            if (Meta == null) return;
            // Optional fields only overwrite the bound value when present, so a missing key leaves
            // the default.
            if (GameUtils.TryReadDic(data, 2, out string tag1))
            {
                Tag1 = tag1;
            }

            if (GameUtils.TryReadDic(data, 3, out string tag2))
            {
                Tag2 = tag2;
            }

            if (GameUtils.TryReadDic(data, 4, out bool available))
            {
                Available = available;
            }

            if (GameUtils.TryReadDic(data, 5, out string unAvailableAlert))
            {
                UnAvailableAlert = unAvailableAlert;
            }
            
            // Sprite and Name always come from the metadata, never from the server data.
            this.Sprite = Meta.Icon;
            Name = Meta.Name;
        }
    }


    /// <summary>
    /// Registered on enable and removed on disable, so a disabled view ignores list pushes.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener((SubEventCode) 2700, 活动_列表);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener((SubEventCode) 2700, 活动_列表);
    }

    /// <summary>
    /// Clears the list first so repeated pushes replace rather than append.
    /// </summary>
    private void 活动_列表(EventData response)
    {
        ItemList.Clear();
        // The list and the score come from keys 1 and 2 of the event parameters.
        GameUtils.TryReadDic(response.Parameters, 1, out IList activityList);
        GameUtils.TryReadDic(response.Parameters, 2, out byte activityScore);

        // Keys 81 to 85 hold the received flag for milestones 1 to 5 in order.
        GameUtils.TryReadDic(response.Parameters, 81, out bool reward1Received);
        GameUtils.TryReadDic(response.Parameters, 82, out bool reward2Received);
        GameUtils.TryReadDic(response.Parameters, 83, out bool reward3Received);
        GameUtils.TryReadDic(response.Parameters, 84, out bool reward4Received);
        GameUtils.TryReadDic(response.Parameters, 85, out bool reward5Received);
        
        // All milestones reset to 未满足 before UpdateAwardStatus raises the reached ones, so a
        // lowered score cannot leave a stale 可领取.
        Reward1Status = AwardCode.未满足;
        Reward2Status = AwardCode.未满足;
        Reward3Status = AwardCode.未满足;
        Reward4Status = AwardCode.未满足;
        Reward5Status = AwardCode.未满足;
        ActivityScore = activityScore;
        // Example: a score of 75 gives 75 / 150 = 0.5.
        ActivityProgress = (float)ActivityScore / 150f;
        
        // Each element must be a Dictionary<byte, object>; the cast in foreach throws for any
        // other element type.
        foreach (Dictionary<byte, object> activityData in activityList)
        {
            // Each lambda captures its own vm, so each item's buttons act on that item.
            ItemViewModel vm = new ItemViewModel();
            vm.ClickCommand = new DelegateCommand(() =>
            {
                OnClick(vm);
            });
            vm.ShowDetailCommand = new DelegateCommand(() =>
            {
                ShowDetail(vm);
            });
            // Setup runs after the commands are assigned; an item that finds no metadata is
            // discarded along with its commands.
            vm.Setup(activityData);
            if (vm.Meta != null)
            {
                ItemList.Add(vm);
            }
        }

        // Sorts by Meta.Order, which dereferences Meta for every item.
        ItemList.Sort((ItemViewModel x, ItemViewModel y) => x.Meta.Order.CompareTo(y.Meta.Order)); 
        // Runs after the reset above, so only milestones the current score reaches are raised.
        UpdateAwardStatus(activityScore,reward1Received, reward2Received,reward3Received, reward4Received,reward5Received);
    }

    /// <summary>
    /// A milestone is reached when score &gt;= its limit; then the received flag picks 已领取,
    /// otherwise 可领取. Example: score 65 with a1 true and a2 false gives 已领取, 可领取, and the rest stay
    /// 未满足.
    /// </summary>
    private void UpdateAwardStatus(byte score,bool a1, bool a2, bool a3, bool a4, bool a5)
    {
        // The five checks are independent, not else-if, so a score of 100 raises milestones 1 to 3
        // while 4 and 5 stay 未满足, and a score of 150 or more raises all five.
        if (score >= Award1Limit)
        {
            if (a1)
            {
                Reward1Status = AwardCode.已领取;
            }
            else
            {
                Reward1Status = AwardCode.可领取;
            }
        }

        if (score >= Award2Limit)
        {
            if (a2)
            {
                Reward2Status = AwardCode.已领取;
            }
            else
            {
                Reward2Status = AwardCode.可领取;
            }
        }

        if (score >= Award3Limit)
        {
            if (a3)
            {
                Reward3Status = AwardCode.已领取;
            }
            else
            {
                Reward3Status = AwardCode.可领取;
            }
        }

        if (score >= Award4Limit)
        {
            if (a4)
            {
                Reward4Status = AwardCode.已领取;
            }
            else
            {
                Reward4Status = AwardCode.可领取;
            }
        }

        if (score >= Award5Limit)
        {
            if (a5)
            {
                Reward5Status = AwardCode.已领取;
            }
            else
            {
                Reward5Status = AwardCode.可领取;
            }
        }
    }

    /// <summary>
    /// Getter-only, so the bound list is always the same instance and is cleared and refilled in
    /// place.
    /// </summary>
    public ObservableList<ItemViewModel> ItemList { get; } = new ObservableList<ItemViewModel>();


    /// <summary>
    /// The show-finished and hide hooks do nothing in this view.
    /// </summary>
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
