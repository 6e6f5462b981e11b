namespace Zalbefen.Module
{
    /// <summary>
    /// Sent on the message bus when a module opens one of its pages.
    /// </summary>
    public sealed class OpenPageArgs
    {
        public OpenPageArgs(ModuleViewModel module, string pageName, object argument)
        {
            Module = module;
            PageName = pageName;
            Argument = argument;
        }

        public object Argument { get; private set; }

        public ModuleViewModel Module { get; private set; }

        public string PageName { get; private set; }
    }
}
