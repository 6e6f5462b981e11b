namespace Zalbefen
{
    /// <summary>
    /// Marks a type whose registration may be replaced; ServiceLocator lets a registered Zalbefen
    /// service be overridden only when its interface extends this one.
    /// </summary>
    public interface IOverridable
    {
    }

    /// <summary>
    /// A service interface whose registered instance may be replaced.
    /// </summary>
    public interface IOverridableService : IOverridable
    {
    }
}
