namespace TorveDor.Account.Helpers.Enums
{
    /// <summary>
    /// What tapping a card info cell does.
    /// </summary>
    public enum ContactCellAction
    {
        None,
        Call,
        Email,
        BrowseWebsite,
        AccountCard,
        ContactCard
    }
}
