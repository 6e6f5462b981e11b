using System.ComponentModel.Composition;
using Zalbefen.Module;
using Zalbefen.Module.View;

namespace Orders
{
    /// <summary>
    /// The module's view model, found by the definition's ModuleClass.
    /// </summary>
    [ModuleViewModel("Orders"), PartCreationPolicy(CreationPolicy.NonShared)]
    public class OrdersModule : ModuleViewModel
    {
    }

    /// <summary>
    /// The module's view, found by the definition's ModuleViewClass; its pages are under
    /// Orders.Views.
    /// </summary>
    [Export("Orders", typeof(ModuleViewBase)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class OrdersView : ModuleView
    {
    }
}
