/*
 * Runs ProjectXConnection against the gateway, with a fresh database and the web host prepared in
 * the constructor, and records the PropAccountFound and LogMessage events it raises. Authorizing a
 * key must save a PropFirm row with the token and its expiry, which CheckForPreviousCxn then loads
 * back. ValidateToken must swap a saved or refused token for a new one and list the accounts
 * again. A wrong key must log one Rejected entry and save nothing.
 */
using SierraStep.Helpers;
using SierraStep.Models;
using SierraStep.Services.ProjectX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SierraStep.Tests
{
    public class ProjectXConnectionTests
    {
        private readonly List<PropAccount> _accounts = new List<PropAccount>();
        private readonly List<LogEntry> _log = new List<LogEntry>();

        public ProjectXConnectionTests()
        {
            TestServices.InitializeDatabase();
            _ = TestServices.Web;
        }

        private ProjectXConnection Watch(ProjectXConnection connection)
        {
            // Handlers have to be attached before the call that raises the events, which is why
            // Watch wraps each connection as it is created.
            connection.PropAccountFound += (s, account) => _accounts.Add(account);
            connection.LogMessage += (s, entry) => _log.Add(entry);
            return connection;
        }

        private static PropFirm SavedConnection(string username)
        {
            using var db = new SierraPropDBContext();
            // This gives null when no row has that username, which is what the wrong-key test
            // relies on.
            return db.PropFirms.SingleOrDefault(p => p.Username == username);
        }

        [Fact]
        public async Task Authorize_SavesTheConnection_ThatTheNextStartLoadsAgain()
        {
            ProjectXConnection connection = Watch(new ProjectXConnection("trader-api-key", "trader"));
            await connection.AuthorizeAPIKey();

            // The gateway returns two accounts for trader-api-key, in this order.
            Assert.Equal(new[] { (7001, "50KTC-V2-0001"), (7002, "150KTC-V2-0002") }, _accounts.Select(a => (a.TradingAccountID, a.TradingAccountName)));
            PropFirm saved = SavedConnection("trader");
            Assert.Equal(("Topstep", "trader-api-key", connection.Token), (saved.PropName, saved.Apikey, saved.AuthToken));
            // The expiry is compared with local time and must fall 23 to 24 hours after the test
            // runs.
            Assert.InRange(saved.AuthTokenExpiry, DateTime.Now.AddHours(23), DateTime.Now.AddHours(24));

            // the next start: the saved connection, its token validated for a new one, and its accounts again
            ProjectXConnection previous = Watch(ProjectXConnection.CheckForPreviousCxn());
            Assert.Equal(("trader", "trader-api-key", connection.Token), (previous.Username, previous.APIKey, previous.Token));
            // The accounts found during authorization are cleared, so the count below counts only
            // those listed again by ValidateToken.
            _accounts.Clear();
            await previous.ValidateToken();
            Assert.NotEqual(connection.Token, previous.Token);
            // The new token is written back to the saved row.
            Assert.Equal(previous.Token, SavedConnection("trader").AuthToken);
            Assert.Equal(2, _accounts.Count);
        }

        [Fact]
        public async Task RefusedToken_AuthorizesTheKeyAgain()
        {
            // The third argument is the token already held; the gateway refuses it, so
            // ValidateToken falls back to authorizing the key.
            ProjectXConnection connection = Watch(new ProjectXConnection("trader-api-key", "trader", "expired-token"));

            await connection.ValidateToken();

            Assert.Equal(connection.Token, SavedConnection("trader").AuthToken);
            Assert.NotEqual("expired-token", connection.Token);
            Assert.Equal(2, _accounts.Count);
        }

        [Fact]
        public async Task WrongKey_IsRejected_AndSavesNothing()
        {
            ProjectXConnection connection = Watch(new ProjectXConnection("wrong-key", "stranger"));

            await connection.AuthorizeAPIKey();

            Assert.Equal(LogEntryType.Rejected, Assert.Single(_log).Type);
            Assert.Null(connection.Token);
            // A rejected key leaves Token null and adds no PropFirm row.
            Assert.Null(SavedConnection("stranger"));
            Assert.Empty(_accounts);
        }
    }
}
