// Stand-in for the account sign-in service: a device sign-in that is approved once its link is
// opened. POST /account/device gives a device code and the link (/account/verify?code=...);
// POST /account/token answers 202 until then, and the account's name after.
using System.Collections.Concurrent;

namespace ModelSites;

public static class AccountEndpoints
{
    public static void MapAccounts(this WebApplication app)
    {
        var approved = new ConcurrentDictionary<string, bool>();

        app.MapPost(
            "/account/device",
            (HttpContext context) =>
            {
                var code = Guid.NewGuid().ToString("N")[..8];
                approved[code] = false;
                var link = $"{context.Request.Scheme}://{context.Request.Host}/account/verify?code={code}";
                return Results.Json(new { deviceCode = code, verificationUrl = link, interval = 1 });
            }
        );
        app.MapGet(
            "/account/verify",
            (string code) =>
                approved.TryUpdate(code, true, false) || approved.GetValueOrDefault(code)
                    ? Results.Content("<h1>Signed in</h1><p>You can return to the app.</p>", "text/html")
                    : Results.NotFound()
        );
        app.MapPost(
            "/account/token",
            (TokenRequest request) =>
                approved.TryGetValue(request.DeviceCode, out var done)
                    ? done ? Results.Json(new { name = "Local user" }) : Results.StatusCode(202)
                    : Results.BadRequest()
        );
    }

    private record TokenRequest(string DeviceCode);
}
