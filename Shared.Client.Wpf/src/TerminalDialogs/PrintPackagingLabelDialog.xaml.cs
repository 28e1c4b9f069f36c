using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class PrintPackagingLabelDialog
{
    /// <summary>
    /// Printer, label report and copies; null when the dialog closes without confirming.
    /// </summary>
    public (string, ReportFile, int)? Result;

    public PrintPackagingLabelDialog(ProductionRunProduct productionRunProduct)
    {
        var vm = new PrintPackagingLabelViewModel(productionRunProduct);
        DataContext = vm;
        vm.RequestClose += confirmed =>
        {
            if (confirmed)
                Result = (vm.Printer, vm.ReportFile, vm.NumCopies);
            DialogResult = confirmed;
        };
        InitializeComponent();
    }
}
