/*
 * Turns auth-service results into DropboxToken values: GetCurrentTokenAsync reads the token
 * status, and RefreshTokenAsync reads it first to get the refresh token it sends back. A failed or
 * token-less result becomes null.
 */
using Telridor.VelteVio.Application.Common.Models.DropBoxAuth;
using Telridor.VelteVio.Infrastructure.Services.DropBox.Interfaces;

namespace Telridor.VelteVio.Infrastructure.Services.DropBox;

public record DropboxToken(string AccessToken, string? RefreshToken, DateTime ExpiresAt);

/// <summary>
/// Reads the current token from the auth service's status, and renews it with its refresh token.
/// </summary>
public class TokenManager
{
    private readonly IApiClient _apiClient;

    public TokenManager(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task<DropboxToken?> GetCurrentTokenAsync() => ToToken(await _apiClient.GetTokenStatusAsync());

    public async Task<DropboxToken?> RefreshTokenAsync()
    {
        var current = await GetCurrentTokenAsync();
        // No current token or no refresh token returns null without calling the refresh endpoint.
        return current?.RefreshToken == null ? null : ToToken(await _apiClient.RefreshTokenAsync(current.RefreshToken));
    }

    private static DropboxToken? ToToken(AuthResult result) =>
        result.Success && !string.IsNullOrEmpty(result.AccessToken)
            ? new DropboxToken(result.AccessToken, result.RefreshToken, result.ExpiresAt ?? DateTime.MinValue)
            : null;
}
