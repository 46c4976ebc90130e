/*
 * A single POST helper serves every ProjectX call. It serializes the body as camelCase JSON, adds
 * a bearer token when one is given, and reads any answer into the shared ProjectXResponse
 * envelope. Transport and parse errors return a failed response that carries the exception text,
 * so callers can test Success instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace SierraStep.Services.ProjectX
{
    /// <summary>
    /// Filled from the accounts array; case-insensitive reading matches the JSON fields id and
    /// name.
    /// </summary>
    public record ProjectXAccount(int Id, string Name);

    // Every ProjectX answer: the envelope and whichever payload the call has.
    public class ProjectXResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string Token { get; set; }
        public string NewToken { get; set; }
        public long OrderId { get; set; }
        public List<ProjectXAccount> Accounts { get; set; }
    }

    internal static class ProjectXApi
    {
        private static readonly string BaseUrl = Environment.GetEnvironmentVariable("SIERRASTEP_PROJECTX_URL") ?? "https://api.topstepx.com";
        private static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Web defaults give camelCase names on write and case-insensitive matching on read.
        /// WhenWritingNull drops null members, so a LIMIT order's stopPrice of null is left out of
        /// the JSON instead of sent as null.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        public static async Task<ProjectXResponse> Post(string path, object body, string token)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + path);
                // A null body sends a request with no content, as the token validation call does.
                if (body != null)
                {
                    request.Content = JsonContent.Create(body, options: JsonOptions);
                }
                if (token != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                using var response = await Http.SendAsync(request);
                // The HTTP status is not checked. An error status is still parsed, and if its JSON
                // has no success field, Success stays false.
                return await response.Content.ReadFromJsonAsync<ProjectXResponse>(JsonOptions);
            }
            catch (Exception ex)
            {
                // The exception message becomes ErrorMessage, so callers log it the same way as an
                // error sent back by the server.
                return new ProjectXResponse { Success = false, ErrorMessage = ex.Message };
            }
        }
    }
}
