using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zalbefen.Module
{
    /// <summary>
    /// Runs view-model methods as commands; a command can run while every flag named by its
    /// <see cref="CanExecuteAttribute"/> is true.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ViewModelExtensions
    {
        private static readonly ConcurrentDictionary<Tuple<Type, string>, MethodInfo> commandMethods = new ConcurrentDictionary<Tuple<Type, string>, MethodInfo>();
        private static readonly ConcurrentDictionary<Type, HashSet<string>> flagNames = new ConcurrentDictionary<Type, HashSet<string>>();
        private static readonly ConditionalWeakTable<INotifyPropertyChanged, object> watched = new ConditionalWeakTable<INotifyPropertyChanged, object>();
        private static readonly Subject<PropertyChangedEventArgs> flagChanged = new Subject<PropertyChangedEventArgs>();

        /// <summary>
        /// Fires when a flag property of a view model whose commands were queried changes.
        /// </summary>
        public static IObservable<PropertyChangedEventArgs> FlagChanged
        {
            get { return flagChanged; }
        }

        public static bool CanCommandExecute(this INotifyPropertyChanged viewModel, string command, object parameter)
        {
            var method = GetCommandMethod(viewModel, command);
            if (method == null)
                return false;

            // Watched from the first query on, so a later flag change requeries the command. The
            // handler is static, so the view model stays collectable.
            watched.GetValue(viewModel, vm =>
            {
                vm.PropertyChanged += OnPropertyChanged;
                return flagChanged;
            });

            var attribute = (CanExecuteAttribute)Attribute.GetCustomAttribute(method, typeof(CanExecuteAttribute));
            return attribute == null || attribute.Flags.All(flag =>
            {
                var property = viewModel.GetType().GetProperty(flag, BindingFlags.Public | BindingFlags.Instance);
                return property != null && Equals(property.GetValue(viewModel, null), true);
            });
        }

        public static void ExecuteCommand(this INotifyPropertyChanged viewModel, string command, object parameter)
        {
            var method = GetCommandMethod(viewModel, command);
            if (method == null)
                throw new MissingMethodException(viewModel.GetType().FullName, command);

            method.Invoke(viewModel, method.GetParameters().Length == 1 ? new[] { parameter } : null);
        }

        /// <summary>
        /// Commands are public methods that are not property accessors, other special methods or
        /// generic methods, and take at most one parameter.
        /// </summary>
        public static bool IsValidCommandMethod(this MethodInfo method)
        {
            return !method.IsSpecialName && !method.IsGenericMethod && method.GetParameters().Length <= 1;
        }

        private static MethodInfo GetCommandMethod(INotifyPropertyChanged viewModel, string command)
        {
            return commandMethods.GetOrAdd(Tuple.Create(viewModel.GetType(), command), key => key.Item1.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == key.Item2 && m.IsValidCommandMethod()));
        }

        private static HashSet<string> GetFlagNames(Type type)
        {
            return flagNames.GetOrAdd(type, t => new HashSet<string>(t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Select(m => (CanExecuteAttribute)Attribute.GetCustomAttribute(m, typeof(CanExecuteAttribute)))
                .Where(a => a != null)
                .SelectMany(a => a.Flags)));
        }

        private static void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (GetFlagNames(sender.GetType()).Contains(args.PropertyName))
                flagChanged.OnNext(args);
        }
    }
}
