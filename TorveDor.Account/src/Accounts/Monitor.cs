/*
 * Holds a name and a visibility flag, both freely settable.
 */
namespace TorveDor.Account.Accounts
{
    public class Monitor
    {
        public string Name { get; set; }

        public bool IsVisible { get; set; }
    }
}
