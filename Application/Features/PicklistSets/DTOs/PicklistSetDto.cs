/*
 * Picklist entry as a name/value pair, mapped from PicklistSet.
 */
namespace Telridor.VelteVio.Application.Features.PicklistSets.DTOs;

public class PicklistSetDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Value { get; set; }
}
