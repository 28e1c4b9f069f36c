/*
 * Edits or views one document line: the document, line, handling units and view-mode flag go to
 * the view model, whose RequestClose hands back the line in Result and hasResult as DialogResult.
 */
using Shared.Data.Entities;
using Shared.Client.Wpf.ViewModels;
using System.Collections.Generic;

namespace Shared.Client.Wpf.TerminalDialogs {
    /// <summary>
    /// Lógica de interacción para DocumentLineAllocationDetailDialog.xaml
    /// </summary>
    public partial class DocumentLineAllocationDetailDialog {
        public DocumentLine Result;
        private readonly DocumentLineDetailViewModel _viewModel;

        public DocumentLineAllocationDetailDialog(Document document, DocumentLine documentLine, List<HandlingUnit> handlingUnits, bool isViewMode) {
            InitializeComponent();
            _viewModel = new DocumentLineDetailViewModel(document, documentLine, handlingUnits, isViewMode);
            DataContext = _viewModel;
            _viewModel.RequestClose += ViewModel_RequestClose;
        }
        private void ViewModel_RequestClose(bool hasResult, DocumentLine result) {
            this.Result = result;
            // For a window opened with ShowDialog, setting DialogResult closes it and becomes
            // ShowDialog's return value.
            this.DialogResult = hasResult;
        }
    }
}
