/*
 * Extension methods that tell whether a nearby account lacks coordinates and whether it can be
 * located by address instead, building a '+'-joined address string for that lookup.
 */
using System;
using TorveDor.Account.Models;

namespace TorveDor.Account.Helpers
{
    public static class NearbyHelper
    {
        public static bool CanPinPoint(this NearbyAccount account) => !String.IsNullOrEmpty(account.TryMappableAddress());

        /// <summary>
        /// A missing latitude or a missing longitude is enough; the values are not parsed or
        /// range-checked.
        /// </summary>
        public static bool NeedsPinPoint(this NearbyAccount account) => String.IsNullOrEmpty(account.Latitude) || String.IsNullOrEmpty(account.Longitude);

        public static string TryMappableAddress(this NearbyAccount account)
        {
            var output = "";

            // A blank or "-" address returns an empty string at once, so CanPinPoint is false even
            // when post code, city or country are set.
            if (!string.IsNullOrWhiteSpace(account.Address) && !"-".Equals(account.Address))
            {
                output = account.Address;
            }
            else
            {
                return output;
            }

            // Each later part is skipped when blank or "-"; e.g. address "High St 1", post code
            // "-", city "Leeds" gives "High St 1+Leeds".
            if (!string.IsNullOrWhiteSpace(account.PostCode) && !"-".Equals(account.PostCode))
            {
                output += "+" + account.PostCode;
            }

            if (!string.IsNullOrWhiteSpace(account.City) && !"-".Equals(account.City))
            {
                output += "+" + account.City;
            }

            if (!string.IsNullOrWhiteSpace(account.Country) && !"-".Equals(account.Country))
            {
                output += "+" + account.Country;
            }

            return output;
        }
    }
}
