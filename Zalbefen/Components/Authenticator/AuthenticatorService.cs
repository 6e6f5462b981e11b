using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using Zalbefen.Module;
using Zalbefen.Security;
using Zalbefen.Mapping;
using Zalbefen.Services;
using Zalbefen.Windows;
using Zalbefen.Extensions;

namespace Zalbefen.Components.Authenticator
{
	/// <summary>
	/// Represents the AuthenticatorService that is responsible for authenticating Zalbefen Applications.
	/// </summary>
	public class AuthenticatorService : IAuthenticatorService
	{
		/// <summary>
		/// Occurs when [property changed].
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = (_, __) => { };

		/// <summary>
		/// Sign-out is allowed by default, but CanSignOut also requires IsAuthenticated.
		/// </summary>
		private bool _canSignOut = true;
		private bool _isAuthenticated;
		private string _connectionString = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthenticatorService"/> class.
		/// </summary>
		public AuthenticatorService()
		{
			Parameters = new AuthenticatorObservableCollection();

			// Without a "Zalbefen" connection string entry, ConnectionString stays empty.
			var connectionStringSetting = ConfigurationManager.ConnectionStrings["Zalbefen"];
			if (connectionStringSetting != null)
				ConnectionString = connectionStringSetting.ConnectionString;
		}

		/// <summary>
		/// Gets the <see cref="AuthenticatorParameter"/> with the specified key.
		/// </summary>
		public virtual AuthenticatorParameter this[string key]
		{
			get
			{
				return Parameters.FirstOrDefault(param => string.Equals(param.Name, key, StringComparison.InvariantCultureIgnoreCase));
			}
			// Adds the parameter only when no parameter has that name; assigning to an existing
			// name is ignored. The value's Name is set to the key.
			set
			{
				var param = this[key];
				if (param == null)
				{
					if (!string.Equals(value.Name, key, StringComparison.InvariantCultureIgnoreCase))
						value.Name = key;

					Parameters.Add(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance can sign-out.
		/// </summary>
		public virtual bool CanSignOut
		{
			get
			{
				return IsAuthenticated && _canSignOut;
			}
			set
			{
				_canSignOut = value;
				SendPropertyChanged("CanSignOut");
			}
		}

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>
		/// The connection string.
		/// </value>
		public virtual string ConnectionString
		{
			get
			{
				// Expanded on every read, so the result follows the current parameter values and
				// returns to the defaults after sign-out.
				return ExpandVariables(_connectionString);
			}
			set
			{
				// Null becomes empty so ExpandVariables always gets a string.
				_connectionString = value ?? string.Empty;
			}
		}

		/// <summary>
		/// Gets the display name of the user.
		/// </summary>
		public virtual string DisplayUserName
		{
			get
			{
				var userName = this["UserName"];
				return userName == null ? Environment.UserName : userName.Value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is authenticated.
		/// </summary>
		public virtual bool IsAuthenticated
		{
			get
			{
				return _isAuthenticated;
			}
			// CanSignOut is raised too because its getter depends on this value. Signing out also
			// resets every parameter to its default before the application flag is cleared.
			protected set
			{
				_isAuthenticated = value;

				SendPropertyChanged("IsAuthenticated");
				SendPropertyChanged("CanSignOut");

				if (!value)
					ResetValues();

				ServiceLocator.GetService<IApplicationService>().SetApplicationFlag(ApplicationStatusFlags.IsAuthenticated, value);
			}
		}

		/// <summary>
		/// Gets all parameters.
		/// </summary>
		public ObservableCollection<AuthenticatorParameter> Parameters
		{
			get;
			private set;
		}

		IEnumerable<AuthenticatorParameter> IAuthenticatorService.Parameters {
			get {
				return Parameters;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance allows to try to automatically authenticate.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance allows to try to automatically authenticate; otherwise, <c>false</c>.
		/// </value>
		public virtual bool TryAutomatedAuthenticate
		{
			get
			{
				// True when there are no parameters or when every parameter has a default value.
				return !Parameters.Any() || Parameters.All(p => p.DefaultValue != null);
			}
		}

		/// <summary>
		/// Runs the authentication using the values of the parameters.
		/// </summary>
		public virtual void Authenticate()
		{
			IsAuthenticated = true;
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public virtual void Dispose()
		{
			Parameters.Clear();
		}

		/// <summary>
		/// Filters the active module definitions.
		/// </summary>
		/// <param name="moduleDefinitions"></param>
		/// <returns>Filtered moduleDefinitions</returns>
		public virtual IEnumerable<ModuleDefinition> FilterActiveModuleDefinitions(IEnumerable<ModuleDefinition> moduleDefinitions)
		{
			return moduleDefinitions.Where(md => md.CanOpen(Application.CurrentStatus));
		}

		/// <summary>
		/// Logouts the user by the authenticator.
		/// </summary>
		public virtual void Logout()
		{
			if (IsAuthenticated) {
				// Snapshot the lazy query before closing modules, since closing changes the
				// regions' active module lists.
				var modules = GetAuthenticatedModules().ToArray();
				var task = ServiceLocator.GetService<IApplicationService>().CreateCloseModulesTask(modules);

				task.ContinueWith(t =>
				{
					if (!t.Result)
					{
						IsAuthenticated = false;
					}
				});
				
				// The task is started here, so it must come back unstarted.
				task.Start();
			}
		}

		/// <summary>
		/// Resets all parameters to their default values.
		/// </summary>
		public virtual void ResetValues()
		{
			Parameters.Run(p => p.Value = p.DefaultValue);
		}

		/// <summary>
		/// Adds the user name and password parameters for old-school authentication.
		/// </summary>
		protected void AddUserNamePasswordParameters()
		{
			this["UserName"] = new AuthenticatorParameter { DisplayName = "UserName", Type = AuthenticatorParameterType.Text };
			this["Password"] = new AuthenticatorParameter { DisplayName = "Password", Type = AuthenticatorParameterType.Password };
		}

		/// <summary>
		/// Gets the authenticated modules.
		/// </summary>
		protected virtual IEnumerable<IModule> GetAuthenticatedModules()
		{
			return ServiceLocator.GetService<IShellService>().Regions.SelectMany(region => region.ActiveModules, (region, module) => new { region, module })
				.Where(b => b.module.ModuleDefinition.ApplicationStatusRequirements.HasFlag(ApplicationStatusFlags.IsAuthenticated))
				.Select(b => b.module);
		}

		/// <summary>
		/// Expands the variables in the specified string.
		/// </summary>
		/// <returns>The expanded string.</returns>
		protected string ExpandVariables(string input)
		{
			// The match is case-sensitive against the upper-cased name. For example, "UserName"
			// with value "bob" turns "User=%USERNAME%" into "User=bob". A null Value removes the
			// placeholder.
			return Parameters.Aggregate(input, (current, param) => current.Replace("%" + param.Name.ToUpperInvariant() + "%", param.Value));
		}

		/// <summary>
		/// Sends the property changed event for the specified propertyName.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			// The handler starts as an empty delegate, so no null check is needed.
			PropertyChanged(this, PropertyChangedArgsCache.Get(propertyName));
		}

		/// <summary>
		/// Removing or clearing parameters disposes them, so Dispose on the service disposes every
		/// parameter.
		/// </summary>
		private sealed class AuthenticatorObservableCollection : ObservableCollection<AuthenticatorParameter>
		{
			protected override void RemoveItem(int index)
			{
				var param = this[index];
				param.Dispose();

				base.RemoveItem(index);
			}

			protected override void ClearItems()
			{
				this.Run(ap => ap.Dispose());
				base.ClearItems();
			}
		}
	}
}
