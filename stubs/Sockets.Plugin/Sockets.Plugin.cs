// Stand-in for the Sockets.Plugin package (rda.SocketsForPCL; no registry serves it): a TCP client
// and listener on System.Net.Sockets, with only the members the offline form transfer calls.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Sockets.Plugin.Abstractions;

namespace Sockets.Plugin.Abstractions
{
    public interface ITcpSocketClient : IDisposable
    {
        Stream ReadStream { get; }
        Stream WriteStream { get; }
        Task DisconnectAsync();
    }

    public class TcpSocketListenerConnectEventArgs : EventArgs
    {
        public TcpSocketListenerConnectEventArgs(ITcpSocketClient socketClient)
        {
            SocketClient = socketClient;
        }

        public ITcpSocketClient SocketClient { get; }
    }
}

namespace Sockets.Plugin
{
    public class TcpSocketClient : ITcpSocketClient
    {
        private readonly TcpClient _client;
        private NetworkStream _stream;

        public TcpSocketClient()
        {
            _client = new TcpClient();
        }

        internal TcpSocketClient(TcpClient connected)
        {
            _client = connected;
            _stream = connected.GetStream();
        }

        public Stream ReadStream => _stream;

        public Stream WriteStream => _stream;

        public async Task ConnectAsync(string address, int port)
        {
            await _client.ConnectAsync(address, port);
            _stream = _client.GetStream();
        }

        public Task DisconnectAsync()
        {
            _stream?.Dispose();
            _client.Close();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _stream?.Dispose();
            _client.Dispose();
        }
    }

    public class TcpSocketListener : IDisposable
    {
        private TcpListener _listener;

        public event EventHandler<TcpSocketListenerConnectEventArgs> ConnectionReceived;

        public int LocalPort => _listener == null ? 0 : ((IPEndPoint)_listener.LocalEndpoint).Port;

        public Task StartListeningAsync(int port)
        {
            _listener = new TcpListener(IPAddress.Any, port);
            _listener.Start();
            var listener = _listener;
            Task.Run(async () => {
                while (true) {
                    TcpClient accepted;
                    try {
                        accepted = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception) {
                        return;
                    }
                    ConnectionReceived?.Invoke(this, new TcpSocketListenerConnectEventArgs(new TcpSocketClient(accepted)));
                }
            });
            return Task.CompletedTask;
        }

        public Task StopListeningAsync()
        {
            _listener?.Stop();
            _listener = null;
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _listener?.Stop();
            _listener = null;
        }
    }
}
