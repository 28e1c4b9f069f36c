/*
 * Opens a preview of the RF document with the given id, hands the view model this window, and lets
 * it close the dialog by raising RequestClose with the DialogResult value.
 */
using Shared.Data.Entities;
using Shared.Client.Wpf.ViewModels;
using System;

namespace Shared.Client.Wpf.TerminalDialogs {
    public partial class DocumentRFPreviewDialog {
        private readonly DocumentRFPreviewViewModel _viewModel;

        public DocumentRFPreviewDialog(Guid documentId) {
            InitializeComponent();
            _viewModel = new DocumentRFPreviewViewModel(documentId);
            _viewModel.Window = this;
            DataContext = _viewModel;
            _viewModel.RequestClose += ViewModel_RequestClose;
        }

        private void ViewModel_RequestClose(bool result) {
            base.DialogResult = result;
        }
    }
}
