/*
 * Connects a SierraPipeline to the DTC server and checks that a limit order update reaches the
 * OrderBook, then that Disconnect ends the Running task with connected reported false. A second
 * test calls StartConnection without Connect and expects one Rejected log entry and a single
 * connected state of false.
 */
using SierraStep.Helpers;
using SierraStep.Lib.OrderBook;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SierraStep.Tests
{
    public class SierraChartConnectionTests
    {
        [Fact]
        public async Task OrderUpdates_ReachTheOrderBook_UntilDisconnected()
        {
            using var pipeline = new SierraPipeline();
            await pipeline.Connect();

            await pipeline.Send(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "10", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, DTCOrderType.ORDER_TYPE_LIMIT, price1: 500025m);
            // Updates are handled asynchronously, so the test waits for the log line before
            // reading the book.
            await TestServices.WaitFor(() => pipeline.Log.Any(entry => entry.Message.StartsWith("NEW ORDER OPEN [10]")));
            Order order = pipeline.Book.WorkingOrders.Single();
            // The Price1 of 500025 shows up in the book as 5000.25.
            Assert.Equal((10, "ESU25", 5000.25m, OrderType.LIMIT), (order.SCOrderID, order.Symbol, order.Price, order.Type));

            pipeline.Connection.Disconnect();
            await pipeline.Running;
            // Connected keeps every state change, so the last entry is the state after
            // disconnecting.
            Assert.False(pipeline.Connected.Last());
        }

        [Fact]
        public async Task NoServer_LogsALine_AndDoesNotConnect()
        {
            using var pipeline = new SierraPipeline();

            // StartConnection is called alone here, without the pipeline's Connect.
            await pipeline.Connection.StartConnection();

            Assert.Equal(new[] { false }, pipeline.Connected);
            Assert.Equal(LogEntryType.Rejected, Assert.Single(pipeline.Log).Type);
        }
    }
}
