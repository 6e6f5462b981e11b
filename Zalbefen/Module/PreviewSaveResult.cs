namespace Zalbefen.Module
{
    /// <summary>
    ///     Defines the result options of a save preview.
    /// </summary>
    public enum PreviewSaveResult
    {
        /// <summary>
        ///     Saves all changes.
        /// </summary>
        SaveChanges,

        /// <summary>
        ///     Discards all changes.
        /// </summary>
        DiscardChanges,

        /// <summary>
        ///     Cancels the save action.
        /// </summary>
        Cancel,
    }
}
