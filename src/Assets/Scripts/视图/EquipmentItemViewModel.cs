/*
 * View model for one equipment slot, tied to an EquipmentPartTypeCode and starting out with that
 * part's level-1 equipment from the meta table. SetMeta copies id, level, name and icon from an
 * EquipmentObject. It then looks up two optional add-ons by prop type id, SBObject and XQObject,
 * and each one found can replace the icon and set its own level and flag. SetBaseMeta does the
 * same copy without the add-on lookups. All bindable values pass through SetProperty so bound
 * views update.
 */
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Peppermint.DataBinding;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.视图
{
    public class EquipmentItemViewModel : BindableObject
    {
        public EquipmentObject Meta;
        /// <summary>
        /// Fixed by the constructor; Reset uses it to pick the default equipment.
        /// </summary>
        public EquipmentPartTypeCode Part;

        public EquipmentItemViewModel(EquipmentPartTypeCode part)
        {
            Part = part;
            // Reset runs in the constructor so a new slot already shows its part's level-1
            // equipment, if the table has one.
            Reset();
        }

        /// <summary>
        /// A null meta leaves every value as it was; otherwise the flags are cleared first and set
        /// again only by matching add-ons.
        /// </summary>
        public void SetMeta(EquipmentObject meta, short sbPropId, short xqPropId)
        {
            if (meta == null)
            {
                return;
            }
            Meta = meta;
            Id = Meta.Id;
            Level = Meta.Level;
            Name = Meta.Name;
            Sprite = Meta.Icon;

            // Both flags are cleared before the lookups so an add-on from an earlier call does not
            // stay flagged; SBLevel and XQLevel are written only when a match is found.
            HasSB = false;
            HasXQ = false;
            SBObject sb = MetaTable<SBObject>.ItemList.FirstOrDefault(p => p.PropTypeId == sbPropId);
            if (sb != null)
            {
                Sprite = sb.Icon;
                HasSB = true;
                SBLevel = sb.Level;
            }
            // The XQ lookup runs after the SB one, so with both matched the XQ icon wins: Sprite
            // goes from Meta.Icon to sb.Icon to xq.Icon, and HasSB and HasXQ are both true.
            XQObject xq = MetaTable<XQObject>.ItemList.FirstOrDefault(p => p.PropTypeId == xqPropId);
            if (xq != null)
            {
                Sprite = xq.Icon;
                HasXQ = true;
                XQLevel = xq.Level;
            }
        }
        /// <summary>
        /// Like SetMeta without the add-on lookups: Sprite stays at Meta.Icon and both flags are
        /// false, while SBLevel and XQLevel keep their previous values.
        /// </summary>
        public void SetBaseMeta(EquipmentObject meta)
        {
            if (meta == null)
            {
                return;
            }
            Meta = meta;
            Id = Meta.Id;
            Level = Meta.Level;
            Name = Meta.Name;
            Sprite = Meta.Icon;

            HasSB = false;
            HasXQ = false;
        }
        public void Reset()
        {
            // Takes the first table entry for this part at level 1; if none exists, Meta becomes
            // null and the other properties are left unchanged.
            Meta = MetaTable<EquipmentObject>.ItemList.FirstOrDefault(p => p.Part == Part && p.Level == 1);
            if (Meta != null)
            {
                // Reuses SetMeta to copy id, level, name and icon from the default entry.
                SetMeta(Meta, 0, 0);
            }
        }
        private int _id;
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                SetProperty(ref _id, value, nameof(Id));
            }
        }

        private int _level;
        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                SetProperty(ref _level, value, nameof(Level));
            }
        }

        private byte _sblevel;
        public byte SBLevel
        {
            get
            {
                return _sblevel;
            }
            set
            {
                SetProperty(ref _sblevel, value, nameof(SBLevel));
            }
        }

        private byte _xqlevel;
        public byte XQLevel
        {
            get
            {
                return _xqlevel;
            }
            set
            {
                SetProperty(ref _xqlevel, value, nameof(XQLevel));
            }
        }
        private bool _hasSB;
        public bool HasSB
        {
            get
            {
                return _hasSB;
            }
            set
            {
                SetProperty(ref _hasSB, value, nameof(HasSB));
            }
        }
        private bool _hasXQ;
        public bool HasXQ
        {
            get
            {
                return _hasXQ;
            }
            set
            {
                SetProperty(ref _hasXQ, value, nameof(HasXQ));
            }
        }

        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value, nameof(Name));
            }
        }

        private string _sprite;

        public string Sprite
        {
            get
            {
                return _sprite;
            }
            set
            {
                SetProperty(ref _sprite, value, nameof(Sprite));
            }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get
            {
                return _clickCommand;
            }
            set
            {
                SetProperty(ref _clickCommand, value, nameof(ClickCommand));
            }
        }

        private bool _selected;

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                SetProperty(ref _selected, value, nameof(Selected));
            }
        }
    }
}
