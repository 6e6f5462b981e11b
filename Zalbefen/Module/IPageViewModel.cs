using System;
using System.ComponentModel;

namespace Zalbefen.Module
{
    /// <summary>
    ///     Defines a Zalbefen Module Page View Model.
    /// </summary>
    /// <remarks>
    ///     When using the Zalbefen module framework, the <see cref="Views.Module" /> class is used to represent a Zalbefen
    ///     module.
    /// </remarks>
    public interface IPageViewModel : INotifyPropertyChanged, IActivatable, IDisposable
    {
        /// <summary>
        ///     Gets the description of this <see cref="Views.Module" />.
        /// </summary>
        string ModuleDescription
        {
            // Only a getter is part of the contract; implementations can report changes through
            // INotifyPropertyChanged.
            get;
        }

        /// <summary>
        ///     Gets the title of this <see cref="Views.Module" />.
        /// </summary>
        string ModuleTitle
        {
            // Read-only here, like ModuleDescription.
            get;
        }

        /// <summary>
        ///     Closes this <see cref="IPageViewModel" />.
        /// </summary>
        void Close();

        /// <summary>
        ///     Gets the service of type <typeparamref name="T" />.
        /// </summary>
        /// <typeparam name="T">The type of the service to get.</typeparam>
        /// <returns>The service or null if the requested service is not available.</returns>
        T GetService<T>() where T : class;

        /// <summary>
        ///     Navigates back.
        /// </summary>
        void NavigateBack();
    }
}
