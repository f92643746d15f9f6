/*
 * Finds accounts located near a position and geocodes account addresses, using Synergy REST
 * endpoints and the Xamarin.Forms.Maps Geocoder. PinPointNearbyAccount writes coordinates into a
 * NearbyAccount as dot-decimal strings, and UpdateAddressLocation then posts those strings
 * unquoted into its JSON body; either method sets PinPointingFailed when it cannot finish. The
 * list queries round the coordinates, format them with a dot separator, and pass the results
 * through NearbyAccountsFromData, which numbers the accounts from 1 in list order. Every request
 * uses BaseRepository's CancellationTokenSource.
 */
namespace TorveDor.Account.Repositories
{
    using CyveTix.Helpers;
    using CyveTix.Repositories;
    using CyveTix.DataSources.Interfaces;
    using CyveTix.DataSources.DataModels;
    using TorveDor.Account.DataModels;
    using TorveDor.Account.Helpers;
    using Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Globalization;
    using System;
    using Xamarin.Forms.Maps;
    using System.Linq;

    public class NearbyRepository : BaseRepository, INearbyRepository
    {
        #region Fields

        private readonly ISynergyDataSource _synergyDataSource;

        #endregion

        #region Constructor

        public NearbyRepository(ISynergyDataSource synergyDataSource)
        {
            _synergyDataSource = synergyDataSource;
        }

        #endregion

        #region Methods

        /// <summary>
        /// NearbyHelper.TryMappableAddress returns the address text to geocode; a blank result
        /// counts as not mappable and marks the account failed.
        /// </summary>
        public async Task PinPointNearbyAccount(NearbyAccount account)
        {
            string endpoint = NearbyHelper.TryMappableAddress(account);

            if (!string.IsNullOrWhiteSpace(endpoint))
            {
                Geocoder geoCoder = new Geocoder();

                // Materialised once so that Any and FirstOrDefault do not run the geocoder's
                // sequence twice.
                IEnumerable<Position> possiblePositions = (await geoCoder.GetPositionsForAddressAsync(endpoint)).ToList();

                if (possiblePositions.Any())
                {
                    Position position = possiblePositions.FirstOrDefault();

                    // Interpolation uses the current culture, so a comma decimal separator is
                    // replaced: a latitude written as "52,37" becomes "52.37", which the JSON in
                    // UpdateAddressLocation needs.
                    account.Latitude = $"{position.Latitude}".Replace(",", ".");
                    account.Longitude = $"{position.Longitude}".Replace(",", ".");
                }
                else
                {
                    account.PinPointingFailed = true;
                }
            }
            else
            {
                account.PinPointingFailed = true;
            }
        }

        public async Task UpdateAddressLocation(NearbyAccount account)
        {
            // The inner object is built as an escaped JSON string, because each "\\\"" in the
            // source produces \" in the text. For AddressID abc, latitude 52.1 and longitude 4.3
            // this gives {\"AddressID\":\"abc\",\"Latitude\":52.1,\"Longitude\":4.3}. The
            // coordinates go in unquoted, so they must already be dot-decimal numbers.
            var location = "{\\\"AddressID\\\":\\\"" + account.AddressID + "\\\",\\\"Latitude\\\":" + account.Latitude +
                ",\\\"Longitude\\\":" + account.Longitude + "}";

            var body = "{\"InputMessage\":{\"AddressLocation\":{\"results\":[\"" + location  + "\"]}}}";

            PostResultData result = await _synergyDataSource.ActionPostAsync<PostResultData>
               ("/services/calvetro.action.rest.svc/UpdateAddressLocation_Process", body, CancellationTokenSource.Token);

            // Only a non-blank ErrorMessage marks failure; a null result leaves PinPointingFailed
            // unchanged.
            if (result != null && !string.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                account.PinPointingFailed = true;
            }
        }

        /// <summary>
        /// Sends no filters, so the AccountLocation endpoint alone decides which accounts are
        /// returned; they are kept in service order.
        /// </summary>
        public async Task<List<NearbyAccount>> GetMyNearbyAccounts()
        {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/AccountLocation");

            var result = await _synergyDataSource.GetListAsync<NearbyAccountData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            return NearbyAccountsFromData(result);
        }

        /// <summary>
        /// Coordinates are rounded to 6 decimals and written with a dot separator whatever the
        /// culture; for example, 52.3702157 becomes "52.370216". The radius is formatted the same
        /// way but not rounded.
        /// </summary>
        public async Task<List<NearbyAccount>> GetAllNearbyAccounts(double longitude, double latitude, double radius)
        {
            NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
            longitude = Math.Round(longitude, 6);
            latitude = Math.Round(latitude, 6);

            string longitudeConverted = longitude.ToString(nfi);
            string latitudeConverted = latitude.ToString(nfi);
            string radiusConverted = radius.ToString(nfi);

            // Built as a raw $filter string rather than through EndpointBuilder filters.
            string endpoint =
                "/services/calvetro.entity.rest.svc/AllAccountLocation" +
                $"/?$filter = Lat eq {latitudeConverted} and " +
                $"Lng eq {longitudeConverted} and " +
                $"Radius eq {radiusConverted}";
            
            var result = await _synergyDataSource.GetListAsync<NearbyAccountData>(endpoint, CancellationTokenSource.Token);

            // Sorted by ascending Distance, so NearbyAccountsFromData numbers the nearest account
            // 1; a null response stays null and becomes an empty list.
            result = result?.OrderBy(x => x.Distance).ToList();

            return NearbyAccountsFromData(result);
        }

        /// <summary>
        /// Same query as GetAllNearbyAccounts, but against the AccountLocation endpoint.
        /// </summary>
        public async Task<List<NearbyAccount>> GetNearbyAccounts(double longitude, double latitude, double radius)
        {
            NumberFormatInfo nfi = new NumberFormatInfo { NumberDecimalSeparator = "." };
            longitude = Math.Round(longitude, 6);
            latitude = Math.Round(latitude, 6);

            string longitudeConverted = longitude.ToString(nfi);
            string latitudeConverted = latitude.ToString(nfi);
            string radiusConverted = radius.ToString(nfi);

            string endpoint = 
                "/services/calvetro.entity.rest.svc/AccountLocation" +
                $"/?$filter = Lat eq {latitudeConverted} and " +
                $"Lng eq {longitudeConverted} and " +
                $"Radius eq {radiusConverted}";

            var result = await _synergyDataSource.GetListAsync<NearbyAccountData>(endpoint, CancellationTokenSource.Token);

            result = result?.OrderBy(x => x.Distance).ToList();

            return NearbyAccountsFromData(result);
        }

        /// <summary>
        /// Index follows list order and starts at 1. With the Distance sort in the two radius
        /// queries, a lower Index means a nearer account.
        /// </summary>
        private List<NearbyAccount> NearbyAccountsFromData(List<NearbyAccountData> data)
        {
            int index = 1;
            List<NearbyAccount> results = new List<NearbyAccount>();

            if (data == null)
            {
                return results;
            }

            foreach (NearbyAccountData account in data)
            {
                var nearbyAccount = new NearbyAccount
                {
                    AccountId = account.AccountID,
                    FullName = account.FullName,
                    AccountType = account.CustomerType,
                    City = account.City,
                    Distance = account.Distance,
                    Latitude = account.Latitude,
                    Longitude = account.Longitude,
                    Country = account.Country,
                    Address = account.Address1,
                    AddressID = account.AddressID,
                    PostCode = account.PostCode,
                    Index = index++
                };

                results.Add(nearbyAccount);
            }

            return results;
        }

        /// <summary>
        /// Looks up one account on AllAccountLocation by AccountID and returns the first mapped
        /// row. It returns null when the response is null or empty.
        /// </summary>
        public async Task<NearbyAccount> GetNearbyAccount(Guid accountId)
        {
            var endpointBuilder = new EndpointBuilder("/services/calvetro.entity.rest.svc/AllAccountLocation");
            endpointBuilder.Filters.Add(new GuidFilter("AccountID", accountId));

            var result = await _synergyDataSource.GetListAsync<NearbyAccountData>(endpointBuilder.Build(), CancellationTokenSource.Token);

            if (result != null)
            {
                return NearbyAccountsFromData(result).FirstOrDefault();
            }

            return null;
        }

        #endregion
    }
}
