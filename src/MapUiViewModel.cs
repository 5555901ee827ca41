/*
 * Drives the mini-map panel. When the view finishes showing, it reads the current map's size and
 * name and hides the canvas. It then loads the map's mini-map sprite through Addressables, fits
 * the image to the panel, places NPC and exit markers, and shows the canvas again. The map size is
 * stored in fields in OnViewShow and reused by both marker loaders to turn world positions into
 * image positions. A path-reached message hides the target marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Other.Components.Map.Scripts;
using Doozy.Engine;
using Doozy.Engine.UI;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class MapUiViewModel : BindableMonoBehaviour
{
    public static MapUiViewModel Instance;

    /// <summary>
    /// Margin kept free on each side of the view; the fit subtracts it twice from the view's width
    /// and height.
    /// </summary>
    public float Offset_Y = 100;
    public float Offset_X = 100;

    /// <summary>
    /// 所有的NPC条目
    /// </summary>
    private List<MiniMapNpcItem> npcItemList = new List<MiniMapNpcItem>();

    private List<GameObject> teleportList = new List<GameObject>();

    /// <summary>
    /// 当前游戏场景的Meta数据
    /// </summary>
    MapObject mapMeta;

    //当前场景名
    private string mapName;

    public string MapName
    {
        get => mapName;
        set => SetProperty(ref mapName, value);
    }

    //Hero在场景位置，X
    private int positionX;

    public int PositionX
    {
        get => positionX;
        set => SetProperty(ref positionX, value);
    }

    //Hero在场景位置，Y
    private int positionY;

    public int PositionY
    {
        get => positionY;
        set => SetProperty(ref positionY, value);
    }

    public RectTransform MiniMapRect;

    public Image MiniMapImage;

    /// <summary>
    /// Handle of the sprite load; the coroutine reads its Result after yielding on it.
    /// </summary>
    private AsyncOperationHandle<Sprite> _miniMapHandler;

    private void Awake()
    {
        Instance = this;
        // Expects a Canvas on the view; toggling it hides the mini map while it is rebuilt.
        MiniMapCanvas = _View.GetComponent<Canvas>();
    }
    private void OnEnable()
    {
        Message.AddListener<HeroPathReachedEvent>(OnEvent);
    }


    private void OnDisable()
    {
        Message.RemoveListener<HeroPathReachedEvent>(OnEvent);
    }

    void Start()
    {
        // Initial bound values; OnViewShow later overwrites MapName with the current map's name.
        MapName = "长安城";
        PositionX = 0;
        PositionY = 0;
        _View.ShowBehavior.OnFinished.Event.AddListener(OnViewShow);
        _View.HideBehavior.OnFinished.Event.AddListener(OnViewHide);
        BindingHelper.AddSource(nameof(MapUiViewModel), this);
    }

    void OnViewHide()
    {
        isOpen = false;
    }

    void OnViewShow()
    {
        // Stored in fields because LoadNpcs and LoadTeleport scale by them; ShowMiniMap's
        // parameters with the same names shadow these fields.
        o_map_width = (float)Assets.Other.Components.Map.Scripts.MapManager.Meta.Size.X;
        o_map_height = (float)Assets.Other.Components.Map.Scripts.MapManager.Meta.Size.Y;
        Debug.LogFormat("grath width={0},depth={1}", o_map_width, o_map_height);
        // Must be set before the coroutine starts, because both marker filters compare against
        // mapName.
        MapName = MapManager.Meta.Name;
        isOpen = true;
        // The canvas stays hidden until the sprite has loaded and the markers are placed.
        MiniMapCanvas.enabled = false;
        StartCoroutine(ShowMiniMap(o_map_width,o_map_height));
    }

    public IEnumerator ShowMiniMap(float o_map_width,float o_map_height)
    {
        // The asset address is built from the map meta's Prefab name.
        _miniMapHandler = Addressables.LoadAssetAsync<Sprite>("Address/地图/小地图/" + MapManager.Meta.Prefab + ".jpg");
        yield return _miniMapHandler;
        MiniMapImage.sprite = _miniMapHandler.Result;
        // Fits the map inside the view minus its margins and keeps the aspect ratio. Example: a
        // 2000x1000 map (ratio 2) in an 800x600 view with margins of 100 leaves 600x400 (ratio
        // 1.5). Since 2 > 1.5, the map becomes 600 wide and 300 high.
        float radtio = o_map_width / o_map_height;
        float width = _View.RectTransform.rect.width;
        float height = _View.RectTransform.rect.height;
        float f_map_width = o_map_width;
        float f_map_height = o_map_height;
        float o_width = width - Offset_X * 2;
        float o_height = height - Offset_Y * 2;
        float o_ratio = (float)o_width / o_height;
        Vector2 miniMapSize;
        if (radtio > o_ratio)
        {
            // 真正的地图比较宽
            miniMapSize.x = (int)o_width;
            miniMapSize.y = (int)(miniMapSize.x / radtio);
        }
        else
        {
            // 真正地图比较高
            miniMapSize.y = (int)o_height;
            miniMapSize.x = (int)(miniMapSize.y * radtio);
        }

        MiniMapRect.sizeDelta = miniMapSize;
        // Markers are placed from MiniMapRect's final size.
        LoadNpcs();
        LoadTeleport();
        MiniMapCanvas.enabled = true;
    }

    //加载当前地图所有NPC
    void LoadNpcs()
    {
        npcItemTemplate.SetActive(false);
        TargetTranform.gameObject.SetActive(false);
        // Iterates over a copy because entries are removed from the list inside the loop.
        foreach (var item in npcItemList.ToArray())
        {
            Destroy(item.gameObject);
            npcItemList.Remove(item);
        }

        // When GameManager.IsInCopy is true, old markers are still cleared but no new ones are
        // placed.
        if(GameManager.IsInCopy)return;
        // Only NPCs on this map with a non-zero position and ShowInMiniMap set get a marker.
        var list = MetaTable<NpcObject>.ItemList.Where(p => p.Map.Name == mapName && !p.Position.IsZero&&p.ShowInMiniMap);
        Debug.LogFormat("--------- {0},{1}",MiniMapRect.rect.width,MiniMapRect.rect.height);
        foreach (var npc in list)
        {
            // Scales world position to the sized image. In the 600x300 example, an NPC at (500,
            // 250) on the 2000x1000 map lands at (150, 75).
            float x = ((float)npc.Position.X / o_map_width) * MiniMapRect.rect.width;
            float y = ((float)npc.Position.Y / o_map_height) * MiniMapRect.rect.height;
            Debug.LogFormat("npc name = {0} at {1},{2},{3}",npc.Name,npc.Position,x,y);
            var newItem = UnityEngine.Object.Instantiate(npcItemTemplate, MiniMapRect.transform, true);
            // Half the image size is subtracted, so the example's (150, 75) becomes (-150, -75),
            // an offset from the image's middle.
            newItem.transform.localPosition = new Vector2(x, y) - new Vector2(MiniMapRect.rect.width/2,MiniMapRect.rect.height/2);
            newItem.name = npc.Name;
            newItem.SetActive(true);
            var script = newItem.GetComponent<MiniMapNpcItem>();
            script.SetName(npc,ObjectId.Empty);
            npcItemList.Add(script);
        }
    }

    //加载当前地图所有出口
    void LoadTeleport()
    {
        teleportTemplate.SetActive(false);
        foreach (var go in teleportList.ToArray())
        {
            Destroy(go.gameObject);
            teleportList.Remove(go);
        }
        
        if(GameManager.IsInCopy)return;
        // Exits are chosen by their source map name; each label is the target map name with a
        // fixed prefix.
        var list = MetaTable<TeleporterObject>.ItemList.Where(p => p.From == mapName);
        foreach (var TP in list)
        {
            // Uses the same scaling and half-size offset as the NPC markers.
            float x = ((float)TP.TeleportPosition.X / o_map_width) * MiniMapRect.rect.width;
            float y = ((float)TP.TeleportPosition.Y / o_map_height) * MiniMapRect.rect.height;
            Debug.LogFormat("teleport name = {0} at {1},{2},{3}", TP.Target, TP.TeleportPosition, x, y);
            var go = UnityEngine.Object.Instantiate(teleportTemplate, MiniMapRect.transform, true);
            go.transform.localPosition = new Vector2(x, y) - new Vector2(MiniMapRect.rect.width/2,MiniMapRect.rect.height/2);
            go.name = TP.Target;
            go.SetActive(true);
            go.GetComponent<Text>().text = "至" + TP.Target;
            teleportList.Add(go);
        }
    }
    
    public GameObject npcItemTemplate;
    public GameObject teleportTemplate;

    public Transform HeroTransform;
    public Transform TargetTranform;

    private float o_map_width;
    private float o_map_height;
    private bool isOpen;

    public Doozy.Engine.UI.UIView _View;

    Canvas MiniMapCanvas;

    void OnDestroy()
    {
        // RemoveAllListeners clears every listener on these two events, not just the ones added in
        // Start.
        _View.ShowBehavior.OnFinished.Event.RemoveAllListeners();
        _View.HideBehavior.OnFinished.Event.RemoveAllListeners();
    }

    public AssetReference refs;

    void Update()
    {
    }

    private void OnEvent(HeroPathReachedEvent obj)
    {
        // Reaching the end of the hero's path hides the target marker.
        TargetTranform.gameObject.SetActive(false);
    }
}
