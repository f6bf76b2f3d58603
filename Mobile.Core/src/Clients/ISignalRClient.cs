/*
 * Declares a SignalR hub connection wrapper: its HubConnectionState, start and stop, and sending
 * acknowledgements of resource changes.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Core.Data.Dtos;

namespace Mobile.Core.Clients;

public interface ISignalRClient
{
    HubConnectionState State { get; }
    Task Start();
    Task Stop();
    Task AcknowledgeResourceChanges(IEnumerable<AcknowledgeResourceDto> acknowledgements, CancellationToken cancellationToken = default);
}
