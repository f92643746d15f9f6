/*
 * Pairs a queued image URI with the callback of the request that queued it first.
 */
using System;

namespace CyveTix.App.DataSources
{
    public class ProcessImage
    {
        public Uri ImageUri { get; set; }
        public Action<byte[]> ImageLoaded { get; set; }
    }
}
