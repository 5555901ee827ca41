/*
 * Drives the local player's hero on the map. When the server sends the controller sub-event, it
 * builds the hero view model through MmoManager, moves the hero and camera there, and sends
 * ClientReady once. Each frame it checks path arrival, reports whole-unit position changes and
 * loads map clips around the hero. Ground clicks, minimap NPC clicks and server destination events
 * all end in SetPositionByClient, which moves toward a point with an optional target mmo. Reaching
 * a target sends a teleport request, and the Teleport coroutine rebuilds clips and camera bounds
 * for the new map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Other.Components.Map.Scripts;
using Assets.Scripts;
using Assets.Scripts.视图;
using Components.Mmo.Scripts;
using Com.LuisPedroFonseca.ProCamera2D;
using Doozy.Engine;
using ExitGames.Client.Photon;
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;
using Peppermint.DataBinding;

/// <summary>
/// Awake stores the instance in Instance; static members such as HasMoveControl and OnSetTargetMap
/// dereference it, so they need the component to have awoken first.
/// </summary>
public class HeroManager : BindableMonoBehaviour
{
    public static HeroManager Instance;

    public Com.LuisPedroFonseca.ProCamera2D.ProCamera2D ProCamera2D;

    /// <summary>
    /// Null until the controller sub-event is handled; Update, SendPosition and the battle handlers
    /// return or skip while it is null.
    /// </summary>
    public MmoItemViewModel ViewModel { get; set; }

    /// <summary>
    /// Together with _characterLastPositionY, this holds the last rounded position sent through
    /// OnHeroPositionChanged; both start at 0.
    /// </summary>
    private int _characterLastPositionX;



    private int _characterLastPositionY;

    private bool _hasTarget;
    /// <summary>
    /// Position last sent by SendPosition; it starts at the origin.
    /// </summary>
    private Vector3 _lastPosition;
    /// <summary>
    /// False from the start of Teleport until its clips and camera are set up.
    /// </summary>
    public bool isLevelReady = false;

    public static ObjectId Id;
    public static ObjectId FactionId;
    public static int PlayerId;
    public static int ServerId;
    public static string HeroName;
    public static CharacterObject CharacterMeta;
    /// <summary>
    /// Mmo whose movement this client drives; HasMoveControl is true only when it equals Id.
    /// </summary>
    public static ObjectId ControllerId;

    public static bool IsFirstLoadFinished;
    /// <summary>
    /// Static, so SetupCamera sends OperationEventCode.ClientReady only on the first camera setup
    /// in the process.
    /// </summary>
    public static bool ClientReady = false;
    
    /// <summary>
    /// 正在传送的时候会为true
    /// </summary>
    public static bool IsTeleporting;

    /// <summary>
    /// Raised from Update with the hero position rounded to whole units, when X or Y differs by at
    /// least one from the last raised value.
    /// </summary>
    public static event Action<Vector> OnHeroPositionChanged;

    /// <summary>
    /// Target chosen by the last SetPositionByClient call; ObjectId.Empty means a plain move, and
    /// OnHeroReachedTarget sends a teleport request only when it is set.
    /// </summary>
    public static ObjectId TargetMmoId;
    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Arrival radius: a moving path with remaining distance at or below 0.1 stops, and a click
    /// within 0.1 of the hero counts as already reached.
    /// </summary>
    float triggerDistance = 0.1f;
    /// <summary>
    /// Subscribes battle, input, minimap and network handlers that OnDestroy removes again, and
    /// starts the endless SendPosition loop.
    /// </summary>
    private void Start()
    {
        Message.AddListener<BattleStartMessage>(OnMMEvent);
        Message.AddListener<BattleEndMessage>(OnMMEvent);
        
       StartCoroutine(SendPosition());

        PlayerInputController.OnClickGroundAction += OnPointerClickGround;
        MiniMapNpcItem.OnClick += OnClickMiniMapNpc;
        
        NetworkFactory.AddEventListener(EventCode.HeroSetDestination, OnSetDestination);
        NetworkFactory.AddEventListener(EventCode.HeroSetTargetMap, OnSetTargetMap);
        NetworkFactory.AddSubEventListener(SubEventCode.MmoSetControllerId , Mmo_设置主控);
    }

    private void OnDestroy()
    {
        NetworkFactory.RemoveEventListener(EventCode.HeroSetDestination, OnSetDestination);
        NetworkFactory.RemoveEventListener(EventCode.HeroSetTargetMap, OnSetTargetMap);
        Message.RemoveListener<BattleStartMessage>(OnMMEvent);
        Message.RemoveListener<BattleEndMessage>(OnMMEvent);
        PlayerInputController.OnClickGroundAction -= OnPointerClickGround;
        MiniMapNpcItem.OnClick -= OnClickMiniMapNpc;
        NetworkFactory.RemoveSubEventListener(SubEventCode.MmoSetControllerId , Mmo_设置主控);
    }

    /// <summary>
    /// Waits to the end of the frame, then enables the footer trigger and makes the hero the only
    /// camera target. It snaps the camera to the hero and, on first use only, sends ClientReady
    /// after half a second.
    /// </summary>
    public IEnumerator SetupCamera(Vector3 targetPosition)
    {
        yield return new WaitForEndOfFrame();
        
        ViewModel.MyBinder.ModelBox.FooterTrigger.CanTriggerEnter2D = true;
        
        ProCamera2D.RemoveAllCameraTargets(0);
        ProCamera2D.AddCameraTarget(ViewModel.MyBinder.transform);
        ProCamera2D.MoveCameraInstantlyToPosition( targetPosition);
        ProCamera2D.Reset(true,true,true);
        
        if (!ClientReady)
        {
            ClientReady = true;
            yield return new WaitForSeconds(0.5f);
            NetworkFactory.SendOperationEvent(OperationEventCode.ClientReady);
        }
    }

    /// <summary>
    /// Moves the hero by setting TeleportPosition and snaps the camera to the same point without
    /// easing.
    /// </summary>
    public void TeleportMain(Vector3 targetPosition)
    {
        Instance.ViewModel.TeleportPosition = targetPosition;
        ProCamera2D.MoveCameraInstantlyToPosition(targetPosition);
        ProCamera2D.Reset(true,true,true);
    }

    /// <summary>
    /// Parameter 4 is the spawn position and parameter 5 the controlled mmo id; when 5 is absent,
    /// the player's own Id becomes the controller. The view model is built from the whole parameter
    /// dictionary before the hero is moved and the camera is set up.
    /// </summary>
    void Mmo_设置主控(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 4, out Vector position);
        if (!GameUtils.TryReadDic(response.Parameters, 5, out ObjectId mmoId))
        {
            ControllerId = HeroManager.Id;
        }
        else
        {
            ControllerId = mmoId;
        }
        
        ViewModel = MmoManager.Instance.BatchAddMmo(response.Parameters);
        TeleportMain(position.VectorToVector2());
        StartCoroutine(SetupCamera(position.VectorToVector2()));
    }

    /// <summary>
    /// The ground-click and arrival handlers return early unless a view model exists, Id is set and
    /// this client controls the hero.
    /// </summary>
    public static bool HasMoveControl
    {
        get
        {
            if (Instance.ViewModel ==  null) return false;
            if (Id == ObjectId.Empty) return false;
            if (Id == ControllerId)
            {
                return true;
            }
            return false;
        }
    }
    
    void Update()
    {
        if (ViewModel == null)
        {
            return;
        }

        if (ViewModel.MyBinder == null)
        {
            return;
        }

        // Arrival is checked only while the path is moving; reaching triggerDistance stops it and
        // runs the arrival logic.
        if (!ViewModel.MyBinder.MmoPath.isStopped)
        {
            if (ViewModel.MyBinder.MmoPath.remainingDistance <= triggerDistance)
            {
                ViewModel.MyBinder.MmoPath.StopMove();
                OnHeroReachedTarget();
            }    
        }
       
        //触发position变化
        Vector point = ViewModel.MyBinder.transform.position.Vector2ToVector();
        // For example, (10.4, 5.6) rounds to (10, 6); moving on to (10.6, 5.6) gives (11, 6) and
        // raises the event, while drift that keeps the same rounded cell does not.
        int x = (int)Math.Round(point.X);
        int y = (int)Math.Round(point.Y);

        if( Math.Abs(x - (float)_characterLastPositionX) >=1 || Math.Abs(y - (float)_characterLastPositionY) >=1)
        {
            _characterLastPositionX = x;
            _characterLastPositionY = y;
            Vector v = new Vector(x,y); 
            OnHeroPositionChanged?.Invoke(v);
            
            // Each change starts its own clip-loading coroutine for the new cell.
            StartCoroutine(LoadClips(v));
        }
    }

    /// <summary>
    /// Unused clips are cleared and active ones shown only after MapManager.LoadClips has finished
    /// for the same position.
    /// </summary>
    private IEnumerator LoadClips(Vector v)
    {
        yield return StartCoroutine(MapManager.Instance.LoadClips(v));
        MapManager.Instance.ClearUnUsedClips(v);
        MapManager.Instance.ShowActiveClips();
    }

    /// <summary>
    /// For the controlling client, this halts the path and turns off searching and moving. With a
    /// TargetMmoId set, it sends ClientTakeTeleport for that id and triggers HeroPathReachedEvent.
    /// It then clears the target so the request goes out once.
    /// </summary>
    public void OnHeroReachedTarget()
    {
        if (ViewModel.MyBinder == null)
        {
            Debug.LogFormat("hero mmo path 未就绪");
            return;
        }

        if (!HasMoveControl) return;
        //终止移动
        ViewModel.MyBinder.MmoPath.isStopped = true;
        ViewModel.MyBinder.MmoPath.canSearch = false;
        ViewModel.MyBinder.MmoPath.canMove = false;

        if (TargetMmoId == ObjectId.Empty)
        {
            return;
        }
        Vector v = ViewModel.MyBinder.transform.position.Vector2ToVector();
        Debug.LogFormat("OnHeroReachedTarget {0},{1}",v, TargetMmoId);
        NetworkFactory.SendOperationEvent(OperationEventCode.ClientTakeTeleport , TargetMmoId);
        HeroPathReachedEvent.Trigger();
        _hasTarget = false;
        TargetMmoId = ObjectId.Empty;
    }

    /// <summary>
    /// Static entry that runs Teleport on the singleton; the network handler below calls it after
    /// checking the map id.
    /// </summary>
    public static void OnSetTargetMap(byte mapId, Vector position)
    {
        Instance.StartCoroutine(Instance.Teleport(mapId, position));
    }

    /// <summary>
    /// A call made while another teleport runs is ignored. Instance mmos are cleared when the
    /// destination map differs from the current one. Clips at the destination load before the hero
    /// is placed; then the clips are shown and pruned, and teleports are loaded.
    /// </summary>
    public IEnumerator Teleport(byte mapId, Vector position)
    {
        if (IsTeleporting)
        {
            yield break;
        }

        //如果传送前的地图和目标不一样就清理资源
        if (MapManager.Meta != null)
        {
            if (MapManager.Meta.Id != mapId)
            {
                MmoManager.Instance.ClearInstanceMmo();
            }
        }
        
        IsTeleporting = true;
        isLevelReady = false;

        // An unknown map id aborts and resets IsTeleporting, so later teleports are not blocked.
        MapObject map = MetaTable<MapObject>.ItemList.FirstOrDefault(p => p.Id == mapId);
        if (map == null)
        {
            Debug.LogErrorFormat("目标地图不存在:{0}",mapId);
            IsTeleporting = false;
            yield break;
        }
        
        Debug.LogFormat("start teleport to {0},{1},{2}",map.Name,position, IsTeleporting);
        
        yield return StartCoroutine(MapManager.Instance.LoadClips(position));

        ViewModel.TeleportPosition = position.VectorToVector2();

        // Camera bounds span from (0,0) to the map size; for example, a 100 by 60 map limits the
        // camera to x 0..100 and y 0..60.
        ProCamera2DNumericBoundaries boundaries = ProCamera2D.GetComponent<ProCamera2DNumericBoundaries>();
        boundaries.UseBottomBoundary = true;
        boundaries.UseTopBoundary = true;
        boundaries.UseLeftBoundary = true;
        boundaries.UseRightBoundary = true;
        boundaries.BottomBoundary = 0;
        boundaries.LeftBoundary = 0;
        boundaries.TopBoundary = map.Size.Y;
        boundaries.RightBoundary = map.Size.X;
        
        Vector3 zero = new Vector3(position.X, position.Y);
        ProCamera2D.MoveCameraInstantlyToPosition( zero);
        ProCamera2D.Reset(true,true,true);
        
        MapManager.Instance.ShowActiveClips();
        MapManager.Instance.ClearUnUsedClips(position);			
        MapManager.Instance.LoadTeleports();
        
        // Unused assets are unloaded and a garbage collection is forced after the level is marked
        // ready, freeing what the previous map held.
        isLevelReady = true;
        
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        
        IsTeleporting = false;
    }

    /// <summary>
    /// During battle, path movement is blocked and the hero and every mmo whose Leader is the hero
    /// are hidden.
    /// </summary>
    private void OnMMEvent(BattleStartMessage obj)
    {
        if (ViewModel == null) return;
        if (ViewModel.MyBinder != null)
        {
            ViewModel.MyBinder.MmoPath.canMove = false;
        }
        
        ViewModel.Hide();
        
        foreach (var item in MmoManager.Instance.MmoViewModelList.Where(p=>p.Leader == ViewModel).ToList())
        {
            item.Hide();
        }
    }
    
    /// <summary>
    /// Mirrors the battle-start handler: it restores movement and shows the hero and its followers
    /// again.
    /// </summary>
    private void OnMMEvent(BattleEndMessage obj)
    {
        if (ViewModel == null) return;
        if (ViewModel !=null && ViewModel.MyBinder != null)
        {
            ViewModel.MyBinder.MmoPath.canMove = true;
        }
        
        ViewModel.Show();
        foreach (var item in MmoManager.Instance.MmoViewModelList.Where(p => p.Leader == ViewModel).ToList())
        {
            item.Show();
        }
    }

    /// <summary>
    /// Kept so that 选定目标单位 can still walk to the clicked point after the player picks from
    /// 视图_选择点击目标.
    /// </summary>
    private Vector3 clickedGroundPosition;
    /// <summary>
    /// Collects clicked mmos, skipping skill, teleport and equip types and the hero itself. No hit
    /// selects ObjectId.Empty for a plain move, one hit selects it directly, and several open the
    /// chooser view with the list.
    /// </summary>
    public void OnPointerClickGround(Vector3 targetPosition , List<GameObject> objList)
    {
        if (!HasMoveControl) return;
        clickedGroundPosition = targetPosition;
        //avoid click self
        List<ObjectId> targetList = new List<ObjectId>();
        foreach (var gameObject in objList)
        {
            MmoItemBinder target = gameObject.gameObject.GetComponent<MmoItemBinder>();
            if (target != null)
            {
                if (target.ViewModel.MmoType is MmoTypeCode.Skill or MmoTypeCode.Teleport or MmoTypeCode.Equip)
                {
                    continue;
                }
                if (target.ViewModel.Id !=  Id)
                {
                    targetList.Add(target.ViewModel.Id);
                }
            }
        }

        if (targetList.Count == 0)
        {
            选定目标单位(ObjectId.Empty);
        }
        else if (targetList.Count == 1)
        {
            选定目标单位(targetList[0]);
        }
        else
        {
            Debug.LogFormat("出现了多个目标，请选择一个吧 " + targetList.Count());
            BaseViewModel<视图_选择点击目标>.Instance.Show(targetList);
        }
    }

    /// <summary>
    /// An id not found in MmoViewModelList, ObjectId.Empty included, walks to the clicked point. An
    /// MmoItem target sends MmoItemOption instead of moving; other types walk to the clicked point
    /// with the id as target.
    /// </summary>
    public void 选定目标单位(ObjectId id)
    {
        MmoItemViewModel target = MmoManager.Instance.MmoViewModelList.FirstOrDefault(p => p.Id == id);

        if (target == null)
        {
            SetPositionByClient(clickedGroundPosition, id);
            return ;
        }
   
        if (target.ViewModel.MmoType == MmoTypeCode.MmoItem)
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.MmoItemOption ,target.ViewModel.Id);
        }
        else
        {
            SetPositionByClient(clickedGroundPosition , id);
        }
    }

    /// <summary>
    /// Matches the client NPC by name and map. When nothing matches, the default pair has a null
    /// Key and nothing happens; otherwise the hero walks to the NPC's meta position with that NPC
    /// as target.
    /// </summary>
    void OnClickMiniMapNpc(NpcObject npcObject)
    {

        KeyValuePair<MmoClientItem, MapObject> net = MmoManager.NpcList.FirstOrDefault(p => p.Key.Name == npcObject.Name && p.Value == npcObject.Map);

        MmoClientItem clientItem = net.Key;
            
        if (clientItem != null)
        {
            
            SetPositionByClient(npcObject.Position.VectorToVector2(), clientItem.Id);
        }

    }
    
    /// <summary>
    /// Records the target, then either handles arrival at once when within triggerDistance, or sets
    /// the destination and sends SetDestination.
    /// </summary>
    public void SetPositionByClient(Vector3 targetPosition , ObjectId mmoId)
    {
        TargetMmoId = mmoId;
        if (TargetMmoId == ObjectId.Empty)
        {
            _hasTarget = false;
        }
        else
        {
            _hasTarget = true;
        }

        // The Vector3 arguments convert to Vector2, so z is dropped and only the 2D gap counts.
        if (Vector2.Distance(this.ViewModel.MyBinder.transform.position, targetPosition) <= triggerDistance)
        {
            OnHeroReachedTarget();
            return;
        }
        
        //设置角色目的地
        this.ViewModel.Destination = targetPosition;
        //通知周围玩家自己移动 .
        NetworkFactory.SendOperation(OperationCode.SetDestination, targetPosition.Vector2ToVector());
    }

    /// <summary>
    /// Parameter 1 is the destination and parameter 2 the target id; both take the same
    /// SetPositionByClient path as a local click, which sends SetDestination again.
    /// </summary>
    private void OnSetDestination(EventData eventData)
    {
        Debug.LogFormat("OnSetDestination");
        
        GameUtils.TryReadDic<Vector>(eventData.Parameters, 1, out Vector v);
        GameUtils.TryReadDic<ObjectId>(eventData.Parameters, 2, out ObjectId targetMmoId);
        
        SetPositionByClient(v.VectorToVector2(), targetMmoId);
    }

    /// <summary>
    /// Parameter 1 is the map id and parameter 2 the position; unknown map ids are dropped before
    /// any teleport starts.
    /// </summary>
    private void OnSetTargetMap(EventData eventData)
    {
        GameUtils.TryReadDic<byte>(eventData.Parameters, 1, out byte mapTypeId);
        GameUtils.TryReadDic<Vector>(eventData.Parameters, 2, out Vector v);

        MapObject map = MetaTable<MapObject>.ItemList.FirstOrDefault(p => p.Id == mapTypeId);
        if (map != null)
        {
            OnSetTargetMap(mapTypeId ,v);
        }
    }

    /// <summary>
    /// Runs once a second for the component's lifetime. It sends an unreliable MmoMove only after
    /// the hero has moved more than one unit since the last send; for example, (0,0) to (0.8,0.6)
    /// is exactly 1 and sends nothing.
    /// </summary>
    IEnumerator SendPosition()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
        
            if (ViewModel == null)
            {
                continue;
            }

            if (ViewModel.MyBinder == null)
            {
                continue;
            }

            float distance = Vector3.Distance(ViewModel.MyBinder.transform.position, _lastPosition);
            if (distance > 1)
            {
                _lastPosition = ViewModel.MyBinder.transform.position;

                float x = _lastPosition.x;
                float y = _lastPosition.y;
                
                Vector m = new Vector(x, y);
                NetworkFactory.SendUnReliableOperation(OperationCode.MmoMove, 10, m ,
                    ObjectId.Empty);
            }
        }
    }
}
