namespace Shared.Interfaces;

/// <summary>
/// Loads one row with the given EF include paths (dotted where nested); null for an unknown or
/// soft-deleted id.
/// </summary>
public interface IFindByIdService<T> where T : class
{
    Task<T?> FindByIdAsync(Guid id, string[]? includes = null);
}
