/*
 * Declares four parameterless-or-token asynchronous operations for DropBox authorization, each
 * returning an AuthResult.
 */
using System.Threading.Tasks;
using Telridor.VelteVio.Application.Common.Models.DropBoxAuth;

namespace Telridor.VelteVio.Infrastructure.Services.DropBox.Interfaces;

public interface IApiClient
{
    Task<AuthResult> GetAuthorizationUrlAsync();
    Task<AuthResult> AutoConnectAsync();
    Task<AuthResult> GetTokenStatusAsync();
    /// <summary>
    /// The only operation taking input; the caller supplies the refresh token.
    /// </summary>
    Task<AuthResult> RefreshTokenAsync(string refreshToken);
}
