/*
 * Runs an EC document search inside a dialog, passing an optional customer to the view model; on
 * RequestClose the chosen document goes to Result and hasResult to DialogResult.
 */
using Shared.Data.Entities;
using Shared.Client.Wpf.ViewModels;

namespace Shared.Client.Wpf.TerminalDialogs {
    /// <summary>
    /// Lógica de interacción para DocumentECSearchDialog.xaml
    /// </summary>
    public partial class DocumentECSearchDialog  {
        public Document Result;

        public DocumentECSearchDialog(Customer customer = null) {
            InitializeComponent();

            var viewModel = new DocumentECSearchViewModel(customer);
            DataContext = viewModel;
            viewModel.RequestClose += ViewModel_RequestClose;
        }

        private void ViewModel_RequestClose(bool hasResult, Document result) {
            // Result is written before DialogResult so it is already set when closing begins.
            this.Result = result;
            base.DialogResult = hasResult;
        }
    }
}
