/*
 * Stores a WhatsApp message with its number, text, status, creation time, retry count and
 * attachment list.
 */
namespace Telridor.VelteVio.Domain.Entities;

public class WhatsAppMessage
{
    public int Id { get; set; }
    public string Number { get; set; } = default!;
    public string Message { get; set; } = default!;
    public string Status { get; set; } = default!;
    public DateTime CreatedAt { get; set; }
    public int RetryCount { get; set; }
    /// <summary>
    /// Starts as "[]", an empty list in JSON form.
    /// </summary>
    public string MassageAttachments { get; set; } = "[]";
}
