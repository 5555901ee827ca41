/*
 * Shows the detail panel for the equipment held in UiState.SelectedAnimalEquipment. OnShowStart
 * clears both gain lists, fills the name, description, icon and base gains from that meta, and
 * requests the part's detail from the server. The detail reply then appends the refine gains.
 * 点击装备炼化按钮 opens the refine node only for equipment at level 30 or higher.
 */
using Doozy.Engine.UI;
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
using UnityEngine.UI;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Scripts.视图
{
    [ObfuscateLiterals]
    [DoNotRename]
    public class 视图_武将装备详情 : BaseViewModel<视图_武将装备详情>
    {
        /// <summary>
        /// Bindable row pairing a gain name with its value formatted by ToPanelString.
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
        private string _equipmentName;
        public string EquipmentName
        {
            get => _equipmentName;
            set => SetProperty(ref _equipmentName, value);
        }
        /// <summary>
        /// Starts as "装备"; nothing in this class changes it.
        /// </summary>
        private string _category = "装备";
        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }
        private string _equipmentDesc;
        public string EquipmentDesc
        {
            get => _equipmentDesc;
            set => SetProperty(ref _equipmentDesc, value);
        }
        private string _sprite;
        public string Sprite
        {
            get => _sprite;
            set => SetProperty(ref _sprite, value);
        }

        /// <summary>
        /// Filled locally from the meta's AnimalBaseGain when the view is shown.
        /// </summary>
        public ObservableList<GainItemViewModel> BaseGain { get; set; } = new ObservableList<GainItemViewModel>();
        /// <summary>
        /// Filled from the server's detail reply; cleared only in OnShowStart.
        /// </summary>
        public ObservableList<GainItemViewModel> RefineGain { get; set; } = new ObservableList<GainItemViewModel>();

        protected override void OnStart()
        {
            
        }

        /// <summary>
        /// Paired with OnDisable, so the detail reply reaches this panel only while it is enabled.
        /// </summary>
        private void OnEnable()
        {
            NetworkFactory.AddSubEventListener(SubEventCode.Animal_Equipment_Detail, 武将_装备_详情);
        }

        private void OnDisable()
        {
            NetworkFactory.RemoveSubEventListener(SubEventCode.Animal_Equipment_Detail, 武将_装备_详情);
        }
        /// <summary>
        /// Key 1 holds a list of IntItem. Rows are appended without clearing, so the list depends
        /// on OnShowStart having emptied it before the request.
        /// </summary>
        private void 武将_装备_详情(EventData response)
        {
            if (GameUtils.TryReadDic(response.Parameters, 1, out IList curGain))
            {
                if (curGain == null) return;
                foreach (IntItem item in curGain)
                {
                    // An id missing from the GainObject table is logged and skipped, and the
                    // remaining gains are still added.
                    GainObject gainO = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                    if (gainO == null)
                    {
                        Debug.LogErrorFormat("炼化属性不存在 " + item.Id);
                        continue;
                    }
                    RefineGain.Add(new GainItemViewModel(gainO.Name, gainO.ToPanelString(item.V)));
                }
            }
        }

        protected override void OnShowStart()
        {
            // Both lists are cleared before the request is sent, so the reply's appends start from
            // an empty list.
            Instance.BaseGain.Clear();
            RefineGain.Clear();
            EquipmentObject meta = UiState.SelectedAnimalEquipment;
            // With no selected equipment, the panel keeps its previous name, description and icon,
            // and no request is sent.
            if (meta != null)
            {
                NetworkFactory.SendOperationEvent(OperationEventCode.G_Animal_Equipment_Detail, (byte)meta.Part);
                Instance.EquipmentName = meta.Name;
                Instance.EquipmentDesc = meta.Desc;
                Instance.Sprite = meta.Icon;

                Instance.BaseGain.Clear();
                // Each base gain id is resolved in the GainObject table and its value formatted
                // for display.
                foreach (IntItem item in meta.AnimalBaseGain)
                {
                    GainObject gainO = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                    GainItemViewModel vm = new GainItemViewModel(gainO.Name, gainO.ToPanelString(item.V));
                    Instance.BaseGain.Add(vm);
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

        public void 升级按钮()
        {
        }

        public void 炼化按钮()
        {
        }
        /// <summary>
        /// Show opens the main View, while ShowSingle opens the SingleView field that is assigned
        /// on the component.
        /// </summary>
        public static void Show()
        {
            Instance.View.Show(true);
        }

        public UIView SingleView;
        public static void ShowSingle()
        {
            Instance.SingleView.Show(true);
        }

        /// <summary>
        /// Example: a level of 29 shows a message and stops, while 30 loads the refine node. A null
        /// selection does nothing.
        /// </summary>
        public void 点击装备炼化按钮()
        {
            if (UiState.SelectedAnimalEquipment == null) return;
            if (UiState.SelectedAnimalEquipment.Level < 30)
            {
                视图_冒泡消息.ShowMessage($"装备30级后开启炼化");
                return;
            }
            GraphNodeLoader.LoadNode("武将", "武将装备炼化");
        }
    }
}
