using Shared.Data.Entities;
using Shared.Data.Filters;
using Shared.DI.Infrastructure;
using Shared.Interfaces;

namespace Shared.Client.Wpf.ViewModels;

/// <summary>
/// CustomerFilter has no member to apply and no customer field tells of pending orders, so the
/// filter and the flag do not narrow the list.
/// </summary>
public class CustomerSearchViewModel(CustomerFilter? filter, string[]? includes, bool showHasPendingOrdersFilter)
    : SearchViewModel<Customer>(() => ServiceLocator.GetRequiredService<ICustomerService>().GetAllAsync(includes), c => c.Name);
