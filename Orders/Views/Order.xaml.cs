/*
 * Code-behind of the order view; InitializeComponent builds the view from its XAML.
 */
namespace Orders.Views
{
    public partial class Order
    {
        public Order()
        {
            InitializeComponent();
        }
    }
}
