/*
 * Holds the bindable state of one unit in battle: hit-point and mana bars, buff flags, name labels
 * and three queues of floating text. The constructor fills in the metadata and maxima.
 * SetModelReady later attaches the scene binder and character model, which LocalPosition,
 * PlayAttack and 暴击 rely on. Setting Hp or Mp recomputes the matching bar ratio, and setting Buffs
 * rebuilds the five buff flags from the dictionary's keys. Each Say method adds a text item to its
 * list, and that item's finish callback removes it again.
 */
using System.Collections.Generic;
using System.Linq;
using Animancer;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.视图
{
    public class BattleItemViewModel : BindableObject
    {
        /// <summary>
        /// Found by Id in MetaTable&lt;ModelObject&gt;.ItemList in the constructor; stays null when
        /// no entry matches.
        /// </summary>
        public ModelObject Meta;
        public BattleUnitId BattleUnitId;
        private int hp;
        /// <summary>
        /// Setting Hp also sets HpBar to Hp divided by HpMax, so HpMax must already hold the
        /// maximum; with HpMax 120, Hp 30 gives HpBar 0.25. Changing HpMax alone does not refresh
        /// HpBar.
        /// </summary>
        public int Hp
        {
            get { return hp; }
            set
            {
                hp = value;
                // The cast to float avoids integer division, which would give 0 for any Hp below
                // HpMax.
                HpBar = (float) Hp / HpMax;
            } 
        }

        private int mp;

        /// <summary>
        /// Works like Hp: MpBar becomes Mp divided by MpMax, so Mp 15 with MpMax 60 gives 0.25.
        /// </summary>
        public int Mp
        {
            get { return mp; }
            set
            {
                mp = value;
                MpBar = (float) Mp / MpMax;
            }
        }

        public int HpMax;
        /// <summary>
        /// Set in SetModelReady from the model's world position, not its local one.
        /// </summary>
        public Vector3 LocalOriginalPosition;
        /// <summary>
        /// Puts the unit's view there, once it has one.
        /// </summary>
        public Vector3 LocalPosition
        {
            set
            {
                if (Binder != null)
                {
                    Binder.transform.localPosition = value;
                }
            }
        }
        public int MpMax;
        /// <summary>
        /// Replacing the dictionary first clears all five flags, then sets the flag for each key
        /// that casts to one of the five matching BattleBuffType values. The values are ignored,
        /// and other keys set nothing. A dictionary with keys for 灼烧 and 加速 leaves just those two
        /// true. The new value must not be null, since the loop enumerates it.
        /// </summary>
        public Dictionary<byte, byte> Buffs
        {
            get { return buffs;}
            set
            {
                buffs = value;
                眩晕 = false;
                加攻 = false;
                加防 = false;
                灼烧 = false;
                加速 = false;
                foreach (var keyValuePair in buffs)
                {
                    var type = (BattleBuffType)keyValuePair.Key;
                    if (type == BattleBuffType.灼烧)
                    {
                        灼烧 = true;
                    }
                    else if (type == BattleBuffType.加攻)
                    {
                        加攻 = true;
                    }
                    else if (type == BattleBuffType.加防)
                    {
                        加防 = true;
                    }
                    else if (type == BattleBuffType.眩晕)
                    {
                        Debug.LogFormat("----{0}被眩晕了",this.MmoName);
                        眩晕 = true;
                    }
                    else if (type == BattleBuffType.加速)
                    {
                        加速 = true;
                    }
                }
            }
        }

        public float Angle
        {
            get { return _angle; }
            set { SetProperty(ref _angle, value); }
        }

        private float _angle;
        public CombatSeat Seat;
        /// <summary>
        /// Assigned in SetModelReady from the binder's model box; null until then.
        /// </summary>
        public CharacterModel Model;
        public GameObject TmpEffect;

        public void SwitchIdle()
        {
            // Model is null until SetModelReady runs, so calling this earlier does nothing.
            if (Model != null)
            {
                Model.SwitchIdle();
            }
        }

        /// <summary>
        /// Needs SetModelReady to have run, since it calls straight through to Model and returns
        /// its animation state.
        /// </summary>
        public AnimancerState PlayAttack()
        {
            return Model.PlayAttack();
        }

        /// <summary>
        /// Each item is added by SayHeaderMessage and removed by OnHeaderAnimationFinished when
        /// that callback is called.
        /// </summary>
        public ObservableList<HeaderMessageTextItemViewModel> HeaderMessageList { get; set; } =
            new ObservableList<HeaderMessageTextItemViewModel>();

        public ObservableList<HeaderMessageTextItemViewModel> BodyMessageList { get; set; } =
            new ObservableList<HeaderMessageTextItemViewModel>();

        public ObservableList<HeaderMessageTextItemViewModel> UserMessageList { get; set; } =
            new ObservableList<HeaderMessageTextItemViewModel>();

        /// <summary>
        /// Shows the critical-hit effect 0.6 over the unit's head once it has loaded, as
        /// BattleClientUnit1.暴击 does; the effect removes itself.
        /// </summary>
        public void 暴击()
        {
            UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("特效/暴击.prefab").Completed += (obj) =>
            {
                var t = obj.Result;
                // Runs when loading completes, so Binder must be set by then; the effect is
                // parented to the head anchor and then placed by local coordinates.
                var flame = GameObject.Instantiate(t, Binder.ModelBox.Header, true);
                flame.transform.localPosition = new Vector3(0, 0.6f, 0);
                flame.transform.localRotation = t.transform.rotation;
            };
        }
        /// <summary>
        /// Builds the message dictionary with key 1 as the text, key 2 as the style and key 3 as
        /// the color. The header, body and user versions differ only in style and in which list
        /// they use. Each item's finish callback points at the remover for the same list, so each
        /// list holds only items still showing.
        /// </summary>
        public void SayHeaderMessage(string message, Color color)
        {
            var arg = new Dictionary<byte, object>()
            {
                {(byte)1, message},
                {(byte)2, ClientMessageStyle.重度缩放},
                {(byte)3, color},
            };
            var vm = new HeaderMessageTextItemViewModel(arg);
            vm.OnAnimationFinished = OnHeaderAnimationFinished;
            HeaderMessageList.Add(vm);
        }

        public void SayBodyMessage(string message, Color color)
        {
            var arg = new Dictionary<byte, object>()
            {
                {(byte)1, message},
                {(byte)2, ClientMessageStyle.轻度缩放},
                {(byte)3, color},
            };
            var vm = new HeaderMessageTextItemViewModel(arg);
            vm.OnAnimationFinished = OnBodyAnimationFinished;
            BodyMessageList.Add(vm);
        }
        
        
        public void SayUserMessage(string message, Color color)
        {
            var arg = new Dictionary<byte, object>()
            {
                {(byte)1, message},
                {(byte)2, ClientMessageStyle.普通喊话},
                {(byte)3, color},
            };
            var vm = new HeaderMessageTextItemViewModel(arg);
            vm.OnAnimationFinished = OnUserAnimationFinished;
            UserMessageList.Add(vm);
        }
        
        void OnHeaderAnimationFinished(HeaderMessageTextItemViewModel vm)
        {
            HeaderMessageList.Remove(vm);
        }
        void OnBodyAnimationFinished(HeaderMessageTextItemViewModel vm)
        {
            BodyMessageList.Remove(vm);
        }
        void OnUserAnimationFinished(HeaderMessageTextItemViewModel vm)
        {
            UserMessageList.Remove(vm);
        }

        public BattleItemViewModel(BattleUnitId id, int modelTypeId, int hpMax, int mpMax)
        {
            this.BattleUnitId = id;
            // FirstOrDefault returns the first entry whose Id matches, or null when none does,
            // which the branch below logs as an error.
            Meta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelTypeId);
            if (Meta == null)
            {
                Debug.LogErrorFormat("mmo模型不存在 {0},{1}", id, modelTypeId);
            }
            else
            {
                // ModelName stays null when the lookup fails, so with MmoName "Wolf" SetModelReady
                // names the binder "Wolf()".
                ModelName = this.Meta.Name;
            }

            HpMax = hpMax;
            MpMax = mpMax;
            // Bars start full whatever the real values are; they change only when Hp or Mp is set.
            HpBar = 1;
            MpBar = 1;

            ShowHpBar = true;
            ShowMpBar = true;
        }

        private string _mmoName;

        public string MmoName
        {
            get { return _mmoName; }
            set { SetProperty(ref _mmoName, value); }
        }
        private byte _star;

        public byte Star
        {
            get { return _star; }
            set { SetProperty(ref _star, value); }
        }

        private string _modelName;

        public string ModelName
        {
            get { return _modelName; }
            set { SetProperty(ref _modelName, value); }
        }

        private Vector3 _teleportPosition;

        public Vector3 TeleportPosition
        {
            get { return _teleportPosition; }
            set { SetProperty(ref _teleportPosition, value); }
        }

        private bool _showHpBar;

        public bool ShowHpBar
        {
            get { return _showHpBar; }
            set { SetProperty(ref _showHpBar, value); }
        }
        private bool _showMpBar;

        public bool ShowMpBar
        {
            get { return _showMpBar; }
            set { SetProperty(ref _showMpBar, value); }
        }

        private float _hpBar;
        private float _mpBar;

        public float HpBar
        {
            get { return _hpBar; }
            set { SetProperty(ref _hpBar, value); }
        }

        public float MpBar
        {
            get { return _mpBar; }
            set { SetProperty(ref _mpBar, value); }
        }

        public BattleItemViewModel ViewModel => this;

        public void Hide()
        {
        }

        public void Show()
        {
        }

        public BattleItemBinder Binder;
        private Dictionary<byte, byte> buffs = new Dictionary<byte, byte>();
        private ICommand _onReachedTargetCommand;
        private bool _眩晕;
        private bool _加攻;
        private bool _加防;
        private bool _灼烧;
        private bool _加速;

        /// <summary>
        /// Must run after MmoName and ModelName are set, because it names the binder from them;
        /// with MmoName "Wolf" and ModelName "Beast" the object becomes "Wolf(Beast)". The binder
        /// needs a ModelBox with a loaded Model, which is read at once.
        /// </summary>
        public void SetModelReady(BattleItemBinder binder)
        {
            Binder = binder;

            Model = Binder.ModelBox.Model;
            LocalOriginalPosition = Model.gameObject.transform.position;
            Binder.name = this.MmoName + "(" + this.ModelName + ")";
        }

        public Text MessageText { get; set; }

        public ICommand OnReachedTargetCommand
        {
            get { return _onReachedTargetCommand; }
            set { SetProperty(ref _onReachedTargetCommand, value); }
        }

        public bool 眩晕
        {
            get { return _眩晕; }
            set { SetProperty(ref _眩晕, value); }
        }

        public bool 加攻
        {
            get { return _加攻; }
            set { SetProperty(ref _加攻, value); }
        }

        public bool 加防
        {
            get { return _加防; }
            set { SetProperty(ref _加防, value); }
        }

        public bool 灼烧
        {
            get { return _灼烧; }
            set { SetProperty(ref _灼烧, value); }
        }

        public bool 加速
        {
            get { return _加速; }
            set { SetProperty(ref _加速, value); }
        }
    }
}
