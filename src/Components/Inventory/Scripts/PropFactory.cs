/*
 * Builds compiled populate functions for prop entities by reflection. A function is generated from
 * the properties that carry NetworkDataMemberAttribute, and it copies values out of a byte-keyed
 * network dictionary onto the entity. It also holds per-code configurations and a registry of live
 * prop view models keyed by concrete type name. PropViewModel instances add themselves to that
 * registry and send prop actions to the server. Subclasses such as TreasureMapViewModel render
 * model-specific text in OnUpdateModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

namespace Components.Inventory.Scripts
{
    public static class PropFactory
    {
        /// <summary>
        /// Pairs a populate function with a constructor-like delegate. The constructor takes an
        /// ObjectId, an int and a bool and returns a PropEntity.
        /// </summary>
        public struct ComponentConfig
        {
            public Func<Dictionary<byte, object>, PropEntity, PropEntity> PopulateFunc;
            public Func<ObjectId, int, bool, PropEntity> newFunc;
        }

        /// <summary>
        /// Holds these configurations, keyed by an int.
        /// </summary>
        public static Dictionary<int, ComponentConfig> _Dic = new Dictionary<int, ComponentConfig>();

        /// <summary>
        /// Keyed by the view model's runtime type name, so at most one entry exists per concrete
        /// type.
        /// </summary>
        public static Dictionary<string, PropViewModel> ViewModelDictionary = new Dictionary<string, PropViewModel>();

        /// <summary>
        /// Builds an expression block that casts t to type with TypeAs. A null result comes back
        /// when t is not of that type. For each writable property with a NetworkDataMember code,
        /// the block adds one call. List properties call ConvertList&lt;element type&gt;, and all
        /// other properties call HopeProtocol.ConvertSingle&lt;property type&gt;. Each call passes
        /// the dictionary, the code and the property as the last argument. The cast entity is added
        /// last, so it becomes the block's value and the lambda's return value.
        /// </summary>
        public static Func<Dictionary<byte, object>, PropEntity, PropEntity> GetPopulateFunc(Type type)
        {
            var dicParam = Expression.Parameter(typeof(Dictionary<byte, object>), "dic");
            var paramN = Expression.Parameter(typeof(PropEntity), "t");
            var cont = Expression.TypeAs(paramN, type);
            var exps = new List<Expression>();
            foreach (var prop in type.GetProperties())
            {
                if (!prop.CanWrite)
                {
                    continue;
                }

                var attr = prop.GetCustomAttribute(typeof(NetworkDataMemberAttribute)) as
                    NetworkDataMemberAttribute;
                if (attr == null)
                {
                    continue;
                }

                // A property counts as a list when its type implements non-generic IList. Its
                // first generic argument is taken as the element type.
                var listClassType = prop.PropertyType.GetInterfaces().FirstOrDefault(p => p == typeof(IList));
                if (listClassType != null)
                {
                    var convertMethodInfo = typeof(PropFactory).GetMethods().FirstOrDefault(p => p.Name == "ConvertList");
                    convertMethodInfo = convertMethodInfo.MakeGenericMethod(prop.PropertyType.GetGenericArguments()[0]);
                    exps.Add(Expression.Call(convertMethodInfo, dicParam, Expression.Constant(attr.Code),
                        Expression.Property(cont, prop)));
                }
                else
                {
                    var convertMethodInfo = typeof(HopeProtocol).GetMethods().FirstOrDefault(p => p.Name == "ConvertSingle")
                        ?.MakeGenericMethod(prop.PropertyType);
                    exps.Add(Expression.Call(convertMethodInfo, dicParam, Expression.Constant(attr.Code),
                        Expression.Property(cont, prop.Name)));
                }
            }

            exps.Add(cont);
            var block = Expression.Block(exps);
            var lambda = Expression.Lambda<Func<Dictionary<byte, object>, PropEntity, PropEntity>>(block, dicParam, paramN);
            return lambda.Compile();
        }

        /// <summary>
        /// Leaves prop untouched when the code is missing or its value is null. Otherwise it reuses
        /// the existing list after clearing it, or creates one, and then adds every element cast to
        /// T. Cast&lt;T&gt; throws InvalidCastException when an element is not a T.
        /// </summary>
        public static void ConvertList<T>(Dictionary<byte, object> dic, byte code, ref ObservableList<T> prop)
        {
            if (dic.TryGetValue(code, out var value))
            {
                if (value == null)
                {
                    return;
                }

                if (prop == null)
                {
                    prop = new ObservableList<T>();
                }
                else
                {
                    prop.Clear();
                }

                prop.AddRange(((IList)value).Cast<T>());
            }
        }
    }

    public abstract class PropViewModel : BindableMonoBehaviour
    {
        /// <summary>
        /// Reading Id needs Model to be set first, because it dereferences Model directly.
        /// </summary>
        public ObjectId Id => Model.Id;
        public PropEntity Model { get; set; } = null;
        public string Name { get; set; }
        public string Desc { get; set; }
        public ObservableList<MenuItemViewModel> MenuItemList { get; } = new ObservableList<MenuItemViewModel>();
        public Sprite Sprite { get; set; }
        public ICommand DeleteCommand { get; set; }
        public bool ShowMenu
        {
            get { return _showActionList; }
            set { SetProperty(ref _showActionList, value); }
        }

        public string CustomContent
        {
            get { return _customContent; }
            set { SetProperty(ref _customContent, value); }
        }

        protected Doozy.Engine.UI.UIView _view;
        private bool _showActionList;
        private string _customContent;

        protected PropFactory.ComponentConfig PropConfig;

        /// <summary>
        /// Removing any existing entry before Add avoids the duplicate-key exception, so the most
        /// recently awoken instance of each concrete type is the one registered.
        /// </summary>
        void Awake()
        {
            if (PropFactory.ViewModelDictionary.ContainsKey(this.GetType().Name))
            {
                PropFactory.ViewModelDictionary.Remove(this.GetType().Name);
            }

            PropFactory.ViewModelDictionary.Add(this.GetType().Name, this);
        }

        public void Rebind()
        {
        }

        private void OnActionListCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// Sends a PropOperation carrying this prop's Id and the chosen menu code, then hides
        /// _view. A subclass must assign _view before this runs.
        /// </summary>
        protected void DoAction(MenuItemViewModel vm)
        {
            NetworkFactory.SendOperation(Hope.Common.Code.OperationCode.PropOperation,
                new object[] { Id, vm.Code });
            _view.Hide(false);
        }

        public virtual void OnUpdateModel()
        {
        }

        /// <summary>
        /// Describes one menu entry. It holds its label, the byte code sent to the server and the
        /// command bound to its click.
        /// </summary>
        public class MenuItemViewModel : BindableObject
        {
            private string _name;

            public string Name
            {
                get { return _name; }
                set { SetProperty(ref _name, value); }
            }

            private byte _code;

            public byte Code
            {
                get { return _code; }
                set { SetProperty(ref _code, value); }
            }

            private ICommand _clickCommand;

            public ICommand ClickCommand
            {
                get { return _clickCommand; }
                set { SetProperty(ref _clickCommand, value); }
            }
        }

        private void Delete()
        {
        }
    }

    public class TreasureMapViewModel : PropViewModel
    {
        public override void OnUpdateModel()
        {
            // The cast throws when Model is not a TreasureMapEntity. A map "A" at X 3 and Y 5
            // renders as "A(3,5)".
            var model = (TreasureMapEntity)Model;
            CustomContent = $"{model.Map}({model.X},{model.Y})";
        }
    }
}
