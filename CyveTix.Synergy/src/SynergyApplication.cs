/*
 * Sets up the Synergy product on top of the shared CalvetroApplication. The constructor installs
 * resource dictionaries and a process-wide TLS certificate check, then calls Init.
 * RegisterProductDependencies, a sealed override, maps Synergy data sources, repositories and view
 * and view-model pairs into the container. Certificate checking is split between two parts:
 * RemoteCertificateValidationCallback judges the policy errors and the chain, and the lambda can
 * still accept a pure chain error when self-signed certificates are allowed in settings.
 */
using CyveTix.DataSources.Interfaces;
using CyveTix.Repositories.Interfaces;
using DryIoc;
using CyveTix.App;
using CyveTix.App.DataSources;
using CyveTix.App.Helpers;
using CyveTix.App.Interfaces;
using CyveTix.App.Themes;
using CyveTix.App.Views;
using CyveTix.App.Views.UserSettings;
using CyveTix.App.Views.WebViewer;
using CyveTix.App.ViewModels;
using CyveTix.App.ViewModels.UserSettings;
using CyveTix.App.ViewModels.WebViewer;
using CyveTix.DataSources;
using CyveTix.Repositories;
using CyveTix.Synergy.Controls.ViewModels;
using CyveTix.Synergy.Controls.Views;
using CyveTix.Synergy.DataSources;
using CyveTix.Synergy.Interfaces;
using CyveTix.Synergy.Repositories;
using CyveTix.Synergy.ViewModels;
using CyveTix.Synergy.ViewModels.Chat;
using CyveTix.Synergy.ViewModels.UserSettings;
using CyveTix.Synergy.ViewModels.WelcomeFlow;
using CyveTix.Synergy.Views;
using CyveTix.Synergy.Views.Chat;
using CyveTix.Synergy.Views.WelcomeFlow;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using IImageEngine = CyveTix.Synergy.Interfaces.IImageEngine;
using ImageEngine = CyveTix.Synergy.DataSources.ImageEngine;

namespace CyveTix.Synergy
{
    public abstract class SynergyApplication : CalvetroApplication
    {
        protected SynergyApplication(PlatformSetup setup, IApplicationInfo applicationInfo)
        {
            Application.Current.Resources.MergedDictionaries.Add(new Values());
            // The theme dictionary is picked from applicationInfo.DefaultTheme, so applicationInfo
            // must be non-null by this point.
            Application.Current.Resources.MergedDictionaries.Add(App.Helpers.ThemeHelper.GetClassForTheme(applicationInfo.DefaultTheme));
            Application.Current.Resources.MergedDictionaries.Add(new FixedColors());
            Application.Current.Resources.MergedDictionaries.Add(new CommonStyles());

            // The handler is added to ServicePointManager, so it applies to every connection made
            // through it in the process, and it is attached before Init runs.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
            {
                if (!RemoteCertificateValidationCallback(sender, cert, chain, sslPolicyErrors))
                {
                    // Settings are resolved again on every failed check, so a change to
                    // AllowSelfSignedCertificates applies from the next handshake.
                    var settings = App.IoC.Container.Resolve<ISettingsDataSource>();

                    // Only a pure chain error is forgiven. For example,
                    // RemoteCertificateChainErrors alone with the setting on returns true, but the
                    // same flag combined with a name mismatch returns false.
                    return settings != null && settings.AllowSelfSignedCertificates
                           && sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors;
                }

                return true;
            };

            Init(setup, applicationInfo);
        }

        protected sealed override void RegisterProductDependencies(IDependencyRegistrator registrator)
        {
            // expose the Synergy application to the Core
            if (_applicationInfo is IApplicationInfo)
            {
                // The is check also fails for null, so nothing is registered when _applicationInfo
                // is null.
                registrator.RegisterInstance(_applicationInfo as IApplicationInfo);
            }

            // Register base DataSource, repositories and ViewModels
            registrator.Register<IImageEngine, ImageEngine>();
            // The same ImageEngine class serves both the Synergy IImageEngine, through the alias
            // above, and IBaseImageEngine.
            registrator.Register<IBaseImageEngine, ImageEngine>();
            registrator.Register<IImageDataSource, ImageDataSource>();
            // This registers the core image engine interface and class, which are separate from
            // the aliased Synergy ones.
            registrator.Register<CyveTix.DataSources.Interfaces.IImageEngine, CyveTix.DataSources.ImageEngine>();
            registrator.Register<ISynergyImageDataSource, SynergyImageDataSource>();
            registrator.Register<CyveTix.DataSources.Interfaces.IConnection, Connection>();
            registrator.Register<ISettingsDataSource, SettingsDataSource>();
            registrator.Register<ISystemInfoRepository, SystemInfoRepository>();

            //WebViewer
            registrator.RegisterViewModel<INavigationWebViewerViewModel, NavigationWebViewerViewModel, NavigationWebViewerView>();

            // Welcome
            registrator.RegisterViewModel<IStartupViewModel, StartupViewModel, StartupView>();
            registrator.RegisterViewModel<IWelcomeViewModel, WelcomeViewModel, WelcomeView>();
            registrator.RegisterViewModel<ILoginSelectionViewModel, LoginSelectionViewModel, LoginSelectionView>();
            registrator.RegisterViewModel<ILoginAddressViewModel, LoginAddressViewModel, LoginAddressView>();
            registrator.RegisterViewModel<ILoginCredentialViewModel, LoginCredentialViewModel, LoginCredentialView>();
            registrator.RegisterViewModel<IOAuthLoginViewModel, OAuthLoginViewModel, OAuthLoginView>();
            registrator.RegisterViewModel<IChangePasswordViewModel, ChangePasswordViewModel, ChangePasswordView>();
            registrator.RegisterPopupViewModel<ICredentialsHelpViewModel, CredentialsHelpViewModel, CredentialsHelpView>();

            // Feedback
            registrator.Register<IFeedbackDataSource, FeedbackDataSource>();
            registrator.Register<IFeedbackRepository, FeedbackRepository>();
            registrator.RegisterViewModel<IFeedbackTextViewModel, FeedbackTextViewModel, FeedbackTextView>();
            registrator.RegisterPopupViewModel<IFeedbackViewModel, FeedbackViewModel, FeedbackView>();
            registrator.RegisterPopupViewModel<IEntityBrowserViewModel, EntityBrowserViewModel, EntityBrowserView>();

            // Custom menu
            registrator.Unregister<IMenuEditorViewModel>();
            // The existing menu-editor registration is removed just before this, so the Synergy
            // custom menu view model takes its place.
            registrator.RegisterViewModel<IMenuEditorViewModel, SynergyCustomMenuViewModel, MenuEditorView>();

            // Settings
            registrator.RegisterViewModel<ISettingsViewModel, SettingsViewModel, SettingsView>();

            // Chat
            registrator.Register<IChatSettingsDataSource, ChatSettingsDataSource>();
            registrator.Register<IChatRepository, ChatRepository>();

            //Chat-View
            registrator.RegisterViewModel<IChatListViewModel, ChatListViewModel, ChatListView>();
            registrator.RegisterViewModel<IChatSelectionViewModel, ChatSelectionViewModel, ChatSelectionView>();

            //Chat-Card
            registrator.RegisterViewModel<IChatCardViewModel, ChatCardViewModel, ChatCardView>();
            registrator.RegisterViewModel<IChatAddPhotoViewModel, ChatAddPhotoViewModel, ChatAddPhotoView>();
            registrator.RegisterViewModel<IChatAddEntityViewModel, ChatAddEntityViewModel, ChatAddEntityView>();
        }

        public static async Task<System.Collections.Generic.IDictionary<string, string>> CheckAllowPush(System.Collections.Generic.IDictionary<string, string> dic)
        {
            // Returns the dictionary it was given, unchanged, as a completed task.
            return dic;
        }

        public bool RemoteCertificateValidationCallback(object sender,
                                                        System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                                        System.Security.Cryptography.X509Certificates.X509Chain chain,
                                                        System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Starts as valid, so a handshake with no policy errors, or one whose chain statuses
            // are all RevocationStatusUnknown, returns true.
            bool isOk = true;
            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                // A certificate that is missing or issued for another host is never valid.
                if ((sslPolicyErrors & (System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch
                                        | System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable))
                    != System.Net.Security.SslPolicyErrors.None)
                {
                    return false;
                }

                // At this point only RemoteCertificateChainErrors can remain.
                try
                {
                    // A chain error with no status entries to explain it is rejected.
                    if (chain.ChainStatus.Length == 0)
                    {
                        isOk = false;
                    }
                    else
                    {
                        for (int i = 0; i < chain.ChainStatus.Length; i++)
                        {
                            // Statuses that only report unknown revocation are skipped. Any other
                            // status rebuilds the chain with online revocation checking across the
                            // whole chain and a one-minute retrieval timeout. For example,
                            // statuses [RevocationStatusUnknown, UntrustedRoot] skip the first
                            // entry and rebuild for the second, and a false result from Build
                            // returns false.
                            if (chain.ChainStatus[i].Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.RevocationStatusUnknown)
                            {
                                chain.ChainPolicy.RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag.EntireChain;
                                chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.Online;
                                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                                chain.ChainPolicy.VerificationFlags = System.Security.Cryptography.X509Certificates.X509VerificationFlags.NoFlag;
                                // The cast throws when the certificate is not an X509Certificate2,
                                // and the catch below turns that into a rejection.
                                if (!chain.Build((System.Security.Cryptography.X509Certificates.X509Certificate2)certificate))
                                {
                                    isOk = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    isOk = false; // when an exception is thrown the certificate isn't valid.
                }
            }
            return isOk;
        }
    }
}
