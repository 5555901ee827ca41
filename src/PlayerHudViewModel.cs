/*
 * Feeds the player HUD bindings: level, icon sprite, and the HP and MP bar fractions. It registers
 * itself as a binding source in Awake and listens for DBUpdateEvent while enabled. On a Player
 * update it recomputes each value from the PlayerEntity.
 */
using System;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;

public class PlayerHudViewModel : BindableMonoBehaviour
{
    public static PlayerHudViewModel Instance;

    public int Level
    {
        get => _level;
        set => SetProperty(ref _level, value);
    }

    private int _level;

    public string Sprite
    {
        get => _sprite;
        set => SetProperty(ref _sprite, value);
    }

    private string _sprite;

    public float HpBar
    {
        get => _hpBar;
        set => SetProperty(ref _hpBar, value);
    }

    private float _hpBar;

    public float MpBar
    {
        get => _MpBar;
        set => SetProperty(ref _MpBar, value);
    }

    private float _MpBar;

    void Awake()
    {
        Instance = this;
        
        // Starting fills that are shown until the first Player update arrives.
        HpBar = 0.8f;
        MpBar = 0.5f;

        BindingHelper.AddSource("PlayerHudViewModel", this);
    }

    private void OnEnable()
    {
        Doozy.Engine.Message.AddListener<DBUpdateEvent>(OnDbUpdated);
    }

    private void OnDisable()
    {
        Doozy.Engine.Message.RemoveListener<DBUpdateEvent>(OnDbUpdated);
    }

    private void OnDbUpdated(DBUpdateEvent obj)
    {
        if (obj.EntityType == TableTypeCode.Player)
        {
            var user = (PlayerEntity)obj.Item;
            Level = user.Level;
            // Each bar is current over max, computed in float. For example, Hp 30 of HpMax 120
            // gives 0.25, while an HpMax of 0 gives Infinity or NaN rather than an exception.
            HpBar = (float)user.Attribute.Hp / (float)user.Attribute.HpMax;
            MpBar = (float)user.Attribute.Mp / (float)user.Attribute.MpMax;
            var meta = HeroManager.CharacterMeta.ModelMeta;
            // The sprite keeps its last value when the character has no model meta.
            if (meta != null)
            {
                Sprite = meta.IconPrefab;
            }
        }
    }
}
