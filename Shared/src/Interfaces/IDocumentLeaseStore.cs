using Shared.Data.Entities;

namespace Shared.Interfaces;

public interface IDocumentLeaseStore
{
    /// <summary>
    /// The edit locks in force (leases not deleted).
    /// </summary>
    Task<IReadOnlyCollection<DocumentLease>> GetActiveAsync();
}
