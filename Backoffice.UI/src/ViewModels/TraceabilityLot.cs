/*
 * Holds one row of a lot traceability view: related entities are stored as nullable references,
 * and read-only properties flatten them into strings and flags, giving an empty string wherever a
 * link is missing. Children lets rows nest into a tree.
 */
using Shared.Data.Entities;

namespace Backoffice.UI.ViewModels {
    public partial class TraceabilityLot {
        public required string Name { get; set; }
        public Document? Document { get; set; }
        public Product? Product { get; set; }
        public DateTime? Date { get; set; }
        public Lot? Lot { get; set; }
        public Customer? Customer { get; set; }
        public Location? OriginLocation { get; set; }
        public Location? DestinationLocation { get; set; }
        public Supplier? Supplier { get; set; }

        public decimal Quantity { get; set; }

        // Propriedades computadas para facilitar binding em XAML
        public string DocumentCode => Document?.Barcode ?? string.Empty;
        public string ProductName => Product?.Name ?? string.Empty;
        public string LotCode => Lot?.Code ?? string.Empty;

        /// <summary>
        /// The supplier name takes precedence over the origin location name, and the result is
        /// empty when both are null; for example, with Supplier null and OriginLocation named
        /// "Armazém", this returns "Armazém".
        /// </summary>
        public string OriginName => Supplier?.Name ?? OriginLocation?.Name ?? string.Empty;
        /// <summary>
        /// The destination follows the same precedence: Customer first, then DestinationLocation,
        /// then an empty string.
        /// </summary>
        public string DestinationName => Customer?.Name ?? DestinationLocation?.Name ?? string.Empty;

        // Parâmetros do Lote - Verifica se tem pelo menos um parâmetro preenchido
        public bool HasLot => Lot != null;
        public string SupplierLotCode => Lot?.SupplierLotCode ?? string.Empty;
        public bool HasEggProductionSystem => Lot?.EggProductionSystem != null;
        public string EggProductionSystemName => Lot?.EggProductionSystem?.Name ?? string.Empty;
        /// <summary>
        /// A whitespace-only producer code counts as absent here, although EggProducerCode still
        /// returns it unchanged.
        /// </summary>
        public bool HasEggProducerCode => !string.IsNullOrWhiteSpace(Lot?.EggProducerCode);
        public string EggProducerCode => Lot?.EggProducerCode ?? string.Empty;
        public DateTime? LayDate => Lot?.LayDate;
        public DateTime? ProductionDate => Lot?.ProductionDate;
        public DateTime? BestBeforeDate => Lot?.BestBeforeDate;
        public bool HasLayDate => LayDate != null;
        public bool HasProductionDate => ProductionDate != null;
        public bool HasBestBeforeDate => BestBeforeDate != null;
        /// <summary>
        /// This is false whenever Lot is null, and true once any one of the five lot fields is set.
        /// </summary>
        public bool HasAnyParameters => HasLot && (
            HasEggProductionSystem ||
            HasEggProducerCode ||
            HasLayDate ||
            HasProductionDate ||
            HasBestBeforeDate
        );

        // Rastreabilidade hierárquica
        public List<TraceabilityLot> Children { get; set; } = new List<TraceabilityLot>();
    }
}
