/*
 * Chooses whether an item search matches on description or on code.
 */
namespace Calvetro.FieldService.Repositories
{
    public enum ItemSearchType
    {
        Description,
        Code
    }
}
