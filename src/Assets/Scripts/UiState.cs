using Assets.Scripts.视图;
using Hope.Common.Meta.Model;
using MongoDB.Bson;

namespace Assets.Scripts
{
    /// <summary>
    /// What the player last picked in one view, for the view it opens to read: the selected hero,
    /// skill, equipment and prop.
    /// </summary>
    public static class UiState
    {
        public static AnimalItemViewModel SelectedAnimal;
        public static AnimalSpellViewModel SelectedAnimalSpell;
        public static EquipmentObject SelectedPlayerEquipment;
        public static EquipmentObject SelectedAnimalEquipment;
        public static ObjectId SelectedPropId;
    }
}
