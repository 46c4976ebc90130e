/*
 * Feeds DTC order updates straight into an OrderBook and records each RouteOrderRequested event,
 * together with the order's status at the moment it was raised. The tests cover which accepted
 * orders are routed, how fills move NetPosition, how stop and target children are joined to their
 * parent, what a cancel or a filled child does to the parent, cancel-replace repricing, and stops
 * turned into market orders. xUnit builds a new instance for each test, so _book and _routed start
 * empty every time.
 */
using SierraStep.Helpers;
using SierraStep.Lib.OrderBook;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace SierraStep.Tests
{
    public class OrderBookTests
    {
        private readonly OrderBook _book = new OrderBook();
        /// <summary>
        /// The status is copied when each event fires, because the same order object changes later
        /// and would otherwise show only its final status.
        /// </summary>
        private readonly List<(BaseOrder Order, OrderStatus Status)> _routed = new List<(BaseOrder, OrderStatus)>();

        public OrderBookTests()
        {
            _book.RouteOrderRequested += (s, order) => _routed.Add((order, order.Status));
        }

        /// <summary>
        /// Every update uses symbol ESU25 and quantity 1. Price1 is on a scale 100 times the book
        /// price: for example, 500025 becomes a book price of 5000.25. A parent order id defaults
        /// to an empty string.
        /// </summary>
        private void Update(DTCOrderUpdateReason reason, string id, DTCOrderStatus status, DTCOrderType type = DTCOrderType.ORDER_TYPE_LIMIT,
            DTCBuySell side = DTCBuySell.BUY, decimal price1 = 500000m, string parent = "", string infoText = null)
        {
            _book.ProcessOrderUpdate(new OrderUpdate
            {
                OrderUpdateReason = reason,
                ServerOrderID = id,
                ParentServerOrderID = parent,
                Symbol = "ESU25",
                OrderStatus = status,
                OrderType = type,
                BuySell = side,
                Price1 = price1,
                OrderQuantity = 1,
                InfoText = infoText
            });
        }

        // A market entry with a stop and a target attached, filled
        private Order FilledMarketEntryWithBracket()
        {
            // The two children arrive first, as PENDING_CHILD updates that name "1" as their
            // parent; the book has to keep them until the parent "1" is accepted, and then it
            // joins them to that parent.
            Update(DTCOrderUpdateReason.GENERAL_ORDER_UPDATE, "2", DTCOrderStatus.ORDER_STATUS_PENDING_CHILD, DTCOrderType.ORDER_TYPE_STOP, DTCBuySell.SELL, 499000m, "1");
            Update(DTCOrderUpdateReason.GENERAL_ORDER_UPDATE, "3", DTCOrderStatus.ORDER_STATUS_PENDING_CHILD, DTCOrderType.ORDER_TYPE_LIMIT, DTCBuySell.SELL, 501000m, "1");
            Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "1", DTCOrderStatus.ORDER_STATUS_OPEN, DTCOrderType.ORDER_TYPE_MARKET);
            Update(DTCOrderUpdateReason.ORDER_FILLED, "1", DTCOrderStatus.ORDER_STATUS_FILLED, DTCOrderType.ORDER_TYPE_MARKET);
            // Single() holds because attached children are not listed in WorkingOrders; only the
            // parent is.
            Order parent = _book.WorkingOrders.Single();
            // No routing handler runs in these tests, so the children are set to OPEN by hand.
            // This matches the state routing would leave them in.
            parent.AttachedOrders.ForEach(ao => ao.Status = OrderStatus.OPEN); // as routing leaves them
            // The events recorded so far are cleared, so each test sees only the routes raised by
            // its own later updates.
            _routed.Clear();
            return parent;
        }

        [Fact]
        public void AcceptedParent_IsRoutedUnlessMarket()
        {
            Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "1", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, price1: 500025m);
            Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "2", DTCOrderStatus.ORDER_STATUS_OPEN, DTCOrderType.ORDER_TYPE_MARKET);

            Assert.Equal(2, _book.WorkingOrders.Count);
            // Only the pending limit order is routed, with status PENDING; the accepted market
            // order is kept in WorkingOrders but raises no event.
            var (order, status) = Assert.Single(_routed);
            Assert.Equal(1, order.SCOrderID);
            Assert.Equal(OrderStatus.PENDING, status);
            // A Price1 of 500025 divided by 100 gives 5000.25.
            Assert.Equal(5000.25m, order.Price);
        }

        [Fact]
        public void Fill_MovesNetPosition_AndLeavesParentOpenOrCancelled()
        {
            // a fill for an order the book does not hold changes nothing
            Update(DTCOrderUpdateReason.ORDER_FILLED, "9", DTCOrderStatus.ORDER_STATUS_FILLED);
            Assert.Empty(_routed);

            Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "1", DTCOrderStatus.ORDER_STATUS_OPEN, DTCOrderType.ORDER_TYPE_MARKET);
            Update(DTCOrderUpdateReason.ORDER_FILLED, "1", DTCOrderStatus.ORDER_STATUS_FILLED);
            // A filled buy of quantity 1 takes the position from 0 to 1, and the order is routed
            // as OPEN.
            Assert.Equal(1, _book.NetPosition);
            Assert.Equal((_book.WorkingOrders[0], OrderStatus.OPEN), _routed.Single());

            Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "2", DTCOrderStatus.ORDER_STATUS_OPEN, DTCOrderType.ORDER_TYPE_MARKET, DTCBuySell.SELL);
            Update(DTCOrderUpdateReason.ORDER_FILLED, "2", DTCOrderStatus.ORDER_STATUS_FILLED);
            Assert.Equal(0, _book.NetPosition);
            // A sell fill of 1 brings the position back to 0, and the order is routed as
            // CANCELLED, not as OPEN.
            Assert.Equal((_book.WorkingOrders[1], OrderStatus.CANCELLED), _routed.Last());
        }

        [Fact]
        public void AttachedOrders_AreJoinedToTheirParent()
        {
            Order parent = FilledMarketEntryWithBracket();

            // The children keep their arrival order, stop "2" then target "3", and each points
            // back to the same parent object.
            Assert.Equal(new[] { 2, 3 }, parent.AttachedOrders.Select(ao => ao.SCOrderID));
            Assert.All(parent.AttachedOrders, ao => Assert.Same(parent, ao.ParentOrder));
            Assert.Equal(OrderType.STOP, parent.AttachedOrders[0].Type);
            Assert.Equal(OrderDirection.SELL, parent.AttachedOrders[0].Direction);
        }

        [Fact]
        public void CancelledParent_IsRoutedAndLeavesTheBook()
        {
            // The child arrives before its parent, so the parent is cancelled while it still holds
            // an attached order.
            Update(DTCOrderUpdateReason.GENERAL_ORDER_UPDATE, "2", DTCOrderStatus.ORDER_STATUS_PENDING_CHILD, DTCOrderType.ORDER_TYPE_STOP, DTCBuySell.SELL, parent: "1");
            Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "1", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN);
            Order parent = _book.WorkingOrders.Single();

            // The parent id is passed as null here, not as an empty string, so the cancel path is
            // also run with no parent id.
            Update(DTCOrderUpdateReason.ORDER_CANCELED, "1", DTCOrderStatus.ORDER_STATUS_CANCELED, parent: null);

            Assert.Equal((parent, OrderStatus.CANCELLED), _routed.Last());
            Assert.Empty(_book.WorkingOrders);
            Assert.DoesNotContain(parent, _book.AllOrders);
            // Cancelling the parent routes it as CANCELLED, drops it from WorkingOrders and
            // AllOrders, and empties its list of attached orders.
            Assert.Empty(parent.AttachedOrders);
        }

        [Fact]
        public void CancellingLastOpenAttachedOrder_OfOpenParent_Flattens()
        {
            Order parent = FilledMarketEntryWithBracket();

            // the stop fills: it is routed as cancelled and the position is back to flat
            Update(DTCOrderUpdateReason.ORDER_FILLED, "2", DTCOrderStatus.ORDER_STATUS_FILLED);
            // The entry bought 1 and the filled stop sells 1, so the net position goes from 1 back
            // to 0.
            Assert.Equal(0, _book.NetPosition);
            Assert.Equal((parent.AttachedOrders[0], OrderStatus.CANCELLED), _routed.Single());
            // The parent stays OPEN while its other child, the target, is still open.
            Assert.Equal(OrderStatus.OPEN, parent.Status);

            // then Sierra Chart cancels the target
            AttachedOrder target = parent.AttachedOrders[1];
            Update(DTCOrderUpdateReason.ORDER_CANCELED, "3", DTCOrderStatus.ORDER_STATUS_CANCELED, parent: "1");
            // Skip(1) passes over the stop's record. The target's cancel is routed as CANCELLED,
            // and because it was the parent's last open child, the parent is then routed as
            // FLATTEN.
            Assert.Equal(new[] { ((BaseOrder)target, OrderStatus.CANCELLED), (parent, OrderStatus.FLATTEN) }, _routed.Skip(1));
            Assert.DoesNotContain(target, _book.AllOrders);
        }

        [Fact]
        public void FilledTarget_CancelsParent_SoTheStopsCancelDoesNotFlatten()
        {
            Order parent = FilledMarketEntryWithBracket();

            Update(DTCOrderUpdateReason.ORDER_FILLED, "3", DTCOrderStatus.ORDER_STATUS_FILLED);
            // A filled target sets the parent to CANCELLED, unlike the filled stop in the test
            // above, which left the parent OPEN.
            Assert.Equal(OrderStatus.CANCELLED, parent.Status);

            Update(DTCOrderUpdateReason.ORDER_CANCELED, "2", DTCOrderStatus.ORDER_STATUS_CANCELED, parent: "1");
            // The parent is already cancelled, so the stop's cancel is routed as CANCELLED and the
            // parent is not flattened.
            Assert.DoesNotContain(_routed, r => r.Status == OrderStatus.FLATTEN);
            Assert.Equal(OrderStatus.CANCELLED, _routed.Last().Status);
        }

        [Fact]
        public void CancelReplace_ChangesThePrice_AndRoutesIt()
        {
            Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "1", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, price1: 500000m);
            Update(DTCOrderUpdateReason.ORDER_CANCEL_REPLACE_COMPLETE, "1", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, price1: 499950m);

            // The replace moves the price from 500000 to 499950, which is 4999.50 on the book's
            // scale.
            Assert.Equal(4999.50m, _book.WorkingOrders[0].Price);
            // Two events are recorded: one when the order is accepted and one after the replace,
            // both for the same order object.
            Assert.Equal(2, _routed.Count);
            Assert.Same(_book.WorkingOrders[0], _routed.Last().Order);
        }

        [Fact]
        public void StopBeyondLastTrade_BecomesMarket()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is switched so the test shows that the number after "Last:" is read with
            // a decimal point whatever the current culture is.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a comma for decimals; the info text keeps its point
            try
            {
                Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "1", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, DTCOrderType.ORDER_TYPE_STOP,
                    price1: 500000m, infoText: "Stop|Buy|Last:5010.00");
                Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "2", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, DTCOrderType.ORDER_TYPE_STOP,
                    price1: 502000m, infoText: "Stop|Buy|Last:5010.00");
                // no last trade in the info text: the stop stays a stop
                Update(DTCOrderUpdateReason.NEW_ORDER_ACCEPTED, "3", DTCOrderStatus.ORDER_STATUS_PENDING_OPEN, DTCOrderType.ORDER_TYPE_STOP);
            }
            finally
            {
                // The culture is restored in finally, so later code on this thread is not left
                // with the German format.
                CultureInfo.CurrentCulture = culture;
            }

            // The buy stop at 5000.00 is below the last trade of 5010.00, so it becomes a market
            // order with status OPEN, and like other market orders it is not routed.
            Assert.Equal(OrderType.MARKET, _book.WorkingOrders[0].Type);
            Assert.Equal(OrderStatus.OPEN, _book.WorkingOrders[0].Status);
            Assert.Equal(OrderType.STOP, _book.WorkingOrders[1].Type);
            // Only the stop at 5020.00, which is above 5010.00, and the stop with no last trade
            // stay stops; these two are the ones routed.
            Assert.Equal(new[] { 2, 3 }, _routed.Select(r => r.Order.SCOrderID));
        }
    }
}
