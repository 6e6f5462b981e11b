/*
 * Marks a class as a module view model and exports it through MEF, with the module name as
 * contract name and ModuleViewModelBase as contract type.
 */
using System;
using System.ComponentModel.Composition;

namespace Zalbefen.Module
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleViewModelAttribute : ExportAttribute
    {
        public ModuleViewModelAttribute(string moduleName)
            : base(moduleName, typeof(ModuleViewModelBase))
        {
        }
    }
}
