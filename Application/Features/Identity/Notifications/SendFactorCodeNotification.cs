/*
 * Emails a user a sign-in code. The notification carries address, name and code, and the handler
 * builds subject and body from them and the company setting.
 */
using MediatR;
using Telridor.VelteVio.Application.Common.Interfaces;

namespace Telridor.VelteVio.Application.Features.Identity.Notifications;

public record SendFactorCodeNotification(string Email, string UserName, string AuthenticatorCode) : INotification;

public class SendFactorCodeNotificationHandler : INotificationHandler<SendFactorCodeNotification>
{
    private readonly IMailService _mailService;
    private readonly IApplicationSettings _settings;

    public SendFactorCodeNotificationHandler(IMailService mailService, IApplicationSettings settings)
    {
        _mailService = mailService;
        _settings = settings;
    }

    /// <summary>
    /// Returns the mail task directly rather than awaiting it. A company of "Acme" gives the
    /// subject "Acme sign-in code".
    /// </summary>
    public Task Handle(SendFactorCodeNotification notification, CancellationToken cancellationToken) =>
        _mailService.SendAsync(notification.Email, $"{_settings.Company} sign-in code",
            $"Hello {notification.UserName}, your sign-in code is {notification.AuthenticatorCode}.");
}
