// Stand-in for Firebase Authentication's email and password sign-in: its users come from users.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SierraStep.StandIns
{
    public record FirebaseUser(string Email, string Password, bool Disabled);

    public record SignInRequest(string Email, string Password, bool ReturnSecureToken);

    public class FirebaseAuthServer
    {
        private readonly List<FirebaseUser> _users = StandInHost.LoadData<List<FirebaseUser>>("users.json");

        public void Map(WebApplication app)
        {
            // This stub ignores the key query parameter and returns a random hex string as
            // idToken. Firebase rejects a missing or invalid API key, and returns a signed JWT.
            app.MapPost("/v1/accounts:signInWithPassword", (SignInRequest request) =>
            {
                FirebaseUser user = _users.FirstOrDefault(u => string.Equals(u.Email, request.Email, StringComparison.OrdinalIgnoreCase) && u.Password == request.Password);
                if (user == null)
                {
                    return Error("INVALID_LOGIN_CREDENTIALS");
                }
                if (user.Disabled)
                {
                    return Error("USER_DISABLED");
                }
                return Results.Json(new
                {
                    idToken = Guid.NewGuid().ToString("N"),
                    email = user.Email,
                    refreshToken = Guid.NewGuid().ToString("N"),
                    expiresIn = "3600",
                    localId = $"user{_users.IndexOf(user)}",
                    registered = true
                });
            });
        }

        private static IResult Error(string code)
        {
            return Results.Json(new { error = new { code = 400, message = code, errors = new[] { new { message = code, domain = "global", reason = "invalid" } } } },
                statusCode: StatusCodes.Status400BadRequest);
        }
    }
}
