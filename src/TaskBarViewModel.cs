/*
 * Backs the mini task panel: a bindable list of task entries and a button that shows or hides the
 * UIView named "mini task panel". Start finds the view and its Canvas, hooks show and hide
 * callbacks that update the button label and isActive, creates ToggleCommand, and registers the
 * component for binding. While enabled, it handles database add and delete events for
 * TaskBarEntity rows, keeping ItemList sorted by Id. Between BattleStartMessage and
 * BattleEndMessage it also turns the canvas off. Clicking an entry asks the server to reload the
 * task list for that entry's id.
 */
using System;
using System.Linq;
using Doozy.Engine;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class TaskBarViewModel : BindableMonoBehaviour
{

    /// <summary>
    /// ItemList has no setter, so the list object stays the same and only its contents change.
    /// </summary>
    private ObservableList<ItemViewModel> itemList = new ObservableList<ItemViewModel>();

    public ObservableList<ItemViewModel> ItemList
    {
        get { return itemList; }
    }

    private string buttonName;


    public string ButtonName
    {
        get => buttonName;
        set => SetProperty(ref buttonName, value);
    }

    private ICommand toggleCommand;

    public ICommand ToggleCommand
    {
        get { return toggleCommand; }
        set
        {
            SetProperty(ref toggleCommand, value);
        }
    }

    private bool isActive;
    public UIView _view;
    
    public static TaskBarViewModel Instance;

    private bool beforeBattleStatus;
    private Canvas canvas;

    void Awake()
    {
        Instance = this;
    }
    
    void Start()
    {
        _view = UIView.Database.FirstOrDefault(p => p.ViewName == "mini task panel");

        // Battle messages switch this Canvas directly rather than calling Show or Hide, so a
        // battle hides the panel without changing isActive or the button label.
        canvas = _view.GetComponent<Canvas>();
        _view.ShowBehavior.OnFinished.Event.AddListener(OnViewShow);
        _view.HideBehavior.OnFinished.Event.AddListener(OnViewHide);

        ToggleCommand = new DelegateCommand(() =>
        {
            Toggle();
        });
        

        BindingHelper.AddSource("TaskBarViewModel", this);
        
        Init();
    }

    void OnDestroy()
    {
        _view.ShowBehavior.OnFinished.Event.RemoveListener(OnViewShow);
        _view.HideBehavior.OnFinished.Event.RemoveListener(OnViewHide);
    }

    private void OnViewShow()
    {
        // The newline puts one character per line, giving a vertical button label.
        ButtonName = "隐\n藏";
        isActive = true;
    }


    private void OnViewHide()
    {
        ButtonName = "显\n示";
        isActive = false;
    }

    /// <summary>
    /// isActive changes only when a show or hide animation finishes, so a toggle pressed during an
    /// animation acts on the previous state.
    /// </summary>
    void Toggle()
    {
        if (isActive)
        {
            _view.Hide(false);
        }
        else
        {
            _view.Show();
        }
    }

    void Init()
    {

    }

    void OnEnable()
    {
        // Listeners exist only while the component is enabled, so events raised while it is
        // disabled are not seen.
        Message.AddListener<DBAddEvent>(OnDbAdded);
        Message.AddListener<DBDeleteEvent>(OnTaskDeleted);
        Message.AddListener<BattleStartMessage>(OnMMEvent);
        Message.AddListener<BattleEndMessage>(OnMMEvent);
    }
    void OnDisable()
    {
        Message.RemoveListener<DBAddEvent>(OnDbAdded);
        Message.RemoveListener<DBDeleteEvent>(OnTaskDeleted);
        Message.RemoveListener<BattleStartMessage>(OnMMEvent);
        Message.RemoveListener<BattleEndMessage>(OnMMEvent);
    }
    private void OnMMEvent(BattleStartMessage obj)
    {
        canvas.enabled = false;
    }

    private void OnMMEvent(BattleEndMessage obj)
    {
        canvas.enabled = true;
    }

    void OnTaskDeleted(DBDeleteEvent obj)
    {
        if (obj.EntityType != TableTypeCode.TaskBarEntity)
        {
            return;
        }
        // The event id is converted to int to compare with entry ids. A delete for an id not in
        // the list does nothing.
        var id = (int)obj.Id;
        var vm = ItemList.FirstOrDefault(p => p.Id == id);
        if (vm != null)
        {
            ItemList.Remove(vm);
        }
    }

    public void ResetTaskBar()
    {
        ItemList.Clear();
    }
    
    void OnDbAdded(DBAddEvent obj)
    {
        if (obj.EntityType == TableTypeCode.TaskBarEntity)
        {
            var model = (TaskBarEntity)obj.Item;
            // An existing entry has its title and content updated in place and is not re-sorted,
            // since its Id is unchanged.
            var vm = ItemList.FirstOrDefault(p => p.Id == model.Id);
            if (vm != null)
            {
                vm.Title = model.Title;
                vm.Content = model.Content;
                return;
            }
            itemList.Add(new ItemViewModel(model));
            // New entries are appended and the list is then sorted ascending by Id; with ids 2 and
            // 5 present, adding 3 gives 2, 3, 5.
            itemList.Sort((a,b) => a.Id.CompareTo(b.Id));
        }
    }

    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// The entity is kept for Id and the click request. Title and Content are copied into
        /// properties so updates can notify bindings.
        /// </summary>
        private TaskBarEntity Model;

        public int Id => Model.Id;

        public ItemViewModel(TaskBarEntity model)
        {
            Model = model;
            Title = model.Title;
            Content = model.Content;
            ClickCommand = new DelegateCommand(() => Invoke(Model));
        }


        public ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }

        public string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }
        
        public string _content;

        public string Content
        {
            get { return _content; }
            set
            {
                SetProperty(ref _content, value);
            }
        }

        private void Invoke(TaskBarEntity model)
        {
            // The request carries only the entry's id.
            NetworkFactory.SendOperation(OperationCode.ReloadTaskEntityList, model.Id);
        }
    }
}
