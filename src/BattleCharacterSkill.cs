/*
 * Shows the player's battle skills. Awake stores the component in the static Instance and
 * subscribes to GetSkillList replies. Each reply goes through SetSkillInfo, which sets the MP
 * values, rebuilds ViewModelList from the reply's skill entries and the skill meta table, and
 * registers the component for binding. Start looks up the UIView named "玩家法术" and attaches show
 * and hide callbacks that only log. Clicking a skill item hands its id and name to
 * BattleViewModel.Instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;

public class BattleCharacterSkill : BindableMonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this field, so it refers to the component that woke most recently.
    /// </summary>
    public static BattleCharacterSkill Instance;

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    private int _currentMp;
    private int _maxMp;
    private UIView _view;

    private void Awake()
    {
        Instance = this;
        // The reply to the GetSkillList request that LoadBattleSkill sends when the view shows.
        NetworkFactory.AddResponseListener(OperationCode.GetSkillList, OnGetSkillList);
    }

    private void OnDestroy()
    {
        // Unsubscribing here keeps replies that arrive after destruction from reaching this
        // component.
        NetworkFactory.RemoveResponseListener(OperationCode.GetSkillList, OnGetSkillList);
    }

    /// <summary>
    /// The reply holds the current MP under key 1, the maximum under key 2 and the skill list under
    /// key 3, in the order SetSkillInfo takes them.
    /// </summary>
    private void OnGetSkillList(ExitGames.Client.Photon.OperationResponse response)
    {
        var p = response.Parameters;
        // Cast converts each element of the reply list and throws InvalidCastException if any
        // element is not a Dictionary<byte, object>.
        SetSkillInfo((int)p[1], (int)p[2], ((IList)p[3]).Cast<Dictionary<byte, object>>().ToList());
    }

    public int CurrentMp
    {
        get {return _currentMp;}
        set {SetProperty(ref _currentMp, value); }
    }

    public int MaxMp
    {
        get {return _maxMp;}
        set {SetProperty(ref _maxMp, value); }
    }

    void Start()
    {
        // FirstOrDefault returns null when no view has this name, and the next line would then
        // throw.
        _view = UIView.Database.FirstOrDefault(p => p.ViewName == "玩家法术");
        
        _view.ShowBehavior.OnFinished.Event.AddListener(OnViewShow);
        _view.HideBehavior.OnFinished.Event.AddListener(OnViewHide);
    }
    

    /// <summary>
    /// Clearing the list before the loop means each call replaces the whole skill list rather than
    /// adding to it.
    /// </summary>
    public void SetSkillInfo(int currentMap, int maxMap, List<Dictionary<byte,object>> skillList)
    {
        CurrentMp = currentMap;
        MaxMp = maxMap;
        
        ViewModelList.Clear();
        foreach (var skill in skillList)
        {
            // Each skill entry holds the skill id as a byte under key 1 and the MP cost as an int
            // under key 2. The unboxing casts require exactly those boxed types. The byte is
            // widened to int for the constructor.
            var item = (byte)skill[1];
            var amount = (int)skill[2];
            var model = new ItemViewModel(item, amount);
            ViewModelList.Add(model);
        }


        

        
        // The component becomes a binding source only here, at the end of each call, so it is not
        // a source until the first reply has been handled.
        BindingHelper.AddSource("BattleCharacterSkill", this);
    }
    
    private void OnViewHide()
    {
        GameLog.Info("view is hide");
    }

    private void OnViewShow()
    {
        GameLog.Info("view is show");
    }

    public class ItemViewModel : BindableObject
    {
        private ICommand _clickCommand;

        private BattleInstructionObject _skill;
        private int _consume;
        private bool _active;
        private string _sprite;


        /// <summary>
        /// If no meta entry matches skillId, _skill is null and reading Icon throws.
        /// </summary>
        public ItemViewModel(int skillId, int consume)
        {
            // The skill is looked up by id in the meta table of battle instructions.
            _skill = MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.Id == skillId);
            ClickCommand = new DelegateCommand(OnClick);
            Sprite = _skill.Icon;
            Consume = consume;
        }

        private void OnClick()
        {
            // The skill id and name are passed with a prompt text and false, which starts target
            // selection in the battle view model.
            BattleViewModel.Instance.SetFunctionId(Id, _skill.SkillName, "请选择目标", false);
        }

        /// <summary>
        /// Id, Name and Category read through _skill on every access and raise no change
        /// notifications.
        /// </summary>
        public int Id => _skill.Id;
        public string Name => _skill.SkillName;
        public string Category => _skill.Category;

        

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }

        public int Consume
        {
            get { return _consume; }
            set { SetProperty(ref _consume, value); }
        }
        
        public bool Active
        {
            get { return _active; }
            set { SetProperty(ref _active, value); }
        }
        
        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }
    }
}
