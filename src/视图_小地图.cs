/*
 * Shows the current map as a scaled minimap image inside the view, with markers for the hero, a
 * clicked target, NPCs and teleporters. OnShowStart reads the map size from MapManager.Meta into
 * o_map_width and o_map_height. It then runs the ShowMiniMap coroutine, which loads the sprite,
 * sizes MiniMapRect to the map's aspect ratio and rebuilds the NPC and teleporter markers. Every
 * marker, including the hero in Update and the target in OnClickMiniMap, is placed the same way:
 * map coordinate divided by map size, times the rect size, minus half the rect size. Update moves
 * the hero marker only while isOpen is set, which is from OnShowStart until OnHideStart.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Other.Components.Map.Scripts;
using Doozy.Engine.UI;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MEC;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;


public class 视图_小地图 : BaseViewModel<视图_小地图>
{
    private string _title;

    private float o_map_width;

    private float o_map_height;

    /// <summary>
    /// Hides the base member of the same name; Update reads this one to skip all work while the
    /// view is hidden.
    /// </summary>
    private new bool isOpen;

    /// <summary>
    /// Offset_Y and Offset_X are margins kept free on each side of the view; ShowMiniMap subtracts
    /// each one twice, once for each edge.
    /// </summary>
    public float Offset_Y = 100;

    public float Offset_X = 100;

    private byte _targetX;

    private byte _targetY;

    private byte _currentX;

    private byte _currentY;

    private string _mapName;

    public Transform HeroTransform;

    public Transform TargetTranform;

    public UIView _View;

    public Image MiniMapImage;

    /// <summary>
    /// Handle of the latest sprite load; each call to ShowMiniMap replaces it.
    /// </summary>
    private AsyncOperationHandle<Sprite> _miniMapHandler;

    public RectTransform MiniMapRect;


    /// <summary>
    /// Inactive template that is cloned for each teleporter label; the clones are kept in
    /// teleportList so the next load can destroy them.
    /// </summary>
    public GameObject teleportTemplate;

    private List<GameObject> teleportList = new List<GameObject>();

    /// <summary>
    /// Inactive template that is cloned for each NPC marker; the clones' MiniMapNpcItem components
    /// are kept in npcItemList for the same clearing.
    /// </summary>
    public GameObject npcItemTemplate;

    private List<MiniMapNpcItem> npcItemList = new List<MiniMapNpcItem>();

    /// <summary>
    /// Subscribing only while enabled keeps the static MiniMapDriver event from calling into a
    /// disabled view.
    /// </summary>
    private void OnEnable()
    {
        MiniMapDriver.OnClickMiniMap += OnClickMiniMap;
    }

    private void OnDisable()
    {
        MiniMapDriver.OnClickMiniMap -= OnClickMiniMap;
    }

    public string Title
    {
        get { return _title; }
        set { this.SetProperty(ref _title, value, () => Title); }
    }

    public byte TargetX
    {
        get { return _targetX; }
        set { this.SetProperty(ref _targetX, value, () => TargetX); }
    }

    public byte TargetY
    {
        get { return _targetY; }
        set { this.SetProperty(ref _targetY, value, () => TargetY); }
    }

    public byte CurrentX
    {
        get { return _currentX; }
        set { this.SetProperty(ref _currentX, value, () => CurrentX); }
    }

    public byte CurrentY
    {
        get { return _currentY; }
        set { this.SetProperty(ref _currentY, value, () => CurrentY); }
    }

    public string MapName
    {
        get { return _mapName; }
        set { this.SetProperty(ref _mapName, value, () => MapName); }
    }

 

    private void OnClickMiniMap(Vector p)
    {
        GameLog.Info("you clicked at mini map = {0}", p);
        // Clicks are ignored while the hero has no move control, so the target marker and
        // TargetX/TargetY stay unchanged.
        if (!HeroManager.HasMoveControl)
        {
            return;
        }

        TargetX = (byte) p.X;
        TargetY = (byte) p.Y;

        // Example: with a map width of 200 and a rect width of 400, a click at X = 50 gives
        // 50/200*400 = 100. Subtracting half the rect width gives -100, a local position measured
        // from the rect's center.
        var x = ((float) p.X / o_map_width) * MiniMapRect.rect.width;
        var y = ((float) p.Y / o_map_height) * MiniMapRect.rect.height;
        TargetTranform.localPosition = new Vector2(x, y) - new Vector2(MiniMapRect.rect.width / 2, MiniMapRect.rect.height / 2);
    }

    protected override void OnStart()
    {
        // Sent once at start, not on each show.
        NetworkFactory.SendOperationEvent(OperationEventCode.FindNpcPosition);
    }

    protected override void OnShowStart()
    {
        // The map size fields are filled in this same call, so Update never reads them before the
        // first show.
        isOpen = true;

        var mm = MapManager.Meta;
        o_map_width = mm.Size.X;
        o_map_height = mm.Size.Y;
        StartCoroutine(ShowMiniMap(o_map_width, o_map_height));
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
        isOpen = false;
    }

    protected override void OnHideFinished()
    {
    }

    public IEnumerator ShowMiniMap(float o_map_width, float o_map_height)
    {
        MapName = MapManager.Meta.Name;

        // The sprite key is built from the map meta's Prefab name under a fixed folder prefix.
        _miniMapHandler = Addressables.LoadAssetAsync<Sprite>("地图/小地图/" + MapManager.Meta.Prefab + ".png");
        // Yielding the handle suspends the coroutine until the Addressables load completes, so the
        // sizing below runs only after the sprite is ready.
        yield return _miniMapHandler;
        MiniMapImage.sprite = _miniMapHandler.Result;
        // Fits the map into the view minus the margins while keeping its aspect ratio. Example: a
        // 200 by 100 map (ratio 2) in a free area of 800 by 600 (ratio about 1.33) is wider, so
        // width becomes 800 and height becomes 800 / 2 = 400. A relatively taller map takes the
        // full height instead.
        var map_rate = (o_map_width / o_map_height);
        var main_width = (float) _View.RectTransform.rect.width;
        var main_height = (float) _View.RectTransform.rect.height;

        var width = main_width - Offset_X * 2;
        var height = main_height - Offset_Y * 2;

        var rate = (float) width / height;

        var m = new Vector2();
        if (map_rate > rate)
        {
            m.x = (int) width;
            m.y = (int) (m.x / map_rate);
        }
        else
        {
            m.y = (int) height;
            m.x = (int) (m.y * map_rate);
        }

        MiniMapRect.sizeDelta = m;

        // Runs after sizeDelta is set, because both loaders place their markers from
        // MiniMapRect.rect.
        LoadNpcs();
        LoadTeleport();
    }

    private void LoadTeleport()
    {
        teleportTemplate.SetActive(false);
        // Iterates a copy so that removing items from teleportList inside the loop does not break
        // the enumeration.
        foreach (var npcItem in teleportList.ToArray())
        {
            Destroy(npcItem.gameObject);
            teleportList.Remove(npcItem);
        }

        // Inside a copy the old markers are still cleared, but no new ones are added.
        if (GameManager.IsInCopy)
        {
            return;
        }

        // Only teleporters whose From equals the current map name are shown, each labelled with
        // its Target name.
        foreach (var teleporter in MetaTable<TeleporterObject>.ItemList.Where(p => p.From == MapManager.Meta.Name))
        {
            var x = ((float) teleporter.TeleportPosition.X / o_map_width) * MiniMapRect.rect.width;
            var y = ((float) teleporter.TeleportPosition.Y / o_map_height) * MiniMapRect.rect.height;

            var go = Instantiate(teleportTemplate, MiniMapRect.transform, true);
            go.transform.localPosition = new Vector2(x, y) - new Vector2(MiniMapRect.rect.width / 2, MiniMapRect.rect.height / 2);
            go.name = teleporter.Target;
            go.SetActive(true);
            go.GetComponent<Text>().text = "至" + teleporter.Target;
            teleportList.Add(go);
        }
    }

    private void LoadNpcs()
    {
        npcItemTemplate.SetActive(false);
        // The query is deferred and runs in the foreach below. It keeps NPCs on this map that have
        // a non-zero position and ShowInMiniMap set.
        var npcs = MetaTable<NpcObject>.ItemList.Where(p => p.Map.Name == MapManager.Meta.Name && !p.Position.IsZero && p.ShowInMiniMap);
        foreach (var npcItem in npcItemList.ToArray())
        {
            Destroy(npcItem.gameObject);
            npcItemList.Remove(npcItem);
        }

        if (GameManager.IsInCopy)
        {
            return;
        }

        Debug.LogFormat("--------- {0},{1}", MiniMapRect.rect.width, MiniMapRect.rect.height);
        foreach (var teleporter in npcs)
        {
            var x = ((float) teleporter.Position.X / o_map_width) * MiniMapRect.rect.width;
            var y = ((float) teleporter.Position.Y / o_map_height) * MiniMapRect.rect.height;

            var go = Instantiate(npcItemTemplate, MiniMapRect.transform, true);
            go.transform.localPosition = new Vector2(x, y) - new Vector2(MiniMapRect.rect.width / 2, MiniMapRect.rect.height / 2);
            go.name = teleporter.Name;
            go.SetActive(true);
            var npcItem = go.GetComponent<MiniMapNpcItem>();
            npcItem.SetName(teleporter, ObjectId.Empty);
            npcItemList.Add(npcItem);
        }
    }

    private void Update()
    {
        if (!isOpen)
        {
            return;
        }

        // Each link of the chain is checked because the hero or its binder may not exist yet.
        if (HeroManager.Instance != null && HeroManager.Instance.ViewModel != null && HeroManager.Instance.ViewModel.MyBinder != null)
        {
            var pos = VectorConverter.Vector2ToVector(HeroManager.Instance.ViewModel.MyBinder.transform.position);
            // The cast to byte for the bound properties drops any fraction.
            CurrentX = (byte) pos.X;
            CurrentY = (byte) pos.Y;

            var x = ((float) pos.X / o_map_width) * MiniMapRect.rect.width;
            var y = ((float) pos.Y / o_map_height) * MiniMapRect.rect.height;
            HeroTransform.localPosition = new Vector2(x, y) - new Vector2(MiniMapRect.rect.width / 2, MiniMapRect.rect.height / 2);
        }
    }
}
