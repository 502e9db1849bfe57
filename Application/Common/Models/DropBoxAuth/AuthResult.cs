namespace Telridor.VelteVio.Application.Common.Models.DropBoxAuth;

/// <summary>
/// What the DropBox auth service answers; the token fields are set when it holds a token.
/// </summary>
public class AuthResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public string? Message { get; set; }
    public string? AuthorizationUrl { get; set; }
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime? ExpiresAt { get; set; }
}

public record RefreshTokenRequest(string RefreshToken);
