/*
 * Keeps a local book of orders and a running net position, driven by DTC order updates.
 * ProcessOrderUpdate dispatches each update by its reason to a handler. The handlers share two
 * lists: WorkingOrders holds parent orders, and AllOrders holds parents and attached children.
 * Children stored by a general update before their parent opens are linked to it by
 * ProcessParentOrderOpen through the parent ID. Results go out as OrderUpdated log entries and
 * RouteOrderRequested requests, raised synchronously on the caller's thread, because no handler
 * awaits unfinished work.
 */
using SierraStep.Helpers;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SierraStep.Lib.OrderBook
{
    public class OrderBook
    {
        /// <summary>
        /// Holds parent orders only; a parent leaves this list when a cancel update for it arrives.
        /// </summary>
        public List<Order> WorkingOrders { get; set; }
        /// <summary>
        /// Holds parents and attached orders and is searched by SCOrderID for fills, cancels and
        /// reprices; if IDs repeat, the first match wins.
        /// </summary>
        public List<BaseOrder> AllOrders { get; set; }

        /// <summary>
        /// Signed position: buys add and sells subtract, so BUY 2 followed by SELL 2 returns it to
        /// 0.
        /// </summary>
        public int NetPosition {  get; set; }

        /// <summary>
        /// Raised with a log line when an order opens, is repriced or is cancelled; fills raise no
        /// log entry.
        /// </summary>
        public event EventHandler<LogEntry> OrderUpdated;

        // Route order to Topstep API
        public event EventHandler<BaseOrder> RouteOrderRequested;

        public OrderBook()
        {
            WorkingOrders = new List<Order>();
            AllOrders = new List<BaseOrder>();
        }

        /// <summary>
        /// Update reasons other than these five are ignored.
        /// </summary>
        public async void ProcessOrderUpdate(OrderUpdate orderUpdate)
        {
            switch (orderUpdate.OrderUpdateReason)
            {
                case DTCOrderUpdateReason.NEW_ORDER_ACCEPTED:

                    await ProcessParentOrderOpen(orderUpdate);
                    break;

                case DTCOrderUpdateReason.ORDER_CANCELED:

                    await ProcessOrderCancel(orderUpdate);
                    break;

                case DTCOrderUpdateReason.ORDER_FILLED:

                    await ProcessOrderFill(orderUpdate);
                    break;

                case DTCOrderUpdateReason.GENERAL_ORDER_UPDATE:

                    ProcessGeneralOrderUpdate(orderUpdate);
                    break;

                case DTCOrderUpdateReason.ORDER_CANCEL_REPLACE_COMPLETE:

                    ProcessOrderCancelReplaceComplete(orderUpdate);
                    break;
            }
        }

        private async Task ProcessParentOrderOpen(OrderUpdate orderUpdate)
        {

            Order newOrder = new Order(orderUpdate);

            // A stop that is already through the market is converted before the order is stored or
            // routed.
            if (newOrder.Type == OrderType.STOP)
            {
                MarketInOnInvalidStops(orderUpdate, newOrder);
            }

            WorkingOrders.Add(newOrder);

            // Add to all orders for tracking
            AllOrders.Add(newOrder);

            // Only children already in AllOrders are linked; each one gets a back-reference to
            // this parent in the loop below.
            newOrder.AttachedOrders = AllOrders.OfType<AttachedOrder>()
                .Where(ao => ao.SCParentID == newOrder.SCOrderID)
                .ToList();

            foreach (AttachedOrder att in newOrder.AttachedOrders)
            {
                att.ParentOrder = newOrder;
            }

            OrderUpdated?.Invoke(this, 
                    new LogEntry($"NEW ORDER OPEN [{newOrder.SCOrderID}]: " +
                                 $"{newOrder.Symbol} - " +
                                 $"{newOrder.Direction} " +
                                 $"{newOrder.Type} " +
                                 $"{newOrder.Quantity}" +
                                 $"@{newOrder.Price}", 
                                 LogEntryType.Success));

            // Route to topstep only if parent order is not a market order
            if (newOrder.Type != OrderType.MARKET)
            {
                // The type is checked after MarketInOnInvalidStops, so a stop turned into a market
                // order is not routed either; for example, a BUY stop at 100 with a tick of 101
                // becomes MARKET and is skipped.
                RouteOrderRequested?.Invoke(this, newOrder);
            }
        }

        private async Task ProcessOrderFill(OrderUpdate orderUpdate)
        {
            // An unknown ID gives null, which matches neither pattern below, so the fill is
            // ignored.
            BaseOrder filledOrder = AllOrders.FirstOrDefault(o => o.SCOrderID == int.Parse(orderUpdate.ServerOrderID));

            // Parent order is filled
            if (filledOrder is Order parentOrder)
            {
                // A parent fill moves the position by its full quantity: from flat, a BUY 3 fill
                // gives 3, so the status below becomes OPEN.
                UpdateNetPosition(parentOrder.Direction, parentOrder.Quantity);

                // If no position is left, mark parent order as cancelled
                parentOrder.Status = NetPosition != 0 ? OrderStatus.OPEN : OrderStatus.CANCELLED;

                // The parent is routed even when the position is flat and its status is CANCELLED.
                RouteOrderRequested?.Invoke(this, parentOrder);
            }
            else if (filledOrder is AttachedOrder attachedOrder)
            {
                // Handle limit order for cancelation
                if (attachedOrder.Type == OrderType.LIMIT)
                {
                    // Only a limit child cancels its parent here; a fill on a stop child leaves
                    // the parent status unchanged.
                    attachedOrder.ParentOrder.Status = OrderStatus.CANCELLED;
                }

                attachedOrder.Status = OrderStatus.CANCELLED;

                // This uses the parent's quantity, not the child's, and needs ParentOrder to be
                // set: a SELL child of a BUY 2 parent takes the position from 2 back to 0.
                UpdateNetPosition(attachedOrder.Direction, attachedOrder.ParentOrder.Quantity);

                RouteOrderRequested?.Invoke(this, filledOrder);
            }

        }

        private async Task ProcessOrderCancel(OrderUpdate orderUpdate)
        {
            int scOrderId = int.Parse(orderUpdate.ServerOrderID);

            // A null or empty parent ID means the cancelled order is a parent.
            if (string.IsNullOrEmpty(orderUpdate.ParentServerOrderID))
            {
                // Parent order cancelled
                var cancelledOrder = WorkingOrders.FirstOrDefault(o => o.SCOrderID == scOrderId);

                // If the parent is not in WorkingOrders, nothing is logged or routed.
                if (cancelledOrder != null)
                {
                    cancelledOrder.Status = OrderStatus.CANCELLED;

                    // Routed before Dispose, so subscribers still see the children in
                    // AttachedOrders.
                    RouteOrderRequested?.Invoke(this, cancelledOrder);

                    // Dispose cancels the children and empties the list, but the children
                    // themselves stay in AllOrders.
                    cancelledOrder.Dispose();

                    WorkingOrders.Remove(cancelledOrder);
                    AllOrders.Remove(cancelledOrder);
                }
                else return;

                OrderUpdated?.Invoke(this, new LogEntry($"ORDER CANCELLED [{cancelledOrder.SCOrderID}]: " +
                    $"{cancelledOrder.Symbol} - " +
                    $"{cancelledOrder.Direction} " +
                    $"{cancelledOrder.Type} " +
                    $"{cancelledOrder.Quantity}" +
                    $"@{cancelledOrder.Price}",
                    LogEntryType.Rejected));

                return;
            }

            // Attached order cancelled
            AttachedOrder attachedOrder = AllOrders
                .OfType<AttachedOrder>()
                .FirstOrDefault(ao => ao.SCOrderID == scOrderId);

            if (attachedOrder != null)
            {
                // Only OPEN children are logged and routed; pending ones are removed without
                // notice.
                if (attachedOrder.Status == OrderStatus.OPEN)
                {
                    OrderUpdated?.Invoke(this, new LogEntry($"ORDER CANCELLED [{attachedOrder.SCOrderID}]: " +
                        $"{attachedOrder.Symbol} - " +
                        $"{attachedOrder.Direction} " +
                        $"{attachedOrder.Type} " +
                        $"{attachedOrder.Quantity}" +
                        $"@{attachedOrder.Price}",
                        LogEntryType.Info));

                    // The child is cancelled before routing, so subscribers receive the CANCELLED
                    // status.
                    attachedOrder.Dispose();

                    RouteOrderRequested?.Invoke(this, attachedOrder);
                }

                attachedOrder.Dispose(); // Just for safety

                AllOrders.Remove(attachedOrder);

                // The parent is found through WorkingOrders, so this step is skipped once the
                // parent has been cancelled and removed.
                WorkingOrders
                    .FirstOrDefault(o => o.SCOrderID == attachedOrder.SCParentID)?
                    .AttachedOrders.Remove(attachedOrder);

                // If all attached orders of the parent order are cancelled, flatten the parent order
                if (attachedOrder.ParentOrder != null)
                {
                    // All returns true on an empty list, so removing the last child of an OPEN
                    // parent sets FLATTEN and routes the parent; a parent that still has an OPEN
                    // or PENDING child is left alone.
                    if (attachedOrder.ParentOrder.AttachedOrders.All(ao => ao.Status == OrderStatus.CANCELLED) 
                        && attachedOrder.ParentOrder.Status == OrderStatus.OPEN)
                    {
                        // Flatten position if there's no more children
                        attachedOrder.ParentOrder.Status = OrderStatus.FLATTEN;

                        RouteOrderRequested?.Invoke(this, attachedOrder.ParentOrder);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the new price to the matching order; quantity, type and status stay unchanged.
        /// </summary>
        private void ProcessOrderCancelReplaceComplete(OrderUpdate orderUpdate)
        {
            int scOrderId = int.Parse(orderUpdate.ServerOrderID);

            BaseOrder updatedOrder = AllOrders.FirstOrDefault(o => o.SCOrderID == scOrderId);

            if (updatedOrder == null)
            {
                OrderUpdated?.Invoke(this, new LogEntry("Parent order not found.", LogEntryType.Update));
                return;
            }

            updatedOrder.Price = orderUpdate.Price1 / 100m; // DTC OrderUpdate is always cents multipled by 100

            OrderUpdated?.Invoke(this,
                new LogEntry($"ORDER UPDATED [{updatedOrder.SCOrderID}]: " +
                             $"{updatedOrder.Symbol} - " +
                             $"{updatedOrder.Direction} " +
                             $"{updatedOrder.Type} " +
                             $"{updatedOrder.Quantity}" +
                             $"@{updatedOrder.Price}",
                             LogEntryType.Update));

            RouteOrderRequested?.Invoke(this, updatedOrder);
        }
        /// <summary>
        /// The two checks are independent: a pending child is stored without being linked to any
        /// parent, and a pending order with an empty parent ID is opened through
        /// ProcessParentOrderOpen.
        /// </summary>
        private async Task ProcessGeneralOrderUpdate(OrderUpdate orderUpdate)
        {
            // Attached order update
            if (orderUpdate.OrderStatus == DTCOrderStatus.ORDER_STATUS_PENDING_CHILD)
            {
                var attachedOrder = new AttachedOrder(orderUpdate);

                AllOrders.Add(attachedOrder);

                OrderUpdated?.Invoke(this, new LogEntry($"ATTACH ORDER OPEN [{attachedOrder.SCOrderID}]: " +
                                     $"{attachedOrder.Symbol} - " +
                                     $"{attachedOrder.Direction} " +
                                     $"{attachedOrder.Type} " +
                                     $"{attachedOrder.Quantity}" +
                                     $"@{attachedOrder.Price}",
                                     LogEntryType.Info));
                // Stop attached order does not get a filled order update when first created
                // instead general order update only.
            }

            // Pending parent orders reported only through a general order update are opened here
            if (orderUpdate.OrderStatus == DTCOrderStatus.ORDER_STATUS_PENDING_OPEN && orderUpdate.ParentServerOrderID == "")
            {
                // This compares with "" only, so a null parent ID does not open the order here,
                // unlike the null-or-empty test used on cancel.
                await ProcessParentOrderOpen(orderUpdate);
            }
        }

        /// <summary>
        /// Reads the current price from InfoText: split on '|', take the third field, split that on
        /// ':' and take the second part, so "a|b|k:101.5" yields 101.5. A missing part or an
        /// unparsable number leaves the order unchanged.
        /// </summary>
        private void MarketInOnInvalidStops(OrderUpdate orderUpdate, Order newOrder)
        {

            string tick = orderUpdate.InfoText?.Split('|').ElementAtOrDefault(2)?.Split(':').ElementAtOrDefault(1);
            // The invariant culture keeps '.' as the decimal separator whatever the machine's
            // locale.
            if (!decimal.TryParse(tick, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal tickPrice))
                return;

            decimal stopPrice = newOrder.Price;

            switch (newOrder.Direction)
            {
                // A buy stop below the current price, or a sell stop above it, is already through
                // the market, so it becomes an OPEN market order; equal prices keep the stop.
                case OrderDirection.BUY when tickPrice > stopPrice:
                    newOrder.Type = OrderType.MARKET;
                    newOrder.Status = OrderStatus.OPEN;
                    break;
                case OrderDirection.SELL when tickPrice < stopPrice:
                    newOrder.Type = OrderType.MARKET;
                    newOrder.Status = OrderStatus.OPEN;

                    break;
            }
        }

        private int UpdateNetPosition(OrderDirection direction, int quantity)
        {
            NetPosition += direction == OrderDirection.BUY ? quantity : -quantity;

            return NetPosition;
        }
    }
}
