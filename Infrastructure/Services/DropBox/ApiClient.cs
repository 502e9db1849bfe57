/*
 * Wraps the endpoints of a DropBox authorization HTTP service and turns every failure into an
 * AuthResult with Success false. Each method requests a fixed path under the base URL and
 * deserializes the JSON body into an AuthResult. A null body is thrown as an exception so that it
 * reaches the same catch block as network and parse errors. The returned result then carries a
 * fixed Error text and the exception's message.
 */
using Telridor.VelteVio.Application.Common.Models.DropBoxAuth;
using Telridor.VelteVio.Infrastructure.Services.DropBox.Interfaces;
using System.Net.Http.Json;

namespace Telridor.VelteVio.Infrastructure.Services.DropBox
{
    public class ApiClient : IApiClient
    {
        private readonly HttpClient _client;
        private readonly string _baseUrl;

        public ApiClient(string baseUrl = "http://localhost:5055")
        {
            _baseUrl = baseUrl.TrimEnd('/');
            // The client is created once and shared by all four calls for the life of this
            // instance.
            _client = new HttpClient();
        }

        public async Task<AuthResult> GetAuthorizationUrlAsync()
        {
            try
            {
                return await _client.GetFromJsonAsync<AuthResult>($"{_baseUrl}/api/dropboxauth/authorize")
                    ?? throw new Exception("Failed to get authorization URL");
            }
            catch (Exception ex)
            {
                return new AuthResult { Success = false, Error = "Failed to get authorization URL", Message = ex.Message };
            }
        }

        public async Task<AuthResult> AutoConnectAsync()
        {
            try
            {
                return await _client.GetFromJsonAsync<AuthResult>($"{_baseUrl}/api/dropboxauth/auto-connect")
                    ?? throw new Exception("Failed to auto-connect");
            }
            catch (Exception ex)
            {
                return new AuthResult { Success = false, Error = "Failed to auto-connect", Message = ex.Message };
            }
        }

        public async Task<AuthResult> GetTokenStatusAsync()
        {
            try
            {
                return await _client.GetFromJsonAsync<AuthResult>($"{_baseUrl}/api/dropboxauth/status")
                    ?? throw new Exception("Failed to get token status");
            }
            catch (Exception ex)
            {
                return new AuthResult { Success = false, Error = "Failed to get token status", Message = ex.Message };
            }
        }

        public async Task<AuthResult> RefreshTokenAsync(string refreshToken)
        {
            try
            {
                var request = new RefreshTokenRequest(refreshToken);
                // The response status is not checked, so a JSON body from an error response is
                // still parsed and returned as is.
                var response = await _client.PostAsJsonAsync($"{_baseUrl}/api/dropboxauth/refresh", request);
                return await response.Content.ReadFromJsonAsync<AuthResult>()
                    ?? throw new Exception("Failed to refresh token");
            }
            catch (Exception ex)
            {
                // A non-JSON error body makes ReadFromJsonAsync throw, which also ends here.
                return new AuthResult { Success = false, Error = "Failed to refresh token", Message = ex.Message };
            }
        }
    }
}
