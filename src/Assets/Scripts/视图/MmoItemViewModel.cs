/*
 * View model for one actor on the map. It is either a player or other MMO object built from a
 * client item, or an NPC built from npc and model ids. Update copies name, title, model, position,
 * team and battle state from an MmoClientItem and picks name and title colours by type. The NPC
 * constructor resolves both the model and the NPC meta and logs errors for missing entries.
 * StartFollowUp and DisableFollowUp set or clear Leader together with a follower object. Hide and
 * Show toggle HideAll along with the attached MyBinder's GameObject.
 */
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.视图
{
    public class MmoItemViewModel : BindableObject
    {
        public ObjectId Id;
        public int NpcId;
        public NpcObject NpcObject;
        public ModelObject Meta;
        public MmoTypeCode MmoType;
        public MapObject Map;
        public ObjectId TeamId;
        /// <summary>
        /// The model this one follows; set and cleared together with FollowUpTarget.
        /// </summary>
        public MmoItemViewModel Leader;

        public MmoItemViewModel(ObjectId id)
        {
            Id = id;
        }

        /// <summary>
        /// If no ModelObject matches clientItem.ModelTypeId, the method logs and returns before
        /// changing anything, so the entry keeps its earlier values.
        /// </summary>
        public void Update(MmoClientItem clientItem, MapObject map, Vector3 position, ObjectId teamId)
        {
            Meta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == clientItem.ModelTypeId);
            if (Meta == null)
            {
                Debug.LogErrorFormat("not found model for MmoItemViewModel {0}", clientItem.Name);
                return;
            }
            ShowName = true;
            MmoName = clientItem.Name;
            ModelName = Meta.Name;
            Sprite = Meta.IconPrefab;
            MmoTitle = clientItem.Title;
            TeleportPosition = position;
            Map = map;
            MmoType = clientItem.MmoType;
            IsLeader = clientItem.IsTeamLeader;
            IsInBattle = clientItem.IsInBattle;
            TeamId = teamId;
            Star = clientItem.Star;
            MmoTitle = clientItem.Title;
            // ShowTitle follows whether the title is non-empty; null and empty both hide it.
            if (!string.IsNullOrEmpty(MmoTitle))
            {
                ShowTitle = true;
            }
            else
            {
                ShowTitle = false;
            }

            #region 设置颜色
            Color nameColor, mmoTitleColor;
            // Players get fixed name and title colours. Every other type gets a different name
            // colour, except when its title is empty; then the name takes the title colour and
            // TitleColor keeps its previous value.
            if (MmoType == MmoTypeCode.Player)
            {
                ColorUtility.TryParseHtmlString("#00FF06", out nameColor);
                ColorUtility.TryParseHtmlString("#DAFF00", out mmoTitleColor);
                NameColor = nameColor;
                TitleColor = mmoTitleColor;
            }
            else
            {
                Color nameColor_p;
                ColorUtility.TryParseHtmlString("#FF0000", out nameColor_p);
                Color titleColor_p;
                ColorUtility.TryParseHtmlString("#DAFF00", out titleColor_p);
                if (string.IsNullOrEmpty(MmoTitle))
                {
                    NameColor = titleColor_p;
                }
                else
                {
                    NameColor = nameColor_p;
                    TitleColor = titleColor_p;
                }
            }
            #endregion
        }

        /// <summary>
        /// NPC constructor: a missing model only logs, leaving ModelName and Sprite unset, and the
        /// NPC meta lookup still runs; MmoType is always Npc here.
        /// </summary>
        public MmoItemViewModel(int npcId, int modelTypeId)
        {
            NpcId = npcId;

            Meta = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelTypeId);
            if (Meta == null)
            {
                Debug.LogErrorFormat("npc模型不存在 {0},{1}", npcId, modelTypeId);
            }
            else
            {
                ModelName = Meta.Name;
                Sprite = Meta.IconPrefab;
            }
            MmoType = MmoTypeCode.Npc;

            NpcObject = MetaTable<NpcObject>.ItemList.FirstOrDefault(p => p.Id == npcId);
            if (NpcObject == null)
            {
                Debug.LogErrorFormat("npc meta 不存在 {0}", npcId);
            }
        }

        /// <summary>
        /// A model cannot follow itself; otherwise Leader and a new follower built from vm and
        /// order replace any previous ones.
        /// </summary>
        public void StartFollowUp(MmoItemViewModel vm, byte order)
        {
            if (vm == this)
            {
                return;
            }
            Leader = vm;
            FollowUpTarget = new MmoItemViewModelFollower(vm, order);
        }

        public void DisableFollowUp()
        {
            Leader = null;
            FollowUpTarget = null;
        }

        /// <summary>
        /// Component that shows this model, if one is attached; Hide and Show check it for null
        /// before toggling its GameObject.
        /// </summary>
        public MmoItemBinder MyBinder { get; set; }

        #region 属性
        private string _mmoName;

        public string MmoName
        {
            get
            {
                return _mmoName;
            }
            set
            {
                SetProperty(ref _mmoName, value, nameof(MmoName));
            }
        }
        private string _mmoTitle;

        public string MmoTitle
        {
            get
            {
                return _mmoTitle;
            }
            set
            {
                SetProperty(ref _mmoTitle, value, nameof(MmoTitle));
            }
        }

        private string _modelName;

        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                SetProperty(ref _modelName, value, nameof(ModelName));
            }
        }
        private Color _nameColor;

        public Color NameColor
        {
            get
            {
                return _nameColor;
            }
            set
            {
                SetProperty(ref _nameColor, value, nameof(NameColor));
            }
        }
        private Color _titleColor;
        public Color TitleColor
        {
            get
            {
                return _titleColor;
            }
            set
            {
                SetProperty(ref _titleColor, value, nameof(TitleColor));
            }
        }

        private string _sprite;

        public string Sprite
        {
            get
            {
                return _sprite;
            }
            set
            {
                SetProperty(ref _sprite, value, nameof(Sprite));
            }
        }

        private byte _star;
        public byte Star
        {
            get
            {
                return _star;
            }
            set
            {
                SetProperty(ref _star, value, nameof(Star));
            }
        }

        private MmoItemViewModelFollower _followUpTarget;
        /// <summary>
        /// 跟随目标
        /// </summary>
        public MmoItemViewModelFollower FollowUpTarget
        {
            get
            {
                return _followUpTarget;
            }
            set
            {
                SetProperty(ref _followUpTarget, value, nameof(FollowUpTarget));
            }
        }

        private Vector3 _teleportPosition;
        /// <summary>
        /// 传送坐标
        /// </summary>
        public Vector3 TeleportPosition
        {
            get
            {
                return _teleportPosition;
            }
            set
            {
                SetProperty(ref _teleportPosition, value, nameof(TeleportPosition));
            }
        }

        private Vector3 _destination;
        /// <summary>
        /// 移动目的地
        /// </summary>
        public Vector3 Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                // SetProperty compares against the backing field, so clearing it first lets the
                // same destination raise the notification again, for example when a move to the
                // same point is requested twice; a destination of exactly Vector3.zero still
                // matches the cleared field.
                _destination = Vector3.zero;        //强制刷新数据
                SetProperty(ref _destination, value, nameof(Destination));
            }
        }

        private bool _showTitle;

        public bool ShowTitle
        {
            get
            {
                return _showTitle;
            }
            set
            {
                SetProperty(ref _showTitle, value, nameof(ShowTitle));
            }
        }
        private bool _showName;

        public bool ShowName
        {
            get
            {
                return _showName;
            }
            set
            {
                SetProperty(ref _showName, value, nameof(ShowName));
            }
        }

        private bool _isLeader;

        public bool IsLeader
        {
            get
            {
                return _isLeader;
            }
            set
            {
                SetProperty(ref _isLeader, value, nameof(IsLeader));
            }
        }

        private bool _isInBattle;

        public bool IsInBattle
        {
            get
            {
                return _isInBattle;
            }
            set
            {
                SetProperty(ref _isInBattle, value, nameof(IsInBattle));
            }
        }

        /// <summary>
        /// Bindable reference to another MmoItemViewModel; nothing in this class assigns it.
        /// </summary>
        private MmoItemViewModel _viewModel;

        public MmoItemViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                SetProperty(ref _viewModel, value, nameof(ViewModel));
            }
        }

        private bool _hideAll;

        public bool HideAll
        {
            get
            {
                return _hideAll;
            }
            set
            {
                SetProperty(ref _hideAll, value, nameof(HideAll));
            }
        }

        /// <summary>
        /// Sets HideAll for bindings and, when a binder is attached, also deactivates its
        /// GameObject; with no binder only the flag changes.
        /// </summary>
        public void Hide()
        {
            HideAll = true;
            if (MyBinder != null)
            {
                MyBinder.gameObject.SetActive(false);
            }
        }

        public void Show()
        {
            HideAll = false;
            if (MyBinder != null)
            {
                MyBinder.gameObject.SetActive(true);
            }
        }
        #endregion
        #region 命令
        /// <summary>
        /// Bindable command slot that this class exposes but never sets.
        /// </summary>
        private ICommand _onReachedTargetCommand;

        public ICommand OnReachedTargetCommand
        {
            get
            {
                return _onReachedTargetCommand;
            }
            set
            {
                SetProperty(ref _onReachedTargetCommand, value, nameof(OnReachedTargetCommand));
            }
        }
        #endregion
    }
}
