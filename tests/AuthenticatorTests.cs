/*
 * Runs DatabaseAuthenticatorService against a live PostgreSQL server through Npgsql. It checks
 * that signing in sets the application's authenticated flag, that signing out clears it and resets
 * the credentials, and that a rejected password leaves the user signed out.
 */
using Npgsql;
using Zalbefen.Components.Authenticator;

namespace Zalbefen.Tests
{
    /// <summary>
    /// Signs in against the PostgreSQL that test.sh starts, as the role zalbefen/zalbefen.
    /// </summary>
    public class AuthenticatorTests
    {
        private static DatabaseAuthenticatorService<NpgsqlConnection> Create(string password)
        {
            TestServices.Ensure();
            // The service fills these placeholders from its UserName and Password parameter
            // values. With pooling off, each sign-in opens a fresh connection.
            var service = new DatabaseAuthenticatorService<NpgsqlConnection>
            {
                ConnectionString = "Host=127.0.0.1;Database=postgres;Pooling=false;Username=%USERNAME%;Password=%PASSWORD%"
            };
            service["UserName"].Value = "zalbefen";
            service["Password"].Value = password;
            return service;
        }

        [Fact]
        public void SignInWithTheRightPasswordAndSignOutAgain()
        {
            var service = Create("zalbefen");
            service["UserName"].DefaultValue = "someone";

            service.Authenticate();

            Assert.True(service.IsAuthenticated);
            Assert.True(TestServices.Instance.Status.HasFlag(ApplicationStatusFlags.IsAuthenticated));

            service.Logout();
            // The flag is cleared asynchronously, so the test waits up to five seconds before
            // asserting.
            SpinWait.SpinUntil(() => !TestServices.Instance.Status.HasFlag(ApplicationStatusFlags.IsAuthenticated), 5000);

            Assert.False(TestServices.Instance.Status.HasFlag(ApplicationStatusFlags.IsAuthenticated));
            // After sign-out the user name falls back to its DefaultValue and the password is
            // cleared.
            Assert.Equal("someone", service["UserName"].Value);
            Assert.Null(service["Password"].Value);
        }

        [Fact]
        public void AWrongPasswordThrowsAndStaysSignedOut()
        {
            var service = Create("wrong");

            Assert.ThrowsAny<NpgsqlException>(() => service.Authenticate());
            Assert.False(service.IsAuthenticated);
        }
    }
}
