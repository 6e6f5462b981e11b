namespace Zalbefen.Windows
{
    /// <summary>
    /// Settings shared by the open and save file dialogs.
    /// </summary>
    public abstract class FileArgs
    {
        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; }

        public string DefaultFileName { get; set; }

        public string Filter { get; set; }

        public string InitialDirectory { get; set; }

        public bool RestoreDirectory { get; set; }

        public string Title { get; set; }
    }
}
