/*
 * Turns one order-book order into ProjectX calls, chosen by its status and by whether it already
 * has a ProjectX id (-1 means none). A flatten closes the contract's position, a cancel cancels
 * the placed order, and other states place the order or modify it. Ids returned by placement are
 * written back onto the order, so routing the same order again modifies it instead of placing it.
 * The answers to close, cancel and modify calls are not examined.
 */
using SierraProp.Helpers;
using SierraStep.Lib.OrderBook;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SierraStep.Services.ProjectX
{
    // Mirrors an order on the ProjectX account in the state the OrderBook leaves it.
    public static class ProjectXOrderRouting
    {
        public static async Task RouteOrder(int accountId, BaseOrder order, string token, List<Order> workingOrders)
        {
            if (order.Status == OrderStatus.FLATTEN)
            {
                // Sent whether or not the order has an id; the contract id comes from the order's
                // symbol.
                await ProjectXApi.Post("/api/Position/closeContract", new { accountId, contractId = SymbolNormalizer.ConvertToProjectX(order.Symbol) }, token);
            }
            else if (order.Status == OrderStatus.CANCELLED && order.PropOrderID != -1)
            {
                await ProjectXApi.Post("/api/Order/cancel", new { accountId, orderId = order.PropOrderID }, token);
            }
            // A cancelled market parent without an id is the fill of a market order that closed the position
            else if (order.Status != OrderStatus.CANCELLED || order is Order { Type: OrderType.MARKET })
            {
                if (order.PropOrderID == -1)
                {
                    // If placement fails, the id stays -1, so the next routing of this order tries
                    // to place it again.
                    await PlaceOrder(accountId, order, token);
                }
                else if (order is AttachedOrder || order.Status == OrderStatus.PENDING)
                {
                    var (limitPrice, stopPrice) = Prices(order);
                    await ProjectXApi.Post("/api/Order/modify", new { accountId, orderId = order.PropOrderID, size = order.Quantity, limitPrice, stopPrice }, token);
                }

                // A filled parent brings its attached orders to the account
                if (order is Order { Status: OrderStatus.OPEN } parentOrder)
                {
                    // ToList fixes the set of unplaced attached orders before PlaceOrder starts
                    // setting their ids.
                    foreach (AttachedOrder attachedOrder in parentOrder.AttachedOrders.Where(ao => ao.PropOrderID == -1).ToList())
                    {
                        await PlaceOrder(accountId, attachedOrder, token);
                        attachedOrder.Status = OrderStatus.OPEN;
                    }
                }
            }
        }

        private static async Task PlaceOrder(int accountId, BaseOrder order, string token)
        {
            var (limitPrice, stopPrice) = Prices(order);
            // Type codes: LIMIT is 1, MARKET is 2, STOP_LIMIT is 3, and any other type, here STOP,
            // is 4. Side is 0 for BUY and 1 for SELL.
            ProjectXResponse response = await ProjectXApi.Post("/api/Order/place", new
            {
                accountId,
                contractId = SymbolNormalizer.ConvertToProjectX(order.Symbol),
                type = order.Type switch
                {
                    OrderType.LIMIT => 1,
                    OrderType.MARKET => 2,
                    OrderType.STOP_LIMIT => 3,
                    _ => 4
                },
                side = order.Direction == OrderDirection.BUY ? 0 : 1,
                size = order.Quantity,
                limitPrice,
                stopPrice
            }, token);
            if (response.Success)
            {
                order.PropOrderID = response.OrderId;
            }
        }

        /// <summary>
        /// Uses the normalized price for both limit and stop. For example, a STOP at 5000 gives
        /// (null, 5000), a STOP_LIMIT gives (5000, 5000), and MARKET gives (null, null).
        /// </summary>
        private static (decimal? limitPrice, decimal? stopPrice) Prices(BaseOrder order)
        {
            decimal price = SymbolNormalizer.NormalizePrice(order.Symbol, order.Price);
            return order.Type switch
            {
                OrderType.LIMIT => (price, null),
                OrderType.STOP => (null, price),
                OrderType.STOP_LIMIT => (price, price),
                _ => (null, null)
            };
        }
    }
}
