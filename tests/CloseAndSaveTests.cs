using Zalbefen.Module;

namespace Zalbefen.Tests
{
    /// <summary>
    /// The close task and the save dialog (Application, SaveModulesArgs over ModuleInstance) hold
    /// WPF types that Mono can't load; what runs without them is the module's answer.
    /// </summary>
    public class CloseAndSaveTests
    {
        private static PreviewSaveResult PreviewSave(bool withChanges)
        {
            TestServices.Ensure();
            var module = new DataModule<PlainContext>();
            module.IsActive = true;
            if (withChanges)
                module.Context.Add(new Order());

            var args = new PreviewSaveArgs(module.ContextProvider);
            module.OnPreviewSave(args);
            return args.Result;
        }

        [Fact]
        public void OnlyAModuleWithChangesAsksToSave()
        {
            Assert.Equal(PreviewSaveResult.SaveChanges, PreviewSave(withChanges: true));
            Assert.Equal(PreviewSaveResult.DiscardChanges, PreviewSave(withChanges: false));
        }
    }
}
