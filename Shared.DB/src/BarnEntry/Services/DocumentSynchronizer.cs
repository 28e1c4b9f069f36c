/*
 * Exposes document syncing through IDocumentSynchronizer by passing each document id to the
 * injected DBSyncManager and returning its true or false result unchanged.
 */
using Shared.Client.Interfaces;
using BarnEntry.Managers;

namespace BarnEntry.Services;



public class DocumentSynchronizer : IDocumentSynchronizer
{

    private readonly DBSyncManager _dbSyncManager;

    public DocumentSynchronizer(DBSyncManager dbSyncManager)
    {
        _dbSyncManager = dbSyncManager;
    }

    public async Task<bool> TrySyncDocument(Guid documentId)
    {
        return await _dbSyncManager.TrySyncDocument(documentId);
    }
}
