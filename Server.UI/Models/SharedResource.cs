/*
 * Declares an empty class with no members in the Models namespace.
 */
namespace Telridor.VelteVio.Server.UI.Models;
public class SharedResource
{
}
