/*
 * Connects to Sierra Chart's DTC server on localhost port 11099, switches it to JSON encoding and
 * logs on. It then reads a byte stream that splits into messages at each zero byte. HandleMessage
 * parses each message: it answers heartbeats, reports the logon result and raises
 * TradeUpdateReceived for order updates. StartConnection returns only when the socket closes or
 * fails, and then raises SierraChartConnected with false, so awaiting it means waiting for the
 * whole session.
 */
using SierraStep.Helpers;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace SierraStep.Services.SierraChartTCP
{
    // Client of Sierra Chart's DTC server: a binary encoding request for JSON, then null-terminated JSON messages.
    public class SierraChartConnection
    {
        private const int LogonRequest = 1;
        private const int LogonResponse = 2;
        private const int Heartbeat = 3;
        private const int OrderUpdateMessage = 301;
        /// <summary>
        /// Value of the Result field in a logon response that marks a successful logon.
        /// </summary>
        private const int LogonSuccess = 1;

        // ENCODING_REQUEST: Size 16, Type 6, ProtocolVersion 8, Encoding 2 (JSON), "DTC"
        private static readonly byte[] EncodingRequest = { 16, 0, 6, 0, 8, 0, 0, 0, 2, 0, 0, 0, (byte)'D', (byte)'T', (byte)'C', 0 };

        /// <summary>
        /// Replaced on each StartConnection call; Disconnect closes whichever client was made last.
        /// </summary>
        private TcpClient _client;

        public event EventHandler<bool> SierraChartConnected;
        public event EventHandler<OrderUpdate> TradeUpdateReceived;
        public event EventHandler<LogEntry> LogMessage;

        public async Task StartConnection()
        {
            try
            {
                _client = new TcpClient();
                await _client.ConnectAsync("127.0.0.1", 11099);
                NetworkStream stream = _client.GetStream();

                await stream.WriteAsync(EncodingRequest);
                // The server's binary reply is read as exactly as many bytes as the request and
                // consumed without inspection, so JSON messages start right after it. If the
                // stream ends early, ReadExactlyAsync throws into the catch.
                await stream.ReadExactlyAsync(new byte[EncodingRequest.Length]);
                // The logon is the first JSON message, and it must follow the encoding exchange.
                await Send(stream, new { Type = LogonRequest, ProtocolVersion = 8, HeartbeatIntervalInSeconds = 10, ClientName = "SierraStep" });

                // Collects bytes across reads, because one read may hold part of a message or
                // several messages. For example, a read of {"Type":3}\0{"Ty handles the first
                // message and keeps {"Ty for the next read.
                var message = new MemoryStream();
                var buffer = new byte[4096];
                int read;
                // A result of 0 means Sierra Chart closed the socket normally.
                while ((read = await stream.ReadAsync(buffer)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        if (buffer[i] != 0)
                        {
                            message.WriteByte(buffer[i]);
                            continue;
                        }
                        // A message that is not valid JSON throws out of the loop and ends the
                        // connection through the catch. This includes an empty message between two
                        // consecutive zero bytes.
                        await HandleMessage(stream, message.ToArray());
                        // Clears the buffer so the next message starts empty.
                        message.SetLength(0);
                    }
                }
                LogMessage?.Invoke(this, new LogEntry("Sierra Chart closed the connection", LogEntryType.Rejected));
            }
            catch (Exception ex)
            {
                LogMessage?.Invoke(this, new LogEntry($"Sierra Chart connection failed: {ex.Message}", LogEntryType.Rejected));
            }
            // Raised after both a normal close and a failure, so listeners always learn that the
            // session ended.
            SierraChartConnected?.Invoke(this, false);
        }

        public void Disconnect()
        {
            _client?.Close();
        }

        private async Task HandleMessage(NetworkStream stream, byte[] json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            // A message without a Type field throws; types with no case below are ignored.
            switch (root.GetProperty("Type").GetInt32())
            {
                case LogonResponse:
                    if (root.GetProperty("Result").GetInt32() == LogonSuccess)
                    {
                        SierraChartConnected?.Invoke(this, true);
                        LogMessage?.Invoke(this, new LogEntry("Connected to Sierra Chart", LogEntryType.Success));
                    }
                    else
                    {
                        LogMessage?.Invoke(this, new LogEntry($"Sierra Chart logon failed: {root.GetProperty("ResultText").GetString()}", LogEntryType.Rejected));
                    }
                    break;

                case Heartbeat:
                    // Answers each server heartbeat with one of its own, within the interval set
                    // at logon.
                    await Send(stream, new { Type = Heartbeat });
                    break;

                case OrderUpdateMessage:
                    // Default options make this match OrderUpdate's property names exactly,
                    // including case.
                    TradeUpdateReceived?.Invoke(this, root.Deserialize<OrderUpdate>());
                    break;
            }
        }

        /// <summary>
        /// Writes the JSON and then a zero byte, the same framing the read loop expects.
        /// </summary>
        private static async Task Send(NetworkStream stream, object message)
        {
            byte[] json = JsonSerializer.SerializeToUtf8Bytes(message);
            await stream.WriteAsync(json);
            await stream.WriteAsync(new byte[] { 0 });
        }
    }
}
