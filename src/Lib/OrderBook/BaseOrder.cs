/*
 * Fields shared by parent and attached orders. Dispose releases nothing and only sets Status to
 * CANCELLED, so repeated calls have no further effect; Order overrides it to cancel its children
 * first.
 */
using System;

namespace SierraStep.Lib.OrderBook
{
    public abstract class BaseOrder : IDisposable
    {
        // From SC - target update field
        public int SCOrderID { get; set; }

        public long PropOrderID { get; set; }
        public OrderDirection Direction { get; set; }
        public OrderType Type { get; set; }
        public string Symbol {  get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public OrderStatus Status { get; set; }




        public virtual void Dispose()
        {
            if (Status != OrderStatus.CANCELLED)
            {
                // Cancel any non cancelled orders
                Status = OrderStatus.CANCELLED;
            }
        }
    }
}
