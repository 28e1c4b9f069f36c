/*
 * Search list of all egg grader products, loaded once with the given includes and matched on Name.
 */
using Shared.Client.Wpf.ViewModels;
using Shared.Data.Entities;
using Shared.DI.Infrastructure;
using Shared.Interfaces;

namespace Shared.Client.ViewModels;

public class EggGraderProductSearchViewModel(string[]? includes)
    : SearchViewModel<EggGraderProduct>(() => ServiceLocator.GetRequiredService<IEggGraderProductService>().GetAllAsync(includes), p => p.Name);
