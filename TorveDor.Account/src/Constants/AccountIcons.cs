/*
 * Keeps each icon's resource path in one public static string, built from the default namespace,
 * the Assets.Icons folder and the file name. The fields are neither const nor readonly, so any
 * code can reassign them at run time and every later reader gets the new value.
 */
namespace TorveDor.Account.Constants
{
    /// <summary>
    /// Manifest resource names of embedded SVG icons; a value only resolves if an asset with that
    /// calvetro name is embedded.
    /// </summary>
    public static class AccountIcons
    {
        #region Svg Icons

        public static string Account = "TorveDor.Account.Assets.Icons.Account.svg";
        public static string ContactPerson = "TorveDor.Account.Assets.Icons.ContactPerson.svg";
        public static string Nearby = "TorveDor.Account.Assets.Icons.Nearby.svg";
        public static string PinPointAll = "TorveDor.Account.Assets.Icons.PinPointAll.svg";
        public static string MyPosition = "TorveDor.Account.Assets.Icons.MyPosition.svg";
        /// <summary>
        /// The field name and the file differ: Money resolves to Finance.svg, so searching the
        /// assets for a Money icon finds nothing.
        /// </summary>
        public static string Money = "TorveDor.Account.Assets.Icons.Finance.svg";
        public static string Marketing = "TorveDor.Account.Assets.Icons.Marketing.svg";
        public static string Relations = "TorveDor.Account.Assets.Icons.Relations.svg";
        /// <summary>
        /// The plural field points at the singular file Remark.svg.
        /// </summary>
        public static string Remarks = "TorveDor.Account.Assets.Icons.Remark.svg";
        public static string FreeFields = "TorveDor.Account.Assets.Icons.FreeFields.svg";
        public static string AddressDelivery = "TorveDor.Account.Assets.Icons.AddressDelivery.svg";
        public static string AddressInvoice = "TorveDor.Account.Assets.Icons.AddressInvoice.svg";
        public static string AddressVisit = "TorveDor.Account.Assets.Icons.AddressVisit.svg";
        public static string AddressPostal = "TorveDor.Account.Assets.Icons.AddressPostal.svg";

        #endregion
    }
}
