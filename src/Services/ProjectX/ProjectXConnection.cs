/*
 * Holds one ProjectX login and runs its session. AuthorizeAPIKey trades the user name and API key
 * for a token. ValidateToken renews a stored token and falls back to a full login when renewal
 * fails. Both end in KeepToken, which saves the token to the local database and then lists the
 * active accounts. Results reach callers only through the LogMessage and PropAccountFound events,
 * so handlers must be attached before these calls.
 */
using SierraStep.Helpers;
using SierraStep.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SierraStep.Services.ProjectX
{
    public class ProjectXConnection
    {
        public string Username { get; }
        public string APIKey { get; }
        /// <summary>
        /// Null until a login succeeds, unless the three-argument constructor restored a saved
        /// token.
        /// </summary>
        public string Token { get; private set; }

        public event EventHandler<LogEntry> LogMessage;
        public event EventHandler<PropAccount> PropAccountFound;

        public ProjectXConnection(string apiKey, string username)
        {
            APIKey = apiKey;
            Username = username;
        }

        /// <summary>
        /// Used to restore a saved session; ValidateToken is the call that renews its token or logs
        /// in again.
        /// </summary>
        public ProjectXConnection(string apiKey, string username, string token) : this(apiKey, username)
        {
            Token = token;
        }

        /// <summary>
        /// Takes whichever PropFirms row the query returns first, without filtering by user name,
        /// and returns null when the table is empty.
        /// </summary>
        public static ProjectXConnection CheckForPreviousCxn()
        {
            using var db = new SierraPropDBContext();
            PropFirm pf = db.PropFirms.FirstOrDefault();
            return pf == null ? null : new ProjectXConnection(pf.Apikey, pf.Username, pf.AuthToken);
        }

        public async Task AuthorizeAPIKey()
        {
            // A null token means no Authorization header is sent, since this call is what obtains
            // the token.
            ProjectXResponse response = await ProjectXApi.Post("/api/Auth/loginKey", new { userName = Username, apiKey = APIKey }, null);
            if (!response.Success)
            {
                LogMessage?.Invoke(this, new LogEntry($"Topstep authorization failed: {response.ErrorMessage}", LogEntryType.Rejected));
                return;
            }
            await KeepToken(response.Token, $"Topstep API key authorized for {Username}");
        }

        public async Task ValidateToken()
        {
            // If Token is null, the request goes out with no header, fails, and takes the fallback
            // below.
            ProjectXResponse response = await ProjectXApi.Post("/api/Auth/validate", null, Token);
            if (!response.Success)
            {
                // The fallback cannot loop, because AuthorizeAPIKey never calls ValidateToken. If
                // it also fails, it logs a Rejected entry.
                await AuthorizeAPIKey();
                return;
            }
            // Validation returns a fresh token in NewToken, and that token replaces the old one.
            await KeepToken(response.NewToken, $"Topstep session validated for {Username}");
        }

        public async Task GetActiveAccounts()
        {
            ProjectXResponse response = await ProjectXApi.Post("/api/Account/search", new { onlyActiveAccounts = true }, Token);
            if (!response.Success)
            {
                LogMessage?.Invoke(this, new LogEntry($"Topstep account search failed: {response.ErrorMessage}", LogEntryType.Rejected));
                return;
            }
            foreach (ProjectXAccount account in response.Accounts)
            {
                // Each account becomes an unsaved PropAccount with Id 0 and no parent firm;
                // storing it is left to the event handler.
                PropAccountFound?.Invoke(this, new PropAccount { TradingAccountID = account.Id, TradingAccountName = account.Name });
            }
        }

        // Keeps the new token, saves it as the PropFirm row of this username, then lists the accounts
        private async Task KeepToken(string token, string message)
        {
            Token = token;
            using (var db = new SierraPropDBContext())
            {
                // The lookup goes by user name, so logging in again updates the same row instead
                // of adding another.
                PropFirm pf = db.PropFirms.FirstOrDefault(p => p.Username == Username);
                if (pf == null)
                {
                    pf = new PropFirm { PropName = "Topstep", Username = Username };
                    db.PropFirms.Add(pf);
                }
                pf.Apikey = APIKey;
                pf.AuthToken = Token;
                // The expiry is counted from local time at save time, 24 hours ahead, and not from
                // anything the server returned.
                pf.AuthTokenExpiry = DateTime.Now.AddHours(24);
                // The token is saved before logging and listing accounts, so it stays stored even
                // if the account search fails.
                db.SaveChanges();
            }
            LogMessage?.Invoke(this, new LogEntry(message, LogEntryType.Success));
            await GetActiveAccounts();
        }
    }
}
