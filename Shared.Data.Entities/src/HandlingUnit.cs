/*
 * Handling unit entity carrying an optional identifier string.
 */
namespace Shared.Data.Entities;
public class HandlingUnit : BaseDbEntity
{
    public string? HandlingUnitIdentifier { get; set; }
}
