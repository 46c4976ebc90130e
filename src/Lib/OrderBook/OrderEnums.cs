/*
 * Direction, type and lifecycle status of order-book orders; ProjectXOrderRouting maps them to
 * ProjectX calls and numeric codes.
 */
namespace SierraStep.Lib.OrderBook
{
    public enum OrderDirection
    {
        BUY,
        SELL
    }

    public enum OrderType
    {
        MARKET,
        LIMIT,
        STOP,
        STOP_LIMIT
    }

    public enum OrderStatus
    {
        PENDING,
        OPEN,
        CANCELLED,
        FLATTEN
    }
}
