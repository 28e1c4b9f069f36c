using Microsoft.EntityFrameworkCore;
using Shared.Client.Interfaces;
using Shared.Data.DbContexts;
using Shared.Data.Entities;

namespace BarnEntry.Managers;

public class DBSyncManager
{
    private readonly AppDbContext _dbContext;
    private readonly IApiClient _apiClient;

    public DBSyncManager(AppDbContext dbContext, IApiClient apiClient)
    {
        _dbContext = dbContext;
        _apiClient = apiClient;
    }

    /// <summary>
    /// Pushes the local document with its lines and allocations, and the rows they refer to, to the central server. False for an
    /// unknown document or when the server cannot be reached or does not store it; no retry.
    /// </summary>
    public async Task<bool> TrySyncDocument(Guid documentId)
    {
        var document = await _dbContext.Set<Document>().AsNoTracking()
            .Include(d => d.Series).Include(d => d.Customer).Include(d => d.OriginLocation).Include(d => d.DestinationLocation)
            .Include(d => d.DocumentLines).ThenInclude(l => l.Product)
            .Include(d => d.DocumentLines).ThenInclude(l => l.DocumentLineAllocations).ThenInclude(a => a.Lot)
            .Include(d => d.DocumentLines).ThenInclude(l => l.DocumentLineAllocations).ThenInclude(a => a.HandlingUnit)
            .Include(d => d.DocumentLines).ThenInclude(l => l.DocumentLineAllocations).ThenInclude(a => a.ProductPackaging)
            .FirstOrDefaultAsync(d => d.Id == documentId);
        if (document == null)
            return false;
        try
        {
            return await _apiClient.Hub.Document_SyncAsync(document);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
