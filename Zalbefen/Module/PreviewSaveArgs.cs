using Zalbefen.Model;

namespace Zalbefen.Module
{
    /// <summary>
    /// Asks a module whether its changes should be saved before it closes.
    /// </summary>
    public sealed class PreviewSaveArgs
    {
        public PreviewSaveArgs(IContextProvider contextProvider)
        {
            ContextProvider = contextProvider;
        }

        public IContextProvider ContextProvider { get; private set; }

        public PreviewSaveResult Result { get; set; }
    }
}
