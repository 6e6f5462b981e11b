using System;
using System.Collections.Generic;
using Zalbefen.Mapping;

namespace Zalbefen.Services
{
    public interface IModuleService
    {
        /// <summary>
        /// Gets all registered modules.
        /// </summary>
        IEnumerable<ModuleDefinition> ModuleDefinitions { get; }

        /// <summary>
        /// Gets an observable that reports when modules become available.
        /// </summary>
        IObservable<IEnumerable<ModuleDefinition>> ModuleDefinitionsChanged { get; }

        /// <summary>
        /// Gets an observable that reports when a region is missing.
        /// </summary>
        /// <remarks>
        /// This observable can be used to load additional modules when navigating between modules.
        /// </remarks>
        IObservable<RegionMissingArgs> RegionMissing { get; }

        /// <summary>
        /// Removes the given module from the collection of available modules.
        /// </summary>
        /// <param name="md">The <see cref="ModuleDefinition"/> to remove.</param>
        /// <returns>True if the specified module was removed; otherwise, false.</returns>
        bool RemoveModuleDefinition(ModuleDefinition md);
    }
}
