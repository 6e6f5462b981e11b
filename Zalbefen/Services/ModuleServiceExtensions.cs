using System;
using System.Linq;
using Zalbefen.Mapping;

namespace Zalbefen.Services
{
    /// <summary>
    /// Provides extension methods for the IModuleService.
    /// </summary>
    public static class ModuleServiceExtensions
    {
        /// <summary>
        /// Attempts to find the module definition with the specified name.
        /// </summary>
        /// <param name="moduleService"></param>
        /// <param name="name">The name or clr type of the module definition.</param>
        /// <returns>The module definition for the specified name or null if it could not be found.</returns>
        public static ModuleDefinition FindModuleDefinition(this IModuleService moduleService, string name)
        {
            // The first definition matching either its display name or its class name wins, so a
            // name clash between two modules resolves by list order.
            return moduleService.ModuleDefinitions.FirstOrDefault(md => md.Name == name || md.ModuleClass == name);
        }

        /// <summary>
        /// Opens the module associated with the specified name.
        /// </summary>
        /// <param name="moduleService"></param>
        /// <param name="name">The name or clr type of the module definition.</param>
        /// <param name="region"></param>
        /// <param name="argument"></param>
        /// <param name="startupPage"></param>
        public static void OpenModule(this IModuleService moduleService, string name, string region = null, object argument = null, string startupPage = null)
        {
            // Unlike FindModuleDefinition, a missing module is an error here rather than a null
            // result.
            var moduleDefinition = FindModuleDefinition(moduleService, name);
            if (moduleDefinition == null)
                throw new ArgumentException("Module '" + name + "' not found.");

            // Region, argument and startup page go through unchanged; null means the module's own
            // defaults.
            moduleDefinition.Open(region, argument, startupPage);
        }
    }
}
