/*
 * Exposes current MP, maximum MP and a bindable list of skill buttons to the data-binding layer
 * under the name BattleSkillViewModel. SetSkillInfo rebuilds that list from a list of parameter
 * dictionaries. Each item looks up its skill in the BattleInstructionObject meta table. When
 * clicked, an item passes its id to 战斗界面.Instance and asks it to show target selection.
 */
using Doozy.Engine;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

public class BattleSkillViewModel : BindableMonoBehaviour
{

    public static BattleSkillViewModel Instance;
    void Awake()
    {
        Instance = this;
    }

    private int _currentMp;
    public int CurrentMp
    {
        get => _currentMp;
        set => SetProperty(ref _currentMp, value);
    }

    private int _maxMp;
    public int MaxMp
    {
        get => _maxMp;
        set => SetProperty(ref _maxMp, value);
    }

    void Start()
    {
        BindingHelper.AddSource("BattleSkillViewModel", this);
    }

    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

    /// <summary>
    /// Clears and refills the list, so each call shows exactly the skills passed in. Each
    /// dictionary needs an Id entry boxed as byte and an Mp entry boxed as int. A missing key
    /// throws KeyNotFoundException, and any other boxed type throws InvalidCastException.
    /// </summary>
    public void SetSkillInfo(int currentMap, int maxMap, List<Dictionary<byte, object>> skillList)
    {
        CurrentMp = currentMap;
        MaxMp = maxMap;

        ViewModelList.Clear();

        foreach (var data in skillList)
        {
            var skillId = (byte)data[(byte)ParameterCode.Id];
            var consume = (int)data[(byte)ParameterCode.Mp];
            var item = new ItemViewModel(skillId, consume);

            ViewModelList.Add(item);
        }
    }

    public class ItemViewModel : BindableObject
    {
        BattleInstructionObject _skill;
        private int _consume;
        private bool _active;
        private string _sprite;

        public ItemViewModel(int skillId, int consume)
        {

            // FirstOrDefault yields null when no row has this id, and the lines below then throw
            // NullReferenceException on _skill.
            _skill = MetaTable<BattleInstructionObject>.ItemList.FirstOrDefault(p => p.Id == skillId);

            ClickCommand = new DelegateCommand(OnClick);

            Sprite = _skill.Icon;
            Consume = consume;
        }

        private void OnClick()
        {

            战斗界面.Instance.SetFunctionId(this.Id);
            战斗界面.Instance.ShowSelectTargetNode("选择人物技能目标", Name, "请选择目标");
        }

        /// <summary>
        /// Id, Name and Category read straight from the meta row and raise no change notifications;
        /// only the properties set through SetProperty do.
        /// </summary>
        public int Id => _skill.Id;

        public string Name => _skill.SkillName;
        public string Category => _skill.Category;

        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public int Consume
        {
            get => _consume;
            set => SetProperty(ref _consume, value);
        }

        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }
    }
}
