/*
 * Contract for signing users in and out. It holds named parameters and a connection string, and
 * raises change notifications for bound views.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Zalbefen.Mapping;
using Zalbefen.Security;

namespace Zalbefen.Services
{
    public interface IAuthenticatorService : IOverridableService, INotifyPropertyChanged
    {
        /// <summary>
        /// The indexer reaches a single parameter by key, alongside the Parameters sequence.
        /// </summary>
        AuthenticatorParameter this[string key] { get; set; }

        bool CanSignOut { get; set; }

        string ConnectionString { get; set; }

        string DisplayUserName { get; }

        IEnumerable<AuthenticatorParameter> Parameters { get; }

        bool IsAuthenticated { get; }

        bool TryAutomatedAuthenticate { get; }

        IEnumerable<ModuleDefinition> FilterActiveModuleDefinitions(IEnumerable<ModuleDefinition> moduleDefinitions);

        void Authenticate();

        void Logout();

        void ResetValues();
    }
}
