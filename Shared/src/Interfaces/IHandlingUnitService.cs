/*
 * Finds a handling unit by label code; the result may be null.
 */
using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IHandlingUnitService
{
    Task<HandlingUnit?> FindByLabelCodeAsync(string labelCode);
}
