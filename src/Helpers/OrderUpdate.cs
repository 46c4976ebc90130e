/*
 * SierraChartConnection deserializes each DTC order update message into this shape with default
 * System.Text.Json options. Property names must therefore match the JSON field names exactly,
 * including case. The enums carry the protocol's integer codes, so numeric JSON values map
 * straight onto their members.
 */
namespace SierraStep.Helpers
{
    // DTC ORDER_UPDATE (type 301) as Sierra Chart sends it in JSON; field names and numbers are the DTC protocol's.
    public class OrderUpdate
    {
        public string ServerOrderID { get; set; }
        public string ParentServerOrderID { get; set; }
        public string Symbol { get; set; }
        public DTCOrderStatus OrderStatus { get; set; }
        public DTCOrderUpdateReason OrderUpdateReason { get; set; }
        public DTCOrderType OrderType { get; set; }
        public DTCBuySell BuySell { get; set; }
        public decimal Price1 { get; set; }
        public int OrderQuantity { get; set; }
        public string InfoText { get; set; }
    }

    public enum DTCBuySell
    {
        BUY = 1,
        SELL = 2
    }

    public enum DTCOrderType
    {
        ORDER_TYPE_MARKET = 1,
        ORDER_TYPE_LIMIT = 2,
        ORDER_TYPE_STOP = 3,
        ORDER_TYPE_STOP_LIMIT = 4
    }

    /// <summary>
    /// A code not listed here, or an absent field left at 0, still deserializes as an unnamed enum
    /// value without error. Any switch over these enums therefore needs a default branch.
    /// </summary>
    public enum DTCOrderStatus
    {
        ORDER_STATUS_PENDING_OPEN = 2,
        ORDER_STATUS_PENDING_CHILD = 3,
        ORDER_STATUS_OPEN = 4,
        ORDER_STATUS_PENDING_CANCEL_REPLACE = 5,
        ORDER_STATUS_PENDING_CANCEL = 6,
        ORDER_STATUS_FILLED = 7,
        ORDER_STATUS_CANCELED = 8
    }

    public enum DTCOrderUpdateReason
    {
        NEW_ORDER_ACCEPTED = 2,
        GENERAL_ORDER_UPDATE = 3,
        ORDER_FILLED = 4,
        ORDER_CANCELED = 6,
        ORDER_CANCEL_REPLACE_COMPLETE = 7
    }
}
