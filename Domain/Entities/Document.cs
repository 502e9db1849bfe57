using Telridor.VelteVio.Domain.Identity;

namespace Telridor.VelteVio.Domain.Entities;

/// <summary>
/// A catalogued file; URL is relative to the FTP storage folder.
/// </summary>
public class Document
{
    public int Id { get; set; }
    public string Title { get; set; } = default!;
    public string URL { get; set; } = default!;
    public DateTime? Created { get; set; }
    public string? CreatedBy { get; set; }
    public ApplicationUser? CreatedByUser { get; set; }
}
