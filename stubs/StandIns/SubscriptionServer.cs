// Stand-in for the subscription (billing) service: every email is unpaid unless a test's own call marks it paid.
using Microsoft.AspNetCore.Builder;
using System;
using System.Collections.Concurrent;

namespace SierraStep.StandIns
{
    public record SubscriptionRequest(string Email);

    public class SubscriptionServer
    {
        private readonly ConcurrentDictionary<string, bool> _paid = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        // For tests only: nothing in the stand-in's start, files or settings calls this.
        public void MarkPaid(string email)
        {
            _paid[email] = true;
        }

        public void Map(WebApplication app)
        {
            app.MapPost("/subscription/verify", (SubscriptionRequest request) =>
                new { status = request.Email != null && _paid.ContainsKey(request.Email) ? "active" : "inactive" });
        }
    }
}
