/*
 * Carries the values used to open a module: the module definition, the target region, a startup
 * page and an argument object. The debugger shows the module name and the region.
 */
using System.Diagnostics;

namespace Zalbefen.Mapping
{
    [DebuggerDisplay("Opening module {ModuleDefinition.Name} in region {Region}.")]
    public class OpenModuleArgs : IOverridable
    {
        public ModuleDefinition ModuleDefinition
        {
            get;
            internal set;
        }

        public string Region
        {
            get;
            set;
        }

        public string StartupPage
        {
            get;
            set;
        }

        public object Argument
        {
            get;
            set;
        }
    }
}
