/*
 * Holds a person's caption, name and integer id, with the action date kept as a string.
 */
namespace TorveDor.Request.Models
{
    public class Actor
    {
        public string Caption { get; set; }
        public string Name { get; set; }
        public string ActionDate { get; set; }
        public int PersonId { get; set; }
    }
}
