using System.ComponentModel.Composition;
using Zalbefen.Module;
using Zalbefen.Module.View;

namespace Zalbefen.Components.Menu
{
    /// <summary>
    /// NonShared creates a fresh view for each import under the Zalbefen.Menu contract.
    /// </summary>
    [Export("Zalbefen.Menu", typeof(ModuleViewBase))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MenuView : ModuleViewBase
    {
        public MenuView()
        {
            this.DefaultStyleKey = typeof(MenuView);
        }
    }
}
