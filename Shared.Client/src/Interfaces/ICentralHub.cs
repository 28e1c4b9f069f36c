using Shared.Data.Entities;

namespace Shared.Client.Interfaces;

/// <summary>
/// The methods of the central server's hub; their names and parameter order travel on the wire.
/// </summary>
public interface ICentralHub
{
    Task<long> SsccSequenceCounter_GetNextSequenceNumberAsync(string gs1Prefix, int extensionDigit);
    Task<int> LotSequenceCounter_GetNextSequenceNumberAsync(Guid? seriesId, Guid? packingCenterLocationId, DateTime productionDate);
    /// <summary>
    /// Stores the document with its lines and their allocations; true once stored.
    /// </summary>
    Task<bool> Document_SyncAsync(Document document);
}
