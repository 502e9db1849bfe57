/*
 * Reacts to a new document by sending notifications. The event carries the entity and the
 * uploader's name; the handler runs when a DocumentCreatedEvent is published through MediatR.
 */
using MediatR;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Application.Features.Documents.EventHandlers;

/// <summary>
/// UserName is passed apart from the entity, so the handler needs no user lookup.
/// </summary>
public record DocumentCreatedEvent(Document Item, string UserName) : INotification;

/// <summary>
/// Sends the upload notification, then the size comparison, on one notification service.
/// </summary>
public class DocumentCreatedEventHandler : INotificationHandler<DocumentCreatedEvent>
{
    private readonly INotificationServices _notificationServices;

    public DocumentCreatedEventHandler(INotificationServices notificationServices)
    {
        _notificationServices = notificationServices;
    }

    public async Task Handle(DocumentCreatedEvent notification, CancellationToken cancellationToken)
    {
        // The two calls are awaited in turn, so an exception here stops the comparison from
        // running.
        await _notificationServices.UploadingFilesNotificationsAsync(notification.Item.URL, notification.UserName);
        await _notificationServices.FilesComparationsNotificationsAsync();
    }
}
