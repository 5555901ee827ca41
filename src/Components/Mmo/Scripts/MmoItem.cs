/*
 * Drives one map or battle unit: it moves the unit with a path-following component, keeps name,
 * title and head-message labels (and, after BattleInit, HP and MP bars) placed over it on screen,
 * and shows or destroys those overlays along with the unit. Awake adds the mover and smoother,
 * builds the three text sets and reads the canvas; BattleInit later adds the two bar sets. Label
 * text and bar fill are written straight into the UI when the widget exists, and otherwise kept as
 * a default value. Follow mode is shared state: while it is on, Update retargets the mover every
 * frame and SetDestination does nothing.
 */
using DG.Tweening;
using Hope.Common.Code;
using Hope.Common.Model;
using MongoDB.Bson;
using UnityEngine;
using UnityEngine.UI;

using Components.Player.Scripts;
using Pathfinding;

namespace Components.Mmo.Scripts
{
    /// <summary>
    /// A MonoBehaviour on the unit's root object; Model must point to the child that carries the
    /// Animator and UnitAnimation3DController.
    /// </summary>
    public class MmoItem : MonoBehaviour
    {
        public Animator animator;
        public UnitAnimation3DController AnimationController;
        public GameObject Model;
        public ObjectId Id;
        public MmoTypeCode MmoType;
        public string Name1;
        public string Name2;
        public GameObject BarTemplate;
        public GameObject TextTemplate;
        public Color NameColor1 = Color.yellow;
        public Color NameColor2 = Color.red;
        public Color NeadColor1 = Color.red;

        /// <summary>
        /// Local offsets given to each text set and bar set; the positive z values sit above the
        /// unit, and the negative ones sit below it for name and title.
        /// </summary>
        Vector3 NamePosition = new Vector3(0, 0.1f, -1.5f);
        Vector3 TitlePosition = new Vector3(0, 0.1f, -0.8f);
        Vector3 HeadPosition = new Vector3(0, 0.1f, 2f);
        Vector3 HpBarPosition = new Vector3(0, 0.1f, 2.25f);
        Vector3 MpBarPosition = new Vector3(0, 0.1f, 2f);
        TextSet _nameTextSet;
        TextSet _titleTextSet;
        TextSet _headTextSet;
        BarSet _hpBarSet;
        BarSet _mpBarSet;


        Canvas _nameCanvas;
        RectTransform _canvasRect;
        CanvasScaler _canvasScaler;

        /// <summary>
        /// Set only by BattleInit; LateUpdate positions the bars only when these are true, because
        /// the bar sets are null before then.
        /// </summary>
        bool _showHp;
        bool _showMp;
        public bool IsHero;

        /// <summary>
        /// Added in Awake rather than taken from the prefab, so every MmoItem gets its own mover
        /// with speed 3 and rotation turned off.
        /// </summary>
        public MmoPath mmoPath;
        Seeker seeker;
        /// <summary>
        /// When true, SetDestination returns at once and Update sets the mover's destination to
        /// followTarget's position every frame.
        /// </summary>
        public bool isFollowUp = false;
        public Transform followTarget;
        /// <summary>
        /// The battle slot passed to BattleInit; it keeps its default until that call.
        /// </summary>
        public BattleUnitOrder UnitPosition { get; private set; }

        /// <summary>
        /// 尝试碰撞
        /// </summary>
        /// <param name="collision"></param>
        void OnTriggerEnter2D(Collider2D collision)
        {
            Debug.Log("OnTriggerEnter:"+ collision.transform.name);
        }
        void OnCollisionEnter2D(Collision2D collision)
        {
            Debug.Log("OnCollisionEnter2D:" + collision.transform.name);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Awake()
        {
            // Model must be assigned before Awake runs, or these GetComponent calls throw.
            animator = Model.GetComponent<Animator>();
            AnimationController = Model.GetComponent<UnitAnimation3DController>();
            mmoPath = gameObject.AddComponent<MmoPath>();
            // The smoothing modifier works on paths that the Seeker returns, so it is added next
            // to the Seeker that StartPath uses below.
            gameObject.AddComponent<SimpleSmoothModifier>();
            mmoPath.speed = 3;
            //是否转专
            mmoPath.enableRotation = false;
            mmoPath = GetComponent<MmoPath>();

            // Seeker is not added here, so it must already be on this GameObject, or
            // SetDestination fails.
            seeker = GetComponent<Seeker>();

            // Runs before the text sets are built; it only reads components from _nameCanvas when
            // that field is already set.
            CreateCanvas();
            _nameTextSet = new TextSet("name", NamePosition);
            _titleTextSet = new TextSet("title", TitlePosition);
            _headTextSet = new TextSet("head", HeadPosition);
        }
        public void Start()
        {
            // Start runs after Awake and OnEnable, so the text sets exist; until their Text
            // widgets are set, the object name and title go into DefaultValue.
            SetupBattleMmoItem(gameObject.name, "称谓");
        }

        /// <summary>
        /// 让物体朝特定方向移动
        /// </summary>
        /// <param name="targetPosition"></param>
        public void SetDestination(Vector targetPosition)
        {
            // Follow mode owns the destination; a manual move during it is dropped and no move
            // request goes to the network.
            if (isFollowUp)
            {
                return;
            }
            // The path starts from Model's position, not the root transform, and the target is
            // converted to a Vector2 for the 2D graph.
            var path = seeker.StartPath(Model.transform.position, VectorConverter.VectorToVector2(targetPosition));
            // Blocks the main thread until the path is computed, so the mover is unstopped and the
            // server told only after a path exists.
            path.BlockUntilCalculated();
            mmoPath.isStopped = false;
            // The server receives the original target and not the computed path.
            NetworkFactory.SendOperation(OperationCode.StartMoveRequest, new object[] { targetPosition });
        }
        /// <summary>
        /// 开始跟随
        /// </summary>
        /// <param name="target"></param>
        public void StartFollowUp(Transform target)
        {
            // Update then steers the path toward the target each frame.
            isFollowUp = true;
            followTarget = target;
        }
        /// <summary>
        /// 停止跟随
        /// </summary>
        public void StopFollowUp()
        {
            isFollowUp = false;
            followTarget = null;

           // Clearing followTarget alone would leave the last destination in place; this
           // all-infinite value replaces it so Update, now out of follow mode, cannot restore it.
           mmoPath.destination = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        }



        public void Teleport(Vector3 position)
        {
            mmoPath.Teleport(position, true);
        }
        void Update()
        {
            // If the followed object is destroyed, Unity's null check fails and the destination
            // freezes, but isFollowUp stays true until StopFollowUp, so SetDestination keeps
            // returning early.
            if (isFollowUp)
            {
                if (followTarget != null)
                {
                    if (mmoPath != null)
                    {
                        mmoPath.destination = followTarget.position;
                    }
                }
            }
        }
        public void OnDestroy()
        {
            // The text sets always exist after Awake, but the bar sets only after BattleInit, so
            // only the bars need the extra null check.
            if (_nameTextSet.Text != null)
            {
                Destroy(_nameTextSet.Text.gameObject);
            }
            if (_titleTextSet.Text != null)
            {
                Destroy(_titleTextSet.Text.gameObject);
            }
            if (_headTextSet.Text != null)
            {
                Destroy(_headTextSet.Text.gameObject);
            }
            if (_hpBarSet != null)
            {
                if (_hpBarSet.Bar != null)
                {
                    Destroy(_hpBarSet.Bar.gameObject);
                }
            }
            if (_mpBarSet != null)
            {
                if (_mpBarSet.Bar != null)
                {
                    Destroy(_mpBarSet.Bar.gameObject);
                }
            }

        }
        public void OnDisable()
        {
            // Hides each overlay that has been created, so labels and bars don't stay on screen
            // while the unit is inactive; OnEnable shows them again the same way.
            bool active = false;
            if (_nameTextSet.Text != null)
            {
                _nameTextSet.Text.gameObject.SetActive(active);
            }
            if (_titleTextSet.Text != null)
            {
                _titleTextSet.Text.gameObject.SetActive(active);
            }
            if (_headTextSet.Text != null)
            {
                _headTextSet.Text.gameObject.SetActive(active);
            }

            if (_hpBarSet != null)
            {
                if (_hpBarSet.Bar != null)
                {
                    _hpBarSet.Bar.gameObject.SetActive(active);
                }
            }
            if (_mpBarSet != null)
            {
                if (_mpBarSet.Bar != null)
                {
                    _mpBarSet.Bar.gameObject.SetActive(active);
                }
            }
        }
        public void OnEnable()
        {
            bool active = true;
            if (_nameTextSet.Text != null)
            {
                _nameTextSet.Text.gameObject.SetActive(active);
            }
            if (_titleTextSet.Text != null)
            {
                _titleTextSet.Text.gameObject.SetActive(active);
            }
            if (_headTextSet.Text != null)
            {
                _headTextSet.Text.gameObject.SetActive(active);
            }

            if (_hpBarSet != null)
            {
                if (_hpBarSet.Bar != null)
                {
                    _hpBarSet.Bar.gameObject.SetActive(active);
                }
            }
            if (_mpBarSet != null)
            {
                if (_mpBarSet.Bar != null)
                {
                    _mpBarSet.Bar.gameObject.SetActive(active);
                }
            }
        }

        public void Init(string playerName, string playerTitle)
        {
            // Same as SetupBattleMmoItem; the name and title go into the Text widgets or into
            // DefaultValue.
            SetupBattleMmoItem(playerName, playerTitle);
        }

        int _hp;
        int _hpMax;
        int _mp;
        int _mpMax;

        /// <summary>
        /// 玩家战斗初始化，带血条
        /// </summary>
        /// <param name="battleUnitPosition"></param>
        /// <param name="hp"></param>
        /// <param name="hpMax"></param>
        /// <param name="mp"></param>
        /// <param name="mpMax"></param>
        public void BattleInit(BattleUnitOrder battleUnitPosition, int hp, int hpMax, int mp, int mpMax)
        {
            UnitPosition = battleUnitPosition;
            _showHp = true;
            _showMp = true;

            _hp = hp;
            _hpMax = hpMax;
            _mp = mp;
            _mpMax = mpMax;
            // New bar sets have no Bar widget, so SetHpBar and SetMpBar below store the fill ratio
            // in DefaulValue.
            _hpBarSet = new BarSet("hp", HpBarPosition, Color.red);
            _mpBarSet = new BarSet("mp", MpBarPosition, Color.blue);
            // _hp already equals hp here, so the returned gain is 0; with hp 50 and hpMax 200 the
            // stored fill is 0.25.
            SetHpBar(_hp);
            SetMpBar(_mp);
        }
        /// <summary>
        /// 设置MMO物体信息【地图上】
        /// </summary>
        /// <param name="name"></param>
        /// <param name="title"></param>
        public void SetupMapMmoItem(string name, string title = "")
        {
            if (_nameTextSet.Text == null)
            {
                // When the Texts are not yet created, the values are stored as DefaultValue for
                // later.
                _nameTextSet.DefaultValue = name;
                _titleTextSet.DefaultValue = title;
                return;
            }
            _nameTextSet.Text.text = name;
            _titleTextSet.Text.text = title;
        }
        /// <summary>
        /// 设置MMO物体信息【战斗中】
        /// </summary>
        /// <param name="name"></param>
        /// <param name="title"></param>
        public void SetupBattleMmoItem(string name, string title = "")
        {
            if (_nameTextSet.Text == null)
            {
                _nameTextSet.DefaultValue = name;
                _titleTextSet.DefaultValue = title;
                return;
            }
            _nameTextSet.Text.text = name;
            _titleTextSet.Text.text = title;
        }
        /// <summary>
        /// 设置血条并返回增加血量
        /// </summary>
        /// <param name="hp"></param>
        /// <returns></returns>
        public int SetHpBar(int hp)
        {
            // Returns the change from the previous HP: from 80 to 65 it returns -15, and with
            // _hpMax 100 the fill becomes 0.65. BattleInit must have run, because _hpBarSet is
            // used without a null check; with _hpMax 0 the float division gives infinity or NaN
            // rather than throwing.
            int addHp = hp - _hp;
            _hp = hp;
            float v = (float)hp / (float)_hpMax;
            if (_hpBarSet.Bar == null)
            {
                _hpBarSet.DefaulValue = v;
                return addHp;
            }
            _hpBarSet.Bar.SetValue(v);
            return addHp;
        }
        public void SetMpBar(int mp)
        {
            // Before BattleInit, _mpMax is 0, so a call returns here and never reaches the null
            // _mpBarSet; _mp is also left unchanged.
            if (_mpMax <= 0)
            {
                return;
            }
            _mp = mp;
            float v = (float)mp / (float)_mpMax;
            if (_mpBarSet.Bar == null)
            {
                _mpBarSet.DefaulValue = v;
                return;
            }
            _mpBarSet.Bar.SetValue(v);
        }
        /// <summary>
        /// 设置冒泡{聊天，表情}
        /// </summary>
        /// <param name="content"></param>
        /// <param name="second"></param>
        public void SetHeadMessagePop(string content, float second = 2f)
        {
            // Needs the head Text widget to exist; the text set is created in Awake, but its Text
            // is not.
            _headTextSet.Text.text = content;
            // A zero-length fade makes the text fully opaque at once, and the next tween fades it
            // to transparent over the given seconds, 2 by default.
            _headTextSet.Text.DOFade(1, 0);
            _headTextSet.Text.DOFade(0, second);
        }

        void CreateCanvas()
        {
            // With no canvas set, _canvasRect stays null, and UpdateTextSet and UpdateBarSet would
            // throw for any set marked Active.
            if (_nameCanvas == null)
                return;
            _canvasScaler = _nameCanvas.GetComponent<CanvasScaler>();
            _canvasRect = _nameCanvas.GetComponent<RectTransform>();
        }
        public void LateUpdate()
        {
            // LateUpdate runs after every Update, so the labels follow the position the unit
            // reached this frame.
            UpdateTextSet(_nameTextSet);
            UpdateTextSet(_titleTextSet);
            UpdateTextSet(_headTextSet);

            if (_showHp)
                UpdateBarSet(_hpBarSet);
            if (_showMp)
                UpdateBarSet(_mpBarSet);
        }
        void UpdateTextSet(TextSet textSet)
        {
            if (textSet.Active)
            {
                // Projects the slot's world position to screen pixels and divides by the canvas
                // scale to get canvas units; screen x 960 on a canvas scaled 0.5 becomes 1920.
                var worldPosition = Camera.main.WorldToScreenPoint(textSet.Slot.transform.position);
                worldPosition.x = worldPosition.x / _canvasRect.localScale.x;
                worldPosition.y = worldPosition.y / _canvasRect.localScale.y;
                worldPosition.z = worldPosition.z / _canvasRect.localScale.z;

                // Rounds to two decimals, so 123.456 becomes 123.46.
                worldPosition.x = Mathf.Round(worldPosition.x * 100f) / 100f;
                worldPosition.y = Mathf.Round(worldPosition.y * 100f) / 100f;
                worldPosition.z = Mathf.Round(worldPosition.z * 100f) / 100f;
                // anchoredPosition is a Vector2, so only x and y of the result are used.
                textSet.RectTransform.anchoredPosition = worldPosition;

                var v = textSet.RectTransform.position;
                // The label's world z is then forced to 100, whatever the projection gave.
                v.z = 100;
                textSet.RectTransform.position = v;
            }
        }
        void UpdateBarSet(BarSet barSet)
        {
            if (barSet.Active)
            {
                // Same projection and rounding as UpdateTextSet, but the bar keeps the z that its
                // anchored position gives it.
                var worldPosition = Camera.main.WorldToScreenPoint(barSet.Slot.transform.position);
                worldPosition.x = worldPosition.x / _canvasRect.localScale.x;
                worldPosition.y = worldPosition.y / _canvasRect.localScale.y;
                worldPosition.z = worldPosition.z / _canvasRect.localScale.z;

                worldPosition.x = Mathf.Round(worldPosition.x * 100f) / 100f;
                worldPosition.y = Mathf.Round(worldPosition.y * 100f) / 100f;
                worldPosition.z = Mathf.Round(worldPosition.z * 100f) / 100f;
                barSet.RectTransform.anchoredPosition = worldPosition;
            }
        }

        /// <summary>
        /// State for one overhead label: Slot is the object whose position is projected,
        /// LocalPosition its offset, and DefaultValue the text held until the Text widget exists.
        /// Only sets with Active true are positioned.
        /// </summary>
        class TextSet
        {
            public GameObject Slot;
            public Vector3 LocalPosition;
            public string SlotName;
            public Text Text;
            public RectTransform RectTransform;
            public bool Active;
            public string AddressName;
            public string DefaultValue;

            public TextSet(string slotName, Vector3 position)
            {
                SlotName = slotName;
                LocalPosition = position;
            }
        }

        /// <summary>
        /// Same as TextSet, but for a health bar, with a color; DefaulValue holds the fill ratio
        /// until Bar exists.
        /// </summary>
        class BarSet
        {
            public GameObject Slot;
            public Vector3 LocalPosition;
            public string SlotName;
            public RectTransform RectTransform;
            public bool Active;
            public string AddressName;
            public Color Color;
            public BattleHealthBar Bar;
            public float DefaulValue;

            public BarSet(string slotName, Vector3 position, Color color)
            {
                SlotName = slotName;
                LocalPosition = position;
                Color = color;
            }
        }
    }
}
