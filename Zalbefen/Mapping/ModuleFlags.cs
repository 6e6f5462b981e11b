/*
 * Combinable bit flags for module options, where None means that no option is set.
 */
using System;

namespace Zalbefen.Mapping
{
    [Flags]
    public enum ModuleFlags
    {
        None = 0,
        BlockUserLaunchable = 1,
        SingleInstance = 2
    }
}
