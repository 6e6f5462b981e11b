using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace Zalbefen.Extensions
{
    /// <summary>
    /// Provides object extension methods.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ObjectExtensions
    {
        private static readonly ConcurrentDictionary<Type, Action<object>> cache = new ConcurrentDictionary<Type, Action<object>>();
        private static readonly Action<object> doNothing = (o) => { };

        internal static readonly ParameterExpression ObjParam = Expression.Parameter(typeof(object), "obj");

        /// <summary>
        /// Applies default values referenced with DefaultValueAttribute to the provided object.
        /// </summary>
        /// <param name="obj">The object to which the default values should be applied.</param>
        public static void ApplyDefaultValues(this object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // The setter delegate is built once per runtime type and reused, so later calls only
            // pay for the dictionary lookup.
            cache.GetOrAdd(obj.GetType(), Create)(obj);
        }

        /// <summary>
        /// Determines whether the value equals one of the given values.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        private static Action<object> Create(Type type)
        {
            // The object parameter is cast once into a typed local, and every setter call is made
            // on that local. Each default is converted to its property's type, so a null or an int
            // default fits a string or double setter.
            var objInstance = Expression.Variable(type);

            var methodCalls = new List<Expression> { Expression.Assign(objInstance, Expression.Convert(ObjParam, type)) };
            methodCalls.AddRange(type
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(prop => prop.CanWrite)
                .Select(prop => new { prop, attr = (DefaultValueAttribute[])prop.GetCustomAttributes(typeof(DefaultValueAttribute), false) })
                .Where(a => a.attr.Length > 0)
                .Select(a => Expression.Call(objInstance, a.prop.GetSetMethod(true), Expression.Convert(Expression.Constant(a.attr[0].Value), a.prop.PropertyType))));

            // The list always holds the cast assignment, so a count of one means the type has no
            // writable property with a default.
            if (methodCalls.Count == 1)
                return doNothing;

            var block = Expression.Block(new[] { objInstance }, methodCalls);

            // Compiling is costly, and the per-type cache above keeps it to one compile per type.
            return Expression.Lambda<Action<object>>(block, ObjParam).Compile();
        }
    }
}
