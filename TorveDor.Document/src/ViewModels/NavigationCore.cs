namespace TorveDor.Document.ViewModels
{
    /// <summary>
    /// Entity names that INavigationService.NavigateToEntity opens, as the entity modules
    /// register them.
    /// </summary>
    public static class NavigationCore
    {
        public static class Entity
        {
            public const string Resource = "Resource";
            public const string Account = "Account";
        }
    }
}
