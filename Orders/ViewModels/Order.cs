/*
 * Setting Customer raises changes for both Customer and the derived HasCustomer, the flag that the
 * CanExecute attribute on Confirm names, so Confirm's enabled state is read again on every edit.
 */
using System.ComponentModel;
using Zalbefen;
using Zalbefen.Module;

namespace Orders.ViewModels
{
    /// <summary>
    /// The order page: the customer typed in, and Confirm, enabled once there is one.
    /// </summary>
    public class Order : PageViewModel
    {
        private string customer;

        public Order()
        {
            ModuleTitle = "New order";
        }

        public string Customer
        {
            get { return customer; }
            set
            {
                customer = value;
                SendPropertyChanged("Customer");
                SendPropertyChanged("HasCustomer");
            }
        }

        public bool HasCustomer
        {
            get { return !string.IsNullOrEmpty(customer); }
        }

        [DisplayName("Confirm"), CanExecute("HasCustomer")]
        public void Confirm()
        {
            // Retitles the page; the module's title follows the current page's ModuleTitle.
            ModuleTitle = "Order for " + customer;
        }
    }
}
