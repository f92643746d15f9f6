namespace TorveDor.Account.Models.Contacts
{
    /// <summary>
    /// Form of address a contact can be given, such as Mr. or Mrs.
    /// </summary>
    public class TitleListItem
    {
        public string TitleCode { get; set; }
        public string Description { get; set; }
    }
}
