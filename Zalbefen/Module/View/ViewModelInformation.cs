using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zalbefen.Services;

namespace Zalbefen.Module.View
{
    /// <summary>
    /// Provides information about a specified ViewModel.
    /// </summary>
    public sealed class ViewModelInformation
    {
        #region Fields

        /// <summary>
        /// Cache key is (handler name, property name). A null result is cached too, so a handler
        /// registered later does not change keys already looked up on this instance.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<string, string>, PropertyInfo> extraPropertyCache = new ConcurrentDictionary<Tuple<string, string>, PropertyInfo>();
        private static readonly ConcurrentDictionary<Type, ViewModelInformation> informationCache = new ConcurrentDictionary<Type, ViewModelInformation>();
        /// <summary>
        /// Keys are scope names. Each handler receives the public instance properties and a base
        /// property name, and returns one property or null. RegisterExtraPropertyHandler writes to
        /// this plain Dictionary.
        /// </summary>
        private static readonly Dictionary<string, Func<PropertyInfo[], string, PropertyInfo>> extraPropertyHandlers = new Dictionary<string, Func<PropertyInfo[], string, PropertyInfo>>()
        {
            // Bool
            {"Selected", (properties, propertyName) =>
            {
                // If the naming service turns "Items" into "Item", this finds "SelectedItem".
                var singular = ServiceLocator.GetService<INamingService>().Singularize(propertyName);
                return properties.FirstOrDefault(p => p.Name == "Selected" + singular);
            }},

            // String
            {"Header", (properties, propertyName) => properties.FirstOrDefault(p => p.Name == propertyName + "Header")},

            // Number
            {"Max", (properties, propertyName) => properties.FirstOrDefault(p => p.Name == propertyName + "Maximum" || p.Name == propertyName + "Max" || p.Name == "Maximum" + propertyName || p.Name == "Max" + propertyName)},
            {"Min", (properties, propertyName) => properties.FirstOrDefault(p => p.Name == propertyName + "Minimum" || p.Name == propertyName + "Min" || p.Name == "Minimum" + propertyName || p.Name == "Min" + propertyName)}
        };
        /// <summary>
        /// Scope to property name cache, shared by all view model types.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> propertyNames = new ConcurrentDictionary<string, string>();

        #endregion

        #region Constructors

        private ViewModelInformation(Type viewModelType)
        {
            // Only public instance members are collected. Static and non-public methods and
            // properties are ignored.
            Methods = viewModelType.GetMethods(BindingFlags.Instance | BindingFlags.Public);
            CommandMethods = Methods.Where(m => m.IsValidCommandMethod()).ToArray();

            Properties = viewModelType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a list of candidate command methods on the ViewModel.
        /// </summary>
        public MethodInfo[] CommandMethods { get; private set; }

        /// <summary>
        /// Gets a list of methods on the ViewModel.
        /// </summary>
        public MethodInfo[] Methods { get; private set; }

        /// <summary>
        /// Gets a list of properties on the ViewModel.
        /// </summary>
        public PropertyInfo[] Properties { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the <see cref="System.Reflection.MethodInfo"/> for the method on the ViewModel with the specified name.
        /// </summary>
        public MethodInfo GetCommandMethod(string name)
        {
            return CommandMethods.FirstOrDefault(m => m.Name == name);
        }

        /// <summary>
        /// Gets the associated <see cref="System.Reflection.PropertyInfo"/> with the specified name on the ViewModel.
        /// </summary>
        public PropertyInfo GetProperty(string name)
        {
            return Properties.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Gets the associated extra <see cref="System.Reflection.PropertyInfo"/> for a property on the ViewModel.
        /// </summary>
        /// <param name="type">The type of information that is queried for.</param>
        public PropertyInfo GetExtraProperty(string type, string scope)
        {
            if (scope == null)
                throw new ArgumentNullException("scope");

            // The scope is reduced to its last segment before caching, so "Customer.Name" and
            // "Name" share one entry.
            return extraPropertyCache.GetOrAdd(Tuple.Create(type, GetPropertyName(scope)), FindExtraProperty);
        }

        private PropertyInfo FindExtraProperty(Tuple<string, string> info)
        {
            Func<PropertyInfo[], string, PropertyInfo> factory;
            if (!extraPropertyHandlers.TryGetValue(info.Item1, out factory))
                return null;

            return factory(Properties, info.Item2);
        }

        /// <summary>
        /// Gets a value which contains all built-in scopes.
        /// </summary>
        public static string[] ExtraPropertyHandlers
        {
            get { return extraPropertyHandlers.Keys.ToArray(); }
        }

        /// <summary>
        /// Gets the information for a specific ViewModel.
        /// </summary>
        public static ViewModelInformation Get(object viewModel)
        {
            if (viewModel == null)
                return null;

            // One instance per runtime type, built once and kept for the life of the process. A
            // null view model gives null.
            return informationCache.GetOrAdd(viewModel.GetType(), type => new ViewModelInformation(type));
        }

        /// <summary>
        /// Gets the associated <see cref="System.String"/> for the scope.
        /// </summary>
        public static string GetPropertyName(string scope)
        {
            // "Order.Customer.Name" gives "Name". A scope with no dot, or whose only dot is at
            // index 0, is returned unchanged, so ".Name" stays ".Name".
            return propertyNames.GetOrAdd(scope, name =>
                {
                    var index = name.LastIndexOf('.');
                    if (index <= 0)
                        return name;

                    return name.Substring(index + 1);
                });
        }

        /// <summary>
        /// Registers a handler which can inspect the ViewModel for extra property information.
        /// </summary>
        /// <param name="scope">The scope which triggers the extra property finding.</param>
        /// <param name="handler">
        /// A <see cref="T:Func{PropertyInfo[], string, PropertyInfo}"/> which gets the properties from the ViewModel, 
        /// the base name for the type and must return a <see cref="System.Reflection.PropertyInfo"/>.
        /// </param>
        public static void RegisterExtraPropertyHandler(string scope, Func<PropertyInfo[], string, PropertyInfo> handler)
        {
            // Replaces any handler already registered under this scope, built-in ones included.
            extraPropertyHandlers[scope] = handler;
        }
        #endregion
    }
}
