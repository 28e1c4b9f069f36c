using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class ProductionConfirmWithoutRobotHeadDialog
{
    /// <summary>
    /// Whether to print the label, with printer, label report and copies; null when the dialog
    /// closes without confirming.
    /// </summary>
    public (bool, string, ReportFile, int)? Result;

    public ProductionConfirmWithoutRobotHeadDialog()
    {
        var vm = new PrintPackagingLabelViewModel(null);
        DataContext = vm;
        vm.RequestClose += confirmed =>
        {
            if (confirmed)
                Result = (vm.PrintLabel, vm.Printer, vm.ReportFile, vm.NumCopies);
            DialogResult = confirmed;
        };
        InitializeComponent();
    }
}
