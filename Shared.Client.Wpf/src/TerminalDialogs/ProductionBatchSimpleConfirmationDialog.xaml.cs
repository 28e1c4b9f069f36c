/*
 * Shows a production batch's document in a terminal dialog so it can be confirmed, splitting it
 * into egg components, other components, finished products and by-products, each with totals bound
 * to the view. The constructor resolves the services and makes the dialog its own binding source.
 * Loading waits for the Loaded event: InitializeAsync checks the batch, loads every egg production
 * system, wraps the batch and fetches its document, then rebuilds the four collections one after
 * another. The egg and by-product refreshes resolve each lot's producer code to a location, or
 * else to a supplier laying house.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Data.Entities.Models;
using Shared.Common.Models;
using Shared.Data.Entities;
using Shared.Data.Enums;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;
using Shared.Ui.Enums;
using Shared.Ui.Interfaces;
using Shared.Util;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace Shared.Client.Wpf.TerminalDialogs;

[ObservableObject]
public partial class ProductionBatchSimpleConfirmationDialog : Shared.Wpf.Components.TerminalDialog
{
    /// <summary>
    /// One row per kept egg allocation, holding the producer resolved from the lot's code and that
    /// allocation's quantity.
    /// </summary>
    public class EggComponentItem
    {
        public required EggProducer EggProducer { get; set; }
        public required decimal Quantity { get; set; }
    }

    public class OtherComponentItem
    {
        public required Product Product { get; set; }
        public required decimal Quantity { get; set; }
    }

    /// <summary>
    /// Quantity is the number of units produced, while EggQuantity is the derived total number of
    /// eggs for those units.
    /// </summary>
    public class FinishedProductItem
    {
        public required Product Product { get; set; }
        public required ProductPackaging ProductPackaging { get; set; }
        public required decimal Quantity { get; set; }
        public required decimal EggQuantity { get; set; }
    }

    readonly IDocumentService _documentService;
    readonly IEggProductionSystemService _eggProductionSystemService;
    readonly ILocationService _locationService;
    readonly IMessageDialogService _messageDialogManager;
    readonly ISupplierService _supplierService;

    /// <summary>
    /// InitializeAsync fills this before any refresh runs, because every EggProducer built later
    /// picks its production system from this list.
    /// </summary>
    List<EggProductionSystem> _eggProductionSystems = [];

    [ObservableProperty]
    ProductionBatchModel productionBatchModel = new();

    [ObservableProperty]
    DocumentModel documentModel = new();

    public ObservableCollection<EggComponentItem> EggComponents { get; set; } = [];

    [ObservableProperty]
    public partial decimal EggComponentTotal { get; set; }

    public ObservableCollection<OtherComponentItem> OtherComponents { get; set; } = [];

    [ObservableProperty]
    public partial decimal OtherComponentTotal { get; set; }

    public ObservableCollection<FinishedProductItem> FinishedProducts { get; set; } = [];

    [ObservableProperty]
    public partial decimal FinishedProductTotal { get; set; }

    [ObservableProperty]
    public partial decimal FinishedProductEggTotal { get; set; }

    public ObservableCollection<ByproductQuantitiesByProducerModel> ByProducts { get; set; } = [];

    [ObservableProperty]
    public partial decimal ByProductDirtyTotal { get; set; }

    [ObservableProperty]
    public partial decimal ByProductCrackedTotal { get; set; }

    public ProductionBatchSimpleConfirmationDialog(ProductionBatch productionBatch)
    {
        InitializeComponent();

        // In the designer the constructor stops here, so no services are resolved and nothing is
        // loaded.
        if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;

        _documentService = ServiceLocator.GetRequiredService<IDocumentService>();
        _eggProductionSystemService = ServiceLocator.GetRequiredService<IEggProductionSystemService>();
        _locationService = ServiceLocator.GetRequiredService<ILocationService>();
        _messageDialogManager = ServiceLocator.GetRequiredService<IMessageDialogService>();
        _supplierService = ServiceLocator.GetRequiredService<ISupplierService>();

        // Bindings in the view resolve against this dialog's own properties and collections.
        DataContext = this;

        // Loading is deferred until the window has loaded, and InitializeAsync catches its own
        // errors, so none escape this async handler.
        Loaded += async (_, _) => await InitializeAsync(productionBatch);
    }

    /// <summary>
    /// Any failure, including a null document or production system on the batch, shows an error
    /// message and sets DialogResult to false.
    /// </summary>
    async Task InitializeAsync(ProductionBatch productionBatch)
    {
        try
        {
            if (productionBatch.ProductionBatchDocument == null)
                throw new ArgumentNullException(nameof(productionBatch.ProductionBatchDocument), "ProductionBatchDocument cannot be null.");

            if (productionBatch.EggProductionSystem == null)
                throw new ArgumentNullException(nameof(productionBatch.EggProductionSystem), "EggProductionSystem cannot be null.");

            // Must come before LoadProductionBatchDocumentAsync, since both egg refreshes read
            // _eggProductionSystems.
            _eggProductionSystems = await _eggProductionSystemService.GetAllAsync();
            // Must also come before loading, because RefreshByProducts takes the batch entity from
            // ProductionBatchModel.
            ProductionBatchModel = new ProductionBatchModel(productionBatch);
            // A null document Id makes .Value throw here, and the catch below reports it.
            await LoadProductionBatchDocumentAsync(productionBatch.ProductionBatchDocument.Id!.Value);
        }
        catch (Exception ex)
        {
            _messageDialogManager.Show($"Error ao inicializar: {ex.Message}", "Erro", MessageDialogButton.OK, MessageDialogIcon.Error);
            DialogResult = false;
        }
    }

    /// <summary>
    /// Fetches the document with the DocumentLPIncludes related data, wraps it, then runs the four
    /// refreshes in sequence; a missing document throws to the caller.
    /// </summary>
    async Task LoadProductionBatchDocumentAsync(Guid documentId)
    {
        var document = await _documentService.FindByIdAsync(documentId, DocumentUtil.DocumentLPIncludes);

        if (document == null)
            throw new ArgumentNullException(nameof(document), "Document cannot be null.");

        DocumentModel = new DocumentModel(document);

        await RefreshEggComponents();
        await RefreshOtherComponents();
        await RefreshFinishedProducts();
        await RefreshByProducts();
    }

    /// <summary>
    /// Uses only the first ProductionBatchProducerEgg line. Allocations need an egg size and a lot
    /// with a non-blank producer code, and are sorted by ascending egg size minimum weight.
    /// </summary>
    protected async Task RefreshEggComponents()
    {
        EggComponents.Clear();
        
        var eggDocumentLine = DocumentModel.DocumentLines
            .FirstOrDefault(dl => dl.DocumentLineType == DocumentLineType.ProductionBatchProducerEgg);

        if (eggDocumentLine == null) return;

        var documentLineAllocations = eggDocumentLine.DocumentLineAllocations
            .Where(dla => dla.EggSize != null && dla.Lot != null)
            .Where(dla => !string.IsNullOrWhiteSpace(dla.Lot!.EggProducerCode))
            .OrderBy(dla => dla.EggSize!.MinWeight)
            .ToList();

        // Laying houses are requested with the suppliers so the fallback match on EggProducerCode
        // can read them.
        var suppliers = await _supplierService.GetAllAsync(new SupplierFilter { HasLayingHouses = true }, ["SupplierLayingHouses"]);
        var locations = await _locationService.GetAllAsync(new LocationFilter { ProducesEggs = true });

        foreach (var eggDocumentLineAllocationModel in documentLineAllocations)
        {
            string eggProducerCode = eggDocumentLineAllocationModel.Lot.EggProducerCode!;

            Supplier? supplier = null;

            // A location match wins, and suppliers are searched only when no egg-producing
            // location has this code.
            var location = locations.FirstOrDefault(l => l.EggProducerCode == eggProducerCode);

            if (location == null)
            {
                supplier = suppliers.FirstOrDefault(s => (s.SupplierLayingHouses ?? new List<SupplierLayingHouse>()).Any(lh => lh.EggProducerCode == eggProducerCode));

                // An allocation whose code matches neither a location nor a supplier laying house
                // gets no row and is left out of the total.
                if (supplier == null)
                    continue;
            }

            // The production system is the one whose Code, as text, equals the first character of
            // the producer code: code "2X" picks the system with Code 2. If none matches, First
            // throws and initialization fails.
            var eggProducer = new EggProducer
            {
                Code = eggProducerCode,
                EggProducerTypeCode = location == null ? EggProducerTypeCode.SupplierProducer : EggProducerTypeCode.LocationProducer,
                Supplier = supplier,
                Location = location,
                EggProductionSystem = _eggProductionSystems.First(eps => eps.Code.ToString() == eggProducerCode.Substring(0, 1))
            };

            var eggComponentItem = new EggComponentItem
            {
                EggProducer = eggProducer,
                Quantity = eggDocumentLineAllocationModel.Quantity
            };

            EggComponents.Add(eggComponentItem);
        }

        // Sums only the rows actually added, so skipped allocations do not count.
        EggComponentTotal = EggComponents.Sum(e => e.Quantity);
    }

    /// <summary>
    /// Builds one row per ProductionBatchOtherComponent line, copying its product entity and
    /// quantity.
    /// </summary>
    protected async Task RefreshOtherComponents()
    {
        OtherComponents.Clear();

        var otherDocumentLines = DocumentModel.DocumentLines
            .Where(dl => dl.DocumentLineType == DocumentLineType.ProductionBatchOtherComponent);

        if (otherDocumentLines == null) return;

        foreach (var otherDocumentLine in otherDocumentLines)
        {
            var otherComponentItem = new OtherComponentItem
            {
                Product = otherDocumentLine.Product.GetEntity(),
                Quantity = otherDocumentLine.Quantity
            };
            OtherComponents.Add(otherComponentItem);
        }

        OtherComponentTotal = OtherComponents.Sum(e => e.Quantity);
    }

    /// <summary>
    /// Each ProductionBatchFinishedProduct line uses only its first allocation, and a line with no
    /// allocations adds no row.
    /// </summary>
    protected async Task RefreshFinishedProducts()
    {
        FinishedProducts.Clear();

        var finishedProductDocumentLines = DocumentModel.DocumentLines
            .Where(dl => dl.DocumentLineType == DocumentLineType.ProductionBatchFinishedProduct);

        if (finishedProductDocumentLines == null) return;

        foreach (var finishedProductDocumentLine in finishedProductDocumentLines)
        {
            var finishedProductDocumentLineAllocation = finishedProductDocumentLine.DocumentLineAllocations.FirstOrDefault();

            if (finishedProductDocumentLineAllocation != null)
            {
                // Both factors default to 1 when the allocation has no packaging or the line has
                // no BOM.
                decimal eggQuantity = 1.0m;
                decimal packagingQuantity = 1.0m;

                if (finishedProductDocumentLineAllocation.ProductPackaging != null)
                    packagingQuantity = finishedProductDocumentLineAllocation.ProductPackaging.Quantity;

                if (finishedProductDocumentLine.BOM != null)
                    eggQuantity = finishedProductDocumentLine.BOM.FreshEggQuantity;

                // Eggs per packaging unit, each factor defaulting to 1, times the allocation
                // Quantity. For example, BOM FreshEggQuantity 1 with packaging Quantity 30 and 2
                // units produced gives 60.
                decimal totalEggQuantity = eggQuantity * packagingQuantity * finishedProductDocumentLineAllocation.Quantity;

                var finishedProductItem = new FinishedProductItem
                {
                    Product = finishedProductDocumentLineAllocation.Product.GetEntity(),
                    ProductPackaging = finishedProductDocumentLineAllocation.ProductPackaging,
                    Quantity = finishedProductDocumentLineAllocation.Quantity,
                    EggQuantity = totalEggQuantity
                };
                FinishedProducts.Add(finishedProductItem);
            }
        }

        // FinishedProductTotal counts units, while FinishedProductEggTotal counts eggs across
        // those units.
        FinishedProductTotal = FinishedProducts.Sum(e => e.Quantity);
        FinishedProductEggTotal = FinishedProducts.Sum(e => e.EggQuantity);
    }

    /// <summary>
    /// Resolves producers exactly as RefreshEggComponents does and adds one by-product row per kept
    /// allocation, tied to the current batch entity.
    /// </summary>
    protected async Task RefreshByProducts()
    {
        ByProducts.Clear();

        var eggDocumentLine = DocumentModel.DocumentLines
            .FirstOrDefault(dl => dl.DocumentLineType == DocumentLineType.ProductionBatchProducerEgg);

        if (eggDocumentLine == null) return;

        var documentLineAllocations = eggDocumentLine.DocumentLineAllocations
            .Where(dla => dla.EggSize != null && dla.Lot != null)
            .Where(dla => !string.IsNullOrWhiteSpace(dla.Lot!.EggProducerCode))
            .OrderBy(dla => dla.EggSize!.MinWeight)
            .ToList();

        var suppliers = await _supplierService.GetAllAsync(new SupplierFilter { HasLayingHouses = true }, ["SupplierLayingHouses"]);
        var locations = await _locationService.GetAllAsync(new LocationFilter { ProducesEggs = true });

        foreach (var eggDocumentLineAllocationModel in documentLineAllocations)
        {
            string eggProducerCode = eggDocumentLineAllocationModel.Lot.EggProducerCode!;

            Supplier? supplier = null;

            var location = locations.FirstOrDefault(l => l.EggProducerCode == eggProducerCode);

            if (location == null)
            {
                supplier = suppliers.FirstOrDefault(s => (s.SupplierLayingHouses ?? new List<SupplierLayingHouse>()).Any(lh => lh.EggProducerCode == eggProducerCode));

                if (supplier == null)
                    continue;
            }

            var eggProducer = new EggProducer
            {
                Code = eggProducerCode,
                EggProducerTypeCode = location == null ? EggProducerTypeCode.SupplierProducer : EggProducerTypeCode.LocationProducer,
                Supplier = supplier,
                Location = location,
                EggProductionSystem = _eggProductionSystems.First(eps => eps.Code.ToString() == eggProducerCode.Substring(0, 1))
            };

            // Dirty and cracked quantities start at zero for every producer.
            var byProductQuantities = new ByproductQuantitiesByProducerModel
            {
                ProductionBatch = ProductionBatchModel.GetEntity(),
                EggProducer = eggProducer,
                DirtyQuantity = 0.0m,
                CrackedQuantity = 0.0m
            };

            ByProducts.Add(byProductQuantities);
        }

        // Both totals are computed only here, so at load they are zero.
        ByProductDirtyTotal = ByProducts.Sum(e => e.DirtyQuantity);
        ByProductCrackedTotal = ByProducts.Sum(e => e.CrackedQuantity);
    }

    /// <summary>
    /// The generated commands only set DialogResult, to true for Confirm and false for Cancel.
    /// </summary>
    [RelayCommand]
    void Confirm() { DialogResult = true; }

    [RelayCommand]
    void Cancel() { DialogResult = false; }
}
