using MediatR;

namespace Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;

/// <summary>
/// Publishes through a mediator of a new scope, so handlers outlive the caller's scope.
/// </summary>
public interface IScopedMediator
{
    Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
        where TNotification : INotification;
}
