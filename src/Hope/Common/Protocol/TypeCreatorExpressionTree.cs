using System;
using System.Linq.Expressions;

namespace Hope.Common.Protocol
{
    /// <summary>
    /// Creates T through its public parameterless constructor, compiled once; a type without one
    /// gives false.
    /// </summary>
    public static class TypeCreatorExpressionTree<T> where T : class
    {
        private static readonly Func<T> creator = typeof(T).GetConstructor(Type.EmptyTypes) == null
            ? null
            : Expression.Lambda<Func<T>>(Expression.New(typeof(T))).Compile();

        public static bool TryCreate(out T item)
        {
            item = creator?.Invoke();
            return item != null;
        }
    }
}
