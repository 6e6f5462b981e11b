using System.Data.Common;
using Zalbefen.Services;

namespace Zalbefen.Components.Authenticator
{
    /// <summary>
    /// The connection type needs a public parameterless constructor so the default GetConnection
    /// can create one without configuration.
    /// </summary>
    public class DatabaseAuthenticatorService<TConnection> : AuthenticatorService where TConnection : DbConnection, new()
    {
        public DatabaseAuthenticatorService()
        {
            AddUserNamePasswordParameters();
        }

        /// <summary>
        /// Override to supply a configured connection, for example one with a connection string
        /// set.
        /// </summary>
        protected virtual TConnection GetConnection()
        {
            return new TConnection();
        }

        protected virtual void OnConnectionOpened(TConnection connection)
        {
        }
    }
}
