/*
 * Supplies SSCC sequence numbers by handing each request to the API client's hub; no numbers are
 * counted, cached or checked in this class.
 */
using System.Threading.Tasks;
using Shared.Client.Interfaces;
using Shared.Events.Interfaces;
using Shared.Interfaces;

namespace Shared.Client.Services;

public class ApiSsccSequenceCounterService : ISsccSequenceCounterService
{
    private readonly IApiClient _apiClient;
    private readonly IEntityEventStore _entityEventStore;

    public ApiSsccSequenceCounterService(IApiClient apiClient, IEntityEventStore entityEventStore)
    {
        _apiClient = apiClient;
        _entityEventStore = entityEventStore;
    }

    /// <summary>
    /// Each call awaits one hub request, passing the prefix and extension digit through unchanged
    /// and returning the hub's number as given.
    /// </summary>
    public async Task<long> GetNextSequenceNumberAsync(string gs1Prefix, int extensionDigit)
    {
        return await _apiClient.Hub.SsccSequenceCounter_GetNextSequenceNumberAsync(gs1Prefix, extensionDigit);
    }
}
