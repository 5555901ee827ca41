/*
 * Shows the skill that the catalogue screen last stored in UiState.SelectedAnimalSpell: its name
 * and icon from the skill meta, its level from the selected entry, and a description chosen by
 * that level. The static Show is the entry point; the catalogue sets the shared value first and
 * then calls it. The two gain lists and the two button handlers hold nothing and do nothing here.
 */
using Assets.Scripts;
using Peppermint.DataBinding;

/// <summary>
/// Skill detail screen showing UiState.SelectedAnimalSpell as it stands when the screen opens.
/// </summary>
public class 视图_武将技能介绍 : BaseViewModel<视图_武将技能介绍>
{
    public ObservableList<GainItemViewModel> BaseGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<GainItemViewModel> RefineGain { get; set; } = new ObservableList<GainItemViewModel>();

    /// <summary>
    /// A name and value pair, both held as text, for one row of a gain list.
    /// </summary>
    public class GainItemViewModel:BindableObject
    {
        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value, "Name");
        }

        private string _gainValue;

        public string GainValue
        {
            get => _gainValue;
            set => SetProperty(ref _gainValue, value, "GainValue");
        }

        public GainItemViewModel(string name, string v)
        {
            Name = name;
            GainValue = v;
        }
    }
        
    private string _spellName;

    public string SpellName
    {
        get => _spellName;
        set => SetProperty(ref _spellName, value, "SpellName");
    }

    private string _spellDesc;

    public string SpellDesc
    {
        get => _spellDesc;
        set => SetProperty(ref _spellDesc, value, "SpellDesc");
    }

    private string _sprite;

    public string Sprite
    {
        get => _sprite;
        set => SetProperty(ref _sprite, value, "Sprite");
    }

    private int _level;

    public int Level
    {
        get => _level;
        set => SetProperty(ref _level, value, "Level");
    }

    protected override void OnStart()
    {
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    protected override void OnShowStart()
    {
        // When nothing is selected, every field keeps what it showed last time.
        if (UiState.SelectedAnimalSpell != null)
        {
            SpellName = UiState.SelectedAnimalSpell.Meta.Name;
            Sprite = UiState.SelectedAnimalSpell.Meta.Icon;
            // This is the V value carried by the skill's entry in the hero's star list.
            Level = UiState.SelectedAnimalSpell.Level;

            // Only levels 1 to 3 have a description; any other level keeps the previous SpellDesc.
            if (Level == 1)
            {
                SpellDesc = UiState.SelectedAnimalSpell.Meta.Level1;
            }else if (Level == 2)
            {
                SpellDesc = UiState.SelectedAnimalSpell.Meta.Level2;
            }else if (Level == 3)
            {
                SpellDesc = UiState.SelectedAnimalSpell.Meta.Level3;
            }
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

    /// <summary>
    /// Goes through the static Instance, so callers need no reference to the screen, but Instance
    /// and its View must already exist.
    /// </summary>
    public static void Show()
    {
        Instance.View.Show(true);
    }

    public void 升级按钮()
    {
    }

    public void 炼化按钮()
    {
    }
}
