/*
 * Supplier list loaded once through the given filter and searched by Name.
 */
using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;

namespace Shared.Client.Wpf.ViewModels;

public class SupplierSearchViewModel(SupplierFilter filter)
    : SearchViewModel<Supplier>(() => ServiceLocator.GetRequiredService<ISupplierService>().GetAllAsync(filter), s => s.Name);
