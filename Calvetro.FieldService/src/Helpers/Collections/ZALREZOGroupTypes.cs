/*
 * Three ZALREZO groups: planned, realized and break.
 */
namespace Calvetro.FieldService.Helpers.Collections
{
    public enum ZALREZOGroupTypes
    {
        Planned,
        Realized,
        Break
    }
}
