using System;
using Android.Content;
using CyveTix.App.Constants;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.DataSources.Interfaces;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// Navigating with the phone's maps app: a geo: address that any maps app opens. Which maps app
    /// the user chose is kept in the app's settings.
    /// </summary>
    public class AndroidMapsHandler : IMapsHandler
    {
        private const string SelectedKey = "SelectedMapsClient";

        private readonly ISettings _settings;

        public AndroidMapsHandler(ISettings settings)
        {
            _settings = settings;
        }

        public virtual string Caption => Translator.NonTranslate("Maps");

        public string IconLocation => CoreIcons.Navigate;

        public bool IsCurrentDefault
        {
            get => _settings.GetStringValue(SelectedKey) == GetType().Name;
            set
            {
                if (value || IsCurrentDefault) _settings.SetStringValue(SelectedKey, value ? GetType().Name : null);
            }
        }

        public virtual bool IsDefault => true;

        public bool CanNavigate => CreateIntent(string.Empty).ResolveActivity(Android.App.Application.Context.PackageManager) != null;

        public void NavigateToAddress(string address)
        {
            Android.App.Application.Context.StartActivity(CreateIntent(address));
        }

        /// <summary>The address as the maps app reads it.</summary>
        protected virtual string GetUri(string address) => "geo:0,0?q=" + Uri.EscapeDataString(address);

        private Intent CreateIntent(string address)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(GetUri(address ?? string.Empty)));
            intent.SetFlags(ActivityFlags.NewTask);
            return intent;
        }
    }
}
