using System;
using System.Collections.ObjectModel;
using Expression = System.Linq.Expressions.Expression;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Zalbefen.Module.View.Markup
{
    /// <summary>
    /// The commands attached to an element. Each event command runs when the owner raises the
    /// event it names, with the owner as its parameter.
    /// </summary>
    public sealed class CommandCollection : Collection<ICommand>
    {
        /// <summary>
        /// Identifies the Commands attached property; reading it from markup creates the
        /// element's collection.
        /// </summary>
        public static readonly DependencyProperty CommandsProperty = DependencyProperty.RegisterAttached("Commands", typeof(CommandCollection), typeof(CommandCollection), new PropertyMetadata(null));

        private CommandCollection(DependencyObject owner)
        {
            Owner = owner;
        }

        public DependencyObject Owner { get; private set; }

        public static CommandCollection GetCommands(DependencyObject obj)
        {
            var commands = (CommandCollection)obj.GetValue(CommandsProperty);
            if (commands == null)
            {
                commands = new CommandCollection(obj);
                obj.SetValue(CommandsProperty, commands);
            }

            return commands;
        }

        /// <summary>
        /// Finds the element a markup extension's command is for: the target element, or the
        /// owner of the command collection it sits in. False inside a template, where the
        /// extension returns itself so WPF calls it again for each real control.
        /// </summary>
        internal static bool TryGetTarget(IServiceProvider serviceProvider, out UIElement target)
        {
            target = null;
            var providerService = serviceProvider == null ? null : serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (providerService == null)
                return true;
            if (providerService.TargetObject != null && providerService.TargetObject.GetType().FullName == "System.Windows.SharedDp")
                return false;

            var commandCollection = providerService.TargetObject as CommandCollection;
            target = commandCollection == null ? providerService.TargetObject as UIElement : commandCollection.Owner as UIElement;
            return true;
        }

        protected override void InsertItem(int index, ICommand item)
        {
            base.InsertItem(index, item);

            var eventCommand = item as IEventCommand;
            var owner = Owner as FrameworkElement;
            if (eventCommand == null || owner == null)
                return;

            eventCommand.UpdateTarget(owner, index);
            if (string.IsNullOrEmpty(eventCommand.EventName))
                return;

            var eventInfo = owner.GetType().GetEvent(eventCommand.EventName);
            if (eventInfo == null)
                throw new InvalidOperationException("Event '" + eventCommand.EventName + "' not found on " + owner.GetType().Name + ".");

            // A handler of the event's own delegate type that ignores the event arguments.
            Action execute = () =>
            {
                if (eventCommand.CanExecute(owner))
                    eventCommand.Execute(owner);
            };
            var parameters = Array.ConvertAll(eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters(), p => Expression.Parameter(p.ParameterType));
            eventInfo.AddEventHandler(owner, Expression.Lambda(eventInfo.EventHandlerType, Expression.Invoke(Expression.Constant(execute)), parameters).Compile());
        }
    }
}
