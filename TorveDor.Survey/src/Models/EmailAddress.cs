/*
 * Pairs a display name with an email address.
 */
namespace TorveDor.Survey.Models
{
    public class EmailAddress
    {
        public string Name { get; set; }

        public string Email { get; set; }

        public EmailAddress()
        {
        }
    }
}
