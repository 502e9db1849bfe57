// Stand-in for the outside servers the program talks to, as one small web app on loopback:
// the DropBox auth service that ApiClient calls, Twilio's Messages REST endpoint and Telegram's
// Bot API sendMessage. It records every message it gets; GET /messages lists them.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace Telridor.VelteVio.Stubs.OutsideServers;

public record RecordedMessage(string Channel, string To, string? From, string Body);

public static class OutsideServersApp
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        var messages = new ConcurrentQueue<RecordedMessage>();
        var tokens = new TokenIssuer(app.Configuration["DropBox:RefreshToken"] ?? "local-refresh-token",
            TimeSpan.FromSeconds(app.Configuration.GetValue("DropBox:AccessTokenLifetimeSeconds", 14400)));

        app.MapGet("/messages", () => messages.ToArray());

        // Twilio: the REST client posts the message as a form and reads the created message back.
        app.MapPost("/2010-04-01/Accounts/{accountSid}/Messages.json", async (string accountSid, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            messages.Enqueue(new RecordedMessage("twilio", form["To"]!, form["From"], form["Body"]!));
            return Results.Json(new
            {
                sid = "SM" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                account_sid = accountSid, to = form["To"].ToString(), from = form["From"].ToString(),
                body = form["Body"].ToString(), status = "queued"
            }, statusCode: StatusCodes.Status201Created);
        });

        // Telegram Bot API: sendMessage with a JSON body of chat_id and text.
        app.MapPost("/bot{token}/sendMessage", (string token, TelegramMessage message) =>
        {
            messages.Enqueue(new RecordedMessage("telegram", message.chat_id, null, message.text));
            return Results.Json(new { ok = true, result = new { message_id = messages.Count, chat = new { id = message.chat_id }, message.text } });
        });

        app.MapGet("/api/dropboxauth/authorize", (HttpRequest request) => new
        {
            success = true,
            authorizationUrl = $"{request.Scheme}://{request.Host}/oauth2/authorize?response_type=code&token_access_type=offline"
        });
        app.MapGet("/api/dropboxauth/auto-connect", () => tokens.Connect());
        app.MapGet("/api/dropboxauth/status", () => tokens.Status());
        app.MapPost("/api/dropboxauth/refresh", (RefreshRequest request) =>
        {
            var result = tokens.Refresh(request.RefreshToken);
            return Results.Json(result, statusCode: result.success ? 200 : 400);
        });
        return app;
    }

    public record TelegramMessage(string chat_id, string text);

    public record RefreshRequest(string RefreshToken);

    public record TokenResult(bool success, string? accessToken = null, string? refreshToken = null,
        DateTime? expiresAt = null, string? error = null, string? message = null);

    /// <summary>
    /// Issues access tokens with an expiry; only the configured refresh token renews them.
    /// </summary>
    private sealed class TokenIssuer(string refreshToken, TimeSpan lifetime)
    {
        private TokenResult? _current;

        public TokenResult Connect() => _current = Issue();

        public TokenResult Status() => _current is { } token && token.expiresAt > DateTime.Now
            ? token
            : new TokenResult(false, error: "not connected", message: "No valid access token; connect first.");

        public TokenResult Refresh(string? token) => token == refreshToken
            ? _current = Issue()
            : new TokenResult(false, error: "invalid_grant", message: "The refresh token is not valid.");

        private TokenResult Issue() => new(true, Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)), refreshToken,
            DateTime.Now.Add(lifetime));
    }
}
