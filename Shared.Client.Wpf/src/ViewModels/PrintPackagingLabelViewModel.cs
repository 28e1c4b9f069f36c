using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Shared.Data.Entities;
using System.Printing;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// The printer, the label report and the number of copies of a packaging label; PrintLabel is the
/// choice of the confirmation without the robot head read. The label report is the packaging label:
/// no report list exists to choose from.
/// </summary>
public partial class PrintPackagingLabelViewModel(ProductionRunProduct? productionRunProduct) : ObservableObject
{
    public event Action<bool>? RequestClose;

    public ProductionRunProduct? ProductionRunProduct { get; } = productionRunProduct;

    private static readonly List<string> InstalledPrinters = new LocalPrintServer().GetPrintQueues().Select(q => q.FullName).ToList();

    public List<string> Printers => InstalledPrinters;

    public ReportFile ReportFile { get; } = new();

    [ObservableProperty]
    private string printer = InstalledPrinters.FirstOrDefault() ?? "";

    [ObservableProperty]
    private int numCopies = 1;

    [ObservableProperty]
    private bool printLabel = true;

    [RelayCommand]
    private void Confirm() => RequestClose?.Invoke(true);

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(false);
}
