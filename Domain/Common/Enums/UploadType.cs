/*
 * Kinds of upload UploadRequest can carry; it has only one.
 */
namespace Telridor.VelteVio.Domain.Common.Enums;

public enum UploadType
{
    ProfileIcon
}
