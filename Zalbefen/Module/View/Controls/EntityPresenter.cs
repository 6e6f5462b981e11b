using System.Windows.Controls;

namespace Zalbefen.Module.View.Controls
{
    /// <summary>
    /// Shows one entity: convention binding sets its DataContext to the bound view-model property,
    /// so its content binds to the entity's members.
    /// </summary>
    public class EntityPresenter : ContentControl
    {
    }
}
