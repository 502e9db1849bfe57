using Telridor.VelteVio.Domain.Common.Enums;

namespace Telridor.VelteVio.Application.Common.Models;

/// <summary>
/// Bound from the "TwilioSettings" section. ApiUrl, when set, points Twilio's REST client at
/// that address.
/// </summary>
public class TwilioSettings
{
    public string? IsUseWsQr { get; set; }
    public string? IsUseTwilio { get; set; }
    public string? AccountSid { get; set; }
    public string? AuthToken { get; set; }
    public string? WhatsAppNumber { get; set; }
    public string? ApiUrl { get; set; }
}

public record UploadRequest(string FileName, UploadType UploadType, byte[] Data, bool Overwrite = false,
    string? Folder = null, string? ContentType = null);
