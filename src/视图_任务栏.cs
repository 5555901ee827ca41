/*
 * Keeps the bound task-bar list in step with server events: an add event inserts or updates an
 * entry by its byte id, and a delete event removes it. Selecting an entry, through a server add or
 * a click, stamps its Time, sorts newest first and scrolls the list to the top at the end of the
 * frame. A click also stores the entry id in the static TrackingId and sends a tracking request,
 * while a ground click during tracking sends a delete request and resets TrackingId. Event and
 * input handlers are attached only between OnEnable and OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

public class 视图_任务栏 : BaseViewModel<视图_任务栏>
{
    /// <summary>
    /// Id of the tracked entry, 0 when none; being static, it is shared by every instance.
    /// </summary>
    public static int TrackingId;

    private bool _showLeft;

    public ScrollRect ScrollRect;

    public bool ShowLeft
    {
        get => _showLeft;
        set => SetProperty(ref _showLeft, value);
    }

    private bool _showRight;

    public bool ShowRight
    {
        get => _showRight;
        set => SetProperty(ref _showRight, value);
    }


    public ObservableList<ItemViewModel> ItemList { get; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// Row of the task bar; Time orders the list, newest first, and is refreshed on each selection.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public ICommand _clickCommand;
        public byte Id;
        public string _title;
        public string _content;
        public DateTime Time;

        public ItemViewModel(byte id, string title, string content, bool canDrop)
        {
            Id = id;
            Title = title;
            Content = content;
            CanDrop = canDrop;
            DropCommand = new DelegateCommand(OnClickDropCommand);
            Time = DateTime.Now;
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        private ICommand _dropCommand;

        public ICommand DropCommand
        {
            get => _dropCommand;
            set => SetProperty(ref _dropCommand, value);
        }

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

        private bool _canDrop;

        public bool CanDrop
        {
            get => _canDrop;
            set => SetProperty(ref _canDrop, value);
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        private void Invoke()
        {
        }

        /// <summary>
        /// Sends 任务_放弃追踪 with this row's Id; this method does not remove the row from ItemList.
        /// </summary>
        private void OnClickDropCommand()
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.任务_放弃追踪, Id);
        }
    }

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.任务栏新增, OnTaskBarAdd);
        NetworkFactory.AddSubEventListener(SubEventCode.任务栏删除, OnTaskBarDelete);
        PlayerInputController.OnClickGroundAction += OnClickGround;
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.任务栏新增, OnTaskBarAdd);
        NetworkFactory.RemoveSubEventListener(SubEventCode.任务栏删除, OnTaskBarDelete);
        PlayerInputController.OnClickGroundAction -= OnClickGround;
    }

    /// <summary>
    /// Sends the request only when something was tracked, but clears TrackingId in every case.
    /// </summary>
    private void OnClickGround(Vector3 arg1, List<GameObject> arg2)
    {
        if (TrackingId > 0)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.任务栏删除);
        }

        TrackingId = 0;
    }

    private void OnTaskBarAdd(EventData data)
    {
        var dic = data.Parameters;
        dic.TryReadDic((byte)1, out byte id);
        dic.TryReadDic((byte)2, out byte type);
        dic.TryReadDic((byte)3, out string title);
        dic.TryReadDic((byte)4, out string content);
        dic.TryReadDic((byte)5, out bool canDrop);
        // An id already present updates title, content and time in place; CanDrop is taken only
        // when the row is created.
        ItemViewModel viewModel = ItemList.FirstOrDefault(p => p.Id == id);
        if (viewModel != null)
        {
            viewModel.Title = title;
            viewModel.Content = content;
            viewModel.Time = DateTime.Now;
        }
        else
        {
            viewModel = new ItemViewModel(id, title, content, canDrop);
            // The lambda captures this row, so each click selects its own entry.
            viewModel.ClickCommand = new DelegateCommand(() => OnClickItem(viewModel));
            ItemList.Add(viewModel);
        }

        // A server add also selects the row, which moves it to the top.
        SelectItem(viewModel);
    }

    private void OnClickItem(ItemViewModel vm)
    {
        TrackingId = vm.Id;
        NetworkFactory.SendOperationEvent(OperationEventCode.任务_追踪, vm.Id);
        SelectItem(vm);
    }

    /// <summary>
    /// Exactly one row ends up selected. Setting Time before the sort puts vm first, since the
    /// comparer orders by Time descending.
    /// </summary>
    private void SelectItem(ItemViewModel vm)
    {
        foreach (ItemViewModel p in ItemList)
        {
            p.Selected = false;
        }

        vm.Selected = true;
        vm.Time = DateTime.Now;
        ItemList.Sort((x, y) => y.Time.CompareTo(x.Time));
        Instance.StartCoroutine(Instance.ScrollUp());
    }

    /// <summary>
    /// Waits for the end of the frame so the position is set after this frame's list changes; a
    /// normalized position of 1 is the top of a Unity ScrollRect.
    /// </summary>
    IEnumerator ScrollUp()
    {
        yield return new WaitForEndOfFrame();
        ScrollRect.verticalNormalizedPosition = 1;
    }


    private void OnTaskBarDelete(EventData data)
    {
        // A reply without key 1 is ignored.
        if (!data.Parameters.TryReadDic((byte)1, out byte id)) return;
        ItemViewModel item = ItemList.FirstOrDefault(p => p.Id == id);
        if (item != null)
        {
            ItemList.Remove(item);
        }
    }

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
        // Also resets the scroll to the top whenever the view is shown.
        StartCoroutine(ScrollUp());
    }

    protected override void OnShowFinished()
    {
        ShowRight = true;
        ShowLeft = false;
    }

    protected override void OnHideStart()
    {
    }

    protected override void OnHideFinished()
    {
        ShowRight = false;
        ShowLeft = true;
    }
}
