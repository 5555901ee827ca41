using System.Linq;
using Hope.Common.Code;
using Newtonsoft.Json;

namespace Hope.Common.Meta.Model
{
    /// <summary>
    /// A playable character (table CharacterObject). The model and the two skills are other
    /// tables' rows, named by id and looked up when read.
    /// </summary>
    public class CharacterObject
    {
        public byte Id { get; set; }
        public string CharacterName { get; set; }
        public string Desc { get; set; }
        public GenderTypeCode Gender { get; set; }
        public RaceTypeCode Race { get; set; }

        public string RaceDesc1 { get; set; }
        public string RaceDesc2 { get; set; }
        public string RaceDesc3 { get; set; }
        public string RaceDesc4 { get; set; }

        public int ModelId { get; set; }
        public int Skill1Id { get; set; }
        public int Skill2Id { get; set; }

        /// <summary>
        /// The ModelObject row with ModelId, or null.
        /// </summary>
        [JsonIgnore]
        public ModelObject ModelMeta => MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == ModelId);

        [JsonIgnore]
        public SpellObject Skill1 => MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == Skill1Id);

        /// <summary>
        /// The attributes that the four point totals give: each Hp point 10 health, each Mp point
        /// 10 mana, each Ap point 2 attack power and each Sp point 2 defence.
        /// </summary>
        public static void CalculateAttribute(int hpPoint, int mpPoint, int apPoint, int spPoint,
            out int health, out int mana, out int attackPower, out int def)
        {
            health = hpPoint * 10;
            mana = mpPoint * 10;
            attackPower = apPoint * 2;
            def = spPoint * 2;
        }

        [JsonIgnore]
        public SpellObject Skill2 => MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == Skill2Id);
    }
}
