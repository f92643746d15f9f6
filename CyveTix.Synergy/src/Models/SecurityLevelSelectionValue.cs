/*
 * Holds an integer value and its description as one selectable option.
 */
namespace CyveTix.Synergy.Models
{
    public class SecurityLevelSelectionValue
    {
        public int Value { get; set; }

        public string Description { get; set; }

        public SecurityLevelSelectionValue()
        {
        }
    }
}
