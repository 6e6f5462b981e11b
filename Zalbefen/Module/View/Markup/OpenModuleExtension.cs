/*
 * Acts as a XAML markup extension that returns itself as an ICommand. Executing it resolves a
 * module definition from the command parameter or the Module name, then opens it with the
 * configured region, argument and startup page.
 */
using System;
using System.Windows.Input;
using System.Windows.Markup;
using Zalbefen.Mapping;
using Zalbefen.Services;

namespace Zalbefen.Module.View.Markup
{
    /// <summary>
    /// The instance itself is the command, because ProvideValue hands back this object. An entry
    /// point's class is the startup page of that execution only.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ICommand))]
    public sealed class OpenModuleExtension : MarkupExtension, ICommand
    {
        public event EventHandler CanExecuteChanged;

        public OpenModuleExtension()
        { }

        /// <summary>
        /// This is the only way to set Module, because its setter is private; it allows positional
        /// markup such as {OpenModule SomeModule}.
        /// </summary>
        public OpenModuleExtension(string module)
            : this()
        {
            Module = module;
        }

        public object Argument { get; set; }
        public string Module { get; private set; }
        public string RegionName { get; set; }
        public string StartupPage { get; set; }

        public void Execute(object parameter)
        {
            var module = this.GetModuleDefinition(parameter);
            var entryPoint = parameter as ModuleDefinitionEntryPoint;
            // When no definition is found, Execute does nothing.
            if (module != null)
                module.Open(new OpenModuleArgs()
                {
                    Region = this.RegionName,
                    Argument = this.Argument,
                    StartupPage = entryPoint != null ? entryPoint.Class : this.StartupPage
                });
        }

        public bool CanExecute(object parameter)
        {
            // Always reports executable, whatever the parameter.
            return true;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        private ModuleDefinition GetModuleDefinition(object parameter)
        {
            // A definition or entry point passed as the parameter takes precedence over Module.
            if (parameter is ModuleDefinition)
                return ((ModuleDefinition)parameter);

            if (parameter is ModuleDefinitionEntryPoint)
            {
                var entryPoint = ((ModuleDefinitionEntryPoint)parameter);
                return entryPoint.ModuleDefinition;
            }

            // Module wins over a string parameter. For example, Module "A" with parameter "B"
            // looks up "A". The name is null when Module is unset and the parameter is not a
            // string.
            var moduleName = this.Module ?? (parameter as string);

            return ServiceLocator.GetService<Zalbefen.Services.IModuleService>().FindModuleDefinition(moduleName);
        }
    }
}
