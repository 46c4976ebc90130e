// Stand-in for Topstep's ProjectX gateway: users, API keys and accounts come from gateway.json; orders live in memory.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SierraStep.StandIns
{
    public record GatewayAccount(int Id, string Name, decimal Balance, bool CanTrade, bool IsVisible);

    public record GatewayUser(string UserName, string ApiKey, List<GatewayAccount> Accounts);

    public record LoginKeyRequest(string UserName, string ApiKey);

    public record OrderRequest(int AccountId, string ContractId, long? OrderId, int Type, int Side, int? Size, decimal? LimitPrice, decimal? StopPrice);

    public class GatewayOrder
    {
        public int AccountId { get; set; }
        public string ContractId { get; set; }
        public int Type { get; set; }
        public int Side { get; set; }
        public int Size { get; set; }
        public decimal? LimitPrice { get; set; }
        public decimal? StopPrice { get; set; }
        public string Status { get; set; }
    }

    public class ProjectXGateway
    {
        private readonly List<GatewayUser> _users = StandInHost.LoadData<List<GatewayUser>>("gateway.json");
        private readonly ConcurrentDictionary<string, GatewayUser> _sessions = new ConcurrentDictionary<string, GatewayUser>();
        private static readonly IResult Accepted = Results.Json(new { success = true, errorCode = 0 });
        private long _lastOrderId;

        public ConcurrentDictionary<long, GatewayOrder> Orders { get; } = new ConcurrentDictionary<long, GatewayOrder>();
        public ConcurrentQueue<(int AccountId, string ContractId)> ClosedContracts { get; } = new ConcurrentQueue<(int, string)>();

        public void Map(WebApplication app)
        {
            app.MapPost("/api/Auth/loginKey", (LoginKeyRequest request) =>
            {
                GatewayUser user = _users.FirstOrDefault(u => u.UserName == request.UserName && u.ApiKey == request.ApiKey);
                return user == null ? Refused("Invalid user name or API key") : Results.Json(new { token = NewSession(user), success = true, errorCode = 0 });
            });

            app.MapPost("/api/Auth/validate", (HttpRequest http) =>
                SessionUser(http) is GatewayUser user ? Results.Json(new { newToken = NewSession(user), success = true, errorCode = 0 }) : Refused("Invalid token"));

            // The request body is never read, so onlyActiveAccounts has no effect and every
            // account of the session's user is returned; ProjectX filters by that flag.
            app.MapPost("/api/Account/search", (HttpRequest http) =>
                SessionUser(http) is GatewayUser user ? Results.Json(new { accounts = user.Accounts, success = true, errorCode = 0 }) : Refused("Invalid token"));

            app.MapPost("/api/Order/place", (OrderRequest request, HttpRequest http) =>
            {
                if (!OwnsAccount(http, request.AccountId))
                {
                    return Refused("Unknown token or account");
                }
                long orderId = Interlocked.Increment(ref _lastOrderId);
                Orders[orderId] = new GatewayOrder
                {
                    AccountId = request.AccountId,
                    ContractId = request.ContractId,
                    Type = request.Type,
                    Side = request.Side,
                    Size = request.Size ?? 0,
                    LimitPrice = request.LimitPrice,
                    StopPrice = request.StopPrice,
                    Status = request.Type == 2 ? "Filled" : "Working"
                };
                return Results.Json(new { orderId, success = true, errorCode = 0 });
            });

            app.MapPost("/api/Order/modify", (OrderRequest request, HttpRequest http) =>
            {
                if (FindOrder(http, request) is not GatewayOrder order)
                {
                    return Refused("Unknown token, account or order");
                }
                order.Size = request.Size ?? order.Size;
                order.LimitPrice = request.LimitPrice ?? order.LimitPrice;
                order.StopPrice = request.StopPrice ?? order.StopPrice;
                return Accepted;
            });

            app.MapPost("/api/Order/cancel", (OrderRequest request, HttpRequest http) =>
            {
                if (FindOrder(http, request) is not GatewayOrder order)
                {
                    return Refused("Unknown token, account or order");
                }
                order.Status = "Cancelled";
                return Accepted;
            });

            // This stub only queues the account and contract pair; on ProjectX this call closes
            // the account's open position in that contract.
            app.MapPost("/api/Position/closeContract", (OrderRequest request, HttpRequest http) =>
            {
                if (!OwnsAccount(http, request.AccountId))
                {
                    return Refused("Unknown token or account");
                }
                ClosedContracts.Enqueue((request.AccountId, request.ContractId));
                return Accepted;
            });
        }

        /// <summary>
        /// Tokens here are random hex strings that never expire. ProjectX issues expiring tokens,
        /// which is why its validate call hands out a new one.
        /// </summary>
        private string NewSession(GatewayUser user)
        {
            string token = Guid.NewGuid().ToString("N");
            _sessions[token] = user;
            return token;
        }

        private GatewayUser SessionUser(HttpRequest http)
        {
            string authorization = http.Headers.Authorization.ToString();
            return authorization.StartsWith("Bearer ") && _sessions.TryGetValue(authorization.Substring(7), out GatewayUser user) ? user : null;
        }

        private bool OwnsAccount(HttpRequest http, int accountId)
        {
            return SessionUser(http)?.Accounts.Any(a => a.Id == accountId) == true;
        }

        private GatewayOrder FindOrder(HttpRequest http, OrderRequest request)
        {
            return OwnsAccount(http, request.AccountId) && Orders.TryGetValue(request.OrderId ?? 0, out GatewayOrder order) && order.AccountId == request.AccountId ? order : null;
        }

        private static IResult Refused(string message)
        {
            return Results.Json(new { success = false, errorCode = 1, errorMessage = message });
        }
    }
}
