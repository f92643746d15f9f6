/*
 * Sends feedback text and star ratings as JSON to a remote feedback service over HTTPS. Both post
 * methods check network status before any request and throw an offline exception built with the
 * translation engine. They then post through the REST client from the Synergy connection with JSON
 * headers. All requests share one cancellation token source, which Cancel replaces.
 */
using System;
using System.Threading.Tasks;
using CyveTix.DataSources.Interfaces;
using CyveTix.Exceptions;
using System.Threading;
using System.Collections.Generic;
using CyveTix.Helpers;

namespace CyveTix.DataSources
{
    public class FeedbackDataSource : IFeedbackDataSource
    {
        private readonly ISynergyConnection _connection;
        /// <summary>
        /// Not readonly because Cancel swaps in a new source; each post reads the current token
        /// when it is called.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly ITranslationEngine _translationEngine;
        private readonly IReachability _reachability;

        public FeedbackDataSource(ITranslationEngine translationEngine, IReachability reachability, ISynergyConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _cancellationTokenSource = new CancellationTokenSource();
            _translationEngine = translationEngine;
            _reachability = reachability;
        }

        /// <summary>
        /// Post the text to cloud service.
        /// </summary>
        /// <param name="postData">The JSON data</param>
        public async Task PostAsync(string postData)
        {
            // This check sits outside the try block, so the offline exception reaches the caller.
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }
            // Built from fixed pieces into an absolute HTTPS address ending in
            // /Feedback/api/Feedback.
            Uri endpointUrl = new Uri("https://" + "feedback.vendor.example" + "/" + "Feedback" + "/api/" + "Feedback", UriKind.RelativeOrAbsolute);
            try
            {
                // A REST client is requested from the connection on every call rather than kept in
                // a field.
                var client = _connection.RestHttpClient();

                var headers = new Dictionary<string, string>
                {
                    { "Accept", "application/json" },
                    { "Content-Type", "application/json" }
                };

                await client.PostAsync(endpointUrl, postData, headers, _cancellationTokenSource.Token);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Post the feedback star values to cloud service.
        /// </summary>
        /// <param name="postData">The JSON data</param>
        public async Task PostStarsAsync(string postData)
        {
            if (_reachability.GetNetworkStatus() == NetworkStatus.Offline)
            {
                throw new CalvetroOfflineException(_translationEngine);
            }
            // Same base address as PostAsync, but the last path segment is FeedbackStars.
            Uri endpointUrl = new Uri("https://" + "feedback.vendor.example" + "/" + "Feedback" + "/api/" + "FeedbackStars", UriKind.RelativeOrAbsolute);
            try
            {
                var client = _connection.RestHttpClient();

                var headers = new Dictionary<string, string>
                {
                    { "Accept", "application/json" },
                    { "Content-Type", "application/json" }
                };

                // Passes the current source's token, so a later Cancel call signals this in-flight
                // request.
                await client.PostAsync(endpointUrl, postData, headers, _cancellationTokenSource.Token);
            }
            catch (Exception)
            {
            }
        }

        #region Optionals

        /// <summary>
        /// Cancels the requests.
        /// </summary>
        public void Cancel()
        {
            // Signals every request started with the old token, then disposes and replaces the
            // source so later posts are not cancelled at once.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
        }
        #endregion Optionals
    }
}
