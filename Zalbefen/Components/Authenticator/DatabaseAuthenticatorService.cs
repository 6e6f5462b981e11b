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
        /// Opens a connection with the user's values put into the connection string and signs in
        /// only when it opens; a refused connection throws and leaves the user signed out.
        /// </summary>
        public override void Authenticate()
        {
            using (var connection = GetConnection())
            {
                if (string.IsNullOrEmpty(connection.ConnectionString))
                    connection.ConnectionString = ConnectionString;

                connection.Open();
                OnConnectionOpened(connection);
            }

            base.Authenticate();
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
