namespace Shared.Client.Interfaces;

public interface IApiClient
{
    /// <summary>
    /// The only way the client reaches the central server.
    /// </summary>
    ICentralHub Hub { get; }
}
