/*
 * Describes one entry point of a module: its class, its name, whether it is the default, and its
 * owning module definition.
 */
namespace Zalbefen.Mapping
{
    public class ModuleDefinitionEntryPoint
    {
        public string Class
        {
            get;
            set;
        }

        public bool IsDefault
        {
            get;
            set;
        }

        public ModuleDefinition ModuleDefinition
        {
            get;
            internal set;
        }

        public string Name
        {
            get;
            set;
        }
    }
}
