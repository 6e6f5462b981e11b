/*
 * Declares an empty internal class with no members in the metadata namespace.
 */
namespace Zalbefen.Module.Metadata
{
    class Entity
    {

    }
}
