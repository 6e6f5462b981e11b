/*
 * Extends ICommand with an event name and a target update taking an element and index.
 */
using System.Windows;
using System.Windows.Input;

namespace Zalbefen.Module.View.Markup
{
    internal interface IEventCommand : ICommand
    {
        string EventName { get; }

        void UpdateTarget(FrameworkElement element, int index);
    }
}
