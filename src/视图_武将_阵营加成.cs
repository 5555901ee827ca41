/*
 * Shows per-camp bonus values and per-character star bonuses across four country lists. OnStart
 * builds one ItemViewModel per AnimalObject meta entry, sorted by Quality, indexes each by Id in
 * _viewModels and adds it to its country list. Each show sends a JiangXingZhuanGetCampBonus
 * request. The reply comes to the listener held between OnEnable and OnDisable, which sets the
 * four camp bonus values and overwrites star and amount on the matching items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Components.Player.Scripts;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_武将_阵营加成 : BaseViewModel<视图_武将_阵营加成>
{
    public ObservableList<ItemViewModel> 魏国列表 { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 蜀国列表 { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 吴国列表 { get; set; } = new ObservableList<ItemViewModel>();
    public ObservableList<ItemViewModel> 群雄列表 { get; set; } = new ObservableList<ItemViewModel>();

    private Color _魏颜色;

    public Color 魏颜色
    {
        get => _魏颜色;
        set => SetProperty(ref _魏颜色, value, "魏颜色");
    }

    private Color _蜀颜色;

    public Color 蜀颜色
    {
        get => _蜀颜色;
        set => SetProperty(ref _蜀颜色, value, "蜀颜色");
    }

    private Color _吴颜色;

    public Color 吴颜色
    {
        get => _吴颜色;
        set => SetProperty(ref _吴颜色, value, "吴颜色");
    }

    private Color _群颜色;

    public Color 群颜色
    {
        get => _群颜色;
        set => SetProperty(ref _群颜色, value, "群颜色");
    }

    private float _魏加成;

    public float 魏加成
    {
        get => _魏加成;
        set => SetProperty(ref _魏加成, value, "魏加成");
    }

    private float _蜀加成;

    public float 蜀加成
    {
        get => _蜀加成;
        set => SetProperty(ref _蜀加成, value, "蜀加成");
    }

    private float _吴加成;

    public float 吴加成
    {
        get => _吴加成;
        set => SetProperty(ref _吴加成, value, "吴加成");
    }

    private float _群加成;

    public float 群加成
    {
        get => _群加成;
        set => SetProperty(ref _群加成, value, "群加成");
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so the handler only runs while the component is
        // enabled.
        NetworkFactory.AddSubEventListener(SubEventCode.JiangXingZhuanGetCampBonus,武将_阵营加成); 
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.JiangXingZhuanGetCampBonus,武将_阵营加成);    
    }
    private void 武将_阵营加成(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out int wei);
        GameUtils.TryReadDic(response.Parameters, 2, out int shu);
        GameUtils.TryReadDic(response.Parameters, 3, out int wu);
        GameUtils.TryReadDic(response.Parameters, 4, out int qun);
        GameUtils.TryReadDic(response.Parameters, 5, out IList bonusList);
        // Raw integers are divided by 100, so a received 250 becomes 2.5.
        魏加成 = wei / 100f;
        蜀加成 = shu / 100f;
        吴加成 = wu / 100f;
        群加成 = qun / 100f;
        // Every item is cleared first, so characters missing from this reply show zero instead of
        // a previous reply's values.
        foreach (var vm in _viewModels)
        {
            vm.Value.Reset();
        }

        // Each element is cast to Dictionary<byte, object>, and an element of another type throws
        // InvalidCastException.
        foreach (Dictionary<byte, object> item in bonusList)
        {
            GameUtils.TryReadDic(item, 1, out byte starCode);
            GameUtils.TryReadDic(item, 2, out byte quality);
            GameUtils.TryReadDic(item, 3, out int amount);
            // The byte code is widened to int to match meta Ids; codes with no item built in
            // OnStart are ignored.
            if (_viewModels.TryGetValue(starCode, out var vm))
            {
                Debug.LogFormat("-------- {0},{1}",starCode,quality);
                vm.Star = quality;
                vm.Amount = amount / 100f;
                // The amount is shown only for star values above 5, so a quality of 6 gives true
                // and 5 gives false.
                if (vm.Star > 5)
                {
                    vm.ShowStarAmount = true;
                }
                else
                {
                    vm.ShowStarAmount = false;
                }
            }
        }
    }

    protected override void OnStart()
    {
        // Sorting by ascending Quality sets the display order within each country list.
        var metaList = MetaTable<AnimalObject>.ItemList.OrderBy(p => p.Quality).ToList();
        foreach (AnimalObject meta in metaList)
        {
            AddItem(meta);
        }

        if (GameManager.Instance != null)
        {
            魏颜色 = GameManager.Instance.魏国颜色;
            蜀颜色 = GameManager.Instance.蜀国颜色;
            吴颜色 = GameManager.Instance.吴国颜色;
            群颜色 = GameManager.Instance.群雄颜色;
        }
    }

    /// <summary>
    /// Filled once in OnStart and read by the reply handler; a reply arriving before OnStart finds
    /// it empty and updates only the camp bonuses.
    /// </summary>
    private Dictionary<int, ItemViewModel> _viewModels = new Dictionary<int, ItemViewModel>();


    private void AddItem(AnimalObject meta)
    {
        if (meta == null)
        {
            return;
        }

        // The item is built before the duplicate check, so a repeated Id still needs a valid
        // PrefabModel, but only the first entry with that Id is kept.
        var vm = new ItemViewModel(meta);
        if (_viewModels.ContainsKey(meta.Id))
        {
            return;
        }

        _viewModels.Add(meta.Id, vm);
        // A country matching none of these branches is still indexed for bonuses but appears in no
        // list.
        if (meta.Country == CountryTypeCode.WU)
        {
            吴国列表.Add(vm);
        }
        else if (meta.Country == CountryTypeCode.JIN)
        {
            蜀国列表.Add(vm);
        }
        else if (meta.Country == CountryTypeCode.WEI)
        {
            魏国列表.Add(vm);
        }
        else if (meta.Country == CountryTypeCode.QUN)
        {
            群雄列表.Add(vm);
        }
    }

    public class ItemViewModel : BindableObject
    {
        public AnimalObject Meta;
        
        private string _sprite;

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value, "Sprite");
        }
        
        private AnimalQualityTypeCode _quality;

        public AnimalQualityTypeCode Quality
        {
            get => _quality;
            set => SetProperty(ref _quality, value, "Quality");
        }
        
        private bool _showStarAmount;

        public bool ShowStarAmount
        {
            get => _showStarAmount;
            set => SetProperty(ref _showStarAmount, value, "ShowStarAmount");
        }
        
        private int _star;

        public int Star
        {
            get => _star;
            set => SetProperty(ref _star, value, "Star");
        }
        
        private float _amount;

        public float Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value, "Amount");
        }

        public ItemViewModel(AnimalObject meta)
        {
            Meta = meta;
            // Dereferences meta.PrefabModel, so every meta entry needs one.
            Sprite = meta.PrefabModel.IconPrefab;
            Quality = meta.Quality;
            Star = 0;
            Amount= 0;
        }
        
        /// <summary>
        /// Returns the item to its constructed state apart from Sprite and Quality, which come from
        /// the meta and stay unchanged.
        /// </summary>
        public void Reset()
        {
            Star = 0;
            Amount= 0;
            ShowStarAmount = false;
        }
    }

    protected override void OnShowStart()
    {
        // Only sends the request; the values arrive later in 武将_阵营加成.
        NetworkFactory.SendOperationEvent(OperationEventCode.JiangXingZhuanGetCampBonus);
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
}
