/*
 * Wraps one spell, picked by byte id, as a bindable object: the constructor copies display values
 * from the matching SpellObject into properties whose setters go through SetProperty, so bound
 * views get change notices. ClickCommand and Level are left for the caller to assign.
 */
using Peppermint.DataBinding;
using Hope.Common.Meta;
using System.Linq;
using Hope.Common.Meta.Model;

namespace Assets.Scripts.视图
{
    public class AnimalSpellViewModel: BindableObject
    {
        public byte Id;
        private string _sprite;

        /// <summary>
        /// When no SpellObject matches the id, Meta stays null and the display fields keep their
        /// defaults. The sprite is the spell's icon, and the description shows Level1.
        /// </summary>
        public AnimalSpellViewModel(byte id)
        {
            Id = id;
            // FirstOrDefault keeps the first row with this id, so a duplicate id later in the
            // table is ignored.
            Meta = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == id);
            if (Meta != null)
            {
                Sprite = Meta.Icon;
                SpellName = Meta.Name;
                SpellDesc = Meta.Level1;
            }
        }
        /// <summary>
        /// Meta is a plain field, so changing it later refreshes neither the display properties nor
        /// any binding.
        /// </summary>
        public SpellObject Meta;

        public string Sprite
        {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }

        
        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }
        private int _level;

        /// <summary>
        /// The constructor never sets Level, so it stays 0 until a caller assigns it.
        /// </summary>
        public int Level
        {
            get { return _level; }
            set { SetProperty(ref _level, value); }
        }
        private string _spellName;

        public string SpellName
        {
            get { return _spellName; }
            set { SetProperty(ref _spellName, value); }
        }
        private string _spellDesc;

        public string SpellDesc
        {
            get { return _spellDesc; }
            set { SetProperty(ref _spellDesc, value); }
        }
    }
}
