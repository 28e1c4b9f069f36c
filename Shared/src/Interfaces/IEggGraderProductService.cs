/*
 * Lookup service for egg grader products, adding nothing of its own.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IEggGraderProductService : ILookupService<EggGraderProduct>;
