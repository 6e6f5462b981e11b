/*
 * Chooses whether a module is started manually or automatically.
 */
namespace Zalbefen.Mapping
{
    public enum ModuleStartupType
    {
        Manual = 0,
        Auto = 1
    }
}
