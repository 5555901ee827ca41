// Stand-in for Peppermint DataBinding's INotifyPropertyChanged and BindableObject (data-binding stand-in).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// Raised with (sender, property name) after a property value changed.
    /// </summary>
    public interface INotifyPropertyChanged
    {
        event Action<object, string> PropertyChanged;
    }

    /// <summary>
    /// Plain bindable class: SetProperty stores a new value and raises PropertyChanged.
    /// </summary>
    public class BindableObject : INotifyPropertyChanged
    {
        public event Action<object, string> PropertyChanged;

        /// <summary>
        /// Stores value and raises PropertyChanged when it differs from the field; returns whether
        /// it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Same as above, naming the property by an expression such as () => Name.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetProperty(ref field, value, ((MemberExpression)property.Body).Member.Name);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, propertyName);
        }
    }
}
