using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class ProductionSupplyDetailDialog
{
    /// <summary>
    /// The new supply, not yet saved; null when the dialog closes without confirming.
    /// </summary>
    public ProductionRunSupply? Result;

    public ProductionSupplyDetailDialog(EggGrader eggGrader, EggProductionSystem? eggProductionSystem)
    {
        var vm = new ProductionSupplyDetailViewModel(eggGrader, eggProductionSystem);
        DataContext = vm;
        vm.RequestClose += (hasResult, result) =>
        {
            Result = result;
            DialogResult = hasResult;
        };
        InitializeComponent();
    }
}
