/*
 * Shows skill refinement for the animal in UiState.SelectedAnimal. OnShowStart copies that
 * animal's model name, name and quality into bound properties, then requests its refinement
 * requirements by id. The requirements handler rebuilds three bound lists (prop requirements,
 * current spells and unsaved spells) and sets the gold target and its colour. 开始洗练 and 保存新技能 send
 * the refine and save requests for the same animal id; the requirements event is the only listener
 * this view registers.
 */
using System.Collections;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.视图;
using Hope.Common.Code;

public class 视图_武将洗练技能 : BaseViewModel<视图_武将洗练技能>
{
	private string _modelName;
	private string _animalName;
	private AnimalQualityTypeCode _quality;
	private bool _hasUnsaved;
	/// <summary>
	/// Cleared and refilled on each requirements reply, with one row per required prop that exists
	/// in the meta table.
	/// </summary>
	public ObservableList<PropItemViewModel> PropList { get; set; } = new ObservableList<PropItemViewModel>();
	public ObservableList<AnimalSpellViewModel> RandomSpells { get; } = new ObservableList<AnimalSpellViewModel>();
	/// <summary>
	/// Spells from reply key 2; a non-empty key 2 list also turns HasUnsaved on.
	/// </summary>
	public ObservableList<AnimalSpellViewModel> UnsavedRandomSpells { get; } = new ObservableList<AnimalSpellViewModel>();


	public string ModelName
	{
		set { SetProperty(ref _modelName, value); }
		get { return _modelName; }
	}

	public string AnimalName
	{
		set { SetProperty(ref _animalName, value); }
		get { return _animalName; }
	}

	public AnimalQualityTypeCode Quality
	{
		set { SetProperty(ref _quality, value); }
		get { return _quality; }
	}


	public bool HasUnsaved
	{
		set { SetProperty(ref _hasUnsaved, value); }
		get { return _hasUnsaved; }
	}


	private void OnEnable()
	{
		// Paired with the removal in OnDisable.
		NetworkFactory.AddSubEventListener(SubEventCode.animal_洗练技能_需求, 武将_洗练技能_需求);
	}

	private void OnDisable()
	{
		NetworkFactory.RemoveSubEventListener(SubEventCode.animal_洗练技能_需求, 武将_洗练技能_需求);
	}

	private int _id;
	public int Id
	{
		set { SetProperty(ref _id, value); }
		get { return _id; }
	}
	private int _targetGold;

	public int TargetGold
	{
		set { SetProperty(ref _targetGold, value); }
		get { return _targetGold; }
	}

	private Color _goldColor;

	public Color GoldColor
	{
		set { SetProperty(ref _goldColor, value); }
		get { return _goldColor; }
	}

	private bool _selected;

	public bool Selected
	{
		set { SetProperty(ref _selected, value); }
		get { return _selected; }
	}


	private bool _hasNextLevel;

	public bool HasNextLevel
	{
		set { SetProperty(ref _hasNextLevel, value); }
		get { return _hasNextLevel; }
	}
	private int _level;

	public int Level
	{
		set { SetProperty(ref _level, value); }
		get { return _level; }
	}
	private int _nextLevel;

	public int NextLevel
	{
		set { SetProperty(ref _nextLevel, value); }
		get { return _nextLevel; }
	}
	private string _name;

	public string Name
	{
		set { SetProperty(ref _name, value); }
		get { return _name; }
	}
	private string _nextName;

	public string NextName
	{
		set { SetProperty(ref _nextName, value); }
		get { return _nextName; }
	}
	private string _sprite;

	public string Sprite
	{
		set { SetProperty(ref _sprite, value); }
		get { return _sprite; }
	}
	private string _nextSprite;

	public string NextSprite
	{
		set { SetProperty(ref _nextSprite, value); }
		get { return _nextSprite; }
	}

	private ICommand _clickCommand;

	public ICommand ClickCommand
	{
		set { SetProperty(ref _clickCommand, value); }
		get { return _clickCommand; }
	}

	/// <summary>
	/// Reply keys: 1 current spells, 2 unsaved spells, 3 gold held (long), 4 gold needed (int), 5
	/// prop requirements.
	/// </summary>
	private void 武将_洗练技能_需求(EventData response)
	{
		IList spellDicList;
		GameUtils.TryReadDic(response.Parameters, 1, out spellDicList);
		IList unsavedDicList;
		GameUtils.TryReadDic(response.Parameters, 2, out unsavedDicList);

		long realGold;
		GameUtils.TryReadDic(response.Parameters, 3, out realGold);
		int targetGold;
		GameUtils.TryReadDic(response.Parameters, 4, out targetGold);

		IList rItemDicList;
		GameUtils.TryReadDic(response.Parameters, 5, out rItemDicList);
		// Reads Count on all three lists, so each key must be present for this log call to
		// succeed.
		Debug.LogFormat("currentSpellDicList={0},unsavedDicList={1},realGold={2},targetGold={3},rItemDicList={4}", spellDicList.Count,
			unsavedDicList.Count, realGold, targetGold, rItemDicList.Count);

		TargetGold = targetGold;
		// Compares the long held amount with the int target. For example, 500 held against 800
		// needed gives red.
		if (realGold >= TargetGold)
		{
			GoldColor = Color.green;
		}
		else
		{
			GoldColor = Color.red;
		}

		PropList.Clear();
		// Each element is cast to PropRequirementItem; an element of any other type throws
		// InvalidCastException.
		foreach (PropRequirementItem item in rItemDicList)
		{
			// Requirements whose prop id has no meta entry are skipped without a log.
			PropObject prop = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == item.PropTypeId);
			if (prop != null)
			{
				Debug.LogFormat("--- {0},{1},{2}",prop.Name, item.RealAmount, item.RequirementAmount);
				var vm = new PropItemViewModel(prop, item.RealAmount, item.RequirementAmount);
				PropList.Add(vm);
			}
		}

		RandomSpells.Clear();
		foreach (ByteItem item in spellDicList)
		{
			SpellObject magic = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);

			if (magic != null)
			{
				// The ByteItem's V becomes the spell level, and the icon comes from the spell
				// meta.
				var spell = new AnimalSpellViewModel(item.Id) {Level = item.V, Sprite = magic.Icon};
				// The lambda captures this spell instance, so each row's command opens its own
				// spell.
				spell.ClickCommand = new DelegateCommand(()=>OnClickSpell(spell));
				RandomSpells.Add(spell);
			}
		}

		UnsavedRandomSpells.Clear();
		foreach (ByteItem item in unsavedDicList)
		{
			SpellObject magic = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);

			if (magic != null)
			{
				var spell = new AnimalSpellViewModel(item.Id) {Level = item.V, Sprite = magic.Icon};
				spell.ClickCommand = new DelegateCommand(()=>OnClickSpell(spell));
				UnsavedRandomSpells.Add(spell);
			}
		}

        // Uses the raw list count, so HasUnsaved is true even if none of the unsaved spells
        // matched the meta table.
        if (unsavedDicList.Count > 0)
        {
			HasUnsaved = true;
        }
        else
        {
	        HasUnsaved = false;
        }
	}

	/// <summary>
	/// Stores the clicked spell in shared UiState, then shows the skill introduction view.
	/// </summary>
	void OnClickSpell(AnimalSpellViewModel vm)
	{
		UiState.SelectedAnimalSpell = vm;
		视图_武将技能介绍.Show();
	}

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
	    // UiState.SelectedAnimal must be set before this view is shown; every line here
	    // dereferences it.
	    ModelName = UiState.SelectedAnimal.ModelMeta.Name;
	    AnimalName = UiState.SelectedAnimal.AnimalName;
	    Quality = UiState.SelectedAnimal.Meta.Quality;
        NetworkFactory.SendOperationEvent(OperationEventCode.animal_洗练技能_需求, UiState.SelectedAnimal.Id);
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
    /// One requirement row: owned amount, needed amount, icon, and a colour that is green when
    /// owned is at least needed and red otherwise.
    /// </summary>
    public class PropItemViewModel : BindableObject
    {
	    private int _realAmount;

	    public int RealAmount
	    {
		    set { SetProperty(ref _realAmount, value); }
		    get { return _realAmount; }
	    }

	    private int _targetAmount;

	    public int TargetAmount
	    {
		    set { SetProperty(ref _targetAmount, value); }
		    get { return _targetAmount; }
	    }

	    private string _sprite;

	    public string Sprite
	    {
		    set { SetProperty(ref _sprite, value); }
		    get { return _sprite; }
	    }

	    private Color _textColor;

	    public Color TextColor
	    {
		    set { SetProperty(ref _textColor, value); }
		    get { return _textColor; }
	    }
	    private ICommand _clickPropMeta;

	    public ICommand ClickPropMeta
	    {
		    set { SetProperty(ref _clickPropMeta, value); }
		    get { return _clickPropMeta; }
	    }

	    public PropItemViewModel(PropObject meta, int realAmount, int targetAmount)
	    {
		    // The command captures meta, so clicking opens the static detail view for this row's
		    // prop.
		    ClickPropMeta = new DelegateCommand(() => 视图_道具静态详情.Show(meta));

		    Sprite = meta.Icon;
		    RealAmount = realAmount;
		    TargetAmount = targetAmount;
		    if (RealAmount >= TargetAmount)
		    {
			    TextColor = Color.green;
		    }
		    else
		    {
			    TextColor = Color.red;
		    }
	    }


    }

    /// <summary>
    /// Sends the refine request for the selected animal.
    /// </summary>
    public void 开始洗练()
    {
	    NetworkFactory.SendOperationEvent(OperationEventCode.animal_洗练技能_洗, UiState.SelectedAnimal.Id);
    }

    /// <summary>
    /// Sends the save request for the selected animal.
    /// </summary>
    public void 保存新技能()
    {
	    NetworkFactory.SendOperationEvent(OperationEventCode.animal_洗练技能_保存, UiState.SelectedAnimal.Id);
    }
}
