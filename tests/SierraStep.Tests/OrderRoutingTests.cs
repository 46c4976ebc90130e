/*
 * Each test links a SierraPipeline to the ProjectX gateway, the way the application links them.
 * The test authorizes a ProjectXConnection with the trader key and hooks the book so that every
 * routed order is sent through ProjectXOrderRouting.RouteOrder. It then sends DTC updates and
 * waits, with TestServices.WaitFor, until the gateway's copy of each order shows the expected
 * state. A book order is matched to its gateway copy by PropOrderID, and the pipeline is disposed
 * after each test.
 */
using SierraStep.Helpers;
using SierraStep.Lib.OrderBook;
using SierraStep.Services.ProjectX;
using SierraStep.StandIns;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SierraStep.Tests
{
    // End to end: DTC order updates from the Sierra stand-in through SierraChartConnection, the OrderBook and
    // RouteOrder to the gateway stand-in, wired as MainWindowVM wires them.
    public class OrderRoutingTests : IDisposable
    {
        /// <summary>
        /// 7001 is the first account that the gateway lists for trader-api-key, as
        /// ProjectXConnectionTests expects.
        /// </summary>
        private const int AccountId = 7001;
        private readonly SierraPipeline _pipeline = new SierraPipeline();
        private ProjectXGateway Gateway => TestServices.Web.Gateway;

        private async Task Connect()
        {
            TestServices.InitializeDatabase();
            _ = TestServices.Web;
            var topstep = new ProjectXConnection("trader-api-key", "trader");
            await topstep.AuthorizeAPIKey();
            _pipeline.Book.RouteOrderRequested += (s, order) =>
                _ = Task.Run(() => ProjectXOrderRouting.RouteOrder(AccountId, order, topstep.Token, _pipeline.Book.WorkingOrders));
            await _pipeline.Connect();
        }

        /// <summary>
        /// The lookup uses PropOrderID, which is known only after routing has placed the order, so
        /// this is called only after a wait has seen it.
        /// </summary>
        private GatewayOrder Mirror(BaseOrder order) => Gateway.Orders[order.PropOrderID];

        [Fact]
        public async Task LimitOrder_IsPlacedMovedAndCancelled()
        {
            await Connect();

            await _pipeline.Send(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "20", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, DTCOrderType.ORDER_TYPE_LIMIT, price1: 500025m);
            // A PropOrderID above zero shows that the gateway has accepted the placement.
            await TestServices.WaitFor(() => _pipeline.Book.WorkingOrders.FirstOrDefault()?.PropOrderID > 0);
            Order order = _pipeline.Book.WorkingOrders[0];
            GatewayOrder mirror = Mirror(order);
            // These tests expect gateway type 1 for a limit order, 2 for a market order and 4 for
            // a stop, and side 0 for a buy and 1 for a sell. The Price1 of 500025 arrives at the
            // gateway as 5000.25.
            Assert.Equal((AccountId, "CON.F.US.EP.U25", 1, 0, 1, 5000.25m, "Working"),
                (mirror.AccountId, mirror.ContractId, mirror.Type, mirror.Side, mirror.Size, mirror.LimitPrice, mirror.Status));

            await _pipeline.Send(DTCOrderUpdateReason.ORDER_CANCEL_REPLACE_COMPLETE, "20", DTCOrderStatus.ORDER_STATUS_OPEN, DTCOrderType.ORDER_TYPE_LIMIT, price1: 499950m);
            // Cancel-replace to 499950 must move the gateway order's limit to 4999.50.
            await TestServices.WaitFor(() => mirror.LimitPrice == 4999.50m);

            await _pipeline.Send(DTCOrderUpdateReason.ORDER_CANCELED, "20", DTCOrderStatus.ORDER_STATUS_CANCELED, DTCOrderType.ORDER_TYPE_LIMIT);
            // The test waits until the gateway shows the cancel and the book has also dropped the
            // order.
            await TestServices.WaitFor(() => mirror.Status == "Cancelled" && _pipeline.Book.WorkingOrders.Count == 0);
        }

        [Fact]
        public async Task MarketEntryWithBracket_IsPlaced_ThenStoppedOutAndClosed()
        {
            await Connect();

            // The children come before their parent "30", in the same order as in OrderBookTests.
            await _pipeline.Send(DTCOrderUpdateReason.GENERAL_ORDER_UPDATE, "31", DTCOrderStatus.ORDER_STATUS_PENDING_CHILD, DTCOrderType.ORDER_TYPE_STOP, DTCBuySell.SELL, 499000m, "30");
            await _pipeline.Send(DTCOrderUpdateReason.GENERAL_ORDER_UPDATE, "32", DTCOrderStatus.ORDER_STATUS_PENDING_CHILD, DTCOrderType.ORDER_TYPE_LIMIT, DTCBuySell.SELL, 501000m, "30");
            await _pipeline.Send(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "30", DTCOrderStatus.ORDER_STATUS_OPEN, DTCOrderType.ORDER_TYPE_MARKET);
            await _pipeline.Send(DTCOrderUpdateReason.ORDER_FILLED, "30", DTCOrderStatus.ORDER_STATUS_FILLED, DTCOrderType.ORDER_TYPE_MARKET);

            // The wait ends once routing has set both children to OPEN, so the gateway has placed
            // all three orders.
            await TestServices.WaitFor(() => _pipeline.Book.WorkingOrders.FirstOrDefault()?.AttachedOrders.All(ao => ao.Status == OrderStatus.OPEN) == true);
            Order entry = _pipeline.Book.WorkingOrders[0];
            AttachedOrder stop = entry.AttachedOrders[0];
            AttachedOrder target = entry.AttachedOrders[1];
            Assert.Equal((2, 0, "Filled"), (Mirror(entry).Type, Mirror(entry).Side, Mirror(entry).Status));
            // The stop's Price1 of 499000 becomes a stop price of 4990.
            Assert.Equal((4, 1, 4990m, "Working"), (Mirror(stop).Type, Mirror(stop).Side, Mirror(stop).StopPrice, Mirror(stop).Status));
            Assert.Equal((1, 1, 5010m, "Working"), (Mirror(target).Type, Mirror(target).Side, Mirror(target).LimitPrice, Mirror(target).Status));

            await _pipeline.Send(DTCOrderUpdateReason.ORDER_FILLED, "31", DTCOrderStatus.ORDER_STATUS_FILLED, DTCOrderType.ORDER_TYPE_STOP, DTCBuySell.SELL, 499000m, "30");
            // The book routes a filled stop as CANCELLED, so its gateway copy is cancelled.
            await TestServices.WaitFor(() => Mirror(stop).Status == "Cancelled");

            await _pipeline.Send(DTCOrderUpdateReason.ORDER_CANCELED, "32", DTCOrderStatus.ORDER_STATUS_CANCELED, DTCOrderType.ORDER_TYPE_LIMIT, DTCBuySell.SELL, 501000m, "30");
            // The target is the parent's last open child, so its cancel flattens the parent; at
            // the gateway, this shows up as the account and contract pair being closed.
            await TestServices.WaitFor(() => Mirror(target).Status == "Cancelled" && Gateway.ClosedContracts.Contains((AccountId, "CON.F.US.EP.U25")));
        }

        public void Dispose()
        {
            _pipeline.Dispose();
        }
    }
}
