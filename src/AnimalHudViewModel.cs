/*
 * Keeps a HUD of the player's active pet in step with local database events, listening only while
 * enabled. List and update events for the Animal table feed UpdateAnimalHud, which copies the
 * level and an icon path from the matching animal meta record. A delete event for the pet
 * currently shown clears the HUD. HpBar and MpBar are set to 0.8 and 0.5 in Awake and are
 * otherwise changed only when they are zeroed on delete.
 */
using System.Linq;
using Doozy.Engine;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;

public class AnimalHudViewModel : BindableMonoBehaviour
{
    public static AnimalHudViewModel Instance;

    private AnimalEntity Model;

    private int _level;

    public int Level
    {
        get => _level;
        set => SetProperty(ref _level, value, "Level");
    }

    private string _sprite;

    public string Sprite
    {
        get => _sprite;
        set => SetProperty(ref _sprite, value, "Sprite");
    }

    private float _hpBar;

    public float HpBar
    {
        get => _hpBar;
        set => SetProperty(ref _hpBar, value, "HpBar");
    }

    private float _MpBar;

    public float MpBar
    {
        get => _MpBar;
        set => SetProperty(ref _MpBar, value, "MpBar");
    }

    void Awake()
    {
        Instance = this;
        HpBar = 0.8f;
        MpBar = 0.5f;
        BindingHelper.AddSource("AnimalHudViewModel", this);
    }

    private void OnEnable()
    {
        Message.AddListener<DBListEvent>(OnDbList);
        Message.AddListener<DBDeleteEvent>(OnDbDelete);
        Message.AddListener<DBUpdateEvent>(OnDbUpdate);
    }

    private void OnDisable()
    {
        Message.RemoveListener<DBListEvent>(OnDbList);
        Message.RemoveListener<DBDeleteEvent>(OnDbDelete);
        Message.RemoveListener<DBUpdateEvent>(OnDbUpdate);
    }

    private void OnDbUpdate(DBUpdateEvent obj)
    {
        if (obj.EntityType == TableTypeCode.Animal)
        {
            AnimalEntity model = (AnimalEntity)obj.Item;
            UpdateAnimalHud(model);
        }
    }

    private void OnDbList(DBListEvent obj)
    {
        if (obj.EntityType == TableTypeCode.Animal)
        {
            foreach (AnimalEntity model in obj.ItemList)
            {
                UpdateAnimalHud(model);
            }
        }
    }

    private void OnDbDelete(DBDeleteEvent obj)
    {
        // Model stays null until an active pet has been shown, so deletes before then are ignored.
        // The event id is unboxed to ObjectId for the comparison.
        if (obj.EntityType == TableTypeCode.Animal && Model != null && (ObjectId)obj.Id == Model.Id)
        {
            Level = 0;
            HpBar = 0;
            MpBar = 0;
            Sprite = "";
        }
    }

    void UpdateAnimalHud(AnimalEntity model)
    {
        // Inactive entities are skipped, so when a list holds several pets the last active one in
        // it wins. If the meta record or its model is missing, the level still updates but the
        // icon keeps its old value.
        if (model.Active)
        {
            Model = model;
            Level = model.Level;

            AnimalObject animal = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == model.AnimalTypeId);
            if (animal != null)
            {
                ModelObject mm = animal.PrefabModel;
                if (mm != null)
                {
                    Sprite = mm.IconPrefab;
                }
            }
        }
    }
}
