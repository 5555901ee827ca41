/*
 * Runs the refine panel for one equipment slot of the selected animal, with its state filled in
 * from server replies. OnStart builds one row for each EquipmentPartTypeCode value. OnShowStart
 * marks the row for UiState.SelectedAnimalEquipment, or the first row, and then requests the
 * equipment list. The list reply fills each row's meta and selects the marked row again. Selecting
 * a row stores its meta in UiState, copies its fields through SetMeta and requests the refine
 * needs, whose reply fills CanRefine, the two amounts, their colours and both gain lists.
 * Listeners exist only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using Beebyte.Obfuscator;
using System.Linq;
using Photon;
using Newtonsoft.Json;
using System.Collections;
using MongoDB.Bson;
using Assets.Scripts.视图;
using Hope.Common;
using Doozy.Engine.UI;
using UnityEngine.UI;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Scripts.视图
{
    [ObfuscateLiterals]
    [DoNotRename]
    public class 视图_武将装备炼化 : BaseViewModel<视图_武将装备炼化>
    {
        /// <summary>
        /// One bindable row holding a gain's display name and its value already formatted by
        /// GainObject.ToPanelString.
        /// </summary>
        [DoNotRename]
        public class GainItemViewModel : BindableObject
        {
            public GainItemViewModel(string name, string v)
            {
                Name = name;
                GainValue = v;
            }

            private string _name;
            public string Name
            {
                get => _name;
                set => SetProperty(ref _name, value);
            }
            private string _gainValue;
            public string GainValue
            {
                get => _gainValue;
                set => SetProperty(ref _gainValue, value);
            }
        }

        private string _modelName;
        public string ModelName
        {
            get => _modelName;
            set => SetProperty(ref _modelName, value);
        }
        private string _animalName;
        public string AnimalName
        {
            get => _animalName;
            set => SetProperty(ref _animalName, value);
        }
        /// <summary>
        /// One row for each EquipmentPartTypeCode value, in enum order; OnStart is the only place
        /// that clears and refills it.
        /// </summary>
        public ObservableList<EquipmentItemViewModel> EquipmentList { get; set; }= new ObservableList<EquipmentItemViewModel>();
        /// <summary>
        /// Gains already applied to the selected part; rebuilt from key 4 of every refine-need
        /// reply.
        /// </summary>
        public ObservableList<GainItemViewModel> RefineGain { get; set; } = new ObservableList<GainItemViewModel>();
        /// <summary>
        /// Result of the last refine that has not been stored yet; rebuilt from key 5 of every
        /// refine-need reply.
        /// </summary>
        public ObservableList<GainItemViewModel> UnsavedGain { get; set; } = new ObservableList<GainItemViewModel>();

        /// <summary>
        /// Set only by OnClickEquipment and null until then; 保存属性 and 炼化装备 read it, so they need a
        /// row to have been selected first.
        /// </summary>
        private EquipmentItemViewModel _selectedEquipment;

        /// <summary>
        /// Paired with OnDisable, so that replies update this panel only while it is active.
        /// </summary>
        private void OnEnable()
        {
            NetworkFactory.AddSubEventListener(SubEventCode.Animal_Equipment_List, 武将_装备_列表);
            NetworkFactory.AddSubEventListener(SubEventCode.Animal_Equipment_RefineNeed, 武将_装备_炼化需求);
        }

        private void OnDisable()
        {
            NetworkFactory.RemoveSubEventListener(SubEventCode.Animal_Equipment_List, 武将_装备_列表);
            NetworkFactory.RemoveSubEventListener(SubEventCode.Animal_Equipment_RefineNeed, 武将_装备_炼化需求);
        }
        /// <summary>
        /// Reply keys: 1 is the can-refine flag, 2 and 3 are item counts, 4 holds the current gains
        /// and 5 the unsaved gains, with both lists made of IntItem.
        /// </summary>
        private void 武将_装备_炼化需求(EventData response)
        {
            GameUtils.TryReadDic(response.Parameters, 1, out bool can);
            GameUtils.TryReadDic(response.Parameters, 2, out int amount1);
            GameUtils.TryReadDic(response.Parameters, 3, out int amount2);
            CanRefine = can;
            // Reset before reading, so a reply without a list empties the panel instead of keeping
            // the previous part's gains.
            HasUnsaved = false;
            RefineGain.Clear();
            UnsavedGain.Clear();
            if (GameUtils.TryReadDic(response.Parameters, 4, out IList curGain) && curGain != null && curGain.Count > 0)
            {
                // The foreach casts each element to IntItem; an element of any other type throws
                // InvalidCastException.
                foreach (IntItem item in curGain)
                {
                    // Ids are looked up in the GainObject table, and an unknown id is logged and
                    // skipped so that the other gains still show.
                    GainObject gainO = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                    if (gainO == null)
                    {
                        Debug.LogErrorFormat("炼化属性不存在 " + item.Id);
                        continue;
                    }
                    RefineGain.Add(new GainItemViewModel(gainO.Name, gainO.ToPanelString(item.V)));
                }
            }
            if (GameUtils.TryReadDic(response.Parameters, 5, out IList unsaved) && unsaved != null && unsaved.Count > 0)
            {
                // Set as soon as the list is non-empty, even if every id in it later fails the
                // lookup.
                HasUnsaved = true;
                foreach (IntItem item in unsaved)
                {
                    GainObject gainO = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                    if (gainO == null)
                    {
                        Debug.LogErrorFormat("炼化属性不存在 " + item.Id);
                        continue;
                    }
                    UnsavedGain.Add(new GainItemViewModel(gainO.Name, gainO.ToPanelString(item.V)));
                }
            }

            RealAmount1 = amount1;
            RealAmount2 = amount2;
            // Colour only: a count of 9 shows red and 10 shows green, while CanRefine still comes
            // only from the server flag.
            if (RealAmount1 >= 10) TextColor1 = Color.green;
            else TextColor1 = Color.red;
            if (RealAmount2 >= 10) TextColor2 = Color.green;
            else TextColor2 = Color.red;
        }

        /// <summary>
        /// Key 1 is a list of dictionaries, one per part, carrying the part code under key 1 and
        /// the level under key 2; parts with no matching row are ignored.
        /// </summary>
        private void 武将_装备_列表(EventData response)
        {
            GameUtils.TryReadDic(response.Parameters, 1, out IList list);
            foreach (object item in list)
            {
                Dictionary<byte, object> dic = (Dictionary<byte, object>)item;
                GameUtils.TryReadDic(dic, 1, out EquipmentPartTypeCode code);
                GameUtils.TryReadDic(dic, 2, out byte level);
                GameUtils.TryReadDic(dic, 3, out short p1);
                GameUtils.TryReadDic(dic, 4, out short p2);
                EquipmentItemViewModel vm = EquipmentList.FirstOrDefault(p => p.Part == code);
                if (vm != null)
                {
                    // Picks the table entry whose part and level both match; if none matches,
                    // FirstOrDefault passes null.
                    EquipmentObject meta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Part == vm.Part && p.Level == level);
                    vm.SetBaseMeta(meta);
                }
            }
            // Pairs with OnShowStart: the row marked there before it had a meta is selected for
            // real now, so SetMeta and the refine-need request run.
            var find = EquipmentList.FirstOrDefault(p => p.Selected);
            if (find != null)
                OnClickEquipment(find);
        }

        protected override void OnStart()
        {
            EquipmentList.Clear();
            foreach (EquipmentPartTypeCode part in Enum.GetValues(typeof(EquipmentPartTypeCode)))
            {
                EquipmentItemViewModel vm = new EquipmentItemViewModel(part);
                // vm is declared inside the loop, so each command captures its own row.
                vm.ClickCommand = new DelegateCommand(() => { OnClickEquipment(vm); });
                EquipmentList.Add(vm);
            }

            ClickEquipmentMeta = new DelegateCommand(ClickCurrent);
            ClickPropMeta1 = new DelegateCommand(() =>
            {
                // The detail view receives whichever PropObject has this exact name, or null if no
                // entry has it.
                视图_道具静态详情.Show(MetaTable<PropObject>.ItemList.FirstOrDefault(p=>p.Name== "九彩云龙珠"));
            });
            ClickPropMeta2 = new DelegateCommand(() =>
            {
                视图_道具静态详情.Show(MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Name == "高级九彩云龙珠"));
            });
        }

        /// <summary>
        /// Example: if UiState holds an equipment of part X, row X is chosen; if it holds none, the
        /// first row is chosen.
        /// </summary>
        protected override void OnShowStart()
        {
            EquipmentObject meta = UiState.SelectedAnimalEquipment;
            ModelName = UiState.SelectedAnimal.ModelMeta.Name;
            AnimalName = UiState.SelectedAnimal.AnimalName;
            EquipmentItemViewModel vm = null;
            if (meta != null)
            {
                vm = EquipmentList.FirstOrDefault(p => p.Part == meta.Part);
            }
            vm = vm ?? EquipmentList.FirstOrDefault();
            // Before the first list reply the rows have no meta; the row is only marked, and the
            // reply selects it once its meta is filled.
            if (vm?.Meta != null)
                OnClickEquipment(vm);
            else if (vm != null)
                foreach (EquipmentItemViewModel item in EquipmentList)
                    item.Selected = item == vm;
            // Sent after the row is marked, so the list reply finds a Selected row to finish
            // selecting.
            NetworkFactory.SendOperationEvent(OperationEventCode.G_Animal_Equipment_List, UiState.SelectedAnimal.Id);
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
        /// Stores the unsaved refine result for the selected row's part; this needs a selected row
        /// whose Meta is set.
        /// </summary>
        public void 保存属性()
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.G_Animal_Equipment_StoreUnsaved, (byte)_selectedEquipment.Meta.Part);
        }

        /// <summary>
        /// Clears every flag before setting one, so exactly one row is selected. vm.Meta must be
        /// non-null, because SetMeta reads its fields; this is why OnShowStart checks Meta before
        /// calling.
        /// </summary>
        protected void OnClickEquipment(EquipmentItemViewModel vm)
        {
            foreach (EquipmentItemViewModel item in EquipmentList)
            {
                item.Selected = false;
            }

            vm.Selected = true;
            _selectedEquipment = vm;
            // Shared through UiState, so the detail panel and a later OnShowStart see the same
            // equipment.
            UiState.SelectedAnimalEquipment = vm.Meta;
            SetMeta(vm.Meta);
            // The refine-need request uses the row's own Part, which is known even before its meta
            // arrives.
            NetworkFactory.SendOperationEvent(OperationEventCode.G_Animal_Equipment_RefineNeed, (byte)_selectedEquipment.Part);


        }

        public void 炼化装备()
        {
            // Sends the selected part together with EnhanceRefine; the refine-need reply is what
            // refreshes the gains afterwards.
            NetworkFactory.SendOperationEvent(OperationEventCode.G_Animal_Equipment_Refine, (byte)_selectedEquipment.Meta.Part, EnhanceRefine);
        }

        private bool _enhanceRefine;
        /// <summary>
        /// Set through 设置高级炼化 and sent with each refine request.
        /// </summary>
        public bool EnhanceRefine
        {
            get => _enhanceRefine;
            set => SetProperty(ref _enhanceRefine, value);
        }

        private ICommand _clickPropMeta1;
        public ICommand ClickPropMeta1
        {
            get => _clickPropMeta1;
            set => SetProperty(ref _clickPropMeta1, value);
        }
        private ICommand _clickPropMeta2;
        public ICommand ClickPropMeta2
        {
            get => _clickPropMeta2;
            set => SetProperty(ref _clickPropMeta2, value);
        }

        private Color _textColor1;
        /// <summary>
        /// Driven only by the refine-need reply, from RealAmount1 and RealAmount2 respectively.
        /// </summary>
        public Color TextColor1
        {
            get => _textColor1;
            set => SetProperty(ref _textColor1, value);
        }
        private Color _textColor2;
        public Color TextColor2
        {
            get => _textColor2;
            set => SetProperty(ref _textColor2, value);
        }
        private int _realAmount1;
        public int RealAmount1
        {
            get => _realAmount1;
            set => SetProperty(ref _realAmount1, value);
        }
        private int _realAmount2;
        public int RealAmount2
        {
            get => _realAmount2;
            set => SetProperty(ref _realAmount2, value);
        }
        private int _realAmount3;
        public int RealAmount3
        {
            get => _realAmount3;
            set => SetProperty(ref _realAmount3, value);
        }

        private void ClickCurrent()
        {
            // Uses _meta, which SetMeta sets, so it needs an earlier selection; the text embeds
            // rich-text colour tags around the animal name and part.
            视图_装备库.Show($"武将<color=orange>{UiState.SelectedAnimal.AnimalName}</color>的<color=orange>{_meta.Part}</color>", _meta, UiState.SelectedAnimal.Id);
        }

        private EquipmentObject _meta;
        private EquipmentObject _nextMeta;
        /// <summary>
        /// Copies the displayed fields from meta and clears HasUnsaved. The refine-need reply sent
        /// right after can set HasUnsaved again.
        /// </summary>
        public void SetMeta(EquipmentObject meta)
        {
            _meta = meta;
            Id = _meta.Id;
            Level = _meta.Level;
            Name = _meta.Name;
            Sprite = _meta.Icon;
            HasUnsaved = false;
        }
        private int _id;
        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }
        private int _targetGold;
        public int TargetGold
        {
            get => _targetGold;
            set => SetProperty(ref _targetGold, value);
        }
        private Color _goldColor;
        public Color GoldColor
        {
            get => _goldColor;
            set => SetProperty(ref _goldColor, value);
        }
        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
        private bool _canRefine;
        public bool CanRefine
        {
            get => _canRefine;
            set => SetProperty(ref _canRefine, value);
        }
        private bool _hasUnsaved;
        public bool HasUnsaved
        {
            get => _hasUnsaved;
            set => SetProperty(ref _hasUnsaved, value);
        }
        private int _level;
        public int Level
        {
            get => _level;
            set => SetProperty(ref _level, value);
        }
        private int _nextLevel;
        public int NextLevel
        {
            get => _nextLevel;
            set => SetProperty(ref _nextLevel, value);
        }
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        private string _sprite;
        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }
        private ICommand _clickCommand;
        public ICommand ClickCommand
        {
            get => _clickCommand;
            set => SetProperty(ref _clickCommand, value);
        }
        private ICommand _clickEquipmentMeta;
        public ICommand ClickEquipmentMeta
        {
            get => _clickEquipmentMeta;
            set => SetProperty(ref _clickEquipmentMeta, value);
        }
        /// <summary>
        /// Public entry point that sets EnhanceRefine from a boolean, for example from a toggle.
        /// </summary>
        public void 设置高级炼化(bool result)
        {
            EnhanceRefine = result;
        }
    }
}
