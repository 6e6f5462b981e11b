/*
 * Named, overridable display region that holds active modules, with a settable current module and
 * visibility.
 */
using Zalbefen.Module;
using System.Collections.Generic;

namespace Zalbefen.Windows
{
    public interface IRegion : IOverridable
    {
        string Name { get; }

        IEnumerable<IModule> ActiveModules { get; }

        IModule CurrentModule { get; set; }

        bool IsVisible { get; set; }
    }
}
