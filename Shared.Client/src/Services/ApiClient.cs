/*
 * Wraps one SignalR hub connection behind ICentralHub. Each typed hub call goes through
 * InvokeAsync, which first starts the connection if it is disconnected and then invokes the hub
 * method of the same name. Dropped connections fall to SignalR's automatic reconnect policy.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Shared.Client.Interfaces;
using Shared.Data.Entities;

namespace Shared.Client.Services;

/// <summary>
/// One SignalR connection to the central server's hub at the URL of the program's settings, started on first use.
/// </summary>
public class ApiClient : IApiClient
{
    public ApiClient(string serverUrl)
    {
        // Entity graphs point back at their parents (line.Document), so cycles are cut when sending.
        var connection = new HubConnectionBuilder().WithUrl(serverUrl).WithAutomaticReconnect()
            .AddJsonProtocol(o => o.PayloadSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles)
            .Build();
        Hub = new HubProxy(connection);
    }

    public ICentralHub Hub { get; }

    private class HubProxy(HubConnection connection) : ICentralHub
    {
        /// <summary>
        /// Lets only one caller start the connection at a time, so concurrent first calls do not
        /// start it twice.
        /// </summary>
        private readonly SemaphoreSlim _startGate = new(1, 1);

        private async Task<T> InvokeAsync<T>(string method, params object?[] args)
        {
            await _startGate.WaitAsync();
            try
            {
                // Only a disconnected connection is started; one that is connecting or
                // reconnecting is left alone.
                if (connection.State == HubConnectionState.Disconnected)
                    await connection.StartAsync();
            }
            finally
            {
                _startGate.Release();
            }
            // Called outside the gate, so the hub calls themselves can run concurrently.
            return await connection.InvokeCoreAsync<T>(method, args);
        }

        public Task<long> SsccSequenceCounter_GetNextSequenceNumberAsync(string gs1Prefix, int extensionDigit)
            => InvokeAsync<long>(nameof(SsccSequenceCounter_GetNextSequenceNumberAsync), gs1Prefix, extensionDigit);

        public Task<int> LotSequenceCounter_GetNextSequenceNumberAsync(Guid? seriesId, Guid? packingCenterLocationId, DateTime productionDate)
            => InvokeAsync<int>(nameof(LotSequenceCounter_GetNextSequenceNumberAsync), seriesId, packingCenterLocationId, productionDate);

        public Task<bool> Document_SyncAsync(Document document)
            => InvokeAsync<bool>(nameof(Document_SyncAsync), document);
    }
}
