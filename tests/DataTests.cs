/*
 * Exercises the data layer with in-memory contexts. It covers how a ModuleViewModel<TContext>
 * picks a constructor when it creates its context, how DefaultValue attributes are applied, how a
 * module's HasChanges follows its context, and how the LINQ to SQL provider behaves when
 * read-only. Activation runs against one shared authenticator whose UserName is set to a fixed
 * value, so the filled-in connection string can be checked.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using Zalbefen.Components.Authenticator;
using Zalbefen.Extensions;
using Zalbefen.Model;
using Zalbefen.Module;
using Zalbefen.Module.Providers;
using Zalbefen.Services;

namespace Zalbefen.Tests
{
    public class Order
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// A context that is its own provider, over lists in memory.
    /// </summary>
    public class ListContext : IContextProvider
    {
        /// <summary>
        /// Three seeded orders. CreateQuery casts this list to any entity type, so only queries for
        /// Order can be enumerated.
        /// </summary>
        public readonly List<Order> Orders = new List<Order> { new Order { Id = 1 }, new Order { Id = 2 }, new Order { Id = 3 } };
        public readonly List<object> Added = new List<object>();
        public readonly List<object> Deleted = new List<object>();

        public object CreatedWith { get; protected set; }
        /// <summary>
        /// True while adds or deletes are pending; SaveChanges empties both lists, which brings it
        /// back to false.
        /// </summary>
        public bool HasChanges { get { return Added.Count + Deleted.Count > 0; } }
        public bool IsDisposed { get; private set; }
        public bool SupportsChanges { get { return true; } }

        public void Add<TEntity>(TEntity entity) where TEntity : class { Added.Add(entity); }
        public IQueryable<TEntity> CreateQuery<TEntity>() where TEntity : class { return Orders.Cast<TEntity>().AsQueryable(); }
        public void Delete<TEntity>(TEntity entity) where TEntity : class { Deleted.Add(entity); }
        public void Dispose() { IsDisposed = true; }
        public virtual void SaveChanges() { Added.Clear(); Deleted.Clear(); }
    }

    /// <summary>
    /// Has both a service constructor and a string constructor, and the test expects the service
    /// one to be chosen.
    /// </summary>
    public class ServiceContext : ListContext
    {
        public ServiceContext(IAuthenticatorService service) { CreatedWith = service; }
        public ServiceContext(string connectionString) { CreatedWith = connectionString; }
    }

    /// <summary>
    /// Has a string constructor and a parameterless one, and the string one is expected to win.
    /// </summary>
    public class StringContext : ListContext
    {
        public StringContext(string connectionString) { CreatedWith = connectionString; }
        public StringContext() { }
    }

    public class PlainContext : ListContext
    {
    }

    public class Defaults
    {
        /// <summary>
        /// The DefaultValue of null must override the initializer's value.
        /// </summary>
        [DefaultValue(null)]
        public string Note { get; set; } = "note";

        /// <summary>
        /// The int 1 must be converted to the double property's type.
        /// </summary>
        [DefaultValue(1)]
        public double Rate { get; set; }
    }

    /// <summary>
    /// Empty subclass that closes the generic module over a test context type.
    /// </summary>
    public class DataModule<TContext> : ModuleViewModel<TContext> where TContext : class
    {
    }

    public class DataTests
    {
        private static readonly AuthenticatorService authenticator = new AuthenticatorService { ConnectionString = "Server=%USERNAME%" };

        private static DataModule<TContext> Activate<TContext>() where TContext : class
        {
            TestServices.Ensure();
            // Fills the placeholder in the authenticator's connection string, so a string-taking
            // context receives 'Server=data'.
            authenticator["UserName"] = new Security.AuthenticatorParameter { Value = "data" };
            ServiceLocator.RegisterService(typeof(IAuthenticatorService), authenticator, false);
            var module = new DataModule<TContext>();
            // The tests read Context right after this line, so activation must already have
            // created it.
            module.IsActive = true;
            return module;
        }

        [Fact]
        public void TheContextIsCreatedWithTheBestConstructor()
        {
            Assert.Same(authenticator, ((ListContext)Activate<ServiceContext>().Context).CreatedWith);
            Assert.Equal("Server=data", ((ListContext)Activate<StringContext>().Context).CreatedWith);
            Assert.Null(Activate<PlainContext>().Context.CreatedWith);
        }

        [Fact]
        public void DefaultValuesAreConvertedToTheirPropertiesTypes()
        {
            var defaults = new Defaults();
            defaults.ApplyDefaultValues();

            Assert.Null(defaults.Note);
            Assert.Equal(1.0, defaults.Rate);
        }

        [Fact]
        public void AModuleSavesOnlyWhenItsContextHasChanges()
        {
            var module = Activate<PlainContext>();
            Assert.False(module.HasChanges);

            module.Context.Add(new Order { Id = 4 });
            Assert.True(module.HasChanges);

            module.SaveChanges();
            Assert.False(module.HasChanges);
        }

        [Fact]
        public void ALinqToSqlContextGetsAProviderThatRefusesChangesWhenReadOnly()
        {
            // ContextProviderFactory picks LinqToSqlProvider for a DataContext; once IsReadOnly is
            // set, adds and saves are refused.
            var provider = (LinqToSqlProvider)ContextProviderFactory.Create(new DataContext("Data Source=nowhere"));
            provider.IsReadOnly = true;

            Assert.False(provider.SupportsChanges);
            Assert.False(provider.HasChanges);
            Assert.Throws<InvalidOperationException>(() => provider.Add(new Order()));
            Assert.Throws<InvalidOperationException>(() => provider.SaveChanges());
        }
    }
}
