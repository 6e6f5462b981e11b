using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Zalbefen.Module;
using Zalbefen.Services;
using Zalbefen.Windows;

namespace Zalbefen.Tests
{
    /// <summary>
    /// What stands for the WPF shell in these tests: the application's status flags and close
    /// task, a shell without regions, a dialog service that only records closing, and an
    /// immediate scheduler. Registered once per test run, as the real ones are once per program.
    /// </summary>
    internal sealed class TestServices : IApplicationService, IShellService
    {
        public static readonly TestServices Instance = new TestServices();
        public static readonly TestDialogService Dialogs = new TestDialogService();

        static TestServices()
        {
            ServiceLocator.RegisterService(typeof(IApplicationService), Instance);
            ServiceLocator.RegisterService(typeof(IShellService), Instance);
            ServiceLocator.RegisterService(typeof(IScheduler), ImmediateScheduler.Instance);
            ServiceLocator.RegisterService(typeof(IDialogService), Dialogs);
        }

        public ApplicationStatusFlags Status { get; private set; }

        public IEnumerable<IRegion> Regions { get { return new IRegion[0]; } }

        public string Title { get; set; }

        /// <summary>
        /// Registers the services, and gives this thread the synchronization context modules take
        /// their task factory from.
        /// </summary>
        public static void Ensure()
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        }

        public void SetApplicationFlag(ApplicationStatusFlags flag, bool state)
        {
            Status = state ? Status | flag : Status & ~flag;
        }

        public Task<bool> CreateCloseModulesTask(params IModule[] modules)
        {
            return new Task<bool>(() => false);
        }

        public IRegion FindRegion(string regionName)
        {
            return null;
        }
    }

    /// <summary>
    /// Counts the dialogs closed; nothing is shown.
    /// </summary>
    internal sealed class TestDialogService : IDialogService
    {
        public int Closed { get; private set; }

        public void CloseDialog() { Closed++; }
        public string ShowBrowseFolder(string selectedPath = "", string description = "", bool showNewFolderButton = true) { throw new NotSupportedException(); }
        public void ShowMessageBox(string title, string message, string[] buttons, Action<int> response, Action[] responses, MessageBoxIcon icon, int defaultButton) { throw new NotSupportedException(); }
        public void ShowDialogBox(string title, string resourceKey, object viewModel) { throw new NotSupportedException(); }
        public OpenFileResult ShowOpenFile(OpenFileArgs args) { throw new NotSupportedException(); }
        public string ShowSaveFile(SaveFileArgs args) { throw new NotSupportedException(); }
        public void ShowDialogBox(string resourceKey) { throw new NotSupportedException(); }
        public void ShowDialogBox(string resourceKey, object viewModel) { throw new NotSupportedException(); }
        public void ShowDialogBox(string title, string resourceKey) { throw new NotSupportedException(); }
        public void ShowMessageBox(string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
        public void ShowMessageBox(string message, string button, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
        public void ShowMessageBox(string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1) { throw new NotSupportedException(); }
        public void ShowMessageBox(string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1) { throw new NotSupportedException(); }
        public void ShowMessageBox(string title, string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
        public void ShowMessageBox(string title, string message, string button, MessageBoxIcon icon = MessageBoxIcon.None) { throw new NotSupportedException(); }
        public void ShowMessageBox(string title, string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1) { throw new NotSupportedException(); }
        public void ShowMessageBox(string title, string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1) { throw new NotSupportedException(); }
        public OpenFileResult ShowOpenFile(string title = "", string filter = "") { throw new NotSupportedException(); }
    }
}
