/*
 * Drives a mailbox screen. While the component is enabled it listens for server sub-events, and
 * each time the view is shown it requests the mail list. It keeps one row view model per mail, a
 * detail panel copied from the selected row, an attachment list, and total and unread counters.
 * Clicking a row shows the row's cached fields at once and sends a read request; the read response
 * then fills in the content and attachments. The receive and delete commands only send requests.
 * Rows and counters change only when the matching server event arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

public class 视图_邮件 : BaseViewModel<视图_邮件>
{
    /// <summary>
    /// The row whose data the detail panel shows. Only OnClickItem sets it. The receive and delete
    /// commands act on it, and the receive handler compares against it to decide whether to update
    /// the detail panel too.
    /// </summary>
    private ItemViewModel _selectedVm;
    private string _title;
    private string _content;
    private bool _isReceived;
    private bool _isRead;
    private DateTime _createdAt;
    private bool _hasProp;
    private ICommand _receiveCommand;
    private ICommand _deleteCommand;
    private ICommand _deleteUnreadCommand;
    private ICommand _receiveAllCommand;
    private bool _showDetail;
    private int _totalAmount;
    private int _unreadAmount;

    /// <summary>
    /// Sends a request with no arguments and changes no local state.
    /// </summary>
    public void 测试添加()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.测试添加);
    }

    /// <summary>
    /// Registers the five handlers; OnDisable removes the same handler methods, so each enable is
    /// matched by a removal and handlers are not added twice.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.邮件_邮件列表, 邮件_邮件列表);
        NetworkFactory.AddSubEventListener(SubEventCode.邮件_删除邮件, 邮件_删除邮件);
        NetworkFactory.AddSubEventListener(SubEventCode.邮件_领取道具, 邮件_领取道具);
        NetworkFactory.AddSubEventListener(SubEventCode.邮件_读取邮件, 邮件_读取邮件);
        NetworkFactory.AddSubEventListener(SubEventCode.测试添加邮件, 邮件_添加邮件);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.邮件_邮件列表, 邮件_邮件列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.邮件_删除邮件, 邮件_删除邮件);
        NetworkFactory.RemoveSubEventListener(SubEventCode.邮件_领取道具, 邮件_领取道具);
        NetworkFactory.RemoveSubEventListener(SubEventCode.邮件_读取邮件, 邮件_读取邮件);
        NetworkFactory.RemoveSubEventListener(SubEventCode.测试添加邮件, 邮件_添加邮件);
    }

    /// <summary>
    /// Reads keys 1 to 3 and appends the new mail at the end of the list as unread and not
    /// received, then raises both counters by one.
    /// </summary>
    private void 邮件_添加邮件(ExitGames.Client.Photon.EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out MongoDB.Bson.ObjectId id);
        GameUtils.TryReadDic(response.Parameters, 2, out string title);
        GameUtils.TryReadDic(response.Parameters, 3, out DateTime createdAt);

        AddOne(id, title, createdAt, false, false);
        TotalAmount += 1;
        UnreadAmount += 1;
    }

    /// <summary>
    /// Expects keys 1 to 4. The foreach below casts each attachment element to IntIntItem, where Id
    /// is the prop type and V is the amount.
    /// </summary>
    private void 邮件_读取邮件(ExitGames.Client.Photon.EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out MongoDB.Bson.ObjectId id);
        GameUtils.TryReadDic(response.Parameters, 2, out string content);
        GameUtils.TryReadDic(response.Parameters, 3, out IList attachmentItemList);
        GameUtils.TryReadDic(response.Parameters, 4, out bool isReceived);

        // UnreadAmount drops only the first time a row is read. Example: with 3 unread, opening an
        // unread mail gives 2, and opening it again leaves 2. The content is cached on the row, so
        // a later click shows it right away.
        var item = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (item != null)
        {
            if (item.IsRead == false)
            {
                item.IsRead = true;
                UnreadAmount--;
            }
            
            item.Content = content;
            Content = content;
        }

        // The attachment list is rebuilt even when the id matches no row.
        this.HasProp = false;
        PropList.Clear();
        // IsReceived is set before the loop because each attachment row copies this.IsReceived
        // when it is built.
        IsReceived = isReceived;
        foreach (IntIntItem propItem in attachmentItemList)
        {
            AddPropItem(propItem.Id, propItem.V, this.IsReceived);
        }

        // HasProp counts only the attachments that AddPropItem kept, so a mail whose attachment
        // types are all unknown shows no attachment section.
        if (PropList.Count > 0)
        {
            this.HasProp = true;
        }
        else
        {
            this.HasProp = false;
        }
    }

    private void 邮件_领取道具(ExitGames.Client.Photon.EventData response)
    {
        Debug.LogFormat("成功领取道具");
        GameUtils.TryReadDic(response.Parameters, 1, out MongoDB.Bson.ObjectId id);
        ItemViewModel item = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (item != null)
        {
            // The row is updated, and the detail IsReceived and the PropList flags too when the
            // detail shows this mail.
            item.IsReceived = true;
            if (item == _selectedVm)
            {
                IsReceived = true;
                foreach (var prop in PropList)
                {
                    prop.IsReceived = true;
                }
            }
        }
    }

    /// <summary>
    /// An unknown id changes nothing. A match removes the row and hides the detail, whichever mail
    /// was shown. Only TotalAmount is decremented; UnreadAmount is left as it is.
    /// </summary>
    private void 邮件_删除邮件(ExitGames.Client.Photon.EventData response)
    {
        Debug.LogFormat("成功邮件_删除邮件");
        GameUtils.TryReadDic(response.Parameters, 1, out MongoDB.Bson.ObjectId id);
        var item = ViewModelList.FirstOrDefault(p => p.Id == id);
        if (item != null)
        {
            ViewModelList.Remove(item);
            ShowDetail = false;
            TotalAmount--;
        }
    }

    /// <summary>
    /// Mail rows in the order received; AddOne appends to it, and the list response replaces it as
    /// a whole.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// Replaces all rows and hides the detail. Each mail dictionary supplies id (key 0), title (2),
    /// isRead (5), isReceived (6) and createdAt (7).
    /// </summary>
    private void 邮件_邮件列表(ExitGames.Client.Photon.EventData response)
    {
        ViewModelList.Clear();
        ShowDetail = false;
        GameUtils.TryReadDic(response.Parameters, 1, out IList mailsList);
        GameUtils.TryReadDic(response.Parameters, 2, out int totalAmount);
        GameUtils.TryReadDic(response.Parameters, 3, out int unreadAmount);
        foreach (Dictionary<byte, object> mail in mailsList)
        {
            GameUtils.TryReadDic(mail, 0, out MongoDB.Bson.ObjectId id);
            GameUtils.TryReadDic(mail, 2, out string title);
            GameUtils.TryReadDic(mail, 7, out DateTime createdAt);
            GameUtils.TryReadDic(mail, 5, out bool isRead);
            GameUtils.TryReadDic(mail, 6, out bool isReceived);

            AddOne(id, title, createdAt, isRead, isReceived);
        }

        // The counters come from the response, not from counting rows, so they need not equal
        // ViewModelList.Count.
        TotalAmount = totalAmount;
        UnreadAmount = unreadAmount;
    }

    /// <summary>
    /// The content starts empty, because list entries carry none; the read response fills it in
    /// later.
    /// </summary>
    private void AddOne(MongoDB.Bson.ObjectId id, string title, DateTime createdAt, bool isRead, bool isReceived)
    {
        ItemViewModel vm = new ItemViewModel(id, title, "", createdAt, isRead, isReceived);
        vm.ClickCommand = new DelegateCommand(() =>
        {
            OnClickItem(vm);
        });
        ViewModelList.Add(vm);
    }

    /// <summary>
    /// Clearing every row's Selected first keeps at most one row selected.
    /// </summary>
    private void OnClickItem(ItemViewModel vm)
    {
        foreach (var item in ViewModelList)
        {
            item.Selected = false;
        }

        vm.Selected = true;
        _selectedVm = vm;

        // The detail shows the cached values at once, so the content may be empty on a first open.
        // PropList and HasProp are left as they are here and are replaced when the read response
        // arrives.
        Title = vm.Title;
        Content = vm.Content;
        IsRead = vm.IsRead;
        IsReceived = vm.IsReceived;
        CreatedAt = vm.CreatedAt;
        ShowDetail = true;

        NetworkFactory.SendOperationEvent(OperationEventCode.邮件_读取邮件, vm.Id);
    }

    /// <summary>
    /// The four commands are created once, here, and bound through the properties below.
    /// </summary>
    protected override void OnStart()
    {
        ReceiveCommand = new DelegateCommand(OnClickReceiveCommand);
        DeleteCommand = new DelegateCommand(OnClickDeleteCommand);
        ReceiveAllCommand = new DelegateCommand(OnClickReceiveAllCommand);
        DeleteUnreadCommand = new DelegateCommand(OnClickDeleteUnreadCommand);
    }

    /// <summary>
    /// Sends a request with no arguments; rows and counters change only through later server
    /// events.
    /// </summary>
    private void OnClickDeleteUnreadCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.删除已领取邮件);
    }

    private void OnClickReceiveAllCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.一键领取所有邮件);
    }

    /// <summary>
    /// Does nothing until a row has been clicked; the row is removed only when the delete event
    /// comes back.
    /// </summary>
    private void OnClickDeleteCommand()
    {
        if (_selectedVm != null)
        {
            Debug.LogFormat("发送 邮件_删除邮件 " + _selectedVm.Id);
            NetworkFactory.SendOperationEvent(OperationEventCode.邮件_删除邮件, _selectedVm.Id);
        }
    }

    /// <summary>
    /// Does nothing until a row has been clicked; received flags change only when the receive event
    /// comes back.
    /// </summary>
    private void OnClickReceiveCommand()
    {
        if (_selectedVm != null)
        {
            Debug.LogFormat("发送 邮件_领取道具 " + _selectedVm.Id);
            NetworkFactory.SendOperationEvent(OperationEventCode.邮件_领取道具, _selectedVm.Id);
        }
    }

    /// <summary>
    /// Every show sends a fresh list request, and its response replaces the rows and counters.
    /// </summary>
    protected override void OnShowStart()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.邮件_邮件列表);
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

    #region 界面

    public ObservableList<PropItemViewModel> PropList { get; set; } = new ObservableList<PropItemViewModel>();

    /// <summary>
    /// An attachment whose type id is not in the PropObject table is skipped. Clicking a kept
    /// attachment opens the static item detail view for that meta.
    /// </summary>
    private void AddPropItem(int propTypeId, int amount, bool isReceived)
    {
        PropObject meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta == null)
        {
            return;
        }

        var vm = new PropItemViewModel();
        vm.Sprite = meta.Icon;
        vm.Amount = amount;
        vm.IsReceived = isReceived;
        vm.ClickCommand = new DelegateCommand(() =>
        {
            视图_道具静态详情.Show(meta);
        });
        PropList.Add(vm);
    }

    #endregion

    #region 属性

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public string Content
    {
        get => _content;
        set => SetProperty(ref _content, value);
    }

    public bool IsReceived
    {
        get => _isReceived;
        set => SetProperty(ref _isReceived, value);
    }

    public bool IsRead
    {
        get => _isRead;
        set => SetProperty(ref _isRead, value);
    }

    public DateTime CreatedAt
    {
        get => _createdAt;
        set => SetProperty(ref _createdAt, value);
    }

    public bool HasProp
    {
        get => _hasProp;
        set => SetProperty(ref _hasProp, value);
    }

    public ICommand ReceiveCommand
    {
        get => _receiveCommand;
        set => SetProperty(ref _receiveCommand, value);
    }

    public ICommand DeleteCommand
    {
        get => _deleteCommand;
        set => SetProperty(ref _deleteCommand, value);
    }

    public ICommand DeleteUnreadCommand
    {
        get => _deleteUnreadCommand;
        set => SetProperty(ref _deleteUnreadCommand, value);
    }

    public ICommand ReceiveAllCommand
    {
        get => _receiveAllCommand;
        set => SetProperty(ref _receiveAllCommand, value);
    }

    /// <summary>
    /// Turned on by a row click; turned off by a list reload and by any successful delete.
    /// </summary>
    public bool ShowDetail
    {
        get => _showDetail;
        set => SetProperty(ref _showDetail, value);
    }

    /// <summary>
    /// Set from the list response, then adjusted locally: +1 per added mail and -1 per deletion.
    /// </summary>
    public int TotalAmount
    {
        get => _totalAmount;
        set => SetProperty(ref _totalAmount, value);
    }

    /// <summary>
    /// Set from the list response, then +1 per added mail and -1 the first time an unread row is
    /// read.
    /// </summary>
    public int UnreadAmount
    {
        get => _unreadAmount;
        set => SetProperty(ref _unreadAmount, value);
    }

    #endregion

    /// <summary>
    /// One mail row. Id is a plain field with no change notification and is used to match rows
    /// against server events.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public MongoDB.Bson.ObjectId Id;
        private string _title;
        private string _content;
        private bool _isReceived;
        private bool _isRead;
        private bool _selected;

        public ItemViewModel(MongoDB.Bson.ObjectId id, string title, string content, DateTime createdAt, bool isRead, bool isReceived)
        {
            Id = id;
            Title = title;
            Content = content;
            CreatedAt = createdAt;
            IsRead = isRead;
            IsReceived = isReceived;
        }

        #region 属性

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        public bool IsReceived
        {
            get => _isReceived;
            set => SetProperty(ref _isReceived, value);
        }

        public bool IsRead
        {
            get => _isRead;
            set => SetProperty(ref _isRead, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        #endregion

        #region 命令

        private DateTime _createdAt;
        private ICommand _clickCommand;

        public DateTime CreatedAt
        {
            get => _createdAt;
            set => SetProperty(ref _createdAt, value);
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        #endregion
    }

    /// <summary>
    /// One attachment cell in the detail panel. IsReceived is copied from the mail on build and set
    /// to true when the receive event concerns the selected mail.
    /// </summary>
    public class PropItemViewModel : BindableObject
    {
        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }

        private int _amount;

        public int Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        private ICommand _clickCommand;
        private bool _isReceived;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public bool IsReceived
        {
            get => _isReceived;
            set => SetProperty(ref _isReceived, value);
        }
    }
}
