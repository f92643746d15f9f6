/*
 * A WebView that decides, link by link, whether a URL stays in the page, opens a native screen
 * through the navigation service, or goes to the system launcher. NavigateToEntity compares the
 * URL with the SynergyAddressSetting value and with each registered ICalvetroEntity's Url, and
 * passes any match to INavigationService with a value taken from the query string. _internalCache
 * records URLs left to the web view; GoBack trims it and the report-redirect rule reads it.
 * AddStampToUrl and GetStamp copy part of a token into a Stamp query parameter. Settings and
 * services come from IoC.Container, so it must be set up before the control is built.
 */
using DryIoc;
using CyveTix.App.Helpers;
using CyveTix.App.Models;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.DataSources.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyveTix.App.Controls
{
    public class AuthenticatedWebView : WebView
    {
        /// <summary>
        /// Raised by GoBack with null event args; the base WebView history is not touched by
        /// GoBack, so subscribers decide what going back does.
        /// </summary>
        public EventHandler HandleBack;
        private readonly ISettings _settings;
        /// <summary>
        /// Hides WebView.GoBack instead of overriding it, so only calls made through an
        /// AuthenticatedWebView reference land here. After notifying HandleBack it drops the newest
        /// cached URL; with an empty cache it only notifies.
        /// </summary>
        public void GoBack()
        {
            HandleBack?.Invoke(this, null);
            if (_internalCache.Count > 0)
            {
                _internalCache.RemoveAt(_internalCache.Count - 1);
            }
        }

        public static readonly BindableProperty CanNavigateBackProperty = BindableProperty.Create(nameof(CanNavigateBack), typeof(bool), typeof(AuthenticatedWebView), false, BindingMode.OneWay);
        /// <summary>
        /// Bindings write through SetValue directly, so the equality check in this setter and the
        /// ones below applies only to code that assigns the property.
        /// </summary>
        public bool CanNavigateBack
        {
            get => (bool)GetValue(CanNavigateBackProperty);
            set
            {
                if (CanNavigateBack == value)
                {
                    return;
                }

                SetValue(CanNavigateBackProperty, value);
                OnPropertyChanged(nameof(CanNavigateBack));
            }
        }

        public static readonly BindableProperty CheckCalvetroEntitiesProperty = BindableProperty.Create(nameof(CheckCalvetroEntities), typeof(bool), typeof(AuthenticatedWebView), false, BindingMode.OneWay);
        public bool CheckCalvetroEntities
        {
            get => (bool)GetValue(CheckCalvetroEntitiesProperty);
            set
            {
                if (CheckCalvetroEntities == value)
                {
                    return;
                }

                SetValue(CheckCalvetroEntitiesProperty, value);
                OnPropertyChanged(nameof(CheckCalvetroEntities));
            }
        }

        /// <summary>
        /// OneWayToSource: the control pushes this value out to the bound source rather than
        /// reading it from there.
        /// </summary>
        public static readonly BindableProperty IsFetchingProperty = BindableProperty.Create(nameof(IsFetching), typeof(bool), typeof(AuthenticatedWebView), false, BindingMode.OneWayToSource);
        public bool IsFetching
        {
            get => (bool)GetValue(IsFetchingProperty);
            set
            {
                if (IsFetching == value)
                {
                    return;
                }

                SetValue(IsFetchingProperty, value);
                OnPropertyChanged(nameof(IsFetching));
            }
        }

        /// <summary>
        /// URLs left for the web view to load, newest last; NavigateToEntity appends to it and
        /// reads its last entry, and GoBack removes that entry.
        /// </summary>
        private List<string> _internalCache = new List<string>();

        public AuthenticatedWebView()
        {
            // Resolved once per control; if this is null, NavigateToEntity returns false for every
            // URL.
            _settings = IoC.Container.Resolve<ISettings>();
            Navigating += AuthenticatedWebView_Navigating;
        }

        /// <summary>
        /// Returns true once the URL is matched to an entity or sent to the launcher, and false
        /// when it is left for the web view or dropped by the report-redirect rule. A null url
        /// throws at the first ToLower call.
        /// </summary>
        public bool NavigateToEntity(string url)
        {
            if (_settings == null)
            {
                return false;
            }

            // Case-insensitive substring test, so the address may appear anywhere in the URL,
            // including its query string.
            if (url.ToLower().Contains(_settings.GetStringValue("SynergyAddressSetting").ToLower()))
            {
                // Report redirect pages stay in the web view and are cached so that the viewer URL
                // they lead to can be recognised below.
                if (url.ToLower().Contains("ssrsredirect.aspx"))
                {
                    _internalCache.Add(url);
                    return false;
                }

                // Entities are tried in the order ResolveMany yields them; the first whose Url
                // matches ends the method with a return.
                var calvetroEntities = IoC.Container.ResolveMany<ICalvetroEntity>();
                var canNavigate = false;
                foreach (var calvetroEntity in calvetroEntities)
                {
                    if (NavigationService.CanNavigateToEntity(calvetroEntity.EntityName))
                    {
                        if (!string.IsNullOrEmpty(calvetroEntity.Url))
                            if (url.ToLower().Contains(calvetroEntity.Url.ToLower()))
                            {
                                var navigationService = IoC.Container.Resolve<INavigationService>();
                                if (navigationService != null)
                                {
                                    Uri uri = null;
                                    try
                                    {
                                        // An unparseable URL is cached and left for the web view
                                        // instead of throwing.
                                        uri = new Uri(url);
                                    }
                                    catch (Exception)
                                    {
                                        _internalCache.Add(url);
                                        return false;
                                    }
                                    if (calvetroEntity.UrlParameterType == typeof(WebViewerNavigationParameter))
                                    {
                                        // Example: a link containing ssrsredirect.aspx is cached
                                        // and returns false; when that page then requests a
                                        // matching viewer URL, the cached redirect is removed and
                                        // false is returned, so the report stays in this web view.
                                        // A later matching URL opens natively, because the
                                        // redirect entry is gone.
                                        var lastItem = _internalCache.LastOrDefault();
                                        if (lastItem != null && lastItem.ToLower().Contains("ssrsredirect.aspx"))
                                        {
                                            _internalCache.Remove(lastItem);
                                            return false;
                                        }
                                        var urlParam = new WebViewerNavigationParameter(uri, "", false);
                                        navigationService.NavigateToEntity<WebViewerNavigationParameter>(calvetroEntity.EntityName, urlParam);
                                        canNavigate = true;
                                    }
                                    else
                                    {
                                        // A parameter that is absent or empty leads to no
                                        // navigation, yet the method still returns true below once
                                        // the Url matched.
                                        var query = HttpUtility.ParseQueryString(uri.Query);
                                        var val = query.Get(calvetroEntity.UrlParameter);
                                        if (!string.IsNullOrEmpty(val))
                                        {
                                            canNavigate = true;
                                            if (calvetroEntity.UrlParameterType == typeof(Guid))
                                            {
                                                // Guid.Parse and int.Parse throw FormatException on
                                                // a malformed value such as id=abc, and nothing here
                                                // catches it.
                                                navigationService.NavigateToEntity(calvetroEntity.EntityName, Guid.Parse(val));
                                            }
                                            else if (calvetroEntity.UrlParameterType == typeof(int))
                                            {
                                                navigationService.NavigateToEntity(calvetroEntity.EntityName, int.Parse(val));
                                            }
                                            else
                                            {
                                                navigationService.NavigateToEntity(calvetroEntity.EntityName, val);
                                            }
                                        }
                                    }
                                }
                                return true;
                            }
                    }
                }

                // Reached only when no entity Url matched, because every match returns above.
                if (!canNavigate)
                {
                    // Addresses on the configured site that no entity claims open outside the app;
                    // the launch task is not awaited.
                    Launcher.OpenAsync(new Uri(url));
                    return true;
                }
            }
            else
            {
                // Any URL not containing the configured address opens outside the app.
                Launcher.OpenAsync(new Uri(url));
                return true;
            }

            _internalCache.Add(url);
            return false;
        }

        private void AuthenticatedWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
        }

        /// <summary>
        /// Adds or replaces the Stamp query parameter, since Set overwrites an existing one, and
        /// the rebuilt query is URL-encoded by the collection's ToString. The URL comes back
        /// unchanged when it is blank or the token yields no stamp.
        /// </summary>
        public string AddStampToUrl(string url, string token)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                string stamp = GetStamp(token);
                if (!string.IsNullOrWhiteSpace(stamp))
                {
                    var uriBuilder = new UriBuilder(url);
                    var parametersList = HttpUtility.ParseQueryString(uriBuilder.Query);
                    parametersList.Set("Stamp", stamp);
                    uriBuilder.Query = parametersList.ToString();
                    url = uriBuilder.ToString();
                }
            }

            return url;
        }

        /// <summary>
        /// Takes the text between a leading case-insensitive "stamp" prefix and the first dot.
        /// Example: "StampAB12.rest" gives "AB12"; "stamp.rest" gives an empty string because the
        /// dot sits at index 0, and a token with no dot also gives an empty string.
        /// </summary>
        static string GetStamp(string token)
        {
            if (!string.IsNullOrWhiteSpace(token) && token.StartsWith("stamp", StringComparison.OrdinalIgnoreCase))
            {
                token = token.Remove(0, 5);
                var lastIndexOfDot = token.IndexOf('.');
                if (lastIndexOfDot > 0)
                {
                    return token.Substring(0, lastIndexOfDot);
                }
            }

            return string.Empty;
        }
    }
}
