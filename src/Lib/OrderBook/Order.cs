/*
 * Parent order converted from a DTC order update. OrderBook fills AttachedOrders when the order
 * opens and disposes the order on cancel, which cancels each attached child before the parent
 * itself.
 */
using SierraStep.Helpers;
using System;
using System.Collections.Generic;

namespace SierraStep.Lib.OrderBook
{
    public class Order : BaseOrder
    {
        /// <summary>
        /// The constructor leaves this null; Dispose enumerates it, so OrderBook must assign it
        /// before Dispose is called.
        /// </summary>
        public List<AttachedOrder> AttachedOrders { get; set; }

        public Order(OrderUpdate dtcOrder)
        {
            SCOrderID = int.Parse(dtcOrder.ServerOrderID);
            PropOrderID = -1;

            Direction = dtcOrder.BuySell == DTCBuySell.BUY ? OrderDirection.BUY : OrderDirection.SELL;

            Type = dtcOrder.OrderType switch
            {
                DTCOrderType.ORDER_TYPE_MARKET => OrderType.MARKET,
                DTCOrderType.ORDER_TYPE_LIMIT => OrderType.LIMIT,
                DTCOrderType.ORDER_TYPE_STOP => OrderType.STOP,
                DTCOrderType.ORDER_TYPE_STOP_LIMIT => OrderType.STOP_LIMIT,
                _ => throw new ArgumentOutOfRangeException()
            };
            Symbol = dtcOrder.Symbol;
            Quantity = dtcOrder.OrderQuantity;
            Price = dtcOrder.Price1 / 100m; // DTC OrderUpdate is always cents multipled by 100

            // PENDING_CHILD is not mapped here, so passing a child update to this constructor
            // throws.
            Status = dtcOrder.OrderStatus switch
            {
                DTCOrderStatus.ORDER_STATUS_PENDING_OPEN => OrderStatus.PENDING,
                DTCOrderStatus.ORDER_STATUS_OPEN => OrderStatus.OPEN,
                DTCOrderStatus.ORDER_STATUS_PENDING_CANCEL => OrderStatus.CANCELLED,
                DTCOrderStatus.ORDER_STATUS_PENDING_CANCEL_REPLACE => OrderStatus.PENDING,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public override void Dispose()
        {
            foreach (AttachedOrder attachedOrder in AttachedOrders) 
            {
                // Null entries are skipped, and children that are already cancelled need no
                // Dispose.
                if (attachedOrder?.Status != OrderStatus.CANCELLED && attachedOrder != null)
                {
                    attachedOrder.Dispose();
                }
            }
            // Children are cancelled and dropped before base.Dispose cancels the parent, so the
            // children are always cancelled first.
            AttachedOrders.Clear();

            base.Dispose();
        }  
    }
}
