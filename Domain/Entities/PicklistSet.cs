/*
 * Stores one name/value picklist entry, keyed by an int.
 */
namespace Telridor.VelteVio.Domain.Entities;

public class PicklistSet
{
    public int Id { get; set; }
    public string Name { get; set; } = default!;
    public string Value { get; set; } = default!;
}
