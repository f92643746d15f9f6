/*
 * Flat tree entry with an integer element id, an optional parent element id and a description.
 */
namespace Calvetro.FieldService.Models
{
    public class ConfigurationTreeItem
    {
        public ConfigurationTreeItem()
        {
        }

        public int ElementId { get; set; }

        public int? ParentElementId { get; set; }

        public string Description { get; set; }
    }
}
