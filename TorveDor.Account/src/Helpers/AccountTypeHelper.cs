namespace TorveDor.Account.Helpers
{
    public static class AccountTypeHelper
    {
        /// <summary>
        /// The account type as shown on cards: the server's description, or the bare code when
        /// the server sent none.
        /// </summary>
        public static string AccountTypeDescriptionFromCode(string code, string description)
        {
            return string.IsNullOrWhiteSpace(description) ? code ?? string.Empty : description;
        }
    }
}
