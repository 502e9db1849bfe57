/*
 * Supplies an access token that TokenManager keeps current, refreshing it when it is within five
 * minutes of expiring. An empty string means no usable token. ConnectAsync passes connection
 * straight to the API client's auto-connect endpoint.
 */
using Telridor.VelteVio.Application.Common.Models.DropBoxAuth;
using Telridor.VelteVio.Infrastructure.Services.DropBox.Interfaces;
using Microsoft.Extensions.Logging;

namespace Telridor.VelteVio.Infrastructure.Services.DropBox
{
    public class DropboxClientWrapper
    {
        private readonly TokenManager _tokenManager;
        private readonly ILogger<DropboxClientWrapper> _logger;
        private readonly IApiClient _apiClient;

        public DropboxClientWrapper(
            IApiClient apiClient,
            TokenManager tokenManager, 
            ILogger<DropboxClientWrapper> logger)
        {
            _apiClient = apiClient;
            _tokenManager = tokenManager;
            _logger = logger;
        }

        /// <summary>
        /// True only when TokenManager currently holds a token; it does not check expiry.
        /// </summary>
        public async Task<bool> IsAuthenticated()
        {
            var token = await _tokenManager.GetCurrentTokenAsync();
            return token != null;
        }

        public async Task<AuthResult> ConnectAsync()
        {
            return await _apiClient.AutoConnectAsync();
        }

        public async Task<string> GetAccessTokenAsync()
        {
            var token = await _tokenManager.GetCurrentTokenAsync();
            if (token == null)
            {
                _logger.LogWarning("No valid token available");
                // Callers must treat an empty string as having no token, because no exception is
                // thrown.
                return "";
            }

            // Refresh if expiring within 5 minutes
            if (DateTime.Now.AddMinutes(5) >= token.ExpiresAt)
            {
                // Reached when now plus five minutes meets or passes ExpiresAt, in local time. For
                // example, now 12:00 and expiry 12:04 gives 12:05 >= 12:04.
                token = await _tokenManager.RefreshTokenAsync();
                if (token == null)
                {
                    _logger.LogWarning("Failed to refresh token");
                    return "";
                }
            }

            return token.AccessToken;
        }
    }
}
