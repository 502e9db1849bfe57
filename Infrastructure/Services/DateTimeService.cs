/*
 * Supplies the current local time through IDateTime, read fresh on each access.
 */
using Telridor.VelteVio.Application.Common.Interfaces;

namespace Telridor.VelteVio.Infrastructure.Services
{
    public class DateTimeService : IDateTime
    {
        public DateTime Now => DateTime.Now;
    }
}
