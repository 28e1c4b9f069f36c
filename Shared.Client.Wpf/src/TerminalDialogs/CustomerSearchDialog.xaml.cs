/*
 * Runs a customer search view model inside a dialog; when it raises RequestClose, the chosen
 * customer goes to Result and hasResult becomes DialogResult for the caller.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.Client.Wpf.ViewModels;

namespace Shared.Client.Wpf.TerminalDialogs {
    /// <summary>
    /// Lógica de interacción para CustomerSearchDialog.xaml
    /// </summary>
    public partial class CustomerSearchDialog {
        public Customer Result;
        /// <summary>
        /// DataContext is set before InitializeComponent, so markup bindings find the view model as
        /// soon as the markup loads.
        /// </summary>
        public CustomerSearchDialog(CustomerFilter filter = null, string[] includes = null, bool showHasPendingOrdersFilter = false) {
            var vm = new CustomerSearchViewModel(filter, includes, showHasPendingOrdersFilter);
            this.DataContext = vm;
            vm.RequestClose += ViewModel_RequestClose;
            InitializeComponent();
        }

        private void ViewModel_RequestClose(bool hasResult, Customer result) {
            this.Result = result;
            this.DialogResult = hasResult;
        }
    }
}
