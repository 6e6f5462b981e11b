using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zalbefen.Services;
using Zalbefen.Windows;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Represents the shell of application.
    /// </summary>
    public sealed class Shell : Control, IShellService
    {
        /// <summary>
        /// Bubbling routed event, so handlers on ancestors of the shell also receive it.
        /// </summary>
        public event RoutedEventHandler ExceptionThrown
        {
            add { this.AddHandler(Shell.ExceptionThrownEvent, value); }
            remove { this.RemoveHandler(Shell.ExceptionThrownEvent, value); }
        }

        /// <summary>
        /// Identifies the ExceptionThrown routed event.
        /// </summary>
        public static readonly RoutedEvent ExceptionThrownEvent = EventManager.RegisterRoutedEvent("ExceptionThrown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Shell));

        /// <summary>
        /// Regions register themselves here once initialized; the list only grows and duplicate
        /// names are not rejected.
        /// </summary>
        private readonly List<IRegion> _Regions = new List<IRegion>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Shell"/> class.
        /// </summary>
        public Shell()
        {
            this.DefaultStyleKey = typeof(Shell);
        }

        /// <summary>
        /// Gets or sets the title of the Application.
        /// </summary>
        public string Title
        {
            // Title is not stored on the shell; reads and writes go straight to the application
            // instance.
            get { return Zalbefen.Application.Instance.Title; }
            set { Zalbefen.Application.Instance.Title = value; }
        }

        internal void AddRegion(IRegion region)
        {
            this._Regions.Add(region);
        }

        /// <summary>
        /// Gets all registered regions.
        /// </summary>
        public IEnumerable<IRegion> Regions
        {
            // Read-only wrapper so callers cannot add regions except through AddRegion.
            get { return this._Regions.AsReadOnly(); }
        }

        /// <summary>
        /// Finds a Region based on its name.
        /// </summary>
        /// <param name="regionName">The name of the Region to find.</param>
        /// <returns>A Region having the <paramref name="regionName"/> if one is found. Otherwise null.</returns>
        public IRegion FindRegion(string regionName)
        {
            // Returns the first region with the name, so with duplicate names the earliest
            // registered wins; the match is ordinal and case-sensitive.
            return this._Regions.FirstOrDefault(region => region.Name == regionName);
        }
    }
}
