/*
 * Empty model class with only a parameterless constructor and no members.
 */
namespace Calvetro.FieldService.Models
{
    public class BaseCardItem
    {
        public BaseCardItem()
        {
        }
    }
}
