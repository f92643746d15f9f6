namespace TorveDor.Account.DataModels.Contacts
{
    /// <summary>
    /// Row of the Title entity set.
    /// </summary>
    public class TitleListItemData
    {
        public string TitleCode { get; set; }
        public string Description { get; set; }
    }
}
