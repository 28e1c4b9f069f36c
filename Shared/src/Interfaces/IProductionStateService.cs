/*
 * Lookup service for production states, adding nothing to ILookupService.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IProductionStateService : ILookupService<ProductionState>;
