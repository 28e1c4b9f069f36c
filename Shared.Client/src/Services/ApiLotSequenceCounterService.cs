/*
 * Gets the next lot sequence number by forwarding the series, packing center location and
 * production date to the API hub and returning its integer unchanged.
 */
using System;
using System.Threading.Tasks;
using Shared.Client.Interfaces;
using Shared.Events.Interfaces;
using Shared.Interfaces;

namespace Shared.Client.Services;

public class ApiLotSequenceCounterService : ILotSequenceCounterService {
    private readonly IApiClient _apiClient;
    private readonly IEntityEventStore _entityEventStore;
    public ApiLotSequenceCounterService(IApiClient apiClient, IEntityEventStore entityEventStore) {
        _apiClient = apiClient;
        _entityEventStore = entityEventStore;
    }

    /// <summary>
    /// Both nullable ids pass to the hub unchecked, so how nulls are counted is decided by the hub
    /// call.
    /// </summary>
    public async Task<int> GetNextSequenceNumberAsync(
        Guid? seriesId, Guid? packingCenterLocationId, DateTime productionDate) {

        return await _apiClient.Hub
            .LotSequenceCounter_GetNextSequenceNumberAsync(seriesId,
                packingCenterLocationId, productionDate);
    }
}
