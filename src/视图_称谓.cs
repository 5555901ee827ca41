/*
 * Runs a title screen. Showing it requests the player's title list, and the reply rebuilds
 * ViewModelList with one item per title. Clicking an item selects it, shows its cached content and
 * requests its details; the details reply stores the content on the item and in Content. The Up
 * and Down commands send equip and unequip requests for the selected item, and their replies
 * update each item's Active flag and IsTitleActive. Server listeners exist only while the object
 * is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using MongoDB.Bson;
using Peppermint.DataBinding;

public class 视图_称谓 : BaseViewModel<视图_称谓> {
    private string _content;

    public string Content {
        get { return _content; }
        set { SetProperty(ref _content, value); }
    }

    private bool _isTitleActive;

    public bool IsTitleActive {
        get { return _isTitleActive; }
        set { SetProperty(ref _isTitleActive, value); }
    }

    /// <summary>
    /// The item clicked last; it is null until the first click, and while it is null Up and Down do
    /// nothing.
    /// </summary>
    private TitleItemViewModel _selectedVm;

    /// <summary>
    /// Selected is the local pick, while Active is the equipped state reported by the server.
    /// Content stays empty until a details reply for this Id arrives.
    /// </summary>
    public class TitleItemViewModel : BindableObject {
        private ObjectId _id;

        public ObjectId Id {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        private string _title;

        public string Title {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private string _content;

        public string Content {
            get { return _content; }
            set { SetProperty(ref _content, value); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private bool _selected;

        public bool Selected {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        private bool _active;

        public bool Active {
            get { return _active; }
            set { SetProperty(ref _active, value); }
        }
    }

    /// <summary>
    /// Opens the view through the shared Instance.
    /// </summary>
    public static void Show() {
        Instance.View.Show(true);
    }

    private void OnEnable() {
        NetworkFactory.AddSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_称谓列表, 角色_称谓列表);
        NetworkFactory.AddSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_称谓详情, 角色_称谓详情);
        NetworkFactory.AddSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_卸下称谓, 角色_卸下称谓);
        NetworkFactory.AddSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_装备称谓, 角色_装备称谓);
    }

    /// <summary>
    /// Leaves at most one title active: every item is cleared first, then only the item matching
    /// the event id is set. If the id is not in the list, IsTitleActive ends false.
    /// </summary>
    private void 角色_装备称谓(EventData response) {
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(1, out ObjectId id);
        foreach (TitleItemViewModel item in ViewModelList) {
            item.Active = false;
            IsTitleActive = false;
        }

        var currentVm = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (currentVm != null) {
            currentVm.Active = true;
            IsTitleActive = currentVm.Active;
        }
    }

    /// <summary>
    /// Clears only the matching item; IsTitleActive follows that item even when a different item is
    /// selected.
    /// </summary>
    private void 角色_卸下称谓(EventData response) {
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(1, out ObjectId id);
        var currentVm = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (currentVm != null) {
            currentVm.Active = false;;
            IsTitleActive = currentVm.Active;
        }
    }

    private void OnDisable() {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_称谓列表, 角色_称谓列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_称谓详情, 角色_称谓详情);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_卸下称谓, 角色_卸下称谓);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SUB_EVENT_CODE_角色_装备称谓, 角色_装备称谓);
    }

    /// <summary>
    /// Stores the content on the item so a later click shows it at once; a reply for an id no
    /// longer in the list is ignored.
    /// </summary>
    private void 角色_称谓详情(EventData response) {
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(1, out ObjectId id);
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(2, out string c);
        var titleItemViewModel = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (titleItemViewModel != null) {
            titleItemViewModel.Content = c;
            Content = c;
        }
    }

    /// <summary>
    /// Replaces the whole list; each entry carries its id, title text and active flag under keys 1
    /// to 3.
    /// </summary>
    private void 角色_称谓列表(EventData data) {
        ((Dictionary<byte, object>)data.Parameters).TryReadDic(1, out IList titleList);
        ViewModelList.Clear();
        foreach (Dictionary<byte, object> item in titleList) {
            item.TryReadDic(1, out ObjectId id);
            item.TryReadDic(2, out string t);
            item.TryReadDic(3, out bool a);
            AddItem(id, t, a);
        }
    }

    private void AddItem(ObjectId id, string title, bool active) {
        var vm = new TitleItemViewModel();
        vm.Id = id;
        vm.Title = title;
        vm.Active = active;
        vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm);});
        ViewModelList.Add(vm);
    }

    /// <summary>
    /// Shows the cached content and active state first, then asks the server; the details reply
    /// overwrites Content.
    /// </summary>
    private void OnClickItem(TitleItemViewModel vm) {
        foreach (TitleItemViewModel item in ViewModelList) {
            item.Selected = false;
        }
        _selectedVm = vm;
        _selectedVm.Selected = true;
        Content = _selectedVm.Content;
        IsTitleActive = _selectedVm.Active;
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_角色_称谓详情, _selectedVm.Id);
    }

    /// <summary>
    /// Clears any items left over before the first list arrives and binds the equip and unequip
    /// commands.
    /// </summary>
    protected override void OnStart() {
        ViewModelList.Clear();
        UpCommand = new DelegateCommand(OnClickUp);
        DownCommand = new DelegateCommand(OnClickDown);
    }

    private void OnClickDown() {
        if (_selectedVm == null) {
            return;
        }
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_角色_卸下称谓, _selectedVm.Id);
    }

    private void OnClickUp() {
        if (_selectedVm == null) {
            return;
        }
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_角色_装备称谓, _selectedVm.Id);
    }

    protected override void OnShowStart() {
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_角色_称谓列表);
    }

    protected override void OnShowFinished() {
    }

    protected override void OnHideStart() { }

    protected override void OnHideFinished() { }
    
    private ICommand _upCommand;

    public ICommand UpCommand {
        get { return _upCommand; }
        set { SetProperty(ref _upCommand, value); }
    }

    private ICommand _downCommand;

    public ICommand DownCommand {
        get { return _downCommand; }
        set { SetProperty(ref _downCommand, value); }
    }

    public ObservableList<TitleItemViewModel> ViewModelList { get; set; } = new ObservableList<TitleItemViewModel>();
}
