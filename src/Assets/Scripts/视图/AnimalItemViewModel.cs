/*
 * View model for one animal in a list, created with the animal's ObjectId. Update fills it from a
 * byte-keyed dictionary, then resolves the animal's meta entry and model to derive its icon and
 * country. Every bindable property goes through SetProperty so bound views refresh on change,
 * while Meta and ModelMeta are plain fields that keep the looked-up records. Selected and
 * ClickCommand are not touched by Update and are left for the owner to set.
 */
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.视图
{
    public class AnimalItemViewModel : BindableObject
    {
        /// <summary>
        /// Set by Update to the AnimalObject whose Id matches the animal type read from the
        /// dictionary.
        /// </summary>
        public AnimalObject Meta;
        public ModelObject ModelMeta;

        public AnimalItemViewModel(ObjectId id)
        {
            Id = id;
        }

        /// <summary>
        /// Keys 1 to 4 hold type id, nickname, level and active flag; each is read as the type its
        /// variable declares, for example key 1 as a short.
        /// </summary>
        public void Update(Dictionary<byte, object> dic)
        {
            GameUtils.TryReadDic(dic, 3, out int level);
            GameUtils.TryReadDic(dic, 1, out short animalTypeId);
            GameUtils.TryReadDic(dic, 2, out string nick);
            GameUtils.TryReadDic(dic, 4, out bool active);
            Level = level;
            AnimalType = animalTypeId;
            AnimalName = nick;
            // Meta is found by matching the short type id; its PrefabModel then gives the icon,
            // and Meta also supplies the country, so the assignments below depend on this lookup.
            Meta = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == animalTypeId);
            ModelMeta = Meta.PrefabModel;
            // Sprite holds the model's IconPrefab string, not a loaded sprite.
            Sprite = ModelMeta.IconPrefab;
            Active = active;
            Country = Meta.Country;
        }

        private ObjectId _id;
        /// <summary>
        /// Set from the constructor; Update does not change it.
        /// </summary>
        public ObjectId Id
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

        private CountryTypeCode _country;
        public CountryTypeCode Country
        {
            get
            {
                return _country;
            }
            set
            {
                SetProperty(ref _country, value, nameof(Country));
            }
        }

        private ICommand _clickCommand;
        /// <summary>
        /// 点击命令
        /// </summary>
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
        /// <summary>
        /// 是否游戏中
        /// </summary>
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

        private bool _active;
        /// <summary>
        /// 是否激活
        /// </summary>
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                SetProperty(ref _active, value, nameof(Active));
            }
        }

        private string _animalName;
        /// <summary>
        /// 动物名称
        /// </summary>
        public string AnimalName
        {
            get
            {
                return _animalName;
            }
            set
            {
                SetProperty(ref _animalName, value, nameof(AnimalName));
            }
        }

        private string _modelName;
        /// <summary>
        /// Not assigned by Update or the constructor.
        /// </summary>
        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                SetProperty(ref _modelName, value, nameof(ModelName));
            }
        }

        /// <summary>
        /// Holds the animal type id from dictionary key 1, widened from short to int.
        /// </summary>
        private int _animalType;
        /// <summary>
        /// 动物类型
        /// </summary>
        public int AnimalType
        {
            get
            {
                return _animalType;
            }
            set
            {
                SetProperty(ref _animalType, value, nameof(AnimalType));
            }
        }

        private int _level;
        /// <summary>
        /// 等级
        /// </summary>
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

        private string _sprite;
        /// <summary>
        /// 图标
        /// </summary>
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
    }
}
