using Microsoft.EntityFrameworkCore;
using SierraStep.Helpers;
using SierraStep.Models;
using SierraStep.StandIns;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;

// The DTC stand-in and the web stand-ins listen on fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SierraStep.Tests
{
    internal static class TestServices
    {
        private const string StandInUrl = "http://127.0.0.1:5100";
        /// <summary>
        /// The first access to Web builds the host and blocks until StartAsync completes. Later
        /// accesses reuse the same running host.
        /// </summary>
        private static readonly Lazy<StandInHost> _web = new Lazy<StandInHost>(() =>
        {
            var host = new StandInHost(StandInUrl);
            host.App.StartAsync().Wait();
            return host;
        });

        public static StandInHost Web => _web.Value;

        // Runs before any test: a data folder of the tests' own, and the services pointed at the stand-ins.
        [ModuleInitializer]
        internal static void Initialize()
        {
            // A GUID-named folder gives each test run empty data.
            string dataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SierraStep.Tests", Guid.NewGuid().ToString("N"))).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataFolder);
            Environment.SetEnvironmentVariable("SIERRASTEP_FIREBASE_URL", StandInUrl);
            Environment.SetEnvironmentVariable("SIERRASTEP_SUBSCRIPTION_URL", StandInUrl);
            Environment.SetEnvironmentVariable("SIERRASTEP_PROJECTX_URL", StandInUrl);
        }

        // What AppSetup.Initialize does at start
        public static void InitializeDatabase()
        {
            AppDirectories.EnsureCreated();
            using var db = new SierraPropDBContext();
            // Migrate creates the database if it is absent and applies any pending migrations.
            db.Database.Migrate();
        }

        public static async Task WaitFor(Func<bool> condition)
        {
            // 250 polls at 20 ms each cap the wait at about five seconds.
            for (int i = 0; i < 250 && !condition(); i++)
            {
                await Task.Delay(20);
            }
            // The condition is checked again after the loop, so a timeout fails the assertion.
            Assert.True(condition());
        }
    }
}
