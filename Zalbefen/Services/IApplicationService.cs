using System.Threading.Tasks;
using Zalbefen.Module;

namespace Zalbefen.Services
{
    /// <summary>
    /// Internal service for the application's status flags and for closing modules.
    /// </summary>
    interface IApplicationService
    {
        /// <summary>
        /// Sets the application flag.
        /// </summary>
        /// <param name="flag"><see cref="ApplicationStatusFlags"/> to set.</param>
        /// <param name="state">Value.</param>
        void SetApplicationFlag(ApplicationStatusFlags flag, bool state);

        /// <summary>
        /// Create a Task that completes if all modules are closed successfuly.
        /// </summary>
        /// <param name="modules">All modules to close</param>
        Task<bool> CreateCloseModulesTask(params IModule[] modules);
    }
}
