/*
 * Shows the static details of one item or piece of equipment in a single shared view, filled
 * through static entry points on the singleton Instance. Show takes an entry from the PropObject
 * table and builds one clickable row per source. ShowAnimalEquipment and ShowPlayerEquipment take
 * an EquipmentObject and build one row per base gain found in the GainObject table. Each entry
 * point opens the view, clears both lists and sets the visibility flags from what it added, so
 * nothing from an earlier display remains. Clicking a source row, or using or deleting the item,
 * sends a network request and hides the view.
 */
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 视图_道具静态详情 : BaseViewModel<视图_道具静态详情>
{
    /// <summary>
    /// Default label, kept only until the first display; every entry point overwrites Category.
    /// </summary>
    private string _category = "物品";

    private string _propName;
    private string _propDesc;
    private bool _showEquipment;
    private bool _showFromList;
    private string _sprite;
    /// <summary>
    /// Gain rows, filled only by the two equipment entry points; Show clears the list and leaves it
    /// empty.
    /// </summary>
    public ObservableList<GainItemViewModel> BaseGain { get; set; } = new ObservableList<GainItemViewModel>();
    /// <summary>
    /// Source rows, filled only by Show with one row per entry of meta.FromItems; the equipment
    /// entry points clear the list and leave it empty.
    /// </summary>
    public ObservableList<PropFromItemViewModel> FromItemList { get; set; } = new ObservableList<PropFromItemViewModel>();
    private MongoDB.Bson.ObjectId _id;

    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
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

    #region 属性

    public string Category
    {
        get => _category;
        set => SetProperty(ref _category, value);
    }

    public string PropName
    {
        get => _propName;
        set => SetProperty(ref _propName, value);
    }

    public string PropDesc
    {
        get => _propDesc;
        set => SetProperty(ref _propDesc, value);
    }

    public bool ShowEquipment
    {
        get => _showEquipment;
        set => SetProperty(ref _showEquipment, value);
    }

    public bool ShowFromList
    {
        get => _showFromList;
        set => SetProperty(ref _showFromList, value);
    }

    public string Sprite
    {
        get => _sprite;
        set => SetProperty(ref _sprite, value);
    }

    #endregion

    #region 命令

    /// <summary>
    /// Sends the item operation with _id and the byte argument 1, then hides the view at once
    /// without waiting for a server reply.
    /// </summary>
    public void UseProp()
    {
        NetworkFactory.SendOperation(OperationCode.行囊_使用道具, _id, (byte)1);
        View.Hide(true);
    }

    /// <summary>
    /// Uses the same operation code and _id as UseProp; the two differ only in the trailing byte
    /// argument (11 here, 1 there).
    /// </summary>
    public void DeleteProp()
    {
        NetworkFactory.SendOperation(OperationCode.行囊_使用道具, _id, (byte)11);
        View.Hide(true);
    }

    #endregion

    #region Show

    /// <summary>
    /// Finds the PropObject whose Id equals the enum's integer value; when none matches,
    /// FirstOrDefault yields null, and Show then returns without opening the view.
    /// </summary>
    public static void ShowByPropType(PropType propType)
    {
        Show(MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == (int)propType));
    }

    /// <summary>
    /// A null meta returns at once and leaves the view and its current contents untouched.
    /// </summary>
    public static void Show(PropObject meta)
    {
        if (meta == null)
        {
            return;
        }

        Instance.View.Show(true);
        Instance.PropName = meta.DisplayName;
        Instance.PropDesc = meta.Desc;
        Instance.Sprite = meta.Icon;
        // Items never show gains, so the flag is forced off even if an earlier equipment display
        // had turned it on.
        Instance.ShowEquipment = false;
        Instance.BaseGain.Clear();
        Instance.FromItemList.Clear();
        foreach (var fromItem in meta.FromItems)
        {
            // vm is declared inside the loop, so each command's closure captures its own row
            // rather than the last row added.
            PropFromItemViewModel vm = new PropFromItemViewModel(fromItem, meta);
            vm.ClickCommand = new DelegateCommand(() =>
            {
                OnClickFromItem(vm);
            });
            Instance.FromItemList.Add(vm);
        }

        // Example: two FromItems give two rows and show the source list; with none, the list stays
        // hidden.
        if (Instance.FromItemList.Count > 0)
        {
            Instance.ShowFromList = true;
        }
        else
        {
            Instance.ShowFromList = false;
        }

        Instance.Category = meta.Category1;
    }

    public static void ShowAnimalEquipment(EquipmentObject meta)
    {
        if (meta == null)
        {
            return;
        }

        Instance.View.Show(true);
        Instance.PropName = meta.Name;
        Instance.PropDesc = meta.Desc;
        Instance.Sprite = meta.Icon;
        Instance.BaseGain.Clear();
        Instance.FromItemList.Clear();
        Instance.ShowFromList = false;
        Instance.Category = "普通装备";

        // Gain entries whose Id has no GainObject are skipped. With three entries of which one is
        // unknown, two rows are added and ShowEquipment becomes true; if all are unknown the gain
        // section stays hidden.
        foreach (var item in meta.AnimalBaseGain)
        {
            var g = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            if (g != null)
            {
                GainItemViewModel vm = new GainItemViewModel(g.Name, item.V);
                Instance.BaseGain.Add(vm);
            }
        }

        if (Instance.BaseGain.Count > 0)
        {
            Instance.ShowEquipment = true;
        }
        else
        {
            Instance.ShowEquipment = false;
        }
    }

    public static void ShowPlayerEquipment(EquipmentObject meta)
    {
        if (meta == null)
        {
            return;
        }

        Instance.View.Show(true);
        Instance.PropName = meta.Name;
        Instance.PropDesc = meta.Desc;
        Instance.Sprite = meta.Icon;
        Instance.BaseGain.Clear();
        Instance.FromItemList.Clear();
        Instance.ShowFromList = false;
        Instance.Category = "普通装备";

        // Same steps as ShowAnimalEquipment, but it reads the PlayerBaseGain entries instead of
        // AnimalBaseGain.
        foreach (var item in meta.PlayerBaseGain)
        {
            var g = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
            if (g != null)
            {
                GainItemViewModel vm = new GainItemViewModel(g.Name, item.V);
                Instance.BaseGain.Add(vm);
            }
        }

        if (Instance.BaseGain.Count > 0)
        {
            Instance.ShowEquipment = true;
        }
        else
        {
            Instance.ShowEquipment = false;
        }
    }

    /// <summary>
    /// Sends the row's source code, narrowed to a byte, together with the Id of the prop being
    /// shown, then hides the view.
    /// </summary>
    private static void OnClickFromItem(PropFromItemViewModel vm)
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.OnClickFromItem, (byte)vm.FromCode, vm.PropMeta.Id);
        Instance.View.Hide(true);
    }

    #endregion

    /// <summary>
    /// One bindable gain row: the gain's display name and the integer value taken from the
    /// equipment's gain entry.
    /// </summary>
    public class GainItemViewModel : BindableObject
    {
        private string _name;
        private int _gainValue;

        public GainItemViewModel(string name, int v)
        {
            Name = name;
            GainValue = v;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public int GainValue
        {
            get => _gainValue;
            set => SetProperty(ref _gainValue, value);
        }
    }

    public class PropFromItemViewModel : BindableObject
    {
        /// <summary>
        /// Plain field with no change notification; it is read only when the row is clicked, to
        /// supply the prop Id.
        /// </summary>
        public PropObject PropMeta;
        private ICommand _clickCommand;
        private PropFromCode _fromCode;
        private string _sprite;

        public PropFromItemViewModel(PropFromItem item, PropObject propMeta)
        {
            FromCode = item.FromCode;
            Sprite = item.Icon;
            PropMeta = propMeta;
        }

        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }

        public PropFromCode FromCode
        {
            get => _fromCode;
            set => SetProperty(ref _fromCode, value);
        }

        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }
    }
}
