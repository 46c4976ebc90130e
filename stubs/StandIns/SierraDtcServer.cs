// Stand-in for Sierra Chart's DTC server on 127.0.0.1:11099: answers the encoding request and the logon, sends a
// heartbeat at the interval the logon asks for, and sends the connected client each DTC JSON message it is given.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SierraStep.StandIns
{
    public class SierraDtcServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 11099);
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1);
        private NetworkStream _client;

        public void Start()
        {
            _listener.Start();
            _ = AcceptClients();
        }

        public async Task Send(string json)
        {
            NetworkStream client = _client;
            if (client == null)
            {
                Console.WriteLine("DTC: no client is logged on");
                return;
            }
            await _writeLock.WaitAsync();
            try
            {
                await client.WriteAsync(Encoding.UTF8.GetBytes(json + "\0"));
            }
            finally
            {
                _writeLock.Release();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _client?.Close();
        }

        private async Task AcceptClients()
        {
            try
            {
                while (true)
                {
                    _ = Serve(await _listener.AcceptTcpClientAsync());
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private async Task Serve(TcpClient tcpClient)
        {
            using TcpClient owned = tcpClient;
            NetworkStream stream = tcpClient.GetStream();
            try
            {
                // ENCODING_RESPONSE has the request's layout with Type 7
                var encoding = new byte[16];
                await stream.ReadExactlyAsync(encoding);
                encoding[2] = 7;
                await stream.WriteAsync(encoding);

                var message = new MemoryStream();
                var buffer = new byte[1];
                while (await stream.ReadAsync(buffer) > 0)
                {
                    if (buffer[0] != 0)
                    {
                        message.WriteByte(buffer[0]);
                        continue;
                    }
                    using JsonDocument document = JsonDocument.Parse(message.ToArray());
                    message.SetLength(0);
                    int type = document.RootElement.GetProperty("Type").GetInt32();
                    Console.WriteLine($"DTC: received message type {type}");
                    // Any logon succeeds whatever its user name and password, unlike Sierra Chart,
                    // which can be set to require them.
                    if (type == 1)
                    {
                        _client = stream;
                        await Send("{\"Type\":2,\"Result\":1,\"ResultText\":\"Logon successful\",\"ServerName\":\"Sierra Chart stand-in\",\"TradingIsSupported\":1}");
                        int interval = document.RootElement.TryGetProperty("HeartbeatIntervalInSeconds", out JsonElement seconds) ? seconds.GetInt32() : 10;
                        _ = SendHeartbeats(stream, interval);
                    }
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
            if (_client == stream)
            {
                _client = null;
            }
        }

        private async Task SendHeartbeats(NetworkStream stream, int interval)
        {
            while (_client == stream)
            {
                await Task.Delay(TimeSpan.FromSeconds(interval));
                if (_client == stream)
                {
                    await Send("{\"Type\":3}");
                }
            }
        }
    }
}
