/*
 * Shared player panel view model: Awake publishes the singleton Instance and subscribes to
 * DBUpdateEvent, and Start creates an empty PlayerEntity and the spell detail, wires the commands
 * and registers the object as binding source "PlayerViewModel". When a database update for the
 * Player table arrives, the new entity replaces Model and UpdatePlayer refreshes base info,
 * attributes, the gain list and the spell list in that order. The nested BindableObject classes
 * expose properties through SetProperty so bound UI updates; AttributeViewModel also writes the
 * experience fill straight into Instance.ExpBarImage, so it depends on Awake having run.
 */
using Peppermint.DataBinding;
using UnityEngine.Events;
using Doozy.Engine;
using Doozy.Engine.UI;
using Hope.Client;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Components.Player.Scripts
{
    public class PlayerViewModel : BindableMonoBehaviour
    {
        /// <summary>
        /// Set in Awake with no check for an existing instance, so the last PlayerViewModel to wake
        /// becomes the one AttributeViewModel writes to.
        /// </summary>
        public static PlayerViewModel Instance;
        public FreePointAllocationEditor PointEditor;
        public PanelTab Panel;


        public UIView _view;
        public Image ExpBarImage;
        public byte LevelUpEffectId;

        public PlayerEntity Model { get; set; }

        public SpellDetailViewModel SpellDetail { get; private set; }

        private void Awake()
        {
            // Subscribing in Awake, before Start creates Model, means an update arriving first is
            // still handled, since OnDbUpdated replaces Model itself.
            Message.AddListener<DBUpdateEvent>(OnDbUpdated);
            Instance = this;
            _view.ShowBehavior.OnFinished.Event.AddListener(OnViewShow);
            _view.HideBehavior.OnFinished.Event.AddListener(OnViewHide);
        }

        private void Start()
        {
            Model = new PlayerEntity();
            SpellDetail = new SpellDetailViewModel();
            SpellDetail.ClickCommand = new DelegateCommand(OnPickUpSpell);
            // AttributeDataContext comes from a property initializer, so it already exists here;
            // its free-point command opens the allocation page.
            AttributeDataContext.AllocateFreePointCommand = new DelegateCommand(SetupEditor);
            BindingHelper.AddSource("PlayerViewModel", this);
        }
        private void OnDestroy()
        {
            Message.RemoveListener<DBUpdateEvent>(OnDbUpdated);
            // RemoveAllListeners also removes any listeners added to these view events elsewhere,
            // not just OnViewShow and OnViewHide.
            _view.ShowBehavior.OnFinished.Event.RemoveAllListeners();
            _view.HideBehavior.OnFinished.Event.RemoveAllListeners();
        }
        private void OnViewShow()
        {
        }
        private void OnViewHide()
        {
        }
        /// <summary>
        /// 加载加点
        /// </summary>
        private void SetupEditor()
        {
            // Opens the panel page whose name matches this exact string.
            Panel.OpenPageByName("加点");
        }



        private void UpdatePlayer()
        {
            // Base info and attributes are refreshed before the lists; the gain list reads
            // Model.Gains, so Model must already be the new entity.
            PlayerBaseInfoDataContext.SetupModel(Model);
            AttributeDataContext.SetupModel(Model);
            UpdateGainList();
            UpdateSpellList();
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        private void OnDbUpdated(DBUpdateEvent obj)
        {
            // Updates for any other table are ignored; for the Player table, Item must be a
            // PlayerEntity, or the cast throws.
            if (obj.EntityType == TableTypeCode.Player)
            {
                Model = (PlayerEntity)obj.Item;
                UpdatePlayer();
            }
        }

        public void TestUpdate()
        {
        }

        public ObservableList<GainItemViewModel> GainItemViewModelList { get; } = new ObservableList<GainItemViewModel>();

        private void UpdateGainList()
        {
            // The list is cleared and rebuilt on every player update because GainItemViewModel
            // does not raise change notifications.
            GainItemViewModelList.Clear();
            foreach (var item in Model.Gains)
            {
                // Each gain id needs a GainObject entry; otherwise meta is null and reading
                // ShowType throws. The Name shown is the gain id, not a text from the meta table.
                var meta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                var id = item.Id;
                // With ShowType "百分比", a V of 15 shows as "15%"; any other type shows the bare
                // "15".
                if (meta.ShowType == "百分比")
                {
                    var value = item.V;
                    GainItemViewModelList.Add(new GainItemViewModel(id.ToString(), value.ToString() + "%"));
                }
                else
                {
                    var value = item.V;
                    GainItemViewModelList.Add(new GainItemViewModel(id.ToString(), value.ToString()));
                }
            }
        }


        public ObservableList<SpellViewModel> SpellViewModelList { get; } = new ObservableList<SpellViewModel>();
        private void UpdateSpellList()
        {
            // Only clears; no spell entries are added, so the list stays empty after each player
            // update.
            SpellViewModelList.Clear();
        }

        private void OnClickSpell(SpellViewModel svm)
        {
            // Clears every selection first so at most one spell is marked, then selects both the
            // detail view and the clicked spell.
            foreach (var item in SpellViewModelList)
            {
                item.Selected = false;
            }
            SpellDetail.Selected = true;
            svm.Selected = true;
        }

        private void OnPickUpSpell()
        {
        }
        public AttributeViewModel AttributeDataContext { get; set; } = new AttributeViewModel();
        public PlayerBaseInfoViewModel PlayerBaseInfoDataContext { get; set; } = new PlayerBaseInfoViewModel();

        public class AttributeViewModel : BindableObject
        {
            public void SetupModel(PlayerEntity player)
            {
                // When no experience row exists for the next level, a very large maximum keeps the
                // fill near zero at the last level.
                if (MetaTable<ExpMatrixObject>.ItemList.FirstOrDefault(p => p.Level == player.Level + 1) == null)
                {
                    ExpMaxValue = 9999999999999999L;
                }
                // ExpValue and ExpMaxValue are not read from the player here; 300 out of 1200
                // gives 0.25, while both at their initial 0 give NaN.
                ExpBar = (float)ExpValue / (float)ExpMaxValue;
                PlayerViewModel.Instance.ExpBarImage.fillAmount = ExpBar;
                AttributeItemHp.CurrentValue = player.Attribute.Hp;
                AttributeItemHp.MaxValue = player.Attribute.HpMax;
                AttributeItemMp.CurrentValue = player.Attribute.Mp;
                AttributeItemMp.MaxValue = player.Attribute.MpMax;
                AttributeItemAp.CurrentValue = player.Attribute.Ap;
                // Ap and Sp use one value for both current and maximum, so those items always look
                // full.
                AttributeItemAp.MaxValue = player.Attribute.Ap;
                AttributeItemSp.CurrentValue = player.Attribute.Sp;
                AttributeItemSp.MaxValue = player.Attribute.Sp;
            }


            private ICommand _allocateFreePointCommand;
            private int _hpCache;
            private int _mpCache;
            private float _expBar;
            private long _expValue;
            private long _expMaxValue;
            private int _freePoint;

            private int _defense;

            public ICommand AllocateFreePointCommand
            {
                get { return _allocateFreePointCommand; }
                set { SetProperty(ref _allocateFreePointCommand, value); }
            }

            public int HpCache
            {
                get { return _hpCache; }
                set { SetProperty(ref _hpCache, value); }
            }

            public int MpCache
            {
                get { return _mpCache; }
                set { SetProperty(ref _mpCache, value); }
            }

            public float ExpBar
            {
                get { return _expBar; }
                set { SetProperty(ref _expBar, value); }
            }

            public long ExpValue
            {
                get { return _expValue; }
                set { SetProperty(ref _expValue, value); }
            }

            public long ExpMaxValue
            {
                get { return _expMaxValue; }
                set { SetProperty(ref _expMaxValue, value); }
            }

            public int FreePoint
            {
                get { return _freePoint; }
                set { SetProperty(ref _freePoint, value); }
            }

            public int Defense
            {
                get { return _defense; }
                set { SetProperty(ref _defense, value); }
            }

            /// <summary>
            /// The four attribute items are created once and only their values change afterward, so
            /// bindings to them stay attached.
            /// </summary>
            private AttributeItemViewModel _attributeItemHp = new AttributeItemViewModel();
            private AttributeItemViewModel _attributeItemMp = new AttributeItemViewModel();
            private AttributeItemViewModel _attributeItemAp = new AttributeItemViewModel();
            private AttributeItemViewModel _attributeItemSp = new AttributeItemViewModel();
            public AttributeItemViewModel AttributeItemHp { get => _attributeItemHp; set => SetProperty(ref _attributeItemHp, value); }
            public AttributeItemViewModel AttributeItemMp { get => _attributeItemMp; set => SetProperty(ref _attributeItemMp, value); }
            public AttributeItemViewModel AttributeItemAp { get => _attributeItemAp; set => SetProperty(ref _attributeItemAp, value); }
            public AttributeItemViewModel AttributeItemSp { get => _attributeItemSp; set => SetProperty(ref _attributeItemSp, value); }
        }

        /// <summary>
        /// One attribute row; each setter goes through SetProperty so bound views get the new
        /// value.
        /// </summary>
        public class AttributeItemViewModel : BindableObject
        {
            private int _currentValue;
            private int _maxValue;
            private int _totalPoint;
            private int _nativePoint;
            private int _equipmentPoint;

            public int CurrentValue
            {
                get { return _currentValue; }
                set { SetProperty(ref _currentValue, value); }
            }

            public int MaxValue
            {
                get { return _maxValue; }
                set { SetProperty(ref _maxValue, value); }
            }

            public int TotalPoint
            {
                get { return _totalPoint; }
                set { SetProperty(ref _totalPoint, value); }
            }

            public int NativePoint
            {
                get { return _nativePoint; }
                set { SetProperty(ref _nativePoint, value); }
            }

            public int EquipmentPoint
            {
                get { return _equipmentPoint; }
                set { SetProperty(ref _equipmentPoint, value); }
            }
        }

        public class PlayerBaseInfoViewModel : BindableObject
        {
            private RenderTexture _rawTexture;
            private int _level;
            private int _stage;
            private string _race;
            private string _name;
            private string _bodySprite;


            /// <summary>
            /// The race and body sprite are kept from the last lookup when CharacterType has no
            /// CharacterObject entry.
            /// </summary>
            public void SetupModel(PlayerEntity player)
            {
                Level = player.Level;
                Name = player.Name;
                var meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == player.CharacterType);
                if (meta != null)
                {
                    Race = meta.Race.ToString();
                    var model = meta.ModelMeta;
                    // ModelMeta is used without a null check, so a matched character row must have
                    // one.
                    BodySprite = model.BodySprite;
                }
                if (player.Level != Level)
                {
                    Level = player.Level;
                }
            }

            public RenderTexture RawTexture
            {
                get { return _rawTexture; }
                set { SetProperty(ref _rawTexture, value); }
            }

            public int Level
            {
                get { return _level; }
                set { SetProperty(ref _level, value); }
            }

            public int Stage
            {
                get { return _stage; }
                set { SetProperty(ref _stage, value); }
            }

            public string Race
            {
                get { return _race; }
                set { SetProperty(ref _race, value); }
            }

            public string Name
            {
                get { return _name; }
                set { SetProperty(ref _name, value); }
            }

            public string BodySprite
            {
                get { return _bodySprite; }
                set { SetProperty(ref _bodySprite, value); }
            }
        }
        /// <summary>
        /// A plain class, not a BindableObject, so changing Name or Value after it is added does
        /// not update the UI.
        /// </summary>
        public class GainItemViewModel
        {
            public GainItemViewModel(string name, string value)
            {
                Name = name;
                Value = value;
            }
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Selected is the flag OnClickSpell toggles so that only one spell in the list is marked.
        /// </summary>
        public class SpellViewModel : BindableObject
        {
            private bool _selected;
            private ICommand _clickCommand;

            public bool Selected
            {
                get { return _selected; }
                set { SetProperty(ref _selected, value); }
            }

            public ICommand ClickCommand
            {
                get { return _clickCommand; }
                set { SetProperty(ref _clickCommand, value); }
            }
        }

        /// <summary>
        /// Start gives ClickCommand the OnPickUpSpell handler, and OnClickSpell sets Selected when
        /// any spell is clicked.
        /// </summary>
        public class SpellDetailViewModel : BindableObject
        {
            private string _content;
            private bool _selected;
            private int _money;
            private ICommand _clickCommand;

            public string Content
            {
                get { return _content; }
                set { SetProperty(ref _content, value); }
            }

            public bool Selected
            {
                get { return _selected; }
                set { SetProperty(ref _selected, value); }
            }

            public ICommand ClickCommand
            {
                get { return _clickCommand; }
                set { SetProperty(ref _clickCommand, value); }
            }

            public int Money
            {
                get { return _money; }
                set { SetProperty(ref _money, value); }
            }
        }
    }
}
