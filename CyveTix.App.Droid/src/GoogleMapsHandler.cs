using System;
using CyveTix.App.Helpers;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// Navigating with Google Maps: its navigation address starts the route to the address at once.
    /// </summary>
    public class GoogleMapsHandler : AndroidMapsHandler
    {
        public GoogleMapsHandler(ISettings settings) : base(settings)
        {
        }

        public override string Caption => Translator.NonTranslate("Google Maps");

        public override bool IsDefault => false;

        protected override string GetUri(string address) => "google.navigation:q=" + Uri.EscapeDataString(address);
    }
}
