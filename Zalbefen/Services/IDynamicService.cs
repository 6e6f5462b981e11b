/*
 * Overridable service that hands out an underlying provider object, untyped.
 */
namespace Zalbefen.Services
{
    interface IDynamicService : IOverridable
    {
        object GetProvider();
    }
}
