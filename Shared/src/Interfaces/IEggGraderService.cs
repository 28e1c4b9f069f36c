/*
 * Egg graders are fetched by id only, through IFindByIdService.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IEggGraderService : IFindByIdService<EggGrader>;
