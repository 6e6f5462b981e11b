using System;
using System.Reflection;
using Zalbefen.Model;

namespace Zalbefen.Module
{
    /// <summary>
    /// Prepares view models: a data block needs its module, and page view models have no other
    /// way to reach it.
    /// </summary>
    internal static class Initializer
    {
        /// <summary>
        /// Gives each public, settable data block property of the target that is still null a new
        /// DataBlock of its entity type over the module.
        /// </summary>
        public static void Apply(object target, ModuleViewModelBase module)
        {
            foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = property.PropertyType;
                if (!type.IsGenericType || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0)
                    continue;

                var definition = type.GetGenericTypeDefinition();
                if ((definition == typeof(IDataBlock<>) || definition == typeof(DataBlock<>)) && property.GetValue(target, null) == null)
                    property.SetValue(target, Activator.CreateInstance(typeof(DataBlock<>).MakeGenericType(type.GetGenericArguments()), module), null);
            }
        }
    }
}
