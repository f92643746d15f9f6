namespace TorveDor.Account.Models.Contacts
{
    /// <summary>
    /// Form of address a contact can be given, such as Mr. or Mrs.
    /// </summary>
    public class TitleListItem
    {
        public string TitleCode { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The text shown where the item itself is bound (the edit screen's page title).
        /// </summary>
        public override string ToString() => Description;
    }
}
