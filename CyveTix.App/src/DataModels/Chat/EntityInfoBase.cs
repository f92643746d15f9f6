/*
 * Base of the entity info types; it carries only a string EntityValue.
 */
namespace CyveTix.App.DataModels.Chat
{
    public class EntityInfoBase
    {
        public string EntityValue { get; set; }
    }
}
