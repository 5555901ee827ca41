/*
 * Holds one battle unit's client-side state: identity, model box, seat, HP and MP, and the buff
 * map with its visual effects. Awake picks up the collider and any CharacterModelBox on the same
 * object and records the start position. Setup later overwrites these with server values and a
 * given box. Setup assigns Buffs last, and the Buffs setter rebuilds the buff visuals. Spawned
 * effects are tracked in two places: buffGameObjectList for crit effects and 灼烧.BuffInstance for
 * weapon flames. Both are destroyed when Buffs is reassigned, while OnDestroy destroys only those
 * in buffGameObjectList.
 */
using System.Collections.Generic;
using System.Linq;
using Hope.Common.Code;
using Hope.Common.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class BattleClientUnit1 : MonoBehaviour
{
    public BattleUnitId BattleUnitId;

    /// <summary>
    /// Unity 模型实例
    /// </summary>
    public CharacterModelBox ModelBox;

    [HideInInspector]
    public CharacterModel Model;

    /// <summary>
    /// 根节点相对自身父物体的原始位置，用于后续进退场动画等修正
    /// </summary>
    [HideInInspector]
    public Vector3 LocalOriginalPosition;

    public CombatSeat Seat;
    private BoxCollider coll;
    private int hp;

    /// <summary>
    /// Hp and Mp are stored as given, with no clamping to HpMax or MpMax and no change
    /// notification.
    /// </summary>
    public int Hp
    {
        get { return hp; }
        set { hp = value; }

    }

    private int mp;
    public int Mp
    {
        get { return mp; }
        set { mp = value; }
    }
    
    
    public string UnitName;
    private Assets.Scripts.BattleUnitBarViewModel.ItemViewModel _barVm;

    public GameObject TmpEffect;
    private int HpMax;
    private int MpMax;
    private bool disappear;

    private Dictionary<byte, byte> buffs = new Dictionary<byte, byte>();

    private List<GameObject> buffGameObjectList = new List<GameObject>();
    /// <summary>
    /// Holds the flame objects spawned for 灼烧 so the next Buffs assignment can destroy them.
    /// </summary>
    public ClientUnitBuff 灼烧 = new ClientUnitBuff();
    /// <summary>
    /// Assigning Buffs destroys the previously attached buff objects, then flames the weapon for a
    /// 灼烧 entry.
    /// </summary>
    public Dictionary<byte, byte> Buffs
    {
        get { return buffs; }
        set
        {
            buffs = value;
            //销毁所有的Buff
            foreach (var go in buffGameObjectList)
            {
                Destroy(go);
            }
            if (灼烧.BuffInstance != null)
            {
                // A copy is iterated because the loop body removes items from BuffInstance, and
                // changing a List while enumerating it throws.
                foreach (var item in 灼烧.BuffInstance.ToList())
                {
                    Destroy(item);
                    灼烧.BuffInstance.Remove(item);
                }
            }

            //添加buff到game Object当中，
            foreach (var kv in buffs)
            {
                //灼烧作为状态比较特殊，不能作为血条的状态，因为会和中毒的特效冲突
                //暂时为了让用户知道灼烧，会作为武器的火焰添加
                if (ModelBox.MeshRenderers != null && (BattleBuffType)kv.Key == BattleBuffType.灼烧)
                {
                    // The flame is parented to the first mesh renderer and moved to its local
                    // origin. PSMeshRendererUpdater then fits the effect to that renderer's
                    // object.
                    var weapon = ModelBox.MeshRenderers.FirstOrDefault();
                    var flame = Instantiate(BattleGround.Instance.Effect7);
                    flame.transform.parent = weapon.transform;
                    flame.transform.localPosition = Vector3.zero;
                    flame.transform.localRotation = new Quaternion();
                    flame.GetComponent<PSMeshRendererUpdater>().UpdateMeshEffect(weapon.gameObject);
                    灼烧.BuffInstance.Add(flame);
                }
            }
        }

    }

    public void 暴击()
    {
        // The prefab loads asynchronously, so the effect appears in the Completed callback after
        // this method returns. It is parented under ModelBox.Header and placed 0.6 units above it.
        Addressables.LoadAssetAsync<GameObject>("特效/暴击.prefab").Completed += (obj) =>
        {
            var t = obj.Result;
            var flame = Instantiate(t, ModelBox.Header.gameObject.transform, true);
            flame.transform.localPosition = new Vector3(0, 0.6f, 0);
            flame.transform.localRotation = t.transform.rotation;
            // Tracking the effect here lets the next Buffs assignment or OnDestroy destroy it.
            buffGameObjectList.Add(flame);
        };
    }
    
    /// <summary>
    /// ModelBox is set before Buffs because the Buffs setter reads ModelBox.MeshRenderers.
    /// LocalOriginalPosition is taken from the box's local position, replacing the value Awake
    /// recorded from this transform, and ResetPosition restores the box to it.
    /// </summary>
    public void Setup(BattleUnitId id, string unitName, CharacterModelBox box, int hp, int hpMax, int mp, int mpMax, CombatSeat seat , Dictionary<byte,byte> mybuffs)
    {
        BattleUnitId = id;
        UnitName = unitName;
        ModelBox = box;
        Model = box.Model;
        Seat = seat;
        LocalOriginalPosition = box.gameObject.transform.localPosition;
        HpMax = hpMax;
        Hp = hp;
        MpMax = mpMax;
        Mp = mp;
        Buffs = mybuffs;
    }

    protected void Awake()
    {
        coll = GetComponent<BoxCollider>();
        // When no CharacterModelBox is on this object, ModelBox stays null and Model is left unset
        // until Setup.
        ModelBox = GetComponent<CharacterModelBox>();
        if (ModelBox != null)
        {
            Model = ModelBox.Model;
        }

        LocalOriginalPosition = transform.localPosition;
    }

    /// <summary>
    /// 把模型位置恢复到初始状态（用在回合结束后的复位行为中）
    /// </summary>
    public void ResetPosition()
    {
        ModelBox.transform.localPosition = LocalOriginalPosition;
    }

    void OnDestroy()
    {
        foreach (var go in buffGameObjectList)
        {
            Destroy(go);
        }
    }
}
