// Stand-in host: one web server on this machine for the sign-in, subscription and ProjectX gateway stand-ins.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Text.Json;

namespace SierraStep.StandIns
{
    public class StandInHost
    {
        public FirebaseAuthServer Firebase { get; } = new FirebaseAuthServer();
        public SubscriptionServer Subscriptions { get; } = new SubscriptionServer();
        public ProjectXGateway Gateway { get; } = new ProjectXGateway();
        public WebApplication App { get; }

        public StandInHost(string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            App = builder.Build();
            App.Use(async (context, next) =>
            {
                Console.WriteLine($"{context.Request.Method} {context.Request.Path}");
                await next();
            });
            Firebase.Map(App);
            Subscriptions.Map(App);
            Gateway.Map(App);
        }

        internal static T LoadData<T>(string fileName)
        {
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, fileName));
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }
    }
}
