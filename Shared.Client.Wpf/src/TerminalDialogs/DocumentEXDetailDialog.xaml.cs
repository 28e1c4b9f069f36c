/*
 * Shows an EX document detail view built from an optional id and an optional document, hands the
 * view model this window, and just closes the window on RequestClose, passing no result back.
 */
using Shared.Data.Entities;
using Shared.Client.Wpf.ViewModels;
using System;

namespace Shared.Client.Wpf.TerminalDialogs {
    /// <summary>
    /// Lógica de interacción para DocumentEXDetailDialog.xaml
    /// </summary>
    public partial class DocumentEXDetailDialog {
        private readonly DocumentEXDetailViewModel _viewModel;

        public DocumentEXDetailDialog(Guid? documentId = null, Document document = null) {
            InitializeComponent();

            _viewModel = new DocumentEXDetailViewModel(documentId, document);
            _viewModel.Window = this;

            DataContext = _viewModel;
            _viewModel.RequestClose += ViewModel_RequestClose;
        }

        private void ViewModel_RequestClose() {
            this.Close();
        }
    }
}
