/*
 * Loads world maps in response to the server's LoadWorld sub-event: it finds the map's metadata by
 * id, then a coroutine swaps in the map's pathfinding graph, loads the sprite tiles around the
 * hero, replaces the mask, bounds the camera, places the hero, drops distant tiles, and spawns
 * teleporters and static NPCs. Battle start and end messages switch between the map's two music
 * tracks and hide or show the mask and teleporters. A boolean flag taken by EnterMapWriteLock and
 * cleared by ExitMapWriteLock keeps graph setup and tile loading from interleaving across
 * coroutines. Tile loading finishes when a byte counter of loaded tiles reaches the requested
 * count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Components.Events;
using DG.Tweening;
using Doozy.Engine;
using Doozy.Engine.Soundy;
using ExitGames.Client.Photon;
using global::Components.Battle.Scripts;
using global::Components.Mmo.Scripts;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Models;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Assets.Other.Components.Map.Scripts
{
    /// <summary>
    /// Singleton reached through Instance by the static Meta property and inside LoadMapAsync;
    /// Awake must run before any message arrives, because it registers every handler.
    /// </summary>
    public class MapManager : Singleton<MapManager>
    {
        protected override void Awake()
        {
            base.Awake();
            // Replaces the 25×15 property initializer with the inspector value, so with the
            // default 8×8 the enter half-size is 8×8.
            ViewDistanceEnter = new Vector(ViewDistanceEnterV2.x, ViewDistanceEnterV2.y);
            // The exit box is 5 units wider on each axis, so with 8×8 it becomes 13×13, and tiles
            // survive until the hero is 5 units past the load edge.
            ViewDistanceExit = ViewDistanceEnter + new Vector(5, 5);

            Message.AddListener<BattleStartMessage>(OnMMEvent);
            Message.AddListener<BattleEndMessage>(OnMMEvent);
            NetworkFactory.AddSubEventListener(SubEventCode.LoadWorld, 加载地图);

        }

        /// <summary>
        /// Removes the same three handlers Awake added, so a destroyed manager receives no further
        /// events.
        /// </summary>
        protected void OnDestroy()
        {
            Message.RemoveListener<BattleStartMessage>(OnMMEvent);
            Message.RemoveListener<BattleEndMessage>(OnMMEvent);
            NetworkFactory.RemoveSubEventListener(SubEventCode.LoadWorld, 加载地图);
        }

        /// <summary>
        /// Reads the map id and spawn position from the event parameters; if the id matches no
        /// entry in the MapObject table, nothing loads and nothing is logged.
        /// </summary>
        private void 加载地图(EventData response)
        {
            // 取得地图Id和位置
            GameUtils.TryReadDic<byte>(response.Parameters, (byte)ParameterCode.MapId, out var mapId);
            GameUtils.TryReadDic<Vector>(response.Parameters, (byte)ParameterCode.Vector, out var position);

            // 查询存储
            var dic = mapId;
            var map = MetaTable<MapObject>.ItemList.FirstOrDefault(p => p.Id == dic);

            if (map != null)
            {
                Debug.LogFormat("开始加载地图 {0},{1}", map.Name, position);
                // Runs as a coroutine on this MonoBehaviour, so destroying the manager stops a
                // load that is in progress.
                StartCoroutine(LoadMapAsync(map, position));
            }
        }

        /// <summary>
        /// Battle start plays the map's BG2 track instead of BG1 and hides the mask; with no map
        /// loaded yet, only the teleporters are hidden.
        /// </summary>
        private void OnMMEvent(BattleStartMessage obj)
        {
            if (_currentGameMap != null)
            {
                SoundyManager.StopAllSounds();
                SoundyManager.Play("地图背景音乐", _currentGameMap.Meta.BG2);

                Debug.LogFormat($"-----播放战斗音乐{_currentGameMap.Meta.BG2}");

                // Mask stays null until the asynchronous mask instantiation in LoadMapAsync
                // completes.
                if (_mapHandler.Mask != null)
                {
                    _mapHandler.Mask.SetActive(false);
                }
            }

            TeleportContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Mirrors the battle-start handler: BG1 music, mask shown, teleporters shown.
        /// </summary>
        private void OnMMEvent(BattleEndMessage obj)
        {
            if (_currentGameMap != null)
            {
                SoundyManager.StopAllSounds();
                SoundyManager.Play("地图背景音乐", _currentGameMap.Meta.BG1);
                if (_mapHandler.Mask != null)
                {
                    _mapHandler.Mask.SetActive(true);
                }
            }

            TeleportContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Null until the first LoadMapAsync sets _currentGameMap; the static getter goes through
        /// Instance, so it needs the singleton to exist.
        /// </summary>
        public static MapObject Meta
        {
            get
            {
                if (Instance._currentGameMap == null)
                {
                    return null;
                }

                return Instance._currentGameMap.Meta;
            }

        }

        /// <summary>
        /// The order matters: lock, switch the current map and graph, unlock, load tiles, then
        /// place the mask, camera and hero, and only after that notify the server and close the
        /// loading screen.
        /// </summary>
        public IEnumerator LoadMapAsync(MapObject map, Vector p)
        {
            // Holds the flag while _currentGameMap and the A* graph change, so a LoadClips started
            // elsewhere waits instead of reading a half-switched map.
            yield return EnterMapWriteLock();

            if (Meta != null)
            {
                // Instance MMO objects are cleared only when the new map differs; reloading the
                // same map keeps them.
                if (Meta.Id != map.Id)
                {
                    MmoManager.Instance.ClearInstanceMmo();
                }
            }
            // One GameMap is kept per MapObject for the life of the manager, so revisiting a map
            // reuses its region objects.
            if (!_gameMaps.TryGetValue(map, out _currentGameMap))
            {
                _currentGameMap = new GameMap(map);
                _gameMaps.Add(map, _currentGameMap);
            }
            byte[] grid;
            // The graph bytes are cached by map name, while the asset path is built from Prefab;
            // only the first visit loads through Addressables.
            if (!_graphCache.TryGetValue(map.Name, out grid))
            {
                _mapHandler.PathHandler = Addressables.LoadAssetAsync<TextAsset>($"地图/路径/{map.Prefab}.bytes");
                yield return _mapHandler.PathHandler;
                grid = _mapHandler.PathHandler.Result.bytes;
                _graphCache[map.Name] = grid;
            }

            // Replaces the active pathfinding graphs with this map's serialized grid.
            AstarPath.active.data.DeserializeGraphs(grid);
            // Released before LoadClips because LoadClips takes the same flag itself; holding it
            // here would leave that coroutine waiting forever.
            ExitMapWriteLock();
            // 1.生成地图切片
            yield return StartCoroutine(Instance.LoadClips(p));

            // 重用遮蔽
            if (_mapHandler.Mask != null)
            {
                // Mask is not reset here; it is reassigned only when the new mask instance
                // completes.
                Destroy(_mapHandler.Mask);
            }

            //2.加载遮罩
            Addressables.InstantiateAsync($"地图遮罩/{_currentGameMap.Meta.Prefab}", MaskContainer, true, true).Completed += (obj =>
            {
                // This callback can run after LoadMapAsync has finished. It centres the mask on
                // the map, so a 100×60 map puts it at (50, 30, 0).
                _mapHandler.Mask = obj.Result;
                _mapHandler.Mask.transform.position = new UnityEngine.Vector3(_currentGameMap.Meta.Size.X / 2f, _currentGameMap.Meta.Size.Y / 2f, 0);
                // Keeps a mask that finishes loading mid-battle hidden, matching what the
                // battle-start handler does.
                if (BattleManager.IsBattleActive)
                {
                    _mapHandler.Mask.SetActive(false);
                }
            });

            //3.重新定义视野边界
            var boundary = ProCamera2D.GetComponent<ProCamera2DNumericBoundaries>();
            // Clamps the camera to the rectangle from (0, 0) to (Size.X, Size.Y), the same area
            // the tiles cover.
            boundary.UseBottomBoundary = true;
            boundary.UseTopBoundary = true;
            boundary.UseLeftBoundary = true;
            boundary.UseRightBoundary = true;
            boundary.BottomBoundary = 0;
            boundary.LeftBoundary = 0;
            boundary.TopBoundary = map.Size.Y;
            boundary.RightBoundary = map.Size.X;

            // 展示范围的切片

            var vector = new UnityEngine.Vector3(p.X, p.Y, GameManager.MmoZOrder);

            //4.1 启用展示范围内的切片
            Instance.ShowActiveClips();
            //4.2 设置本人位置
            HeroManager.Instance.TeleportMain(vector);

            // 加载的时候清除不用的地图
            Instance.ClearUnUsedClips(p);

            // MMO
            Instance.LoadTeleports();
            MmoManager.Instance.LoadStaticNpc(map.Id);
            Resources.UnloadUnusedAssets();
            GC.Collect();
          
            // Updates the map name shown in the minimap HUD.
            BaseViewModel<视图_小地图HUD>.Instance.MapName = map.Name;
            // During a battle the BG2 track started by the battle handler keeps playing.
            if (!BattleManager.IsBattleActive)
            {
                SoundyManager.StopAllSounds();
                SoundyManager.Play("地图背景音乐", map.BG1);
            }
            Debug.LogFormat("成功加载地图 {0}({1})", map.Name, map.Size);
            // Sent only after the hero is placed and the static NPCs are requested.
            NetworkFactory.SendOperationEvent(OperationEventCode.ArrivesLand);
            // If a loading screen is up, adds its final 0.1 of progress, waits 0.1 s, then hides
            // it.
            if (LevelLoadingScreen.Instance.isLoading)
            {
                LevelLoadingScreen.AddProgress(0.1f);
                yield return new WaitForSeconds(0.1f);
                LevelLoadingScreen.Hide();
            }
        }

        /// <summary>
        /// Returns at once when no map is set. Otherwise it takes the flag and clips a box of
        /// half-size ViewDistanceEnter around p to the map area, so p=(20,20) with 8×8 gives
        /// (12,12)–(28,28). It then starts one LoadClip per region and waits for the counter.
        /// </summary>
        public IEnumerator LoadClips(Vector p)
        {
            if (_currentGameMap == null)
            {
                yield break;
            }
            yield return EnterMapWriteLock();
            // 取可见边界
            var box = new BoundingBox
                      {
                          Min = p - ViewDistanceEnter,
                          Max = p + ViewDistanceEnter
                      };
            var viewport = box.IntersectWith(_currentGameMap.Area);

            // 取可见的切片
            var clips = _currentGameMap.GetRegions(viewport);
            // The cast to byte keeps only the low 8 bits of the count, so 260 regions would store
            // 4.
            _clipAmount = (byte)clips.ToList().Count;
            _clipLoaded = 0;

            // 添加到显示列表
            _activeRegions.Clear();
            // _activeRegions is rebuilt from scratch, so ShowActiveClips later enables only the
            // tiles around p.
            foreach (var clip in clips)
            {
                _activeRegions.Add(clip);
                // The coroutines run in parallel; each increments _clipLoaded exactly once,
                // including those for regions that were already loaded.
                StartCoroutine(LoadClip(clip));
            }
            // 等待加载完成
            yield return new WaitUntil(ClipFullLoaded);
            // Released only after ClipFullLoaded returns true, which also resets both counters.
            ExitMapWriteLock();
        }

        /// <summary>
        /// LoadClip creates tiles inactive; this turns on the ones around the last LoadClips
        /// position.
        /// </summary>
        public void ShowActiveClips()
        {
            foreach (var mapClip in _activeRegions)
            {
                mapClip.GameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Uses the larger ViewDistanceExit box, so tiles between the enter and exit distances stay
        /// loaded. It destroys current-map tiles outside that box and every tile of other maps, and
        /// releases their sprite handles.
        /// </summary>
        public void ClearUnUsedClips(Vector p)
        {
            // 计算清除边框
            var regionBoundingBox = BoundingBox.CreateFromPoints(new[]
                                                                 {
                                                                     p - ViewDistanceExit,
                                                                     p + ViewDistanceExit
                                                                 });

            if (_currentGameMap == null)
            {
                return;
            }
            // 切割地图边框
            var viewport = regionBoundingBox.IntersectWith(_currentGameMap.Area);
            var inViewRegions = _currentGameMap.GetRegions(viewport);

            // 删除视口外的切片
            var regions = _currentGameMap.Regions.Except(inViewRegions);
            // Except yields every current-map region outside the box, loaded or not. Removing a
            // region from _regionList lets LoadClip load it again later.
            foreach (var region in regions)
            {
                _regionList.Remove(region);
                if (region.GameObject != null)
                {
                    Destroy(region.GameObject);
                    if (region.SpriteHandler.IsValid())
                    {
                        Addressables.Release(region.SpriteHandler);
                    }
                }
            }

            // 删除非当前地图切片
            foreach (var region in _regionList.ToList())
            {
                // Tiles of previously visited maps go regardless of distance; the ToList copy lets
                // the set be modified while looping.
                if (region.MapMeta.Id != _currentGameMap.Meta.Id)
                {
                    _regionList.Remove(region);
                    if (region.GameObject != null)
                    {
                        Destroy(region.GameObject);
                        if (region.SpriteHandler.IsValid())
                        {
                            Addressables.Release(region.SpriteHandler);
                        }
                    }
                }
            }
        }

        //可视地图范围的大小
        public Vector ViewDistanceEnter { get; set; } = new Vector(25f, 15f);
        /// <summary>
        /// Replaced in Awake by the enter distance plus 5×5.
        /// </summary>
        public Vector ViewDistanceExit { get; set; } = new Vector(10f, 10f);

        /// <summary>
        /// Read once in Awake, so changing it later has no effect on the enter or exit distances.
        /// </summary>
        public Vector2 ViewDistanceEnterV2 = new Vector2(8, 8);

        private readonly Dictionary<MapObject, GameMap> _gameMaps = new Dictionary<MapObject, GameMap>();

        /// <summary>
        /// Serialized pathfinding graphs by map name, kept after the first load.
        /// </summary>
        private Dictionary<string, byte[]> _graphCache = new Dictionary<string, byte[]>();

        // 负责地图显示范围的容器
        public Transform MapClipContainer;

        // 地图遮蔽
        public Transform MaskContainer;

        // 传送装置
        public Transform TeleportContainer;
        private AsyncOperationHandle<GameObject> _elementOperation;
        private AsyncOperationHandle<GameObject> _groundOperation;
        private AsyncOperationHandle<TextAsset> _graphOperation;
        private GameMap _currentGameMap = null;

        // 管理切片
        private List<MapRegion> _activeRegions = new List<MapRegion>();
        /// <summary>
        /// Regions whose load has started; membership decides whether LoadClip loads a region
        /// again.
        /// </summary>
        private readonly HashSet<MapRegion> _regionList = new HashSet<MapRegion>();

        // 从场景中导入引擎，包括摄像机
        public ProCamera2D ProCamera2D;

        #region 上地图

        private MapHandler _mapHandler = new MapHandler();

        /// <summary>
        /// Holds the Addressables handles and objects for the current map; this class uses Mask and
        /// PathHandler.
        /// </summary>
        public class MapHandler
        {
            // 大地图
            public AsyncOperationHandle<GameObject> BigMapHandler;
            public GameObject BigMap;

            // 遮罩
            public GameObject Mask;

            // 小地图
            public AsyncOperationHandle<GameObject> MiniMapHandler;

            // 遮罩
            public AsyncOperationHandle<GameObject> MaskHandler;


            // 路径
            public AsyncOperationHandle<TextAsset> PathHandler;
        }

        #endregion

        /// <summary>
        /// Adds the region to _regionList before yielding, so a second call during the load skips
        /// straight to the counter. The tile sprite key combines Prefab and region Index, and the
        /// new object starts inactive until ShowActiveClips.
        /// </summary>
        private IEnumerator LoadClip(MapRegion r)
        {
            if (!_regionList.Contains(r))
            {
                _regionList.Add(r);
                r.SpriteHandler = Addressables.LoadAssetAsync<Sprite>($"地图/切片/{_currentGameMap.Meta.Prefab}/{_currentGameMap.Meta.Prefab}_{r.Index}.png");
                yield return r.SpriteHandler;

                r.GameObject = new GameObject(r.ToString());
                r.GameObject.isStatic = true;
                r.GameObject.transform.parent = MapClipContainer;
                r.GameObject.AddComponent<SpriteRenderer>().sprite = r.SpriteHandler.Result;
                // Tiles are 5.12 units square and positioned at their centre, so region (2,3)
                // lands at (12.8, 17.92). A z of 100 sets it behind objects at a lower z.
                r.GameObject.transform.position = new UnityEngine.Vector3(5.12f * (r.X + 0.5f), 5.12f * (r.Y + 0.5f), 100);
                r.GameObject.SetActive(false);
            }

            _clipLoaded++;
        }

        /// <summary>
        /// Destroys all current teleporter objects, then instantiates one Teleporter prefab for
        /// each teleporter whose From equals the current map's Name.
        /// </summary>
        public void LoadTeleports()
        {
            // 删除所有传送点
            var childCount = TeleportContainer.childCount;
            // Destroy is deferred to the end of the frame, so indexing children by i stays valid
            // throughout the loop.
            for (int i = 0; i < childCount; i++)
            {
                Destroy(TeleportContainer.GetChild(i).gameObject);
            }

            var list = MetaTable<TeleporterObject>.ItemList.Where(p => p.From == _currentGameMap.Meta.Name).ToList();

            foreach (var teleporter in list)
            {
                // Copies the values into locals that the completion callback captures.
                var id = teleporter.Id;
                var from = teleporter.From;
                var target = teleporter.Target;
                var position = teleporter.TeleportPosition;
                // Instantiation is asynchronous, so each teleporter gets its id, names and
                // position only when its own instance completes.
                Addressables.InstantiateAsync("Teleporter", TeleportContainer, true, true).Completed += (obj =>
                {
                    var mmoTeleporter = obj.Result.GetComponent<MmoTeleporter>();
                    mmoTeleporter.TeleportId = id;
                    mmoTeleporter.FromName = from;
                    mmoTeleporter.TargetName = target;
                    var point = VectorConverter.VectorToVector2(position);
                    mmoTeleporter.gameObject.transform.position = point;
                });
            }
        }

        private bool _isMapEnumeratorLocked = false;

        #region 多线程资源竞争

        /// <summary>
        /// Coroutines all run on the main thread, so the check and the set with no yield between
        /// them cannot interleave; a waiter re-checks once per frame.
        /// </summary>
        private IEnumerator EnterMapWriteLock()
        {
            while (_isMapEnumeratorLocked)
            {
                yield return new WaitForEndOfFrame();
            }

            _isMapEnumeratorLocked = true;
        }

        /// <summary>
        /// Clears the flag unconditionally; any holder's release frees it.
        /// </summary>
        private void ExitMapWriteLock()
        {
            _isMapEnumeratorLocked = false;
        }

        #endregion

        #region 获取节点数据

        /// <summary>
        /// 切片数量
        /// </summary>
        private byte _clipAmount = 0;
        /// <summary>
        /// 已经加载的切片
        /// </summary>
        private byte _clipLoaded = 0;

        /// <summary>
        /// True once the loaded count reaches the requested count, and then both counters reset to
        /// 0; with zero regions it is true on the first check.
        /// </summary>
        private bool ClipFullLoaded()
        {
            if (_clipLoaded >= _clipAmount)
            {
                _clipAmount = 0;
                _clipLoaded = 0;
                return true;
            }

            return false;
        }
        #endregion
    }

}
