using SierraStep.Helpers;
using SierraStep.Lib.OrderBook;
using SierraStep.Services.SierraChartTCP;
using SierraStep.StandIns;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace SierraStep.Tests
{
    // The Sierra Chart side wired as MainWindowVM wires it, against the DTC stand-in.
    internal sealed class SierraPipeline : IDisposable
    {
        public SierraDtcServer Sierra { get; } = new SierraDtcServer();
        public SierraChartConnection Connection { get; } = new SierraChartConnection();
        public OrderBook Book { get; } = new OrderBook();
        public ConcurrentQueue<bool> Connected { get; } = new ConcurrentQueue<bool>();
        public ConcurrentQueue<LogEntry> Log { get; } = new ConcurrentQueue<LogEntry>();
        public Task Running { get; private set; }

        public SierraPipeline()
        {
            // Flags are queued in the order they are raised, so a later false stays visible after
            // the earlier true.
            Connection.SierraChartConnected += (s, connected) => Connected.Enqueue(connected);
            Connection.TradeUpdateReceived += (s, update) => Book.ProcessOrderUpdate(update);
            Connection.LogMessage += (s, entry) => Log.Enqueue(entry);
            Book.OrderUpdated += (s, entry) => Log.Enqueue(entry);
        }

        public async Task Connect()
        {
            Sierra.Start();
            // Running holds the connection task so its completion or fault can be awaited later.
            Running = Task.Run(Connection.StartConnection);
            // Fails the test if no true flag has arrived within the polling limit of WaitFor.
            await TestServices.WaitFor(() => Connected.Contains(true));
        }

        // An ORDER_UPDATE as Sierra Chart sends it: prices times 100
        public Task Send(DTCOrderUpdateReason reason, string id, DTCOrderStatus status, DTCOrderType type,
            DTCBuySell side = DTCBuySell.BUY, decimal price1 = 0m, string parent = "")
        {
            // System.Text.Json writes these property names as written and enum values as numbers
            // by default. Symbol and quantity are fixed for every message.
            return Sierra.Send(JsonSerializer.Serialize(new
            {
                Type = 301,
                OrderUpdateReason = reason,
                ServerOrderID = id,
                ParentServerOrderID = parent,
                Symbol = "ESU25",
                OrderStatus = status,
                OrderType = type,
                BuySell = side,
                Price1 = price1,
                OrderQuantity = 1
            }));
        }

        public void Dispose()
        {
            // The client is disconnected while its server is still up.
            Connection.Disconnect();
            Sierra.Dispose();
        }
    }
}
