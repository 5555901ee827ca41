/*
 * Connects server fight events to the battle scene. Each Fight event is re-sent as a typed message
 * by its FightEventCode. On battle start the handler records the read-only flag, then after a 0.5
 * s delay positions the camera, stores the hero camp and unit snapshots, seats one view model per
 * snapshot and requests the fight videos. The video that comes back is handed with the filled unit
 * list to BattleGround.Play, and battle end clears the list and hides the background. BattleInfo
 * holds a bindable round number and timer.
 */
using Assets.Scripts.视图;
using Com.LuisPedroFonseca.ProCamera2D;
using Doozy.Engine;
using Doozy.Engine.Nody;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Components.Battle.Scripts
{
    /// <summary>
    /// 战斗管理器
    /// </summary>
    public class BattleManager : BindableMonoBehaviour
    {

        /// <summary>
        /// Assigned in Awake, so it points at the most recently awakened BattleManager.
        /// </summary>
        public static BattleManager Instance;

        /// <summary>
        /// Filled by AddBattleUnit and cleared on both start and stop; shouts and ground clicks
        /// find units through it, and OnBattleVideo passes it to BattleGround.Play.
        /// </summary>
        public ObservableList<BattleItemViewModel> BattleItemViewModelList { get; } = new ObservableList<BattleItemViewModel>();

        public Transform CombatUnitContainer;

        /// <summary>
        /// Facing for units not in HeroCamp; AddBattleUnit adds the model's RotationFix to it.
        /// </summary>
        public float leftAngle = 135;

        /// <summary>
        /// Facing for HeroCamp units; for example, 315 plus a RotationFix of 10 gives an Angle of
        /// 325.
        /// </summary>
        public float rightAngle = 315;

        //战斗控制台的Id
        public ObjectId Id;
        //战斗是否处于激活状态
        public static bool IsBattleActive;

        public BattleState State = new BattleState();
        /// <summary>
        /// 当前的行为类型
        /// </summary>
        BattleClientBehaviorTypeCode _battleActionType = BattleClientBehaviorTypeCode.None;
        /// <summary>
        /// Set only in Test, after the start delay; AddBattleUnit compares each snapshot's camp
        /// against it to choose the friendly or enemy side.
        /// </summary>
        public static BattleCamp HeroCamp;
        //本场战斗参战顺序实况快照
        public List<BattleClientUnitSnapshot> Snapshots;
        //是否为断线重连，断线重连为true，
        public static bool Readonly = false;
        private BattleUnitId _battleActionTargetId;
        private object _battleActionFunctionId;
        public GameObject BattleBackground;
        public GraphController _Graph;
        private void OnEnable()
        {
            // These message listeners exist only while the component is enabled, but the Fight
            // network listener is added in Start and removed in OnDestroy, so it keeps re-sending
            // messages while the component is disabled.
            Message.AddListener<BattleStartMessage>(OnBattleStart);
            Message.AddListener<BattleEndMessage>(OnBattleEnd);
            Message.AddListener<BattleVideoEvent>(OnBattleVideo);
            NetworkFactory.AddSubEventListener(SubEventCode.JpMmoMessage战斗喊话, OnMmo_战斗喊话);
        }
        void OnDisable()
        {
            Message.RemoveListener<BattleStartMessage>(OnBattleStart);
            Message.RemoveListener<BattleEndMessage>(OnBattleEnd);
            Message.RemoveListener<BattleVideoEvent>(OnBattleVideo);
            NetworkFactory.RemoveSubEventListener(SubEventCode.JpMmoMessage战斗喊话, OnMmo_战斗喊话);
        }
        void Awake()
        {
            Instance = this;
        }
        public void Start()
        {
            BindingHelper.AddSource(GetType().Name, this);
            NetworkFactory.AddEventListener(EventCode.Fight, OnFightEvent);
            PlayerInputController.OnClickGroundAction += OnClickGroundTarget;
        }

        void OnDestroy()
        {
            NetworkFactory.RemoveEventListener(EventCode.Fight, OnFightEvent);
            PlayerInputController.OnClickGroundAction -= OnClickGroundTarget;
        }

        void OnFightEvent(EventData eventData)
        {
            // Only the six codes tested below produce a message; any other code is ignored.
            GameUtils.TryReadDic(eventData.Parameters, (byte)ParameterCode.FightEventCode, out FightEventCode fightEventCode);
            if (fightEventCode == FightEventCode.BattleStart)
            {
                BattleStartMessage.Trigger(eventData.Parameters);
            }
            else if (fightEventCode == FightEventCode.BattleEnd)
            {
                BattleEndMessage.Trigger(eventData.Parameters);
            }
            else if (fightEventCode == FightEventCode.BattleRoundStageEvent)
            {
                BattleRoundStageEvent.Trigger(eventData.Parameters);
            }
            else if (fightEventCode == FightEventCode.BattleInputStageEvent)
            {
                BattleInputStageEvent.Trigger(eventData.Parameters);
            }
            else if (fightEventCode == FightEventCode.BattleCursorEvent)
            {
                // BattleCursorEvent is republished as BattleUnitsEvent, not as a cursor message.
                BattleUnitsEvent.Trigger(eventData.Parameters);
            }
            else if (fightEventCode == FightEventCode.BattleVideoEvent)
            {
                BattleVideoEvent.Trigger(eventData.Parameters);
            }
        }
        void OnMmo_战斗喊话(EventData response)
        {
            GameUtils.TryReadDic(response.Parameters, (int)ParameterCode.UnitId, out BattleUnitId unitId);
            GameUtils.TryReadDic(response.Parameters, (int)ParameterCode.Message, out string @string);
            // If no unit has the sender's BattleUnitId, the null-conditional call makes the shout
            // a no-op.
            BattleItemViewModelList.FirstOrDefault(p => p.BattleUnitId == unitId)
                                  ?.SayUserMessage(@string, Color.white);
        }
        /// <summary>
        /// 收到战斗开始信号
        /// </summary>
        /// <param name="obj"></param>
        void OnBattleStart(BattleStartMessage obj)
        {
            // Stored first so that OnClickGroundTarget ignores clicks for the whole battle when
            // the start message is read-only.
            Readonly = obj.Readonly;
            IsBattleActive = true;
            Doozy.Engine.GameEventMessage.SendEvent("战斗开始");

            // Init runs now and again in Test after the delay.
            BattlePosition.Instance.Init();
            StartCoroutine(Test(obj));
        }
        IEnumerator Test(BattleStartMessage obj)
        {
            yield return new WaitForSeconds(0.5f);
            // StopBattle may run during the 0.5 s wait; the setup is then abandoned and no units
            // or camera changes are applied.
            if (!IsBattleActive)
            {
                yield break;
            }
            BattlePosition.Instance.Init();
            ProCamera2D BattleCamera = Camera.main.GetComponent<ProCamera2D>();
            BattleBackground.SetActive(true);
            // Centres the battle camera on the player's hero binder before units are seated.
            Vector3 cameraPosition = HeroManager.Instance.ViewModel.MyBinder.transform.position;
            BattleCamera.MoveCameraInstantlyToPosition(cameraPosition);

            HeroCamp = obj.Camp;

            if (IsBattleActive)
            {
                Snapshots = obj.Snapshots;
                Debug.LogFormat("共{0}个战斗单位", Snapshots.Count);
                // Cleared before loading so units from an earlier battle do not remain in the
                // list.
                BattleItemViewModelList.Clear();
                StartCoroutine(LoadAllUnitAsync());
            }
        }
        void OnBattleEnd(BattleEndMessage obj)
        {
            StopBattle();
        }
        public void StopBattle()
        {
            Doozy.Engine.GameEventMessage.SendEvent("战斗结束");
            BattleBackground.SetActive(false);
            // Stops BattleGround's running coroutines so playback of the video ends with the
            // battle.
            BattleGround.Instance.StopAllCoroutines();
            IsBattleActive = false;
            BattleItemViewModelList.Clear();
            // Resets the flag on 战斗界面 so that its state matches IsBattleActive being false.
            战斗界面.Instance.BattleStarted = false;
            Debug.LogFormat("战斗结束了");
        }
        IEnumerator LoadAllUnitAsync()
        {
            //等待界面动画完毕
            yield return new WaitForSeconds(0.0f);
            // Units are added in snapshot order. Videos are requested only afterwards, so the
            // BattleVideoEvent reply is played against a complete list.
            foreach (var snapshot in Snapshots)
            {
                AddBattleUnit(snapshot);
            }
            NetworkFactory.SendOperation(OperationCode.GetFightVideos);
        }
        /// <summary>
        /// 删除战斗单位
        /// </summary>
        public void RemoveBattleUnit(BattleItemViewModel vm, float delay)
        {
            // A zero or negative delay removes the unit at once; otherwise removal waits in a
            // coroutine.
            if (delay <= 0)
            {
                BattleItemViewModelList.Remove(vm);
            }
            else
            {
                StartCoroutine(DelayRemoveBattleUnit(vm, delay));
            }
        }
        IEnumerator DelayRemoveBattleUnit(BattleItemViewModel vm, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The list may have been cleared or the unit already removed during the wait, so it is
            // checked before removing.
            if (BattleItemViewModelList.Contains(vm))
            {
                BattleItemViewModelList.Remove(vm);
            }
        }
        /// <summary>
        /// 动态增加战斗单位
        /// </summary>
        public void AddBattleUnit(BattleClientUnitSnapshot snapshot)
        {
            //判断出适合的坑
            CombatSeat CombatSeat;
            // The seat is matched on screen side (友方 for HeroCamp units, 敌方 for others) plus the
            // snapshot's Row and Order.
            if (snapshot.Id.Camp == HeroCamp)
            {
                CombatSeat = BattlePosition.Instance.Seats.FirstOrDefault(
                    p => p.ScreenCamp == BattleScreenCamp.友方 && p.Row == snapshot.Id.Row && p.Order == snapshot.Id.Order);
            }
            else
            {
                CombatSeat = BattlePosition.Instance.Seats.FirstOrDefault(
                    p => p.ScreenCamp == BattleScreenCamp.敌方 && p.Row == snapshot.Id.Row && p.Order == snapshot.Id.Order);
            }
            // The seat is flagged unloaded while its view model is built. If the model meta lookup
            // below fails, the method returns and the flag stays false.
            CombatSeat.IsModelLoaded = false;
            var modelObject = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == snapshot.ModelTypeId);
            if (modelObject == null)
            {
                Debug.LogErrorFormat("未找到模型Meta: {0}", snapshot.ModelTypeId.ToString());
                return;
            }
            // The view model copies health, mana, name, buffs and star from the snapshot and
            // starts at the seat's OriginalPosition.
            var battleItemViewModel = new BattleItemViewModel(snapshot.Id, modelObject.Id, snapshot.HpMax, snapshot.MpMax)
            {
                MmoName = snapshot.Name,
                Hp = snapshot.Hp,
                Mp = snapshot.Mp,
                Seat = CombatSeat,
                Buffs = snapshot.Buffs,
                TeleportPosition = CombatSeat.OriginalPosition,
                Star = snapshot.Star,
            };

            //检查模型是生成在左还是右
            if (snapshot.Id.Camp == HeroCamp)
            {
                battleItemViewModel.Angle = rightAngle + modelObject.RotationFix;
            }
            else
            {
                battleItemViewModel.Angle = leftAngle + modelObject.RotationFix;
            }

            // Adding to the observable list lets bound views react to the new unit before the seat
            // is marked loaded.
            BattleItemViewModelList.Add(battleItemViewModel);
            //紧接着座次创建战斗单位

            CombatSeat.IsModelLoaded = true;
        }
        void OnBattleVideo(BattleVideoEvent obj)
        {
            // Videos arriving after StopBattle are dropped.
            if (!IsBattleActive)
            {
                return;
            }
            // The graph is moved to the "战斗状态" node before playback starts.
            _Graph.GoToNodeByName("战斗状态");
            Debug.LogFormat("... 收到了录像 {0}", obj.Video.Count);
            BattleGround.Play(BattleItemViewModelList, obj.Video, obj.ReadOnlyVideo);
        }
        void SetVideoDone()
        {
            Debug.LogFormat("... set video done");
            // Tells the server, through SetFightVideoDone, that video playback has finished.
            NetworkFactory.SendOperation(OperationCode.SetFightVideoDone);
        }

        void OnClickGroundTarget(Vector3 p, List<GameObject> targets)
        {
            // Read-only battles take no target input.
            if (Readonly)
            {
                return;
            }
            foreach (GameObject target in targets)
            {
                // The first clicked object carrying a BattleItemBinder decides the target, and its
                // seat is passed to 战斗界面; later objects in the list are ignored.
                var BattleItemBinder = target.GetComponent<BattleItemBinder>();
                if (BattleItemBinder != null)
                {

                    战斗界面.Instance.OnClickTarget(BattleItemBinder.ViewModel.Seat);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Round and Timer raise change notifications through SetProperty so that bound views update;
    /// Timer is a byte, so it holds 0 to 255.
    /// </summary>
    public class BattleInfo : BindableObject
    {
        int _round = 0;
        byte _timer = 0;
        public int Round
        {
            get => _round;
            set => base.SetProperty(ref _round, value);
        }

        public byte Timer
        {
            get => _timer;
            set => base.SetProperty(ref _timer, value);
        }
    }
}
