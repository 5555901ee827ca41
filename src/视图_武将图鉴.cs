/*
 * Each show calls ClickPageTab with the WEI tab. ClickPageTab rebuilds the hero list from the hero
 * meta table and selects the first hero through OnClickItem, which copies that hero's stats into
 * the screen's bound properties. OnClickItem and OnClickStarItem each record their choice in
 * _selectedViewModel or _selectedStarItem and call UpdateStarSpell, which does nothing until both
 * are set. UpdateStarSpell then fills SpellList from the chosen star level. Clicking a skill
 * stores it in UiState.SelectedAnimalSpell and opens the skill detail screen, which reads that
 * shared value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.视图;
using Components.Player.Scripts;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;

/// <summary>
/// Hero catalogue: pick a faction tab, then a hero, then a star level 0 to 5 to list that level's
/// skills.
/// </summary>
public class 视图_武将图鉴 : BaseViewModel<视图_武将图鉴>
{
    /// <summary>
    /// Holds only the heroes of the current PageTab. ClickPageTab rebuilds it and OnHideStart
    /// empties it, so no item survives a tab change or a hide.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList { get; set; } = new ObservableList<ItemViewModel>();
    /// <summary>
    /// Rebuilt from scratch by UpdateStarSpell for the selected hero and star level; each entry's
    /// ClickCommand opens the skill detail screen.
    /// </summary>
    public ObservableList<AnimalSpellViewModel> SpellList { get; set; } = new ObservableList<AnimalSpellViewModel>();
    /// <summary>
    /// Filled by OnStart with one button per star level, 0 through 5, in that order.
    /// </summary>
    public ObservableList<StarItemViewModel> StarItemList { get; set; } = new ObservableList<StarItemViewModel>();

    private string _animalName;

    public string AnimalName
    {
        get => _animalName;
        set => SetProperty(ref _animalName, value, "AnimalName");
    }

    private string _modelName;

    public string ModelName
    {
        get => _modelName;
        set => SetProperty(ref _modelName, value, "ModelName");
    }
    
    /// <summary>
    /// Set only inside UpdateStarSpell, to the selected button's level when it is between 0 and 5.
    /// </summary>
    private int _star;

    public int Star
    {
        get => _star;
        set => SetProperty(ref _star, value, "Star");
    }

    private CountryTypeCode _country;

    public CountryTypeCode Country
    {
        get => _country;
        set => SetProperty(ref _country, value, "Country");
    }
    
    private int _hpInit;

    public int HpInit
    {
        get => _hpInit;
        set => SetProperty(ref _hpInit, value, "HpInit");
    }
    
    private int _mpInit;

    public int MpInit
    {
        get => _mpInit;
        set => SetProperty(ref _mpInit, value, "MpInit");
    }

    private int _apInit;

    public int ApInit
    {
        get => _apInit;
        set => SetProperty(ref _apInit, value, "ApInit");
    }

    private int _spInit;

    public int SpInit
    {
        get => _spInit;
        set => SetProperty(ref _spInit, value, "SpInit");
    }
    
    private float _growthMin;

    public float GrowthMin
    {
        get => _growthMin;
        set => SetProperty(ref _growthMin, value, "GrowthMin");
    }

    private float _growthMax;

    public float GrowthMax
    {
        get => _growthMax;
        set => SetProperty(ref _growthMax, value, "GrowthMax");
    }  
    
    private string _growth;

    public string Growth
    {
        get => _growth;
        set => SetProperty(ref _growth, value, "Growth");
    }
    
    private AnimalQualityTypeCode _quality;

    public AnimalQualityTypeCode Quality
    {
        get => _quality;
        set => SetProperty(ref _quality, value, "Quality");
    }

    /// <summary>
    /// Sends AddItemTest with the single argument 1; nothing in this class listens for a reply.
    /// </summary>
    public void TestAdd()
    {
        NetworkFactory.SendOperation(OperationCode.AddItemTest,new object[]{1});
    }

    /// <summary>
    /// Only one hero is selected at a time.
    /// </summary>
    private void OnClickItem(ItemViewModel vm)
    {
        foreach (var vModel in ViewModelList)
        {
            vModel.Selected = false;
        }

        vm.Selected = true;
        _selectedViewModel = vm;
        // Publishes the item under the key "SelectedSampleAnimal" for other bindings. This runs
        // before the ModelMeta check, so the selection is published even when the details below
        // are not copied.
        BindingHelper.AddSource("SelectedSampleAnimal",_selectedViewModel);
        // With no ModelMeta the hero is still marked selected, but the stat fields and skill list
        // keep the previous hero's values.
        if (vm.ModelMeta==null)
        {
            return;
        }

        AnimalName = vm.Meta.AnimalName;
        ModelName = vm.ModelMeta.Name;
        Country = vm.Meta.Country;
        HpInit = vm.Meta.HpInit;
        MpInit = vm.Meta.MpInit;
        ApInit = vm.Meta.ApInit;
        SpInit = vm.Meta.SpInit;
        // Meta stores growth in ten-thousandths, so 12500 becomes 1.25; Growth shows the raw
        // numbers, e.g. "12500~15000".
        GrowthMin = vm.Meta.GrowthMin/10000f;
        GrowthMax = vm.Meta.GrowthMax/10000f;
        Quality = vm.Meta.Quality;
        Growth = vm.Meta.GrowthMin + "~" + vm.Meta.GrowthMax;
        // Refreshes the skills for the new hero at whatever star level is already selected.
        UpdateStarSpell();
    }

    /// <summary>
    /// Needs both a star level and a hero selected; either may still be null while the screen
    /// starts up.
    /// </summary>
    private void UpdateStarSpell()
    {
        if (_selectedStarItem == null)
        {
            return;
        }
        if (_selectedViewModel == null)
        {
            return;
        }

        // Clearing first means the list never mixes skills from two heroes or two star levels.
        SpellList.Clear();
        // Starts empty, so the loop below adds nothing when no star branch matches. For example,
        // with star 2 selected, Star becomes 2 and the loop walks Meta.Star2.
        List<ByteItem> itemList = new List<ByteItem>();
        // A star value outside 0 to 5 leaves itemList empty and Star unchanged.
        if (_selectedStarItem.Star == 0)
        {
            Star = 0;
            itemList = _selectedViewModel.Meta.Star0;
        }

        if (_selectedStarItem.Star == 1)
        {
            Star = 1;
            itemList = _selectedViewModel.Meta.Star1;
        }

        if (_selectedStarItem.Star == 2)
        {
            Star = 2;
            itemList = _selectedViewModel.Meta.Star2;
        }

        if (_selectedStarItem.Star == 3)
        {
            Star = 3;
            itemList = _selectedViewModel.Meta.Star3;
        }

        if (_selectedStarItem.Star == 4)
        {
            Star = 4;
            itemList = _selectedViewModel.Meta.Star4;
        }

        if (_selectedStarItem.Star == 5)
        {
            Star = 5;
            itemList = _selectedViewModel.Meta.Star5;
        }

        foreach (var item in itemList)
        {
            // Skill Ids not in the skill table are skipped without a message.
            var spellMeta = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            if (spellMeta != null)
            {
                // Each ByteItem carries a skill Id and a V. V becomes Level, and the detail screen
                // picks its description from Level.
                var svm = new AnimalSpellViewModel(item.Id);
                svm.Sprite = spellMeta.Icon;
                svm.Level = item.V;
                // The lambda captures this iteration's svm, so each skill button opens its own
                // skill.
                svm.ClickCommand = new DelegateCommand(() =>
                {
                    OnClickSpellItem(svm);
                });
                SpellList.Add(svm);
            }
        }
    }

    private void OnClickSpellItem(AnimalSpellViewModel svm)
    {
        // Must be set before Show, because the detail screen reads UiState.SelectedAnimalSpell in
        // its OnShowStart.
        UiState.SelectedAnimalSpell = svm;
        视图_武将技能介绍.Show();
    }

    /// <summary>
    /// Builds the six star buttons and selects 0; no hero is selected yet, so the skill list waits
    /// for the first hero click.
    /// </summary>
    protected override void OnStart()
    {
        // Clearing first keeps the list at six buttons if OnStart runs again.
        StarItemList.Clear();
        AddStarItem(0);
        AddStarItem(1);
        AddStarItem(2);
        AddStarItem(3);
        AddStarItem(4);
        AddStarItem(5);
        // Finds the star-0 button added just above, so the value is non-null, as OnClickStarItem
        // requires.
        var vm = StarItemList.FirstOrDefault(p => p.Star == 0);
        OnClickStarItem(vm);
    }

    private void AddStarItem(byte star)
    {
        // Every button starts unselected; OnClickStarItem sets the one chosen.
        StarItemViewModel vm = new StarItemViewModel() { Star = star, Selected = false };
        vm.ClickCommand = new DelegateCommand(() =>
        {
            OnClickStarItem(vm);
        });
        StarItemList.Add(vm);
    }

    private StarItemViewModel _selectedStarItem;

    /// <summary>
    /// Passing null throws when setting Selected, so the star list must already contain the chosen
    /// item.
    /// </summary>
    private void OnClickStarItem(StarItemViewModel vm)
    {
        // All buttons are cleared before the new one is marked, so only one star level shows as
        // selected.
        foreach (var item in StarItemList)
        {
            item.Selected = false;
        }

        _selectedStarItem = vm;
        _selectedStarItem.Selected = true;
        // Refreshes skills for the current hero at the new level; this does nothing until a hero
        // has been picked.
        UpdateStarSpell();
    }

    /// <summary>
    /// Each time the screen opens it goes back to the WEI tab and its first hero.
    /// </summary>
    protected override void OnShowStart()
    {
        // Passes the enum member's name as text, and ClickPageTab parses it back into
        // CountryTypeCode.
        ClickPageTab(CountryTypeCode.WEI.ToString());
    }

    protected override void OnShowFinished()
    {
    }

    /// <summary>
    /// Hero items are cleared on hide and rebuilt by ClickPageTab on the next show.
    /// </summary>
    protected override void OnHideStart()
    {
        ViewModelList.Clear();
    }

    protected override void OnHideFinished()
    {
    }

    /// <summary>
    /// One hero tile in the catalogue. Its display fields are copied from the meta once, at
    /// construction.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        /// <summary>
        /// Neither list is filled in this class.
        /// </summary>
        public ObservableList<Components.Player.Scripts.PlayerViewModel.SpellViewModel> FixSpells { get; } = new();
        public ObservableList<Components.Player.Scripts.PlayerViewModel.SpellViewModel> RandomSpells { get; } = new();
        /// <summary>
        /// Read through Meta on each access, so it follows Meta if that field is reassigned.
        /// </summary>
        public int Id => Meta.Id;
        public AnimalObject Meta;
        /// <summary>
        /// Always meta.PrefabModel. The constructor reads IconPrefab through it, so a hero whose
        /// PrefabModel is null throws when built, which is why ClickPageTab filters those heroes
        /// out.
        /// </summary>
        public ModelObject ModelMeta;
        private Color _color;

        public Color Color
        {
            get => _color;
            set => SetProperty(ref _color, value, "Color");
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value, "ClickCommand");
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value, "Selected");
        }


        private AnimalQualityTypeCode _quality;

        public AnimalQualityTypeCode Quality
        {
            get => _quality;
            set => SetProperty(ref _quality, value, "Quality");
        }

        private string _animalName;

        public string AnimalName
        {
            get => _animalName;
            set => SetProperty(ref _animalName, value, "AnimalName");
        }

        private string _modelName;

        public string ModelName
        {
            get => _modelName;
            set => SetProperty(ref _modelName, value, "ModelName");
        }


        private CountryTypeCode _country;

        public CountryTypeCode Country
        {
            get => _country;
            set => SetProperty(ref _country, value, "Country");
        }

        private int _animalType;

        public int AnimalType
        {
            get => _animalType;
            set => SetProperty(ref _animalType, value, "AnimalType");
        }

        private int _ap;

        public int Ap
        {
            get => _ap;
            set => SetProperty(ref _ap, value, "Ap");
        }

        private int _mp;

        public int Mp
        {
            get => _mp;
            set => SetProperty(ref _mp, value, "Mp");
        }

        private int _hp;

        public int Hp
        {
            get => _hp;
            set => SetProperty(ref _hp, value, "Hp");
        }

        private int _sp;

        public int Sp
        {
            get => _sp;
            set => SetProperty(ref _sp, value, "Sp");
        }

        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value, "Sprite");
        }

        public ItemViewModel(AnimalObject meta)
        {
            Meta = meta;
            ModelMeta = Meta.PrefabModel;
            Sprite = ModelMeta.IconPrefab;
            Country = meta.Country;
            ModelName = meta.PrefabModel.Name;
            Quality = meta.Quality;
            AnimalName = meta.AnimalName;
            // Needs GameManager.Instance; building the catalogue with no GameManager throws.
            Color = GameManager.Instance.GetCountryColor(meta.Country);
        }
    }

    /// <summary>
    /// One star-level button; OnStart creates six of them with Star values 0 to 5.
    /// </summary>
    public class StarItemViewModel : BindableObject
    {
        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value, "ClickCommand");
        }

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value, "Selected");
        }

        private byte _star;

        public byte Star
        {
            get => _star;
            set => SetProperty(ref _star, value, "Star");
        }
    }

    /// <summary>
    /// The current hero. It stays null until the first OnClickItem, and UpdateStarSpell waits for
    /// it.
    /// </summary>
    public ItemViewModel _selectedViewModel { get; set; }

    private CountryTypeCode _pageTab;

    /// <summary>
    /// The faction whose heroes fill ViewModelList. ClickPageTab sets it before filtering the hero
    /// table.
    /// </summary>
    public CountryTypeCode PageTab
    {
        get => _pageTab;
        set => SetProperty(ref _pageTab, value, "PageTab");
    }

    /// <summary>
    /// Takes the enum name as text; a name that does not parse falls back to WEI.
    /// </summary>
    public void ClickPageTab(string tabName)
    {
        // Enum.TryParse also accepts numeric text, so "7" succeeds even when no member has that
        // value; the filtered list is then empty and no hero is selected.
        var countryType = Enum.TryParse(tabName, out CountryTypeCode code);
        if (countryType)
        {
            PageTab = code;
        }
        else
        {
            PageTab = CountryTypeCode.WEI;
        }
        // Cleared before the rebuild so heroes from two factions never mix.
        ViewModelList.Clear();
        // Within a faction the highest Quality comes first.
        var metaList = MetaTable<AnimalObject>.ItemList.Where(p => p.Country == PageTab).OrderByDescending(p => p.Quality).ToList();
        foreach (AnimalObject meta in metaList)
        {
            // Heroes without a model are logged and left out, because the item reads
            // PrefabModel.IconPrefab.
            if (meta.PrefabModel != null)
            {
                ItemViewModel vm = new ItemViewModel(meta);
                ViewModelList.Add(vm);
                // Each loop pass captures its own vm, so every button selects the hero it was
                // built for.
                vm.ClickCommand = new DelegateCommand(() =>
                {
                    OnClickItem(vm);
                });
            }
            else
            {
                Debug.LogErrorFormat("not found model meta {0}"
                ,meta.AnimalName);
            }
        }

        // Selects the first hero; an empty tab keeps the previous selection.
        var itemViewModel= ViewModelList.FirstOrDefault();
        if (itemViewModel != null)
        {
            OnClickItem(itemViewModel);
        }
    }
}
