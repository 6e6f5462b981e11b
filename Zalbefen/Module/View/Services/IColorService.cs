/*
 * Declares a keyed store of brushes, read and written through a string indexer.
 */
using System.Reflection;
using System.Windows.Media;

namespace Zalbefen.Module.View.Services
{
    [Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true, Feature = "renaming")]
    interface IColorService 
    {
        Brush this[string key] { get; set; }
    }
}
