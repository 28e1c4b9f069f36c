namespace Shared.Client.Interfaces;

public interface IDocumentSynchronizer
{
    /// <summary>
    /// Pushes one local document to the central server; true once the server has stored it.
    /// </summary>
    Task<bool> TrySyncDocument(Guid documentId);
}
