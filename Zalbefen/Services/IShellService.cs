/*
 * Shell window contract with a settable title and regions that can be looked up by name.
 */
using System.Collections.Generic;
using Zalbefen.Windows;

namespace Zalbefen.Services
{
    public interface IShellService
    {
        IEnumerable<IRegion> Regions { get; }
        string Title { get; set; }

        IRegion FindRegion(string regionName);
    }
}
