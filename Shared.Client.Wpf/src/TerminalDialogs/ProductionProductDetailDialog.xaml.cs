/*
 * Edits or creates a production run product through ProductionProductDetailViewModel. It passes on
 * the grader, the production system, the lanes and products already in use, and the best-before
 * date.
 */
using Shared.Client.ViewModels;
using Shared.Data.Entities;

namespace Shared.Client.Wpf.TerminalDialogs;

public partial class ProductionProductDetailDialog
{
    /// <summary>
    /// Null when the dialog closes without saving.
    /// </summary>
    public ProductionRunProduct? Result;

    /// <summary>
    /// Filled from the close request alongside Result; it is true only when the view model asks to
    /// start.
    /// </summary>
    public bool Start;

    public ProductionProductDetailDialog(EggGrader eggGrader, EggProductionSystem eggProductionSystem, List<int> usedLaneIds,
        List<Guid> usedLaneProductIds, ProductionRunProduct? productionRunProduct, DateTime bestBefore)
    {
        var vm = new ProductionProductDetailViewModel(eggGrader, eggProductionSystem, usedLaneIds, usedLaneProductIds, productionRunProduct, bestBefore);
        DataContext = vm;
        vm.RequestClose += (saved, entity, start) =>
        {
            Result = entity;
            Start = start;
            DialogResult = saved;
        };
        InitializeComponent();
    }
}
