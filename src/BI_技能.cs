/*
 * Sets up one hero skill command. Start picks the skill named by SkillIndex from
 * HeroManager.CharacterMeta and shows its name and icon. OnInit then opens target selection for
 * that skill, and OnClickTarget sends a HurtHp action carrying the spell id. Both do nothing but
 * log when Start left SpellMeta null. Awake must run first: it sets Instance and registers the
 * 技能视图 view model, whose item list and MP values are bound but not written here.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hero skill command; SkillIndex 1 or 2 picks the character's first or second skill.
/// </summary>
public class BI_技能 : BattleInstruction
{
    public byte SkillIndex;

    public Text SkillText;

    private SpellObject SpellMeta;

    /// <summary>
    /// Each Awake overwrites Instance, so when several of these commands exist, only the last one
    /// to wake is reachable through it.
    /// </summary>
    public static BI_技能 Instance;

    #region 脚本生成代码区域

    private 技能视图 vm;

    /// <summary>
    /// Bindings look this model up by the key "技能视图", so the key in Awake must match the one the
    /// view uses.
    /// </summary>
    public class 技能视图 : BindableObject
    {
        public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();

        private int _currentMp;

        public int CurrentMp
        {
            get => _currentMp;
            set => SetProperty(ref _currentMp, value, "CurrentMp");
        }

        private int _maxMp;

        public int MaxMp
        {
            get => _maxMp;
            set => SetProperty(ref _maxMp, value, "MaxMp");
        }
    }

    public class ItemViewModel : BindableObject
    {
        public SpellObject Spell;

        private int _consume;

        private bool _active;

        private string _sprite;

        private ICommand _clickCommand;

        /// <summary>
        /// spellObject must not be null, because its Icon is read at once.
        /// </summary>
        public ItemViewModel(SpellObject spellObject, int consume)
        {
            Spell = spellObject;
            Consume = consume;
            ClickCommand = new DelegateCommand(OnClick);
            Sprite = Spell.Icon;
            Debug.LogFormat("load skill " + Sprite);
        }

        /// <summary>
        /// The spell id is cast to byte, so an id of 256 reads as 0 here.
        /// </summary>
        public byte Id
        {
            get { return (byte)Spell.Id; }
        }

        public string Name
        {
            get { return Spell.Name; }
        }

        public string Category
        {
            get { return Spell.Category.ToString(); }
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value, "ClickCommand");
        }

        public int Consume
        {
            get => _consume;
            set => SetProperty(ref _consume, value, "Consume");
        }

        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value, "Active");
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value, "Sprite");
        }

        void OnClick()
        {
        }
    }

    #endregion

    void Awake()
    {
        Instance = this;
        vm = new 技能视图();
        BindingHelper.AddSource("技能视图", vm);
    }

    // Use this for initialization
    void Start()
    {
        // Any other SkillIndex leaves SpellMeta null, as does a missing CharacterMeta.
        if (SkillIndex == 1)
        {
            if (HeroManager.CharacterMeta != null)
            {
                // Skill1 is read without a null check, so the three lines after it need it to be
                // set; otherwise they throw a NullReferenceException.
                SpellMeta = HeroManager.CharacterMeta.Skill1;
                // Also pushes the skill's name and icon to the manual command view, which must
                // already exist.
                视图_战斗_手动指令.Instance.SpellName1 = SpellMeta.Name;
                视图_战斗_手动指令.Instance.SpellSprite1 = SpellMeta.Icon;
                SkillText.text = SpellMeta.Name;
            }
        }
        else if (SkillIndex == 2)
        {
            if (HeroManager.CharacterMeta != null)
            {
                // The same rule holds for Skill2: a null skill throws on the lines below.
                SpellMeta = HeroManager.CharacterMeta.Skill2;
                视图_战斗_手动指令.Instance.SpellName2 = SpellMeta.Name;
                视图_战斗_手动指令.Instance.SpellSprite2 = SpellMeta.Icon;
                SkillText.text = SpellMeta.Name;
            }
        }
    }

    void OnDestroy() { }

    [HideInInspector]
    public override void OnInit()
    {
        // A skill that never loaded opens no target selection, as in OnClickTarget.
        if (SpellMeta == null)
        {
            Debug.LogFormat("请选择技能");
            return;
        }
        // The skill's name and its Level1 value go to the selection view along with the prompt.
        ShowSelectTarget("选择人物攻击目标", SpellMeta.Name, SpellMeta.Level1);
    }

    public override void OnClickTarget(CombatSeat seat)
    {
        // This repeats the OnInit check, so a seat click on an unloaded skill only logs.
        if (SpellMeta != null)
        {
            // The spell id is cast to byte, so ids above 255 wrap.
            SendAction(SpellMeta.Name, seat, BattleInstructionType.HurtHp, (byte)SpellMeta.Id, 0,
                MongoDB.Bson.ObjectId.Empty);
        }
        else
        {
            Debug.LogFormat("请选择技能");
        }
    }
}
