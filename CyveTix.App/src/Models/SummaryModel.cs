/*
 * A summary row with an id of any type, a description and a count. Only SectionHeader can change
 * after construction.
 */
namespace CyveTix.App.Models
{
    public class SummaryModel
    {
        public SummaryModel(object id, string description, int count, string sectionHeader)
        {
            Id = id;
            Description = description;
            Count = count;
            SectionHeader = sectionHeader;
        }

        public object Id { get; }
        public string Description { get; }
        public int Count { get; }
        public string SectionHeader { get; set; }
    }
}
