/*
 * Groups work by day: all, today, yesterday, tomorrow, older and future.
 */
namespace Calvetro.FieldService.Helpers.Collections
{
    public enum GroupTypes
    {
        All,
        Today,
        YesterDay,
        Tomorrow,
        Older,
        Future
    }
}
