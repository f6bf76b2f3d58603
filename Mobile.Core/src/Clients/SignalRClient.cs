/*
 * Keeps a SignalR connection to the sync hub and turns server pushes into local work. Incremental
 * and full sync requests become ExecuteSyncEvent messages on the event broker, a revoke becomes
 * DeviceRevokedEvent, and device-limit data is saved through the device service. Start builds the
 * connection once, then connects. Later calls reuse that connection and attempt StartAsync only
 * when it is not already connected. Acknowledgements go back over the same connection, so Start
 * must have built it before AcknowledgeResourceChanges is called.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mobile.Common.Events;
using Mobile.Common.Models;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Services;
using Client.Core.Extensions;

namespace Mobile.Core.Clients;

public class SignalRClient : ISignalRClient
{
    private readonly ILogger _logger;
    private readonly ISessionManager _sessionManager;
    private readonly Common.Events.IEventBroker _eventBroker;
    private readonly string _syncHubPath;

    private readonly IDeviceService _deviceService;

    /// <summary>
    /// Hub method names must match the names the server sends and expects, so renaming one breaks
    /// that message's wiring.
    /// </summary>
    private const string _incrementalSyncMethod = "IncrementalSync";
    private const string _registeredDevicesMethod = "RegisteredDevices";
    private const string _revokeMethod = "RevokeDevice";
    private const string _forceFullSyncMethod = "ForceFullSync";
    private const string _acknowledgementMethod = "Acknowledge";

    public SignalRClient(IOptions<AppSettings> appSettings,
        ILogger<SignalRClient> logger,
        ISessionManager sessionManager,
        IDeviceService deviceService,
        Common.Events.IEventBroker eventBroker)
    {
        _logger = logger;
        _syncHubPath = appSettings.Value.SignalR.SyncHubPath;
        _sessionManager = sessionManager;
        _deviceService = deviceService;
        _eventBroker = eventBroker;
    }

    private HubConnection _hubConnection;

    /// <summary>
    /// Reports Disconnected until the hub connection has been built.
    /// </summary>
    public HubConnectionState State => _hubConnection?.State ?? HubConnectionState.Disconnected;

    public async Task Start()
    {
        if (await CreateHub())
        {
            await TryConnect();
        }
    }

    public async Task Stop()
    {
        try
        {
            // Does nothing if Start never built the connection; stop failures are logged, not
            // thrown.
            if (_hubConnection != null) await _hubConnection.StopAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWrappedError("Error stopping SignalR hub", ex);
        }
    }

    public async Task AcknowledgeResourceChanges(IEnumerable<AcknowledgeResourceDto> acknowledgements, CancellationToken cancellationToken = default)
    {
        await _hubConnection.InvokeAsync(_acknowledgementMethod, acknowledgements, cancellationToken);
    }
    
    private void IncrementalSync(IEnumerable<ResourceChangeDto> changes)
    {
        _eventBroker.Emit(new ExecuteSyncEvent()
        {
            SyncType = Common.Enums.ExecuteSyncType.Incremental,
            TriggeredBy = Common.Enums.SyncTrigger.SignalR,
            ResourceChanges = changes
        });
    }

    private void RevokeDevice()
    {
        _eventBroker.Emit<DeviceRevokedEvent>();
    }

    private void ForceFullSync()
    {
        _eventBroker.Emit(new ExecuteSyncEvent() { SyncType = Common.Enums.ExecuteSyncType.Full, TriggeredBy = Common.Enums.SyncTrigger.SignalR });
    }

    private void RegisteredDevices(MaxDevicesDto maxDevices)
    {
        _deviceService.SaveMaxDeviceData(maxDevices);
    }

    private async Task<bool> TryConnect()
    {
        // An already connected hub counts as success without calling StartAsync again.
        // HttpRequestException, such as an unreachable server, is swallowed without logging, while
        // other errors are logged; both give false.
        var ok = false;

        if (_hubConnection.State == HubConnectionState.Connected)
        {
            ok = true;
        }
        else
        {
            try
            {
                await _hubConnection.StartAsync();
                ok = true;
            }
            catch (HttpRequestException)
            {
            }
            catch (Exception ex)
            {
                _logger.LogWrappedError("Error starting SignalR hub", ex);
            }
        }

        return ok;
    }

    private async Task<bool> CreateHub()
    {
        var ok = true;

        // The connection is built only once; if it already exists this returns true without
        // touching it.
        if (_hubConnection == null)
        {
            try
            {
                var uriBuilder = new UriBuilder(_sessionManager.GetSyncServiceUrl());
                uriBuilder.AppendPathAndQuery(_syncHubPath);

                var sessionInfo = await _sessionManager.GetSessionInfo();

                // Uses the Newtonsoft JSON protocol, which the server must also speak, and
                // automatic reconnect with SignalR's default retry schedule.
                _hubConnection = new HubConnectionBuilder()
                    .WithUrl(uriBuilder.Uri, options =>
                    {
                        // The token provider is a delegate, so SignalR asks for a token when it
                        // connects, whereas the client, user and device id headers are fixed from
                        // the session info read at build time.
                        options.AccessTokenProvider = _sessionManager.GetAccessToken;
                        options.Headers.Add("X-Client-Id", sessionInfo.ClientId.ToString());
                        options.Headers.Add("X-User-Id", sessionInfo.UserId.ToString());
                        options.Headers.Add("X-Device-Id", sessionInfo.DeviceId.ToString());
                    })
                    .AddNewtonsoftJsonProtocol()
                    .WithAutomaticReconnect()
                    .Build();

                _hubConnection.On<IEnumerable<ResourceChangeDto>>(_incrementalSyncMethod,
                    (changes) => { IncrementalSync(changes); });

                _hubConnection.On<MaxDevicesDto>(_registeredDevicesMethod,
                    (maxDvices) => { RegisteredDevices(maxDvices); });

                // Revoke and force-full-sync carry a string payload that is ignored.
                _hubConnection.On<string>(_revokeMethod,
                    (message) => { RevokeDevice(); });

                _hubConnection.On<string>(_forceFullSyncMethod,
                    (message) => { ForceFullSync(); });
            }
            catch (Exception ex)
            {
                _logger.LogWrappedError("Error creating SignalR hub", ex);
                ok = false;
            }
        }

        return ok;
    }
}
