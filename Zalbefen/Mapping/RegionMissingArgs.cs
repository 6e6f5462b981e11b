using Zalbefen.Windows;

namespace Zalbefen.Mapping
{
    /// <summary>
    /// Sent when a module is opened into a region the shell does not have; a listener may set
    /// Region to the region the module should open in.
    /// </summary>
    public sealed class RegionMissingArgs
    {
        public RegionMissingArgs(OpenModuleArgs openModuleArgs)
        {
            OpenModuleArgs = openModuleArgs;
        }

        public OpenModuleArgs OpenModuleArgs { get; private set; }

        public IRegion Region { get; set; }
    }
}
