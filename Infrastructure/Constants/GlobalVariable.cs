namespace Telridor.VelteVio.Infrastructure.Constants;

public static class GlobalVariable
{
    /// <summary>
    /// The FTP storage folder; set at start from the "FTPStorageDirectory" setting.
    /// </summary>
    public static string FTPStorageDirectory { get; set; } = string.Empty;

    /// <summary>
    /// The largest upload read from the browser: 10 MB.
    /// </summary>
    public const long MaxAllowedSize = 10 * 1024 * 1024;
}

public static class ConstantString
{
    public const string UploadSuccess = "Upload successfully";
}
