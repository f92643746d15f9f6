/*
 * Holds tooltip keys, each one a string equal to its field's name.
 */
namespace TorveDor.Account.Constants
{
    public static class AccountTooltips
    {
        #region Property


        public static string NearbyNeedsPinpoints = "NearbyNeedsPinpoints";
        #endregion
    }
}
