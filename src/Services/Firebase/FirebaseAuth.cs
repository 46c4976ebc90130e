/*
 * Handles app sign-in against two web services: Firebase's email and password endpoint, and a
 * subscription check. The static fields read their base URLs and the API key from environment
 * variables once, when the class first initializes, and fall back to fixed hosts when a variable
 * is unset. Both methods catch exceptions and return them as result values, so callers receive an
 * outcome to show rather than an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace SierraStep.Services.Firebase
{
    public enum FirebaseLoginResult
    {
        SUCCESS,
        INVALID_LOGIN_CREDENTIALS,
        USER_DISABLED,
        UNKNOWN_ERROR
    }

    public class SubscriptionInfo
    {
        public string status { get; set; }
    }

    public static class FirebaseAuth
    {
        /// <summary>
        /// If SIERRASTEP_FIREBASE_API_KEY is unset, concatenating null adds nothing, and the URL
        /// ends with key=.
        /// </summary>
        private static readonly string SignInUrl = (Environment.GetEnvironmentVariable("SIERRASTEP_FIREBASE_URL") ?? "https://identitytoolkit.googleapis.com")
            + "/v1/accounts:signInWithPassword?key=" + Environment.GetEnvironmentVariable("SIERRASTEP_FIREBASE_API_KEY");
        private static readonly string SubscriptionUrl = (Environment.GetEnvironmentVariable("SIERRASTEP_SUBSCRIPTION_URL") ?? "https://subscription-service.example")
            + "/subscription/verify";
        /// <summary>
        /// One HttpClient is shared by every call, so connections are reused rather than opened per
        /// request.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        public static async Task<FirebaseLoginResult> SignInEmailPassword(string email, string password)
        {
            try
            {
                using var response = await Http.PostAsJsonAsync(SignInUrl, new { email, password, returnSecureToken = true });
                // Any 2xx status counts as success; the tokens in the response body are not read.
                if (response.IsSuccessStatusCode)
                {
                    return FirebaseLoginResult.SUCCESS;
                }

                var error = await response.Content.ReadFromJsonAsync<JsonElement>();
                // Firebase error messages can add detail after " : ", so only the leading code is
                // kept. For example, "INVALID_LOGIN_CREDENTIALS : more text" becomes
                // "INVALID_LOGIN_CREDENTIALS". If error.message is missing, GetProperty throws,
                // and the catch returns UNKNOWN_ERROR.
                string code = error.GetProperty("error").GetProperty("message").GetString().Split(" : ")[0];
                return code switch
                {
                    "INVALID_LOGIN_CREDENTIALS" => FirebaseLoginResult.INVALID_LOGIN_CREDENTIALS,
                    "USER_DISABLED" => FirebaseLoginResult.USER_DISABLED,
                    _ => FirebaseLoginResult.UNKNOWN_ERROR
                };
            }
            catch (Exception)
            {
                return FirebaseLoginResult.UNKNOWN_ERROR;
            }
        }

        public static async Task<SubscriptionInfo> VerifySubscription(string email)
        {
            try
            {
                using var response = await Http.PostAsJsonAsync(SubscriptionUrl, new { email });
                // The body is parsed whatever the HTTP status. Web defaults make the status name
                // match without regard to case, and a body that is not JSON throws into the catch.
                return await response.Content.ReadFromJsonAsync<SubscriptionInfo>();
            }
            catch (Exception)
            {
                // Network or parse failures become this fixed status value instead of an
                // exception.
                return new SubscriptionInfo { status = "no answer" };
            }
        }
    }
}
