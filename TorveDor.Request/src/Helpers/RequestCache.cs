using System;
using System.Collections.Generic;

namespace TorveDor.Request.Helpers
{
    /// <summary>
    /// Keeps the last loaded copy of each request, so a card opened by id shows the request that
    /// its loader or the previous screen fetched.
    /// </summary>
    public static class RequestCache
    {
        private static readonly Dictionary<Guid, Models.Request> Requests = new Dictionary<Guid, Models.Request>();

        public static void SetRequest(Models.Request request)
        {
            if (request == null)
            {
                return;
            }

            lock (Requests)
            {
                Requests[request.RequestId] = request;
            }
        }

        /// <summary>
        /// Returns null for a request that was never loaded.
        /// </summary>
        public static Models.Request GetRequest(Guid requestId)
        {
            lock (Requests)
            {
                return Requests.TryGetValue(requestId, out var request) ? request : null;
            }
        }
    }
}
